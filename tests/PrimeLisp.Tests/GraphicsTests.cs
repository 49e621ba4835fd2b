using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PrimeLisp.Tests
{
    public class GraphicsTests : IClassFixture<Lisp>
    {
        private readonly Lisp lisp;

        public GraphicsTests(Lisp lisp)
        {
            this.lisp = lisp;
        }

        [Fact]
        public void AWindowLeavesTheEditorEnabledAndTakesDrawingEntries()
        {
            lisp.Eval("(defglobal w (create-window \"Demo\" 100 600 300 200 #xFFFFFF nil))");
            LispGraph form = lisp.Editor.forms[lisp.Editor.forms.Count - 1];
            Assert.Equal(new Point(100, 600), form.Location);
            MethodInfo isEnabled = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("IsEnabled", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            Assert.True((bool)lisp.On(() => isEnabled.Invoke(null, new object[] { lisp.Editor.Handle })));
            Assert.Equal("nil", lisp.Eval("(line w #xFF0000 2 0 0 100 100)"));
            Assert.Equal("10", lisp.Eval("(let ((i 0)) (while (< i 10) (text w \"hi\" \"Arial\" 10 #x0000FF 0 10 10) (line w 0 1 0 0 50 50) "
                + "(rectangle w 255 1 5 5 40 40) (fill-ellipse w 65280 10 10 20 20) (arc w 0 1 0 0 30 30 0 90) (setq i (+ i 1))) i)"));
            lisp.Eval("(close w)");
        }

        [Fact]
        public void LineGraphHasItsTitleOnAWhiteBackground()
        {
            lisp.Eval("(defglobal g (line-graph \"Title\" \"x\" \"y\" 0 10 0 10 (list (function sin)) 10 5 (list 255)))");
            FunctionGraph graph = GraphWindow.list[GraphWindow.list.Count - 1].f;
            Assert.Equal("Title", graph.Text);
            Assert.Equal(Color.White.ToArgb(), graph.BackColor.ToArgb());
            lisp.Eval("(close g)");
        }

        [Fact]
        public void TheConsoleScrollsAndAnswersWhileWindowsAreOpen()
        {
            lisp.Eval("(defglobal w2 (create-window \"Demo\" 100 500 400 300 #xFFFFFF nil))");
            lisp.Eval("(defglobal g2 (line-graph \"L\" \"x\" \"y\" 0 10 0 10 (list (function sin)) 10 5 (list 255)))");
            lisp.Eval("(defglobal g3 (bar-graph \"B\" \"x\" \"y\" 0 10 0 10 (list (function sin)) 10 5 (list 255) 10))");
            lisp.Eval("(for ((i 0 (+ i 1))) ((= i 40)) (print i))");
            Assert.Equal("3", lisp.Eval("(+ 1 2)"));
            Assert.Equal("(nil t t)", lisp.Eval("(list (close w2) (close g2) (close g3))"));
        }

        [Fact]
        public void AnAbortedThreadIsReportedAborted()
        {
            Assert.Equal("aborted", lisp.Eval("(let ((th (create-thread (while t (thread-sleep 0.01))))) (thread-sleep 0.2) (abort-thread th) (thread-sleep 0.5) (thread-status th))"));
        }
    }
}
