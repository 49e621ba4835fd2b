/*
 * Implements built-in forms of the Lisp interpreter: assignment to dynamic and lexical variables,
 * definition of functions, macros and constants, function lookup and calling (function, funcall,
 * apply), conditionals (cond, case, case-using, if), error trapping, gensym, cons and type
 * conversion. Each form handler receives its raw argument list as an object together with the
 * current LispContext. It checks the argument count, evaluates through SysEvaluate only the
 * arguments its semantics require, and reports misuse by throwing LispException tagged with the
 * form's name. Lexical variables live in context.varStack, dynamic ones in context.dynStack, and
 * definitions are stored in context.symbols. Callable values are StandardForm, FunctionValue or
 * reflected MethodInfo, and the call helpers dispatch on those types.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using PrimeLisp_DLL;

namespace PrimeLisp
{
    public partial class SystemSymbols
    {
        /// <summary>
        /// Handles (set-dynamic value name). The first argument is the value form and is evaluated,
        /// while the second must be a literal symbol and is not evaluated. For example,
        /// (set-dynamic (+ 1 2) *x*) stores 3 into the existing binding of *x* and returns the
        /// symbol *x*, not the value.
        /// </summary>
        public static object Set_Dynamic(object args1, LispContext context)
        {
            // A nil argument list arrives as null, which fails this cast, so "no arguments" is
            // detected here before Count is read.
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: set-dynamic",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                object obj = SysEvaluate(args.car, context);
                LispSymbol sym = args[1] as LispSymbol;
                if (sym == null) throw new LispException(context,"ERROR: set-dynamic",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                // Assign only updates a binding that already exists on the dynamic stack and
                // reports false otherwise, so set-dynamic cannot create a new dynamic variable.
                bool found = context.dynStack.Assign(sym.name, obj);
                if (!found) throw new LispException(context,"ERROR: set-dynamic",0,0, "UNBOUND DYNAMIC VARIABLE:" + sym.name);
                return sym;
            }
            else throw new LispException(context,"ERROR: set-dynamic",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Handles (dynamic name): it reads the current value of a dynamic variable without
        /// evaluating the symbol argument.
        /// </summary>
        public static object Dynamic(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: dynamic",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1)
            {
                LispSymbol sym = args.car as LispSymbol;
                if (sym == null) throw new LispException(context,"ERROR: dynamic",0,0, "INCORRECT ARGUMENT:" + context.symbols.print.Text(args[0]));
                // Find returns the sentinel PairStack.NOTHING for an absent name rather than null.
                // This is what lets a dynamic variable legitimately hold nil (null) and still be
                // told apart from one that was never bound.
                object obj = context.dynStack.Find(sym.name);
                if (obj == PairStack.NOTHING) throw new LispException(context,"ERROR: dynamic",0,0, "DYNAMIC VARIABLE DOES NOT EXIST:" + context.symbols.print.Text(args[0]));
                return obj;
            }
            else throw new LispException(context,"ERROR: dynamic",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Handles (defconstant name value-form). The name is taken literally, and the value form
        /// is evaluated once at definition time before it is registered.
        /// </summary>
        public static object Defconstant(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: defconstant",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                LispSymbol sym = args.car as LispSymbol;
                if (sym == null) throw new LispException(context,"ERROR: defconstant",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                object obj = SysEvaluate(args[1], context);		//the value must be evaluated immediately.
                // The third argument of AddVar is true here; the binding goes into the global
                // symbol table rather than onto varStack.
                context.symbols.AddVar(sym.name, obj, true);
                return sym;
            }
            else throw new LispException(context,"ERROR: defconstant",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Handles (setq name value-form). It returns the assigned value, whereas set-dynamic and
        /// defconstant return the symbol.
        /// </summary>
        public static object Setq(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: setq",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                LispSymbol sym = args.car as LispSymbol;
                if (sym == null) throw new LispException(context,"ERROR: setq",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args));
                object obj = SysEvaluate(args[1], context);		//the value must be evaluated immediately.
                // Only an existing binding on varStack can be updated; setq never introduces a new
                // variable, and a false result raises the error below.
                bool found = context.varStack.Assign(sym.name, obj);	//Push'ed objects may overwrite
                if (!found) throw new LispException(context,"ERROR: setq",0,0, "THE VARIABLE DOES NOT EXIST:" + context.symbols.print.TextElems(args));
                return obj;
            }
            else throw new LispException(context,"ERROR: setq",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args));
        }

        /// <summary>
        /// Handles (defun name (params...) body...). With fewer than two elements, such as (defun
        /// f), the form is rejected; a missing body is accepted and stored as a null code list.
        /// </summary>
        public static object Defun(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: defun",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count>=2)
            {
                LispSymbol sym = args.car as LispSymbol;
                if (sym == null) throw new LispException(context,"ERROR: defun",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));


                string[] parameters;
                string optVars;
                // ProcessDefunParams turns the parameter list into an array of names plus an
                // optVars string. Both are then passed unchanged to AddFunction.
                ProcessDefunParams(sym.name, args[1] as LispList, out parameters, out  optVars, context);

                // Two cdr steps skip the name and the parameter list. For (defun sq (x) (* x x)),
                // code_list becomes ((* x x)).
                LispList code_list = args.cdr as LispList;
                code_list = code_list.cdr as LispList;
                // The false flag marks an ordinary function; Defmacro makes the same call with
                // true.
                context.symbols.AddFunction(sym.name, parameters, optVars, false, code_list, context);
                return sym;
            }
            else throw new LispException(context,"ERROR: defun",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Checks that the form has at least two elements and starts with a symbol, then returns
        /// that symbol. Nothing in the context is changed here.
        /// </summary>
        public static object Defgeneric(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: defgeneric",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count >= 2)
            {
                LispSymbol sym = args.car as LispSymbol;
                if (sym == null) throw new LispException(context,"ERROR: defgeneric",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                return sym;
            }
            else throw new LispException(context,"ERROR: defgeneric",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Mirrors Defun step for step, with the single difference that AddFunction receives true
        /// to mark the definition as a macro.
        /// </summary>
        public static object Defmacro(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: defmacro",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count >= 2)
            {
                LispSymbol sym = args.car as LispSymbol;
                if (sym == null) throw new LispException(context,"ERROR: defmacro",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));

                string[] parameters;
                string optVars;
                ProcessDefunParams(sym.name, args[1] as LispList, out parameters, out  optVars, context);

                LispList code_list = args.cdr as LispList;
                code_list = code_list.cdr as LispList;
                context.symbols.AddFunction(sym.name, parameters, optVars, true, code_list, context);
                return sym;
            }
            else throw new LispException(context,"ERROR: defmacro",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Handles (function name) and (function (lambda params body...)). A lambda form yields a
        /// fresh FunctionValue, while a symbol is resolved through a fixed lookup order. The first
        /// match wins, and an unknown name yields nil instead of an error.
        /// </summary>
        public static object Function(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: function",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1)
            {
                LispSymbol sym = args.car as LispSymbol;
                if (sym == null) 
                {
                    // The argument is not a symbol, so the only other accepted shape is a list
                    // whose head is the symbol lambda.
                    LispList lambda2 = args.car as LispList;
                    if (lambda2 == null) throw new LispException(context,"ERROR: function",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                    LispSymbol sym1 = lambda2.car as LispSymbol;
                    if (sym1!=null && sym1.name=="lambda")
                    {
                        // lambda.car is the parameter list and lambda.cdr the body. For (lambda
                        // (x) (* x x)), the parameter names come from (x) and the body is ((* x
                        // x)).
                        LispList lambda = lambda2.cdr as LispList;
                        string[] parameters;
                        string optVars;
                        ProcessDefunParams("lambda", lambda.car as LispList, out parameters, out  optVars, context);
                        return new FunctionValue("lambda", parameters, optVars, false, 
                            lambda.cdr as LispList, context);
                    }
                    else throw new LispException(context,"ERROR: function",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));

                }
                
                // The lookup order is: the function cached on the symbol itself, then the function
                // stack, then the generic method table, then the system class method dictionaries,
                // then the registered .NET foreign functions.
                if (sym.fn != null) return sym.fn;
                object obj = context.fnStack.Find(sym.name);
                if (obj != null) return obj;

                SortedCollection<MethodValue> mcls;
                bool ok = context.symbols.primary_methods.TryGetValue(sym.name, out mcls);
                // A generic name resolves to its whole sorted collection of primary methods, not
                // to a single method.
                if (ok && mcls != null) return mcls;

                // The dictionaries are scanned in their enumeration order, so when several define
                // the same name, the first hit is returned.
                foreach (SysMethods m in SysClass.method_dict.Values)
                {
                    StandardMethod value;
                    if (m.TryGetValue(sym.name, out value))
                        return value;
                }

                System.Reflection.MethodInfo info;
                ok = context.symbols.foreignFunctions.TryGetValue(sym.name, out info);
                if (ok) return info;

                //.NET Class names are not handled at this moment.

                return null;
            }
            else throw new LispException(context,"ERROR: function",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Calls an already-evaluated callable with already-evaluated arguments supplied as a
        /// params array. location is used only in the error text, and callables of any other type,
        /// MethodInfo included, raise "not a function".
        /// </summary>
        public static object Call_Function(string location, object fexpr, LispContext context, params object[] ps)
        {
            // The params array is rebuilt as a Lisp list, because both branches below consume a
            // LispList.
            LispList args = LispList.Convert(ps);

            if (fexpr is StandardForm)
                return ((StandardForm)fexpr).Invoke(args, context.CreateNonEvalContext());
            if (fexpr is FunctionValue)
                return EvaluateMacroLambda((FunctionValue)fexpr, args, context);
            throw new LispException(context, "ERROR: not a function", 0, 0, "LOCATION:" + location);
        }

        /// <summary>
        /// Same dispatch as the params overload, for callers that already hold the arguments as a
        /// Lisp list.
        /// </summary>
        public static object Call_Function(string location, object fexpr, LispContext context, LispList args)
        {
            if (fexpr is StandardForm)
                return ((StandardForm)fexpr).Invoke(args, context.CreateNonEvalContext());
            if (fexpr is FunctionValue)
                return EvaluateMacroLambda((FunctionValue)fexpr, args, context);
            throw new LispException(context, "ERROR: not a function", 0, 0, "LOCATION:" + location);
        }

        /// <summary>
        /// Calls a callable with the context and argument list unchanged, using the defun path for
        /// FunctionValue. Unlike Call_Function it also accepts MethodInfo, and for an unrecognised
        /// callable it returns null instead of throwing.
        /// </summary>
        public static object SysFuncall(object fexpr, LispList args, LispContext context)
        {
            if (fexpr is StandardForm)
                return ((StandardForm)fexpr).Invoke(args, context);
            FunctionValue func = fexpr as FunctionValue;
            if (func != null)
                return EvaluateDefunLambda(func, args, context); //only a defun or defmacro can be called

            System.Reflection.MethodInfo info = fexpr as System.Reflection.MethodInfo;
            if (info != null)
                return ForeignFunction.Execute(info, args, context);

            return null;
        }

        /// <summary>
        /// Handles (funcall fn-form arg-forms...). Only the function position is evaluated here;
        /// the remaining argument forms are passed on as written, together with the current
        /// evaluating context.
        /// </summary>
        public static object Funcall(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: funcall",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count >= 1)
            {
                object fexpr = args.car;
                // A literal nil in function position is rejected before evaluation. A form that
                // evaluates to something non-callable falls through to the error after the block.
                if (fexpr == null)  throw new LispException(context,"ERROR: funcall",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                fexpr = SysEvaluate(fexpr, context);
                StandardForm form = fexpr as StandardForm;
                if (form!=null)
                    return form.Invoke(args.cdr, context);
                FunctionValue func = fexpr as FunctionValue;
                if (func!=null)
                    return EvaluateDefunLambda(func, args.cdr, context); //only a defun or defmacro can be called
                System.Reflection.MethodInfo info = fexpr as System.Reflection.MethodInfo;
                if (info != null)
                    return ForeignFunction.Execute(info, args.cdr, context);
            }
            throw new LispException(context, "ERROR: funcall", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Handles (apply fn-form arg-forms... list-form). Every argument form is evaluated here,
        /// and the leading values are prepended to the evaluated final list to build one spread
        /// argument list.
        /// </summary>
        public static object Apply(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context, "ERROR: apply", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            int num = args.Count;
            if (num >= 2)
            {
                object fexpr = args.car; //call by value
                if (fexpr == null)  throw new LispException(context,"ERROR: apply", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                fexpr = SysEvaluate(fexpr, context);
                // num2 is the number of leading single arguments between the function and the
                // final list. For example, (apply f a b lst) has Count 4, so num2 is 2.
                int num2 = num - 2; //num2 = ( args.Count - 1 ) - 1
                LispList head = null;
                LispList pair = null;
                if (num2 > 0)
                {
                    // The first leading value starts a fresh chain. It is built from new cells so
                    // that the caller's final list is never modified.
                    head = new LispList(SysEvaluate(args[1], context), null);
                    pair = head;
                }
                // Continuing the example, i runs from 2 to 2 and appends the value of b, giving
                // the chain (a b).
                for (int i = 2; i <= num2; i++)
                {
                    LispList l = new LispList(SysEvaluate(args[i], context), null);
                    pair.cdr = l;
                    pair = l;
                }
                // args[num2+1] is always the last element. In the example it is lst at index 3,
                // and with no leading values, as in (apply f lst), it is args[1].
                LispList lsargs = SysEvaluate(args[num2+1], context) as LispList;
                
                if (head!=null)
                {
                    // The chain's last cell is pointed at the final list, so (a b) and (1 2) join
                    // as (a b 1 2). When the final value is nil, the result is just (a b).
                    pair.cdr = lsargs;
                    lsargs = head;
                }
                StandardForm form = fexpr as StandardForm;
                if (form!=null)
                    return form.Invoke(lsargs, context.CreateNonEvalContext());
                FunctionValue fn = fexpr as FunctionValue;
                if (fn!=null)
                    return EvaluateMacroLambda(fn, lsargs, context);
                System.Reflection.MethodInfo info = fexpr as System.Reflection.MethodInfo;
                if (info != null)
                    return ForeignFunction.ExecuteApplyToList(info, lsargs, context);
            }
            throw new LispException(context, "ERROR: apply", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }
		
		
        /// <summary>
        /// Handles (cond (test forms...)...). Clauses are tried in order, and only the first clause
        /// whose test is non-nil runs. For example, in (cond ((&gt; x 0) 'pos) (t 'neg)) with x =
        /// -1, the first test gives nil and the second returns neg.
        /// </summary>
        public static object Cond(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: cond",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count >=1 )
            {
                while (args != null)
                {
                    LispList test_list = args.car as LispList;
                    if (test_list == null) throw new LispException(context,"ERROR: cond",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args));
                    object test_result = SysEvaluate(test_list.car, context);
                    if (test_result != null)
                    {
                        // A clause made of only a test, such as (cond ((find-it))), returns the
                        // test's own value.
                        if (test_list.cdr == null)
                            return test_result;
                        LispList last_list = test_list.cdr as LispList;
                        if (last_list == null)  throw new LispException(context,"ERROR: cond",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args));
                        return EvaluateSequence(last_list, context);
                    }
                    // Evaluation continues with the next clause; when all tests yield nil, the
                    // loop ends and the result is nil.
                    args = args.cdr as LispList;

                }
                return null;		//NIL = ()
            }
            throw new LispException(context, "ERROR: cond", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }
		
        /// <summary>
        /// Tests list membership with Eql_Compare, walking cdr links until a non-list tail or the
        /// end of the list is reached.
        /// </summary>
        public static bool Member(object a, LispList b)
        {
            while (b != null)
            {
                object item = b.car;
                if (SystemSymbols.Eql_Compare(a, item))
                {
                    return true;
                }
                b = b.cdr as LispList;
            }
            return false;
        }

        /// <summary>
        /// Works like Member but returns the tail that starts at the match. For example, searching
        /// for 2 in (1 2 3) yields (2 3), and nil when there is no match.
        /// </summary>
        public static LispList LispMember(object a, LispList b)
        {
            while (b != null)
            {
                object item = b.car;
                if (SystemSymbols.Eql_Compare(a, item))
                {
                    return b;
                }
                b = b.cdr as LispList;
            }
            return null;
        }

        /// <summary>
        /// Returns the first pair in an association list whose key passes Eql_Compare against a.
        /// Any element that is not a cons aborts the search with an error.
        /// </summary>
        public static LispList LispAssoc(object a, LispList b, LispContext context)
        {
            // The head of the list is kept so that the error message prints the whole list rather
            // than the remaining tail.
            LispList org = b;
            while (b != null)
            {
                LispList pair = b.car as LispList;
                if (pair == null)
                    throw new LispException(context, "assoc", 0, 0, "NOT A LIST OF CONSES:" + context.symbols.print.Text(org));
                if (SystemSymbols.Eql_Compare(a, pair.car))
                {
                    return pair;
                }
                b = b.cdr as LispList;
            }
            return null;
        }

        /// <summary>
        /// Membership under a caller-supplied predicate: the predicate is called as (predicate a
        /// element) for each element, and any non-nil result counts as a match.
        /// </summary>
        public static bool Member(string loc, object a, LispList b, object predicate, LispContext context)
        {
            while (b != null)
            {
                object v = b.car;
                // The argument list is built directly as (a v) and goes through Call_Function, so
                // both values reach the predicate without being evaluated again.
                object val = Call_Function(loc, predicate, context, new LispList(a, new LispList(v, null)));
                if (val != null) return true;
                b = b.cdr as LispList;
            }
            return false;
        }

        /// <summary>
        /// Handles (case key-form clause...). Only the key form is evaluated. Each clause's key
        /// list is compared literally with Eql_Compare, and a clause whose head is a symbol instead
        /// of a list matches unconditionally.
        /// </summary>
        public static object Case(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: case",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count >=2 )
            {
                object test_val = SysEvaluate(args[0], context);
                args = args.cdr as LispList;
                while (args != null)
                {
                    LispList list1 = args.car as LispList;
                    if (list1 == null)  throw new LispException(context,"ERROR: case",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                    LispList test_list = list1.car as LispList;
                    if (test_list != null)
                    {
                        // For example, with x = 3 the clause ((1 3 5) 'odd) matches because 3 is a
                        // member of (1 3 5).
                        if (Member(test_val, test_list))
                        {
                            if (list1.cdr == null)
                                return null;	//NIL = ()
                            LispList last_list = list1.cdr as LispList;
                            if (last_list == null) throw new LispException(context,"ERROR: case",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args1));
                            return EvaluateSequence(last_list, context);
                        }
                    }
                    else //;; Type of key-form changed
                    {
                        // Any symbol in key position, such as t or otherwise, acts as a catch-all.
                        // Clauses after it are never reached, and a clause whose head is neither a
                        // list nor a symbol is skipped.
                        LispSymbol atom = list1.car as LispSymbol;
                        if (atom != null)
                        {
                            if (list1.cdr == null)
                                return null;	//NIL = ()
                            LispList last_list = list1.cdr as LispList;
                            if (last_list == null) throw new LispException(context,"ERROR: case",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args1));
                            return EvaluateSequence(last_list, context);
                        }
                    }

                    args = args.cdr as LispList;

                }
                return null;		//NIL = ()
            }
            throw new LispException(context, "ERROR: case", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Handles (case-using predicate-form key-form clause...). It works like Case, but
        /// membership in each key list is decided by the evaluated predicate instead of
        /// Eql_Compare.
        /// </summary>
        public static object Case_Using(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: case-using",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count >= 3)
            {
                // The predicate is evaluated before the key, so side effects occur in that order.
                object fexpr = SysEvaluate(args[0], context);
                object test_val = SysEvaluate(args[1], context);
                // Two cdr steps drop the predicate form and the key form, leaving only the clauses
                // to scan.
                args = args.cdr as LispList;
                args = args.cdr as LispList;
                while (args != null)
                {
                    LispList list1 = args.car as LispList;
                    if (list1 == null) throw new LispException(context,"ERROR: case-using",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                    LispList test_list = list1.car as LispList;
                    if (test_list != null)
                    {
                        if (Member("case_using", test_val, test_list, fexpr, context))
                        {
                            if (list1.cdr == null)
                                return null;	//NIL = ()
                            LispList last_list = list1.cdr as LispList;
                            if (last_list == null) throw new LispException(context,"ERROR: case-using",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args1));
                            return EvaluateSequence(last_list, context);
                        }
                    }
                    else //;; Type of key-form changed
                    {
                        LispSymbol atom = list1.car as LispSymbol;
                        if (atom != null)
                        {
                            if (list1.cdr == null)
                                return null;	//NIL = ()
                            LispList last_list = list1.cdr as LispList;
                            if (last_list == null) throw new LispException(context,"ERROR: case-using",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args1));
                            return EvaluateSequence(last_list, context);
                        }
                    }

                    args = args.cdr as LispList;

                }
                return null;		//NIL = ()
            }
            else throw new LispException(context, "ERROR: case-using", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Handles (if test then) and (if test then else). Only one branch is ever evaluated, and
        /// with no else branch a nil test gives nil.
        /// </summary>
        public static object If(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: if",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            int num = args.Count;
            if (num == 2 || num == 3)
            {
                object test_result = SysEvaluate(args.car, context);
                if (test_result != null)
                {
                    return SysEvaluate(args[1], context);
                }
                if (num == 3) return SysEvaluate(args[2], context);
                else return null;		//NIL = ()
            }
            else throw new LispException(context,"ERROR: if-error",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        
        /// <summary>
        /// Handles (if-error form handler-form). When evaluating the form throws, the handler form
        /// is evaluated with the dynamic variables *error-message* and *error-location* bound.
        /// </summary>
        public static object If_Error(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: if-error",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            int num = args.Count;
            object value;
            if (num == 2)
            {
                try
                {
                    value = SysEvaluate(args.car, context);
                }
                catch (SafeException ex) { throw ex; }
                catch (Exception ex1)
                {
                    // The message and the Source of the caught exception are wrapped as Lisp
                    // strings. They are bound in a derived context, and the handler form is
                    // evaluated in it.
                    Pairs p = new Pairs();
                    p.Add("*error-message*",new LispString( ex1.Message));
                    p.Add("*error-location*", new LispString( ex1.Source));
                    LispContext context1 = context.AddDynVarPair(p);
                    value = SysEvaluate(args[1], context1);
                }
            }
            else throw new LispException(context,"ERROR: if-error",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
            return value;
        }

        /// <summary>
        /// Handles (ignore-errors form). It returns the form's value, or nil when evaluation throws
        /// any exception except SafeException.
        /// </summary>
        public static object Ignore_Errors(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: ignore-errors",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            // A null cdr means exactly one form was given; additional forms are rejected.
            if (args.cdr == null)
            {
                try
                {
                    return SysEvaluate(args.car, context);
                }
                catch (SafeException ex) { throw ex; }
                catch (Exception)
                {
                    return null;
                }
            }
            else throw new LispException(context,"ERROR: ignore-errors",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args));
        }


        /// <summary>
        /// Takes no arguments. It builds a new symbol named G followed by the counter value, framed
        /// by NUL characters. The counter is post-incremented, so successive calls produce names
        /// with increasing numbers.
        /// </summary>
        public static object Gensym(object args1, LispContext context)
        {
            if (args1 != null)  throw new LispException(context,"ERROR: gensym",0,0, "INCORRECT NUMBER OF ARGUMENTS");
            return new LispSymbol(((char)0).ToString() + "G" + gensym_counter++ + ((char)0).ToString());
        }

        /// <summary>
        /// Handles (cons a b). Both arguments are evaluated, and b need not be a list, so (cons 1
        /// 2) yields a dotted pair.
        /// </summary>
        public static object Cons(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: cons",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                object a = SysEvaluate(args.car, context);
                object b = SysEvaluate(args[1], context);
                return new LispList(a, b);
            }
            else throw new LispException(context,"ERROR: cons",0,0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Handles (convert value class-name). The value is evaluated, the class name is read as a
        /// literal symbol, and the pair is dispatched on the value's exact .NET type; unsupported
        /// combinations raise an error.
        /// </summary>
        public static object LispConvert(object args1, LispContext context)
        {
            LispList args = args1 as LispList;
            if (args == null) throw new LispException(context,"ERROR: convert",0,0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                object a = SysEvaluate(args.car, context);
                LispSymbol b = args[1] as LispSymbol;
                if (b == null) throw new LispException(context,"ERROR: convert",0,0, "INCORRECT CLASS NAME:" + context.symbols.print.Text(args));
                string classname = b.name;

                // nil converts only to the string "nil", an empty vector or nil itself. For any
                // other class, t below is null, no branch matches, and the final throw is reached.
                if (a == null)
                {
                    if (classname == "<string>") return new LispString("nil");
                }
                if (a == null)
                {
                    if (classname == "<general-vector>") return new object[] { };
                }
                if (a == null)
                {
                    if (classname == "<list>") return null;
                }

                System.Type t = a?.GetType();
                // The types are compared exactly with ==, so only values whose runtime type is
                // exactly one of these classes are converted.
                if (t == typeof(LispList))
                {
                    if (classname == "<list>") return a;
                    else if (classname == "<general-vector>")
                        return (object[])LispList.Convert((LispList)a);
                    else throw new LispException(context, "ERROR: convert", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                }
                else if (t == typeof(object[]))
                {
                    if (classname == "<list>") return LispList.Convert((object[])a);
                    else if (classname == "<general-vector>") return a;
                    else throw new LispException(context, "ERROR: convert", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                }
                else if (t == typeof(LispSymbol))
                {
                    LispSymbol sym = a as LispSymbol;
                    if (classname == "<symbol>") return sym;			//symbol
                    else if (classname == "<string>") return new LispString(sym.name);
                    else throw new LispException(context, "ERROR: convert", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                }
                else if (t == typeof(LispString))
                {
                    LispString ls = (LispString)a;
                    if (classname == "<list>") return LispString.ConvertToList(ls);
                    else if (classname == "<general-vector>")
                                return (object[])LispString.ConvertToArray(ls);
                    else if (classname == "<string>") return ls;
                    else if (classname == "<integer>") return long.TryParse(ls.sb.ToString(), out long n) ? n : Number.LongValue(double.Parse(ls.sb.ToString(), System.Globalization.CultureInfo.InvariantCulture));
                    else if (classname == "<float>") return double.Parse(ls.sb.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    else if (ls.ToString() == "nil" && classname == "<symbol>") return null;
                    else if (classname == "<symbol>") return new LispSymbol(ls.sb.ToString(), context.symbols);
                    else throw new LispException(context, "ERROR: convert", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                }
                else if (t == typeof(char))
                {
                    char c = (char)a;
                    // A character converts to its UTF-16 code value, so #\A gives 65.
                    if (classname == "<integer>") return (long)c;
                    else if (classname == "<symbol>") return new LispSymbol(new string(c,1), context.symbols);
                    else if (classname == "<character>") return c;
                    else throw new LispException(context, "ERROR: convert", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                }
                else if (t == typeof(long))
                {
                    long l = (long)a;
                    if (classname == "<string>") return new LispString(l.ToString());
                    else if (classname == "<float>") return (double)l;
                    else if (classname == "<integer>") return l;
                    else if (classname == "<character>") return (char)l;
                    else throw new LispException(context, "ERROR: convert", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                }
                else if (t == typeof(double))
                {
                    double db = (double)a;
                    // The invariant culture gives the output a dot as the decimal separator
                    // regardless of the system locale.
                    if (classname == "<string>") return new LispString(db.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    else if (classname == "<float>") return db;
                    else throw new LispException(context, "ERROR: convert", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                }
            }
            // This error is reached in three cases: the list was not exactly two elements, nil was
            // given with an unsupported class name, or the value's type had no branch of its own.
            throw new LispException(context, "ERROR: convert", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }
		

    }
}
