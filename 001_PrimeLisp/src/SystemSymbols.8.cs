/*
 * Implements a group of built-in Lisp functions: character and identity comparisons, structural
 * equality, tagbody/go jumps, unwind-protect cleanup, while and for loops, a property store, clock
 * and file-loading primitives, and trigonometric functions. Every entry point has the same shape:
 * it receives the unevaluated argument list and the current LispContext, evaluates what it needs
 * through SysEvaluate, and either returns a Lisp value or throws a LispException that names the
 * function. Non-local control flow uses exceptions: Go throws a GoTag that the nearest TagBody
 * holding a matching label catches, and Unwind_Protect intercepts SafeException to run its cleanup
 * forms. LispEqual and Eql_Compare are plain C# helpers that the Lisp-facing Equal and Eql logic
 * mirrors, and Time_Limit reads and replaces a static limit held by the class.
 */
using System;
using System.Collections.Generic;
using PrimeLisp_DLL;
using System.Windows.Forms;
using System.Linq;
using System.Text;

namespace PrimeLisp
{
    public partial class SystemSymbols
    {
        #region relational_functions

        /// <summary>
        /// Implements char&lt;= on exactly two arguments, comparing the converted characters by
        /// their UTF-16 code unit values.
        /// </summary>
        public static object CharLE(object args1, LispContext context)
        {
            // A null result here means the call had no argument list at all, so the zero-argument
            // error below is raised before anything is evaluated.
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: char<=", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }

            // Any count other than two, for example one or three arguments, falls through to the
            // error that prints the whole argument list.
            if (arg_list.Count == 2)
            {
                // The first argument is evaluated and converted before the second, so side effects
                // in the argument forms happen left to right, and a conversion failure on the
                // first argument stops evaluation of the second.
                char val1 = Chars.Convert(SysEvaluate(arg_list.car, context), "char<=");
                char val2 = Chars.Convert(SysEvaluate(arg_list[1], context), "char<=");
                return BoolTest(val1 <= val2);
            }
            else
            {
                throw new LispException(context, "ERROR: char<=", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));
            }
        }

