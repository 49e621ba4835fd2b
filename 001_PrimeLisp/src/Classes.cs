/*
 * Implements a small object system for the Lisp interpreter. defclass records a class's slots,
 * accessor names, init args, init forms and abstract flag in a UserDefinedClass stored in the
 * symbols' user_classes table, and create builds an instance from it, filling slots first from
 * initarg pairs and then from the remaining init forms. Defmethod parses an optional qualifier and
 * a specialised lambda list, then files the method into one of four tables: primary, around,
 * before or after. CallMethod selects the matching methods from all four tables for a call and
 * pushes them with the arguments as one dynamic frame, which Call_Next_Method consumes step by
 * step. TextStream wraps a Lisp printer or reader over a file, the console or a string buffer.
 */
using System.Collections.Generic;
using Microsoft.VisualBasic;
using PrimeLisp_DLL;


namespace PrimeLisp
{
    /// <summary>
    /// Holds the built-ins for classes, instances and method dispatch; their state lives in
    /// context.symbols and on context.dynStack, not in this class.
    /// </summary>
    public static class Classes
    {
        /// <summary>
        /// Handles (defclass name (parent) (slot-spec ...) [(:abstractp value)]), whose arguments
        /// arrive unevaluated as a list of at least three elements. It returns the class name
        /// symbol once the class is stored in user_classes and passed to AddClass.
        /// </summary>
        public static object Defclass(object args1, LispContext context)
        {
            LispList l0 = args1 as LispList;
            // A non-list argument counts as zero elements, so it falls into the same error as a
            // list that is too short.
            int l = l0 == null ? 0 : l0.Count;
            if (l0 == null || l < 3)
            {
                throw new LispException(context, "ERROR: defclass", 0, 0,
                      "INCORRECT ARGUMENTS:" + context.symbols.print.Text(l0));
            }
            LispSymbol class_name = l0.car as LispSymbol;
            // When the second element is not a list, parent stays null and the class is later
            // recorded under <standard-class>.
            LispList superclasses = l0[1] as LispList;
            // Any element after the first superclass means multiple inheritance, which is
            // rejected.
            if (superclasses != null && superclasses.cdr != null)
            {
                throw new LispException(context, "ERROR: defclass", 0, 0,
                      "Multiple inheritance is not supported:" + context.symbols.print.Text(l0));
            }
            LispSymbol parent = null;
            if (superclasses != null)
            {
                // A superclass that is not a symbol also leaves parent null rather than raising an
                // error.
                parent = superclasses.car as LispSymbol;
            }
            LispList slots = l0[2] as LispList;
            LispSymbol op = null;
            string parent_name = null;
            if (parent != null)
            {
                parent_name = parent.name;
            }
            // The class object is built first so that each slot spec can write straight into its
            // tables; it is stored in user_classes only after every spec has parsed.
            UserDefinedClass c = new UserDefinedClass(class_name.name, parent_name, context);
            LispList options;
            // Only the fourth element is read as an option, and it must be exactly (keyword
            // value); elements after it are not examined.
            if (l >= 4)
            {
                options = l0[3] as LispList;
                if (options == null || options.Count != 2)
                {
                    throw new LispException(context, "ERROR: defclass", 0, 0,
                          "INCORRECT PARAMETERS:" + context.symbols.print.Text(l0));
                }
                op = options.car as LispSymbol;
                if (op == null)
                {
                    throw new LispException(context, "ERROR: defclass", 0, 0,
                          "INCORRECT KEYWORD:" + context.symbols.print.Text(l0));
                }
                if (op.name == ":abstractp")
                {
                    // Any non-null option value marks the class abstract, and create then refuses
                    // to instantiate it.
                    c.abstract_type = (options[1] != null);
                }
                else
                {
                    // Any other keyword only produces a warning, so the class is still defined.
                    context.symbols.print.Warning("DEFCLASS: only the :abstractp class option is supported" + context.symbols.print.Text(l0));
                }
            }
            object l3 = slots;
            object l4 = null;
            // Each slot spec has the form (name key value key value ...): the name is recorded
            // first, and the keywords are then consumed in pairs.
            while (LispList.Next(out l4, ref l3))
            {
                LispList spec = l4 as LispList;
                if (spec == null)
                {
                    throw new LispException(context, "ERROR: defclass " + class_name.name, 0, 0,
                          "ONLY AN NON-EMPTY LIST ALLOWED AS A SLOT SPECIFICATION:" + context.symbols.print.Text(l0));
                }
                LispSymbol slot_name = spec.car as LispSymbol;
                if (slot_name == null)
                {
                    throw new LispException(context, "ERROR: defclass" + class_name.name, 0, 0,
                          "ILLEGAL SLOT SPECIFICATION:" + context.symbols.print.Text(l0));
                }
                object l1 = spec.cdr;
                object l2 = null;
                // The slot name is recorded even when no options follow, so (x) on its own
                // declares a slot with no accessors.
                c.slot_names.Add(slot_name.name);
                while (LispList.Next(out l2, ref l1))
                {
                    op = l2 as LispSymbol;
                    if (op == null)
                    {
                        throw new LispException(context, "ERROR: defclass" + class_name.name + "slot name " + slot_name, 0, 0,
                              "ILLEGAL SLOT SPECIFICATION:" + context.symbols.print.Text(l0));
                    }
                    // Every keyword must be followed by a value; a spec with an odd number of
                    // option elements throws here.
                    if (!LispList.Next(out l2, ref l1))
                    {
                        throw new LispException(context, "ERROR: defclass" + class_name.name + "slot name " + slot_name, 0, 0,
                              "ILLEGAL SLOT SPECIFICATION:" + context.symbols.print.Text(l0));
                    }
                    if (op.name == ":reader")
                    {
                        LispSymbol op2 = l2 as LispSymbol;
                        if (op2 == null)
                        {
                            throw new LispException(context, "ERROR: defclass" + class_name.name + "slot name " + slot_name, 0, 0,
                                  "ILLEGAL SLOT SPECIFICATION:" + context.symbols.print.Text(l0));
                        }
                        // Maps the reader name to the slot name.
                        c.read_access[op2.name] = slot_name.name;
                    }
                    else if (op.name == ":writer")
                    {
                        LispSymbol op2 = l2 as LispSymbol;
                        if (op2 == null)
                        {
                            throw new LispException(context, "ERROR: defclass" + class_name.name + "slot name " + slot_name, 0, 0,
                                  "ILLEGAL SLOT SPECIFICATION:" + context.symbols.print.Text(l0));
                        }
                        c.write_access[op2.name] = slot_name.name;
                    }
                    else if (op.name == ":accessor")
                    {
                        LispSymbol op2 = l2 as LispSymbol;
                        if (op2 == null)
                        {
                            throw new LispException(context, "ERROR: defclass" + class_name.name + "slot name " + slot_name, 0, 0,
                                  "ILLEGAL SLOT SPECIFICATION:" + context.symbols.print.Text(l0));
                        }
                        // An accessor makes two entries, with the name itself for reading and
                        // set-name for writing; set-name is the same name Defmethod gives a (setf
                        // name) method. For example, :accessor px on slot x gives read_access[px]
                        // = x and write_access[set-px] = x.
                        c.write_access["set-" + op2.name] = slot_name.name;
                        c.read_access[op2.name] = slot_name.name;
                    }
                    else if (op.name == ":boundp")
                    {
                        LispSymbol op2 = l2 as LispSymbol;
                        if (op2 == null)
                        {
                            throw new LispException(context, "ERROR: defclass" + class_name.name, 0, 0,
                                  "ILLEGAL SLOT SPECIFICATION:" + context.symbols.print.Text(l0));
                        }
                        c.boundp_access[op2.name] = slot_name.name;
                    }
                    else if (op.name == ":initarg")
                    {
                        LispSymbol op2 = l2 as LispSymbol;
                        if (op2 == null)
                        {
                            throw new LispException(context, "ERROR: defclass" + class_name.name + "slot name " + slot_name, 0, 0,
                                  "ILLEGAL SLOT SPECIFICATION:" + context.symbols.print.Text(l0));
                        }
                        // Maps the initarg keyword to the slot; create looks up the name of each
                        // evaluated initarg symbol in this table.
                        c.init_access[op2.name] = slot_name.name;
                    }
                    else if (op.name == ":initform")
                    {
                        // The init form, any expression, is kept by slot name as the one-form body
                        // of a lambda over the defining context.
                        FunctionValue f = new FunctionValue("lambda", new string[0], "", false,
                             new LispList(l2, null), context);
                        // create evaluates this body once per new instance, for each slot that no
                        // initarg filled.
                        c.init_forms[slot_name.name] = f;
                    }
                    else
                    {
                        // Any other keyword, including a misspelt one, is an error rather than
                        // being ignored.
                        throw new LispException(context, "ERROR: defclass" + class_name.name + "slot name " + slot_name, 0, 0,
                                 "ILLEGAL SLOT SPECIFICATION:" + context.symbols.print.Text(l0));
                    }
                }
            }
            // add to hash-table user_classes
            context.symbols.user_classes[c.class_name] = c;
            // The parent name passed to AddClass defaults to <standard-class> for a root class;
            // the UserDefinedClass itself was built with the null parent name.
            if (parent == null)
            {
                parent_name = "<standard-class>";
            }
            context.symbols.AddClass(c.class_name, parent_name, null);
            return class_name;
        }

