/*
 * Implements a set of Lisp built-ins as static members of the shared SystemSymbols class. Each one
 * takes its unevaluated argument list as a LispList plus the LispContext, evaluates what it needs
 * through SysEvaluate or EvaluateAllList, checks the argument count and types, and throws
 * LispException on mismatch. The predicates report their answer as BoolTest(true) or TrueSymbol,
 * and return null (NIL) otherwise. The two file probes open the file and turn any failure into
 * null. The Crystal functions build, combine, slice, extract, assign and concatenate Crystal
 * values, and the variadic arithmetic folds the remaining arguments recursively from the right.
 */
using System.Linq;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using PrimeLisp_DLL;

namespace PrimeLisp
{
	public partial class SystemSymbols
	{
		/// <summary>
		/// Takes exactly one argument, evaluates it, and asks IsSystemClass about the value. The
		/// boolean is passed through BoolTest so the Lisp caller gets its true or false
		/// representation.
		/// </summary>
		public static object System_Classp(object args1, LispContext context)
		{
			LispList the_list = args1 as LispList;
			// A null list means no arguments, and a non-null cdr means more than one. Either case
			// is rejected here, before anything is evaluated.
			if (the_list == null || the_list.cdr != null)
				throw new LispException(context, "ERROR: system-class-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.TextElems(the_list));
			object arg1 = SysEvaluate(the_list.car, context);
			// ### System_IsClass
			return BoolTest(IsSystemClass(arg1, context));
		}

		/// <summary>
		/// Unlike the other built-ins here, the argument is not evaluated: the first element of the
		/// raw argument list is returned as long as it is itself a symbol. Only that first element
		/// is looked at.
		/// </summary>
		public static object Class(object args1, LispContext context)
		{
			// ### Class
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: class", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			// A form that would evaluate to a symbol is rejected, because the check is made on the
			// unevaluated car.
			LispSymbol args = the_list.car as LispSymbol;
			if (args == null)
				throw new LispException(context, "ERROR: class", 0, 0, "THE PAREMETER IS NOT A CLASS NAME:" + context.symbols.print.Text(args1));
			return args;
		}

		/// <summary>
		/// Answers true when the evaluated argument is either a TextStream or a NumberStream. Any
		/// other value, including nil, falls through to null.
		/// </summary>
		public static object Streamp(object args1, LispContext context)
		{
			// ### Streamp
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: streamp", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			if (the_list.cdr != null)
				throw new LispException(context, "ERROR: streamp", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(the_list));
			object obj = SysEvaluate(the_list.car, context);
			{
				TextStream arg = obj as TextStream;
				if (arg != null)
					return BoolTest(true);
			}
			{
				NumberStream num_stream = obj as NumberStream;
				if (num_stream != null)
					return BoolTest(true);
			}
			return null;      // null or NIL
		}			// end of Streamp

		/// <summary>
		/// A TextStream counts as an input stream only if it holds a reader or an sr object. A
		/// TextStream with neither returns null at once, without reaching the NumberStream test.
		/// </summary>
		public static object Input_Stream_P(object args1, LispContext context)
		{
			// ### Input_Stream_P
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: input-stream-p", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			if (the_list.cdr != null)
				throw new LispException(context, "ERROR: input-stream-p", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(the_list));
			object obj = SysEvaluate(the_list.car, context);
			{
				TextStream arg = obj as TextStream;
				if (arg != null)
				{
					if (arg.reader != null || arg.sr != null)
						return BoolTest(true);
					else
						return null;
				}
			}
			{
				// Every NumberStream is reported as an input stream, with no further check.
				NumberStream num_stream = obj as NumberStream;
				if (num_stream != null)
					return BoolTest(true);
			}
			return null;      // null or NIL
		}			// end of Input_stream_p

