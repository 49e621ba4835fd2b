/*
 * Implements the Find and Replace dialogs. Both search the text of Program.lispEditor.text_editor
 * with an invariant-culture comparison, made case-insensitive when Ignore case is checked, and
 * select each match in the editor. Each dialog keeps its search position in an index field between
 * clicks. ReplaceDialog stores the start of the current match, or -1 when there is none;
 * FindDialog stores the position just past the last match. Start searches from the beginning and
 * Next continues from the stored position. Each selection change sets the editor's
 * ignore_selection flag to true and then back to false.
 */
using System;
using System.Windows.Forms;

namespace PrimeLisp
{
    public partial class ReplaceDialog : Form
    {
        /// <summary>
        /// Start of the currently selected match, or -1 when no match is selected. Replace acts
        /// only when this is not -1.
        /// </summary>
        private int index = -1;

        public ReplaceDialog()
        {
            InitializeComponent();
        }

        private void start_button_Click(object sender, EventArgs e)
        {
            string txt = Program.lispEditor.text_editor.Text;
            bool ignore = ignore_box.Checked;
            index = 0;
            int i;

            string f = find_text.Text;

            StringComparison cmp = StringComparison.InvariantCulture;
            if (ignore)
                cmp = StringComparison.InvariantCultureIgnoreCase;
            i = txt.IndexOf(f, index, cmp);
            // The selection is first collapsed to the end of the text, so a failed search leaves
            // no earlier match highlighted.
            Program.lispEditor.text_editor.SelectionStart = txt.Length;
            Program.lispEditor.text_editor.SelectionLength = 0;
            if (i != -1)
            {
                Program.lispEditor.ignore_selection = true;
                Program.lispEditor.text_editor.Focus();
                Program.lispEditor.text_editor.SelectionStart = i;
                Program.lispEditor.text_editor.SelectionLength = f.Length;
                Program.lispEditor.text_editor.Update();
                Program.lispEditor.ignore_selection = false;
                index = i;
            }
            else
            {
                index = -1;
                MessageBox.Show("The text is not found", "Find Failure");
            }
        }

        void Next()
        {
            string txt = Program.lispEditor.text_editor.Text;
            bool ignore = ignore_box.Checked;

            string f = find_text.Text;

            // After -1 the search restarts at 0. Otherwise it skips past the current match, e.g. a
            // match of "ab" at 5 makes the next search start at 7.
            if (index == -1)
                index = 0;
            else
                index += f.Length;

            StringComparison cmp = StringComparison.InvariantCulture;
            if (ignore)
                cmp = StringComparison.InvariantCultureIgnoreCase;
            // Math.Min keeps the start inside the text, because IndexOf throws when the start lies
            // beyond the text's length.
            int i = txt.IndexOf(f, Math.Min(index, txt.Length), cmp);
            Program.lispEditor.text_editor.SelectionStart = txt.Length;
            Program.lispEditor.text_editor.SelectionLength = 0;
            if (i != -1)
            {
                Program.lispEditor.ignore_selection = true;
                Program.lispEditor.text_editor.Focus();
                Program.lispEditor.text_editor.SelectionStart = i;
                Program.lispEditor.text_editor.SelectionLength = f.Length;
                Program.lispEditor.text_editor.Update();
                Program.lispEditor.ignore_selection = false;
                index = i;
            }
            else
                index = -1;
        }

        private void next_button_Click(object sender, EventArgs e)
        {
            Next();
            // Next shows no message itself, so Replace can call it silently. The failure message
            // is raised here instead.
            if (index == -1)
                MessageBox.Show("The text is not found", "Find Failure");
        }

        private void replace_button_Click(object sender, EventArgs e)
        {
            string txt = Program.lispEditor.text_editor.Text;
            string f = find_text.Text;
            string r = replace_text.Text;

            // Does nothing until Start or Next has selected a match.
            if (index != -1)
            {
                // Exceptions from the splice or from the following search are swallowed without a
                // message.
                try
                {
                    // Rebuilds the whole editor text with r spliced in at the match. E.g. "a foo
                    // b" with "foo" at 2 and replacement "x" gives "a x b".
                    Program.lispEditor.text_editor.Text = txt.Substring(0, index) + r + txt.Substring(index + f.Length);
                    // Next adds the find text's length, so the search goes on after the replacement.
                    index += r.Length - f.Length;
                    Next();
                }
                catch { }
            }
        }

