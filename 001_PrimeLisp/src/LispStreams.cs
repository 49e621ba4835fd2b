/*
 * Implements Lisp built-ins that open and use streams: text streams on files or in-memory strings,
 * binary item files, and float item files. Functions such as OpenInputFile receive the call's
 * unevaluated argument list as a LispList, check how many arguments there are, evaluate each one
 * with SystemSymbols.SysEvaluate, and raise a LispException naming the Lisp operation when the
 * count or a type is wrong. Methods named Type1Name are called on an existing stream: the receiver
 * arrives as w, is cast with as, and the work goes to the TextStream, BinaryFile or FloatFile
 * object. Opening functions return the new stream; write and close methods return null; read and
 * position methods return what the stream returns.
 */
using PrimeLisp_DLL;


namespace PrimeLisp
{
    public static class LispStreams
    {




        #region open-input-file/open-output-file

        /// <summary>
        /// (open-input-file "folder/filename") -> text-stream
        /// Opens an existing file senquentially for reading.
        /// Returns a text-stream
        /// </summary>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object OpenInputFile(object args1, LispContext context)
        {
            // args1 is the argument list, with car the current argument and cdr the rest; null
            // means the call had no arguments.
            LispList t = args1 as LispList;
            if (args1 == null)
                throw new LispException(context, "ERROR: open-input-file", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:0");
            // A non-null cdr means a second argument was given, while only the path is allowed.
            if (t.cdr != null)
                throw new LispException(context, "ERROR: open-input-file", 0, 0, 
                            "ILLEGAL NUMBER OF ARGUMENTS:" + context.symbols.print.Text(t));
            // The path expression is evaluated first; any result that is not a LispString is
            // rejected before a file is touched.
            LispString path = SystemSymbols.SysEvaluate(t.car, context) as LispString;
            if (path == null)
                throw new LispException(context, "ERROR: open-input-file", 0, 0, 
                            "ILLEGAL FIRST ARGUMENT:" + context.symbols.print.Text(t.car));

            TextStream ts = TextStream.CreateFileReadStream(context, path.ToString());
            // A null stream from CreateFileReadStream is turned into a LispException naming the
            // unevaluated path argument.
            if (ts == null)
                throw new LispException(context, "ERROR: open-input-file", 0, 0, 
                            "ERROR OPENING A FILE:" + context.symbols.print.Text(t.car));
            return ts;
            
        }

        /// <summary>
        /// (open-output-file "folder/filename") -> text-stream
        /// (open-output-file "folder/filename" t) -> text-stream
        /// Opens a file senquentially for writing.
        /// Returns a text-stream
        /// </summary>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object OpenOutputFile(object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            if (args1 == null)
                throw new LispException(context, "ERROR: open-output-file", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:0");
            // One or two arguments are allowed: the path and an optional flag.
            int count = t.Count;
            if (count > 2)
                throw new LispException(context, "ERROR: open-output-file", 0, 0, 
                            "ILLEGAL NUMBER OF ARGUMENTS:" + context.symbols.print.Text(t));

            LispString path = SystemSymbols.SysEvaluate(t.car, context) as LispString;
            if (path == null)
                throw new LispException(context, "ERROR: open-output-file", 0, 0, 
                            "ILLEGAL FIRST ARGUMENT:" + context.symbols.print.Text(t.car));
            // The optional second argument is evaluated and any non-null result sets mode, so
            // (open-output-file "f" t) passes true; with one argument or a null result, false is
            // passed to CreateFileWriteStream.
            bool mode = false;
            if (count == 2)
            {
                t = t.cdr as LispList;
                object obj = SystemSymbols.SysEvaluate(t.car, context);
                if (obj != null)
                    mode = true;
            }
            TextStream ts = TextStream.CreateFileWriteStream(path.ToString(), mode);
            if (ts == null)
                throw new LispException(context, "ERROR: open-output-file", 0, 0, 
                            "ERROR OPENING A FILE:" + context.symbols.print.Text(path.ToString()));
            return ts;
            
        }

        #endregion


        #region text-stream::close,text-stream::print,text-stream::prin1,text-stream::princ,text-stream::read

        /// <summary>
        /// text-stream::close
        /// </summary>
        /// <param name="w"></param>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object TextStream1Close(object w, object args1, LispContext context)
        {
            // close takes no arguments, so any argument list at all is rejected.
            if (args1 != null)
                throw new LispException(context, "ERROR: text-stream::close", 0, 0, 
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args1));
            // w is the stream the method was called on; the cast gives the TextStream whose Close
            // is called.
            TextStream ts = w as TextStream;
            ts.Close();
            return null;
        }