		/// <summary>
		/// Mirrors Input_Stream_P on the writing side. A TextStream qualifies only through its
		/// printer or sw member, and every NumberStream qualifies.
		/// </summary>
		public static object Output_Stream_P(object args1, LispContext context)
		{
			// ### Output_Stream_P
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: output-stream-p", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			if (the_list.cdr != null)
				throw new LispException(context, "ERROR: output-stream-p", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(the_list));
			object obj = SysEvaluate(the_list.car, context);
			{
				TextStream arg = obj as TextStream;
				if (arg != null)
				{
					if (arg.printer != null || arg.sw != null)
						return BoolTest(true);
					else
						return null;
				}
			}
			{
				NumberStream num_stream = obj as NumberStream;
				if (num_stream != null)
					return BoolTest(true);
			}
			return null;      // null or NIL
		}			// end of Output_Stream_P

		/// <summary>
		/// Only TextStream qualifies here, so a NumberStream that streamp accepts yields null.
		/// </summary>
		public static object Text_Stream_P(object args1, LispContext context)
		{
			// ### Text_Stream_P
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: text-stream-p", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			if (the_list.cdr != null)
				throw new LispException(context, "ERROR: text-stream-p", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(the_list));
			object obj = SysEvaluate(the_list.car, context);
			{
				TextStream arg = obj as TextStream;
				if (arg != null)
					return BoolTest(true);
			}
			return null;      // null or NIL
		}			// end of Text_Stream_P

		/// <summary>
		/// The test is against BinaryFile, not NumberStream. Only values of that type make this
		/// predicate true.
		/// </summary>
		public static object Integer_Stream_P(object args1, LispContext context)
		{
			// ### Integer_Stream_P
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: integer-stream-p", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			if (the_list.cdr != null)
				throw new LispException(context, "ERROR: integer-stream-p", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(the_list));
			object obj = SysEvaluate(the_list.car, context);
			{
				BinaryFile arg = obj as BinaryFile;
				if (arg != null)
					return BoolTest(true);
			}
			return null;      // null or NIL
		}			// end of Integer_Stream_P

		/// <summary>
		/// Recognises a window by its ShowFormThread type. It returns TrueSymbol directly rather
		/// than going through BoolTest.
		/// </summary>
		public static object Windowp(object args1, LispContext context)
		{
			// ### Windowp
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: windowp", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			if (the_list.cdr != null)
				throw new LispException(context, "ERROR: windowp", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(the_list));
			object obj = SysEvaluate(the_list.car, context);
			{
				ShowFormThread arg = obj as ShowFormThread;
				if (arg != null)
					return TrueSymbol;
			}
			return null;      // null or NIL
		}

		/// <summary>
		/// True only for a Multithreading.ThreadObject value, again answered with TrueSymbol.
		/// </summary>
		public static object Threadp(object args1, LispContext context)
		{
			// ### Threadp
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: threadp", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			if (the_list.cdr != null)
				throw new LispException(context, "ERROR: threadp", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(the_list));
			object obj = SysEvaluate(the_list.car, context);
			{
				Multithreading.ThreadObject arg = obj as Multithreading.ThreadObject;
				if (arg != null)
					return TrueSymbol;
			}
			return null;      // null or NIL
		}

		/// <summary>
		/// The counterpart of Integer_Stream_P for FloatFile values.
		/// </summary>
		public static object Float_Stream_P(object args1, LispContext context)
		{
			// ### Float_Stream_P
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: float-stream-p", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			if (the_list.cdr != null)
				throw new LispException(context, "ERROR: float-stream-p", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(the_list));
			object obj = SysEvaluate(the_list.car, context);
			{
				FloatFile arg = obj as FloatFile;
				if (arg != null)
					return BoolTest(true);
			}
			return null;      // null or NIL
		}			// end of Float_Stream_P

