/*
 * Implements Lisp built-ins for numeric arrays called crystals (fitting, polynomial evaluation,
 * linking, transposing, expanding, reducing, element-wise mapping, querying dimensions) and for
 * line and bar graph windows. Each built-in receives its raw argument list and the Lisp context,
 * checks the argument count, then evaluates arguments in order with SysEvaluate and checks each
 * result's type before handing the values to Crystal or FunctionGraph. Bad input is reported as a
 * LispException whose message includes the printed form of the offending argument or argument
 * list. The class also holds static state shared across all callers: a time limit, evaluation and
 * recursion counters, a gensym counter and two shared symbols.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using PrimeLisp_DLL;

namespace PrimeLisp
{
    /// <summary>
    /// Shape of a built-in that gets its arguments unevaluated with the calling context; every
    /// built-in in this file has this signature and evaluates its own arguments.
    /// </summary>
    public delegate object StandardForm(object args, LispContext context);
    /// <summary>
    /// Like StandardForm but with a receiver object passed ahead of the arguments.
    /// </summary>
    public delegate object StandardMethod(object obj, Object args, LispContext context);

    public partial class SystemSymbols
    {
        // Polyfit Function
        public static Object Polyfit(Object args1, LispContext context)
        {
            // A null or non-list argument object means no arguments were given, so the count is
            // reported as 0.
            LispList args = args1 as LispList;
            if (args == null)
            {
                throw new LispException("ERROR: polyfit", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
            }
            int argsLength = args.Count;
            // Accepts 3 to 5 arguments: sample matrix, targets, an integer, plus up to two extra
            // integers that pick the Poly2 or Poly3 variant.
            if (argsLength < 3 || argsLength > 5)
            {
                throw new LispException("ERROR: polyfit", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(args1));
            }
            Object valA = SysEvaluate(args.car, context);
            Crystal crystalA = valA as Crystal;
            if (crystalA == null)
            {
                throw new LispException("ERROR: polyfit", 0, 0, "FIRST ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(args.car) + " VALUE:" + context.symbols.print.Text(valA));
            }
            int dimA = crystalA.sizes.Length;
            if (dimA != 2)
            {
                throw new LispException("ERROR: polyfit", 0, 0, "THE NUMBER OF DIMENSIONS OF THE FIRST ARGUMENT IS NOT 2:" + context.symbols.print.Text(dimA));
            }
            // The sample matrix needs one column per variable, and the variable count follows from
            // the argument count: 3 arguments require an n×1 matrix, 4 require n×2, 5 require n×3.
            if (crystalA.sizes[1] != argsLength - 2)
            {
                throw new LispException("ERROR: polyfit", 0, 0, "FIRST ARGUMENT IS INCORRECT:" + context.symbols.print.Text(crystalA));
            }
            Object valB = SysEvaluate(args[1], context);
            Crystal crystalB = valB as Crystal;
            if (crystalB == null)
            {
                throw new LispException("ERROR: polyfit", 0, 0, "SECOND ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(args[1]) + " VALUE:" + context.symbols.print.Text(valB));
            }
            int dimB = crystalB.sizes.Length;
            if (dimB != 1)
            {
                throw new LispException("ERROR: polyfit", 0, 0, "THE NUMBER OF DIMENSIONS OF THE SECOND ARGUMENT IS NOT 1:" + context.symbols.print.Text(dimB));
            }
            // Each row of the first crystal must pair with one element of the second, so the row
            // count must equal the vector length.
            if (crystalA.sizes[0] != crystalB.sizes[0])
            {
                throw new LispException("ERROR: polyfit", 0, 0, "ARGUMENTS ARE INCOMPATIBLE:" + context.symbols.print.TextElems(args1));
            }
            Object valC = SysEvaluate(args[2], context);
            bool test = Number.TryIntValue(out int poly_max, valC);
            if (!test)
            {
                throw new LispException("ERROR: polyfit", 0, 0, "THE THIRD ARGUMENT CANNOT BE CONVERTED TO AN INTEGER:" + context.symbols.print.Text(args[2]) + " VALUE:" + context.symbols.print.Text(valC));
            }
            // The argument count picks the fit routine, so later arguments are evaluated only when
            // present.
            if (argsLength == 3)
            {
                return Crystal.Poly1(poly_max, crystalA, crystalB);
            }

            Object valD = SysEvaluate(args[3], context);
            test = Number.TryIntValue(out int poly_splits, valD);
            if (!test)
            {
                throw new LispException("ERROR: polyfit", 0, 0, "THE FOURTH ARGUMENT CANNOT BE CONVERTED TO AN INTEGER:" + context.symbols.print.Text(args[3]) + " VALUE:" + context.symbols.print.Text(valD));
            }

            if (argsLength == 4)
            {
                return Crystal.Poly2(poly_max, poly_splits, crystalA, crystalB);
            }

            Object valE = SysEvaluate(args[4], context);
            test = Number.TryIntValue(out int poly_splits2, valE);
            if (!test)
            {
                throw new LispException("ERROR: polyfit", 0, 0, "THE FIFTH ARGUMENT CANNOT BE CONVERTED TO AN INTEGER:" + context.symbols.print.Text(args[4]) + " VALUE:" + context.symbols.print.Text(valE));
            }
            return Crystal.Poly3(poly_max, poly_splits, poly_splits2, crystalA, crystalB);
        }
        // polynomial method
        public static Object Polynomial(Object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null)
            {
                throw new LispException("ERROR: polynomial", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
            }
            int argsLength = args.Count;
            // Takes a coefficient crystal and one to three coordinates.
            if (argsLength < 2 || argsLength > 4)
            {
                throw new LispException("ERROR: polynomial", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(args1));
            }
            Object valA = SysEvaluate(args.car, context);
            Crystal crystalA = valA as Crystal;
            if (crystalA == null)
            {
                throw new LispException("ERROR: polynomial", 0, 0, "FIRST ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(args.car) + " VALUE:" + context.symbols.print.Text(valA));
            }
            int dimA = crystalA.sizes.Length;
            // After dropping the crystal from the count, argsLength is the number of coordinates
            // and must match the crystal's rank; (polynomial c x y) therefore needs a 2-D c.
            argsLength--;
            if (dimA != argsLength)
            {
                throw new LispException("ERROR: polynomial", 0, 0, "THE NUMBER OF PARAMETERS IS INCOMPATIBLE WITH THE POLYNOMIAL DIMENSIONS:" + context.symbols.print.TextElems(args1));
            }
            Object valB = SysEvaluate(args[1], context);
            bool check = Number.TryDoubleValue(out double xDouble, valB);
            if (!check)
            {
                throw new LispException("ERROR: polynomial", 0, 0, "THE SECOND ARGUMENT CANNOT BE CONVERTED TO A FLOAT:" + context.symbols.print.Text(args[1]) + " VALUE:" + context.symbols.print.Text(valB));

            }
            // Single variable: term i is v[i] times Crystal.power(x, i). For v = [1, 2, 3] and x =
            // 2 this gives 1 + 2·2 + 3·4 = 17, if power returns x to the i-th power.
            if (argsLength == 1)
            {
                int rows = (int)crystalA.sizes[0];
                // The float literal 0.0F widens to double, so the sum starts at exactly zero.
                double result1 = 0.0F;
                for (int i = 0; i < rows; i++)
                {
                    result1 += crystalA.v[i] * Crystal.power(xDouble, i);
                }
                return result1;
            }

            Object valC = SysEvaluate(args[2], context);
            check = Number.TryDoubleValue(out double yDouble, valC);
            if (!check)
            {
                throw new LispException("ERROR: polynomial", 0, 0, "THE THIRD ARGUMENT CANNOT BE CONVERTED TO A FLOAT:" + context.symbols.print.Text(args[2]) + " VALUE:" + context.symbols.print.Text(valC));

            }
            // Two variables: the coefficients are laid out row-major, so v[i * columns + j] scales
            // the x^i y^j term; in a 2×2 crystal v[3] is the x·y coefficient.
            if (argsLength == 2)
            {
                int rows = (int)crystalA.sizes[0];
                int columns = (int)crystalA.sizes[1];
                double result2 = 0.0F;
                for (int i = 0; i < rows; i++)
                {
                    // The x power depends only on the outer index, so it is computed once per row,
                    // not once per term.
                    double powerX = Crystal.power(xDouble, i);
                    for (int j = 0; j < columns; j++)
                    {
                        result2 += crystalA.v[i * columns + j] * powerX * Crystal.power(yDouble, j);
                    }
                }
                return result2;
            }
            Object valD = SysEvaluate(args[3], context);
            check = Number.TryDoubleValue(out double zDouble, valD);
            if (!check)
            {
                throw new LispException("ERROR: polynomial", 0, 0, "THE FOURTH ARGUMENT CANNOT BE CONVERTED TO A FLOAT:" + context.symbols.print.Text(args[3]) + " VALUE:" + context.symbols.print.Text(valD));

            }
            // Three variables use row-major order over (i, j, k); for sizes 2×3×4, i=1, j=2, k=3
            // gives (1·3+2)·4+3 = 23, the last of 24 elements.
            int xSize = (int)crystalA.sizes[0];
            int ySize = (int)crystalA.sizes[1];
            int zSize = (int)crystalA.sizes[2];
            double result3 = 0.0F;
            for (int i = 0; i < xSize; i++)
            {
                double powerX = Crystal.power(xDouble, i);
                for (int j = 0; j < ySize; j++)
                {
                    double powerY = Crystal.power(yDouble, j);
                    for (int k = 0; k < zSize; k++)
                    {
                        result3 += crystalA.v[(i * ySize + j) * zSize + k] * powerX * powerY * Crystal.power(zDouble, k);

                    }
                }
            }
            return result3;
        }
        // CRYSTAL FUNCTION
        public static Object Crystal_Link(Object args1, LispContext context)
        {
            // Called with no arguments, the built-in returns nil and does nothing.
            if (args1 == null)
                return null;
            LispList args = args1 as LispList;
            Object carObject = args.car;
            Object val = SysEvaluate(carObject, context);
            Type type = val?.GetType();
            Object rest = args.cdr;
            Object obj = default;
            // The first evaluated value picks the mode: a double or long builds a vector from all
            // the numbers; anything else, including nil, must be a crystal, and the crystals are
            // linked.
            if (type == typeof(double) || type == typeof(long))
            {
                var data = new List<double>();
                // The first value is already known to be numeric, so it is converted directly,
                // without the TryDoubleValue check applied to the rest.
                data.Add(Number.val(val));
                // Next yields the next element in obj and advances rest, ending when the list runs
                // out.
                while (LispList.Next(out obj, ref rest))
                {
                    Object valB = SysEvaluate(obj, context);
                    bool test = Number.TryDoubleValue(out double b, valB);
                    if (!test)
                    {
                        throw new LispException("ERROR: crystal", 0, 0, "ARGUMENT IS NOT A NUMBER:" + context.symbols.print.Text(obj) + " VALUE:" + context.symbols.print.Text(valB));
                    }
                    data.Add(b);
                }
                // Every argument was evaluated and converted in order before the crystal is built,
                // so the vector keeps the argument order.
                return Crystal.Convert(data.ToArray());
            }
            // link a list of crystals
            var data1 = new List<Crystal>();
            Crystal c = val as Crystal;
            if (c == null)
            {
                // In linking mode every argument, the first included, must evaluate to a crystal.
                throw new LispException("ERROR: crystal", 0, 0, "ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(carObject) + " VALUE:" + context.symbols.print.Text(val));
            }
            data1.Add(c);
            while (LispList.Next(out obj, ref rest))
            {
                Object valB = SysEvaluate(obj, context);
                c = valB as Crystal;
                if (c == null)
                {
                    throw new LispException("ERROR: crystal", 0, 0, "ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(obj) + " VALUE:" + context.symbols.print.Text(valB));
                }
                data1.Add(c);
            }
            // A failure while linking the crystals is raised as a Lisp error.
            try
            {
                return Crystal.Link(data1.ToArray());
            }
            catch (Exception ex)
            {
                throw new LispException("ERROR: crystal", 0, 0, "INCOMPATIBLE CRYSTALS:" + ex.Message);
            }
        }

        public static Object Transpose(Object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            // Exactly one argument is accepted: a non-empty list with no tail.
            if (args == null || args.cdr != null)
            {
                throw new LispException(context, "ERROR: transpose", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(args1));

            }
            Object val = SysEvaluate(args.car, context);
            Crystal c = val as Crystal;
            if (c == null)
            {
                throw new LispException("ERROR: transpose", 0, 0, "ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(args.car) + " VALUE:" + context.symbols.print.Text(val));

            }
            return c.Trans();
        }
        public static Object Expand(Object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null)
            {
                throw new LispException(context, "ERROR: expand", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
            }
            int argsLength = args.Count;
            // Requires exactly two arguments, with the size first and the crystal second.
            if (argsLength != 2)
            {
                throw new LispException(context, "ERROR: expand", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(args1));
            }
            Crystal c;
            Object val1 = SysEvaluate(args.car, context);
            // The first argument must convert to a long, which is handed unchanged to
            // Crystal.Expand.
            bool check = Number.TryLongValue(out long size, val1);
            if (!check)
            {
                throw new LispException("ERROR: expand", 0, 0, "FIRST ARGUMENT IS NOT A NUMBER:" + context.symbols.print.Text(args.car) + " VALUE:" + context.symbols.print.Text(val1));
            }
            Object val2 = SysEvaluate(args[1], context);
            c = val2 as Crystal;
            if (c == null)
            {
                throw new LispException("ERROR: expand", 0, 0, "SECOND ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(args[1]) + " VALUE:" + context.symbols.print.Text(val2));

            }
            return c.Expand(size);
        }

        public static Object Reduce(Object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            // Accepts exactly one argument, checked the same way as in transpose.
            if (args == null || args.cdr != null)
            {
                throw new LispException(context, "ERROR: reduce", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(args1));
            }
            Object arg0 = SysEvaluate(args.car, context);
            Crystal c = arg0 as Crystal;
            if (c == null)
            {
                throw new LispException("ERROR: reduce", 0, 0, "ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(args.car) + " VALUE:" + context.symbols.print.Text(arg0));

            }
            return c.Reduce();
        }
        public static Object Crystal_Map(Object args1, LispContext context)
        {
            Object arg0;
            LispList args = args1 as LispList;
            if (args == null)
            {
                throw new LispException(context, "ERROR: crystal-map", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            int argsLength = args.Count;
            // Every exception inside this block, the specific LispExceptions thrown below
            // included, is caught, written to the console and replaced by the generic INCORRECT
            // ARGUMENTS error, so only that generic message reaches Lisp code.
            try
            {
                if (argsLength >= 1)
                {
                    arg0 = SysEvaluate(args.car, context);
                    // The first argument is the function to apply; the rest are the crystals it
                    // maps over.
                    int numArgs = argsLength - 1;
                    Crystal[] cs = new Crystal[numArgs];
                    int cSize = 0;
                    for (int i = 0; i < numArgs; i++)
                    {
                        Object argI = SysEvaluate(args[i + 1], context);
                        cs[i] = argI as Crystal;
                        if (cs[i] == null)
                        {
                            throw new LispException("ERROR: crystal-map", 0, 0, "ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(args[i + 1]) + " VALUE:" + context.symbols.print.Text(argI));
                        }
                        // The first crystal fixes the element count, and every later crystal must
                        // have the same total number of elements; only the flat lengths are
                        // compared, not the dimensions.
                        if (cSize == 0)
                        {
                            cSize = cs[i].v.Length;
                        }
                        else if (cSize != cs[i].v.Length)
                        {
                            throw new LispException("ERROR: crystal-map", 0, 0, "THE SIZE OF THE CRYSTAL IS INCOMPATIBLE WITH OTHER CRYSTALS:" + context.symbols.print.Text(args[i + 1]) + " VALUE:" + context.symbols.print.Text(argI));
                        }
                    }
                    double[] results = new double[cSize];
                    // A single argument list of numArgs cells is built once, and elementPointers
                    // gives direct access to each cell, so each step only overwrites the cars and
                    // makes no new list.
                    LispList newArgs = LispList.CreateList(numArgs, null);
                    LispList[] elementPointers = LispList.CreateElementPointers(newArgs);
                    // Step i passes element i of every crystal in argument order; with crystals
                    // [1,2,3] and [10,20,30] and an adding function, step 1 calls it on (2 20) and
                    // stores 22 in results[1].
                    for (int i = 0; i < cSize; i++)
                    {
                        for (int j = 0; j < numArgs; j++)
                        {
                            elementPointers[j].car = cs[j].v[i];
                        }
                        // The function's result is converted to a double with Number.val, so each
                        // call must return a number.
                        results[i] = Number.val(Call_Function("crystal-map", arg0, context, newArgs));
                    }
                    // The result takes the shape of the first crystal, and the sizes array is
                    // cloned so that the two crystals do not share it.
                    return new Crystal((long[])cs[0].sizes.Clone(), results);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("{0} {1} {2}", e.Message, e.Source, e.StackTrace);
            }
            throw new LispException(context, "ERROR: crystal-map", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args));
        }

        public static Object Crystal_Dimesions(Object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null || args.cdr != null)
            {
                throw new LispException(context, "ERROR: crystal-dimensions", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(args1));
            }
            Object arg0I = SysEvaluate(args.car, context);
            Crystal c = arg0I as Crystal;
            if (c == null)
            {
                throw new LispException("ERROR: crystal-dimensions", 0, 0, "ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(args.car) + " VALUE:" + context.symbols.print.Text(arg0I));
            }
            // A copy of the sizes array is returned, so changing it from Lisp cannot change the
            // crystal's shape.
            return c.sizes.Clone();
        }
        // Graph functions
        public static Object Line_Graph(Object args, LispContext context)
        {
            LispList l = args as LispList;
            if (args == null)
            {
                throw new LispException(context, "ERROR: line-graph", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
            }
            // Expects 11 arguments in order: title, x-axis title, y-axis title, xMin, xMax, yMin,
            // yMax, list of functions, two grid counts, list of colours.
            if (l.Count != 11)
            {
                throw new LispException(context, "ERROR: line-graph", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(args));
            }

            try
            {
                // A title that does not evaluate to a LispString becomes null rather than raising
                // an error.
                string title = (SysEvaluate(l.car, context) as LispString)?.ToString();
                string xTitle = (SysEvaluate(l[1], context) as LispString)?.ToString();
                string yTitle = (SysEvaluate(l[2], context) as LispString)?.ToString();

                double xMin = Number.val(SysEvaluate(l[3], context));
                double xMax = Number.val(SysEvaluate(l[4], context));
                double yMin = Number.val(SysEvaluate(l[5], context));
                double yMax = Number.val(SysEvaluate(l[6], context));

                // Each function is sampled at 400 points; dividing by span1 (399 intervals) puts
                // the first sample on xMin and the last exactly on xMax, so for xMin 0 and xMax
                // 399 the samples are x = 0, 1, …, 399.
                int span = 400;
                int span1 = span - 1;
                LispList functions = SysEvaluate(l[7], context) as LispList;
                int functionNum = functions.Count; // number of functions
                double[,] data = new double[functionNum, span];

                for (int i = 0; i < span; i++)
                {

                    double x = (xMax - xMin) / span1 * i + xMin;
                    // Each function is called with a one-element argument list holding the sample
                    // x; the list is built once per x and shared by all the functions.
                    LispList args1 = new LispList(x, null);
                    for (int j = 0; j < functionNum; j++)
                    {
                        // Row j of data holds function j's values, in the same order as the
                        // function list.
                        data[j, i] = Number.val(SysFuncall(functions[j], args1, context));
                    }
                }
                int xGridNum = Number.IntValue(SysEvaluate(l[8], context));
                int yGridNum = Number.IntValue(SysEvaluate(l[9], context));
                LispList cl = SysEvaluate(l[10], context) as LispList;
                int colorNum = cl.Count; // number of colors
                int[] color = new int[colorNum];
                for (int i = 0; i < colorNum; i++)
                {
                    // The colour list is evaluated once as a whole and its elements are read as
                    // integers directly, without evaluating each element again.
                    color[i] = Number.IntValue(cl[i]);
                }
                // The false flag selects line drawing, and the window wraps the prepared graph.
                var Fg = new FunctionGraph(title, xTitle, yTitle, xMin, xMax, yMin, yMax, data, false, 0xFFFFFF, 0x000000, color);
                return new GraphWindow(Fg);
            }
            catch
            {

                // Any failure while building the graph (a non-list argument, a non-number, a
                // failing function call) is reported with this single message, and the original
                // exception is not kept.
                throw new LispException(context, "ERROR: line-graph", 0, 0, "INCORRECT PARAMETERS:" + context.symbols.print.TextElems(args));
            }
        }
        public static Object Bar_Graph(Object args, LispContext context)
        {
            LispList l = args as LispList;
            if (args == null)
            {
                throw new LispException(context, "ERROR: bar-graph", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
            }
            // Takes the same 11 arguments as line-graph plus a twelfth bar count.
            if (l.Count != 12)
            {
                throw new LispException(context, "ERROR: bar-graph", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(args));
            }

            try
            {
                string title = (SysEvaluate(l.car, context) as LispString)?.ToString();
                string xTitle = (SysEvaluate(l[1], context) as LispString)?.ToString();
                string yTitle = (SysEvaluate(l[2], context) as LispString)?.ToString();

                double xMin = Number.val(SysEvaluate(l[3], context));
                double xMax = Number.val(SysEvaluate(l[4], context));
                double yMin = Number.val(SysEvaluate(l[5], context));
                double yMax = Number.val(SysEvaluate(l[6], context));
                LispList functions = SysEvaluate(l[7], context) as LispList;
                int xGridNum = Number.IntValue(SysEvaluate(l[8], context));
                int yGridNum = Number.IntValue(SysEvaluate(l[9], context));
                LispList cl = SysEvaluate(l[10], context) as LispList;
                // The sample count is the bar count plus two, and samples include both ends: 10
                // bars give span 12 and points at xMin + (xMax − xMin)·i/11 for i = 0…11.
                int span = Number.IntValue(SysEvaluate(l[11], context)) + 2;
                int span1 = span - 1;
                int functionNum = functions.Count; // number of functions
                double[,] data = new double[functionNum, span];

                for (int i = 0; i < span; i++)
                {

                    double x = (xMax - xMin) / span1 * i + xMin;
                    LispList args1 = new LispList(x, null);
                    for (int j = 0; j < functionNum; j++)
                    {
                        data[j, i] = Number.val(SysFuncall(functions[j], args1, context));
                    }
                }

                int colorNum = cl.Count; // number of colors
                int[] color = new int[colorNum];
                for (int i = 0; i < colorNum; i++)
                {
                    color[i] = Number.IntValue(cl[i]);
                }
                // The true flag is the only difference from line-graph in what is passed to
                // FunctionGraph.
                var Fg = new FunctionGraph(title, xTitle, yTitle, xMin, xMax, yMin, yMax, data, true, 0xFFFFFF, 0x000000, color);
                return new GraphWindow(Fg);
            }
            catch
            {

                throw new LispException(context, "ERROR: bar-graph", 0, 0, "INCORRECT PARAMETERS:" + context.symbols.print.TextElems(args));
            }
        }

        /// <summary>
        /// Public and static, so one value is shared by every context in the process; 60 is its
        /// initial value.
        /// </summary>
        public static long time_limit = 60L;
        /// <summary>
        /// Created once when the type is initialised and shared by all code that reads it, along
        /// with QuoteSymbol.
        /// </summary>
        public static readonly LispSymbol TrueSymbol = new LispSymbol("t");
        public static readonly LispSymbol QuoteSymbol = new LispSymbol("quote");
        /// <summary>
        /// Mutable statics shared process-wide, with no synchronisation shown around them.
        /// </summary>
        public static int eval_counter = 0;
        public static int recursive_counter = 0;
        /// <summary>
        /// Starts at 1 and is private, so only code in this class can advance it.
        /// </summary>
        private static int gensym_counter = 1;

        /// <summary>
        /// Pairs a predicate with a class name so the two can be stored and passed around together.
        /// </summary>
        public class ClassPair
        {
            public SystemSymbols.Predicate p;
            public string class_name;
            public ClassPair(SystemSymbols.Predicate p1, string name1)
            {
                p = p1;
                class_name = name1;
            }
        }

        /// <summary>
        /// Predicate over a single bool, used by ClassPair.
        /// </summary>
        public delegate bool Predicate(bool value);
    }
}