        /// <summary>
        /// text-stream::print
        /// </summary>
        /// <param name="w"></param>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object TextStream1Print_(object w, object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            // print needs exactly one argument: a null list or a non-null cdr is rejected.
            if (t == null || t.cdr != null)
                throw new LispException(context, "ERROR: text-stream::print:", 0, 0, 
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            TextStream ts = w as TextStream;
            // The argument is evaluated here, as in every other method.
            ts.Print(SystemSymbols.SysEvaluate(t.car, context));
            return null;
        }

        /// <summary>
        /// text-stream::prin1
        /// </summary>
        /// <param name="w"></param>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object TextStream1Prin1_(object w, object args1, LispContext context)
        {
            LispList t = args1 as LispList ;
            if ( t == null || t.cdr != null )
                throw new LispException(context, "ERROR: text-stream::prin1:", 0, 0, 
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            TextStream ts = w as TextStream;
            // As in print, the argument is evaluated before it goes to the stream, so (prin1 x)
            // writes the value of x, not the symbol.
            ts.Prin1(SystemSymbols.SysEvaluate(t.car, context));
            return null;
        }

        /// <summary>
        /// text-stream::princ
        /// </summary>
        /// <param name="w"></param>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object TextStream1Princ_(object w, object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            if (t == null || t.cdr != null)
                throw new LispException(context, "ERROR: text-stream::princ:", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            TextStream ts = w as TextStream;
            // Same one-argument check and evaluation as print and prin1; only the stream call
            // differs.
            ts.Princ(SystemSymbols.SysEvaluate(t.car, context));
            return null;
        }

        /// <summary>
        /// text-stream::read
        /// </summary>
        /// <param name="w"></param>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object TextStream1Read_(object w, object args1, LispContext context)
        {
            // read takes exactly one argument, the value given at the end of the stream, which is
            // evaluated here too.
            LispList t = args1 as LispList;
            if (t == null || t.cdr != null)
                throw new LispException(context, "ERROR: text-stream::read:", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            TextStream ts = w as TextStream;
            // The evaluated argument is passed to Read, and whatever Read returns becomes the Lisp
            // result.
            return ts.Read(SystemSymbols.SysEvaluate(t.car, context));
        }


        #endregion

        #region binary-file

        /// <summary>
        /// (open-io-file "filename-string" nbyte) -> binary-file
        /// (open-io-file "filename-string" nbyte t) -> binary-file
        /// Opens an existing file senquentially for reading and writing.
        /// Returns a binary-stream
        /// </summary>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object OpenIOFile(object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            if (args1 == null)
                throw new LispException(context, "ERROR: open-io-file", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:0");
            int count = t.Count;
            // Two or three arguments are accepted: path, item kind or size, and an optional
            // read-only flag.
            if (count != 3 && count != 2)
                throw new LispException(context, "ERROR: open-io-file", 0, 0, 
                            "ILLEGAL NUMBER OF ARGUMENTS:" + context.symbols.print.Text(t));

            LispString path = SystemSymbols.SysEvaluate(t.car, context) as LispString;
            if (path == null)
                throw new LispException(context, "ERROR: open-io-file", 0, 0, 
                            "ILLEGAL FIRST ARGUMENT:" + context.symbols.print.Text(t.car));

            // t moves to the second argument.
            t = t.cdr as LispList;
            object obj = SystemSymbols.SysEvaluate(t.car, context);
            LispSymbol sym = obj as LispSymbol;
            bool float_type = false;
            // If the second argument evaluates to the symbol named "<float>", a FloatFile is
            // opened and nbyte is not passed on.
            if (sym != null && sym.name == "<float>")
            {
                float_type = true;
            }
            int nbyte = 8;
            if (!float_type)
                nbyte = Number.IntValue(obj);
            t = t.cdr as LispList;
            bool read_only = false;
            // A third argument, if present, is evaluated and any non-null result makes the file
            // read-only; with two arguments t is null here and read_only stays false.
            if (t != null)
            {
                read_only = (SystemSymbols.SysEvaluate(t.car, context) != null);
            }
            object res;
            if (float_type)
                res = FloatFile.CreateIOFile(path.ToString(), read_only);
            else
                res = BinaryFile.CreateIOFile(path.ToString(), nbyte, read_only);
            // Both factories signal failure by returning null, which becomes a LispException
            // naming the path.
            if (res == null)
                throw new LispException(context, "ERROR: open-io-file", 0, 0, "ERROR OPENNING A FILE:" + path.ToString());
            return res;
            
        }


        /// <summary>
        /// binary-file::set-file-position
        /// </summary>
        /// <param name="w"></param>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object BinaryFile1Set_File_Position(object w, object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            BinaryFile bf = w as BinaryFile;
            // set-file-position needs exactly one argument: null means none, and a non-null cdr
            // means more than one.
            if (args1 == null)
                throw new LispException(context, "ERROR: binary-stream::set-file-position", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:0");
            if (t.cdr != null)
                throw new LispException(context, "ERROR: binary-stream::set-file-position", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.Text(t.car));
            // The position is evaluated and converted to long, and the result of SetFilePosition
            // is returned to Lisp.
            long pos = Number.LongValue(SystemSymbols.SysEvaluate(t.car, context));
            return bf.SetFilePosition(pos);
        }

        /// <summary>
        /// binary-file::file-position
        /// </summary>
        /// <param name="w"></param>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object BinaryFile1File_Position(object w, object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            BinaryFile bf = w as BinaryFile;
            // file-position takes no arguments; any list is rejected.
            if (t != null)
                throw new LispException(context, "ERROR: binary-stream::set-file-position", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.Text(t.car));
            return bf.FilePosition();
        }

        /// <summary>
        /// binary-file::read-item
        /// </summary>
        /// <param name="w"></param>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object BinaryFile1Read_Item(object w, object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            BinaryFile bf = w as BinaryFile;
            // read-item takes no arguments and returns whatever BinaryFile.Read gives.
            if (t != null)
                throw new LispException(context, "ERROR: binary-stream::read-item", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.Text(t.car));
            return bf.Read();
        }