		/// <summary>
		/// Checks that a file can be opened for reading, by trying to open it. The argument must
		/// evaluate to a LispString, and its text is used as the path.
		/// </summary>
		public static object Probe_File(object args1, LispContext context)
		{
			// ### Probe_File
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: probe-file", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			if (the_list.cdr != null)
				throw new LispException(context, "ERROR: probe-file", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(the_list));
			object obj = SysEvaluate(the_list.car, context);
			LispString fileName = obj as LispString;
			if (fileName == null)
				throw new LispException(context, "ERROR: probe-file", 0, 0, "ILLEGAL ARGUMENT:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(obj));
			// Any exception from opening the file, such as a missing file, a bad path or denied
			// access, is swallowed by the catch, which reports nil.
			try
			{
				System.IO.StreamReader file = new System.IO.StreamReader(fileName.ToString());
				if (file == null)
					return null;
				// The reader is closed at once, so probing leaves no open handle on the file.
				file.Close();
				return BoolTest(true);
			}
			catch
			{
				return null;
			}
		}			// end of Probe_File

		/// <summary>
		/// Returns how many elements of a given bit width fit in the file. It takes two arguments:
		/// the file name and either an integer size in bits or the symbol &lt;float&gt;, which
		/// stands for 64 bits.
		/// </summary>
		public static object File_Length(object args1, LispContext context)
		{
			// ### File_Length
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: file-length", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			int argCount = the_list.Count;
			// Count must be exactly 2. The size argument is reached by index as the_list[1].
			if (argCount != 2)
				throw new LispException(context, "ERROR: file-length", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(the_list));
			object obj = SysEvaluate(the_list.car, context);
			LispString fileName = obj as LispString;
			if (fileName == null)
				throw new LispException(context, "ERROR: file-length", 0, 0, "ILLEGAL FIRST ARGUMENT:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(obj));
			object obj2 = SysEvaluate(the_list[1], context);
			int size = 8;
			// When the second value is not an integer, the only other value accepted is a symbol
			// whose name is exactly <float>. Any other value is an illegal second argument.
			bool valuesize = PrimeLisp_DLL.Number.TryIntValue(out size, obj2);
			if (!valuesize)
			{
				LispSymbol size_sym = obj2 as LispSymbol;
				if (size_sym == null)
					throw new LispException(context, "ERROR: file-length", 0, 0, "ILLEGAL SECOND ARGUMENT:" + context.symbols.print.Text(the_list[1]) + " VALUE:" + context.symbols.print.Text(obj2));
				else if (size_sym.name == "<float>")
					size = 64;
				else
					throw new LispException(context, "ERROR: file-length", 0, 0, "ILLEGAL SECOND ARGUMENT:" + context.symbols.print.Text(the_list[1]) + " VALUE:" + context.symbols.print.Text(obj2));
			}
			try
			{
				// The file is opened read-only with FileMode.Open, so a missing file raises an
				// exception. The catch below turns that exception into nil.
				System.IO.FileStream file = new System.IO.FileStream(fileName.ToString(), System.IO.FileMode.Open, System.IO.FileAccess.Read);
				if (file == null)
					return null;
				long length = file.Length;
				// The stream is closed before dividing, so the file is not left open.
				file.Close();
				// The byte length is divided by whole bytes per element, using integer division.
				// For example, a 1000-byte file with size 32 gives 1000 / 4 = 250, <float> gives
				// 1000 / 8 = 125, and size -32 gives 250 as well because of Abs. A size whose
				// absolute value is below 8 makes the divisor 0, and the resulting exception is
				// caught, so nil is returned.
				return length / (System.Math.Abs(size) / 8);
			}
			catch
			{
				return null;
			}
		}			// end of File_Length

