/*
 * Drives the running program's editor through the Lisp helper. Each test starts and closes its own
 * program instance instead of sharing a fixture. Private handlers are called by reflection on the
 * UI thread, and the state of the controls is read back there. Handlers that open a modal dialog
 * are posted instead, and then ChooseFile or CloseMessageBox answers the dialog. Two tests write
 * the shared settings file; one puts back what was there before, and the other resets its menu
 * choices before it closes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace PrimeLisp.Tests
{
    public class EditorTests
    {
        /// <summary>
        /// Where the program keeps its settings (under Mono, a file of that name in the working
        /// directory).
        /// </summary>
        private const string Settings = @"c:\PrimeLisp\PrimeLisp.cfg";

        [Fact]
        public void ClosingTheEditorEndsTheProgramsMessageLoop()
        {
            Lisp lisp = new Lisp();
            lisp.On(() => lisp.Editor.Close());
            // Ended is set only once Main has returned, so this waits up to ten seconds for the
            // message loop to end.
            Assert.True(lisp.Ended.WaitOne(10000));
            // The settings file cannot be written where a folder of its name stands.
            string saved = File.Exists(Settings) ? File.ReadAllText(Settings) : null;
            // File.Delete does not throw when the file is absent, so this works whether or not a
            // settings file existed.
            File.Delete(Settings);
            Directory.CreateDirectory(Settings);
            try
            {
                // A second start, on the same UI thread, with the settings path now taken by a
                // folder.
                lisp = new Lisp();
                lisp.On(() => lisp.Editor.Close());
                Assert.True(lisp.Ended.WaitOne(10000));
            }
            finally
            {
                // The folder must go before the saved text can be written back under the same
                // name.
                Directory.Delete(Settings);
                if (saved != null) File.WriteAllText(Settings, saved);
            }
        }

        [Fact]
        public void TypedTextKeepsTheSchemesColourTabIndentsAndTheTitleShowsTheColumn()
        {
            using (Lisp lisp = new Lisp())
            {
                MyRichTextBox text = lisp.Editor.text_editor;
                // Switches to the scientific scheme. The standard scheme is restored at the end so
                // that the scheme saved at close is the usual one again.
                lisp.Call(lisp.Editor, "scientificToolStripMenuItem_Click", null, EventArgs.Empty);
                foreach (string c in new[] { "(", "a", ")", "b" })
                    lisp.On(() => text.SelectedText = c);
                lisp.On(() => lisp.Editor.ignore_selection = true);
                Assert.Equal("Lime Lime Lime Lime", lisp.On(() => string.Join(" ", new[] { 0, 1, 2, 3 }.Select(i => { text.Select(i, 1); return text.SelectionColor.Name; }))));
                lisp.On(() => lisp.Editor.ignore_selection = false);
                // Caret offset 9 lies after "abcd" on the third line (a,\n,b,c,\n take offsets
                // 0–4), which is the fifth column counting from one.
                lisp.On(() => { text.Text = "a\nbc\nabcdefg"; text.Select(9, 0); });
                Assert.EndsWith("line: 00003 pos: 005", lisp.On(() => lisp.Editor.Text));
                lisp.On(() => { text.Text = "ab"; text.Select(1, 0); });
                // ProcessCmdKey returns true when it has handled the key. Tab at the caret in "ab"
                // inserts five spaces, and Shift+Tab takes them out again.
                Assert.Equal(true, lisp.Call(text, "ProcessCmdKey", new Message(), Keys.Tab));
                Assert.Equal("a     b", lisp.On(() => text.Text));
                Assert.Equal(true, lisp.Call(text, "ProcessCmdKey", new Message(), Keys.Shift | Keys.Tab));
                Assert.Equal("ab", lisp.On(() => text.Text));
                lisp.Call(lisp.Editor, "standardToolStripMenuItem_Click", null, EventArgs.Empty);
            }
        }

        [Fact]
        public void OpenSaveLoadClearFindAndAbout()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string program = Path.Combine(dir, "program.lisp");
            File.WriteAllText(program, "(defun opened-fn () 'opened)\n(defglobal opened-value 5)\n");
            using (Lisp lisp = new Lisp())
            {
                MyRichTextBox text = lisp.Editor.text_editor;
                // Posted, not called: Invoke would not return until the modal file dialog closes,
                // and only ChooseFile closes it.
                lisp.Post(lisp.Editor, "fileToolStripMenuItem1_Click");
                lisp.ChooseFile(program);
                Lisp.Until(() => lisp.On(() => text.Text).Contains("opened-fn"));
                // Opening with FileShare.None throws IOException if the editor still holds the
                // file open.
                File.Open(program, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();

                lisp.On(() => text.Text = "(saved text)");
                lisp.Post(lisp.Editor, "save_menu_Click");
                lisp.ChooseFile(Path.Combine(dir, "saved.lisp"));
                // IOException counts as not yet done, since the file may still be held while it is
                // being written.
                Lisp.Until(() => { try { return File.ReadAllText(Path.Combine(dir, "saved.lisp")).Contains("(saved text)"); } catch (IOException) { return false; } });

                lisp.Post(lisp.Editor, "load_menu_Click");
                lisp.ChooseFile(program);
                // Load evaluates the file in the console; once the console shows the last
                // definition, both definitions are checked by calling them.
                Lisp.Until(() => lisp.On(() => lisp.Console.console_text.Text).Contains("opened-value"));
                Assert.Equal("(opened 5)", lisp.Eval("(list (opened-fn) opened-value)"));

                lisp.Call(lisp.Editor, "clear_menu_Click", null, EventArgs.Empty);
                Assert.Equal("", lisp.On(() => text.Text));

                lisp.On(() => text.Text = "ab ab");
                lisp.Call(lisp.Editor, "findToolStripMenuItem_Click", null, EventArgs.Empty);
                Form find = lisp.On(() => lisp.Editor.OwnedForms.First(f => f is FindDialog));
                lisp.On(() => Lisp.Field<TextBox>(find, "textBox1").Text = "ab");
                lisp.Call(find, "start_button_Click", null, EventArgs.Empty);
                lisp.Call(find, "next_button_Click", null, EventArgs.Empty);
                // In "ab ab", start selects the match at 0, and next selects the one at 3, length
                // 2.
                Assert.Equal("3 2", lisp.On(() => text.SelectionStart + " " + text.SelectionLength));
                lisp.On(() => text.Text = "ab");
                // With the text cut to "ab", no match remains past the current one, so next opens
                // a modal message box; it is therefore posted.
                lisp.Post(find, "next_button_Click");
                Assert.Equal("The text is not found", Lisp.Field<string>(lisp.CloseMessageBox(), "msgbox_text"));
                lisp.On(() => find.Close());

                lisp.Post(lisp.Editor, "AboutMenu_Click");
                Assert.Contains("Copyright", Lisp.Field<string>(lisp.CloseMessageBox(), "msgbox_text"));
            }
            // Deleted only after the program instance is disposed.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FontSizeAndSchemeComeBackAfterARestart()
        {
            // A settings file that cannot be read is written anew at the close.
            File.WriteAllText(Settings, "font:x\n");
            // Starting and closing with no other action rewrites the unreadable file; a "screen:"
            // entry shows the new content.
            using (Lisp lisp = new Lisp())
            {
            }
            Assert.Contains("screen:", File.ReadAllText(Settings));
            using (Lisp lisp = new Lisp())
            {
                lisp.On(() => { Lisp.Field<ToolStripMenuItem>(lisp.Editor, "font_12_menu").PerformClick(); Lisp.Field<ToolStripMenuItem>(lisp.Editor, "brightToolStripMenuItem").PerformClick(); });
            }
            using (Lisp lisp = new Lisp())
            {
                // The font size and the bright scheme (yellow text) chosen in the previous run are
                // read back from settings.
                Assert.Equal("12 Yellow", lisp.On(() => lisp.Editor.text_editor.Font.Size + " " + lisp.Editor.text_editor.ForeColor.Name));
                // Puts the font and scheme back to 10 and standard for later runs.
                lisp.On(() => { Lisp.Field<ToolStripMenuItem>(lisp.Editor, "font_10_menu").PerformClick(); Lisp.Field<ToolStripMenuItem>(lisp.Editor, "standardToolStripMenuItem").PerformClick(); });
            }
        }

        [Fact]
        public void PrintWritesTheFileToTheDefaultPrinter()
        {
            string file = Path.Combine(Path.GetTempPath(), "print-" + Guid.NewGuid().ToString("N") + ".lisp");
            File.WriteAllText(file, "(defun printed-function (x) x)");
            // The printed output is looked for as a PDF in the PDF folder of the user profile.
            string pdfs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // Set one second back, so a file stamped as the print starts still counts as new.
            DateTime start = DateTime.Now.AddSeconds(-1);
            using (Lisp lisp = new Lisp())
            {
                lisp.Call(lisp.Editor, "PrintDocument", file);
            }
            string text = null;
            // Polls for up to 60 seconds for a PDF written since the start whose text holds the
            // function name.
            Lisp.Until(() => Directory.Exists(pdfs) && (text = Directory.GetFiles(pdfs, "*.pdf")
                .Where(f => File.GetLastWriteTime(f) >= start).Select(PdfText).FirstOrDefault(t => t.Contains("printed-function"))) != null, 60);
            Assert.Contains("(defun printed-function (x) x)", text);
            File.Delete(file);
        }

        private static string PdfText(string pdf)
        {
            // "-" makes pdftotext write to standard output. It is read to the end before
            // WaitForExit, so a full pipe cannot block the child.
            using (Process p = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { RedirectStandardOutput = true, UseShellExecute = false }))
            {
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }

        [Fact]
        public void ReplaceOffersEveryMatchAndReplaceAllTheRest()
        {
            using (Lisp lisp = new Lisp())
            {
                MyRichTextBox text = lisp.Editor.text_editor;
                lisp.On(() => text.Text = "abcabc abc");
                lisp.Call(lisp.Editor, "replaceToolStripMenuItem_Click", null, EventArgs.Empty);
                Form dialog = lisp.On(() => lisp.Editor.OwnedForms.First(f => f is ReplaceDialog));
                // "zz" has no match, so start shows a message box, which is posted and closed; the
                // replace after it leaves the text unchanged.
                lisp.On(() => { Lisp.Field<TextBox>(dialog, "find_text").Text = "zz"; Lisp.Field<TextBox>(dialog, "replace_text").Text = "x"; });
                lisp.Post(dialog, "start_button_Click");
                lisp.CloseMessageBox();
                lisp.Call(dialog, "replace_button_Click", null, EventArgs.Empty);
                Assert.Equal("abcabc abc", lisp.On(() => text.Text));
                lisp.On(() => Lisp.Field<TextBox>(dialog, "find_text").Text = "abc");
                lisp.Call(dialog, "start_button_Click", null, EventArgs.Empty);
                lisp.Call(dialog, "replace_button_Click", null, EventArgs.Empty);
                // Replacing the first "abc" with "x" leaves "xabc abc", and the next match is
                // selected at offset 1, length 3.
                Assert.Equal("xabc abc|1|3", lisp.On(() => text.Text + "|" + text.SelectionStart + "|" + text.SelectionLength));
                lisp.Call(dialog, "replace_button_Click", null, EventArgs.Empty);
                // After the second replacement the remaining match, at offset 3, is selected.
                Assert.Equal("xx abc|3", lisp.On(() => text.Text + "|" + text.SelectionStart));
                // Queued from the UI thread because replace-all ends with a modal message box.
                lisp.On(() => lisp.Editor.BeginInvoke(new Action(() => lisp.Call(dialog, "replace_all_button_Click", null, EventArgs.Empty))));
                lisp.CloseMessageBox();
                Assert.Equal("xx x", lisp.On(() => text.Text));
                // An empty Find field, and a current match that the edited text no longer holds.
                lisp.On(() => Lisp.Field<TextBox>(dialog, "find_text").Text = "");
                lisp.On(() => lisp.Editor.BeginInvoke(new Action(() => lisp.Call(dialog, "replace_all_button_Click", null, EventArgs.Empty))));
                Assert.Equal("0 replacements", Lisp.Field<string>(lisp.CloseMessageBox(), "msgbox_text"));
                // Start finds "x" at offset 3, then the text is shortened to "ab", so the found
                // position no longer holds a match and nothing is replaced.
                lisp.On(() => { Lisp.Field<TextBox>(dialog, "find_text").Text = "x"; text.Text = "abcx"; });
                lisp.Call(dialog, "start_button_Click", null, EventArgs.Empty);
                lisp.On(() => text.Text = "ab");
                lisp.On(() => lisp.Editor.BeginInvoke(new Action(() => lisp.Call(dialog, "replace_all_button_Click", null, EventArgs.Empty))));
                Assert.Equal("0 replacements", Lisp.Field<string>(lisp.CloseMessageBox(), "msgbox_text"));
                Assert.Equal("ab", lisp.On(() => text.Text));
                lisp.On(() => dialog.Close());
            }
        }
    }
}
