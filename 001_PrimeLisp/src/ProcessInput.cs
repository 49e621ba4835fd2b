/*
 * Reads Lisp values from text supplied line by line: numbers, characters, strings, symbols, quote
 * and backquote forms, lists, vectors, arrays and Crystal objects. NextChar walks the current line
 * and calls GetInput for the next one when it is used up. GetInput takes lines from the
 * read_a_line delegate and throws "End of stream" once peek_a_char returns -1. Read resets state
 * and calls ReadItem, which skips whitespace and comments and dispatches on the current character.
 * Nested readers call ReadItem back, track open brackets on read_levels and learn of a closing
 * bracket or lone dot from sentinel objects.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using PrimeLisp_DLL;

namespace PrimeLisp
{
    //LISP tokens
    public class ProcessInput
    {
        /// <summary>
        /// Text of the current line including the "\n" GetInput appends; NextChar reads from it at
        /// index and refills it when it is exhausted.
        /// </summary>
        public string input_string = "";

        public LispConsole console;//set console mode

        public StreamReader stream;//set stream mode


        public int index;//current string index
        public int line_number;//current line number

        public char current_char;//current char

        public bool extended_syntax = false;//use {} and []

        /// <summary>
        /// Sentinel returned by ReadItem for a closing bracket and compared by reference; Read
        /// rejects it at top level with INCORRECT LISP EXPRESSION.
        /// </summary>
        NoItem close_bracket = new NoItem();

        /// <summary>
        /// Sentinel returned by ReadSymbol for a lone "." token, letting ReadList build a dotted
        /// pair while ReadVector and ReadArray reject it.
        /// </summary>
        NoItem lisp_dot = new NoItem();

        public SystemSymbols symbols;

        /// <summary>
        /// Stack of open-bracket codes, pushed by the list, vector and array readers and popped at
        /// their close: 0 for "(" lists, 3 for "{" lists, 1 for "#(" vectors and arrays, 2 for "["
        /// vectors. Read sets it to null, and Load treats it being non-null at end of stream as an
        /// unclosed list.
        /// </summary>
        TypedList<int> read_levels;

        public delegate string ReadLineFunction();

        public ReadLineFunction read_a_line;

        /// <summary>
        /// Returns -1 when no input is left, as StreamReader.Peek does; GetInput checks it before
        /// every line.
        /// </summary>
        public delegate int PeekFunction();

        /// <summary>
        /// The default Peek returns 0, never -1, so while this default is in place GetInput never
        /// signals end of stream.
        /// </summary>
        public PeekFunction peek_a_char = new PeekFunction(Peek);

        class NoItem
        {
            public NoItem()
            { }
        }
        public static int Peek()
        {
            return 0;
        }

        /// <summary>
        /// Reads and evaluates every expression in the file until the reader throws "End of
        /// stream" outside a list, which counts as success. Any other error is printed and gives
        /// false.
        /// </summary>
        public static bool Load(string filename, SystemSymbols symbols, LispPrint print, bool print_evaluation)
        {
            // Built without a line source; the two delegates below bind it to the file.
            ProcessInput input = new ProcessInput(symbols);
            StreamReader fs = null;
            try
            {
                fs = new StreamReader(filename);
                // GetInput needs both delegates: ReadLine supplies the lines, and Peek returning
                // -1 raises the End of stream exception that ends this loop.
                input.read_a_line = new ProcessInput.ReadLineFunction(fs.ReadLine);
                input.peek_a_char = new ProcessInput.PeekFunction(fs.Peek);
                // Only an exception leaves this loop, whether it comes from end of file or from an
                // error in reading or evaluating.
                while (true)
                {
                    object obj = input.Read();
                    object evaluated = symbols.Evaluate(obj);
                    if (print_evaluation)
                        print.ConsolePrint(evaluated);
                }
            }
            catch (LispException ex)
            {
                // Every LispException arises after the file is open, so fs is not null here.
                fs.Close();
                // Normal end of file is told apart from real errors by this message text, which
                // GetInput sets, and by no list being left open.
                if (ex.Message == "End of stream" && input.read_levels == null)
                {
                    Program.lispEditor.console.console_text.Focus();
                    return true;
                }
                print.ConsolePrint(ex.Message + " " + ex.Source);
                return false;
            }
            catch (Exception ex)
            {
                // The file may have failed to open, so fs can still be null.
                if (fs != null)
                    fs.Close();
                print.ConsolePrint(ex.Message + " " + ex.Source);
                return false;
            }
        }
        /// <summary>
        /// Leaves read_a_line unset; the caller must assign it before reading, as Load does.
        /// </summary>
        public ProcessInput(SystemSymbols symbols1)
        {
            symbols = symbols1;
        }
        /// <summary>
        /// Keeps the default peek, so this reader takes lines from the console and never raises End
        /// of stream.
        /// </summary>
        public ProcessInput(SystemSymbols symbols1, LispConsole console1)
        {
            symbols = symbols1;
            console = console1;
            read_a_line = new ReadLineFunction(console.ReadLine);
        }
        /// <summary>
        /// Binds both delegates to the stream, so reaching its end raises End of stream from
        /// GetInput.
        /// </summary>
        public ProcessInput(SystemSymbols symbols1, StreamReader stream1)
        {
            symbols = symbols1;
            stream = stream1;
            read_a_line = new ReadLineFunction(stream.ReadLine);
            peek_a_char = new PeekFunction(stream.Peek);
        }
        /// <summary>
        /// True for any character at or below space (including the "\n" added to every line),
        /// parentheses, square brackets, double quote, quote and backquote, and "}" only with
        /// extended syntax. ";" and "," are not in the set, so "a,b" is one token and callers
        /// handle ";" themselves.
        /// </summary>
        bool FinalDelimeter(char c)
        {
            return c == ')' || c == '(' || c <= ' '
                || c == '\"' || c == '\'' || c == '`'
                || c == ']' || c == '[' || extended_syntax && c == '}';
        }
        bool CloseBracket(char c)
        {
            return c == ')' || extended_syntax && (c == ']' || c == '}');
        }
        bool OpenBracket(char c)
        {
            return c == '(' || extended_syntax && (c == '[' || c == '{');
        }
        /// <summary>
        /// 1 for parentheses, 2 for square and 3 for curly brackets (the last two only with
        /// extended syntax), -1 otherwise; UnreadDelimeters only tests for -1, so these codes
        /// differ from those kept on read_levels.
        /// </summary>
        int BracketType(char c)
        {
            if (c == '(' || c == ')') return 1;
            if (extended_syntax)
            {
                if (c == '[' || c == ']') return 2;
                if (c == '{' || c == '}') return 3;
            }
            return -1;
        }

        /// <summary>
        /// Appends "\n" so the last token on a line is always ended by a delimiter, and counts
        /// lines for error messages. The End of stream message is thrown before reading, and Load
        /// matches that exact text.
        /// </summary>
        public bool GetInput()
        {
            do
            {
                if (peek_a_char() == -1) throw new LispException("", 0, 0, "End of stream");
                input_string = read_a_line() + "\n";
                line_number++;
            }
            while (input_string.Length == 0);
            index = 0;
            return true;
        }
        /// <summary>
        /// Drops the rest of the current line, as ";" comments need; the next NextChar fetches a
        /// fresh line.
        /// </summary>
        public void SkipLine()
        {
            input_string = "";
            index = 0;
        }
        public char ReadChar()
        {
            NextChar();
            return current_char;
        }
        /// <summary>
        /// Because GetInput throws at end of stream, this is where end of input surfaces for every
        /// reader.
        /// </summary>
        public void NextChar()
        {
            if (input_string != null && index < input_string.Length)
                current_char = input_string[index++];
            else
            {
                bool ok = GetInput();
                if (!ok)
                    throw new LispException("Processing Input", line_number, 0, "End of streem");
                current_char = input_string[index++];
            }
        }
        //Use this function with caution
        public void Unread(char c)
        {
            // When index > 0 it only steps back, assuming c is the character just consumed;
            // otherwise c is prepended to the line. current_char becomes a space so a caller
            // testing it sees a delimiter, and the next NextChar returns c again.
            if (index > 0)
                index--;
            else input_string = c + input_string;
            current_char = ' ';
        }

        /// <summary>
        /// Gives a token-ending bracket, quote, backquote or whitespace back to the reader so the
        /// next ReadItem (which skips whitespace) or ReadLine sees it.
        /// </summary>
        public void UnreadDelimeters()
        {
            if (BracketType(current_char) != -1 || current_char <= ' ' || current_char == '\"'
                || current_char == '\'' || current_char == '`') Unread(current_char);
        }
        /// <summary>
        /// MultipleEscape holds between "|" pairs in ReadSymbol, where delimiters are kept as text
        /// and case is preserved.
        /// </summary>
        enum SymbolMode
        {
            Standard,
            MultipleEscape
        }
        SymbolMode symbol_mode;

        bool SymbolReadingStop(char c)
        {
            if (symbol_mode == SymbolMode.MultipleEscape) return false;
            if (FinalDelimeter(c)) return true;
            return false;
        }
        /// <summary>
        /// Returns the rest of the current line without its "\n", fetching a new line first when
        /// the current one is used up or the cursor sits on its "\n". E.g. with "abc def\n" and
        /// index 4 the result is "def"; SkipLine then discards the line so the next read starts on
        /// a new one.
        /// </summary>
        public LispString ReadLine()
        {
            if (index >= input_string.Length || input_string[index] == '\n')
                GetInput();
            int eol_index = input_string.LastIndexOf('\n');
            if (eol_index != -1)
                input_string = input_string.Substring(index, eol_index - index);
            LispString result = new LispString(input_string);
            SkipLine();
            return result;
        }
        /// <summary>
        /// Entered with current_char on a "+", "-" or digit. "+", "-", "1+" and "1-" become
        /// symbols; text containing ".", "e" or "E" is a double in the invariant culture; anything
        /// else is tried as a long and falls back to double. E.g. "42" gives 42L, "2.5" gives 2.5,
        /// "99999999999999999999" overflows long and becomes a double, and "-x" fails both and
        /// throws INCORRECT NUMBER.
        /// </summary>
        public object ReadNumber()
        {
            StringBuilder sb = new StringBuilder();
            while (!FinalDelimeter(current_char))
            {
                // A ";" ends both the token and the line; current_char stays ";" and is not pushed
                // back.
                if (current_char == ';')
                {
                    SkipLine(); break;
                }
                sb.Append(current_char);
                NextChar();
            }
            // Puts the terminating bracket, quote or whitespace back so the enclosing reader sees
            // it, e.g. the ")" of "(1 2)".
            UnreadDelimeters();
            string svalue = sb.ToString();
            try
            {
                if (svalue == "+" || svalue == "-")
                    return new LispSymbol(svalue, symbols);
                if (svalue == "1+" || svalue == "1-")
                    return new LispSymbol(svalue, symbols);
                if (svalue.IndexOf('.') != -1 || svalue.IndexOf('e') != -1 || svalue.IndexOf('E') != -1)
                    return Double.Parse(svalue, System.Globalization.CultureInfo.InvariantCulture);
                try
                {
                    return Int64.Parse(svalue);
                }
                catch
                {
                    return Double.Parse(svalue, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                throw new LispException("INCORRECT NUMBER",
                        line_number, 0, svalue);
            }
        }
        /// <summary>
        /// Entered just past "#x"; accepts only hex digits up to a delimiter, so "#xff" gives 255L.
        /// A bad digit throws INCORRECT HEX CHAR at once, and text Convert.ToInt64 rejects, such as
        /// more than 16 digits, becomes INCORRECT HEX STRING.
        /// </summary>
        public object ReadHex()
        {
            StringBuilder sb = new StringBuilder();
            while (!FinalDelimeter(current_char))
            {
                if (current_char == ';')
                {
                    SkipLine(); break;
                }
                if ("0123456789abcdefABCDEF".IndexOf(current_char) == -1)
                    throw new LispException("INCORRECT HEX CHAR",
                        line_number, 0, current_char + "");
                sb.Append(current_char);
                NextChar();
            }
            UnreadDelimeters();
            string svalue = sb.ToString();
            try
            {
                return Convert.ToInt64(svalue, 16);
            }
            catch (Exception)
            {
                throw new LispException("INCORRECT HEX STRING",
                        line_number, 0, svalue);
            }
        }
        /// <summary>
        /// Same scheme as ReadHex with octal digits, e.g. "#o17" gives 15L.
        /// </summary>
        public object ReadOctal()
        {
            StringBuilder sb = new StringBuilder();
            while (!FinalDelimeter(current_char))
            {
                if (current_char == ';')
                {
                    SkipLine(); break;
                }
                if ("01234567".IndexOf(current_char) == -1)
                    throw new LispException("INCORRECT OCTAL CHAR",
                        line_number, 0, current_char + "");
                sb.Append(current_char);
                NextChar();
            }
            UnreadDelimeters();
            string svalue = sb.ToString();
            try
            {
                return Convert.ToInt64(svalue, 8);
            }
            catch (Exception)
            {
                throw new LispException("INCORRECT OCTAL STRING",
                        line_number, 0, svalue);
            }
        }
        /// <summary>
        /// Same scheme with the digits 0 and 1, e.g. "#b101" gives 5L.
        /// </summary>
        public object ReadBinary()
        {
            StringBuilder sb = new StringBuilder();
            while (!FinalDelimeter(current_char))
            {
                if (current_char == ';')
                {
                    SkipLine(); break;
                }
                if ("01".IndexOf(current_char) == -1)
                    throw new LispException("INCORRECT BINARY CHAR",
                        line_number, 0, current_char + "");
                sb.Append(current_char);
                NextChar();
            }
            UnreadDelimeters();
            string svalue = sb.ToString();
            try
            {
                return Convert.ToInt64(svalue, 2);
            }
            catch (Exception)
            {
                throw new LispException("INCORRECT BINARY STRING",
                        line_number, 0, svalue);
            }
        }
        //There is no need to read _delimiter_ after ReadList
        public object ReadList()
        {
            // Entered with the opening "(" or "{" already consumed; items are gathered until the
            // closing bracket, then consed onto the tail from last to first.
            object output = null;
            int list_type = 0;
            if (extended_syntax && current_char == '{')
                list_type = 3;
            read_levels = TypedList<int>.Push(list_type, read_levels);
            object tail = null;
            bool dot_item_found = false;
            List<object> list = new List<object>();
            while (true)
            {
                // A nil item arrives as null and is kept as an element; the two sentinels steer
                // the loop instead.
                object o = ReadItem();
                // The single item after "." becomes the tail, and the closing bracket must follow
                // it.
                if (dot_item_found)
                {
                    tail = o;
                    break;
                }
                if (o == null)
                    list.Add(null);
                else if (o == lisp_dot)
                    dot_item_found = true;
                else if (o == close_bracket)
                {
                    // Empty list: "()" reads as nil, while an empty "{}" throws EMPTY LIST.
                    if (list.Count != 0)
                        break;
                    int open_bracket_type = TypedList<int>.Pop(ref read_levels);
                    if (open_bracket_type != 0) throw new LispException("ILLEGAL LIST SYNTAX",
                        line_number, 0, "EMPTY LIST");
                    return null;
                }
                else list.Add(o);
            }
            if (dot_item_found)
            {
                // E.g. "(a . b)" reads a, takes b as tail, then must see ")"; "(a . b c)" throws
                // INCORRECTED DOTTED PAIR.
                object tail_item = ReadItem();
                if (tail_item == null || tail_item != close_bracket)
                    throw new LispException("TOKEN ERROR", 0, 0, "INCORRECTED DOTTED PAIR");
            }

            // output starts as the tail, which is null for a proper list.
            object result = tail;
            if (tail != null) result = tail; else result = null;
            output = result;

            if (read_levels == null) throw new LispException("TOKEN ERROR",
                line_number, 0, "INCORRECT LIST");
            int bracket_type = TypedList<int>.Pop(ref read_levels);
            // A "}" list must begin and end with the same symbol; the last is dropped and the
            // first kept, so "{foo 1 2 foo}" reads as (foo 1 2).
            if (extended_syntax && current_char == '}')
            {
                if (bracket_type != 3)
                    throw new LispException("TOKEN ERROR",
                        line_number, 0, "INCORRECT LIST");
                LispSymbol s1 = list[0] as LispSymbol;
                LispSymbol s3 = list[list.Count - 1] as LispSymbol;
                if (s1 == null || s3 == null)
                    throw new LispException("TOKEN ERROR",
                        line_number, 0, "INCORRECT EXTENDED LIST. NON-SYMBOL MARKER");
                if (s1.name != s3.name)
                    throw new LispException("TOKEN ERROR",
                        line_number, 0, "INCORRECT EXTENDED LIST. SYMBOL MARKERS DO NOT MATCH");
                for (int i = list.Count - 2; i >= 0; i--)
                    output = LispList.Push(list[i], output);
            }
            else if (bracket_type == 0 && current_char == ')')
            {
                for (int i = list.Count - 1; i >= 0; i--)
                    output = LispList.Push(list[i], output);
            }
            else throw new LispException("TOKEN ERROR",
                line_number, 0, "INCORRECT LIST");
            // Marks the bracket as consumed so a later UnreadDelimeters call does not push it
            // back.
            current_char = ' ';
            return output;
        }
        /// <summary>
        /// Reads items up to the closing bracket into an object[], e.g. "#(1 2 3)" gives {1L, 2L,
        /// 3L}; a "." item is rejected. Code 1 is pushed for "(" and 2 for "[", and the closer must
        /// match that code.
        /// </summary>
        public object[] ReadVector()
        {
            List<object> list = new List<object>();
            int bracket_vector_type = 1;
            if (extended_syntax && current_char == '[')
                bracket_vector_type = 2;
            read_levels = TypedList<int>.Push(bracket_vector_type, read_levels);
            while (true)
            {
                object o = ReadItem();
                if (o == null) list.Add(null);
                else if (o == close_bracket) break;
                else if (o == lisp_dot)
                    throw new LispException("TOKEN ERROR",
                        line_number, 0, "INCORRECT VECTOR");
                else list.Add(o);
            }
            if (read_levels == null) throw new LispException("TOKEN ERROR",
                line_number, 0, "INCORRECT VECTOR");
            int bracket_type = TypedList<int>.Pop(ref read_levels);
            if ((current_char == ')' && bracket_type == 1)
                || (extended_syntax && current_char == ']' && bracket_type == 2))
            {
                current_char = ' ';
                return list.ToArray();
            }
            throw new LispException("TOKEN ERROR",
                line_number, 0, "INCORRECT VECTOR");
        }
        /// <summary>
        /// Each call prepends its index to indices, so the chain holds the innermost index first
        /// when handed to ArrayAccess.SetRevValue at the last dimension. E.g. for a 2x3 array from
        /// ((1 2 3) (4 5 6)), the call for row 1 recurses over columns 0 to 2 and stores 6 with
        /// indices (2, 1).
        /// </summary>
        public static void FillArray(Array a, TypedList<int> indices, object items, int dim, int index)
        {
            indices = new TypedList<int>(index, indices);
            if (dim >= a.Rank - 1)
            {
                ArrayAccess.SetRevValue(a, items, indices);
                return;
            }
            LispList list = items as LispList;
            for (int i = 0; i < a.GetLength(dim + 1); i++)
                FillArray(a, indices, list[i], dim + 1, i);
        }

        /// <summary>
        /// Entered with "(" consumed; reads the items into a LispList, takes each dimension from
        /// the length of the first list at that depth, creates an array of elem_type and fills it
        /// through FillArray. E.g. rank 2 with ((1 2 3) (4 5 6)) gives dims {2, 3}.
        /// </summary>
        public Array ReadArray(Type elem_type, int rank)
        {
            try
            {
                LispList list = null;
                read_levels = TypedList<int>.Push(1, read_levels);
                while (true)
                {
                    object o = ReadItem();
                    if (o == null)
                        list = LispList.Add(list, null);
                    else if (o == close_bracket) break;
                    else if (o == lisp_dot)
                        throw new LispException("TOKEN ERROR",
                            line_number, 0, "INCORRECT VECTOR");
                    else
                        list = LispList.Add(list, o); 
                }
                int[] dims = new int[rank];
                LispList plist = list;
                for (int i = 0; i < rank; i++)
                {
                    dims[i] = plist.Count;
                    plist = plist.car as LispList;
                }
                Array array = Array.CreateInstance(elem_type, dims);
                try
                {
                    for (int i = 0; i < array.GetLength(0); i++)
                        FillArray(array, null, list[i], 0, i);
                }
                catch (Exception)
                {
                    throw new LispException("MULTIDIMETIONAL ARRAY ERROR",
                        line_number, 0, "INCORRECT ARRAY SYNTAX");
                }
                current_char = ' ';
                if (read_levels == null) throw new LispException("MULTIDIMETIONAL ARRAY ERROR",
                    line_number, 0, "INCORRECT ARRAY");
                int bracket_type = TypedList<int>.Pop(ref read_levels);
                if (bracket_type == 1)
                    return array;
                else throw new LispException("TOKEN ERROR",
                line_number, 0, "INCORRECT ARRAY");
            }
            catch (Exception)
            {
                throw new LispException("TOKEN ERROR",
                line_number, 0, "INCORRECT ARRAY");
            }
        }
        //Dot_reading function
        public bool ReadDot()
        {
            while (current_char <= ' ') NextChar();
            // Whitespace is skipped first; a "." is consumed and reported, and any other character
            // is put back with Unread.
            if (current_char == '.') return true;
            Unread(current_char);
            return false;
        }
        public object Read()
        {
            // Cleared so levels left open by an earlier failed read cannot affect this one;
            // extended syntax is on only while *extended_syntax* is bound to a non-null value.
            read_levels = null;
            extended_syntax = symbols.vars.TryGetValue("*extended_syntax*", out object ext) && ext != null;
            object   output = ReadItem();
            if (output == null) return null;
            if (output.GetType() == typeof(NoItem))
                throw new LispException("INCORRECT LISP EXPRESSION",
                line_number, 0, "");
            return output;
        }

        /// <summary>
        /// Starts with NextChar, so every sub-reader is entered with current_char on its token's
        /// first character, already consumed. The continue paths restart the loop without a further
        /// NextChar, so the character left in current_char is examined next.
        /// </summary>
        public object ReadItem()
        {
            for (NextChar(); ; )
            {
                if (current_char <= ' ')
                {
                    NextChar(); continue;
                }
                if (current_char == ';')
                {
                    SkipLine(); NextChar(); continue;
                }
                //Crystal reading
                if (current_char == '[')
                {
                    // Every "[" is taken here before the bracket tests below, whatever
                    // extended_syntax says. Text is copied up to the matching "]" by counting
                    // nesting, e.g. "[a [b] c]" whole, and handed to Crystal.Read.
                    StringBuilder sb = new StringBuilder();
                    sb.Append(current_char);
                    int count = 1;
                    for (NextChar(); count > 0; )
                    {
                        if (current_char == '[')
                            count++;
                        else if (current_char == ']')
                            count--;
                        sb.Append(current_char);
                        if (count > 0) NextChar();
                    }
                    Crystal crystal = Crystal.Read(sb.ToString());
                    return crystal;
                }
                if (CloseBracket(current_char))
                    return close_bracket;
                if (OpenBracket(current_char))
                {
                    object obj = ReadList();
                    LispList list = obj as LispList;
                    return list;
                }
                if (extended_syntax && current_char == '[') // [ ]
                    return ReadVector();
                // A leading sign or digit goes to ReadNumber, which still turns a lone "+" or "-"
                // into a symbol.
                if ("+-0123456789".IndexOf(current_char) != -1)
                    return ReadNumber();
                if (current_char == '#')
                {
                    // The character after "#" picks the syntax; an unrecognised one is read as the
                    // start of a new token through the final continue, so "#foo" reads as foo.
                    NextChar();
                    if (current_char == '\\')
                    {
                        // Character literal: the first character is taken as is, and more follow
                        // only while alphanumeric, so "#\(" gives '(' and "#\Space" gives ' '.
                        NextChar();
                        StringBuilder sb = new StringBuilder();
                        do
                        {
                            sb.Append(current_char);
                            NextChar();
                            if (!(current_char >= '0' && current_char <= '9'
                                || current_char >= 'A' && current_char <= 'Z'
                                || current_char >= 'a' && current_char <= 'z'))
                                    break;
                        }
                        while (!FinalDelimeter(current_char));
                        // Gives back the character that ended the literal; current_char is then a
                        // space.
                        Unread(current_char);
                        current_char = ' ';
                        string s = sb.ToString();
                        // Single characters keep their case; longer names are matched
                        // case-insensitively.
                        if (s.Length == 1)
                            return s[0];
                        s = s.ToLower();
                        if (s == "space") return ' ';
                        if (s == "backspace") return (char)8;
                        if (s == "newline") return '\n';
                        if (s == "tab") return '\t';
                        if (s == "return") return '\r';
                        if (s[0] == 'u')
                        {
                            try
                            {
                                uint ch = Convert.ToUInt32(s.Substring(1), 16);
                                return (char)ch;
                            }
                            catch
                            {
                                throw new LispException("INCORRECT CHARACTER SYNTAX",
                                line_number, 0, "#\\" + s);
                            }
                        }
                        throw new LispException("INCORRECT CHARACTER SYNTAX",
                                line_number, 0, "#\\" + s);
                    }
                    // Block comment: skipped through the first "|#", after which the loop reads on
                    // from the following character.
                    if (current_char == '|')
                    {
                        int opened = 1;
                        NextChar();
                        for (; ; )
                        {
                            if (current_char == '|')
                            {
                                NextChar();
                                if (current_char == '#')
                                {
                                    opened--;
                                    if (opened <= 0)
                                    {
                                        NextChar();
                                        break;
                                    }
                                }
                            }
                            else
                                NextChar();
                        }
                        continue;
                    }
                    if (current_char == '\'')
                    {
                        LispSymbol func = new LispSymbol("function", symbols);
                        return new LispList(func, new LispList(ReadItem(), null));
                    }
                    if (current_char == 'x' || current_char == 'X')
                    {
                        NextChar(); return ReadHex();
                    }
                    if (current_char == 'o' || current_char == 'O')
                    {
                        NextChar(); return ReadOctal();
                    }
                    if (current_char == 'b' || current_char == 'B')
                    {
                        NextChar(); return ReadBinary();
                    }
                    if (current_char == '(')
                        return ReadVector();
                    // Typed vector such as "#<int>(1 2)": the lowercased symbol read from "<" up
                    // to "(", here "<int>", must be a key of symbols.classes. ReadSymbol pushes
                    // the "(" back, so NextChar fetches it again before ReadArray.
                    if (current_char == '<')
                    {
                        Type elem_type = null;
                        LispSymbol s = (LispSymbol)ReadSymbol(); //Only type
                        if (!symbols.classes.TryGetValue(s.name, out elem_type))
                            throw new LispException("INCORRECT VECTOR REPRESENTATION",
                                line_number, 0, s.name ?? "");
                        NextChar();
                        if (current_char != '(')
                            throw new LispException("INCORRECT VECTOR REPRESENTATION",
                                line_number, 0, current_char + "");
                        return ReadArray(elem_type, 1);
                    }
                    //0a and na!
                    if (current_char == '0')
                    {
                        NextChar();
                        if (current_char != 'a' && current_char != 'A')
                            throw new LispException("INCORRECT ARRAY REPRESENTATION",
                                line_number, 0, current_char + "");
                        object item;
                        item = ReadItem();
                        return new ZeroDimArray(item);
                    }
                    {
                        // "#Na" with a single digit N from 1 to 9 gives the rank; an element type
                        // symbol may follow directly, as in "#2a<int>((1 2) (3 4))", otherwise
                        // elements are objects.
                        if ("123456789".IndexOf(current_char) != -1)
                        {
                            int dim = current_char - '0';
                            NextChar();
                            if (current_char != 'a' && current_char != 'A')
                                throw new LispException("INCORRECT ARRAY REPRESENTATION",
                                    line_number, 0, current_char + "");
                            NextChar();
                            Type elem_type = typeof(object);
                            if (current_char != '(')
                            {
                                LispSymbol s = (LispSymbol)ReadSymbol(); //Only type
                                if (!symbols.classes.TryGetValue(s.name, out elem_type))
                                    throw new LispException("INCORRECT ARRAY REPRESENTATION",
                                        line_number, 0, s.name ?? "");
                            }
                            if (current_char == ' ')
                                NextChar();
                            if (current_char != '(')
                                throw new LispException("INCORRECT ARRAY REPRESENTATION",
                                line_number, 0, current_char + "");
                            return ReadArray(elem_type, dim);
                        }
                    }
                    continue;
                }
                if (current_char == '\'')
                    return new LispList(new LispSymbol("quote", symbols), new LispList(ReadItem(), null));
                // The backquoted item is read first, comma forms included, and then rewritten.
                if (current_char == '`')
                    return ProcessBackquote(ReadItem());
                // ",@x" gives (comma-atsign x) and ",x" gives (comma x); in the second case the
                // character after "," is put back so ReadItem reads it again.
                if (current_char == ',')
                {
                    NextChar();
                    if (current_char == '@')
                        return new LispList(new LispSymbol("comma-atsign", symbols), new LispList(ReadItem(), null));
                    Unread(current_char);
                    return new LispList(new LispSymbol("comma", symbols), new LispList(ReadItem(), null));
                }
                if (current_char == '\"')
                    return ReadString();
                // Anything else, including ".", starts a symbol.
                return ReadSymbol();
            }
        }

        //Quasiquote: generate lisp code from backquoted expression
        public object ProcessBackquote(object ex)
        {
            // A list becomes an append call with one argument per element: (comma x) maps to (list
            // x), (comma-atsign x) to x for splicing, a nested list to (list <its rewrite>), and
            // an atom a to (quote (a)). E.g. `(a ,b ,@c) gives (append (quote (a)) (list b) c); a
            // non-list value becomes (quote value).
            LispList exlist = ex as LispList;
            if (exlist != null)
            {
                LispList outex = new LispList(new LispSymbol("append", symbols), null);
                LispList outer = outex;
                while (exlist != null)
                {
                    LispList list;
                    object obj;
                    LispSymbol s;
                    list = exlist.car as LispList;
                    if (list != null)
                    {
                        s = list.car as LispSymbol;
                        if (s == null)
                        {
                            obj = ProcessBackquote(list);
                            obj = new LispList(new LispSymbol("list", symbols), new LispList(obj, null));
                        }
                        else if (s.name == "comma")
                            obj = new LispList(new LispSymbol("list", symbols), new LispList(list[1], null));
                        else if (s.name == "comma-atsign")
                            obj = list[1];
                        else
                        {
                            obj = ProcessBackquote(list);
                            obj = new LispList(new LispSymbol("list", symbols), new LispList(obj, null));
                        }
                    }
                    else
                    {
                        // A bare comma symbol in element position comes from a dotted tail such as
                        // `(a . ,b), read as (a comma b); b becomes the last append argument and
                        // ex's own cdr is cut to end the walk, giving (append (quote (a)) b).
                        s = exlist.car as LispSymbol;
                        if (s != null && s.name == "comma")
                        {
                            LispList rest = exlist.cdr as LispList;
                            obj = rest.car;
                            exlist.cdr = null;
                        }
                        else
                            obj = new LispList(new LispSymbol("quote", symbols), new LispList(new LispList(exlist.car, null), null));
                    }
                    LispList newouter = new LispList(obj, null);
                    outer.cdr = newouter;
                    outer = newouter;
                    exlist = exlist.cdr as LispList;
                }
                return outex;
            }
            return new LispList(new LispSymbol("quote", symbols), new LispList(ex, null));
        }
        //Reads symbols; takes ':' as part of symbol
        public object ReadSymbol()
        {
            // Entered on the first character. Outside "|" pairs letters are lowercased; "|"
            // toggles multiple-escape mode and is dropped, and "\" adds the next character as is,
            // so "Foo|Bar|" reads as fooBar and "a\B" as aB.
            StringBuilder sb = new StringBuilder();
            symbol_mode = SymbolMode.Standard;
            while(!SymbolReadingStop(current_char))
            {
                if (current_char == ';')
                SkipLine();
                else 
                if (current_char == '|')
                {
                    if (symbol_mode == SymbolMode.Standard)
                        symbol_mode = SymbolMode.MultipleEscape;
                    else symbol_mode = SymbolMode.Standard;
                }
                else 
                if (current_char == '\\')
                //single escape
                {
                    NextChar();
                    sb.Append(current_char);
                }
                else
                if (symbol_mode== SymbolMode.Standard)
                    sb.Append(char.ToLower(current_char));
                else sb.Append(current_char);
                // Stops at the end of the current line instead of fetching another, so an unclosed
                // "|" or a ";" ends the symbol there.
                if (index == input_string.Length) break;
                NextChar();
            }
            UnreadDelimeters();
            string svalue = sb.ToString();
            // Text of exactly "." is the dotted-pair marker, and "nil" in any case, escaped or
            // not, reads as null.
            if (svalue == ".")
                return lisp_dot;
            if (svalue.ToLower() == "nil") return null;
            LispSymbol symbol = new LispSymbol(svalue);
            StandardForm f = null;
            // A symbol naming a standard form gets that form attached in fn.
            if (symbols.forms.TryGetValue(svalue, out f))
                symbol.fn = f;
            symbol.name = svalue;
            return symbol;
        }
        /// <summary>
        /// Entered on the opening quote; reads to the next unescaped quote, crossing lines and
        /// keeping their "\n". \t, \n and \r become control characters, and any other escaped
        /// character, such as \" or \\, is taken literally.
        /// </summary>
        public LispString ReadString()
        {
            StringBuilder sb = new StringBuilder();
            symbol_mode = SymbolMode.Standard;
            NextChar();
            while (current_char != '"')
            {
                if (current_char== '\\')
                {
                    NextChar();
                    if (current_char == 't')
                        sb.Append('\t');
                    else if (current_char == 'n')
                        sb.Append('\n');
                    else if (current_char == 'r')
                        sb.Append('\r');
                    else sb.Append(current_char);
                }
                else
                 sb.Append(current_char);
                NextChar();
            }
            return new LispString(sb.ToString());
        }
    }
}