		/// <summary>
		/// Takes exactly two arguments, both of which must evaluate to Crystal, and hands them to
		/// Crystal.Solve. The result of Solve is returned as is.
		/// </summary>
		public static object Solve_Linear(object args1, LispContext context)
		{
			// ### Solve_Linear
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: solve-linear", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			int size = the_list.Count;
			if (size != 2)
				throw new LispException(context, "ERROR: solve-linear", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + size);
			object arg = SysEvaluate(the_list.car, context);
			Crystal class1 = arg as Crystal;
			if (class1 == null)
				throw new LispException(context, "ERROR: solve-linear", 0, 0, "FIRST ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(arg));
			// The cdr is already known to be a list, because Count was checked to be 2 above.
			the_list = the_list.cdr as LispList;
			object obj = SysEvaluate(the_list.car, context);
			Crystal class2 = obj as Crystal;
			if (class2 == null)
				throw new LispException(context, "ERROR: solve-linear", 0, 0, "FIRST ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(obj));
			return Crystal.Solve(class1, class2);
		}			// end of Solve_Linear

		/// <summary>
		/// Same two-Crystal argument handling as Solve_Linear. The result comes from the Crystal
		/// division operator applied as class1 / class2.
		/// </summary>
		public static object Crystal_Divide(object args1, LispContext context)
		{
			// ### Crystal
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: crystal/", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			int size = the_list.Count;
			if (size != 2)
				throw new LispException(context, "ERROR: crystal/", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + size);
			object arg = SysEvaluate(the_list.car, context);
			Crystal class1 = arg as Crystal;
			if (class1 == null)
				throw new LispException(context, "ERROR: crystal/", 0, 0, "FIRST ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(arg));
			the_list = the_list.cdr as LispList;
			object obj = SysEvaluate(the_list.car, context);
			Crystal class2 = obj as Crystal;
			if (class2 == null)
				throw new LispException(context, "ERROR: crystal/", 0, 0, "FIRST ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(obj));
			return class1 / class2;
		}

		/// <summary>
		/// Variadic product. It evaluates the first argument and multiplies it by the product of
		/// the rest, which is computed by recursing on the cdr, so (crystal* a b c) is a * (b * c).
		/// A single argument is returned as evaluated, even if it is not a Crystal.
		/// </summary>
		public static object Crystal_Mult(object args1, LispContext context)
		{
			// ### Crystal
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: crystal*", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			object val1 = SysEvaluate(the_list.car, context);
			if (the_list.cdr == null)
				return val1;
			object val2 = Crystal_Mult(the_list.cdr, context);
			Crystal cry1 = val1 as Crystal;
			Crystal cry2 = val2 as Crystal;
			// The four branches cover every mix of Crystal and plain number. Non-Crystal operands
			// are converted with Number.val before the operator is applied, so two plain numbers
			// give an ordinary numeric product.
			if (cry1 != null && cry2 != null)
				return cry1 * cry2;
			else if (cry1 == null && cry2 == null)
				return PrimeLisp_DLL.Number.val(val1) * PrimeLisp_DLL.Number.val(val2);
			else if (cry1 == null)
				return PrimeLisp_DLL.Number.val(val1) * cry2;
			else
				return (cry1 * PrimeLisp_DLL.Number.val(val2));
		}			// end of Crystal_Mult

		/// <summary>
		/// Same right-fold structure as Crystal_Mult, using the addition operators. (crystal+ a b
		/// c) is a + (b + c).
		/// </summary>
		public static object Crystal_Plus(object args1, LispContext context)
		{
			// ### Crystal
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: crystal+", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			object val1 = SysEvaluate(the_list.car, context);
			if (the_list.cdr == null)
				return val1;
			object val2 = Crystal_Plus(the_list.cdr, context);
			Crystal cry1 = val1 as Crystal;
			Crystal cry2 = val2 as Crystal;
			if (cry1 != null && cry2 != null)
				return cry1 + cry2;
			else if (cry1 == null && cry2 == null)
				return PrimeLisp_DLL.Number.val(val1) + PrimeLisp_DLL.Number.val(val2);
			else if (cry1 == null)
				return PrimeLisp_DLL.Number.val(val1) + cry2;
			else
				return (cry1 + PrimeLisp_DLL.Number.val(val2));
		}			// end of Crystal_Plus

		/// <summary>
		/// The arguments after the first are summed with Crystal_Plus and then subtracted as one
		/// value. For example, (crystal- 10 3 2) becomes 10 - (3 + 2) = 5. A single argument is
		/// returned unchanged, not negated.
		/// </summary>
		public static object Crystal_Minus(object args1, LispContext context)
		{
			// ### Crystal
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: crystal-", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			object val1 = SysEvaluate(the_list.car, context);
			if (the_list.cdr == null)
				return val1;
			object val2 = Crystal_Plus(the_list.cdr, context);
			Crystal cry1 = val1 as Crystal;
			Crystal cry2 = val2 as Crystal;
			if (cry1 != null && cry2 != null)
				return cry1 - cry2;
			else if (cry1 == null && cry2 == null)
				return PrimeLisp_DLL.Number.val(val1) - PrimeLisp_DLL.Number.val(val2);
			else if (cry1 == null)
				return PrimeLisp_DLL.Number.val(val1) - cry2;
			else
				return (cry1 - PrimeLisp_DLL.Number.val(val2));
		}			// end of Crystal_Minus

		/// <summary>
		/// Builds a Crystal from an evaluated list of indices and an optional second argument that
		/// supplies the data. With no second argument, the data is the scalar 0.
		/// </summary>
		public static object Create_Crystal(object args1, LispContext context)
		{
			// ### Create_Crystal
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: create-crystal", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			object obj = SysEvaluate(the_list.car, context);
			LispList args = obj as LispList;
			if (args == null)
				throw new LispException(context, "ERROR: create-crystal", 0, 0, "FIRST ARGUMENT IS NOT A LIST:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(obj));
			int count_v = args.Count;
			long[] indices = new long[count_v];
			int i;
			for (i = 0; i < count_v; i++)
			{
				// The unboxing cast requires each list element to be a boxed long. Any other boxed
				// numeric type makes the cast throw InvalidCastException.
				indices[i] = (long)args[i];
			}
			if (the_list.cdr == null)
				return (object)new Crystal(indices, 0);
			the_list = the_list.cdr as LispList;
			object obj2 = SysEvaluate(the_list.car, context);
			double value;
			// The data forms are tried in a fixed order: a double, then a long, then double[],
			// then a LispList, then object[], and finally an existing Crystal. The first form that
			// matches is used.
			bool valuetry = PrimeLisp_DLL.Number.TryDoubleValue(out value, obj2);
			if (valuetry)
				return (object)new Crystal(indices, value);
			long value2;
			valuetry = PrimeLisp_DLL.Number.TryLongValue(out value2, obj2);
			if (valuetry)
				return (object)new Crystal(indices, (double)value2);
			{
				double[] dataam = obj2 as double[];
				if (dataam != null)
					return (object)new Crystal(indices, dataam);
			}
			{
				LispList data1a = obj2 as LispList;
				if (data1a != null)
				{
					var v = new List<double>();
					object m = null;
					// LispList.Next advances obj2 along the list one element at a time. Each
					// element is converted with Number.val, so a list (1 2.5 3) yields the doubles
					// {1, 2.5, 3}.
					while (LispList.Next(out m, ref obj2))
						v.Add(PrimeLisp_DLL.Number.val(m));

					return (object)new Crystal(indices, v.ToArray());
				}
			}
			object[] data1array = obj2 as object[];
			if (data1array != null)
			{
				double[] data1;
				data1 = new double[data1array.Length];
				for (i = 0; i < data1array.Length; i++)
				{
					data1[i] = PrimeLisp_DLL.Number.val(data1array[i]);
				}
				return (object)new Crystal(indices, data1);
			}
			{
				Crystal data1cry = obj2 as Crystal;
				// Reuses the v member of an existing Crystal as the data for a new Crystal that
				// has the given indices.
				if (data1cry != null)
					return (object)new Crystal(indices, data1cry.v);
			}
			// Reached only when none of the data forms matched.
			throw new LispException(context, "ERROR: create-crystal", 0, 0, "SECOND ARGUMENT IS NOT A LIST:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(obj2));
		}			// end of Create_Crystal

		/// <summary>
		/// Needs at least two arguments, and both must evaluate to Crystal. The answer comes from
		/// Crystal.Equal and is wrapped with BoolTest.
		/// </summary>
		public static object Crystal_Equal(object args1, LispContext context)
		{
			// ### Crystal_Equal
			LispList the_list = args1 as LispList;
			if (the_list == null || the_list.cdr == null)
				throw new LispException(context, "ERROR: create=", 0, 0, "INCORRECT NUMBER OF PARAMETERS:0");
			object obj = SysEvaluate(the_list.car, context);
			Crystal crystal_1 = obj as Crystal;
			if (crystal_1 == null)
				throw new LispException(context, "ERROR: crystal=", 0, 0, "FIRST ARGUMENT IS NOT A LIST:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(obj));
			the_list = the_list.cdr as LispList;
			object obj2 = SysEvaluate(the_list.car, context);
			Crystal crystal_2 = obj2 as Crystal;
			if (crystal_2 == null)
				throw new LispException(context, "ERROR: crystal=", 0, 0, "SECOND ARGUMENT IS NOT A LIST:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(obj2));
			return BoolTest(Crystal.Equal(crystal_1, crystal_2));
		}			// end of Crystal_Equal

		/// <summary>
		/// Takes a Crystal followed by index arguments that are read in pairs, one pair per
		/// dimension. For example, (slice c 0 2 1 3) builds the array {{0,2},{1,3}} and passes it
		/// to the Crystal indexer.
		/// </summary>
		public static object Slice(object args1, LispContext context)
		{
			// ### Slice
			LispList the_list = args1 as LispList;
			if (the_list == null || the_list.car == null)
				throw new LispException(context, "ERROR: slice", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(args1));
			object arg = SysEvaluate(the_list.car, context);
			Crystal data1 = arg as Crystal;
			if (data1 == null)
				throw new LispException(context, "ERROR: slice", 0, 0, "ILLEGAL FIRST ARGUMENT:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(arg));
			the_list = the_list.cdr as LispList;
			// All remaining argument forms are evaluated together into a new list before any
			// pairing is done.
			LispList obj2 = EvaluateAllList(the_list, context) as LispList;
			if (obj2 == null)
				throw new LispException(context, "ERROR: slice", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args1));
			// Count / 2 truncates, so an odd trailing index is silently dropped.
			int dimcount = obj2.Count / 2;
			long[,] slicer1 = new long[dimcount, 2];
			for (int i = 0; i < dimcount; i++)
			{
				slicer1[i, 0] = (long)obj2[i + i];
				slicer1[i, 1] = (long)obj2[i + i + 1];
			}
			return data1[slicer1];
		}			// end of Slice

		/// <summary>
		/// Takes a Crystal and one index per dimension. Each index is evaluated and placed into a
		/// long array, which is passed to Crystal.Extract.
		/// </summary>
		public static object Extract(object args1, LispContext context)
		{
			// ### Extract
			LispList the_list = args1 as LispList;
			if (the_list == null || the_list.car == null)
				throw new LispException(context, "ERROR: extract", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(args1));
			object arg = SysEvaluate(the_list.car, context);
			Crystal data1 = arg as Crystal;
			if (data1 == null)
				throw new LispException(context, "ERROR: set-crystal", 0, 0, "FIRST ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(arg));
			the_list = the_list.cdr as LispList;
			LispList obj2 = EvaluateAllList(the_list, context) as LispList;
			if (obj2 == null)
				throw new LispException(context, "ERROR: extract", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args1));
			int dimcount = obj2.Count;
			long[] indices = new long[dimcount];
			for (int i = 0; i < dimcount; i++)
			{
				// A nil index is encoded as -1. For example, (extract c 2 nil) passes {2, -1}.
				if (obj2[i] == null)
					indices[i] = -1;
				else
					indices[i] = (long)obj2[i];
			}
			return data1.Extract(indices);
		}			// end of Extract

		/// <summary>
		/// Takes a target Crystal, a source Crystal and at least one index, which is why fewer than
		/// three arguments are rejected. Indices are built exactly as in Extract, including -1 for
		/// nil.
		/// </summary>
		public static object Set_Extract(object args1, LispContext context)
		{
			// ### Set_Extract
			LispList the_list = args1 as LispList;
			if (the_list == null)
				throw new LispException(context, "ERROR: set-extract", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(args1));
			int args1count = the_list.Count;
			if (args1count < 3)
				throw new LispException(context, "ERROR: set-extract", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(args1));
			object arg = SysEvaluate(the_list.car, context);
			Crystal data1 = arg as Crystal;
			if (data1 == null)
				throw new LispException(context, "ERROR: set-crystal", 0, 0, "FIRST ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(arg));
			the_list = the_list.cdr as LispList;
			object obj = SysEvaluate(the_list.car, context);
			Crystal data2 = obj as Crystal;
			if (data2 == null)
				throw new LispException(context, "ERROR: set-crystal", 0, 0, "SECOND ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(obj));
			the_list = the_list.cdr as LispList;
			LispList obj2 = EvaluateAllList(the_list, context) as LispList;
			if (obj2 == null)
				throw new LispException(context, "ERROR: extract", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args1));
			int dimcount = obj2.Count;
			long[] indices = new long[dimcount];
			for (int i = 0; i < dimcount; i++)
			{
				if (obj2[i] == null)
					indices[i] = -1;
				else
					indices[i] = (long)obj2[i];
			}
			// Set_Extract is called on the target with the source and the indices. The target
			// object itself is then returned, not a new Crystal.
			data1.Set_Extract(data2, indices);
			return data1;
		}			// end of Set_Extract

		/// <summary>
		/// Concatenates crystals. The first argument must be an integer value that is passed
		/// through to Crystal.Cat, and it is followed by at least one Crystal.
		/// </summary>
		public static object Cat(object args1, LispContext context)
		{
			// ### Cat
			LispList the_list = args1 as LispList;
			if (the_list == null || the_list.cdr == null)
				throw new LispException("ERROR: cat", 0, 0, "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.TextElems(args1));
			object obj = SysEvaluate(the_list.car, context);
			the_list = the_list.cdr as LispList;
			long value;
			bool valuec = PrimeLisp_DLL.Number.TryLongValue(out value, obj);
			if (!valuec)
				throw new LispException("ERROR: cat", 0, 0, "FIRST ARGUMENT IS NOT A NUMBER:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(obj));
			object arg3 = SysEvaluate(the_list.car, context);
			Crystal restval = arg3 as Crystal;
			if (restval == null)
				throw new LispException("ERROR: cat", 0, 0, "SECOND ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(the_list.car) + " VALUE:" + context.symbols.print.Text(arg3));
			object rest = the_list.cdr;
			object p = null;
			// Each further Crystal is joined onto the accumulated result from left to right. With
			// only two arguments, the loop does not run and the second argument is returned
			// unchanged.
			while(LispList.Next(out p, ref rest))
			{
				object obj2 = SysEvaluate(p, context);
				Crystal value2 = obj2 as Crystal;
				if (value2 == null)
					throw new LispException("ERROR: cat", 0, 0, "ARGUMENT IS NOT A CRYSTAL:" + context.symbols.print.Text(p) + " VALUE:" + context.symbols.print.Text(obj2));
				try
				{
					// Any exception from Crystal.Cat is replaced by a LispException that lists all
					// of the original arguments.
					restval = Crystal.Cat(value, restval, value2);
				}
				catch
				{
					throw new LispException("ERROR: cat", 0, 0, "INCOMPATIBLE PARAMETERS:" + context.symbols.print.TextElems(args1));
				}
			}
			return restval;
		}
	}
}
