/*
 * Provides the interpreter's built-ins for streams, printing, error handling, rebuilding
 * definitions and class tests. Each is a static method that receives its unevaluated argument list
 * and a LispContext. Each checks the shape of its arguments, evaluates only the ones it needs
 * through SysEvaluate, and raises a LispException tagged with the builtin's name on bad input. The
 * with-* forms get a stream, either bind it as standard input or output or bind it to a symbol in
 * a new variable frame, run the body, and close the stream on both the normal and the exception
 * path. The class tests use symbols written in angle brackets and compare class signature strings
 * from context.symbols by substring search.
 */
namespace PrimeLisp
{
    using System;
    using System.Dynamic;
    using PrimeLisp_DLL;

    public partial class SystemSymbols
    {

        /// <summary>
        /// (read-line [stream [eof-error [eof-value]]]) reads one line from the given text stream,
        /// or from standard input when called with no arguments; by default, reaching end of input
        /// raises an error.
        /// </summary>
        public static object Read_Line(object args1, LispContext context)
        {
            // A null args1 means no arguments, so count stays 0 and the standard input stream is
            // used.
            LispList elements = args1 as LispList;
            int count = 0;
            if (elements != null)
            {
                count = elements.Count;
            }
            bool eof_error = true;
            object eof_value = null;
            TextStream str;
            if (count == 0)
            {
                str = GetStandardInput(context);
            }
            else
            {
                // The first argument is evaluated and must yield a TextStream; the error shows
                // both the form and the value it produced.
                object value = SysEvaluate(elements.car, context);
                str = value as TextStream;
                if (str == null)
                {
                    throw new LispException(context, "ERROR: read-line", 0, 0,
                        "THE FIRST ARGUMENT IS NOT A STREAM. ARGUMENT:" + context.symbols.print.Text(elements.car) +
                        " VALUE:" + context.symbols.print.Text(value));
                }
            }
            if (count >= 2)
            {
                // Any non-nil value keeps the error-at-end behaviour; nil switches to returning
                // eof_value instead.
                eof_error = (SysEvaluate(elements[1], context) != null);
            }
            if (count == 3)
            {
                eof_value = SysEvaluate(elements[2], context);
            }
            // This check runs after the first three arguments have already been evaluated, so with
            // four arguments their side effects happen before the error is raised.
            if (count > 3)
            {
                throw new LispException(context, "ERROR: read-line", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.TextElems(elements.car));
            }
            // Reads are serialized on the SystemSymbols type object, so concurrent read-line calls
            // in this process take turns even on different streams.
            lock (typeof(SystemSymbols))
            {
                if (eof_error)
                {
                    // The marker string is handed to ReadLine as its end-of-input result; getting
                    // it back, compared as a string value, means end of file was reached and turns
                    // into an END-OF-FILE error.
                    object result = str.ReadLine("<<<#EOF#>>>");
                    if (result as string == "<<<#EOF#>>>")
                    {
                        throw new LispException(context, "ERROR: read-line", 0, 0, "END-OF-FILE");
                    }
                    return result;
                }
                // With eof-error nil, eof_value (nil unless a third argument was given) is what
                // ReadLine returns at end of input, e.g. (read-line s nil 'done) yields done.
                return str.ReadLine(eof_value);
            }
        }

        /// <summary>
        /// Takes no arguments and returns the current dynamic binding of *standard-output*, found
        /// through the dynamic stack, so rebinding by with-standard-output is seen here.
        /// </summary>
        public static object Standard_Output(object args1, LispContext context)
        {
            // Any argument list at all is rejected.
            if (args1 != null)
            {
                throw new LispException(context, "ERROR: standard-output", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args1));
            }
            return context.dynStack.Find("*standard-output*");
        }