        /// <summary>
        /// binary-file::write_item
        /// </summary>
        /// <param name="w"></param>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object BinaryFile1Write_Item(object w, object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            BinaryFile bf = w as BinaryFile;
            if (t == null)
                throw new LispException(context, "ERROR: binary-stream::write-item", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:0");
            if (t.cdr != null)
                throw new LispException(context, "ERROR: binary-stream::write-item", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.Text(t.car));
            // The value is evaluated and converted with Number.LongValue, so a number is written
            // as a long item of the file's size.
            long val = Number.LongValue(SystemSymbols.SysEvaluate(t.car, context));
            bf.Write(val);
            return null;
        }

        /// <summary>
        /// binary-file::close
        /// </summary>
        /// <param name="w"></param>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object BinaryFile1Close(object w, object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            BinaryFile bf = w as BinaryFile;
            // close takes no arguments; the BinaryFile is closed and null returned.
            if (t != null)
                throw new LispException(context, "ERROR: binary-stream::close", 0, 0,
                        "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.Text(t.car));
            bf.Close();
            return null;
        }


        #endregion


        #region float-file

        /// <summary>
        /// float-file::set-file-position
        /// </summary>
        /// <param name="w"></param>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object FloatFile1Set_File_Position(object w, object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            FloatFile ff = w as FloatFile;
            // Same argument rules as the binary-file version; the position is also converted to
            // long.
            if (args1 == null)
                throw new LispException(context, "ERROR: float-stream::set-file-position", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:0");
            if (t.cdr != null)
                throw new LispException(context, "ERROR: float-stream::set-file-position", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.Text(t.car));
            long pos = Number.LongValue(SystemSymbols.SysEvaluate(t.car, context));
            return ff.SetFilePosition(pos);
        }

        /// <summary>
        /// float-file::file-position
        /// </summary>
        /// <param name="w"></param>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object FloatFile1File_Position(object w, object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            FloatFile ff = w as FloatFile;
            // Takes no arguments and returns FloatFile.FilePosition.
            if (t != null)
                throw new LispException(context, "ERROR: float-stream::set-file-position", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.Text(t.car));
            return ff.FilePosition();
        }