        /// <summary>
        /// Maps a class-name symbol to its UserDefinedClass. Non-symbols and unknown names both
        /// give null, leaving the caller to report the error.
        /// </summary>
        public static UserDefinedClass ConvertToClass(object x, LispContext context)
        {
            UserDefinedClass c;
            LispSymbol u = x as LispSymbol;
            if (u != null)
            {
                if (!context.symbols.user_classes.TryGetValue(u.name, out c))
                {
                    return null;
                }
                return c;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Handles (create class-expr initarg-expr value-expr ...). Unlike defclass, it evaluates
        /// every argument in the caller's context, so the class can be computed. Slots named by
        /// initargs take the supplied values, and any other slot that has an init form gets that
        /// form's value.
        /// </summary>
        public static object Create(object args1, LispContext context)
        {
            LispList l0 = args1 as LispList;
            if (l0 == null)
            {
                throw new LispException(context, "ERROR: create", 0, 0,
                        "INCORRECT NUMBER OF PARAMETERS:0");
            }
            int l = l0.Count;
            // The first argument must evaluate to a symbol that names a user-defined class, for
            // example a quoted class name.
            object obj = SystemSymbols.SysEvaluate(l0.car, context);
            UserDefinedClass c = ConvertToClass(obj, context);
            if (c == null)
            {
                throw new LispException(context, "ERROR: create", 0, 0,
                        "FIRST ARGUMENT IS INCORRECT:" + context.symbols.print.Text(l0.car));
            }
            if (c.abstract_type)
            {
                throw new LispException(context, "ERROR: create", 0, 0,
                         "ABSTRACT CLASS:" + context.symbols.print.Text(obj));
            }
            UserDefinedObject x = new UserDefinedObject(c, context);
            // form_backup starts from the instance's init forms, and each slot filled by an
            // initarg is removed from it, so an explicit value suppresses that slot's init form.
            SlotForms form_backup = new SlotForms(x.init_forms);
            object l1 = l0.cdr;
            object l2 = null;
            while (LispList.Next(out l2, ref l1))
            {
                // The initarg expression is evaluated and must yield a symbol, whose name is then
                // looked up in the instance's init_access table.
                LispSymbol u = SystemSymbols.SysEvaluate(l2, context) as LispSymbol;
                if (u == null)
                {
                    throw new LispException(context, "ERROR: create. CLASS NAME:" + c.class_name, 0, 0,
                            "INCORRECT SLOT INITIALIZATION.");
                }
                x.init_access.TryGetValue(u.name, out string slot_name);
                if (slot_name == null)
                {
                    throw new LispException(context, "ERROR: create. CLASS NAME:" + c.class_name, 0, 0,
                            "INCORRECT SLOT INITIALIZATION. THE INITARG IS NOT RECOGNIZED:" + u.name);
                }
                // An initarg with no value expression after it is reported separately from an
                // initarg that is not recognised.
                if (!LispList.Next(out l2, ref l1))
                {
                    throw new LispException(context, "ERROR: create. CLASS NAME:" + c.class_name, 0, 0,
                            "INCORRECT SLOT INITIALIZATION. THE INITARG VALUE IS NOT SUPPLIED:" + u.name);
                }
                object v = SystemSymbols.SysEvaluate(l2, context);
                x.slots[slot_name] = v;
                form_backup.Remove(slot_name);
            }
            // Remaining init forms run only after all initargs are processed, so the order is
            // initarg values left to right, then init forms in form_backup's key order.
            foreach (string nm in form_backup.Keys)
            {
                FunctionValue ff = form_backup[nm] as FunctionValue;
                // The form runs with the variable and function stacks captured when defclass ran,
                // but with the dynamic stack, symbols and path of the create call. Lexical
                // references therefore resolve where the class was defined, and dynamic ones where
                // the instance is made.
                x.slots[nm] = SystemSymbols.SysEvaluate(ff.body.car,
                     new LispContext(ff.context.varStack, context.dynStack, ff.context.fnStack, context.symbols, context.path));
            }
            return x;
        }

        /// <summary>
        /// Returns whatever is bound to the qualifier name on the dynamic stack, or null when that
        /// value is not a TypedList&lt;FunctionValue&gt;.
        /// </summary>
        static TypedList<FunctionValue> FindMethodList(string qualifier, LispContext context)
        {

            object obj = context.dynStack.Find(qualifier);
            TypedList<FunctionValue> l = obj as TypedList<FunctionValue>;
            return l;
        }

        /// <summary>
        /// Starts a generic call: the signatures describe the call's arguments and are used to
        /// select the applicable methods from each of the four tables. The selected lists and the
        /// evaluated arguments go into one Pairs frame under *primary*, *around*, *before*, *after*
        /// and *args*. That frame is pushed on the dynamic stack, where call-next-method inside any
        /// method body finds it.
        /// </summary>
        public static object CallMethod(string method_name, LispList ev_args, string[] signatures, LispContext context)
        {
            Pairs result = new Pairs();

            result.Add("*primary*", context.symbols.primary_methods.SelectMethods(method_name, signatures));
            result.Add("*around*", context.symbols.around_methods.SelectMethods(method_name, signatures));
            result.Add("*before*", context.symbols.before_methods.SelectMethods(method_name, signatures));
            result.Add("*after*", context.symbols.after_methods.SelectMethods(method_name, signatures));
            result.Add("*args*", ev_args);
            LispContext ctx;
            ctx = context.AddDynVarPair(result);
            // Dispatch begins exactly as if call-next-method had been called with no arguments;
            // method_name is kept only for the error message.
            return Call_Next_Method(null, ctx, method_name);
        }

        /// <summary>
        /// Runs the next step of the frame that CallMethod pushed, writing each shortened list back
        /// into the Pairs found by FindRef so that later calls advance. Around methods are taken
        /// one per call; once none remain, all before methods run, then the next primary, then the
        /// after methods. For example, with around [R], primary [A, B], before [b] and after [a1,
        /// a2]: R runs first, R's call-next-method runs b and then A, A's call-next-method runs
        /// only B, and when A returns, a2 and then a1 run and A's value goes back to R.
        /// </summary>
        public static object Call_Next_Method(object args1, LispContext context, string method_name)
        {
            // call-next-method takes no arguments; the original *args* are reused for every
            // method.
            if (args1 != null)
            {
                throw new LispException(context, "ERROR: call-next-method", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS");
            }
            LispList ev_args;
            object obj = context.dynStack.Find("*args*");
            ev_args = obj as LispList;
            Pairs values = context.dynStack.FindRef("*around*");
            TypedList<MethodValue> v = values["*around*"] as TypedList<MethodValue>;
            if (v != null)
            {
                // Pop removes the first remaining around method, and storing the rest back before
                // evaluating it lets that method's own call-next-method reach the next around
                // method or the rest of the dispatch.
                MethodValue method0 = TypedList<MethodValue>.Pop(ref v);
                values["*around*"] = v;
                return SystemSymbols.EvaluateMethod(method0, ev_args, context);
            }
            TypedList<MethodValue> before_list = values["*before*"] as TypedList<MethodValue>;
            MethodValue method;
            // Before methods run in list order and their values are discarded; clearing the entry
            // afterwards keeps a primary's nested call-next-method from running them again.
            while (before_list != null)
            {
                method = TypedList<MethodValue>.Pop(ref before_list);
                SystemSymbols.EvaluateMethod(method, ev_args, context);
            }
            values["*before*"] = null;
            object result = null;

            TypedList<MethodValue> primary_list = values["*primary*"] as TypedList<MethodValue>;
            // Taken in reverse, most specific last, and cleared before the primary runs, so after
            // methods run once, after the outermost primary has returned.
            TypedList<MethodValue> after_list = null;
            for (TypedList<MethodValue> a = values["*after*"] as TypedList<MethodValue>; a != null; a = a.cdr as TypedList<MethodValue>)
                after_list = new TypedList<MethodValue>(a.car, after_list);
            values["*after*"] = null;
            if (primary_list != null)
            {
                MethodValue method1 = TypedList<MethodValue>.Pop(ref primary_list);
                // Storing the remaining primaries before evaluation lets this primary's
                // call-next-method run the next one, and lets next-method-p see whether one
                // exists.
                values["*primary*"] = primary_list;
                result = SystemSymbols.EvaluateMethod(method1, ev_args, context);
            }
            else
            {
                // When no primary is left this throws, but by then the before methods have already
                // run and the after methods have been removed from the frame.
                throw new LispException("ERROR: call-next-method", 0, 0,
                    "CANNOT FIND ANY PRIMARY METHOD. METHOD NAME:" + method_name +
                    " ARGUMENTS:" + context.symbols.print.TextElems(ev_args));
            }
            while (after_list != null)
            {
                MethodValue method0 = TypedList<MethodValue>.Pop(ref after_list);
                SystemSymbols.EvaluateMethod(method0, ev_args, context);
            }
            // After method values are discarded; the result is the primary's value, which an
            // enclosing around method receives from its own call-next-method.
            return result;
        }

        /// <summary>
        /// Same dispatch step with an empty method name, which only affects the no-primary error
        /// message.
        /// </summary>
        public static object Call_Next_Method(object args1, LispContext context)
        {
            return Call_Next_Method(args1, context, "");
        }

        /// <summary>
        /// Returns true when call-next-method would find another around or primary method in the
        /// current frame, and null otherwise; before and after methods are not counted. For
        /// example, inside the only around method it still returns true while any primary remains.
        /// </summary>
        public static object Next_Method_P(object args1, LispContext context)
        {
            if (args1 != null)
            {
                throw new LispException(context, "ERROR: next-method-p", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS");
            }
            LispList ev_args;
            ev_args = context.dynStack.Find("*args*") as LispList;
            Pairs values = context.dynStack.FindRef("*around*");
            TypedList<MethodValue> v = values["*around*"] as TypedList<MethodValue>;
            if (v != null)
            {

                return SystemSymbols.BoolTest(true);
            }
            TypedList<MethodValue> primary_list = values["*primary*"] as TypedList<MethodValue>;
            if (primary_list != null)
            {

                return SystemSymbols.BoolTest(true);
            }
            return null;
        }

        /// <summary>
        /// Parses a method lambda list; a parameter is a symbol or (name class). Plain symbols get
        /// the &lt;object&gt; signature, so they match any object.
        /// </summary>
        public static void ProcessMethodParams(string function_name, LispList defun_params,
                                                            out string[] parms, out string[] signatures,
                                                            out string rest, LispContext context)
        {
            parms = null;
            rest = null;
            signatures = null;

            // A null parameter list leaves parms, signatures and rest all null rather than empty
            // arrays.
            if (defun_params == null)
            {
                return;
            }

            List<string> parm_list = new List<string>();
            List<string> signature_list = new List<string>();
            LispList l = defun_params;
            // Looked up once and shared by every unspecialised parameter.
            string signature_class = context.symbols.GetClassSignatureByName("<object>");
            while (l != null)
            {
                LispSymbol x = l.car as LispSymbol;
                string signature = signature_class;
                if (x == null)
                {
                    LispList l1 = l.car as LispList;
                    // A specialised parameter must be exactly (name class), and
                    // GetClassSignatureByName must know the class; otherwise the whole list is
                    // rejected.
                    if (l1 == null || l1.Count != 2)
                    {
                        throw new LispException(context, "ERROR: incorrect parameters", 0, 0,
                           "FUNCTION:" + function_name + " PARAMETERS:" + context.symbols.print.Text(defun_params));
                    }
                    x = l1.car as LispSymbol;
                    if (x == null)
                    {
                        throw new LispException(context, "ERROR: incorrect parameters", 0, 0,
                           "FUNCTION:" + function_name + " PARAMETERS:" + context.symbols.print.Text(defun_params));
                    }
                    LispSymbol u = l1[1] as LispSymbol;

                    signature = u == null ? null : context.symbols.GetClassSignatureByName(u.name);
                    if (signature == null)
                    {
                        throw new LispException(context, "ERROR: incorrect parameters", 0, 0,
                           "FUNCTION:" + function_name + " PARAMETERS:" + context.symbols.print.Text(defun_params));
                    }
                }
                // &rest or :rest ends parsing: the next element must be a symbol naming the rest
                // parameter, and anything after it is ignored. For example, ((p point) y &rest
                // more) gives parms [p, y], signatures [point's, <object>'s] and rest more.
                if (x.name == ":rest" || x.name == "&rest")
                {
                    LispList l1 = l.cdr as LispList;
                    if (l1 == null)
                    {
                        throw new LispException(context, "ERROR: the &rest parameter name is missing", 0, 0,
                        "FUNCTION:" + function_name + " PARAMETERS:" + context.symbols.print.Text(defun_params));
                    }
                    LispSymbol u = l1.car as LispSymbol;
                    if (u == null)
                    {
                        throw new LispException(context, "ERROR: the &rest parameter name is not a symbol", 0, 0,
                           "FUNCTION:" + function_name + " PARAMETERS:" + context.symbols.print.Text(defun_params));
                    }
                    rest = u.name;
                    break;
                }
                parm_list.Add(x.name);
                signature_list.Add(signature);
                // A tail that is not a list ends the loop.
                l = l.cdr as LispList;
            }
            parms = parm_list.ToArray();
            signatures = signature_list.ToArray();
        }

        /// <summary>
        /// Selects which of the four method tables a defmethod adds to.
        /// </summary>
        private enum MethodQualifier
        {
            Primary,
            Around,
            Before,
            After
        }

        /// <summary>
        /// Handles (defmethod name [qualifier] (params) body...) with unevaluated arguments, and
        /// needs at least three elements before any qualifier is considered. A (setf name) first
        /// element bypasses dispatch entirely and is defined as an ordinary function named
        /// set-name, the writer name that :accessor records. Otherwise the method is built as a
        /// MethodValue and added to the table for its qualifier, and the name symbol is returned.
        /// </summary>
        public static object Defmethod(object args1, LispContext context)
        {
            LispList l = args1 as LispList;
            if (l == null)
            {
                throw new LispException(context, "ERROR: defmethod", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if (l.Count >= 3)
            {
                LispSymbol method_name = l.car as LispSymbol;
                MethodQualifier method_type = MethodQualifier.Primary;
                if (method_name == null)
                {
                    LispList l1 = l.car as LispList;
                    if (l1 == null || l1.Count != 2)
                    {
                        throw new LispException(context, "ERROR: defmethod", 0, 0,
                             "INCORRECT FIRST ARGUMENT:" + context.symbols.print.Text(l.car));
                    }
                    LispSymbol u0 = l1[0] as LispSymbol;
                    LispSymbol u1 = l1[1] as LispSymbol;
                    if (u0 == null || u1 == null || u0.name != "setf")
                    {
                        throw new LispException(context, "ERROR: defmethod", 0, 0,
                             "INCORRECT FIRST ARGUMENT:" + context.symbols.print.Text(l.car));
                    }
                    // For example, (defmethod (setf px) (v p) ...) defines the function set-px
                    // through Defun, with the rest of the form as its parameters and body.
                    LispSymbol myname = new LispSymbol("set-" + u1.name);
                    SystemSymbols.Defun(new LispList(myname, l.cdr), context);

                    return l.car;
                }
                l = l.cdr as LispList;  // step as the name processed
                LispSymbol qualifier = l.car as LispSymbol;
                // Any symbol in second position is taken as a qualifier, so a method without a
                // qualifier must have its parameter list there.
                if (qualifier != null)
                {
                    if (qualifier.name == ":around")
                    {
                        method_type = MethodQualifier.Around;
                    }
                    else if (qualifier.name == ":before")
                    {
                        method_type = MethodQualifier.Before;
                    }
                    else if (qualifier.name == ":after")
                    {
                        method_type = MethodQualifier.After;
                    }
                    else
                    {
                        throw new LispException(context, "ERROR: defmethod", 0, 0,
                          "INCORRECT SECOND ARGUMENT:" + context.symbols.print.Text(l[1]));
                    }
                    l = l.cdr as LispList;  // step as the qualifier found
                }
                // The element after the name and qualifier must be a list, or the definition is
                // rejected.
                LispList defun_params = l.car as LispList;   // parameters
                if (defun_params == null)
                {
                    throw new LispException(context, "ERROR: defmethod", 0, 0,
                        "ILLEGAL PARAMETER LIST:" + context.symbols.print.Text(l.car));
                }
                string[] parms, signatures;
                string rest;
                ProcessMethodParams(method_name.name, defun_params, out parms, out signatures, out rest, context);
                LispList body = l.cdr as LispList;
                // The MethodValue carries the parameter names, one class signature per required
                // parameter, the rest name, the body and the defining context.
                MethodValue fValue = new MethodValue(method_name.name, parms, signatures, rest, body, context);

                switch (method_type)
                {
                    case MethodQualifier.Primary:
                        {
                            context.symbols.primary_methods.AddMethod(fValue);
                        }
                        break;
                    case MethodQualifier.Around:
                        {
                            context.symbols.around_methods.AddMethod(fValue);
                        }
                        break;
                    case MethodQualifier.Before:
                        {
                            context.symbols.before_methods.AddMethod(fValue);
                        }
                        break;
                    case MethodQualifier.After:
                        {
                            context.symbols.after_methods.AddMethod(fValue);
                        }
                        break;
                }
                return method_name;
            }
            throw new LispException(context, "ERROR: defmethod", 0, 0,
                "INCORRECT ARGUMENTS:" + context.symbols.print.Text(l));
        }
    }

    // TextStream can both print and read

    public class TextStream : SysClass
    {
        /// <summary>
        /// Each non-default constructor sets exactly one of printer and reader, and the Input and
        /// Output properties report which one is set.
        /// </summary>
        public LispPrint printer;
        public ProcessInput reader;
        /// <summary>
        /// These keep the string buffer behind a string stream so that its text can be fetched
        /// later.
        /// </summary>
        public StringStreamWriter sw;
        public StringStreamReader sr;

        /// <summary>
        /// Registers the Lisp-callable TextStream methods in the shared method_dict, keyed by name;
        /// the trailing colon in names such as read: is part of the key.
        /// </summary>
        public static new void Initialise()
        {
            SysMethods d = new SysMethods();
            d["close"] = new StandardMethod(LispStreams.TextStream1Close);
            d["read:"] = new StandardMethod(LispStreams.TextStream1Read_);
            d["print:"] = new StandardMethod(LispStreams.TextStream1Print_);
            d["prin1:"] = new StandardMethod(LispStreams.TextStream1Prin1_);
            d["princ:"] = new StandardMethod(LispStreams.TextStream1Princ_);
            method_dict[typeof(TextStream)] = d;
        }

        public TextStream()
        { }

        public TextStream(SystemSymbols symbols, System.IO.StreamReader reader1)
        {
            reader = new ProcessInput(symbols, reader1);
        }

        public TextStream(SystemSymbols symbols, LispConsole console)
        {
            reader = new ProcessInput(symbols, console);
        }

        public TextStream(System.IO.StreamWriter writer)
        {
            printer = new LispPrint(writer);
        }

        public TextStream(LispConsole console)
        {
            printer = new LispPrint(console);
        }

        public void Prin1(object x)
        {
            if (printer != null)
            {
                printer.ConsolePrintNoReturn(x);
            }
        }

        public void Princ(object x)
        {
            if (printer != null)
            {
                // Prints without escape characters by switching the printer's escape_off on for
                // this one call and back off afterwards.
                printer.escape_off = true;
                printer.ConsolePrintNoReturn(x);
                printer.escape_off = false;
            }
        }

        public void Print(object x)
        {
            if (printer != null)
            {
                printer.ConsolePrint(x);
            }
        }

        public void Prt(object x)
        {
            if (printer != null)
            {
                printer.ConsolePrt(x);
            }
        }

        /// <summary>
        /// Any exception from the reader returns the caller-supplied eof value instead of
        /// propagating; ReadLine and ReadChar behave the same way.
        /// </summary>
        public object Read(object eof)
        {
            try
            {
                return reader.Read();
            }
            catch
            {
                return eof;
            }
        }

        public object ReadLine(object eof)
        {
            try
            {
                return reader.ReadLine();
            }
            catch
            {
                return eof;
            }
        }

        public object ReadChar(object eof)
        {
            try
            {
                return reader.ReadChar();
            }
            catch
            {
                return eof;
            }
        }

        public void FreshLine(LispString s)
        {
            // Writes a newline before the string every time, whatever the current column.
            printer.Write("\n" + s.ToString());
        }

        public int Peek()
        {
            // A console reader always reports a space, a stream reader returns the stream's next
            // character or -1 at its end, and a stream with no reader returns -1.
            if (reader != null && reader.console != null)
            {
                return ' ';
            }
            if (reader != null)
            {
                return reader.stream.Peek();
            }
            return -1;
        }

        public void Flush()
        {
            // Console printers are flushed through LispPrint, while other printers flush their
            // underlying stream.
            if (printer != null && printer.console != null)
            {
                printer.Flush();
            }
            else
            {
                if (printer != null)
                {
                    printer.stream.Flush();
                }
            }
        }

        public void Close()
        {
            // Closes the printer's stream when there is one, and otherwise the reader's stream.
            if (printer != null && printer.stream != null)
            {
                printer.stream.Close();
            }
            else
            if (reader != null && reader.stream != null)
            {
                reader.stream.Close();
            }
        }

        public bool Input
        {
            get { return reader != null; }
        }

        public bool Output
        {
            get { return printer != null; }
        }

        /// <summary>
        /// Opens a file for writing, appending when append is true; any failure gives null, so
        /// callers must test for it.
        /// </summary>
        public static TextStream CreateFileWriteStream(string filename, bool append)
        {
            try
            {
                System.IO.StreamWriter w = new System.IO.StreamWriter(filename, append);
                return new TextStream(w);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Opens a file for reading, and any failure gives null.
        /// </summary>
        public static TextStream CreateFileReadStream(LispContext context, string fielname)
        {
            try
            {
                System.IO.StreamReader r = new System.IO.StreamReader(fielname);
                return new TextStream(context.symbols, r);
            }
            catch
            {
                return null;
            }
        }

        public static TextStream CreateConsoleWriteStream()
        {
            // Both console streams use Program.lispEditor.console.
            return new TextStream(Program.lispEditor.console);
        }

        public static TextStream CreateConsoleReadStream(LispContext context)
        {
            return new TextStream(context.symbols, Program.lispEditor.console);
        }

        /// <summary>
        /// Output is limited to buffer_size bytes because StringStreamWriter writes into a fixed
        /// array, and sw is kept so the text can be retrieved.
        /// </summary>
        public static TextStream CreateStringWriteStream(int buffer_size)
        {
            StringStreamWriter ssw = new StringStreamWriter(buffer_size);
            return new TextStream(ssw.writer) { sw = ssw };
        }

        public static TextStream CreateStringReadStream(LispContext context, string s)
        {
            StringStreamReader ssr = new StringStreamReader(context.symbols, s);
            // The TextStream builds its own ProcessInput over ssr.reader, so it and sr parse from
            // the same StreamReader.
            return new TextStream(context.symbols, ssr.reader) { sr = ssr };
        }

        public void Format(string f, LispList args)
        {
            printer.ConsoleFormat(f, args);
        }
    }
}
