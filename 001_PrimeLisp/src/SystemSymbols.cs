/*
 * Sorts runtime values into the interpreter's Lisp type categories, names their classes, and
 * prepares expressions for evaluation. The many *_Test predicates use boxed CLR types, array rank
 * and full type-name substrings, and some call one another: ForeignClass_Test rules out each known
 * category, and GetObjectClassName relies on UserFunction_Test and UserMacro_Test. Registration
 * methods fill the dictionaries the class holds (parents, classes, class_names, forms, vars,
 * constants, dynamicVars, functions), and GetClassSignatureByName and PreprocessExpression later
 * read them. Forms such as "setq" and any macros must be registered before PreprocessExpression
 * meets code that uses them.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using System.Reflection;
using System.Windows.Forms;
using static PrimeLisp.Multithreading;
using PrimeLisp_DLL;

namespace PrimeLisp
{
public partial class SystemSymbols
{
public static long time_boundary;
public LispPrint print;
public bool debug;
public ProcessInput reader;
// ==================================
public static string GetSymbolName (LispSymbol symbol)
    {
    // nil is represented by a null reference, so a missing symbol prints under that name.
    if (symbol == null) {
        return "nil";
        }
    return symbol.name;
    }
// =================================
public static bool BasicArray_Test (object a)
    {
    if (a == null)
        return false;
    if (a is LispString)
        return true;
    // Every CLR array type has System.Array as its base, so the element kind is matched as a
    // substring of the full type name, e.g. "System.Double[,]" contains "Double" and passes at any
    // rank.
    if (a.GetType().BaseType == typeof(System.Array))
        {
        string typename = a.GetType().ToString();
        if (typename.IndexOf("Object") != -1 || typename.IndexOf("Double") != -1 ||
            typename.IndexOf("Int64") != -1  || typename.IndexOf("LispString") != -1)
            return true;
        }
    // ZeroDimArray counts here as well, alongside arrays of any rank and single LispStrings.
    if (a.GetType() == typeof(ZeroDimArray))
        return true;
    return false;
    }
// =================================
public static bool Function_Test (object a)
    {
    if (a == null)
        return false;
    Type tp = a.GetType();
    if (tp == typeof(FunctionValue))
        return true;
    if (tp == typeof(StandardForm))
        return true;
    if (tp == typeof(SortedCollection<MethodValue>))
        return true;
    if (tp == typeof(StandardMethod))
        return true;
    // Catches reflected methods whose runtime type derives directly from MethodInfo, which the
    // exact typeof checks above cannot match.
    if (tp.BaseType == typeof(MethodInfo))
        return true;
    // ---
    LispList lst = a as LispList;
    // A lambda form needs at least two cells, since its second element is read next.
    if (lst == null || lst.cdr == null) {
        return false;
        }
    LispSymbol symbol = lst.car as LispSymbol;
    if (symbol == null) {
        return false;
        }
    // Example: (lambda (x) x) and (lambda () 1) pass, because their second element is a list or
    // nil, while (lambda 5) fails.
    object lambda_form = lst[1];
    if (symbol.name == "lambda") {
        if (lambda_form == null || lambda_form is LispList) {
            return true;
            }
        }
    return false;
    }
// =================================
public static bool List_Test (object a)
    {
    // null is nil, the empty list, so it counts as a list.
    if (a == null)
        return true;
    if (a is LispList)
        return true;
    return false;
    }
// =================================
public static bool Symbol_Test (object a)
    {
    // nil is also a symbol here; NonNull_Symbol_Test is the variant that rejects null.
    if (a == null)
        return true;
    if (a is LispSymbol)
        return true;
    return false;
    }
// =================================
public static bool SysClass_Test (object a)
    {
    // null passes this test too, like List_Test and Symbol_Test.
    if (a == null)
        return true;
    if (a is SysClass)
        return true;
    return false;
    }
// =================================
public static bool BasicArray_Star_Test (object a)
    {
    if (a == null)
        return false;
    if (a.GetType().BaseType == typeof(System.Array))
        {
        string typename = a.GetType().ToString();
        if (typename.IndexOf("Object") != -1 || typename.IndexOf("Double") != -1 ||
            typename.IndexOf("Int64") != -1  || typename.IndexOf("LispString") != -1)
            {
            System.Array arr = a as System.Array;
            // Unlike BasicArray_Test, a one-dimensional array fails here, and a LispString is not
            // accepted on its own.
            if (arr.Rank > 1)
                return true;
            return false;
            }
        }
    if (a.GetType() == typeof(ZeroDimArray))
        return true;
    return false;
    }
// =================================
public static bool BasicVector_Test (object a)
    {
    if (a == null)
        return false;
    if (a is LispString)
        return true;
    // Only rank-1 arrays of the four element kinds and LispStrings count; ZeroDimArray does not,
    // unlike in the array tests.
    if (a.GetType().BaseType == typeof(System.Array))
        {
        string typename = a.GetType().ToString();
        if (typename.IndexOf("Object") != -1 || typename.IndexOf("Double") != -1 ||
            typename.IndexOf("Int64") != -1  || typename.IndexOf("LispString") != -1)
            {
            System.Array arr = a as System.Array;
            if (arr.Rank == 1)
                return true;
            return false;
            }
        }
    return false;
    }
// =================================
public static bool NumberStream_Test (object a)
    {
    if (a == null)
        return false;
    if (a is NumberStream)
        return true;
    return false;
    }
// =================================
public static bool GeneralArray_Test (object a)
    {
    if (a == null)
        return false;
    System.Array arr = a as System.Array;
    if (arr != null)
        {
        // No BaseType check is made; any array whose type name contains "Object" and whose rank is
        // above one passes.
        if (a.GetType().ToString().IndexOf("Object") != -1 && arr.Rank > 1)
            return true;
        }
    if (a.GetType() == typeof(ZeroDimArray))
        return true;
    return false;
    }
// =================================
public static bool IntegerArray_Test (object a)
    {
    if (a == null)
        return false;
    System.Array arr = a as System.Array;
    if (arr != null)
        {
        if (a.GetType().ToString().IndexOf("Int64") != -1 && arr.Rank > 1)
            return true;
        }
    return false;
    }
// =================================
public static bool FloatArray_Test (object a)
    {
    if (a == null)
        return false;
    System.Array arr = a as System.Array;
    if (arr != null)
        {
        if (a.GetType().ToString().IndexOf("Double") != -1 && arr.Rank > 1)
            return true;
        }
    return false;
    }
// =================================
public static bool StringArray_Test (object a)
    {
    if (a == null)
        return false;
    System.Array arr = a as System.Array;
    if (arr != null)
        {
        if (a.GetType().ToString().IndexOf("LispString") != -1 && arr.Rank > 1)
            return true;
        }
    return false;
    }
// =================================
public static bool GeneralVector_Test (object a)
    {
    if (a == null)
        return false;
    // Exact type equality matches only one-dimensional arrays, so object[,] fails here and is
    // handled by GeneralArray_Test.
    if (a.GetType() == typeof(object[]))
        return true;
    return false;
    }
// =================================
public static bool StringVector_Test (object a)
    {
    if (a == null)
        return false;
    if (a.GetType() == typeof(LispString[]))
        return true;
    return false;
    }
// =================================
public static bool IntegerVector_Test (object a)
    {
    if (a == null)
        return false;
    if (a.GetType() == typeof(long[]))
        return true;
    return false;
    }
// =================================
public static bool FloatVector_Test (object a)
    {
    if (a == null)
        return false;
    if (a.GetType() == typeof(double[]))
        return true;
    return false;
    }
// =================================
public static bool String_Test (object a)
    {
    if (a == null)
        return false;
    return true;
    }
// =================================
public static bool Character_Test (object a)
    {
    if (a == null)
        return false;
    // Only a boxed char matches; a LispString of length one does not.
    if (a.GetType() == typeof(char))
        return true;
    return false;
    }
// =================================
public static bool SystemForm_Test (object a)
    {
    StandardForm form = a as StandardForm;
    if (form == null)
        return false;
    return true;
    }
// =================================
public static bool UserFunction_Test (object a)
    {
    FunctionValue func = a as FunctionValue;
    // A non-FunctionValue can still be a user function if it is a raw lambda list, checked by the
    // same rule as Function_Test.
    if (func == null) {
        LispList lst = a as LispList;
        if (lst == null || lst.cdr == null) {
            return false;
            }
        LispSymbol symbol = lst.car as LispSymbol;
        if (symbol == null) {
            return false;
            }
        object lambda_form = lst[1];
        if (symbol.name == "lambda") {
            if (lambda_form == null || lambda_form is LispList) {
                return true;
                }
            }
        return false;
        }
    // A FunctionValue flagged as a macro is not a function here; UserMacro_Test reports it
    // instead.
    if (func.macro == true)
        return false;
    return true;
    }
// =================================
public static bool UserMacro_Test (object a)
    {
    FunctionValue func = a as FunctionValue;
    if (func == null)
        return false;
    if (func.macro == true)
        return true;
    return false;
    }
// =================================
public static bool UserGenericFunction_Test (object a)
    {
    SortedCollection<MethodValue> func = a as SortedCollection<MethodValue>;
    if (func == null)
        return false;
    return true;
    }
// =================================
public static bool SystemGenericFunction_Test (object a)
    {
    StandardMethod func = a as StandardMethod;
    if (func == null)
        return false;
    return true;
    }
// =================================
public static bool ForeignFunction_Test (object a)
    {
    MethodInfo func = a as MethodInfo;
    if (func == null)
        return false;
    return true;
    }
// =================================
public static bool Cons_Test (object a)
    {
    LispList lst = a as LispList;
    if (lst == null)
        return false;
    return true;
    }
// =================================
public static bool Null_Test (object a)
    {
    if (a == null)
        return true;
    return false;
    }
// =================================
public static bool NonNull_Symbol_Test (object a)
    {
    LispSymbol symbol = a as LispSymbol;
    if (symbol == null)
        return false;
    return true;
    }
// =================================
public static bool Float_Test (object a)
    {
    if (a == null)
        return false;
    // Exact type checks mean a boxed int or float is neither a Float nor an Integer; only double
    // and long count.
    if (a.GetType() == typeof(double))
        return true;
    return false;
    }
// =================================
public static bool Integer_Test (object a)
    {
    if (a == null)
        return false;
    if (a.GetType() == typeof(long))
        return true;
    return false;
    }
// =================================
public static bool StandardClass_Test (object a)
    {
    UserDefinedObject obj = a as UserDefinedObject;
    if (obj == null)
        return false;
    return true;
    }
// =================================
public static bool TextStream_Test (object a)
    {
    TextStream obj = a as TextStream;
    if (obj == null)
        return false;
    return true;
    }
// =================================
public static bool IntegerStream_Test (object a)
    {
    BinaryFile obj = a as BinaryFile;
    if (obj == null)
        return false;
    return true;
    }
// =================================
public static bool FloatStream_Test (object a)
    {
    FloatFile obj = a as FloatFile;
    if (obj == null)
        return false;
    return true;
    }
// =================================
public static bool Thread_Test (object a)
    {
    ThreadObject obj = a as ThreadObject;
    if (obj == null)
        return false;
    return true;
    }
// =================================
public static bool Window_Test (object a)
    {
    ShowFormThread obj = a as ShowFormThread;
    if (obj == null)
        return false;
    return true;
    }
// =================================
public static bool ForeignClass_Test (object a)
    {
    if (a == null)
        return false;
    // LispStrings are excluded through BasicArray_Test.
    if (BasicArray_Test(a))
        return false;
    if (Function_Test(a))
        return false;
    if (Character_Test(a))
        return false;
    if (Float_Test(a) || Integer_Test(a))
        return false;
    if (Cons_Test(a))
        return false;
    if (NonNull_Symbol_Test(a))
        return false;
    if (StandardClass_Test(a))
        return false;
    // Anything not caught by these checks counts as foreign, e.g. a boxed int, a TextStream or a
    // ThreadObject.
    if (SysClass_Test(a))
        return false;
    return true;
    }
// =================================
public string GetObjectClassName (object a)
    {
    if (a == null)
        return "<null>";
    // CHECK IF USER CLASS
    UserDefinedObject uobj = a as UserDefinedObject;
    // User objects are checked first so their class name comes from their class record rather than
    // from the CLR type.
    if (uobj != null)
        return uobj.class_ref.class_name;
    // ELSE (BUILT IN CLASS)
    Type tp = a.GetType();
    // (CHECK IF EXPANDABLE TYPES)
    System.Array arr = a as System.Array;
    if (arr != null) {
        string typename = arr.GetType().ToString();
        // "Object" is tested before the other element kinds, so the first matching substring
        // decides the name.
        if (typename.IndexOf("Object") != -1)
            {
            if (arr.Rank > 1)
                return "<general-array*>";
            return "<general-vector>";
            }
        if (typename.IndexOf("Double") != -1)
            {
            if (arr.Rank > 1)
                return "<float-array*>";
            return "<float-vector>";
            }
        if (typename.IndexOf("Int64") != -1)
            {
            if (arr.Rank > 1)
                return "<integer-array*>";
            return "<integer-vector>";
            }
        if (typename.IndexOf("LispString") != -1)
            {
            if (arr.Rank > 1)
                return "<string-array*>";
            return "<string-vector>";
            }
        // .NET ARRAY
        string dot_name = ConvertDotNetNameToLispName(typename);
        if (arr.Rank > 1)
            return "<foreign:" + dot_name + "-array*>";
        return "<foreign:" + dot_name + "-vector>";
        }
    LispString tmpstr = a as LispString;
    if (tmpstr != null)
        return "<string>";
    ZeroDimArray zarr = a as ZeroDimArray;
    if (zarr != null)
        return "<general-array*>";
    // TYPES WITH HARD WIRED SYMBOLS
    if (tp == typeof(char))
        return "<character>";
    // Lambda lists are LispLists, so they are named "<cons>" here and never reach the
    // user-function check below.
    if (tp == typeof(LispList))
        return "<cons>";
    if (tp == typeof(StandardForm))
        return "<system-form>";
    if (tp == typeof(SortedCollection<MethodValue>))
        return "<user-generic-function>";
    // A FunctionValue that is a macro fails this test and falls through to the next one, which
    // names it "<user-macro>".
    if (UserFunction_Test(a))
        return "<user-function>";
    if (UserMacro_Test(a))
        return "<user-macro>";
    if (tp == typeof(StandardMethod))
        return "<system-generic-function>";
    // The as-cast accepts any MethodInfo subclass, not only the exact types tested above.
    MethodInfo minfo = a as MethodInfo;
    if (minfo != null)
        return "<foreign-function>";
    if (tp == typeof(LispSymbol))
        return "<symbol>";
    if (tp == typeof(double))
        return "<float>";
    if (tp == typeof(long))
        return "<integer>";
    if (tp == typeof(TextStream))
        return "<text-stream>";
    if (tp == typeof(BinaryFile))
        return "<integer-stream>";
    if (tp == typeof(FloatFile))
        return "<float-stream>";
    if (tp == typeof(ThreadObject))
        return "<thread>";
    if (tp == typeof(ShowFormThread))
        return "<window>";
    if (tp == typeof(GraphWindow))
        return "<graph-window>";
    // FOREIGN OBJECT
    return "<foreign:" + ConvertDotNetNameToLispName(tp.ToString()) + ">";
    }
// =================================
public string ConvertDotNetNameToLispName (string s)
    {
    // Example: "System.Collections.Generic.List`1[System.Int32]" becomes
    // "system-collections-generic-list1system-int32", since the backtick and brackets are dropped
    // and dots turn into hyphens.
    s = s.ToLower();
    // GET RID OF NON-DIGIT-LETTERS, CONVERT '.' TO '-'
    System.Text.StringBuilder bfr = new System.Text.StringBuilder();
    foreach (char c in s) {
        if (c == '.') {
            bfr.Append('-');
            continue;
            }
        // Char.IsLetter also accepts non-ASCII letters, so those are kept in the result.
        if (Char.IsDigit(c) || Char.IsLetter(c)) {
            bfr.Append(c);
            continue;
            }
        // OTHERS ARE SKIPPED
        }
    return bfr.ToString();
    }
// =========================
public string GetClassName (object class1)
    {
    LispSymbol symbol = class1 as LispSymbol;
    // Anything that is not a symbol, including nil, gives an empty name.
    if (symbol == null)
        return "";
    return symbol.name;
    }
// =========================
public string GetClassSignatureByName (string class_name)
    {
    // Foreign classes are not in parents, so they get a fixed chain ending in "<object>".
    if (class_name.IndexOf("<foreign:") != -1)
        return (class_name + ";<foreign-class>;<object>;");
    System.Text.StringBuilder bfr = new System.Text.StringBuilder();
    bfr.Append(class_name + ";");
    string p = class_name;
    // TryGetValue writes the parent into p, so each pass climbs one level until a name has no
    // entry. Example: with "<integer>"→"<number>" and "<number>"→"<object>", the result is
    // "<integer>;<number>;<object>;". parents must not contain a cycle, or this loop never ends.
    while(parents.TryGetValue(p, out p)) {
        bfr.Append(p + ";");
        }
    return bfr.ToString();
    }
// =================================
public static double ConvertToDouble (string fname, object arg, object arg_value, LispContext context)
    {
    // A null value leaves tp null, so it fails the check below and raises the error.
    Type tp = arg_value?.GetType();
    if ((tp == typeof(long)) || (tp == typeof(double))) {
        return System.Convert.ToDouble(arg_value);
        }
    // arg is the expression as written and arg_value what it evaluated to; both are printed so the
    // message shows the source and the result.
    throw new LispException("ERROR:" + fname, 0, 0, "ARGUMENT IS NOT A NUMBER. ARG:" + context.symbols.print.Text(arg) +
        " VALUE:" + context.symbols.print.Text(arg_value));
    }
// =================================
public static object ArithResult (object a)
    {
    // a must not be null, since GetType is called on it directly.
    Type tp = a.GetType();
    // LEAVE INT64 ALONE
    if (tp == typeof(long))
        return a;
    if (tp == typeof(double)) {
        double da = (double)a;
        long ia = (long) System.Math.Round(da);
        // A double that equals its rounded value becomes a long, so 3.0 returns 3 while 2.5 stays
        // 2.5; any type other than long or double yields null.
        if (ia == da) {
            return ia;
            }
        return da;
        }
    return null;
    }
// =================================
public void AddClass (string class_name, string parent_name, Type class1)
    {
    // A null parent adds no parents entry, so this class ends its own signature chain.
    if (parent_name != null) {
        parents[class_name] = parent_name;
        }
    classes[class_name] = class1;
    if (class1 != null) {
        // The reverse map from CLR type to Lisp name is kept only when a type is given.
        class_names[class1] = class_name;
        }
    }
// =================================
public bool AddSystemClass(string name, string parent, Type tp)
    {
    LispClass lc = new LispClass(name,parent,tp);
    return true;
    }
// =================================
public bool AddForm(string name, StandardForm expr)
    {
    // A duplicate name is refused and the existing form kept, and the caller learns this from the
    // false result.
    if (forms.ContainsKey(name))
        return false;
    forms[name] = expr;
    return true;
    }
// =================================
public bool AddVar (string name, object v, bool constant)
    {
    // Constants and ordinary variables live in separate dictionaries; either one overwrites an
    // earlier value of the same name.
    if (constant)
        constants[name] = v;
    else
        vars[name] = v;
    return true;
    }
// =================================
public bool AddDynamic (string name, object v)
    {
    dynamicVars[name] = v;
    return true;
    }
// =================================
public bool AddFunction (string name, string[] parms_names, string rest_name, bool macro, LispList body, LispContext context)
    {
    // Functions may not share a name with a standard form, but redefining an existing function
    // silently replaces it.
    if (forms.ContainsKey(name)) {
        throw new LispException("ERROR: NEW DEFINITION", 0, 0, "STANDARD FORM WITH THE SAME NAME EXISTS:" + name);
        }
    functions[name] = new FunctionValue(name, parms_names, rest_name, macro, body, context);
    return true;
    }
// =================================
private object PreprocessExpression (object ex)
    {
    // Rewritten to add recursive expansion
    try {
        LispList lcell = ex as LispList;
        // Atoms need no preprocessing and are returned as they are.
        if (lcell == null)
            return ex;
        object lex = lcell;
        if (lex == null)
            return ex;
        object el, old_el = null;
        ListAttach la = new ListAttach();
        // CHECK IF QUOTE
        LispSymbol low_func = lcell.car as LispSymbol;
        if (low_func != null) {
            // Quoted data is returned untouched, so macros and setf inside it are never expanded.
            if (low_func.name == "quote")
                return lcell;
            }
        // LOOP FOR FORM TO EVALUATE
        while (LispList.Next (out old_el, ref lex)) {
            el = old_el;
            // Each element, including the operator, is preprocessed first, so a macro receives
            // arguments whose inner macros are already expanded.
            la.Attach(this.PreprocessExpression(el));
            }
        // ADD THE DOTTED END, IF ANY
        la.AddDotted(old_el);
        lcell = la.Result();
        // PARSE AND MAYBE PREPROCESS THE RESULT
        if (lcell.car is LispSymbol) {
            LispSymbol symbol = lcell.car as LispSymbol;
            FunctionValue func;
            // Only names in the functions table are looked up here, so a setf defined there as a
            // macro or function is handled by this branch and never reaches the rewrite below.
            if (functions.TryGetValue(symbol.name, out func)) {
                if (func.macro) {
                    // The expansion runs in a fresh context built from the global vars, dynamic
                    // vars and function table, and its result is returned without being
                    // preprocessed again at this level.
                    object microcode = EvaluateMacroLambda(func, lcell.cdr, new LispContext(new PairStack(this.vars, null),new PairStack(dynamicVars, null),new FunctionStack(functions, null),this,new TypedList<string>()));
                    return microcode;
                    }
                return lcell;
                }
            // FIX NON-MACRO SETF
            if (lcell != null && lcell.Count >= 3 && symbol != null && symbol.name == "setf") {
                object loc = lcell[1];
                if (loc.GetType() == typeof(LispSymbol)) {
                    // The symbol object is changed in place rather than replaced. forms must
                    // already hold "setq", or the lookup throws.
                    symbol.name = "setq";
                    symbol.fn = this.forms["setq"];
                    // CONTINUE TO EVALUATE
                    }
                else if (loc.GetType() == typeof(LispList)) {
                    LispList llp = loc as LispList;
                    if (llp.Count >= 2) {
                        if (llp.car.GetType() == typeof(LispSymbol)) {
                            // PARSE AND CONVERT SETF EXPRESSION TO SETTER FUNCTION
                            LispSymbol tmpsymbol = llp.car as LispSymbol;
                            object prms = llp.cdr;
                            // Example: (setf (foo a b) v) becomes (set-foo v a b): the new value
                            // goes first, followed by the place's arguments, and anything after
                            // the value is dropped.
                            LispList lvalcons = new LispList(lcell[2],prms);
                            lcell = new LispList(new LispSymbol("set-" + tmpsymbol.name,this), lvalcons);
                            }
                        }
                    return lcell;
                    }
                return lcell;
                }
            return lcell;
            }
        return lcell;
        }
    catch(Exception exc) {
        // Each recursive call has its own handler, so an error deep inside a nested expression is
        // logged once for every level it passes through. The bare throw keeps the original stack
        // trace.
        Console.WriteLine("{0} {1} {2}",exc.Message,exc.Source,exc.StackTrace ?? "");
        throw;
        }
    }
}
}
