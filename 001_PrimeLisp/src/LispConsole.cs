/*
 * Turns a Windows Forms window holding one RichTextBox into a text console for the Lisp
 * interpreter. Output methods append text to the box and move the caret to the end. ReadLine
 * writes a prompt ending in PROMPT_CHAR, then pumps the message loop until the KeyPress handler
 * sets enter_pressed or running is cleared, and returns a queued line from currentInput or else
 * the typed line above the caret. Every public read and write method checks InvokeRequired and
 * re-runs itself on the UI thread, so any thread can call them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace PrimeLisp
{
    public class LispConsole : Form
    {

        /// <summary>
        /// Marks where a prompt ends; ProcessLines, GetLastLine and GetLineBeforeIndex treat only
        /// text after the last PROMPT_CHAR on a line as user input.
        /// </summary>
        public const char PROMPT_CHAR = '►';

        /// <summary>
        /// 'no close'. remove [x] button
        /// </summary>
        private const int CP_NOCLOSE_BUTTON = 512;

        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.RichTextBox console_text;
        /// <summary>
        /// Pending input lines; ReadLine takes index 0 and removes it, and serves these before
        /// showing a prompt or waiting for a key.
        /// </summary>
        public List<string> currentInput;
        private Bitmap b;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LispConsole));
            this.console_text = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // console_text
            // 
            this.console_text.AcceptsTab = true;
            this.console_text.BackColor = System.Drawing.Color.White;
            this.console_text.DetectUrls = false;
            this.console_text.Dock = System.Windows.Forms.DockStyle.Fill;
            this.console_text.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.console_text.ForeColor = System.Drawing.Color.Black;
            this.console_text.Location = new System.Drawing.Point(0, 0);
            this.console_text.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
            this.console_text.Name = "console_text";
            this.console_text.Size = new System.Drawing.Size(594, 462);
            this.console_text.TabIndex = 0;
            this.console_text.Text = "";
            this.console_text.KeyDown += new System.Windows.Forms.KeyEventHandler(this.console_text_KeyDown);
            this.console_text.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.console_text_KeyPress);
            // 
            // LispConsole
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(594, 462);
            this.Controls.Add(this.console_text);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = System.Windows.Forms.ImeMode.HangulFull;
            this.Name = "LispConsole";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Prime-Lisp Console";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// While true, ReadLine keeps waiting for Enter; once it is false, a waiting ReadLine
        /// returns "" instead of reading the text box.
        /// </summary>
        public bool running = true;
        /// <summary>
        /// Starts true and is only cleared here by the key-down handler when the key value is 19.
        /// </summary>
        public bool loop = true;
        public LispConsole()
        {
            InitializeComponent();


            this.Location = new System.Drawing.Point(400, 200);
            // Fills an 8 by 15 bitmap with magenta, then paints columns 2 to 5 of rows 2 to 12
            // black, a 4 by 11 block.
            b = new Bitmap(8, 15);
            for (int i = 0; i < 8; ++i)
            {
                for (int j = 0; j < 15; ++j)
                {
                    b.SetPixel(i, j, Color.Magenta);
                }
            }
            for (int i = 2; i < 6; ++i)
            {
                for (int j = 2; j < 13; ++j)
                {
                    b.SetPixel(i, j, Color.Black);
                }
            }

            this.Refresh();
        }

        /// <summary>
        /// return number of lines in the console
        /// </summary>
        /// <returns></returns>
        private int GetLineCount()
        {
            int length = console_text.Text.Length;
            string str = console_text.Text;
            int i = 0;
            int lines = 0;
            // Counts newline characters and adds one, so empty text gives 1 and "a\nb" gives 2.
            for (i = 0; i < length; ++i)
            {
                if (str[i] == '\n')
                {
                    lines++;
                }
            }
            return lines + 1;
        }

        /// <summary>
        /// split input into lines, removing text up to the last prompt in each line
        /// return list of input lines
        /// </summary>
        /// <param name="s"></param>
        private static List<string> ProcessLines(string s)
        {
            // Splitting on both '\n' and '\r' with RemoveEmptyEntries drops the empty piece
            // between "\r\n" and any blank lines, so the result holds only non-empty lines.
            string[] lines = s.Split(new char[2] { '\n', '\r' },StringSplitOptions.RemoveEmptyEntries);
            int len = lines.Length;
            List<string> ll = new List<string>();
            for (int i = 0; i < lines.Length; ++i)
            {
                string w = lines[i];
                // Only text after the last prompt is kept, with no trimming: "x► (car l)" becomes
                // " (car l)", while a line without a prompt is kept whole.
                int lastPrompt = w.LastIndexOf(PROMPT_CHAR);
                if (lastPrompt != -1)
                {
                    //contains prompt
                    w = w.Substring(lastPrompt + 1);
                }
                ll.Add(w);
            }

            return ll;
        }

        private string GetLines(int m)
        {
            int length = console_text.Text.Length;
            string str = console_text.Text;
            int i = 0;
            int lines=0;
            // Returns the text after the m-th newline, found at the moment the count reaches m:
            // for "a\nb\nc" and m = 2 the second newline is at index 3, giving "c"; fewer than m
            // newlines gives "".
            for (i = 0; i < length; ++i)
            {
                if (str[i] == '\n')
                {
                    lines++;
                }
                if (lines == m)
                {
                    string s1 = str.Substring(i + 1);
                    return s1;
                }
            }
            return "";
        }

        /// <summary>
        /// return last line
        /// </summary>
        /// <returns></returns>
        private string GetLastLine()
        {
            int length = console_text.Text.Length;
            string str = console_text.Text;
            int i = length - 1;
            // Scans back from the end to the last PROMPT_CHAR, so only the text typed after the
            // most recent prompt is returned, trimmed of spaces, tabs and line breaks; if the scan
            // reaches index 0, null is returned.
            while(i>0 && str[i] != PROMPT_CHAR)
            {
                //search PROMPT
                i--;
            }
            if (i <= 0)
                return null;

            if (str[i] == PROMPT_CHAR)
            {
                //prompt
                return str.Substring(i + 1).Trim(new char[4] { ' ', '\n', '\r','\t'});
            }

            return null;
        }

        /// <summary>
        /// get line before the line in which index is
        /// </summary>
        /// <param name="index"></param>
        private string GetLineBeforeIndex(int index)
        {
            string str = console_text.Text;
            // index is the start of a line; the first loop steps back to the newline that ends the
            // line before it, the second to the newline or prompt before that. For "x►\nabc\n"
            // with index 7, end is 6, the start is 3 and "abc" is returned.
            --index;
            while (str[index] != '\n' )
            {
                --index;
            }

            int end = index;
            --index;
            while ( index >= 0  && str[index] != '\n' && str[index] != PROMPT_CHAR)
                --index;

            ++index;
            int length = end - index;
            return str.Substring(index, length);
        }

        /// <summary>
        /// move caret to the head of the lastline
        /// </summary>
        public void MoveCaretToEnd()
        {
            int index = console_text.Text.Length - 1;
            if (index >= 0)
            {
                console_text.Select(index, 0);
                console_text.ScrollToCaret();
            }
        }

        public bool enter_pressed = false;
        /// <summary>
        /// putput prompt, and after input end, return input string
        /// should be thread-safe
        /// </summary>
        /// <param name="prompt"></param>
        /// <returns></returns>
        public string ReadLine(string prompt)
        {
            // From another thread the call is re-run on the UI thread through Invoke, which blocks
            // the caller until the line is read.
            if (console_text.InvokeRequired)
            {
                return (string)console_text.Invoke(new ReadDelegate(ReadLine), new object[] { prompt });
            }
            else
            {
                // Cleared first so an Enter pressed during an earlier read cannot end this one at
                // once.
                this.enter_pressed = false;
                string s1 ;
                if (currentInput != null && currentInput.Count>0)
                {
                    //available
                    s1 =  currentInput[0];
                    currentInput.RemoveAt(0);
                    return s1;
                }
                else
                {
                    // The prompt and marker go on their own line followed by a newline, so input
                    // is typed on the empty line below the marker.
                    console_text.Text = console_text.Text + '\n' +
                                                   prompt + PROMPT_CHAR +'\n';
                    MoveCaretToEnd();
                    this.Refresh();
                    // DoEvents lets the text box process keys and run console_text_KeyPress on
                    // this same thread; without it enter_pressed could never change and the loop
                    // would not end.
                    while (running && !enter_pressed)
                    {
                        //wait for enter key
                        System.Windows.Forms.Application.DoEvents();
                    }

                    if (!running)
                    {
                        return "";
                    }

                    // A line queued in currentInput while waiting wins over the typed text.
                    if (currentInput != null && currentInput.Count > 0)
                    {
                        //enter key pressed ,input list has been set
                        s1 = currentInput[0];
                        currentInput.RemoveAt(0);
                        return s1;
                    }
                    else
                    {
                        //current cursor line
                        int first = console_text.GetFirstCharIndexOfCurrentLine();
                        string s = GetLineBeforeIndex(first);
                        return s;

                    }
                }
            }
        }

        delegate string ReadDelegate(string s);

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // OR-ing keeps every class style the base form sets and only adds this bit.
                createParams.ClassStyle = createParams.ClassStyle | CP_NOCLOSE_BUTTON;
                return createParams;
            }
        }



        delegate string SimpleReadDelegate();

        /// <summary>
        /// thread safe version
        /// blocking method
        /// </summary>
        /// <returns></returns>
        public string ReadLine()
        {
            if (console_text.InvokeRequired)
            {
                return (string)console_text.Invoke(new SimpleReadDelegate(ReadLine));
            }
            else
            {
                // An empty prompt makes the prompt line show only PROMPT_CHAR.
                return ReadLine("");
            }
        }

        delegate void SimpleWriteDelegate(string s);

        /// <summary>
        /// thread-safe version
        /// </summary>
        /// <param name="s"></param>
        public void WriteLine(string s)
        {
            if (console_text.InvokeRequired)
            {
                console_text.Invoke(new SimpleWriteDelegate(WriteLine),new object[]{ s});
            }
            else
            {
                //UI thread
                console_text.Text = console_text.Text + s +'\n';
                MoveCaretToEnd();
            }
        }

        delegate void WriteDelegate(string f, params object[] obj);

        /// <summary>
        /// thread-safe version
        /// </summary>
        /// <param name="f"></param>
        public void WriteLine(string format, params object[] obj)
        {
            if (this.InvokeRequired)
            {
                // The format and the argument array are passed on together, so the call re-entered
                // on the UI thread formats them there.
                this.Invoke(new WriteDelegate(WriteLine), format, obj);
            }
            else
            {
                //UI thread
                this.console_text.Text =
                    console_text.Text + string.Format(format, obj) + '\n';
                MoveCaretToEnd();
            }
        }

        public void Write(string s)
        {
            if (console_text.InvokeRequired)
            {
                console_text.Invoke(new SimpleWriteDelegate(Write), new object[] { s });
            }
            else
            {
                //UI thread
                console_text.Text = console_text.Text + s + ' ';
                MoveCaretToEnd();
            }
        }

        public void Write(string format, params object[] obj)
        {
            if (this.console_text.InvokeRequired)
            {
                this.console_text.Invoke(new WriteDelegate(Write), format, obj);
            }
            else
            {
                //UI thread
                this.console_text.Text =
                    console_text.Text + string.Format(format, obj) + ' ';
                MoveCaretToEnd();
            }
        }

        /// <summary>
        /// to detect enter key
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void console_text_KeyPress(object sender, KeyPressEventArgs e)
        {
            char code = e.KeyChar;
            // The Enter key arrives here as '\r'; setting the flag ends the wait loop in ReadLine.
            if (code == '\r')
            {
                enter_pressed = true;
            }
        }
        private void console_text_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyValue == 19)
                loop = false;
        }
    }
}
