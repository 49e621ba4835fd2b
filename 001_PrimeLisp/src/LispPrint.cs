/*
 * Renders Lisp values as text and writes it to a LispConsole when one was given, otherwise to a
 * StreamWriter. The recursive Print appends to the StringBuilder line and moves it into the output
 * list whenever it passes 70 characters; the ~% and ~& directives in Format also move it. Entry
 * points such as Prt and Text reset line, output and the print counter, run Print, and leave the
 * result in output or return it. The Console methods then write those pieces under a lock on this
 * object. Print throws PrintException once one entry call makes more than print_limit calls, which
 * stops runaway or circular structures.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PrimeLisp_DLL;
using System.Reflection;

namespace PrimeLisp
{
	public class LispPrint
	{
		public LispConsole console;         // related to main form
		public System.IO.StreamWriter stream;

		/// <summary>
		/// Finished line pieces collect in output while line holds the one being built; each entry
		/// point replaces both rather than clearing them.
		/// </summary>
		private List<string> output = new List<string>();
		private StringBuilder line = new StringBuilder();

		public int line_length = 60;
		/// <summary>
		/// When true, a list headed by the symbol append prints as a backquote form (see
		/// ProcessAppend).
		/// </summary>
		public bool process_append = true;
		public SystemSymbols symbols = null;
		/// <summary>
		/// When true, vectors print in square brackets instead of #( ).
		/// </summary>
		public bool extended_syntax = false;
		/// <summary>
		/// When true, characters print raw, and symbols and strings print without bars, quotes or
		/// backslashes.
		/// </summary>
		public bool escape_off = false;
		public bool suppress_warnings = false;

		public int print_limit = 50000; // this is the actual limit of the number of Print calls that can be made
										// terminate a printing task which exceeds this limit
										// can be reset from the session level
		private int print_counter = 0;
		private Dictionary<string, bool> curly_syntax = new Dictionary<string, bool>();

		public LispPrint(LispConsole console1)
		{
			curly_syntax["cond"] = true;
			curly_syntax["let"] = true;
			curly_syntax["progn"] = true;
			curly_syntax["defun"] = true;
			curly_syntax["defmacro"] = true;
			curly_syntax["defgeneric"] = true;
			curly_syntax["defmethod"] = true;
			symbols = null;
			console = console1;
		}

		public LispPrint(System.IO.StreamWriter stream1)
		{
			curly_syntax["cond"] = true;
			curly_syntax["let"] = true;
			curly_syntax["progn"] = true;
			curly_syntax["defun"] = true;
			curly_syntax["defmacro"] = true;
			curly_syntax["defgeneric"] = true;
			curly_syntax["defmethod"] = true;
			symbols = null;
			stream = stream1;
		}

		public void WriteLine(string s)
		{
			if (console != null)
				console.WriteLine(s);
			else
				stream.WriteLine(s);
		}

		public void Write(string s)
		{
			if (console != null)
				console.Write(s);
			else
				stream.Write(s);
		}

		public void WriteLine(string f, params object[] v)
		{
			if (console != null)
				console.WriteLine(f, v);
			else
				stream.WriteLine(f, v);
		}

		public void Write(string f, params object[] v)
		{
			if (console != null)
				console.Write(f, v);
			else
				stream.Write(f, v);
		}

		public void Warning(string txt)
		{
			if (!suppress_warnings)
				WriteLine(txt);
		}

		/// <summary>
		/// Moves an unfinished line into output, writes each piece as its own line, then starts a
		/// new output list.
		/// </summary>
		public void Flush()
		{
			if (line.Length != 0)
			{
				output.Add(line.ToString());
				line = new StringBuilder();
			}
			foreach (var l in output)
				WriteLine(l);
			output = new List<string>();
		}

		/// <summary>
		/// Walks f one '~' at a time: text before the tilde is appended verbatim, the directive is
		/// handled, and f is cut to what follows it. pos_counter indexes values; it rises for every
		/// directive, and ~%, ~&amp; and ~T step it back because they take no value. Example:
		/// "x=~D~%" with values (5) appends "x=", prints 5 from index 0, and ~% moves "x=5" into
		/// output. Line and output are not reset first, so the text builds on what came before.
		/// </summary>
		public bool Format(string f, LispList values)
		{
			print_counter = 0;
			int pos = 0;
			int pos_counter = -1;

			// note that format control must be given before values
			//
			while ((pos = f.IndexOf("~")) != -1)
			{
			// read verbatim text
			//
				if (pos != 0)
					line.Append(f.Substring(0, pos));

				// A '~' as the last character ends the loop and the trailing '~' is dropped.
				pos++;
				if (pos >= f.Length)
				{
					f = "";
					break;  // ergo continue printing
				}

				// "~~" gives one literal tilde and, being handled before pos_counter rises, takes
				// no value.
				if (f[pos] == '~')
				{
					line.Append('~');
					f = f.Substring(pos + 1);
					continue;
				}
				if (pos >= f.Length)
					break;  // ergo continue printing

				pos_counter++;

				// Any exception while handling a directive, including the format character error
				// below, reaches the caller as "ERROR: format error" with the remaining control
				// string.
				try
				{
				// scan tags
				//
					switch (f[pos])
					{
						case 'A':
							PrintWithoutEscape(values[pos_counter]);
							break;
						case 'B':
							PrintBinary(values[pos_counter]);
							break;
						case 'C':
							PrintChar(values[pos_counter]);
							break;
						case 'D':
							PrintDecimal(values[pos_counter]);
							break;
						case 'G':
							PrintFloatingPoint(values[pos_counter]);
							break;
						case 'O':
							PrintOctal(values[pos_counter]);
							break;
						case 'S':
							Print(values[pos_counter]);
							break;
						case 'X':
							PrintHex(values[pos_counter]);
							break;
						case '%':
							// ~% ends the line even when it is empty; ~& ends it only when it
							// holds text.
							output.Add(line.ToString());
							pos_counter--;
							line = new StringBuilder();
							break;
						case '&':
							pos_counter--;
							if (line.Length == 0)
								break;
							output.Add(line.ToString());
							line = new StringBuilder();
							break;

						// A prefix number followed by R or T, for example "~16R" prints in base 16
						// and "~20T" pads to column 20. Any other character, or a radix below 2,
						// throws.
						default:
							{
								// Digits before the letter build number, so "~16R" gives 16 and
								// leaves pos on 'R'. With no digits number stays 0, so "~R"
								// throws. A directive made only of digits at the end of f also
								// fails, because cutting off the tag then starts past the end of
								// the string.
								int number = 0;

								while ((pos < f.Length) && ("0123456789".IndexOf(f[pos]) != -1))
								{
									number = number * 10 + (f[pos] - '0');
									pos++;
								}

								if (pos < f.Length)
								{
									if (f[pos] == 'R' && number >= 2)
										PrintRadix(values[pos_counter], number);
									else if (f[pos] == 'T')
									{
										PrintTab(number);
										pos_counter--;
									}
									else
										throw new LispException("ERROR: format character:", 0, 0, f);
								}
							}
							break;
					}
				//
				// cut off tag
				//
					f = f.Substring(pos + 1);
				}
				catch
				{
					throw new LispException("ERROR: format error", 0, 0, f);
				}
			}
			// Text after the last directive stays in line with no line end, for ConsoleFormat or
			// Flush to emit.
			if (f.Length != 0)
				line.Append(f);
			return true;
		}

		public void PrintWithoutEscape(object v)
		{
			bool safety = escape_off;
			escape_off = true;
			try
			{
				Print(v);
			}
			finally
			{
				escape_off = safety;
			}
		}

		public void PrintBinary(object v)
		{
			PrintRadix(v, 2);
		}

		/// <summary>
		/// ~C and ~D append the value's own ToString, so a character gets no #\ prefix and no
		/// escaping.
		/// </summary>
		public void PrintChar(object v)
		{
			line.Append(v);
		}

		public void PrintDecimal(object v)
		{
			line.Append(v);
		}

		public void PrintFloatingPoint(object v)
		{
			line.Append(System.Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Converts v with Convert.ToUInt64, then builds the digits from least significant up by
		/// repeated remainder and division, using capital letters past 9. Example: 255 in base 16
		/// gives 255%16=15 'F', then 15%16=15 'F', so "FF". Negative or non-numeric values make the
		/// conversion throw and are reported as not an integer; building that message with Text
		/// resets line and output.
		/// </summary>
		public void PrintRadix(object v, int radix)
		{
			try
			{
				ulong m = Convert.ToUInt64(v);
				string s = "";
				ulong a;

				if (m == 0)
				{
					line.Append("0");
					return;
				}
				while (m != 0)
				{
					a = m % (ulong)radix;
					if (a <= 9)
						s = (char)((ulong)'0' + a) + s;
					else s = s = (char)((ulong)'A' + (a - 10)) + s;
					m = m / (ulong)radix;
				}
				line.Append(s);
			}
			catch
			{
				throw new LispException("ERROR PRINTING: not an integer", 0, 0, Text(v));
			}
		}

		public void PrintOctal(object v)
		{
			PrintRadix(v, 8);
		}

		public void PrintHex(object v)
		{
			PrintRadix(v, 16);
		}

		public void PrintTab(int pos)
		{
			// Pads to column pos of the current piece. With 5 characters already there, ~20T adds
			// 15 spaces; at or past column 20 it adds one space.
			int count = pos - line.Length;

			if (count <= 0)
				count = 1;
			line.Append(new string(' ', count));
		}

		/// <summary>
		/// Leaves the rendering of x as pieces in output for the caller to write.
		/// </summary>
		public void Prt(object x)
		{
			print_counter = 0;
			line = new StringBuilder();
			output = new List<string>();
			Print(x);
			if (line.Length != 0)
				output.Add(line.ToString());
			line = new StringBuilder();
		}

		/// <summary>
		/// Prints the top-level elements of a list, or x itself if it is not a list, with escaping
		/// off and a space after every element, the last included. Afterwards escape_off is set to
		/// false, whatever it was before.
		/// </summary>
		public void PrtElems(object x)
		{
			object y = null;

			print_counter = 0;
			line = new StringBuilder();
			output = new List<string>();
			escape_off = true;
			if (!(x is LispList))
				Print(x);
			else
			{
				while (LispList.Next(out y, ref x))
				{
					Print(y);
					line.Append(" ");
				}
			}
			escape_off = false;
			if (line.Length != 0)
				output.Add(line.ToString());
			line = new StringBuilder();
		}

		/// <summary>
		/// Joins the pieces with no separator, so the 70-character splits disappear and one string
		/// comes back; output is emptied before returning.
		/// </summary>
		public string Text(object x)
		{
			print_counter = 0;
			line = new StringBuilder();
			output = new List<string>();
			Print(x);
			if (line.Length != 0)
				output.Add(line.ToString());
			line = new StringBuilder();
			StringBuilder sb = new StringBuilder();
			foreach (var s in output)
				sb.Append(s);
			output = new List<string>();
			return sb.ToString();
		}

		public string TextElems(object x)
		{
			object y = null;

			print_counter = 0;
			line = new StringBuilder();
			output = new List<string>();
			LispList list = x as LispList;
			if (list == null)
				Print(x);
			else
			{
				while (LispList.Next(out y, ref x))
				{
					Print(y);
					line.Append(" ");
				}
			}
			if (line.Length != 0)
				output.Add(line.ToString());
			line = new StringBuilder();
			StringBuilder sb = new StringBuilder();
			foreach (var s in output)
				sb.Append(s);
			output = new List<string>();
			return sb.ToString();
		}

		public void ConsolePrint(object x)
		{
			int count;

			lock (this)
			{
				output = new List<string>();
				Prt(x);

				count = output.Count;
				// A line break comes first, and the last piece is written without one so that
				// later text continues on the same line.
				WriteLine("");
				if (count != 0)
				{
					for (int i = 0; i < count - 1; i++)
						WriteLine(output[i]);
					Write(output[count - 1]);
				}
				output = new List<string>();
			}
		}

		public void ConsolePrt(object x)
		{
			int count;

			lock (this)
			{
				output = new List<string>();
				PrtElems(x);
				count = output.Count;
				WriteLine("");
				if (count != 0)
				{
					// Every piece is written with Write, so pieces split at 70 characters rejoin
					// on one console line.
					for (int i = 0; i < count; i++)
						Write(output[i]);
				}
				output = new List<string>();
			}
		}

		public void ConsolePrintNoReturn(object x)
		{
			int count;

			lock (this)
			{
				output = new List<string>();
				Prt(x);
				count = output.Count;
				if (count != 0)
				{
					for (int i = 0; i < count - 1; i++)
						WriteLine(output[i]);
					Write(output[count - 1]);
				}
				output = new List<string>();
			}
		}

		public void ConsoleFormat(string f, LispList values)
		{
			Format(f, values);
			// The current line is added even when empty, so count is at least 1 and the last piece
			// is written without a line end.
			output.Add(line.ToString());
			int count = output.Count;
			if (count != 0)
			{
				for (int i = 0; i < count - 1; i++)
					WriteLine(output[i]);
				Write(output[count - 1]);
			}
			output = new List<string>();
			line = new StringBuilder();
		}

		/// <summary>
		/// Read only by the character branch of Print. After a printed item, a space goes before #\
		/// notation unless the line already ends in a space or an opening bracket.
		/// </summary>
		private bool prev_item = false;

		/// <summary>
		/// Recursive printer for one array index. The index list gains this level's index; the last
		/// dimension prints the element ArrayAccess.GetRevValue finds from that list, and each
		/// higher level prints its subarray in parentheses. Example: a 2x3 array gives "#2a((a b c)
		/// (d e f))".
		/// </summary>
		private void PrintElements(Array a, TypedList<int> list, int dim, int index)
		{
			list = new TypedList<int>(index, list);

			if (dim >= a.Rank - 1)
			{
				Print(ArrayAccess.GetRevValue(a, list));
			}
			else
			{
				int size = a.GetLength(dim + 1);

				line.Append("(");

				prev_item = false;

				for (int i = 0; i < size; i++)
				{
					PrintElements(a, list, dim + 1, i);
					if (i != size - 1)
						line.Append(" ");
				}
				line.Append(")");

				prev_item = true;
			}
			if (line.Length > 70)
			{
				output.Add(line.ToString());
				line = new StringBuilder();
			}
		}

		private void PrintDoubleElements(Array a, TypedList<int> list, int dim, int index)
		{
			list = new TypedList<int>(index, list);

			if (dim >= a.Rank - 1)
			{
				Print(ArrayAccess.GetRevValue(a, list));
			}
			else
			{
				int size = a.GetLength(dim + 1);

				line.Append("[");

				prev_item = false;

				for (int i = 0; i < size; i++)
				{
					PrintElements(a, list, dim + 1, i);
					if (i != size - 1)
						line.Append(" ");
				}

				line.Append("]");

				prev_item = true;
			}
			if (line.Length > 70)
			{
				output.Add(line.ToString());
				line = new StringBuilder();
			}
		}

		private void ZeroDimArrayPrint(ZeroDimArray a)
		{
			StringBuilder sb = new StringBuilder();

			line.Append("#0a");

			prev_item = false;

			Print(a.elem);
		}

		/// <summary>
		/// A rank-1 array opens with "#" plus the specialiser; other ranks add the rank and "a", so
		/// a 2x2 double array prints as "#2a&lt;float&gt;((1 2) (3 4))".
		/// </summary>
		private void ArrayPrint(string specialiser, Array a)
		{
			int rank = a.Rank;
			StringBuilder sb = new StringBuilder();

			if (rank != 1)
				line.Append("#" + rank + "a" + specialiser + "(");
			else
				line.Append("#" + specialiser + "(");

			prev_item = false;

			for (int i = 0; i < a.GetLength(0); i++)
			{
				PrintElements(a, null, 0, i);
				if (i != a.GetLength(0) - 1)
					line.Append(" ");
			}
			line.Append(")");

			prev_item = true;
		}

		private void DoubleArrayPrint(Array a)
		{
			int rank = a.Rank;
			StringBuilder sb = new StringBuilder();

			line.Append("[");

			prev_item = false;

			for (int i = 0; i < a.GetLength(0); i++)
			{
				PrintDoubleElements(a, null, 0, i);
				if (i != a.GetLength(0) - 1)
					line.Append(" ");
			}

			line.Append("]");

			prev_item = true;
		}

		private string SymbolPrint(LispSymbol symbol)
		{
			bool ap = false;
			bool bar = false;
			bool special_char = false;
			StringBuilder sb = new StringBuilder();

			foreach (var c in symbol.name)
			{
				if (c == '\'')
					ap = true;
				else if (c == '|')
					bar = true;
				else if ((c >= 'a') && (c <= 'z'))
				{
				}
				else if ((c >= '0') && (c <= '9'))
				{
				}
				else if ("<>=-+:&$*/_".IndexOf(c) != -1)
				{
				}
				else
					special_char = true;
			}
			if (!ap && !bar && !special_char)
				return symbol.name;

			if (!ap && !special_char)
			{
				foreach (var c in symbol.name)
				{
					if ((c == '|') || (c == '\\'))
						sb.Append("\\");
					sb.Append(c);
				}
				return sb.ToString();
			}

			sb.Append("|");
			foreach (var c in symbol.name)
			{
				if ((c == '|') || (c == '\\'))
					sb.Append("\\");
				sb.Append(c);
			}
			sb.Append("|");
			return sb.ToString();
		}

		/// <summary>
		/// Adds surrounding double quotes and a backslash before each " or \, so a"b prints as
		/// "a\"b".
		/// </summary>
		private string StringPrint(LispString str)
		{
			bool dquote = false;
			bool bslash = false;
			string val = str.sb.ToString();
			StringBuilder sb = new StringBuilder();

			foreach (var c in val)
			{
				if (c == '\\')
					bslash = true;
				else if (c == '"')
					dquote = true;
			}

			if (!dquote && !bslash)
				return "\"" + val + "\"";

			sb.Append("\"");

			foreach (var c in val)
			{
				if ((c == '"') || (c == '\\'))
					sb.Append("\\");
				sb.Append(c);
			}

			sb.Append("\"");
			return sb.ToString();
		}

		/// <summary>
		/// Types are matched exactly, so a subclass of a listed type falls through to the later
		/// general branches.
		/// </summary>
		private void Print(object x)
		{
			print_counter++;
			// Going over the limit discards line and output before throwing, so a cut-off print
			// leaves no partial text behind.
			if (print_counter > print_limit)
			{
				line = new StringBuilder();
				output = new List<string>();
				throw new PrintException();
			}

			if (x == null)
			{
				line.Append("nil");
				return;
			}

			Type tp = x.GetType();

			if (tp == typeof(long))
				line.Append((long)x);
			else if (tp == typeof(char))
			{
				char val = (char)x;
				if (escape_off)
					line.Append(val);
				else
				{
					// The list and vector printers write their own separators.
					if (prev_item && line.Length > 0 && " ([".IndexOf(line[line.Length - 1]) < 0)
						line.Append(" ");
					if ((val > ' ') && (val < 127) || (val == '`'))
						line.Append("#\\" + val);
					else if (val == ' ')
						line.Append("#\\space");
					else if (val == '\t')
						line.Append("#\\tab");
					else if (val == '\b')
						line.Append("#\\backspace");
					else if (val == '\n')
						line.Append("#\\newline");
					else if (val == '\r')
						line.Append("#\\return");
					else
						line.Append(String.Format("#\\u{0:X4}", (uint)val));
				}
			}
			else if (tp == typeof(FunctionValue))
			{
				FunctionValue fv = x as FunctionValue;
				line.Append("<user-form:" + fv.name + ">");
			}
			else if (tp == typeof(ShowFormThread))
			{
				line.Append("<window:>");
			}
			else if (tp == typeof(GraphWindow))
			{
				line.Append("<graph-window:>");
			}
			else if (tp == typeof(TextStream))
			{
				line.Append("<text-stream:>");
			}
			else if (tp == typeof(StandardForm))
			{
				line.Append("<system-form:>");
			}
			else if (tp == typeof(double))
				line.Append(((double)x).ToString(System.Globalization.CultureInfo.InvariantCulture));
			else if (tp == typeof(LispList))
			{
				LispList list = x as LispList;
				ProcessAppend(list);
			}
			else if (tp == typeof(object[]))
			{
				object[] vector = (object[])x;

				if (extended_syntax)
					line.Append("[");
				else
					line.Append("#(");

				prev_item = false;

				for (int i = 0; i < vector.Length; i++)
				{
					Print(vector[i]);
					if (i != vector.Length - 1)
						line.Append(" ");
				}

				if (extended_syntax)
					line.Append("]");
				else
					line.Append(")");

				prev_item = true;
			}
			else if (tp == typeof(Crystal))
			{
				prev_item = false;
				Crystal c = x as Crystal;
				line.Append(c.Print2());
				prev_item = true;
			}
			else if (x.GetType() == typeof(ZeroDimArray))
			{
				ZeroDimArrayPrint(x as ZeroDimArray);
				prev_item = true;
			}
			else if (x.GetType().BaseType == typeof(Array))
			{
				Array a = x as Array;

				if (a.GetType().ToString().IndexOf("Object") != -1)
				{
					ArrayPrint("", a);
					prev_item = true;
				}
				else if (a.GetType().ToString().IndexOf("Double") != -1)
				{
					ArrayPrint("<float>", a);
					prev_item = true;
				}
				else if (a.GetType().ToString().IndexOf("Int") != -1)
				{
					ArrayPrint("<integer>", a);
					prev_item = true;
				}
				else if (a.GetType().ToString().IndexOf("LispString") != -1)
				{
					ArrayPrint("<string>", a);
					prev_item = true;
				}
			}
			else if (tp == typeof(LispSymbol))
			{
				LispSymbol sym = (LispSymbol)x;

				if (escape_off)
					line.Append(sym.name);
				else
					line.Append(SymbolPrint(sym));
			}
			else if (tp == typeof(LispString))
			{
				LispString str = (LispString)x;

				if (escape_off)
					line.Append(str);
				else
					line.Append(StringPrint(str));

				prev_item = true;
			}
			else if (tp == typeof(string))
			{
				string str = (string)x;

				line.Append(str);
				prev_item = true;
			}
			else if (tp == typeof(UserDefinedClass))
			{
				UserDefinedClass cl = x as UserDefinedClass;
				line.Append("<user-class:" + cl.class_name + ">");
				prev_item = true;
			}
			else if (tp.GetType() == x.GetType())
			{
				// Reached when x is itself a Type, whose runtime type matches that of tp; the
				// class name then comes from symbols when they are set.
				if (symbols != null)
				{
					string str = symbols.GetClassName((Type)x);
					line.Append("<class:" + str + ">");
				}
				else
					line.Append(tp.ToString());
				prev_item = true;
			}
			else if (tp == typeof(SortedCollection<MethodValue>))
			{
				SortedCollection<MethodValue> sc = x as SortedCollection<MethodValue>;
				string name = sc[0].name;
				line.Append("<user-generic-function:" + name + ">");
				prev_item = true;
			}
			else if (tp == typeof(StandardMethod))
			{
				line.Append("<system-generic-function:>");
				prev_item = true;
			}
			else if (tp.BaseType == typeof(MethodInfo))
			{
				line.Append("<foreign-function:>");
				prev_item = true;
			}
			else if (symbols != null)
			{
				string str = symbols.GetObjectClassName(x);
				line.Append("<object:" + str + ">");
			}
			else
			{
				string str = x.GetType().ToString();
				line.Append("<" + str + ">" + tp.ToString());
			}

			// Breaks fall after whole items rather than at a fixed width, so one long item can
			// leave a piece well over 70 characters.
			if (line.Length > 70)
			{
				output.Add(line.ToString());
				line = new StringBuilder();
			}
		}

		private void ProcessAppend(LispList list)
		{
			if (list == null)
			{
				line.Append(" nil ");
				return;
			}
			LispSymbol sym = list.car as LispSymbol;
			if ((sym == null) || !process_append || (sym.name != "append"))
			{
				line.Append("(");
				while (true)
				{
					Print(list.car);
					LispList cdr = list.cdr as LispList;
					if (cdr == null)
						break;
					line.Append(" ");
					list = cdr;
				}
				if (list.cdr != null)
				{
					line.Append(" . ");
					Print(list.cdr);
				}
				line.Append(")");
				return;
			}
			try
			{
				LispList cdr = list.cdr as LispList;
				if (cdr == null)
				{
					line.Append(" nil ");
					return;
				}
				int pos = line.Length;
				// When an enclosing list argument has just written ',', the comma is removed and
				// no backquote is added, so a nested append shows as a plain parenthesised list.
				if ((pos != 0) && (line[pos - 1] == ','))
				{
					line.Remove(pos - 1, 1);
					line.Append("(");
				}
				else
					line.Append("`(");
				while (cdr != null)
				{
					LispList arg = cdr.car as LispList;
					if (arg != null)
					{
						LispSymbol s = arg.car as LispSymbol;
						if (s != null)
						{
							if (s.name == "quote")
							{
								object x = arg[1];
								object y = null;
								while (LispList.Next(out y, ref x))
								{
									Print(y);
									line.Append(" ");
								}
							}
							else if (s.name == "list")
							{
								object x = arg.cdr;
								object y = null;
								while (LispList.Next(out y, ref x))
								{
									line.Append(",");
									Print(y);
									line.Append(" ");
								}
							}
							else
							{
								line.Append(",@");
								Print(arg);
								if (cdr.cdr != null)
									line.Append(" ");
							}
						}
					}
					else
					{
						line.Append(",@");
						Print(cdr.car);
						if (cdr.cdr != null)
							line.Append(" ");
					}
					cdr = cdr.cdr as LispList;
				}
				if (line.Length > 0 && line[line.Length - 1] == ' ')
					line[line.Length - 1] = ')';
				else
					line.Append(")");
			}
			catch
			{
				// On any exception the list prints in ordinary form after whatever was already
				// written. A PrintException caught here is raised again by the first Print below,
				// since the counter is still over the limit.
				line.Append("(");
				while (true)
				{
					Print(list.car);
					LispList cdr = list.cdr as LispList;
					if (cdr == null)
						break;
					line.Append(" ");
					list = cdr;
				}
				if (list.cdr != null)
				{
					line.Append(" . ");
					Print(list.cdr);
				}
				line.Append(")");
			}
		}
	} // LispPrint
} // end of namespace
