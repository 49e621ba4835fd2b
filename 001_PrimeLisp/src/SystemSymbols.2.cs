/*
 * Builds the interpreter's global environment and provides the shared steps for evaluating calls.
 * The constructor puts every built-in operator into forms under its Lisp name, defines the
 * starting global variables, and builds the class tree that links Lisp class names to .NET types.
 * The static helpers evaluate argument lists and bodies in order. The three lambda helpers bind
 * parameters into a new variable frame and then run the body with the caller's dynamic stack.
 * Standard input and output are dynamic variables, found on and rebound through the context's
 * dynamic stack.
 */
using PrimeLisp_DLL;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PrimeLisp {
    public partial class SystemSymbols {
        /// <summary>
        /// Maps each Lisp operator name to the delegate that runs it. The constructor registers
        /// every built-in here, and some names share one delegate, as not and null do.
        /// </summary>
        public Dictionary<string, StandardForm> forms = new Dictionary<string, StandardForm>();

        public Pairs vars = new Pairs();
        public Pairs constants = new Pairs();
        public Pairs dynamicVars = new Pairs();
        public FunctionPairs functions = new FunctionPairs();

        private PropertySpace property_space = new PropertySpace();

        /// <summary>
        /// Both tables are SortedDictionary instances, so they iterate in key order rather than in
        /// insertion order.
        /// </summary>
        public SortedDictionary<string, LispClass> system_classes = new SortedDictionary<string, LispClass>();
        public SortedDictionary<string, UserDefinedClass> user_classes = new SortedDictionary<string, UserDefinedClass>();
        public Dictionary<string, string> parents = new Dictionary<string, string>();
        /// <summary>
        /// classes maps a Lisp class name to a .NET type, and class_names maps the other way, so
        /// the two tables hold the same pairings seen from each side.
        /// </summary>
        public Dictionary<string, Type> classes = new Dictionary<string, Type>();
        public Dictionary<Type, string> class_names = new Dictionary<Type, string>();

        /// <summary>
        /// Defined methods are kept in separate collections by qualifier: primary, before, after
        /// and around.
        /// </summary>
        public MethodCollection primary_methods = new MethodCollection();
        public MethodCollection before_methods = new MethodCollection();
        public MethodCollection after_methods = new MethodCollection();
        public MethodCollection around_methods = new MethodCollection();

        public Dictionary<string, MethodInfo> foreignFunctions = new Dictionary<string, MethodInfo>();
        public Dictionary<Type, ClassPair[]> leaf_classes = new Dictionary<Type, ClassPair[]>();

        /// <summary>
        /// Reads the current *standard-input* binding from the dynamic stack. The as cast yields
        /// null whenever the value found is not a TextStream, so callers must handle null.
        /// </summary>
        static public TextStream GetStandardInput(LispContext context) {
            return context.dynStack.Find("*standard-input*") as TextStream;
        }

        /// <summary>
        /// Same lookup as GetStandardInput, for *standard-output*.
        /// </summary>
        static public TextStream GetStandardOutput(LispContext context) {
            return context.dynStack.Find("*standard-output*") as TextStream;
        }

        /// <summary>
        /// Runs forms with *standard-input* bound to input in a new dynamic frame pushed through
        /// AddDynVarPair. The binding exists only in the returned ctx, so only these forms see it.
        /// Returns the value of the last form, or null if there are none.
        /// </summary>
        static public object SetStandardInput(TextStream input, LispList forms, LispContext context) {
            Pairs p = new Pairs();
            LispContext ctx = context.AddDynVarPair(p);

            p["*standard-input*"] = input;
            return EvaluateSequence(forms, ctx);
        }

        /// <summary>
        /// Same scheme as SetStandardInput, binding *standard-output* instead.
        /// </summary>
        static public object SetStandardOutput(TextStream output, LispList forms, LispContext context) {
            Pairs p = new Pairs();
            LispContext ctx = context.AddDynVarPair(p);

            p["*standard-output*"] = output;
            return EvaluateSequence(forms, ctx);
        }

        /// <summary>
        /// Turns a .NET bool into a Lisp truth value: TrueSymbol for true and null for false, the
        /// same null that EvaluateAllList returns for an empty list.
        /// </summary>
        static public object BoolTest(bool v) {
            if (v) return TrueSymbol;
            return null;
        }

        /// <summary>
        /// Builds the full environment for one interpreter. First it resets the shared static
        /// method table and stores the printer. Then it registers the built-in forms, adds the
        /// system classes, initialises the stream and window types, binds the starting variables,
        /// and finally lays out the class tree.
        /// </summary>
        public SystemSymbols(LispPrint print1) {
            // SysClass.method_dict is static. Constructing another SystemSymbols therefore
            // replaces the whole dictionary and drops every entry put there before.
            SysClass.method_dict = new Dictionary<Type, SysMethods>();
            // The evaluation helpers below reach this printer through context.symbols.print to
            // render the offending expression in their error messages.
            this.print = print1;
            // special forms

            AddForm("time-limit", new StandardForm(Time_Limit));

            // flow of control
            AddForm("progn", new StandardForm(Progn));
            AddForm("block", new StandardForm(Block));
            AddForm("return-from", new StandardForm(Return_From));
            AddForm("tagbody", new StandardForm(TagBody));
            AddForm("go", new StandardForm(Go));
            AddForm("catch", new StandardForm(Catch));
            AddForm("throw", new StandardForm(Throw));
            AddForm("unwind-protect", new StandardForm(Unwind_Protect));
            AddForm("while", new StandardForm(While));
            AddForm("for", new StandardForm(For));

            // list forms
            AddForm("car", new StandardForm(Car));
            AddForm("cdr", new StandardForm(Cdr));
            AddForm("listp", new StandardForm(Listp));
            AddForm("consp", new StandardForm(Consp));
            AddForm("null", new StandardForm(Null));
            // not is an alias: it is registered with the same delegate as null.
            AddForm("not", new StandardForm(Null));
            AddForm("set-car", new StandardForm(Setf_Car));
            AddForm("set-cdr", new StandardForm(Setf_Cdr));
            AddForm("cons", new StandardForm(Cons));
            AddForm("list", new StandardForm(List));
            AddForm("reverse", new StandardForm(Reverse));
            AddForm("nreverse", new StandardForm(Nreverse));
            AddForm("append", new StandardForm(Append));

            // basic functions
            AddForm("+", new StandardForm(Plus));
            AddForm("-", new StandardForm(Minus));
            AddForm("1+", new StandardForm(OnePlus));
            AddForm("1-", new StandardForm(OneMinus));
            AddForm("*", new StandardForm(Times));
            AddForm("/", new StandardForm(Divide));

            // number type predicates
            AddForm("numberp", new StandardForm(Numberp));
            AddForm("floatp", new StandardForm(Floatp));
            AddForm("integerp", new StandardForm(Integerp));
            AddForm("general-vector-p", new StandardForm(General_Vector_P));
            AddForm("string-vector-p", new StandardForm(String_Vector_P));
            AddForm("float-vector-p", new StandardForm(Float_Vector_P));
            AddForm("integer-vector-p", new StandardForm(Integer_Vector_P));
            AddForm("basic-vector-p", new StandardForm(Basic_Vector_P));
            AddForm("basic-array-p", new StandardForm(Basic_Array_P));
            AddForm("basic-array*-p", new StandardForm(Basic_Array_Star_P));
            AddForm("general-array*-p", new StandardForm(General_Array_Star_P));
            AddForm("string-array*-p", new StandardForm(String_Array_Star_P));
            AddForm("float-array*-p", new StandardForm(Float_Array_Star_P));
            AddForm("integer-array*-p", new StandardForm(Integer_Array_Star_P));

            AddForm("characterp", new StandardForm(Characterp));
            AddForm("stringp", new StandardForm(Stringp));
            AddForm("symbolp", new StandardForm(Symbolp));

            // function type predicates
            AddForm("functionp", new StandardForm(Functionp));
            AddForm("user-function-p", new StandardForm(User_Function_P));
            AddForm("user-macro-p", new StandardForm(User_Macro_P));
            AddForm("foreign-function-p", new StandardForm(Foreign_Function_P));
            AddForm("foreign-class-p", new StandardForm(Foreign_Class_P));
            AddForm("generic-function-p", new StandardForm(User_Generic_Function_P));
            // generic-function-p and user-generic-function-p share one delegate. System generic
            // functions are tested by the separate system-generic-function-p.
            AddForm("user-generic-function-p", new StandardForm(User_Generic_Function_P));
            AddForm("system-generic-function-p", new StandardForm(System_Generic_Function_P));
            AddForm("system-form-p", new StandardForm(System_Form_P));

            // class type predicates
            AddForm("classp", new StandardForm(Classp));
            AddForm("standard-class-p", new StandardForm(Standard_Classp));
            AddForm("system-class-p", new StandardForm(System_Classp));

            // type conversion functions
            AddForm("parse-number", new StandardForm(Parse_Number));

            // comparison functions
            AddForm("eq", new StandardForm(Eq));
            AddForm("eql", new StandardForm(Eql));
            AddForm("equal", new StandardForm(Equal));

            AddForm("=", new StandardForm(NumberEQ));
            AddForm("/=", new StandardForm(NumberNE));
            AddForm("<", new StandardForm(NumberLT));
            AddForm(">", new StandardForm(NumberGT));
            AddForm("<=", new StandardForm(NumberLE));
            AddForm(">=", new StandardForm(NumberGE));

            AddForm("string=", new StandardForm(StringEQ));
            AddForm("string/=", new StandardForm(StringNE));
            AddForm("string<", new StandardForm(StringLT));
            AddForm("string>", new StandardForm(StringGT));
            AddForm("string<=", new StandardForm(StringLE));
            AddForm("string>=", new StandardForm(StringGE));
            AddForm("create-string", new StandardForm(Create_String));
            AddForm("char-index", new StandardForm(Char_Index));
            AddForm("string-index", new StandardForm(String_Index));
            AddForm("string-append", new StandardForm(String_Append));


            AddForm("char=", new StandardForm(CharEQ));
            AddForm("char/=", new StandardForm(CharNE));
            AddForm("char<", new StandardForm(CharLT));
            AddForm("char>", new StandardForm(CharGT));
            AddForm("char<=", new StandardForm(CharLE));
            AddForm("char>=", new StandardForm(CharGE));

            // control functions
            AddForm("or", new StandardForm(Or));
            AddForm("and", new StandardForm(And));
            AddForm("cond", new StandardForm(Cond));
            AddForm("case", new StandardForm(Case));
            AddForm("case-using", new StandardForm(Case_Using));
            AddForm("if", new StandardForm(If));
            AddForm("if-error", new StandardForm(If_Error));
            AddForm("ignore-errors", new StandardForm(Ignore_Errors));
            AddForm("with-handler", new StandardForm(With_Handler));
            AddForm("quote", new StandardForm(Quote));
            AddForm("backquote", new StandardForm(Backquote));

            // mutating functions
            AddForm("defglobal", new StandardForm(Defglobal));
            AddForm("defdynamic", new StandardForm(Defdynamic));
            AddForm("defconstant", new StandardForm(Defconstant));
            AddForm("defun", new StandardForm(Defun));
            AddForm("defgeneric", new StandardForm(Defgeneric));
            AddForm("defmacro", new StandardForm(Defmacro));
            AddForm("setq", new StandardForm(Setq));
            AddForm("set-dynamic", new StandardForm(Set_Dynamic));
            AddForm("dynamic", new StandardForm(Dynamic));
            AddForm("function", new StandardForm(Function));
            AddForm("funcall", new StandardForm(Funcall));
            AddForm("apply", new StandardForm(Apply));
            AddForm("let", new StandardForm(Let));
            AddForm("let*", new StandardForm(Let_Star));
            AddForm("dynamic-let", new StandardForm(Dynamic_Let));
            AddForm("flet", new StandardForm(Flet));
            AddForm("labels", new StandardForm(Labels));

            // vector related functions
            AddForm("gensym", new StandardForm(Gensym));
            AddForm("elt", new StandardForm(Elt));
            AddForm("aref", new StandardForm(Aref));
            AddForm("garef", new StandardForm(Garef));
            AddForm("set-aref", new StandardForm(Set_Aref));
            // set-garef reuses the Set_Aref delegate, so it takes its arguments exactly as
            // set-aref does.
            AddForm("set-garef", new StandardForm(Set_Aref));
            AddForm("set-elt", new StandardForm(Set_Elt));
            AddForm("create-array", new StandardForm(Create_Array));
            AddForm("array-dimensions", new StandardForm(Array_Dimensions));
            AddForm("create-vector", new StandardForm(Create_Vector));
            AddForm("vector", new StandardForm(Vector));
            AddForm("length", new StandardForm(Length));
            AddForm("subseq", new StandardForm(Subseq));

            AddForm("get-internal-real-time", new StandardForm(Get_Internal_Real_Time));
            AddForm("get-universal-time", new StandardForm(Get_Universal_Time));
            AddForm("get-local-time", new StandardForm(Get_Local_Time));
            AddForm("decode-time", new StandardForm(Decode_Time));
            AddForm("internal-time-units-per-second", new StandardForm(Internal_Time_Units_Per_Second));

            AddForm("set-property", new StandardForm(Set_Property));
            AddForm("property", new StandardForm(Property));
            AddForm("remove-property", new StandardForm(Remove_Property));

            // mathematical functions
            AddForm("quotient", new StandardForm(Quotient));
            AddForm("reciprocal", new StandardForm(Reciprocal));
            AddForm("sin", new StandardForm(Sin));
            AddForm("cos", new StandardForm(Cos));
            AddForm("tan", new StandardForm(Tan));
            AddForm("atan", new StandardForm(Atan));
            AddForm("atan2", new StandardForm(Atan2));
            AddForm("sinh", new StandardForm(Sinh));
            AddForm("cosh", new StandardForm(Cosh));
            AddForm("tanh", new StandardForm(Tanh));
            AddForm("atanh", new StandardForm(Atanh));
            AddForm("sqrt", new StandardForm(Sqrt));
            AddForm("isqrt", new StandardForm(Isqrt));
            AddForm("abs", new StandardForm(Abs));
            AddForm("exp", new StandardForm(Exp));
            AddForm("log", new StandardForm(Log));
            AddForm("expt", new StandardForm(Expt));
            AddForm("min", new StandardForm(Min));
            AddForm("max", new StandardForm(Max));
            AddForm("div", new StandardForm(Div));
            AddForm("mod", new StandardForm(Mod));
            AddForm("gcd", new StandardForm(Gcd));
            AddForm("lcm", new StandardForm(Lcm));
            AddForm("float", new StandardForm(Float));
            AddForm("integer", new StandardForm(Integer));
            AddForm("truncate", new StandardForm(Truncate));
            AddForm("ceiling", new StandardForm(Ceiling));
            AddForm("round", new StandardForm(Round));
            AddForm("floor", new StandardForm(Floor));
            AddForm("create-list", new StandardForm(Create_List));

            // list functions
            AddForm("member", new StandardForm(Member));
            AddForm("assoc", new StandardForm(Assoc));
            AddForm("convert", new StandardForm(LispConvert));

            // iterator functions
            AddForm("mapcar", new StandardForm(Mapcar));
            AddForm("mapc", new StandardForm(Mapc));
            AddForm("maplist", new StandardForm(Maplist));
            AddForm("mapl", new StandardForm(Mapl));
            AddForm("mapcan", new StandardForm(Mapcan));
            AddForm("mapcon", new StandardForm(Mapcon));
            AddForm("map-into", new StandardForm(Map_Into));

            AddForm("identity", new StandardForm(Identity));

            // output functions
            AddForm("standard-output", new StandardForm(Standard_Output));
            AddForm("standard-input", new StandardForm(Standard_Input));

            AddForm("format", new StandardForm(Format));

            // object-oriented functions
            AddForm("defclass", new StandardForm(Classes.Defclass));
            AddForm("create", new StandardForm(Classes.Create));
            AddForm("class", new StandardForm(Class));
            AddForm("defmethod", new StandardForm(Classes.Defmethod));
            AddForm("call-next-method", new StandardForm(Classes.Call_Next_Method));
            AddForm("next-method-p", new StandardForm(Classes.Next_Method_P));
            AddForm("class-of", new StandardForm(Class_Of));
            AddForm("instancep", new StandardForm(Instancep));
            AddForm("subclassp", new StandardForm(Subclassp));
            AddForm("class-name", new StandardForm(Class_Name));
            AddForm("class-signature", new StandardForm(Class_Signature));

            // type declaration functions
            AddForm("the", new StandardForm(The));
            AddForm("assure", new StandardForm(Assure));

            // error functions
            AddForm("error", new StandardForm(Error));

            // file functions
            AddForm("load", new StandardForm(Load));
            AddForm("loadff", new StandardForm(Loadff));
            AddForm("print", new StandardForm(Print));
            AddForm("prt", new StandardForm(Prt));
            AddForm("prin1", new StandardForm(Prin1));
            AddForm("princ", new StandardForm(Princ));
            AddForm("read", new StandardForm(Read));
            AddForm("read-line", new StandardForm(Read_Line));

            AddForm("nconc", new StandardForm(Nconc));

            AddForm("debug-mode", new StandardForm(Debug_Mode));
            AddForm("precision", new StandardForm(Precision));

            AddForm("eval", new StandardForm(Eval));

            AddForm("definition", new StandardForm(Definition));
            AddForm("clear-ws", new StandardForm(Clear_WS));

            // The thread operations come from Multithreading. threadp is registered alongside them
            // but is a delegate of this class.
            AddForm("create-thread", new StandardForm(Multithreading.Create_Thread));
            AddForm("thread-status", new StandardForm(Multithreading.Thread_Status));
            AddForm("abort-thread", new StandardForm(Multithreading.Abort_Thread));
            AddForm("exclusive-funcall", new StandardForm(Multithreading.Exclusive_Funcall));
            AddForm("thread-sleep", new StandardForm(Multithreading.Thread_Sleep));
            AddForm("thread-wait", new StandardForm(Multithreading.Thread_Wait));
            AddForm("thread-collection", new StandardForm(Multithreading.Thread_Collection));
            AddForm("threadp", new StandardForm(Threadp));

            AddForm("solve-linear", new StandardForm(Solve_Linear));

            AddForm("crystal/", new StandardForm(Crystal_Divide));
            AddForm("crystal*", new StandardForm(Crystal_Mult));
            AddForm("crystal+", new StandardForm(Crystal_Plus));
            AddForm("crystal-", new StandardForm(Crystal_Minus));

            AddForm("create-crystal", new StandardForm(Create_Crystal));
            AddForm("crystal=", new StandardForm(Crystal_Equal));
            AddForm("slice", new StandardForm(Slice));
            AddForm("extract", new StandardForm(Extract));
            AddForm("set-extract", new StandardForm(Set_Extract));
            AddForm("cat", new StandardForm(Cat));
            AddForm("polyfit", new StandardForm(Polyfit));
            AddForm("polynomial", new StandardForm(Polynomial));
            AddForm("crystal", new StandardForm(Crystal_Link));
            AddForm("transpose", new StandardForm(Transpose));
            AddForm("expand", new StandardForm(Expand));
            AddForm("reduce", new StandardForm(Reduce));
            AddForm("crystal-map", new StandardForm(Crystal_Map));
            AddForm("crystal-dimensions", new StandardForm(Crystal_Dimesions));
            AddForm("line-graph", new StandardForm(Line_Graph));
            AddForm("bar-graph", new StandardForm(Bar_Graph));

            // Both of these system classes are registered with typeof(object) as their .NET type.
            // The full class hierarchy is laid out afterwards through AddClass.
            AddSystemClass("<object>", "", typeof(object));
            AddSystemClass("<basic-array>", "", typeof(object));

            AddForm("create-window", new StandardForm(LispGraphics.Create_Window));
            AddForm("windowp", new StandardForm(Windowp));

            ShowFormThread.Initialise();
            GraphWindow.Initialise();

            AddForm("with-standard-input", new StandardForm(With_Standard_Input));
            AddForm("with-standard-output", new StandardForm(With_Standard_Output));
            AddForm("with-open-input-file", new StandardForm(With_Open_Input_File));
            AddForm("with-open-output-file", new StandardForm(With_Open_Output_File));
            AddForm("with-open-io-file", new StandardForm(With_Open_IO_File));

            AddForm("open-input-file", new StandardForm(LispStreams.OpenInputFile));
            AddForm("open-output-file", new StandardForm(LispStreams.OpenOutputFile));
            AddForm("open-io-file", new StandardForm(LispStreams.OpenIOFile));
            AddForm("create-string-output-stream", new StandardForm(LispStreams.Create_String_Output_Stream));
            AddForm("create-string-input-stream", new StandardForm(LispStreams.Create_String_Input_Stream));
            AddForm("get-output-stream-string", new StandardForm(LispStreams.Get_Output_Stream_String));

            AddForm("read-byte", new StandardForm(Read_Byte));
            AddForm("read-char", new StandardForm(Read_Char));

            AddForm("write-byte", new StandardForm(Write_Byte));

            AddForm("streamp", new StandardForm(Streamp));
            AddForm("input-stream-p", new StandardForm(Input_Stream_P));
            AddForm("output-stream-p", new StandardForm(Output_Stream_P));
            AddForm("text-stream-p", new StandardForm(Text_Stream_P));
            AddForm("integer-stream-p", new StandardForm(Integer_Stream_P));
            AddForm("float-stream-p", new StandardForm(Float_Stream_P));

            TextStream.Initialise();
            BinaryFile.Initialise();
            FloatFile.Initialise();

            AddForm("probe-file", new StandardForm(Probe_File));
            AddForm("file-length", new StandardForm(File_Length));

            // Binds t to a symbol that is also named t.
            AddVar("t", new LispSymbol("t"), true);
            AddVar("*extended_syntax*", new LispSymbol("t"), false);
            // 3.1415926535897931 is the double nearest to π, the same value as Math.PI.
            AddVar("*pi*", 3.1415926535897931, true);
            AddVar("*most-positive-float*", Double.MaxValue, true);
            // Double.MinValue is the most negative finite double, the negation of Double.MaxValue.
            // It is not the smallest positive double.
            AddVar("*most-negative-float*", Double.MinValue, true);
            AddVar("<float>", new LispSymbol("<float>"), true);
            AddVar("<float-stream>", new LispSymbol("<float-stream>"), true);

            // Lays out the class tree. Each call gives a class name, the name of the class above
            // it, and the .NET type for the class. The parent is null only for the root <object>.
            // The type is null where no single type stands for the class, as with <number> or
            // <function>. For example, typeof(Int64) is paired with <integer>, which sits under
            // <number> and then under <object>.
            AddClass("<object>", null, null);
            AddClass("<basic-array>", "<object>", null);
            AddClass("<basic-array*>", "<basic-array>", null);
            AddClass("<general-array*>", "<basic-array*>", typeof(GeneralArray));
            AddClass("<string-array*>", "<basic-array*>", typeof(StringArray));
            AddClass("<float-array*>", "<basic-array*>", typeof(FloatArray));
            AddClass("<integer-array*>", "<basic-array*>", typeof(IntegerArray));
            AddClass("<basic-vector>", "<basic-array>", null);
            AddClass("<general-vector>", "<basic-vector>", typeof(GeneralVector));
            AddClass("<string-vector>", "<basic-vector>", typeof(StringElemVector));
            AddClass("<float-vector>", "<basic-vector>", typeof(FloatElemVector));
            AddClass("<integer-vector>", "<basic-vector>", typeof(IntegerElemVector));
            AddClass("<string>", "<basic-vector>", typeof(LispString));
            // Lisp characters are paired with System.Char.
            AddClass("<character>", "<object>", typeof(Char));
            AddClass("<function>", "<object>", null);
            AddClass("<system-form>", "<function>", typeof(StandardForm));
            AddClass("<user-function>", "<function>", null);
            AddClass("<user-macro>", "<function>", null);
            // A user generic function is paired with SortedCollection<MethodValue>, and a system
            // generic function with StandardMethod.
            AddClass("<user-generic-function>", "<function>", typeof(SortedCollection<MethodValue>));
            AddClass("<system-generic-function>", "<function>", typeof(StandardMethod));
            AddClass("<foreign-function>", "<function>", typeof(MethodInfo));
            AddClass("<foreign-class>", "<object>", null);
            AddClass("<list>", "<object>", null);
            AddClass("<cons>", "<list>", typeof(LispList));
            AddClass("<null>", "<list>", typeof(PrimeLisp_DLL.Null));
            AddClass("<list>", "<object>", typeof(GeneralList));
            AddClass("<symbol>", "<object>", typeof(LispSymbol));
            AddClass("<number>", "<object>", null);
            // Floats are paired with System.Double and integers with System.Int64.
            AddClass("<float>", "<number>", typeof(Double));
            AddClass("<integer>", "<number>", typeof(Int64));
            AddClass("<stream>", "<object>", null);
            AddClass("<text-stream>", "<stream>", typeof(TextStream));
            AddClass("<number-stream>", "<stream>", null);
            AddClass("<integer-stream>", "<number-stream>", typeof(BinaryFile));
            AddClass("<float-stream>", "<number-stream>", typeof(FloatFile));
            AddClass("<window>", "<object>", typeof(ShowFormThread));
            AddClass("<graph-window>", "<object>", typeof(GraphWindow));
            AddClass("<thread>", "<object>", typeof(Multithreading.ThreadObject));
            AddClass("<standard-class>", "<object>", typeof(UserDefinedClass));
            AddClass("<foreign-class>", "<object>", null);
        }

        /// <summary>
        /// Evaluates each element of list in order and returns a new list of the results, without
        /// modifying list. all keeps the head of the new list and all1 its last cell, so each value
        /// is appended in constant time. A null list gives null, and the walk stops at the first
        /// cdr that is not a LispList. Example: (x (+ 1 2)) with x bound to 5 yields (5 3).
        /// </summary>
        static public object EvaluateAllList(LispList list, LispContext context) {
            if (list == null) return null;

            LispList all = new LispList((System.Object)SysEvaluate(list.car, context), null);
            LispList all1 = all;
            list = list.cdr as LispList;

            while (list != null) {
                LispList n = new LispList((System.Object)SysEvaluate(list.car, context), null);
                all1.cdr = n;
                all1 = n;
                list = list.cdr as LispList;
            }
            return all;
        }

        /// <summary>
        /// Evaluates the arguments of a method call and looks up a class signature for each value
        /// from its class name. first_param is an already computed value and is not evaluated: it
        /// becomes the head of ps, and its signature is signatures[0]. Every later signature lines
        /// up with the argument at the same place. Example: first_param obj with list (a b) gives
        /// ps (obj va vb) and three signatures. The only return is true, so failures surface as
        /// exceptions.
        /// </summary>
        static public bool EvaluateAllListWithSignatures(object first_param, LispList list, LispContext context, out LispList ps, out string[] signatures) {
            ps = null;
            signatures = null;

            ps = new LispList(first_param, null);

            List<string> l_sigs = new List<string>();
            LispList all = ps;

            // check the signature of the first object calling the method
            l_sigs.Add(context.symbols.GetClassSignatureByName(context.symbols.GetObjectClassName(first_param)));

            object l = list;
            object expr = null;

            // LispList.Next returns the current element in expr and advances l. The loop ends when
            // no element is left.
            while (LispList.Next(out expr, ref l)) {
                var p = SysEvaluate(expr, context);
                LispList n = new LispList(p, null);
                all.cdr = n;
                all = n;
                l_sigs.Add(context.symbols.GetClassSignatureByName(context.symbols.GetObjectClassName(p)));
            }

            signatures = l_sigs.ToArray();
            return true;
        }

        /// <summary>
        /// Evaluates each element of seq in order in the same context and returns the last value.
        /// If Next yields nothing, the result stays null. Example: ((setq a 1) (+ a 1)) returns 2.
        /// </summary>
        static public object EvaluateSequence(object seq, LispContext context) {
            object result = null, expr = null;

            while (LispList.Next(out expr, ref seq)) {
                result = SysEvaluate(expr, context);
            }

            return result;
        }

        /// <summary>
        /// Evaluates only the elements that are lists and passes over every atom, such as a symbol
        /// or number, without evaluating it. It always returns null. Example: (start (print 1) end
        /// (print 2)) runs the two print calls and skips start and end.
        /// </summary>
        static public object EvaluateSequenceIgnoreLabels(LispList list, LispContext context) {
            while (list != null) {
                LispList mini_list = list.car as LispList;

                if (mini_list != null) {
                    SysEvaluate(mini_list, context);
                }

                list = list.cdr as LispList;
            }
            return null;
        }

        /// <summary>
        /// Applies a literal lambda expression shaped (lambda (params...) body...) to the
        /// unevaluated forms in args1. Each argument is evaluated in the caller's context and bound
        /// to its parameter in a fresh frame. The body then runs in that frame with the caller's
        /// dynamic stack.
        /// </summary>
        static public object EvaluateLambda(LispList lambda_list, object args1, LispContext context) {
            // bind values to variables that were declared in lambda list

            if (lambda_list.Count < 2) throw new LispException(context, "ERROR: incorrect lambda expression", 0, 0, context.symbols.print.Text(lambda_list));

            LispList vars = lambda_list[1] as LispList;
            Pairs p = new Pairs();
            LispList args = args1 as LispList;

            // Binding stops when either the arguments or the parameters run out, or at the first
            // parameter entry whose type is not exactly LispSymbol. Surplus arguments are dropped,
            // and a parameter left without an argument gets no binding in p.
            while (args != null && vars != null && (((System.Object)vars.car).GetType() == typeof(LispSymbol))) {
                LispSymbol ls = vars.car as LispSymbol;

                if (ls == null) throw new LispException(context, "ERROR: incorrect lambda expression", 0, 0, context.symbols.print.Text(lambda_list));

                // Either spelling marks the rest parameter. The symbol after it receives the list
                // of all remaining arguments, each evaluated, and binding ends there. Example:
                // parameters (a &rest r) with arguments (1 2 3) bind a to 1 and r to (2 3).
                if (ls.name == ":rest" || ls.name == "&rest") {
                    object vv = vars.cdr;
                    LispSymbol lvar = LispList.Pop(ref vv) as LispSymbol;

                    if (lvar != null) {
                        p.Add(lvar.name, EvaluateAllList(args, context));
                    }
                    else {
                        throw new LispException(context, "ERROR: incorrect lambda expression", 0, 0, context.symbols.print.Text(lambda_list));
                    }
                    break;
                }
                else {
                    // Arguments are evaluated left to right in the caller's context before the new
                    // frame is pushed. An argument form therefore cannot see the binding of an
                    // earlier parameter.
                    p.Add(ls.name, SysEvaluate(args.car, context));
                    vars = vars.cdr as LispList;
                    args = args.cdr as LispList;
                }
            }

            // Two cdr steps skip the lambda head and the parameter list, leaving only the body
            // forms.
            LispList body = lambda_list.cdr as LispList;

            body = body.cdr as LispList;
            // The new frame goes onto the variable stack, while the caller's dynamic stack is
            // passed on as it is.
            context = context.AddVarPairs(p, context.dynStack);

            return EvaluateSequence(body, context);
        }

        /// <summary>
        /// Turns a defun parameter list into the names array parms and the rest name. Every element
        /// before the rest marker must be a symbol. The marker, :rest or &amp;rest, must be
        /// followed by a symbol, which becomes rest, and anything after that symbol is ignored.
        /// Example: (a b &amp;rest c) gives parms [a, b] and rest c, and (&amp;rest c) gives an
        /// empty parms and rest c. A null list leaves both outputs null rather than empty.
        /// </summary>
        static public void ProcessDefunParams(string function_name, LispList defun_params, out string[] parms, out string rest, LispContext context) {
            parms = null;
            rest = null;

            if (defun_params == null) return;

            List<string> ps = new List<string>();
            LispList params1 = defun_params;

            while (params1 != null) {
                LispSymbol ls = params1.car as LispSymbol;

                if (ls == null) {
                    throw new LispException(context, "ERROR: incorrect parameters", 0, 0, "FUNCTION:" + function_name + " PARAMETERS:" + context.symbols.print.Text(defun_params));
                }
                else {
                    if (ls.name == ":rest" || ls.name == "&rest") {
                        LispList rest1 = params1.cdr as LispList;
                        if (rest1 == null) {
                            throw new LispException(context, "ERROR: the &rest parameter name is missing", 0, 0, "FUNCTION:" + function_name + " PARAMETERS:" + context.symbols.print.Text(defun_params));
                        }

                        LispSymbol ls1 = rest1.car as LispSymbol;

                        if (ls1 == null) {
                            throw new LispException(context, "ERROR: the &rest parameter name is not a symbol", 0, 0, "FUNCTION:" + function_name + " PARAMETERS:" + context.symbols.print.Text(defun_params));
                        }

                        rest = ls1.name;
                        break;
                    }
                    else {
                        ps.Add(ls.name);
                        params1 = params1.cdr as LispList;
                    }
                }
            }
            parms = ps.ToArray();
        }

        /// <summary>
        /// Calls a user function. Each named parameter is bound to its evaluated argument, surplus
        /// arguments go as a list to the rest parameter, and the body runs in a new variable frame.
        /// The argument count is checked in both directions unless a rest parameter takes the
        /// surplus. Example: with parm_names [x, y] and no rest, (1 2) binds both; (1) fails
        /// because j ends at 0 and 0 &lt; 1; (1 2 3) fails when j reaches 2.
        /// </summary>
        static public object EvaluateDefunLambda(FunctionValue fn, object args1, LispContext context) {
            // The depth counter is shared by every call, so more than 400 nested user-function
            // calls at once raise a stack-overflow error instead of overflowing the .NET stack.
            // Every exit, a throw included, decrements it again in the finally block, or the limit
            // would drift lower over a session.
            recursive_counter++;
            try {
                if (recursive_counter > 400) {
                    throw new LispException("ERROR: STACK OVERFLOW", 0, 0, "POSSIBLE INFINITE RECURSION");
                }

                object result;

                if (fn.parm_names != null) {
                    Pairs p = new Pairs();
                    object args = args1;
                    int parm_length = fn.parm_names.Length;
                    // j is the index of the last bound parameter. It starts at -1 so that after
                    // the loop j + 1 is the number of named parameters that were bound.
                    int j = -1;
                    object expr = null;

                    // With zero named parameters, as for (&rest r), the loop is skipped and every
                    // argument goes to the rest parameter.
                    if (parm_length != 0) {
                        // Next has already advanced args past the current expression when the loop
                        // breaks at the first surplus argument, so that argument is put back in
                        // front of args for the &rest parameter.
                        while (LispList.Next(out expr, ref args)) {
                            ++j;
                            if (j >= parm_length && fn.rest_name == null) {
                                throw new LispException(context, "ERROR: incorrect number of paramters", 0, 0, "FUNCTION:" + fn.name + " " + context.symbols.print.Text(args));
                            }
                            else if (j >= parm_length) {
                                args = new LispList(expr, args);
                                break;
                            }

                            // Each argument is evaluated in the caller's context at the moment it
                            // is reached, left to right. Bindings made so far live only in p and
                            // are not visible to later argument forms.
                            p.Add(fn.parm_names[j], SysEvaluate(expr, context));
                        }
                    }

                    // When no arguments remain, args is null and EvaluateAllList returns null, so
                    // the rest parameter is bound to the empty list.
                    if (fn.rest_name != null) {
                        p.Add(fn.rest_name, EvaluateAllList((LispList)args, context));
                    }

                    // Detects too few arguments: j + 1 parameters were bound, but parm_length were
                    // required.
                    if (j < parm_length - 1) {
                        throw new LispException(context, "ERROR: incorrect number of paramters", 0, 0, "FUNCTION:" + fn.name + " " + context.symbols.print.Text(args));
                    }

                    // A function with its own context builds the new frame on fn.context rather
                    // than on the caller's context. Only the dynamic stack is taken from the
                    // caller.
                    if (fn.context != null) {
                        result = EvaluateSequence(fn.body, fn.context.AddVarPairs(p, context.dynStack));
                    }
                    else {
                        result = EvaluateSequence(fn.body, context.AddVarPairs(p, context.dynStack));
                    }
                }
                else if ((System.Object)args1 != null) {
                    throw new LispException(context, "ERROR: incorrect number of paramters", 0, 0, "FUNCTION:" + fn.name + " " + context.symbols.print.Text(args1));
                }
                else {
                    // The body runs without a new frame, using fn.context's variable and function
                    // stacks together with the caller's dynamic stack, symbols and path.
                    result = EvaluateSequence(fn.body, new LispContext(fn.context.varStack, context.dynStack, fn.context.fnStack, context.symbols, context.path));
                }
                return result;
            }
            finally {
                recursive_counter--;
            }
        }

        /// <summary>
        /// Binds a macro's parameters to its argument forms exactly as written, without evaluating
        /// them, then runs the body and returns its value. Example: (m (+ 1 2) x) with parameters
        /// (a b) binds a to the list (+ 1 2) and b to the symbol x. The count checks follow the
        /// same rules as EvaluateDefunLambda. This method never changes recursive_counter, and it
        /// always builds on fn.context.
        /// </summary>
        static public object EvaluateMacroLambda(FunctionValue fn, object args1, LispContext context) {
            if (fn.parm_names != null) {
                Pairs p = new Pairs();
                LispList args = args1 as LispList;
                int parm_length = fn.parm_names.Length;
                int j = -1;

                if (parm_length != 0) {
                    while (args != null) {
                        ++j;
                        if (j >= parm_length && fn.rest_name == null) {
                            throw new LispException(context, "ERROR: incorrect number of paramters", 0, 0, "FUNCTION:" + fn.name + " " + context.symbols.print.Text(args));
                        }
                        else if (j >= parm_length) {
                            // The loop breaks before advancing, so args still starts at the first
                            // surplus form. The rest parameter then receives that form and
                            // everything after it, unevaluated.
                            break;
                        }

                        p.Add(fn.parm_names[j], args.car);
                        args = args.cdr as LispList;
                    }
                }
                if (fn.rest_name != null) {
                    // When no forms remain, args is null, so the rest parameter is bound to null.
                    p.Add(fn.rest_name, args);
                }

                if (j < parm_length - 1) {
                    throw new LispException(context, "ERROR: incorrect number of parameters", 0, 0, "FUNCTION:" + fn.name + " " + context.symbols.print.Text(args));
                }
                return EvaluateSequence(fn.body, fn.context.AddVarPairs(p, context.dynStack));
            }
            else if ((System.Object)args1 != null) {
                throw new LispException(context, "ERROR: incorrect number of parameters", 0, 0, "FUNCTION:" + fn.name + " " + context.symbols.print.Text(args1));
            }
            // With no parameter list and no arguments, the body runs without a new frame, using
            // fn.context's variable and function stacks and the caller's dynamic stack, symbols
            // and path.
            return EvaluateSequence(fn.body, new LispContext(fn.context.varStack, context.dynStack, fn.context.fnStack, context.symbols, context.path));
        }
    }
}