        /// <summary>
        /// Takes no arguments and returns the current dynamic binding of *standard-input*.
        /// </summary>
        public static object Standard_Input(object args1, LispContext context)
        {
            if (args1 != null)
            {
                throw new LispException(context, "ERROR: standard-input", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args1));
            }
            return context.dynStack.Find("*standard-input*");
        }

        /// <summary>
        /// (with-standard-input stream form...) evaluates stream, which must be a TextStream open
        /// for input, and lets SetStandardInput run the remaining forms with it as standard input.
        /// </summary>
        public static object With_Standard_Input(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null)
            {
                throw new LispException(context, "ERROR: with-standard-input", 0, 0, "INCORRECT NUMBER OF ARGUMENTS: 0");
            }
            object input = SysEvaluate(elements.car, context);
            TextStream input_str = input as TextStream;
            // A stream that exists but is not an input stream is rejected the same way as a
            // non-stream value.
            if (input_str == null || !input_str.Input)
            {
                throw new LispException(context, "ERROR: with-standard-input", 0, 0,
                    "THE FIRST ARGUMENT IS NOT THE RIGHT STREAM. ARGUMENT:" + context.symbols.print.Text(elements.car) +
                    " VALUE:" + context.symbols.print.Text(input));
            }
            // The body forms are the rest of the list; with no body this is null.
            LispList formats = elements.cdr as LispList;
            object result = null;
            // The stream is closed whether the body returns or throws; on a throw it is closed
            // first and the exception is then rethrown to the caller.
            try
            {
                result = SetStandardInput(input_str, formats, context);
            }
            catch (Exception ex)
            {
                input_str.Close();
                throw ex;
            }
            input_str.Close();
            return result;
        }

        /// <summary>
        /// (with-standard-output stream form...) mirrors with-standard-input: the stream must be an
        /// output TextStream, SetStandardOutput runs the body with it, and the stream is closed
        /// afterwards.
        /// </summary>
        public static object With_Standard_Output(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null)
            {
                throw new LispException(context, "ERROR: with-standard-output", 0, 0, "INCORRECT NUMBER OF ARGUMENTS: 0");
            }
            object output = SysEvaluate(elements.car, context);
            TextStream output_str = output as TextStream;
            if (output_str == null || !output_str.Output)
            {
                throw new LispException(context, "ERROR: with-standard-output", 0, 0,
                    "THE FIRST ARGUMENT IS NOT THE RIGHT STREAM. ARGUMENT:" + context.symbols.print.Text(elements.car) +
                    " VALUE:" + context.symbols.print.Text(output));
            }
            LispList formats = elements.cdr as LispList;
            object result = null;
            try
            {
                // The body's value is returned only after the stream has been closed.
                result = SetStandardOutput(output_str, formats, context);
            }
            catch (Exception ex)
            {
                output_str.Close();
                throw ex;
            }
            output_str.Close();
            return result;
        }

        /// <summary>
        /// (with-open-input-file (var filename) form...) opens the named file for reading, binds it
        /// to var in a new frame and evaluates the body in that frame.
        /// </summary>
        public static object With_Open_Input_File(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null)
            {
                throw new LispException(context, "ERROR: with-open-input-file", 0, 0, "INCORRECT NUMBER OF ARGUMENTS: 0");
            }
            LispList expr = elements.car as LispList;
            // The binding spec must have exactly two elements, so (f "a.txt" extra) is rejected.
            if (expr == null || expr.Count != 2)
            {
                throw new LispException(context, "ERROR: with-open-input-file", 0, 0,
                    "THE FIRST ARGUMENT IS NOT OF THE RIGHT FORMAT:" + context.symbols.print.Text(elements.car));
            }
            // var is taken literally and never evaluated, while the filename expression is
            // evaluated and must produce a LispString; both checks come after that evaluation.
            LispSymbol stream = expr.car as LispSymbol;
            object value = SysEvaluate(expr[1], context);
            LispString file_name = value as LispString;
            if (stream == null || file_name == null)
            {
                throw new LispException(context, "ERROR: with-open-input-file", 0, 0,
                    "THE FIRST ARGUMENT IS NOT OF THE RIGHT FORMAT:" + context.symbols.print.Text(elements.car));
            }
            // A new Pairs frame layered on the current context holds var, so the stream is visible
            // to the body through ctx while the caller's context stays unchanged; the dynamic
            // stack is shared.
            Pairs p = new Pairs();
            LispContext ctx = context.AddVarPairs(p, context.dynStack);
            // The file is opened before the try block, so a failure to open propagates directly
            // and there is nothing to close.
            TextStream input_str = TextStream.CreateFileReadStream(context, file_name.ToString());
            p[stream.name] = input_str;
            elements = elements.cdr as LispList;
            object result = null;
            try
            {
                // The body forms run in ctx, and the value of EvaluateSequence becomes the result
                // once the stream is closed.
                result = EvaluateSequence(elements, ctx);
            }
            catch (Exception ex)
            {
                input_str.Close();
                throw ex;
            }
            input_str.Close();
            return result;
        }

        /// <summary>
        /// (with-open-output-file (var filename [append]) form...) opens the file for writing,
        /// binds it to var in a new frame and evaluates the body there.
        /// </summary>
        public static object With_Open_Output_File(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null)
            {
                throw new LispException(context, "ERROR: with-open-output-file", 0, 0, "INCORRECT NUMBER OF ARGUMENTS: 0");
            }
            LispList expr = elements.car as LispList;
            int expr_count = 0;
            // At least two elements are required; expr_count is assigned inside the condition and
            // reused below, and elements past the third are ignored.
            if (expr == null || (expr_count = expr.Count) < 2)
            {
                throw new LispException(context, "ERROR: with-open-output-file", 0, 0,
                    "THE FIRST ARGUMENT IS NOT OF THE RIGHT FORMAT:" + context.symbols.print.Text(elements.car));
            }
            LispSymbol stream = expr.car as LispSymbol;
            // The filename is evaluated before the append flag, and both are evaluated before the
            // types are checked.
            object value = SysEvaluate(expr[1], context);
            bool append = false;
            if (expr_count >= 3)
            {
                // Any non-nil append value opens the file in append mode; without a third element
                // the file is opened with append false.
                append = (SysEvaluate(expr[2], context) != null);
            }
            LispString file_name = value as LispString;
            if (stream == null || file_name == null)
            {
                throw new LispException(context, "ERROR: with-open-output-file", 0, 0,
                    "THE FIRST ARGUMENT IS NOT OF THE RIGHT FORMAT:" + context.symbols.print.Text(elements.car));
            }
            Pairs p = new Pairs();
            LispContext ctx = context.AddVarPairs(p, context.dynStack);
            // The stream is created before the try, so an open failure skips the close calls
            // below.
            TextStream output_str = TextStream.CreateFileWriteStream(file_name.ToString(), append);
            p[stream.name] = output_str;
            elements = elements.cdr as LispList;
            object result = null;
            try
            {
                result = EvaluateSequence(elements, ctx);
            }
            catch (Exception ex)
            {
                output_str.Close();
                throw ex;
            }
            output_str.Close();
            return result;
        }

        /// <summary>
        /// (with-open-io-file (var spec...) form...) builds a number stream from the remaining spec
        /// elements, binds it to var in a new frame and runs the body.
        /// </summary>
        public static object With_Open_IO_File(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null)
            {
                throw new LispException(context, "ERROR: with-open-io-file", 0, 0, "INCORRECT NUMBER OF ARGUMENTS: 0");
            }
            LispList expr = elements.car as LispList;
            // At least three elements are required: the variable plus at least two items for
            // OpenIOFile.
            if (expr == null || expr.Count < 3)
            {
                throw new LispException(context, "ERROR: with-open-io-file", 0, 0,
                    "THE FIRST ARGUMENT IS NOT OF THE RIGHT FORMAT:" + context.symbols.print.Text(elements.car));
            }
            LispSymbol stream = expr.car as LispSymbol;
            // The elements after var are handed to LispStreams.OpenIOFile, and its result must be
            // a NumberStream; if var is not a symbol, OpenIOFile is never called.
            NumberStream num_str = stream == null ? null : LispStreams.OpenIOFile(expr.cdr, context) as NumberStream;
            if (num_str == null)
            {
                throw new LispException(context, "ERROR: with-open-io-file", 0, 0,
                    "THE FIRST ARGUMENT IS ILLEGAL:" + context.symbols.print.Text(elements.car));
            }
            Pairs p = new Pairs();
            LispContext ctx = context.AddVarPairs(p, context.dynStack);
            p[stream.name] = num_str;
            elements = elements.cdr as LispList;
            object result = null;
            try
            {
                // Both exits close num_str before the body's value is returned or the exception is
                // rethrown.
                result = EvaluateSequence(elements, ctx);
            }
            catch (Exception ex)
            {
                num_str.Close();
                throw ex;
            }
            num_str.Close();
            return result;
        }

        /// <summary>
        /// (write-byte value stream) writes one number to a float or binary number stream and
        /// returns the value as actually converted.
        /// </summary>
        public static object Write_Byte(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            // Fewer than two arguments are rejected; any beyond the second are ignored.
            if (elements == null || elements.Count < 2)
            {
                throw new LispException(context, "ERROR: write-byte", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(elements));
            }
            // The value is evaluated before the stream expression.
            object value = SysEvaluate(elements.car, context);
            elements = elements.cdr as LispList;
            object stream = SysEvaluate(elements.car, context);
            NumberStream number_stream = stream as NumberStream;
            if (number_stream == null)
            {
                throw new LispException(context, "ERROR: write-byte", 0, 0, "SECOND ARGUMENT IS NOT A NUMBER STREAM:" + context.symbols.print.Text(elements.car));
            }
            // Float streams take a double from Number.TryDoubleValue, so writing the integer 3
            // stores and returns 3.0.
            FloatFile float_file = number_stream as FloatFile;
            if (float_file != null)
            {
                double val = 0.0;
                bool a = Number.TryDoubleValue(out val, value);
                if (!a)
                {
                    throw new LispException(context, "ERROR: write-byte", 0, 0, "FIRST ARGUMENT IS NOT A NUMBER:" + context.symbols.print.Text(value));
                }
                float_file.Write(val);
                return val;
            }
            BinaryFile binary_file = number_stream as BinaryFile;
            // Binary streams take a long from Number.TryLongValue, and that long is both written
            // and returned.
            if (binary_file != null)
            {
                long val = 0;
                bool a = Number.TryLongValue(out val, value);
                if (!a)
                {
                    throw new LispException(context, "ERROR: write-byte", 0, 0, "FIRST ARGUMENT IS NOT A NUMBER:" + context.symbols.print.Text(value));
                }
                binary_file.Write((long)val);
                return val;
            }
            // Reached only for a NumberStream that is neither a FloatFile nor a BinaryFile.
            throw new LispException(context, "ERROR: write-byte", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args1));
        }

        /// <summary>
        /// (read-byte stream [eof-error [eof-value]]) reads one number from a float or binary
        /// stream; at end of data it raises END-OF-FILE unless eof-error is nil, in which case it
        /// returns eof-value.
        /// </summary>
        public static object Read_Byte(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null)
            {
                throw new LispException(context, "ERROR: read-byte", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            object stream = SysEvaluate(elements.car, context);
            NumberStream number_stream = stream as NumberStream;
            if (number_stream == null)
            {
                throw new LispException(context, "ERROR: read-byte", 0, 0, "SECOND ARGUMENT IS NOT A NUMBER STREAM:" + context.symbols.print.TextElems(elements.car));
            }
            FloatFile float_file = number_stream as FloatFile;
            object eof_value = null;
            // The optional arguments follow the stream; each is evaluated only if present, in
            // order.
            elements = elements.cdr as LispList;
            bool eof_error = true;
            if (elements != null)
            {
                // Only nil disables the end-of-file error; a missing second argument keeps it on.
                eof_error = (SysEvaluate(elements.car, context) != null);
            }
            if (elements != null)
            {
                elements = elements.cdr as LispList;
            }
            // c holds the value to return at end of data, nil unless a third argument is given.
            object c = null;
            if (elements != null)
            {
                c = SysEvaluate(elements.car, context);
            }
            if (float_file != null)
            {
                // Despite its name, eof_value here holds the number just read; a null from Read
                // marks end of data.
                eof_value = float_file.Read();
                if (eof_value == null)
                {
                    if (eof_error)
                    {
                        throw new LispException(context, "ERROR: read-byte", 0, 0, "END-OF-FILE");
                    }
                    // For example, (read-byte s nil -1) on an exhausted float stream returns -1.
                    return c;
                }
                return eof_value;
            }
            BinaryFile binary_file = number_stream as BinaryFile;
            if (binary_file != null)
            {
                // The binary branch follows the same rules as the float branch, with null from
                // Read marking end of data.
                eof_value = binary_file.Read();
                if (eof_value == null)
                {
                    if (eof_error)
                    {
                        throw new LispException(context, "ERROR: read-byte", 0, 0, "END-OF-FILE");
                    }
                    return c;
                }
                return eof_value;
            }
            throw new LispException(context, "ERROR: read-byte", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args1));
        }

        /// <summary>
        /// (format stream "fmt" arg...) writes formatted text to an output TextStream and always
        /// returns nil.
        /// </summary>
        public static object Format(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            // At least the stream and the format string are required.
            if (elements == null || elements.Count < 2)
            {
                throw new LispException(context, "ERROR: format", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(elements));
            }
            TextStream text_str = SysEvaluate(elements.car, context) as TextStream;
            if (text_str == null || !text_str.Output)
            {
                throw new LispException(context, "ERROR: format", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(elements.car));
            }
            elements = elements.cdr as LispList;
            // The format string is taken literally and not evaluated, so it has to be a string
            // literal in the call; a variable holding a string is rejected.
            LispString format = elements.car as LispString;
            if (format == null)
            {
                throw new LispException(context, "ERROR: format", 0, 0, "INCORRECT FORMAT STRING:" + context.symbols.print.Text(elements.car));
            }
            string fmt = format.ToString();
            elements = elements.cdr as LispList;
            // The remaining arguments are all evaluated and passed as a list to the stream's
            // Format method.
            LispList parms = EvaluateAllList(elements, context) as LispList;
            text_str.Format(fmt, parms);
            return null;
        }

        /// <summary>
        /// (error message arg) raises a LispException whose name is the evaluated message and whose
        /// text is the printed form of the evaluated argument list; it never returns normally.
        /// </summary>
        public static object Error(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            // Exactly two arguments are required.
            if (elements == null || elements.Count != 2)
            {
                throw new LispException(context, "ERROR: error", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(elements));
            }
            LispString message = SysEvaluate(elements.car, context) as LispString;
            if (message == null)
                throw new LispException(context, "ERROR: error", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(elements));
            elements = elements.cdr as LispList;
            // The second argument's list is evaluated as a whole, and its printed form becomes the
            // exception's detail text.
            object arg = EvaluateAllList(elements, context);
            throw new LispException(context, message.ToString(), 0, 0, context.symbols.print.Text(arg));
        }

        /// <summary>
        /// (with-handler fn form) evaluates form; any error calls fn with two strings, the
        /// message and the exception source, and fn's result becomes the value. A throw,
        /// return-from or go passes through, as in if-error.
        /// </summary>
        public static object With_Handler(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null || elements.Count != 2)
            {
                throw new LispException(context, "ERROR: with-handler", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(elements));
            }
            // The handler is evaluated outside the try, so an error while evaluating it is not
            // handled.
            FunctionValue fn = SysEvaluate(elements.car, context) as FunctionValue;
            if (fn == null)
            {
                throw new LispException(context, "ERROR: with-handler", 0, 0, "FIRST ARGUMENT IS NOT A FUNCTION:" + context.symbols.print.Text(elements));
            }
            try
            {
                // C# uses the first matching catch clause, so the SafeException clause has to stay
                // ahead of the broader clauses or non-local exits would be turned into handler
                // calls.
                return SysEvaluate(elements[1], context);
            }
            catch (SafeException ex) { throw ex; }
            catch (LispException ex)
            {
                // The handler receives the exception's Message and Source as two LispStrings;
                // LispExceptions and other exceptions are treated the same way.
                return EvaluateDefunLambda(fn, new LispList(new LispString(ex.Message), new LispList(new LispString(ex.Source), null)), context);
            }
            catch (Exception ex)
            {
                return EvaluateDefunLambda(fn, new LispList(new LispString(ex.Message), new LispList(new LispString(ex.Source), null)), context);
            }
        }

    /// <summary>
    /// (eval expr) evaluates its argument, preprocesses the result and evaluates it again; any
    /// error in the second stage yields nil, while a throw, return-from or go passes through.
    /// </summary>
    public static object Eval(object args1, LispContext context)
    {
      // Exactly one argument is allowed.
      LispList expr = args1 as LispList;
      if (expr == null || expr.cdr != null)
      {
        throw new LispException(context, "ERROR: eval", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(expr));
      }
      // The first evaluation is outside the try, so errors while computing the expression
      // propagate normally.
      object result = SysEvaluate(expr.car, context);
      try
      {
        result = context.symbols.PreprocessExpression(result);
        return SysEvaluate(result, context);
      }
      catch (SafeException ex) { throw ex; }
      catch
      {
        // Any other failure during preprocessing or the second evaluation yields nil.
        return null;
      }
    }

    /// <summary>
    /// Walks a form recursively, rebuilding every list. Where the head of a list is a FunctionValue
    /// object, it is replaced by a readable form (name name (params [&amp;rest r]) body...), so a
    /// function f with parameters x and y and body (+ x y) in (fn 1 2) becomes ((f f (x y) (+ x y))
    /// 1 2).
    /// </summary>
    public static object ProcessDefinitionExpression(object expr, SystemSymbols symbols)
    {
      LispList expr_list = expr as LispList;
      if (expr_list == null)
      {
        // Atoms, including a FunctionValue that is not at the head of a list, are returned
        // unchanged.
        return expr;
      }
      object e_expr = expr;
      object value = null;
      ListAttach la = new ListAttach();
      // Each element is rebuilt recursively, so function objects nested anywhere in the form are
      // also reconstructed.
      while (LispList.Next(out value, ref e_expr))
      {
        la.Attach(ProcessDefinitionExpression(value, symbols));
      }
      expr_list = la.Result();
      FunctionValue fn = expr_list.car as FunctionValue;
      if (fn != null)
      {
        LispSymbol eval_symbol = new LispSymbol(fn.name, symbols);
        la = new ListAttach();
        if (fn.parm_names != null)
        {
          foreach (string s in fn.parm_names)
          {
            la.Attach(new LispSymbol(s, symbols));
          }
        }
        // A rest parameter is written as &rest followed by its name; an empty rest name counts as
        // none.
        if (fn.rest_name != null && fn.rest_name.Length != 0)
        {
          la.Attach(new LispSymbol("&rest"));
          la.Attach(new LispSymbol(fn.rest_name));
        }
        LispList pnames = la.Result();
        LispList fbody = fn.body;
        // The head form is built from the inside out: parameter list onto the body, then the name
        // symbol, then the name symbol again in front.
        fbody = new LispList(pnames, fbody);
        fbody = new LispList(eval_symbol, fbody);
        fbody = new LispList(new LispSymbol(fn.name, symbols), fbody);
        // Only the head is replaced; the remaining elements, already processed, are kept.
        return new LispList(fbody, expr_list.cdr);
      }
      return expr_list;
    }

        /// <summary>
        /// (definition symbol) takes its argument literally and rebuilds a defun or defmacro form
        /// for that function name from the function stack, or returns nil.
        /// </summary>
        public static object Definition(object args1, LispContext context)
        {
            LispList expr = args1 as LispList;
            if (expr == null || expr.cdr != null)
            {
                throw new LispException(context, "ERROR: definition", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(expr));
            }
            // A non-symbol argument, such as a quoted symbol form, gives nil rather than an error.
            LispSymbol symbol = expr.car as LispSymbol;
            if (symbol == null)
            {
                return null;
            }
            try
            {
                FunctionValue fn = context.fnStack.Find(symbol.name);
                if (fn != null)
                {
                    LispSymbol symbol2 = null;
                    // The macro flag decides whether the rebuilt form starts with defmacro or
                    // defun.
                    if (fn.macro)
                    {
                        symbol2 = new LispSymbol("defmacro", context.symbols);
                    }
                    else
                    {
                        symbol2 = new LispSymbol("defun", context.symbols);
                    }
                    ListAttach la = new ListAttach();
                    if (fn.parm_names != null)
                    {
                        foreach (string s in fn.parm_names)
                        {
                            la.Attach(new LispSymbol(s, context.symbols));
                        }
                    }
                    if (fn.rest_name != null && fn.rest_name.Length != 0)
                    {
                        la.Attach(new LispSymbol("&rest"));
                        la.Attach(new LispSymbol(fn.rest_name));
                    }
                    LispList pnames = la.Result();
                    LispList fbody = fn.body;
                    la = new ListAttach();
                    object value = null;
                    object e_fbody = fbody;
                    // Each body form goes through ProcessDefinitionExpression, so function objects
                    // embedded in the body are shown as source-like lists.
                    while (LispList.Next(out value, ref e_fbody))
                    {
                        value = ProcessDefinitionExpression(value, context.symbols);
                        la.Attach(value);
                    }
                    fbody = la.Result();
                    // The result is built from the inside out as (defun name (params) body...).
                    fbody = new LispList(pnames, fbody);
                    fbody = new LispList(new LispSymbol(fn.name, context.symbols), fbody);
                    fbody = new LispList(symbol2, fbody);
                    return fbody;
                }
                // An unknown name yields nil.
                return null;
            }
            catch
            {
                // Any failure while looking up or rebuilding the definition also yields nil.
                return null;
            }
        }

        /// <summary>
        /// (print x) evaluates x, writes it with the current standard output's Print method and
        /// returns the value; prt, prin1 and princ follow the same pattern and differ only in which
        /// stream method they call.
        /// </summary>
        public static object Print(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null || elements.Count != 1)
            {
                throw new LispException(context, "ERROR: print", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(elements));
            }
            object result = SysEvaluate(elements.car, context);
            // Output goes to the standard output currently in effect, so it follows
            // with-standard-output.
            TextStream stream = GetStandardOutput(context);
            stream.Print(result);
            return result;
        }

        /// <summary>
        /// (prt x) writes the evaluated value with the stream's Prt method.
        /// </summary>
        public static object Prt(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null || elements.Count != 1)
            {
                throw new LispException(context, "ERROR: print", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(elements));
            }
            object result = SysEvaluate(elements.car, context);
            TextStream stream = GetStandardOutput(context);
            stream.Prt(result);
            return result;
        }

        /// <summary>
        /// (prin1 x) writes the evaluated value with the stream's Prin1 method and returns it.
        /// </summary>
        public static object Prin1(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null || elements.Count != 1)
            {
                throw new LispException(context, "ERROR: prin1", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(elements));
            }
            object result = SysEvaluate(elements.car, context);
            TextStream stream = GetStandardOutput(context);
            stream.Prin1(result);
            return result;
        }

        /// <summary>
        /// (princ x) writes the evaluated value with the stream's Princ method and returns it.
        /// </summary>
        public static object Princ(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null || elements.Count != 1)
            {
                throw new LispException(context, "ERROR: princ", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(elements));
            }
            object result = SysEvaluate(elements.car, context);
            TextStream stream = GetStandardOutput(context);
            stream.Princ(result);
            return result;
        }

        /// <summary>
        /// (clear-ws) takes no arguments, clears the editor's workspace through Program.lispEditor,
        /// and returns nil.
        /// </summary>
        public static object Clear_WS(object args1, LispContext context)
        {
            LispList lst = args1 as LispList;
            if (lst != null)
            {
                throw new LispException(context, "ERROR: clear-ws", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(lst));
            }
            Program.lispEditor.ClearWorkSpace();
            return null;
        }

        // Classes
        public static bool IsClass(object a)
        {
            // The check is purely on the name: a symbol counts as a class when its name is longer
            // than two characters and starts with < and ends with >, so <list> and <x> qualify and
            // <> does not; no registry is consulted.
            LispSymbol symb = a as LispSymbol;
            if (symb == null)
            {
                return false;
            }
            string name = symb.name;
            if (name.Length <= 2)
            {
                return false;
            }
            if (name[0] == '<' && name[name.Length - 1] == '>')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A symbol names a system class when its name is in the classes table but not in
        /// user_classes.
        /// </summary>
        public static bool IsSystemClass(object a, LispContext context)
        {
            LispSymbol symb = a as LispSymbol;
            if (symb == null)
            {
                return false;
            }
            // user_classes is checked first, so a name present in both tables is treated as a user
            // class and this returns false.
            if (context.symbols.user_classes.ContainsKey(symb.name))
            {
                return false;
            }
            if (context.symbols.classes.ContainsKey(symb.name))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for a symbol whose name is a key in user_classes.
        /// </summary>
        public static bool IsUserClass(object a, LispContext context)
        {
            LispSymbol symb = a as LispSymbol;
            if (symb == null)
            {
                return false;
            }
            UserDefinedClass user_defined;
            if (context.symbols.user_classes.TryGetValue(symb.name, out user_defined))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// (class-name x) requires exactly one argument and returns its evaluated value unchanged.
        /// </summary>
        public static object Class_Name(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null || elements.cdr != null)
            {
                throw new LispException(context, "ERROR: class-name", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.TextElems(elements));
            }
            object value = SysEvaluate(elements.car, context);
            return value;
        }
        /// <summary>
        /// (class-of x) returns a new symbol named after the class that GetObjectClassName reports
        /// for the evaluated value.
        /// </summary>
        public static object Class_Of(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null || elements.cdr != null)
            {
                throw new LispException(context, "ERROR: class-of", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.TextElems(elements));
            }
            object value = SysEvaluate(elements.car, context);
            return new LispSymbol(context.symbols.GetObjectClassName(value));
        }

        /// <summary>
        /// (instancep obj class) is true when the class's signature string occurs inside the
        /// signature of obj's own class, which includes the case where they are the same class.
        /// </summary>
        public static object Instancep(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null || elements.Count != 2)
            {
                throw new LispException(context, "ERROR: instancep", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.TextElems(elements));
            }
            object value = SysEvaluate(elements.car, context);
            object value2 = SysEvaluate(elements[1], context);
            // The second argument is evaluated and must be a bracketed class symbol, though it
            // need not be registered.
            if (!IsClass(value2))
            {
                throw new LispException(context, "ERROR: instancep", 0, 0,
                   "SECOND ARGUMENT IS NOT A CLASS:" + context.symbols.print.Text(value2));
            }
            string class_sig = context.symbols.GetObjectClassName(value);
            string a_class_sig = context.symbols.GetClassSignatureByName(class_sig);
            LispSymbol symbol = value2 as LispSymbol;
            string b_class_sig = context.symbols.GetClassSignatureByName(symbol.name);
            // The test is a substring search: the class's signature must appear somewhere in the
            // object's class signature.
            if (a_class_sig.IndexOf(b_class_sig) != -1)
            {
                return SystemSymbols.TrueSymbol;
            }
            return null;
        }

        /// <summary>
        /// (subclassp a b) evaluates both arguments, requires both to be bracketed class symbols,
        /// and is true when b's signature occurs inside a's, so every class is a subclass of
        /// itself.
        /// </summary>
        public static object Subclassp(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null || elements.Count != 2)
            {
                throw new LispException(context, "ERROR: instancep", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.TextElems(elements));
            }
            object a = SysEvaluate(elements.car, context);
            object b = SysEvaluate(elements[1], context);
            if (!IsClass(a))
            {
                throw new LispException(context, "ERROR: instancep", 0, 0,
                   "FIRST ARGUMENT IS NOT A CLASS:" + context.symbols.print.Text(a));
            }
            if (!IsClass(b))
            {
                throw new LispException(context, "ERROR: instancep", 0, 0,
                   "SECOND ARGUMENT IS NOT A CLASS:" + context.symbols.print.Text(b));
            }
            // <null> is a subclass of <symbol> as well as of <list>.
            if(context.symbols.GetClassName(a) == "<null>" && context.symbols.GetClassName(b) == "<symbol>")
            {
                return SystemSymbols.TrueSymbol;
            }
            string class_sig = context.symbols.GetClassSignatureByName(context.symbols.GetClassName(a));
            string a_class_sig = context.symbols.GetClassSignatureByName(context.symbols.GetClassName(b));
            // The rule is the same substring containment used by instancep.
            if (class_sig.IndexOf(a_class_sig) != -1)
            {
                return SystemSymbols.TrueSymbol;
            }
            return null;
        }

        /// <summary>
        /// (the class form) takes class literally and returns the form's value when the class name
        /// itself occurs in the signature of the value's class, otherwise nil.
        /// </summary>
        public static object The(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null || elements.Count != 2)
            {
                throw new LispException(context, "ERROR: the", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.TextElems(elements));
            }
            LispSymbol symb = elements.car as LispSymbol;
            if (symb == null || !IsClass(symb))
            {
                throw new LispException(context, "ERROR: the", 0, 0, "INCORRECT FIRST ARGUMENT:" + context.symbols.print.Text(elements.car));
            }
            object value = SysEvaluate(elements[1], context);
            string class_sig = context.symbols.GetClassSignatureByName(context.symbols.GetObjectClassName(value));
            // The plain name, not its signature, is searched for in the value's class signature.
            if (class_sig.IndexOf(symb.name)!=-1)
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// (assure class form) applies the same test as the but raises an error showing the actual
        /// signature and the requested name instead of returning nil.
        /// </summary>
        public static object Assure(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null || elements.Count != 2)
            {
                throw new LispException(context, "ERROR: assure", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.TextElems(elements));
            }
            LispSymbol symb = elements.car as LispSymbol;
            if (symb == null || !IsClass(symb))
            {
                throw new LispException(context, "ERROR: assure", 0, 0, "INCORRECT FIRST ARGUMENT:" + context.symbols.print.Text(elements.car));
            }
            object value = SysEvaluate(elements[1], context);
            string class_sig = context.symbols.GetClassSignatureByName(context.symbols.GetObjectClassName(value));
            if (class_sig.IndexOf(symb.name) != -1)
            {
                return value;
            }
            throw new LispException(context, "ERROR: assure", 0, 0, "INCORRECT CLASS NAME:" + class_sig+" NAME REQUESTED:"+ symb.name);

        }


        /// <summary>
        /// (class-signature x) evaluates x, which may be any symbol rather than only a bracketed
        /// one, and returns its signature from GetClassSignatureByName as a LispString.
        /// </summary>
        public static object Class_Signature(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null || elements.cdr != null)
            {
                throw new LispException(context, "ERROR: class-signature", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.TextElems(elements));
            }
            object value = SysEvaluate(elements.car, context);
            LispSymbol symb = value as LispSymbol;
            if (symb == null)
            {
                throw new LispException(context, "ERROR: class-signature", 0, 0, "ARGUMENT IS NOT A SYMBOL:" +
                    context.symbols.print.Text(elements.car) + " VALUE:" + context.symbols.print.Text(value));
            }
            return new LispString(context.symbols.GetClassSignatureByName(symb.name));
        }

        /// <summary>
        /// (classp x) is true for any value that is a bracketed symbol, registered or not; BoolTest
        /// turns the result into the Lisp true or false value.
        /// </summary>
        public static object Classp(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null || elements.cdr != null)
            {
                throw new LispException(context, "ERROR: classp", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.TextElems(elements));
            }
            object value = SysEvaluate(elements.car, context);
            return BoolTest(IsClass(value));
        }

        /// <summary>
        /// True only when the evaluated value is a symbol registered in user_classes.
        /// </summary>
        public static object Standard_Classp(object args1, LispContext context)
        {
            LispList elements = args1 as LispList;
            if (elements == null || elements.cdr != null)
            {
                throw new LispException(context, "ERROR: user-class-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.TextElems(elements));
            }
            object value = SysEvaluate(elements.car, context);
            return BoolTest(IsUserClass(value, context));
        }

    }
}
