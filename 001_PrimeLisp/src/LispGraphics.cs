/*
 * Implements the Lisp primitives that open, draw on and close a WinForms window. Create_Window
 * evaluates its forms and returns a ShowFormThread that wraps a new LispGraph. Lisp code passes
 * that object back as w to each Window1 method, which reaches the form through window.form. The
 * drawing methods evaluate their argument forms in order and check each one as a string or
 * integer, or as a float for mouse position. Each then hands Plot a shape name, a colour word and
 * an integer array. Outlined shapes pack the pen width into the top byte of that colour word,
 * while filled shapes and text pass the colour alone.
 */
using System;
using System.Windows.Forms;
using PrimeLisp_DLL;

namespace PrimeLisp
{
    /// <summary>
    /// Has no fields. The only per-window state reached from here is the LispGraph carried by each
    /// ShowFormThread, so calls on different windows share nothing in this class.
    /// </summary>
    public static class LispGraphics
    {
        /// <summary>
        /// Splits a packed 0xRRGGBB integer into its channels. The three-argument FromArgb gives an
        /// opaque colour, and any bits above the low 24 are ignored. Example: 0x336699 gives r 51,
        /// g 102, b 153.
        /// </summary>
        public static System.Drawing.Color IntToColor(int v)
        {
            // Shifting and then masking with 0xff keeps exactly one byte per channel. Even a
            // negative v therefore yields channels in 0 to 255, because the mask drops the sign
            // bits.
            int r = (v >> 16) & 0xff;
            int g = (v >> 8) & 0xff;
            int b = v & 0xff;
            return System.Drawing.Color.FromArgb(r, g, b);
        }

