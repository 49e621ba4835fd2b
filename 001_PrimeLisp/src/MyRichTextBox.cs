using System.Windows.Forms;

namespace PrimeLisp
{
    /*  
     *  This code implements the inheritance of a text box.
     *  The text box is modified to automatically execute
     *  the automatic input of TAB(5 spaces) and its removal with Shift+TAB.
     */

    public class MyRichTextBox : RichTextBox
    {
        /// <summary>
        /// Five spaces make up one indent step, both for Tab insertion and for Shift+Tab removal.
        /// </summary>
        private const string    tabs = "     ";

        protected override bool ProcessCmdKey(ref Message m, Keys keyData)
        {
            if(keyData == Keys.Tab) {
                int index = SelectionStart;

                // Replacing Text resets the caret, so the position is saved before and restored
                // after.
                Text = Text.Substring(0,SelectionStart)+tabs+
                   Text.Substring(SelectionStart);
                SelectionStart = index + tabs.Length;
                // The key is handled here, so it neither moves the focus nor adds a tab.
                return true;
            }

            if(keyData == (Keys.Shift|Keys.Tab)) {
                int pos = SelectionStart;

                // Only removes an indent if exactly five spaces sit right before the caret;
                // otherwise nothing changes.
                if(pos >= tabs.Length  &&
                 Text.Substring(pos-tabs.Length, tabs.Length) == tabs) {
                    Text = Text.Substring(0, pos-tabs.Length)+
                        Text.Substring(pos);
                    SelectionStart = pos-tabs.Length;
                }

                return true;
            }

            return base.ProcessCmdKey(ref m, keyData);
        }

        public MyRichTextBox()
        {
        }

    }

}