        /// <summary>
        /// Implements char/= on exactly two arguments. It has the same argument checks and
        /// evaluation order as CharLE but tests for inequality of the code units.
        /// </summary>
        public static object CharNE(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: char/=", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }

            if (arg_list.Count == 2)
            {
                char val1 = Chars.Convert(SysEvaluate(arg_list.car, context), "char/=");
                char val2 = Chars.Convert(SysEvaluate(arg_list[1], context), "char/=");
                return BoolTest(val1 != val2);
            }
            else
            {
                throw new LispException(context, "ERROR: char/=", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));

            }
        }

        /// <summary>
        /// Implements eq. Symbols compare by name, same-typed long or double values compare
        /// numerically, and every other pair compares by object reference.
        /// </summary>
        public static object Eq(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: eq", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if (arg_list.Count == 2)
            {

                object val1 = SysEvaluate(arg_list.car, context);
                object val2 = SysEvaluate(arg_list[1], context);
                // nil is represented as null, so when either value is nil the result is true only
                // if both are nil.
                if (val1 == null || val2 == null)
                {
                    return BoolTest(val1 == val2);
                }
                LispSymbol sym1 = val1 as LispSymbol;
                LispSymbol sym2 = val2 as LispSymbol;
                // Two distinct symbol objects that share a name are treated as identical. For
                // example, two separately created symbols named foo make eq return true.
                if (sym1 != null && sym2 != null)
                {
                    return BoolTest(sym1.name == sym2.name);
                }
                else
                {
                    Type type1 = val1.GetType();
                    Type type2 = val2.GetType();
                    // Boxed numbers of the same type are unboxed and compared by value, so (eq 3
                    // 3) holds even though each 3 is a separate boxed object. A long and a double
                    // never match, because their types differ and they fall to the reference test.
                    if (type1 == type2)
                    {
                        if (type1 == typeof(long))
                        {
                            return BoolTest((long)val1 == (long)val2);
                        }
                        if (type1 == typeof(double))
                        {
                            return BoolTest((double)val1 == (double)val2);
                        }
                    }
                }
                // This is the fallback for any other pair, such as two strings or lists, which are
                // equal here only when both values are the same object.
                return BoolTest(val1 == val2);
            }
            else
            {
                throw new LispException(context, "ERROR: eq", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));
            }
        }
        /// <summary>
        /// The same rules as eql, usable from C#. nil is eql only to nil.
        /// </summary>
        public static bool Eql_Compare(object p1, object p2)
        {
            if (p1 == null || p2 == null)
            {
                return p1 == p2;
            }
            LispSymbol sym1 = p1 as LispSymbol;
            LispSymbol sym2 = p2 as LispSymbol;
            if (sym1 != null && sym2 != null)
            {
                return sym1.name == sym2.name;
            }
            // The runtime types must match exactly, so a long 1 and a double 1.0 are not eql.
            Type type1 = p1.GetType();
            Type type2 = p2.GetType();
            if (type1 != type2)
            {
                return false;
            }
            if (type1 == typeof(long) && type2 == typeof(long))
            {
                return (long)p1 == (long)p2;
            }
            if (type1 == typeof(char) && type2 == typeof(char))
            {
                return (char)p1 == (char)p2;
            }
            if (type1 == typeof(double) && type2 == typeof(double))
            {
                return (double)p1 == (double)p2;
            }
            // Values of any other type are eql only when they are the same reference.
            return p1 == p2;
        }
        /// <summary>
        /// Implements eql with the same rules as Eql_Compare, adding character comparison by value
        /// to what Eq does. It evaluates both arguments and returns a Lisp truth value.
        /// </summary>
        public static object Eql(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: eql", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if (arg_list.Count == 2)
            {

                object val1 = SysEvaluate(arg_list.car, context);
                object val2 = SysEvaluate(arg_list[1], context);
                if (val1 == null || val2 == null)
                {
                    return BoolTest(val1 == val2);
                }
                LispSymbol sym1 = val1 as LispSymbol;
                LispSymbol sym2 = val2 as LispSymbol;
                if (sym1 != null && sym2 != null)
                {
                    return BoolTest(sym1.name == sym2.name);
                }
                else
                {
                    Type type1 = val1.GetType();
                    Type type2 = val2.GetType();
                    if (type1 != type2)
                    {
                        // When the types differ the method returns null directly instead of going
                        // through BoolTest. While and For treat null as false.
                        return null;
                    }
                    if (type1 == typeof(long) && type2 == typeof(long))
                    {
                        return BoolTest((long)val1 == (long)val2);
                    }
                    if (type1 == typeof(char) && type2 == typeof(char))
                    {
                        return BoolTest((char)val1 == (char)val2);
                    }
                    if (type1 == typeof(double) && type2 == typeof(double))
                    {
                        return BoolTest((double)val1 == (double)val2);
                    }
                }
                return BoolTest(val1 == val2);
            }
            else
            {
                throw new LispException(context, "ERROR: eql", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));
            }
        }
        #endregion relational_functions


        #region special_functions

        /// <summary>
        /// Builds the jump table for TagBody. Each symbol found at the top level of the body maps
        /// to the tail of the list that follows it. For example, for the body (a (f) b (g)), a maps
        /// to ((f) b (g)) and b maps to ((g)). Because entries are assigned by indexer, a label
        /// that appears twice keeps the later position.
        /// </summary>
        static Dictionary<string, LispList> CreateLabelRefs(LispList list)
        {
            Dictionary<string, LispList> table = new Dictionary<string, LispList>();
            while (list != null)
            {
                LispSymbol sym = list.car as LispSymbol;
                if (sym != null)
                {
                    // A label in last position maps to null, because the list has nothing after
                    // it.
                    table[sym.name] = list.cdr as LispList;
                }
                list = list.cdr as LispList;
            }
            return table;
        }
        /// <summary>
        /// Implements tagbody. It runs the body forms in order and restarts from a label's tail
        /// whenever a go inside the body names a label this body defines.
        /// </summary>
        public static object TagBody(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null)
            {
                // An empty tagbody evaluates nothing and returns nil.
                return null;
            }
            LispList elems = args;
            // The table is built once before the first run. The loop below only swaps elems
            // between tails that the table already holds.
            var labelRefs = CreateLabelRefs(elems);

            while (true)
            {
                try
                {
                    // Symbols in the sequence are labels, not variables, so they are skipped
                    // rather than evaluated.
                    object ret = EvaluateSequenceIgnoreLabels(elems, context);
                    return ret;
                }
                catch (GoTag ex)
                {
                    // TryGetValue replaces elems with the tail after the label, and the loop
                    // continues from that point. Jumping back to an earlier label can therefore
                    // repeat forms as often as go is reached.
                    if (labelRefs.TryGetValue(ex.Message, out elems))
                        continue;
                    // When no label of this tagbody matches, the GoTag is rethrown so that an
                    // enclosing tagbody can handle it.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Implements go. It takes exactly one argument, which is not evaluated, and never returns
        /// normally.
        /// </summary>
        public static object Go(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            // A non-null cdr means more than one argument was given, for example (go a b).
            if (args == null || args.cdr != null)
            {
                throw new LispException(context, "ERROR: go", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.Text(args));
            }
            LispSymbol sym = args.car as LispSymbol;
            if (sym == null)
            {
                throw new LispException(context, "ERROR: go", 0, 0, "THE PARAMETER SHOULD BE A SYMBOL:" + context.symbols.print.Text(args));
            }
            // The label name travels as the exception message, which is the key TagBody looks up
            // with ex.Message.
            throw new GoTag(sym.name);
        }
        /// <summary>
        /// Implements unwind-protect. It evaluates the protected form and then the cleanup forms,
        /// running the cleanup both on a normal return and when a SafeException leaves the
        /// protected form. Other exception types propagate without running the cleanup.
        /// </summary>
        public static object Unwind_Protect(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: unwind-protect", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            object form = arg_list.car;
            LispList elems = arg_list.cdr as LispList;
            object ret = null;
            try
            {
                // The protected form's value is saved before the cleanup runs, because the
                // cleanup's results are discarded and the protected value is the one returned.
                ret = SysEvaluate(form, context);
                try
                {
                    // A SafeException thrown while the cleanup runs, for example a go or throw out
                    // of the cleanup, is turned into an illegal-exit LispException instead of
                    // being allowed to leave the cleanup.
                    EvaluateSequence(elems, context);
                }
                catch (SafeException)
                {
                    throw new LispException(context, "ERROR: unwind-protect", 0, 0, "ILLEGAL EXIT FROM CLEAN_UP:" + context.symbols.print.TextElems(args1));
                }
                return ret;
            }
            catch (SafeException ex)
            {
                // This is the exceptional path: the cleanup runs with the same illegal-exit guard,
                // and then the original exception continues outward so that an enclosing handler
                // still receives it.
                try
                {
                    EvaluateSequence(elems, context);
                }
                catch (SafeException)
                {
                    throw new LispException(context, "ERROR: unwind-protect", 0, 0, "ILLEGAL EXIT FROM CLEAN_UP:" + context.symbols.print.TextElems(args1));
                }
                throw ex;
            }
        }
        #endregion  special_functions


        #region sequence_functions

        /// <summary>
        /// Recursively compares two arrays of equal shape element by element. idx holds the length
        /// of every dimension, and indices is a shared index vector that each recursion level fills
        /// in for its own dimension. For example, for 2×3 arrays, dimension 0 loops i over 0..1,
        /// and for each i dimension 1 loops over 0..2, checking [0,0] through [1,2] in row-major
        /// order.
        /// </summary>
        public static bool CompareElements(Array a, Array b, int[] idx, int[] indices, int dim)
        {
            // The last dimension is reached when dim equals Rank-1. This is where actual elements
            // are read with the fully filled index vector and compared with LispEqual.
            if (dim >= a.Rank - 1)
            {
                int i0 = idx[dim];
                for (int i = 0; i < i0; i++)
                {
                    indices[dim] = i;
                    object v1 = a.GetValue(indices);
                    object v2 = b.GetValue(indices);
                    if (!LispEqual(v1, v2))
                    {
                        return false;
                    }

                }
                // A dimension of length zero performs no comparisons, so arrays that contain no
                // elements compare equal.
                return true;
            }
            else
            {
                int i0 = idx[dim];
                for (int i = 0; i < i0; i++)
                {
                    indices[dim] = i;
                    // The first mismatch in any sub-block stops the whole comparison without
                    // visiting the remaining indices.
                    if (!CompareElements(a, b, idx, indices, dim + 1))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Structural equality used by equal. It requires identical runtime types, then compares
        /// numbers and characters by value, symbols by name, strings with LispString.Compare, lists
        /// recursively through car and cdr, and arrays element by element. Any type it does not
        /// list is equal only to itself by reference.
        /// </summary>
        public static bool LispEqual(object a, object b)
        {
            // The reference check covers two nils and two references to the same object before any
            // type inspection happens.
            if (a == b)
            {
                return true;
            }
            if (a == null || b == null)
            {
                return false;
            }
            var type1 = a.GetType();
            var type2 = b.GetType();
            // Mixed types are never equal, so a long 2 and a double 2.0 are not equal, and a list
            // is not equal to a vector with the same elements.
            if (type1 != type2)
            {
                return false;
            }
            if (type1 == typeof(long))
            {
                return (long)a == (long)b;
            }
            if (type1 == typeof(double))
            {
                return (double)a == (double)b;
            }
            if (type1 == typeof(char))
            {
                return (char)a == (char)b;
            }

            if (type1 == typeof(LispSymbol))
            {
                return ((LispSymbol)a).name == ((LispSymbol)b).name;
            }

            if (type1 == typeof(LispString))
            {
                return ((LispString)(a)).Compare((LispString)b) == 0;
            }
            if (type1 == typeof(LispList))
            {
                LispList a1 = a as LispList;
                LispList b1 = b as LispList;
                // The recursion walks car and cdr, so deep or long lists use stack depth
                // proportional to their size. A proper list ends when both cdrs reach null
                // together through the reference check.
                bool ret = LispEqual(a1.car, b1.car) && LispEqual(a1.cdr, b1.cdr);
                return ret;
            }
            // One-dimensional object vectors are checked here first. They need equal lengths and
            // pairwise-equal elements, for example [1 2] against [1 2 3] fails on length.
            if (type1 == typeof(object[]))
            {
                object[] vec1 = a as object[];
                object[] vec2 = b as object[];
                if (vec1.Length != vec2.Length)
                {
                    return false;
                }
                for (int i = 0; i < vec1.Length; i++)
                {
                    if (!LispEqual(vec1[i], vec2[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            // Zero-dimensional arrays hold a single element and are equal when those elements are
            // equal.
            if (type1 == typeof(ZeroDimArray))
            {
                ZeroDimArray mat1 = a as ZeroDimArray;
                ZeroDimArray mat2 = b as ZeroDimArray;
                return LispEqual(mat1.elem, mat2.elem);
            }
            // This branch catches any other CLR array type, including multi-dimensional arrays and
            // typed vectors. It requires the same rank and the same length in every dimension
            // before CompareElements visits each element.
            if (type1.BaseType == typeof(Array))
            {
                Array mat1 = a as Array;
                Array mat2 = b as Array;
                if (mat1.Rank != mat2.Rank)
                {
                    return false;
                }
                if (mat1.GetLength(0) != mat2.GetLength(0))
                {
                    return false;
                }
                // rank_indices becomes the shape vector that CompareElements uses as its loop
                // bounds. indices is scratch space that the recursion overwrites.
                int[] rank_indices = new int[mat1.Rank];
                for (int i = 0; i < mat1.Rank; i++)
                {
                    rank_indices[i] = mat1.GetLength(i);
                    if (rank_indices[i] != mat2.GetLength(i))
                    {
                        return false;
                    }
                }
                int[] indices = new int[mat1.Rank];


                return CompareElements(mat1, mat2, rank_indices, indices, 0);
            }
            // Crystal values delegate to Crystal.Equal.
            if (type1 == typeof(Crystal))
            {
                Crystal cry1 = a as Crystal;
                Crystal cry2 = b as Crystal;
                if (cry2 == null)
                {
                    return false;
                }
                return Crystal.Equal(cry1, cry2);
            }

            return false;
        }
        /// <summary>
        /// Implements equal on exactly two arguments. It evaluates them left to right and applies
        /// LispEqual.
        /// </summary>
        public static object Equal(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: equal", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if (arg_list.Count == 2)
            {
                object val1 = SysEvaluate(arg_list.car, context);
                object val2 = SysEvaluate(arg_list[1], context);
                return BoolTest(LispEqual(val1, val2));
            }
            else
            {
                throw new LispException(context, "ERROR: equal", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));
            }
        }

        #endregion sequence_functions

        #region loop_functions

        /// <summary>
        /// Implements while. The first argument is a test form, and the remaining forms are the
        /// body.
        /// </summary>
        public static object While(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: while", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            LispList elems = arg_list.cdr as LispList;
            // The test is re-evaluated before every pass, and any non-nil value continues the
            // loop. If the test is nil at the start, the body never runs.
            while (SysEvaluate(arg_list.car, context) != null)
            {
                EvaluateSequence(elems, context);
            }
            // while always returns nil, whatever the body produced.
            return null;
        }

        /// <summary>
        /// Implements a do-style loop of the form (for ((var init [step])...) (test result...)
        /// body...). It binds the variables in a new context, runs the body until the test is
        /// non-nil, and then returns the value of the result forms.
        /// </summary>
        public static object For(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            // At least a variable list and an end-test list are required.
            if (arg_list == null || arg_list.Count < 2)
            {
                throw new LispException(context, "ERROR: while", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            LispList elems = arg_list.cdr as LispList;
            LispList var_list = arg_list.car as LispList;
            Dictionary<string, object> step_expr = new Dictionary<string, object>();
            Pairs pairs = new Pairs();

            while (var_list != null)
            {
                // Each binding spec must be a list of two or three elements: a symbol, an init
                // form, and an optional step form. A spec such as (i) or a bare symbol is
                // rejected.
                LispList inits = var_list.car as LispList;
                int n = inits == null ? 0 : inits.Count;
                if (inits == null || n < 2 || n > 3)
                {
                    throw new LispException(context, "ERROR: for", 0, 0, "INCORRECT VARIABLE LIST:" + context.symbols.print.Text(arg_list));
                }
                LispSymbol sym = inits.car as LispSymbol;
                if (sym == null)
                {
                    throw new LispException(context, "ERROR: for", 0, 0, "INCORRECT VARIABLE LIST:" + context.symbols.print.Text(arg_list));
                }

                // Init forms are evaluated in the outer context, in order, so an init cannot refer
                // to a variable bound earlier in the same for.
                object val = SysEvaluate(inits[1], context);
                // A repeated variable name overwrites the earlier binding, so the last init for
                // that name is the one kept.
                pairs[sym.name] = val;
                if (n == 3)
                {
                    step_expr[sym.name] = inits[2];
                }
                var_list = var_list.cdr as LispList;
            }
            // The loop body, test and step forms all run in new_context, which carries the pairs
            // bound above on top of the caller's context.
            var new_context = context.AddVarPairs(pairs, context.dynStack);
            // After the variable list, elems starts with the end-test clause. The test form is its
            // car, and the result forms are its tail.
            LispList end_test_list = elems.car as LispList;
            if (end_test_list == null)
            {
                throw new LispException(context, "ERROR: for", 0, 0, "INCORRECT END-TEST LIST:" + context.symbols.print.Text(arg_list));
            }
            object test_form = end_test_list.car;
            end_test_list = end_test_list.cdr as LispList;
            elems = elems.cdr as LispList;
            // The scratch array is sized to the number of bound variables, which is never less
            // than the number of step forms.
            object[] new_vals = new object[pairs.Keys.Count];
            // The loop stops as soon as the test evaluates to non-nil. A test that is already true
            // skips the body entirely.
            while (SysEvaluate(test_form, new_context) == null)
            {
                EvaluateSequence(elems, new_context);
                // Step values are computed into new_vals before any are written back, so every
                // step form sees the values from before the update. For example, with (i 0 (+ i
                // 1)) and (j 0 i), after the first pass i is 1 and j is 0.
                int i = 0;
                foreach (string var_name in step_expr.Keys)
                {
                    new_vals[i++] = SysEvaluate(step_expr[var_name], new_context);
                }
                i = 0;
                // Both foreach loops walk step_expr.Keys with the dictionary unchanged in between,
                // so slot i in new_vals matches the same variable in both passes. Variables
                // without a step form keep whatever the body assigned.
                foreach (string var_name in step_expr.Keys)
                {
                    pairs[var_name] = new_vals[i++];
                }
            }
            // The result forms are evaluated in the loop's context, so they can read the final
            // variable values.
            return EvaluateSequence(end_test_list, new_context);
        }
        #endregion loop_functions

        #region property_functions
        /// <summary>
        /// Implements set_property with three evaluated arguments: the value, the property name,
        /// and the property kind. It stores the value in the shared property space and returns it.
        /// </summary>
        public static object Set_Property(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: set_property", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if (arg_list.Count == 3)
            {

                // The value is evaluated first, then the name, then the kind.
                object val = SysEvaluate(arg_list.car, context);
                LispSymbol prop_name = SysEvaluate(arg_list[1], context) as LispSymbol;
                LispSymbol prop_kind = SysEvaluate(arg_list[2], context) as LispSymbol;
                // A name or kind that is nil or is not a symbol is stored under the string "nil",
                // so all such keys share one slot.
                string prop_name_str = "nil";
                if (prop_name != null)
                {
                    prop_name_str = prop_name.name;
                }
                string prop_kind_str = "nil";
                if (prop_kind != null)
                {
                    prop_kind_str = prop_kind.name;
                }
                context.symbols.property_space.SetProperty(prop_name_str, prop_kind_str, val);
                return val;
            }
            else
            {
                throw new LispException(context, "ERROR: set_property", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));
            }
        }

        /// <summary>
        /// Implements property with a name, a kind, and an optional default value, using the same
        /// "nil" mapping for non-symbol keys as Set_Property.
        /// </summary>
        public static object Property(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: property", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            int n = arg_list.Count;
            if (n == 2 || n == 3)
            {
                object default_val = null;
                LispSymbol prop_name = SysEvaluate(arg_list[0], context) as LispSymbol;
                LispSymbol prop_kind = SysEvaluate(arg_list[1], context) as LispSymbol;
                string prop_name_str = "nil";
                string prop_kind_str = "nil";
                if (prop_name != null)
                {
                    prop_name_str = prop_name.name;
                }
                if (prop_kind != null)
                {
                    prop_kind_str = prop_kind.name;
                }
                if (n == 3)
                {
                    // The default form is evaluated only when it is supplied. Otherwise the
                    // default passed to GetProperty is nil.
                    default_val = SysEvaluate(arg_list[2], context);
                }
                return context.symbols.property_space.GetProperty(prop_name_str, prop_kind_str, default_val);
            }
            else
            {
                throw new LispException(context, "ERROR: property", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));
            }
        }

        /// <summary>
        /// Implements remove-property on exactly two evaluated arguments, a name and a kind. It
        /// returns whatever the property space reports for the removal.
        /// </summary>
        public static object Remove_Property(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: remove-property", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            int n = arg_list.Count;
            if (n == 2)
            {
                LispSymbol prop_name = SysEvaluate(arg_list[0], context) as LispSymbol;
                LispSymbol prop_kind = SysEvaluate(arg_list[1], context) as LispSymbol;
                string prop_name_str = "nil";
                string prop_kind_str = "nil";
                if (prop_name != null)
                {
                    prop_name_str = prop_name.name;
                }
                if (prop_kind != null)
                {
                    prop_kind_str = prop_kind.name;
                }
                return context.symbols.property_space.RemoveProperty(prop_name_str, prop_kind_str);
            }
            else
            {
                throw new LispException(context, "ERROR: remove-property", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));
            }
        }
        #endregion property_functions

        #region system_functions

        /// <summary>
        /// Returns a long count of whole milliseconds elapsed since a fixed epoch coded here,
        /// measured on the UTC clock. It accepts no arguments.
        /// </summary>
        public static object Get_Internal_Real_Time(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list != null)
            {
                throw new LispException(context, "ERROR: get-internal-real-time", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));
            }
            TimeSpan time_span = DateTime.UtcNow - new DateTime(2000, 1, 1, 0, 0, 0);
            // The cast truncates the fractional milliseconds. The millisecond unit matches the
            // 1000 returned by Internal_Time_Units_Per_Second.
            return (long)time_span.TotalMilliseconds;
        }
        /// <summary>
        /// Returns whole seconds elapsed on the UTC clock since the universal-time epoch coded
        /// here. It accepts no arguments.
        /// </summary>
        public static object Get_Universal_Time(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list != null)
            {
                throw new LispException(context, "ERROR: get-universal-time", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));
            }
            TimeSpan time_span = DateTime.UtcNow - new DateTime(1900, 1, 1, 0, 0, 0);
            return (long)time_span.TotalSeconds;
        }
        /// <summary>
        /// Returns seconds since the universal-time epoch. With no argument it reads the machine's
        /// local clock. With one argument it treats the evaluated value as an offset in hours and
        /// subtracts that offset from UTC.
        /// </summary>
        public static object Get_Local_Time(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            // Only zero or exactly one argument is accepted.
            if (arg_list != null && arg_list.Count != 1)
            {
                throw new LispException(context, "ERROR: get-local-time", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));
            }
            TimeSpan time_span;
            if (arg_list == null)
            {
                time_span = DateTime.Now - new DateTime(1900, 1, 1, 0, 0, 0);
            }
            else
            {
                double my_decimal = Convert.ToDouble(SysEvaluate(arg_list[0], context));
                // The hour offset is converted to whole minutes with rounding. For example, 5.5
                // becomes 330 minutes, so the result is 19800 seconds less than the UTC-based
                // count.
                int minutes = (int)Math.Round(my_decimal * 60);
                time_span = DateTime.UtcNow - new DateTime(1900, 1, 1, 0, 0, 0) - new TimeSpan(0, minutes, 0);
            }

            return (long)time_span.TotalSeconds;
        }
        /// <summary>
        /// Implements decode_time. It splits a universal time given in seconds into a six-element
        /// vector: year, month, day, hour, minute and second.
        /// </summary>
        public static object Decode_Time(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            // The argument list must exist and hold at most one element, so a call with no
            // arguments is rejected here.
            if (arg_list == null || arg_list.Count > 1)
            {
                throw new LispException(context, "ERROR: get-universal-time", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));
            }
            int n = arg_list.Count;
            if (n == 1)
            {
                object secs_obj = SysEvaluate(arg_list[0], context);
                // Only a long is accepted. A double or any other numeric type is rejected even if
                // its value is whole.
                if (secs_obj.GetType() != typeof(long))
                {
                    throw new LispException(context, "ERROR: get-universal-time", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));
                }
                long min = (long)secs_obj;
                // The seconds are broken into days, hours, minutes and seconds, each small enough
                // for the int parameters of the TimeSpan constructor. For example, 90061 becomes 1
                // day, 1 hour, 1 minute and 1 second.
                int days = (int)(min / (24L * 60 * 60));
                min = min % (24 * 60 * 60);
                int hours = (int)(min / (60L * 60));
                min = min % (60 * 60);
                int minutes = (int)(min / 60L);
                int seconds = (int)(min % 60);
                // Adding the span to the epoch lets DateTime work out calendar months and leap
                // years. With 90061, the result falls on the second day after the epoch at
                // 01:01:01.
                var timespan = new DateTime(1900, 1, 1, 0, 0, 0) + (new TimeSpan(days, hours, minutes, seconds, 0));
                object[] result = new object[] { (long)timespan.Year, (long)timespan.Month, (long)timespan.Day, (long)timespan.Hour, (long)timespan.Minute, (long)timespan.Second };
                return result;
            }
            return null;
        }
        /// <summary>
        /// Reports 1000 internal time units per second, matching the millisecond values from
        /// Get_Internal_Real_Time. It accepts no arguments.
        /// </summary>
        public static object Internal_Time_Units_Per_Second(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list != null)
            {
                throw new LispException(context, "ERROR: internal-time-units-per-second", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));
            }
            return (long)(1000L);
        }

        /// <summary>
        /// Implements load with a file path string and an optional print flag. It returns a Lisp
        /// truth value from ProcessInput.Load, or nil whenever any exception occurs while the load
        /// is checked or carried out.
        /// </summary>
        public static object Load(object args1, LispContext context)
        {
            try
            {
                LispList arg_list = args1 as LispList;
                int n = arg_list.Count;
                if (arg_list == null || arg_list.Count > 2)
                {
                    throw new LispException(context, "ERROR: load", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + arg_list.Count);
                }

                LispString filespec = SysEvaluate(arg_list.car, context) as LispString;
                if (filespec == null)
                {
                    throw new LispException(context, "ERROR: load", 0, 0, "ILLEGAL PARAMETER");
                }
                object sys_print = null;
                if (n == 2)
                {
                    // The second argument is evaluated as a flag, and any non-nil value asks
                    // ProcessInput.Load to print.
                    sys_print = SysEvaluate(arg_list[1], context);
                }
                bool result = ProcessInput.Load(filespec.ToString(), context.symbols, context.symbols.print, sys_print != null);
                return BoolTest(result);
            }
            catch
            {
                // Every exception, including the LispExceptions raised above for bad arguments, is
                // caught here and turned into a nil result, so the caller receives no error
                // message.
                return null;
            }
        }
        /// <summary>
        /// Loads through ForeignFunction.Load using a path string from the first argument. Like
        /// Load, it returns nil when any exception occurs.
        /// </summary>
        public static object Loadff(object args1, LispContext context)
        {
            try
            {
                LispList arg_list = args1 as LispList;
                int n = arg_list.Count;
                if (arg_list == null || arg_list.Count > 2)
                {
                    throw new LispException(context, "ERROR: load", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + arg_list.Count);
                }

                LispString filespec = SysEvaluate(arg_list.car, context) as LispString;
                if (filespec == null)
                {
                    throw new LispException(context, "ERROR: loadff", 0, 0, "ILLEGAL PARAMETER");
                }
                // The result of ForeignFunction.Load is returned unchanged.
                return ForeignFunction.Load(filespec.ToString(), context);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Reads or replaces the static time_limit. With no arguments it returns the current limit.
        /// With one argument it installs that positive whole number and returns the previous limit.
        /// </summary>
        public static object Time_Limit(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;

            if (arg_list == null)
            {
                return time_limit;
            }
            if (arg_list.cdr == null)
            {
                long limit;

                object val = SysEvaluate(arg_list.car, context);
                bool ret = Number.TryLongValue(out limit, val);
                // The argument must convert to a long greater than zero, so 0, negative values and
                // non-numbers raise an error that shows both the form and its value.
                if (!ret || limit <= 0)
                {
                    throw new LispException(context, "ERROR: time-limit", 0, 0, "INCORRECT ARGUMENT:" + context.symbols.print.Text(arg_list.car) + " VALUE:" + context.symbols.print.Text(val));
                }
                // The old value is captured before assignment so that callers can restore it later
                // by passing it back.
                long prev_limit = time_limit;
                time_limit = limit;
                return prev_limit;
            }
            else
            {
                throw new LispException(context, "ERROR: time-limit", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));
            }
        }

        #endregion  system_functions

        #region math_functions

        /// <summary>
        /// Implements sin on exactly one argument. The value is converted to double by Number.val,
        /// and the result is always a double in radians-based form.
        /// </summary>
        public static object Sin(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: sin", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            // A null cdr means exactly one argument. Two or more arguments take the error branch.
            if (arg_list.cdr == null)
            {
                double val1 = Number.val(SysEvaluate(arg_list.car, context));
                return Math.Sin(val1);
            }
            else
            {
                throw new LispException(context, "ERROR: sin", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));

            }
        }

        /// <summary>
        /// Implements cos on exactly one argument, converted to double. It returns a double.
        /// </summary>
        public static object Cos(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: cos", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if (arg_list.cdr == null)
            {
                double val1 = Number.val(SysEvaluate(arg_list.car, context));
                return Math.Cos(val1);
            }
            else
            {
                throw new LispException(context, "ERROR: cos", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));

            }
        }

        /// <summary>
        /// Implements tan on exactly one argument, converted to double. It returns a double.
        /// </summary>
        public static object Tan(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: tan", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if (arg_list.cdr == null)
            {
                double val1 = Number.val(SysEvaluate(arg_list.car, context));
                return Math.Tan(val1);
            }
            else
            {
                throw new LispException(context, "ERROR: tan", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));

            }
        }

        /// <summary>
        /// Implements atan on exactly one argument, converted to double. It returns a double.
        /// </summary>
        public static object Atan(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: atan", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if (arg_list.cdr == null)
            {
                double val1 = Number.val(SysEvaluate(arg_list.car, context));
                return Math.Atan(val1);
            }
            else
            {
                throw new LispException(context, "ERROR: atan", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));

            }
        }

        /// <summary>
        /// Implements atan2 on exactly two arguments. The first is passed as the y coordinate and
        /// the second as the x coordinate to Math.Atan2.
        /// </summary>
        public static object Atan2(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: atan2", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if (arg_list.Count == 2)
            {
                double val1 = Number.val(SysEvaluate(arg_list.car, context));
                double val2 = Number.val(SysEvaluate(arg_list[1], context));
                // Math.Atan2 uses both signs to pick the quadrant. For example, y = 1 and x = -1
                // give 3π/4 rather than -π/4.
                return Math.Atan2(val1, val2);
            }
            else
            {
                throw new LispException(context, "ERROR: atan2", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));

            }
        }

        /// <summary>
        /// Implements sinh on exactly one argument, converted to double. It returns a double.
        /// </summary>
        public static object Sinh(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: sinh", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if (arg_list.cdr == null)
            {
                double val1 = Number.val(SysEvaluate(arg_list.car, context));
                return Math.Sinh(val1);
            }
            else
            {
                throw new LispException(context, "ERROR: sinh", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));

            }
        }

        /// <summary>
        /// Implements cosh on exactly one argument, converted to double. It returns a double.
        /// </summary>
        public static object Cosh(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: cosh", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if (arg_list.cdr == null)
            {
                double val1 = Number.val(SysEvaluate(arg_list.car, context));
                return Math.Cosh(val1);
            }
            else
            {
                throw new LispException(context, "ERROR: cosh", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));

            }
        }

        /// <summary>
        /// Implements tanh on exactly one argument, converted to double. It returns a double.
        /// </summary>
        public static object Tanh(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: tanh", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if (arg_list.cdr == null)
            {
                double val1 = Number.val(SysEvaluate(arg_list.car, context));
                return Math.Tanh(val1);
            }
            else
            {
                throw new LispException(context, "ERROR: tanh", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));

            }
        }

        /// <summary>
        /// Implements atanh on exactly one argument by computing it from logarithms.
        /// </summary>
        public static object Atanh(object args1, LispContext context)
        {
            LispList arg_list = args1 as LispList;
            if (arg_list == null)
            {
                throw new LispException(context, "ERROR: atanh", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if (arg_list.cdr == null)
            {
                double val1 = Number.val(SysEvaluate(arg_list.car, context));
                // Computes ½·ln((1+x)/(1−x)). For example, x = 0.5 gives ln 3 / 2 ≈ 0.549. At x =
                // 1 the division yields positive infinity, and for |x| > 1 the logarithm of a
                // negative number yields NaN.
                return Math.Log((1 + val1) / (1 - val1)) / 2;
            }
            else
            {
                throw new LispException(context, "ERROR: atanh", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(arg_list));

            }
        }
        #endregion math_functions
    }
}