        /// <summary>
        /// Expects exactly 7 forms: name, x, y, width, height, background colour, and a final flag.
        /// Every form is evaluated before any check on its type. A name that is not a string, such
        /// as nil, gives a window without a title or control box.
        /// </summary>
        public static Object Create_Window(Object args1, LispContext context)
        {
            // Unlike in the Window1 methods, form holds only the primitive's name, and "ERROR: "
            // is prefixed at each throw.
            const string form = "create-window";
            // A null or non-list args1 becomes null here and is reported as zero arguments before
            // anything is evaluated.
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context, "ERROR: " + form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");

            // Exactly seven forms are required. Any other count falls through to the else branch,
            // which prints the whole argument list.
            if (args.Count == 7)
            {
                // The as-cast turns any non-string result into null, and name?.ToString() then
                // passes null on to LispGraph without raising an error.
                LispString name = SystemSymbols.SysEvaluate(args.car, context) as LispString;
                Object x = SystemSymbols.SysEvaluate(args[1], context);
                Object y = SystemSymbols.SysEvaluate(args[2], context);
                Object w = SystemSymbols.SysEvaluate(args[3], context);
                Object h = SystemSymbols.SysEvaluate(args[4], context);
                Object b = SystemSymbols.SysEvaluate(args[5], context);
                Object last = SystemSymbols.SysEvaluate(args[6], context);
                // The double cast unboxes each value as a long first, so only a boxed long passes;
                // a boxed int, a float or nil throws instead. An out-of-range long either wraps
                // when narrowed to int or, under checked arithmetic, throws into the same catch.
                int ix, iy, iw, ih, ib;
                try
                {
                    ix = (int)(long)x;
                    iy = (int)(long)y;
                    iw = (int)(long)w;
                    ih = (int)(long)h;
                    // ib is the background colour as 0xRRGGBB, turned into a Color by IntToColor
                    // at construction.
                    ib = (int)(long)b;
                }
                catch
                {
                    // The catch cannot tell which of the five casts failed, so it prints the whole
                    // unevaluated argument list.
                    throw new LispException(context, "ERROR: " + form, 0, 0, "ILLEGAL ARGUMENTS" + context.symbols.print.Text(args));
                }
                // The ShowFormThread built here is the value Lisp code keeps and later passes as
                // w. The seventh form counts as true for any non-nil value, so only nil gives
                // false.
                return new ShowFormThread(
                    new LispGraph(
                        name?.ToString(),
                        ix,
                        iy,
                        iw,
                        ih,
                        IntToColor(ib),
                        null,
                        null,
                        last != null));
            }
            else throw new LispException(context, "ERROR: " + form, 0, 0, "INCORRECT ARGUMENTS" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Has the same signature as CloseForm so that the method can be handed to Control.Invoke.
        /// </summary>
        private delegate void FormDelegate(LispGraph form);

        /// <summary>
        /// A WinForms control must be closed on the thread that created it. From any other thread
        /// InvokeRequired is true, so Invoke re-enters this method on the UI thread and blocks
        /// until it returns. On that second pass InvokeRequired is false and Close runs.
        /// </summary>
        public static void CloseForm(LispGraph form)
        {
            if (form.InvokeRequired)
            {
                form.Invoke(new FormDelegate(CloseForm), new object[] { form });
            }
            else
            {
                form.Close();
            }
        }

        /// <summary>
        /// window::close takes nothing besides the window, so any non-nil args1 is an error. w must
        /// be the ShowFormThread from Create_Window, because its form is handed straight to
        /// CloseForm. Returns nil.
        /// </summary>
        public static Object Window1Close(Object w, Object args1, LispContext context)
        {
            if (args1 != null)
                throw new LispException(context, "ERROR: window::close", 0, 0, "INCORRECT NUMBER OF ARGUMENTS");
            ShowFormThread window = w as ShowFormThread;
            CloseForm(window.form);
            return null;
        }

        public static Object Window1Line(Object w, Object args1, LispContext context)
        {
            // In every Window1 method, form holds the full error header, including the "ERROR: "
            // prefix.
            const string form = "ERROR: window::line";
            LispList args = args1 as LispList;
            // No forms at all arrive as nil, which fails the as-cast and is reported as zero
            // arguments.
            if (args == null) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");

            int argsize = args.Count;
            // The forms are colour, line width and then at least three coordinates. There is no
            // upper bound, and Plot receives however many coordinates follow.
            if (argsize < 5) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS" + context.symbols.print.Text(args));

            // w is not checked. window.form is first touched at the Plot call, after every
            // argument has been evaluated and validated.
            ShowFormThread window = w as ShowFormThread;

            // Error messages call args.car the second argument, so in every method the message
            // number is one more than the position in args.
            int color;
            if (!(Number.TryIntValue(out color, SystemSymbols.SysEvaluate(args.car, context))))
                throw new LispException(context, form, 0, 0, "THE SECOND ARGUMENT IS NOT A COLOR" + context.symbols.print.Text(args.car));
            // The count check guarantees that more forms remain, so the cdr here is a list.
            args = (LispList)args.cdr;

            int linewidth;
            if (!Number.TryIntValue(out linewidth, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE THIRD ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            // Colour and width have used two forms, so argsize - 2 slots hold exactly the
            // remaining values. For example, six forms leave four values in ary[0] to ary[3].
            int size = argsize - 2;
            int[] ary = new int[size];
            Object a1 = args, a = null;
            int n = 0;
            // Next hands out each remaining element in a and advances a1 until the list ends. Each
            // element is evaluated and then stored in order through ary[n++].
            while (LispList.Next(out a, ref a1))
            {
                a = SystemSymbols.SysEvaluate(a, context);
                // This message prints the evaluated value a, while the fixed-position checks print
                // the unevaluated args.car.
                if (!(Number.TryIntValue(out ary[n++], a))) throw new LispException(context, form, 0, 0, "ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(a));
            }
            // The colour word puts the width minus one into the top byte and the colour into the
            // low 24 bits. Example: width 3 and colour 0xFF0000 give 2<<24 | 0xFF0000 =
            // 0x02FF0000, and width 1 leaves the top byte zero. The colour is not masked, so bits
            // above 0xFFFFFF would overlap the width byte.
            window.form.Plot("line", new uint[1] { (uint)((linewidth - 1) << 24 | color) }, ary);
            return null;
        }

        /// <summary>
        /// Takes seven forms in fixed order: text, font name, size, colour, style, x, y. Here and
        /// in every method below, each form is evaluated and checked before the next one, so the
        /// first failure stops evaluation of the later forms.
        /// </summary>
        public static Object Window1Text(Object w, Object args1, LispContext context)
        {
            const string form = "ERROR: window::text";
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            int argsize = args.Count;
            if (argsize != 7) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS" + context.symbols.print.Text(args));
            ShowFormThread window = w as ShowFormThread;

            // The as-cast leaves ss null for any non-string result, including nil. The same
            // variable is then reused for the font name.
            LispString ss = SystemSymbols.SysEvaluate(args.car, context) as LispString;
            if (ss == null) throw new LispException(context, form, 0, 0, "THE SECOND ARGUMENT IS NOT A STRING" + context.symbols.print.Text(args.car));
            string s = ss.ToString();
            args = (LispList)args.cdr;

            ss = SystemSymbols.SysEvaluate(args.car, context) as LispString;
            if (ss == null) throw new LispException(context, form, 0, 0, "THE THIRD ARGUMENT IS NOT A STRING" + context.symbols.print.Text(args.car));
            string font = ss.ToString();
            args = (LispList)args.cdr;

            int size;
            if (!Number.TryIntValue(out size, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE FOURTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int color;
            if (!Number.TryIntValue(out color, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE FIFTH ARGUMENT IS NOT A COLOR" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            // size and style are plain integers passed through to Plot unchanged; no range is
            // checked here.
            int style;
            if (!Number.TryIntValue(out style, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE SIXTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int x;
            if (!Number.TryIntValue(out x, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE SEVENTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int y;
            if (!Number.TryIntValue(out y, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE LAST ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));

            // The colour goes to Plot without a width byte. The position is a two-element array,
            // and font, size, style and text follow as extra Plot arguments.
            window.form.Plot("text", new uint[1] { (uint)color }, new int[] { x, y }, font, size, style, s);

            return null;
        }

        /// <summary>
        /// Takes exactly five forms: colour, then x, y, width and height. A filled shape has no pen
        /// width, so the colour is passed to Plot as is.
        /// </summary>
        public static Object Window1Fill_Rectangle(Object w, Object args1, LispContext context)
        {
            const string form = "ERROR: window::fill-rectangle";
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            int argsize = args.Count;
            if (argsize != 5) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS" + context.symbols.print.Text(args));
            ShowFormThread window = w as ShowFormThread;

            int color;
            if (!Number.TryIntValue(out color, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE SECOND ARGUMENT IS NOT A COLOR" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int x;
            if (!Number.TryIntValue(out x, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE THIRD ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int y;
            if (!Number.TryIntValue(out y, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE FOURTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int width;
            if (!Number.TryIntValue(out width, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE FIFTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int height;
            if (!Number.TryIntValue(out height, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE LAST ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));

            // The four numbers go to Plot in the order they were read.
            window.form.Plot("fill_rectangle", new uint[1] { (uint)color }, new int[] { x, y, width, height });

            return null;
        }

        /// <summary>
        /// Matches Window1Fill_Rectangle in layout and checks, and differs only in the shape name
        /// given to Plot.
        /// </summary>
        public static Object Window1Fill_Ellipse(Object w, Object args1, LispContext context)
        {
            const string form = "ERROR: window::fill-ellipse";
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            int argsize = args.Count;
            if (argsize != 5) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS" + context.symbols.print.Text(args));
            ShowFormThread window = w as ShowFormThread;

            int color;
            if (!Number.TryIntValue(out color, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE SECOND ARGUMENT IS NOT A COLOR" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int x;
            if (!Number.TryIntValue(out x, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE THIRD ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int y;
            if (!Number.TryIntValue(out y, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE FOURTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int width;
            if (!Number.TryIntValue(out width, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE FIFTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int height;
            if (!Number.TryIntValue(out height, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE LAST ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));

            window.form.Plot("fill_ellipse", new uint[1] { (uint)color }, new int[] { x, y, width, height });

            return null;
        }

        /// <summary>
        /// Takes six forms: colour, pen width, x, y, width and height. The extra pen-width form is
        /// why six are required here against five for fill-rectangle.
        /// </summary>
        public static Object Window1Rectangle(Object w, Object args1, LispContext context)
        {
            const string form = "ERROR: window::rectangle";
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            int argsize = args.Count;
            if (argsize != 6) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS" + context.symbols.print.Text(args));

            ShowFormThread window = w as ShowFormThread;
            int color;
            if (!(Number.TryIntValue(out color, SystemSymbols.SysEvaluate(args.car, context))))
                throw new LispException(context, form, 0, 0, "THE SECOND ARGUMENT IS NOT A COLOR" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int size;
            if (!Number.TryIntValue(out size, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE THIRD ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int x;
            if (!Number.TryIntValue(out x, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE FOURTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int y;
            if (!Number.TryIntValue(out y, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE FIFTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int width;
            if (!Number.TryIntValue(out width, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE SIXTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int height;
            if (!Number.TryIntValue(out height, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE LAST ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));

            // The pen width is packed into the top byte as in Window1Line. Example: width 2 and
            // colour 0x0000FF give 1<<24 | 0xFF = 0x010000FF.
            window.form.Plot("rectangle", new uint[1] { (uint)((size - 1) << 24 | color) }, new int[] { x, y, width, height });
            return null;
        }

        /// <summary>
        /// Matches Window1Rectangle in layout, checks and colour packing, and differs only in the
        /// shape name "ellipse".
        /// </summary>
        public static Object Window1Ellipse(Object w, Object args1, LispContext context)
        {
            const string form = "ERROR: window::ellipse";
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            int argsize = args.Count;
            if (argsize != 6) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS" + context.symbols.print.Text(args));

            ShowFormThread window = w as ShowFormThread;
            int color;
            if (!(Number.TryIntValue(out color, SystemSymbols.SysEvaluate(args.car, context))))
                throw new LispException(context, form, 0, 0, "THE SECOND ARGUMENT IS NOT A COLOR" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int size;
            if (!Number.TryIntValue(out size, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE THIRD ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int x;
            if (!Number.TryIntValue(out x, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE FOURTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int y;
            if (!Number.TryIntValue(out y, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE FIFTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int width;
            if (!Number.TryIntValue(out width, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE SIXTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int height;
            if (!Number.TryIntValue(out height, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE LAST ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));

            // A pen width of 0 gives -1<<24, which the uint cast, in the default unchecked
            // context, turns into a top byte of 0xFF rather than zero.
            window.form.Plot("ellipse", new uint[1] { (uint)((size - 1) << 24 | color) }, new int[] { x, y, width, height });
            return null;
        }

        /// <summary>
        /// Takes seven forms: colour, x, y, width, height, start and sweep. There is no pen width,
        /// so the colour goes unpacked, and the six numbers reach Plot in that order.
        /// </summary>
        public static Object Window1Fill_Pie(Object w, Object args1, LispContext context)
        {
            const string form = "ERROR: window::fill-pie";
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            int argsize = args.Count;
            if (argsize != 7) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS" + context.symbols.print.Text(args));

            ShowFormThread window = w as ShowFormThread;
            int color;
            if (!(Number.TryIntValue(out color, SystemSymbols.SysEvaluate(args.car, context))))
                throw new LispException(context, form, 0, 0, "THE SECOND ARGUMENT IS NOT A COLOR" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int x;
            if (!Number.TryIntValue(out x, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE THIRD ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int y;
            if (!Number.TryIntValue(out y, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE FOURTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int width;
            if (!Number.TryIntValue(out width, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE FIFTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int height;
            if (!Number.TryIntValue(out height, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE SIXTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int start;
            if (!Number.TryIntValue(out start, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE SEVENTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int sweep;
            if (!Number.TryIntValue(out sweep, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE LAST ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            // All six integers share one array, so Plot tells them apart only by position: start
            // and sweep are the fifth and sixth entries.
            window.form.Plot("fill_pie", new uint[1] { (uint)color }, new int[] { x, y, width, height, start, sweep });
            return null;
        }

        /// <summary>
        /// Takes eight forms: the fill-pie layout with a pen width added after the colour, packed
        /// into the colour word as in Window1Line.
        /// </summary>
        public static Object Window1Arc(Object w, Object args1, LispContext context)
        {
            const string form = "ERROR: window::arc";
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            int argsize = args.Count;
            if (argsize != 8) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS" + context.symbols.print.Text(args));

            ShowFormThread window = w as ShowFormThread;
            int color;
            if (!(Number.TryIntValue(out color, SystemSymbols.SysEvaluate(args.car, context))))
                throw new LispException(context, form, 0, 0, "THE SECOND ARGUMENT IS NOT A COLOR" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int size;
            if (!Number.TryIntValue(out size, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE THIRD ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int x;
            if (!Number.TryIntValue(out x, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE FOURTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int y;
            if (!Number.TryIntValue(out y, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE FIFTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int width;
            if (!Number.TryIntValue(out width, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE SIXTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int height;
            if (!Number.TryIntValue(out height, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE SEVENTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int start;
            if (!Number.TryIntValue(out start, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE EIGHTH ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int sweep;
            if (!Number.TryIntValue(out sweep, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE LAST ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));

            // Example: colour 0x00FF00 with pen width 4 gives 3<<24 | 0x00FF00 = 0x0300FF00.
            window.form.Plot("arc", new uint[1] { (uint)((size - 1) << 24 | color) }, new int[] { x, y, width, height, start, sweep });

            return null;
        }

        /// <summary>
        /// Takes eleven forms: text, size, colour and then eight numbers. Unlike in the drawing
        /// methods, the trailing values are read as floats rather than integers.
        /// </summary>
        public static Object Window1Mouse_Position(Object w, Object args1, LispContext context)
        {
            const string form = "ERROR: window::mouse-position";
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            int argsize = args.Count;
            if (argsize != 11) throw new LispException(context, form, 0, 0, "INCORRECT NUMBER OF ARGUMENTS" + context.symbols.print.Text(args));

            ShowFormThread window = w as ShowFormThread;

            LispString ss = SystemSymbols.SysEvaluate(args.car, context) as LispString;
            if (ss == null) throw new LispException(context, form, 0, 0, "THE SECOND ARGUMENT IS NOT A STRING" + context.symbols.print.Text(args.car));
            string text = ss.ToString();
            args = (LispList)args.cdr;

            int size;
            if (!Number.TryIntValue(out size, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE THIRD ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            int color;
            if (!Number.TryIntValue(out color, SystemSymbols.SysEvaluate(args.car, context)))
                throw new LispException(context, form, 0, 0, "THE FOURTH ARGUMENT IS NOT A COLOR" + context.symbols.print.Text(args.car));
            args = (LispList)args.cdr;

            // Eleven forms minus the three already consumed leave exactly eight, which matches the
            // array length, so n runs from 0 to 7.
            float[] a = new float[8];
            Object a1 = args, o = null;
            int n = 0;
            // Each remaining form is evaluated and stored as a float in order, and the first value
            // that is not a number stops the loop with an error.
            while (LispList.Next(out o, ref a1))
            {
                o = SystemSymbols.SysEvaluate(o, context);
                if (!(Number.TryFloatValue(out a[n++], o))) throw new LispException(context, form, 0, 0, "ARGUMENT IS NOT A NUMBER" + context.symbols.print.Text(o));
            }

            // The colour is cast to uint with no width byte, and the eight floats go to
            // MousePosition as a single array. Returns nil.
            window.form.MousePosition((uint)color, text, size, a);
            return null;
        }
    }
}