        private void replace_all_button_Click(object sender, EventArgs e)
        {
            string txt = Program.lispEditor.text_editor.Text;
            string f = find_text.Text;
            string r = replace_text.Text;

            int k = 0;
            // With no selected match, Next searches from the start and sets index to the first
            // occurrence, or to -1.
            if (index == -1)
                Next();
            bool ignore = ignore_box.Checked;
            StringComparison cmp = StringComparison.InvariantCulture;
            if (ignore)
                cmp = StringComparison.InvariantCultureIgnoreCase;
            // An empty find string ends the loop at once, since it would match at every position.
            while (index != -1 && f.Length != 0)
                if (index != -1)
                {
                    try
                    {
                        // Works on the local copy, and the editor is written only once, after the
                        // loop.
                        txt = txt.Substring(0, index) + r + txt.Substring(index + f.Length);
                        k++;
                        // Skipping past the inserted text stops a replacement that contains the
                        // find text from being matched again. E.g. replacing "a" with "aa" in "a
                        // b" moves index from 0 to 2, past "aa", and the search then finds
                        // nothing.
                        index += r.Length;
                        index = txt.IndexOf(f, index, cmp);
                    }
                    catch { index = -1; }
                }
            // The editor text is replaced only when at least one replacement was made, but the
            // count is reported either way.
            if (k != 0)
                Program.lispEditor.text_editor.Text = txt;
            MessageBox.Show(string.Format("{0} replacements", k));
        }
    }

    public partial class FindDialog : Form
    {
        /// <summary>
        /// Position just past the last match, where Next resumes. Start resets it to 0, and a
        /// failed search leaves it unchanged, so repeated Next clicks keep failing until Start is
        /// used.
        /// </summary>
        private int index = 0;

        public FindDialog()
        {
            InitializeComponent();
        }

        private void start_button_Click(object sender, EventArgs e)
        {
            string txt = Program.lispEditor.text_editor.Text;
            bool ignore = ignore_box.Checked;
            index = 0;
            int i;

            string f = textBox1.Text;

            StringComparison cmp = StringComparison.InvariantCulture;
            if (ignore)
                cmp = StringComparison.InvariantCultureIgnoreCase;
            i = txt.IndexOf(f, index, cmp);
            Program.lispEditor.text_editor.SelectionStart = txt.Length;
            Program.lispEditor.text_editor.SelectionLength = 0;
            if (i != -1)
            {
                Program.lispEditor.ignore_selection = true;
                Program.lispEditor.text_editor.Focus();
                Program.lispEditor.text_editor.SelectionStart = i;
                Program.lispEditor.text_editor.SelectionLength = f.Length;
                Program.lispEditor.text_editor.Update();
                Program.lispEditor.ignore_selection = false;
                // The stored position is past the match, e.g. "ab" found at 5 stores 7.
                index = i + f.Length;
            }
            else
                MessageBox.Show("The text is not found", "Find Failure");
        }

        private void next_button_Click(object sender, EventArgs e)
        {
            string txt = Program.lispEditor.text_editor.Text;
            bool ignore = ignore_box.Checked;

            string f = textBox1.Text;

            StringComparison cmp = StringComparison.InvariantCulture;
            if (ignore)
                cmp = StringComparison.InvariantCultureIgnoreCase;
            int i = txt.IndexOf(f, Math.Min(index, txt.Length), cmp);
            Program.lispEditor.text_editor.SelectionStart = txt.Length;
            Program.lispEditor.text_editor.SelectionLength = 0;
            if (i != -1)
            {
                Program.lispEditor.ignore_selection = true;
                Program.lispEditor.text_editor.Focus();
                Program.lispEditor.text_editor.SelectionStart = i;
                Program.lispEditor.text_editor.SelectionLength = f.Length;
                Program.lispEditor.text_editor.Update();
                Program.lispEditor.ignore_selection = false;
                index = i + f.Length;
            }
            else
                MessageBox.Show("The text is not found", "Find Failure");
        }
    }
}
