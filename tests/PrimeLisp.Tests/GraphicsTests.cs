/*
 * Opens drawing windows, line graphs and bar graphs from Lisp through one shared fixture, then
 * inspects them. It reaches the forms through the editor's forms list and GraphWindow.list, and
 * checks the editor's enabled state through Mono's internal XplatUI. Red paints a FunctionGraph
 * into a bitmap and samples pixels, so plot geometry can be checked without a screen. Each test
 * closes the windows it opens.
 */
using System.Drawing;
using System.Linq;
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
            // The newest window is the last one in the editor's list.
            LispGraph form = lisp.Editor.forms[lisp.Editor.forms.Count - 1];
            Assert.Equal(new Point(100, 600), form.Location);
            // XplatUI is internal to Mono's Windows Forms, so IsEnabled is found by reflection and
            // called on the UI thread.
            MethodInfo isEnabled = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("IsEnabled", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            Assert.True((bool)lisp.On(() => isEnabled.Invoke(null, new object[] { lisp.Editor.Handle })));
            Assert.Equal("nil", lisp.Eval("(line w #xFF0000 2 0 0 100 100)"));
            // Ten rounds of every drawing call; the loop counter, 10, is the result.
            Assert.Equal("10", lisp.Eval("(let ((i 0)) (while (< i 10) (text w \"hi\" \"Arial\" 10 #x0000FF 0 10 10) (line w 0 1 0 0 50 50) "
                + "(rectangle w 255 1 5 5 40 40) (fill-ellipse w 65280 10 10 20 20) (arc w 0 1 0 0 30 30 0 90) (setq i (+ i 1))) i)"));
            lisp.Eval("(close w)");
        }

        [Fact]
        public void LineGraphHasItsTitleOnAWhiteBackground()
        {
            lisp.Eval("(defglobal g (line-graph \"Title\" \"x\" \"y\" 0 10 0 10 (list (function sin)) 10 5 (list 255)))");
            // The newest graph window is the last one in the list, and its f holds the
            // FunctionGraph.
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
            // Forty printed lines make the console scroll; the next entry must still answer while
            // the windows stay open.
            lisp.Eval("(for ((i 0 (+ i 1))) ((= i 40)) (print i))");
            Assert.Equal("3", lisp.Eval("(+ 1 2)"));
            // close gives nil for the drawing window and t for each graph.
            Assert.Equal("(nil t t)", lisp.Eval("(list (close w2) (close g2) (close g3))"));
        }

        [Fact]
        public void AFixedWindowShowsTheMousePositionUnscaled()
        {
            lisp.Eval("(defglobal wf (create-window \"Fixed\" 100 500 300 200 #xFFFFFF nil))");
            lisp.Eval("(mouse-position wf \"Arial\" 10 0 0 300 0 200 0 300 0 200)");
            LispGraph form = lisp.Editor.forms[lisp.Editor.forms.Count - 1];
            lisp.Call(form, "Show", 150, 100);
            // For this fixed window, Show is expected to store the pixel position 150, 100
            // unchanged.
            Assert.Equal("150 100", Lisp.Field<float>(form, "showX") + " " + Lisp.Field<float>(form, "showY"));
            lisp.Eval("(close wf)");
        }

        /// <summary>
        /// Paints the graph of the samples, over x from 0 to 10 and y from 1 to 10, into a bitmap
        /// and tells, for each (x, y) point, whether it was painted red.
        /// </summary>
        private string Red(bool bar, double[,] samples, params double[] points)
        {
            // Runs on the UI thread, where the graph form is created and painted.
            return lisp.On(() =>
            {
                using (FunctionGraph graph = new FunctionGraph("t", "x", "y", 0, 10, 1, 10, samples, bar, 0xFFFFFF, 0, new[] { 0xFF0000 }))
                using (Bitmap bitmap = new Bitmap(graph.ClientSize.Width, graph.ClientSize.Height))
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    // The paint handler is private, so it is invoked directly with the bitmap's
                    // Graphics.
                    typeof(FunctionGraph).GetMethod("LispGraph_Paint", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(graph, new object[] { graph, new PaintEventArgs(g, graph.ClientRectangle) });
                    // The plot runs from pixel 120 to width - 50 across and from height - 100 up to 20.
                    int right = bitmap.Width - 50, bottom = bitmap.Height - 100;
                    // Points come in x, y pairs. x maps to 120 + (right-120)*x/10 and y to bottom
                    // + (20-bottom)*(y-1)/9, so x=0 falls on pixel 120, x=10 on right, y=1 on
                    // bottom and y=10 on 20.
                    return string.Join(" ", Enumerable.Range(0, points.Length / 2).Select(i =>
                        bitmap.GetPixel((int)(120 + (right - 120) * points[2 * i] / 10), (int)(bottom + (20 - bottom) * (points[2 * i + 1] - 1) / 9)).ToArgb() == Color.Red.ToArgb()));
                }
            });
        }

        [Fact]
        public void ALineReachesItsLastSampleAndBarsStandOnTheXAxis()
        {
            // The point (9, 5) is near the right end, so it is red only if the line at height 5
            // runs on to the last sample.
            Assert.Equal("True", Red(false, new double[,] { { 5, 5, 5 } }, 9, 5));
            // Bars of height 5: (3, 3) lies inside a bar that starts at the x axis, while (3, 8)
            // lies above it.
            Assert.Equal("True False", Red(true, new double[,] { { 5, 5, 5, 5 } }, 3, 3, 3, 8));
        }

        [Fact]
        public void AnAbortedThreadIsReportedAborted()
        {
            // The thread loops forever; it is aborted after 0.2 seconds, and its status is read
            // after another 0.5 seconds.
            Assert.Equal("aborted", lisp.Eval("(let ((th (create-thread (while t (thread-sleep 0.01))))) (thread-sleep 0.2) (abort-thread th) (thread-sleep 0.5) (thread-status th))"));
        }
    }
}
