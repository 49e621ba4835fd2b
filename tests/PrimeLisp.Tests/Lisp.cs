using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using PrimeLisp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrimeLisp.Tests
{
    /// <summary>
    /// Starts the program as its Main does (Program.Main on an STA thread), then gives the console
    /// lines the way the Run menu does and reads back what the console shows. Every start runs on
    /// the same UI thread, one after another, as in a process of the program's own: Mono's X11
    /// driver keeps some windows on the first thread that used it.
    /// </summary>
    public sealed class Lisp : IDisposable
    {
        private static readonly BlockingCollection<Action> starts = new BlockingCollection<Action>();
        /// <summary>
        /// Program.lispEditor, the editor that Program.Main runs.
        /// </summary>
        private static readonly FieldInfo editorField = typeof(LispEditor).Assembly.GetType("PrimeLisp.Program").GetField("lispEditor");

        public LispEditor Editor;
        /// <summary>
        /// Set when Program.Main has returned.
        /// </summary>
        public readonly ManualResetEvent Ended = new ManualResetEvent(false);

        /// <summary>
        /// A window of the UI thread that outlives each program run, for Nudge.
        /// </summary>
        private static Control uiWindow;

        static Lisp()
        {
            Thread ui = new Thread(() =>
            {
                uiWindow = new Control();
                IntPtr handle = uiWindow.Handle;
                foreach (Action start in starts.GetConsumingEnumerable()) start();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
        }

        public Lisp()
        {
            editorField.SetValue(null, null);
            starts.Add(() =>
            {
                typeof(LispEditor).Assembly.EntryPoint.Invoke(null, null);
                Ended.Set();
            });
            Until(() => (Editor = (LispEditor)editorField.GetValue(null)) != null && Editor.IsHandleCreated);
            Until(() => On(() => Editor.console.console_text.Text.EndsWith(LispConsole.PROMPT_CHAR + "\n")));
        }

        public LispConsole Console { get { return Editor.console; } }

        public T On<T>(Func<T> f)
        {
            return (T)Editor.Invoke(f);
        }

        public void On(Action f)
        {
            Editor.Invoke(f);
        }

        public static void Until(Func<bool> done, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end) throw new TimeoutException();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Queues the lines as console input and returns what the console printed for them, without
        /// the prompts and the "Time taken" lines.
        /// </summary>
        public string Eval(params string[] lines)
        {
            int start = On(() =>
            {
                Console.currentInput = new List<string>(lines);
                Console.enter_pressed = true;
                return Console.console_text.Text.LastIndexOf(LispConsole.PROMPT_CHAR);
            });
            string text = null;
            Until(() => (text = On(() =>
            {
                string t = Console.console_text.Text;
                bool done = Console.currentInput.Count == 0 && t.LastIndexOf(LispConsole.PROMPT_CHAR) > start
                    && t.EndsWith(LispConsole.PROMPT_CHAR + "\n");
                return done ? t.Substring(start + 1, t.Length - start - 3) : null;
            })) != null);
            return Regex.Replace(text, @"\s*Time taken:\S* sec\.", "").Trim();
        }

        /// <summary>
        /// Presses the Pause key in the console (KeyValue 19).
        /// </summary>
        public void Pause()
        {
            On(() => typeof(LispConsole).GetMethod("console_text_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Console, new object[] { Console.console_text, new KeyEventArgs(Keys.Pause) }));
        }

        /// <summary>
        /// Calls a private handler or method of the program's forms on the UI thread.
        /// </summary>
        public object Call(object target, string method, params object[] args)
        {
            return On(() => target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args));
        }

        public static T Field<T>(object target, string name)
        {
            FieldInfo field = null;
            for (Type type = target.GetType(); field == null; type = type.BaseType)
                field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            return (T)field.GetValue(target);
        }

        /// <summary>
        /// Runs a private handler of a form later on the UI thread, for handlers that show a dialog.
        /// </summary>
        public void Post(object target, string method)
        {
            On(() => Editor.BeginInvoke(new Action(() => Call(target, method, null, EventArgs.Empty))));
        }

        /// <summary>
        /// Types a path into the file dialog that the UI thread shows and presses its Open or Save
        /// button.
        /// </summary>
        public void ChooseFile(string path)
        {
            Form dialog = null;
            Until(() => On(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm")) != null));
            On(() =>
            {
                object fileDialog = Field<object>(dialog, "owner");
                Field<ComboBox>(fileDialog, "fileNameComboBox").Text = path;
                Field<Button>(fileDialog, "openSaveButton").PerformClick();
            });
        }

        /// <summary>
        /// Waits for the message box that the UI thread shows, closes it, waits until it is gone
        /// and returns its form.
        /// </summary>
        public Form CloseMessageBox()
        {
            Form box = null;
            Until(() => On(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"))) != null));
            On(() => box.Close());
            Until(() => On(() => !Application.OpenForms.Cast<Form>().Contains(box)));
            return box;
        }

        private static void Nudge()
        {
            Type xplat = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI");
            MethodInfo post = xplat.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .First(m => m.Name == "PostMessage" && m.GetParameters().Length == 4);
            post.Invoke(null, new object[] { uiWindow.Handle, Enum.ToObject(post.GetParameters()[1].ParameterType, 0), IntPtr.Zero, IntPtr.Zero });
        }

        /// <summary>
        /// Closes the editor without its question about saving the text.
        /// </summary>
        public void Dispose()
        {
            On(() =>
            {
                typeof(LispEditor).GetField("ask_to_save_text", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Editor, false);
                Editor.Close();
            });
            // Mono's GetMessage runs Invoke callbacks itself, so a close made inside the console's
            // wait loop is seen by the message loop only at its next message, which a real session
            // always brings; here an empty one is posted.
            for (int i = 0; i < 60 && !Ended.WaitOne(500); i++) Nudge();
            Assert.True(Ended.WaitOne(0), "the program's message loop did not end");
        }
    }
}