        /// <summary>
        /// float-file::read-item
        /// </summary>
        /// <param name="w"></param>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object FloatFile1Read_Item(object w, object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            FloatFile ff = w as FloatFile;
            // Takes no arguments and returns what FloatFile.Read yields.
            if (t != null)
                throw new LispException(context, "ERROR: float-stream::read-item", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.Text(t.car));
            return ff.Read();
        }

        /// <summary>
        /// float-file::write_item
        /// </summary>
        /// <param name="w"></param>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object FloatFile1Write_Item(object w, object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            FloatFile ff = w as FloatFile;
            if (t == null)
                throw new LispException(context, "ERROR: float-stream::write-item", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:0");
            if (t.cdr != null)
                throw new LispException(context, "ERROR: float-stream::write-item", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.Text(t.car));
            // The value is evaluated and converted to double with Number.val before it is written,
            // unlike the binary version, which converts to long.
            double val = Number.val(SystemSymbols.SysEvaluate(t.car, context));
            ff.Write(val);
            return null;
        }

        /// <summary>
        /// float-file::close
        /// </summary>
        /// <param name="w"></param>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object FloatFile1Close(object w, object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            FloatFile ff = w as FloatFile;
            // Takes no arguments; closes the FloatFile and returns null.
            if (t != null)
                throw new LispException(context, "ERROR: float-stream::close", 0, 0,
                        "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.Text(t.car));
            ff.Close();
            return null;
        }

        #endregion


        #region create-string-output-stream

        /// <summary>
        /// (create-string-ouput-stream max_length) -> text-stream
        /// ;;; length of text to buffer in chars
        /// Opens a text buffer in memory senquentially for reading and writing.
        /// Returns a text-stream
        /// </summary>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object Create_String_Output_Stream(object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            // With no arguments the buffer size is 1024; with one, the evaluated integer replaces
            // it, for example 4096 in (create-string-output-stream 4096).
            int size = 1024; //default
            if (args1 != null)
            {
                int count = t.Count;
                // More than one argument is rejected; a single argument is the buffer length in
                // characters.
                if (count > 1)
                    throw new LispException(context, "ERROR: create-string-output-stream", 0, 0,
                            "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.Text(t));
                size = Number.IntValue(SystemSymbols.SysEvaluate(t.car, context));
            }

            object res;
            res = TextStream.CreateStringWriteStream(size);
            return res;
            
        }

        #endregion

        #region create-string-input-stream

        /// <summary>
        /// (create-string-input-stream lispstring) -> text-stream
        /// Opens a text buffer in memory senquentially for reading.
        /// Returns a text-stream
        /// </summary>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object Create_String_Input_Stream(object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            // Exactly one argument is required: a null list or a non-null cdr is an error.
            if (t == null)
                throw new LispException(context, "ERROR: create-string-input-stream", 0, 0,
                        "INCORRECT NUMBER PARAMETERS: 0");

            if ( t.cdr != null )
                throw new LispException(context, "ERROR: create-string-input-stream", 0, 0,
                        "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.Text(t));
            // The argument must evaluate to a LispString; its text is passed to
            // CreateStringReadStream as a plain string.
            LispString s = SystemSymbols.SysEvaluate(t.car, context) as LispString;
            if (s == null)
                throw new LispException(context, "ERROR: create-string-input-stream", 0, 0,
                        "INCORRECT ARGUMENT:" + context.symbols.print.Text(t));


            object res;
            res = TextStream.CreateStringReadStream(context,s.ToString());
            return res;
            
        }

        #endregion


        #region get-output-stream-string

        /// <summary>
        /// (get-output-stream-string text-stream) -> lispstring
        /// Returns the LispString that is currently buffered
        /// </summary>
        /// <param name="args"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static object Get_Output_Stream_String(object args1, LispContext context)
        {
            LispList t = args1 as LispList;
            if (t == null)
                throw new LispException(context, "ERROR: get-output-stream-string", 0, 0,
                        "INCORRECT NUMBER PARAMETERS: 0");

            if (t.cdr != null)
                throw new LispException(context, "ERROR: get-output-stream-string", 0, 0,
                        "INCORRECT NUMBER OF PARAMETERS:" + context.symbols.print.Text(t));
            // The argument must evaluate to a TextStream whose sw is set; any other value, or a
            // stream without sw, is rejected.
            TextStream ts = SystemSymbols.SysEvaluate(t.car, context) as TextStream;
            if (ts == null || ts.sw == null)
                throw new LispException(context, "ERROR: get-output-stream-string", 0, 0,
                        "THE FIRST ARGUMENT IS NOT AN OUTPUT STRING STREAM:" + context.symbols.print.Text(t));

            // The text buffered in sw so far is wrapped in a new LispString and returned.
            return new LispString(ts.sw.Text);
        }

        #endregion

    }
}
