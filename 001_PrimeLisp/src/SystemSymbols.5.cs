/*
 * Implements a group of built-in Lisp operators as static methods of the partial SystemSymbols
 * class. They cover sequence slicing, reversing and joining, cons mutation, list and vector
 * construction, binding forms, non-local exits and type predicates. The operator methods receive
 * the raw argument list plus a LispContext, and they evaluate argument forms themselves with
 * SysEvaluate only where they need values. Binding forms derive a child LispContext and run their
 * bodies through EvaluateSequence. Return_From and Throw raise BlockTag and CatchTag exceptions,
 * which unwind the C# stack until a Block or Catch with the same name takes the value. Nil is C#
 * null and true is TrueSymbol.
 */
using System;
using System.Collections.Generic;
using PrimeLisp_DLL;

namespace PrimeLisp {
    public partial class SystemSymbols {

        /// <summary>
        /// Handles (subseq seq start end) with exactly three arguments, evaluating the sequence
        /// form first and then both index forms. Strings and lists are delegated to their own Slice
        /// methods, while object arrays are copied here. Other outcomes all reach the single
        /// INCORRECT ARGUMENTS throw at the end: any other argument count, an unsupported sequence
        /// type, or a failure inside the try that is neither a SafeException nor a LispException.
        /// </summary>
        public static object Subseq(object args1, LispContext context) {
            LispList larglist = args1 as LispList;
            // A null argument list means the operator was called with no arguments at all; the
            // other operators in this file use the same check.
            if (larglist == null) {
                // check: the code format is wrong.
                throw new LispException(context, "ERROR: subseq", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            // form: (subseq "abc" 1 2)
            if (larglist.Count == 3) {
                try {
                    // A nil sequence returns nil straight away, so the index forms are not
                    // evaluated in that case.
                    object seq = SysEvaluate(larglist.car, context);
                    if (seq == null)
                        return null;
                    // Number.IntValue turns each evaluated index into an int; if that conversion
                    // throws, the filtered catch swallows it and the call ends with the generic
                    // argument error.
                    int number = Number.IntValue(SysEvaluate(larglist[1], context));
                    int number2 = Number.IntValue(SysEvaluate(larglist[2], context));
                    LispString ls = seq as LispString;
                    if (ls != null)
                        return ls.Slice(number, number2);
                    object[] array = seq as object[];
                    if (array != null) {
                        // num3 is the requested length, end minus start. If end is at or before
                        // start, the result is an empty vector rather than an error, e.g. (subseq
                        // v 3 1).
                        int num3 = number2 - number;
                        if (num3 <= 0)
                            return new object[0];
                        // Clamps the length to what remains after start. For a 5-element array
                        // with start 1 and end 10, num3 is 9, which is cut to 5 - 1 = 4, so
                        // elements 1 to 4 are copied.
                        if (num3 > array.Length - number)
                            num3 = array.Length - number;
                        object[] array2 = new object[num3];
                        // With a negative start, Array.Copy throws, and a start beyond the end
                        // gives a negative num3 that makes the array allocation throw. Both land
                        // in the filtered catch.
                        Array.Copy(array, number, array2, 0, num3);
                        return array2;
                    }
                    LispList ll = seq as LispList;
                    if (ll != null)
                        return ll.Slice(number, number2);
                } catch (Exception e) when (!(e is SafeException || e is LispException)) {
                }
            }
            // Reached for a wrong argument count, an unmatched sequence type, or an exception
            // swallowed by the filter above. SafeException and LispException are excluded from the
            // filter, so they propagate unchanged instead.
            throw new LispException(context, "ERROR: subseq", 0, 0,
                "INCORRECT ARGUMENTS:" + context.symbols.print.Text(larglist));
        }


        // destructive operation in reverse
        public static LispList Nrev(LispList list) {
            // Reverses the list in place by turning each cell's cdr back toward the previous cell,
            // and returns the old last cell as the new head. Nil stays nil and a one-element list
            // is returned as is.
            if (list == null)
                return null;
            LispList lispList = list.cdr as LispList;
            if (lispList == null)
                return list;
            // The old head becomes the last cell, so its cdr must be cleared here; otherwise the
            // first two cells would point at each other.
            list.cdr = null;
            // Trace for (1 2 3) with cells c1 c2 c3: c2.cdr becomes c1, then c3.cdr becomes c2,
            // and c3 is returned, giving (3 2 1).
            while (lispList != null) {
                // The next cell is saved before its cdr is overwritten. A non-list cdr ends the
                // walk, and that tail value is not carried into the result.
                LispList lispList2 = lispList.cdr as LispList;
                lispList.cdr = list;
                list = lispList;
                lispList = lispList2;
            }
            return list;
        }

        /// <summary>
        /// Pushes the elements of list, in reverse order, onto the front of b using fresh cells;
        /// list itself is only read and b is used as is, not copied. For example, (1 2 3) with b =
        /// (x) gives (3 2 1 x), and with b null the result is a reversed copy.
        /// </summary>
        public static LispList JoinLists(LispList list, LispList b) {
            if (list == null)
                return b;
            // The first element's cell takes b as its cdr because that cell ends up last in the
            // result.
            LispList result = new LispList(list.car, b);
            list = list.cdr as LispList;
            while (list != null) {
                result = new LispList(list.car, result);
                list = list.cdr as LispList;
            }
            return result;
        }

        /// <summary>
        /// Handles (reverse list) with exactly one argument. Nil gives nil, and any non-list value,
        /// including strings and vectors, is rejected.
        /// </summary>
        public static object Reverse(object args1, LispContext context) {
            LispList larglist = args1 as LispList;
            if (larglist == null) {
                // check: the code format is wrong.
                throw new LispException(context, "ERROR: reverse", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if (larglist.Count == 1) {
                object oarg1 = SysEvaluate(larglist.car, context);
                if (oarg1 == null)
                    return null;
                LispList list1 = oarg1 as LispList;

                if (list1 == null) {
                    throw new LispException(context, "ERROR: reverse", 0, 0,
                        "INCORRECT ARGUMENTS:" + context.symbols.print.Text(larglist));
                }
                // JoinLists with a null tail builds a new reversed list, so the caller's list is
                // left unchanged, unlike Nreverse.
                return JoinLists(list1, null);
            } else {
                throw new LispException(context, "ERROR: reverse", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(larglist));
            }
        }

        /// <summary>
        /// Same argument checks as Reverse, but the evaluated list is reversed destructively by
        /// Nrev. Callers must use the returned value, because the original head cell becomes the
        /// last cell.
        /// </summary>
        public static object Nreverse(object args1, LispContext context) {
            LispList larglist = args1 as LispList;
            if (larglist == null) {
                // check: the code format is wrong.
                throw new LispException(context, "ERROR: nreverse", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if (larglist.Count == 1) {
                object oarg1 = SysEvaluate(larglist.car, context);
                if (oarg1 == null)
                    return null;
                LispList list1 = oarg1 as LispList;

                if (list1 == null) {
                    throw new LispException(context, "ERROR: nreverse", 0, 0,
                        "INCORRECT ARGUMENTS:" + context.symbols.print.Text(larglist));
                }
                // After this call, the caller's reference to the old head sees a one-element list.
                return Nrev(list1);
            } else {
                throw new LispException(context, "ERROR: nreverse", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(larglist));
            }
        }

        /// <summary>
        /// Append variant that copies every list argument except the last and chains the pieces
        /// with NconcAttach, passing the head of the latest piece each time.
        /// </summary>
        public static object Append_OLD(object args1, LispContext context) {
            object lnow = args1;
            if (lnow == null)
                return null;

            // copy all list
            LispList result = null, listend = null;
            object restObj = null, a = default;
            // LispList.Next hands out the current argument form and advances lnow, so lnow being
            // null inside the loop means the current argument is the last one.
            while (LispList.Next(out a, ref lnow)) {
                restObj = SysEvaluate(a, context);
                LispList list1 = restObj as LispList;
                if (list1 != null) {
                    // restObj is cleared whenever a list arrives, so a non-list value survives the
                    // loop only when it is the final argument.
                    restObj = null;
                    // The last list argument is shared rather than copied, so the result's tail is
                    // that same structure.
                    if (lnow != null) // last value no copy
                        list1 = LispList.Copy(list1);
                    if (result == null) {
                        result = list1;
                        listend = list1;
                    } else {
                        LispList.NconcAttach(listend, list1);
                        listend = list1;
                    }
                }
            }

            // A trailing non-list becomes the dotted tail of the result, as in the example.
            if (restObj != null) // (append '(1 2 3) '(4 5) 6)
                LispList.NconcAttach(listend, restObj);

            return result;
        }

        /// <summary>
        /// Non-destructive append. Every list argument except the last is copied and the copies are
        /// linked together, while the last argument is attached as is, so the result shares
        /// structure with it. Nil arguments contribute nothing. A non-list argument is kept only
        /// when it is the last one: it becomes the dotted tail, or the whole result if no list came
        /// before it.
        /// </summary>
        public static object Append(object args1, LispContext context) {
            object lnow = args1;
            if (lnow == null)
                return null;

            // copy all list
            LispList result = null, listend = null;
            object restObj = null, a = default;
            // Next yields each argument form in turn and leaves lnow null once the final one has
            // been taken, which is how the copy decision below recognises the last argument.
            while (LispList.Next(out a, ref lnow)) {
                restObj = SysEvaluate(a, context);
                // list1 receives the last cell of the copy from Copy. It stays null when p is the
                // last argument and is not copied, which is harmless because nothing follows that
                // argument.
                LispList list1 = null;
                LispList p = restObj as LispList;
                if (p != null) {
                    restObj = null;
                    // Example (append '(1 2) '(3 4)): the first list is copied into cells c1 c2
                    // with list1 = c2. The second is last, so it is not copied, and c2.cdr is set
                    // to the original (3 4).
                    if (lnow != null) // last value no copy
                        p = LispList.Copy(out list1, p);
                    if (result == null) {
                        result = p;
                        listend = list1;
                    } else {
                        // listend is non-null here because every earlier list piece was not the
                        // last argument and so went through Copy, which supplied its tail cell.
                        listend.cdr = p;
                        listend = list1;
                    }
                }
            }

            // A trailing non-list is hung on the last copied cell. When no list preceded it, as in
            // (append 6), the value itself is returned.
            if ((restObj != null) && (listend != null))
                listend.cdr = restObj; // (append '(1 2 3) '(4 5) 6)
            else if (restObj != null)
                return restObj; // (append 6)

            return result;
        }

        /// <summary>
        /// Destructive concatenation that walks the argument cells directly with car and cdr and
        /// links the evaluated lists in place through NconcAttach.
        /// </summary>
        public static object Nconc_OLD(object args1, LispContext context) {
            LispList lnow = args1 as LispList;
            if (lnow == null)
                return null;

            LispList result = null, listend = null;
            object newnow = null;
            // lnow is advanced before the type test, so when the loop ends newnow holds the value
            // of the final argument.
            while (lnow != null) {
                newnow = SysEvaluate(lnow.car, context);
                lnow = lnow.cdr as LispList;
                LispList list1 = newnow as LispList;
                if (list1 != null) {
                    newnow = null;
                    if (result == null) {
                        result = list1;
                        listend = list1;
                    } else {
                        LispList.NconcAttach(listend, list1);
                        listend = list1;
                    }
                }
            }

            // Only a non-list final argument reaches here; it is attached after the last list.
            if (newnow != null) // last param
                LispList.NconcAttach(listend, newnow);

            return result;
        }

        /// <summary>
        /// Destructive concatenation: no list is copied, and each evaluated list is linked onto the
        /// previous one in place. The result is therefore the first non-nil list argument itself.
        /// For example, with x = (1) and y = (2), (nconc x y) returns x, which now reads (1 2). Nil
        /// arguments are skipped.
        /// </summary>
        public static object Nconc(object args1, LispContext context) {
            object lnow = args1;
            if (lnow == null)
                return null;

            LispList result = null, listend = null;
            object restObj = null, a = default;
            while (LispList.Next(out a, ref lnow)) {
                restObj = SysEvaluate(a, context);
                LispList list1 = restObj as LispList;
                if (list1 != null) {
                    // As in Append, clearing restObj means a non-list value is kept only when it
                    // is the last argument.
                    restObj = null;
                    if (result == null) {
                        result = list1;
                        listend = list1;
                    } else {
                        LispList.NconcAttach(listend, list1);
                        listend = list1;
                    }
                }
            }

            // A trailing non-list becomes the dotted tail of the joined list, or is returned alone
            // when no list argument came before it.
            if (restObj != null) {
                if (listend != null)
                    LispList.NconcAttach(listend, restObj);
                else
                    return restObj;
            }

            return result;
        }

        // User-supplied (setf (car '(1 2 3)) 'a)
        // Nlisp: (setf-car '(1 2 3) 'a)
        // return value not supported, should return operated list
        public static object Setf_Car(object args1, LispContext context) {
            LispList larglist = args1 as LispList;
            if (larglist == null) {
                // check: the code format is wrong.
                throw new LispException(context, "ERROR: setf-car", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            // (set-car '(1 2) 'ok)
            if (larglist.Count == 2) {
                // 'ok里面的ok还是符号，必须求值
                object obj1 = SysEvaluate(larglist.car, context); // 求值
                // Both forms are evaluated, first then second, before any type check. Going by the
                // code, the first argument is the value to store and the second must evaluate to
                // the cons being changed.
                object obj2 = SysEvaluate(larglist[1], context); // 获取状态的值

                LispList list2 = obj2 as LispList;
                if (list2 == null) {
                    throw new LispException(context, "ERROR: setf-car", 0, 0,
                        "INCORRECT ARGUMENTS:" + context.symbols.print.Text(larglist));
                }
                // Changes the cons in place, so every other reference to that cell sees the new
                // car. The stored value, not the list, is what gets returned.
                list2.car = obj1;

                // this is not required. it seems that nlisp will return operand
                return obj1;
            } else {
                throw new LispException(context, "ERROR: setf-car", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(larglist));
            }
        }

        /// <summary>
        /// Same argument order and checks as Setf_Car, but the value goes into the cdr. A non-list
        /// value therefore leaves a dotted cons; for example, storing 5 into (1 2) gives (1 . 5).
        /// </summary>
        public static object Setf_Cdr(object args1, LispContext context) {
            LispList larglist = args1 as LispList;
            if (larglist == null) {
                // check: the code format is wrong.
                throw new LispException(context, "ERROR: setf-cdr", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            // (set-cdr '(1 2) 'ok)
            if (larglist.Count == 2) {
                // 'ok里面的ok还是符号，必须求值
                object obj1 = SysEvaluate(larglist.car, context); // 求值
                object obj2 = SysEvaluate(larglist[1], context); // 获取状态的值

                LispList list2 = obj2 as LispList;
                if (list2 == null) {
                    throw new LispException(context, "ERROR: setf-cdr", 0, 0,
                        "INCORRECT ARGUMENTS:" + context.symbols.print.Text(larglist));
                }
                // The cells that followed the cons before this assignment are no longer reachable
                // through it.
                list2.cdr = obj1;

                // this is not required. it seems that nlisp will return operand
                return obj1;
            } else {
                throw new LispException(context, "ERROR: setf-cdr", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(larglist));
            }
        }


        // same as (quote symbol)
        // Nlisp: (quote (a b c))
        public static object List(object args1, LispContext context) {
            // never evaluate params again.
            LispList args2 = args1 as LispList;
            if (args2 == null)
                return null;
            // (list) with no arguments yields nil. Otherwise the argument forms go to
            // EvaluateAllList and its result is returned.
            return EvaluateAllList(args2, context);
        }

        // Nlisp: (vector 1 2)
        public static object Vector(object args1, LispContext context) {
            // (vector) with no arguments returns an empty object[] rather than nil, so callers
            // always get an array.
            LispList args2 = args1 as LispList;
            if (args2 == null)
                return new object[0]; // vector must be array.
            // The argument count is read up front to size the array; the loop then fills one slot
            // per argument cell in order.
            int count = args2.Count;
            // make obj vector to return
            object[] result = new object[count];
            int k = 0;
            for (; args2 != null; ++k) {
                // Each argument form is evaluated, so (vector 1 (+ 1 1)) yields an array holding 1
                // and 2.
                result[k] = SysEvaluate(args2.car, context); // car must be obj not exp !
                args2 = args2.cdr as LispList;
            }
            return result;
        }

        // (Let ({var | (var [init-form])}*) declaration* form*) 
        // (let ((x 2) (y 3)) (+ x y))
        public static object Let(object args1, LispContext context) {
            LispList args2 = args1 as LispList;
            if (args2 == null) {
                throw new LispException(context, "ERROR: let", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            // (let nil) returns nil without a body. A single non-nil element, such as (let ((x
            // 1))) with no body, is not caught here and falls through to the error in the final
            // else.
            if ((args2.car == null) && (args2.Count == 1))
                // (let nil) => nil
                // (let {C}*), C for content
                return null;

            // examine params == 2
            if (args2.Count >= 2) {
                // An empty binding list with a body, as in (let () a b), just runs the body in the
                // current context.
                if (args2.car == null)
                    return EvaluateSequence(args2.cdr as LispList, context);

                LispList varlist = args2.car as LispList;
                // (let ({var | (var [init-form])}*) declaration* form*)
                if (varlist == null) {
                    throw new LispException(context, "ERROR: let", 0, 0,
                        "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
                }
                Pairs newvars = new Pairs();

                object tmp;
                LispList tmplist;
                LispSymbol sym1;
                while (varlist != null) {
                    tmp = varlist.car;
                    tmplist = tmp as LispList;
                    // (var [init-form])
                    if (tmplist == null || tmplist.Count != 2) {
                        throw new LispException(context, "ERROR: let", 0, 0,
                            "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
                    }
                    sym1 = tmplist.car as LispSymbol;
                    if (sym1 == null) {
                        throw new LispException(context, "ERROR: let", 0, 0,
                            "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
                    }
                    // Init forms are evaluated in the outer context, so bindings are parallel: in
                    // (let ((x 2) (y x)) ...), y receives whatever x meant outside the let.
                    newvars[sym1.name] = SysEvaluate(tmplist[1], context);
                    varlist = varlist.cdr as LispList;
                } // while varlist

                // The body runs in a child context carrying the new variable frame; the current
                // dynamic stack is passed through unchanged.
                LispContext newContext = context.AddVarPairs(newvars, context.dynStack);

                return EvaluateSequence(args2.cdr as LispList, newContext);
            } else {
                throw new LispException(context, "ERROR: let", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
            }
        }

        // (flet ({function-definition}*) body-form*)
        // (flet ((square (x)
        // ))
        //     (square 4))  ; #<CLOSURE (FLET SQUARE) {9FE5A85}>
        // is possible now, however not good standard.
        public static object Flet(object args1, LispContext context) {
            // Defines local functions and runs the body with them visible. Each definition is
            // (name lambda-list body...), and the checks and empty cases mirror Let.
            LispList args2 = args1 as LispList;
            if (args2 == null) {
                throw new LispException(context, "ERROR: flet", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if ((args2.car == null) && (args2.Count == 1))
                // (flet nil) => nil
                // (flet {C}*), C for content
                return null;

            // examine params == 2
            if (args2.Count >= 2) {
                if (args2.car == null)
                    return EvaluateSequence(args2.cdr as LispList, context);

                LispList flist = args2.car as LispList;
                // (flet ({var | (var [init-form])}*) declaration* form*)
                if (flist == null) {
                    throw new LispException(context, "ERROR: flet", 0, 0,
                        "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
                }
                // not function-pairs, cannot call (funcall ...)
                FunctionPairs newfun = new FunctionPairs();

                object tmp;
                LispList tmplist;
                LispSymbol sym1;
                LispList paramlist;
                string[] s;
                string restparam;
                // should haven't docstring & declare
                while (flist != null) {
                    tmp = flist.car;
                    tmplist = tmp as LispList;
                    // function-definition ::= (name parameter-list . body)
                    if (tmplist == null || tmplist.Count < 3) {
                        throw new LispException(context, "ERROR: flet", 0, 0,
                            "INCORRECT FUNCTION LIST:" + context.symbols.print.Text(args2));
                    }
                    sym1 = tmplist.car as LispSymbol;
                    if (sym1 == null) {
                        throw new LispException(context, "ERROR: flet", 0, 0,
                            "INCORRECT FNCTION LIST:" + context.symbols.print.Text(args2));
                    }

                    // paramlist.car is handed to ProcessDefunParams, which fills s and restparam.
                    // These, together with the body paramlist.cdr, go into the FunctionValue.
                    paramlist = tmplist.cdr as LispList;
                    // paramlist.car is the lambda list and paramlist.cdr is the body.
                    ProcessDefunParams("lambda", paramlist.car as LispList, out s, out restparam,
                        context); // (square (x))
                    // Each function is given the outer context rather than newContext, so it is
                    // created apart from the frame being built here; Labels does the opposite.
                    newfun[sym1.name] =
                        new FunctionValue(sym1.name, s, restparam, false, paramlist.cdr as LispList,
                            context);
                    flist = flist.cdr as LispList;
                } // while flist

                // The body runs in a child context holding the new function frame.
                LispContext newContext = context.AddFunctionPairs(newfun, context.dynStack);

                // clisp non allow macro call in flet
                return EvaluateSequence(args2.cdr as LispList, newContext);
            } else {
                throw new LispException(context, "ERROR: flet", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
            }
        }

        // (labels ((fact (n) ...)) body-form*)
        // clisp:
        // [5]> (labels ((rec (x)))
        //       )
        // *** - FIRST operand of FUNLET should be a CONS
        // [8]> (labels (x)
        //       )
        // *** - LABELS: (X) is not of the form (NAME LAMBDA-LIST . BODY)
        // [13]> (labels (nil)
        //       )
        // *** - (NIL NIL) is not of the form (NAME LAMBDA-LIST . BODY)
        public static object Labels(object args1, LispContext context) {
            // Same structure and checks as Flet. The difference is that the child context is made
            // first, and every local function is created with that child context.
            LispList args2 = args1 as LispList;
            if (args2 == null) {
                throw new LispException(context, "ERROR: labels", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if ((args2.car == null) && (args2.Count == 1))
                // (labels nil) => nil
                // (labels {C}*), C for content
                return null;

            // examine params == 2
            if (args2.Count >= 2) {
                if (args2.car == null)
                    return EvaluateSequence(args2.cdr as LispList, context);

                LispList flist = args2.car as LispList;
                // (labels ({var | (var [init-form])}*) declaration* form*)
                if (flist == null) {
                    throw new LispException(context, "ERROR: labels", 0, 0,
                        "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
                }
                // not function-pairs, cannot call (funcall ...)
                FunctionPairs newfun = new FunctionPairs();
                // The child context is built before any definition is added and refers to newfun,
                // which the loop below then fills in.
                LispContext newContext = context.AddFunctionPairs(newfun, context.dynStack);

                object tmp;
                LispList tmplist;
                LispSymbol sym1;
                LispList paramlist;
                string[] s;
                string restparam;
                // should haven't docstring & declare
                while (flist != null) {
                    tmp = flist.car;
                    tmplist = tmp as LispList;
                    // function-definition ::= (name parameter-list . body)
                    if (tmplist == null || tmplist.Count < 3) {
                        throw new LispException(context, "ERROR: labels", 0, 0,
                            "INCORRECT FUNCTION LIST:" + context.symbols.print.Text(args2));
                    }
                    sym1 = tmplist.car as LispSymbol;
                    if (sym1 == null) {
                        throw new LispException(context, "ERROR: labels", 0, 0,
                            "INCORRECT FNCTION LIST:" + context.symbols.print.Text(args2));
                    }

                    paramlist = tmplist.cdr as LispList;
                    ProcessDefunParams("lambda", paramlist.car as LispList, out s, out restparam,
                        context); // (square (x))
                    // Each FunctionValue receives newContext, the context that holds this labels
                    // frame, which sets it apart from Flet.
                    newfun[sym1.name] = new FunctionValue(sym1.name, s, restparam, false,
                        paramlist.cdr as LispList, newContext);
                    flist = flist.cdr as LispList;
                } // while flist

                return EvaluateSequence(args2.cdr as LispList, newContext);
            } else {
                throw new LispException(context, "ERROR: labels", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
            }
        }

        // (dynamic-let ({var | (var [init-form])}*) form*)
        // (dynamic-let ((x 2) (y 3)) (+ x y))
        public static object Dynamic_Let(object args1, LispContext context) {
            // Same validation as Let, but the new bindings go into a dynamic frame through
            // AddDynVarPair instead of a lexical one.
            LispList args2 = args1 as LispList;
            if (args2 == null) {
                throw new LispException(context, "ERROR: dynamic-let", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if ((args2.car == null) && (args2.Count == 1))
                // (dynamic-let nil) => nil
                // (dynamic-let {C}*), C for content
                return null;

            // examine params == 2
            if (args2.Count >= 2) {
                if (args2.car == null)
                    return EvaluateSequence(args2.cdr as LispList, context);

                LispList varlist = args2.car as LispList;
                // (dynamic-let ({var | (var [init-form])}*) declaration* form*)
                if (varlist == null) {
                    throw new LispException(context, "ERROR: dynamic-let", 0, 0,
                        "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
                }
                Pairs newvars = new Pairs();
                // The dynamic frame is attached before the loop, yet the init forms below still
                // use the outer context, so bindings stay parallel as in Let.
                LispContext newContext = context.AddDynVarPair(newvars);
                object tmp;
                LispList tmplist;
                LispSymbol sym1;
                object tmp1;
                while (varlist != null) {
                    tmp = varlist.car;
                    tmplist = tmp as LispList;
                    // (var [init-form])
                    if (tmplist == null || tmplist.Count != 2) {
                        throw new LispException(context, "ERROR: dynamic-let", 0, 0,
                            "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
                    }
                    sym1 = tmplist.car as LispSymbol;
                    if (sym1 == null) {
                        throw new LispException(context, "ERROR: dynamic-let", 0, 0,
                            "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
                    }
                    // Evaluated in context, not newContext, so an init form cannot refer to a
                    // variable bound earlier in this same dynamic-let.
                    tmp1 = SysEvaluate(tmplist[1], context);
                    newvars[sym1.name] = tmp1;
                    varlist = varlist.cdr as LispList;
                } // while varlist

                // Only the body runs under the context that has the dynamic frame.
                return EvaluateSequence(args2.cdr as LispList, newContext);
            } else {
                throw new LispException(context, "ERROR: dynamic-let", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
            }
        }

        // (Let* ({var | (var [init-form])}*) form*)
        // (let* ((x 2) (y x)) (+ x y))
        public static object Let_Star(object args1, LispContext context) {
            // Same validation as Let. The difference is that the variable frame is attached before
            // the bindings are evaluated, and each init form runs in the child context.
            LispList args2 = args1 as LispList;
            if (args2 == null) {
                throw new LispException(context, "ERROR: let*", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            if ((args2.car == null) && (args2.Count == 1))
                // (let* nil) => nil
                // (let* {C}*), C for content
                return null;

            // examine params == 2
            if (args2.Count >= 2) {
                if (args2.car == null)
                    return EvaluateSequence(args2.cdr as LispList, context);

                LispList varlist = args2.car as LispList;
                // (let* ({var | (var [init-form])}*) declaration* form*)
                if (varlist == null) {
                    throw new LispException(context, "ERROR: let*", 0, 0,
                        "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
                }
                Pairs newvars = new Pairs();
                // newvars is handed to AddVarPairs while still empty and is filled in the loop
                // that follows.
                LispContext newContext = context.AddVarPairs(newvars, context.dynStack);
                object tmp;
                LispList tmplist;
                LispSymbol sym1;
                object tmp1;
                while (varlist != null) {
                    tmp = varlist.car;
                    tmplist = tmp as LispList;
                    // (var [init-form])
                    if (tmplist == null || tmplist.Count != 2) {
                        throw new LispException(context, "ERROR: let*", 0, 0,
                            "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
                    }
                    sym1 = tmplist.car as LispSymbol;
                    if (sym1 == null) {
                        throw new LispException(context, "ERROR: let*", 0, 0,
                            "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
                    }
                    // The init form is evaluated in newContext rather than context, which is what
                    // distinguishes this from Let, e.g. for (let* ((x 2) (y x)) ...).
                    tmp1 = SysEvaluate(tmplist[1], newContext);
                    newvars[sym1.name] = tmp1;
                    varlist = varlist.cdr as LispList;
                } // while varlist

                return EvaluateSequence(args2.cdr as LispList, newContext);
            } else {
                throw new LispException(context, "ERROR: let*", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args2));
            }
        }

        public static object Progn(object args1, LispContext context) {
            LispList larglist = args1 as LispList;

            // (progn) return nil
            if (larglist == null)
                // allow (let () (princ 1) (princ 2) ())
                return null;

            // A non-empty progn evaluates its forms in order through EvaluateSequence and returns
            // that result.
            return EvaluateSequence(larglist, context);
        }

        // (block name {form}*)
        // (block test (return-from test 200))  => 200
        // return test , clisp[4]> (return) => Error: RETURN is only allowed inside DOTIMES, DOLIST or LOOP
        public static object Block(object args1, LispContext context) {
            // Runs its body inside a try so that a return-from naming this block ends it early
            // with the carried value.
            LispList larglist = args1 as LispList;
            if (larglist == null) {
                throw new LispException(context, "ERROR: block", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            // The block name is taken literally, not evaluated, and must be a symbol.
            LispSymbol sym = larglist.car as LispSymbol;
            if (sym == null) {
                throw new LispException(context, "ERROR: block", 0, 0,
                    "THE FIRST PARAMETER SHOULD BE A SYMBOL:" + context.symbols.print.Text(larglist));
            }
            LispList larg = larglist.cdr as LispList;
            try {
                // A block with no body forms passes a null list to EvaluateSequence.
                object result = EvaluateSequence(larg, context);
                return result;
            } catch (BlockTag tag) {
                // Tags are matched by name string. When blocks with the same name are nested, the
                // innermost one handles the tag, and a tag for another name is rethrown so outer
                // blocks can match it.
                if (tag.Message == sym.name) {
                    return tag.val;
                } else {
                    throw tag;
                }
            }
        }

        // (return-from name {result}*)
        // only return {result}* to block name
        public static object Return_From(object args1, LispContext context) {
            LispList larglist = args1 as LispList;
            // Exactly a name and one value form are required, so (return-from name) without a
            // value is rejected.
            if (larglist == null || larglist.Count != 2) {
                throw new LispException(context, "ERROR: return-from", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.Text(larglist));
            }
            LispSymbol sym = larglist.car as LispSymbol;
            if (sym == null) {
                throw new LispException(context, "ERROR: return-from", 0, 0,
                    "THE FIRST PARAMETER SHOULD BE A SYMBOL:" + context.symbols.print.Text(larglist));
            }
            // The name is used literally, while the value form is evaluated before the tag is
            // raised.
            object retval = SysEvaluate(larglist[1], context);
            // The BlockTag unwinds through any intervening C# frames until a Block whose name
            // equals sym.name catches it. Block compares that name against tag.Message.
            throw new BlockTag(sym.name, retval);
        }

        // (catch tag {form}*)
        // (catch 'tag {form}*)
        public static object Catch(object args1, LispContext context) {
            LispList larglist = args1 as LispList;
            if (larglist == null) {
                throw new LispException(context, "ERROR: catch", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            // Unlike Block, the tag form is evaluated, so (catch 'done ...) needs the quote, and
            // the evaluated value must be a symbol.
            LispSymbol sym = SysEvaluate(larglist.car, context) as LispSymbol;
            if (sym == null) {
                throw new LispException(context, "ERROR: catch", 0, 0,
                    "THE FIRST PARAMETER SHOULD BE A SYMBOL:" + context.symbols.print.Text(larglist));
            }
            LispList larg = larglist.cdr as LispList;
            object result = null;
            try {
                result = EvaluateSequence(larg, context);
            } catch (CatchTag tag) {
                // A CatchTag with the same name ends the catch with the thrown value; any other
                // name is rethrown to outer catches.
                if (tag.Message == sym.name) {
                    return tag.val;
                } else {
                    throw tag;
                }
            }
            return result;
        }

        // (throw tag result)
        public static object Throw(object args1, LispContext context) {
            LispList larglist = args1 as LispList;
            if (larglist == null || larglist.Count != 2) {
                throw new LispException(context, "ERROR: throw", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.Text(larglist));
            }
            // The tag form and then the value form are both evaluated, and the tag must evaluate
            // to a symbol so that its name can be matched by Catch.
            LispSymbol sym = SysEvaluate(larglist.car, context) as LispSymbol;
            if (sym == null) {
                throw new LispException(context, "ERROR: throw", 0, 0,
                    "THE FIRST PARAMETER SHOULD BE A SYMBOL:" + context.symbols.print.Text(larglist));
            }
            object retval = SysEvaluate(larglist[1], context);
            // Carries the symbol's name and the value up the stack as a CatchTag exception.
            throw new CatchTag(sym.name, retval);
        }

        // (listp x)
        // Nlisp: (consp? '(1 2))
        public static object Listp(object args1, LispContext context) {
            LispList larglist = args1 as LispList;
            if (larglist == null) {
                // check: the code format is wrong.
                throw new LispException(context, "ERROR: listp", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            // (listp '(1 2))
            if (larglist.Count == 1) {
                object obj1 = SysEvaluate(larglist.car, context);
                // Nil counts as a list, so (listp nil) is true.
                if (obj1 == null)
                    return TrueSymbol;
                // The exact runtime type is compared, so only LispList itself is counted and not a
                // subclass. Non-list values yield nil.
                if (obj1.GetType() == typeof(LispList))
                    return TrueSymbol;
                else
                    return null;
            } else // ==0 || ==2....
            {
                throw new LispException(context, "ERROR: listp", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(larglist));
            }
        }

        public static object Consp(object args1, LispContext context) {
            LispList larglist = args1 as LispList;
            if (larglist == null) {
                // check: the code format is wrong.
                throw new LispException(context, "ERROR: consp", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            // (consp '(1 2))
            if (larglist.Count == 1) {
                object obj1 = SysEvaluate(larglist.car, context);
                // Nil is not a cons, which is the one place where this differs from Listp.
                if (obj1 == null)
                    return null;
                if (obj1.GetType() == typeof(LispList))
                    return TrueSymbol;
                else
                    return null;
            } else // ==0 || ==2....
            {
                throw new LispException(context, "ERROR: consp", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(larglist));
            }
        }

        public static object Null(object args1, LispContext context) {
            LispList larglist = args1 as LispList;
            if (larglist == null) {
                // check: the code format is wrong.
                throw new LispException(context, "ERROR: consp", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            // (null '(1 2))
            if (larglist.Count == 1) {
                // True only when the argument evaluates to nil; every non-nil value, including an
                // empty string or zero, gives nil.
                object obj1 = SysEvaluate(larglist.car, context);
                if (obj1 == null)
                    return TrueSymbol;
                else
                    return null;
            } else // ==0 || ==2....
            {
                throw new LispException(context, "ERROR: consp", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(larglist));
            }
        }

        // (numberp x)
        public static object Numberp(object args1, LispContext context) {
            LispList larglist = args1 as LispList;
            if (larglist == null) {
                // check: the code format is wrong.
                throw new LispException(context, "ERROR: numberp", 0, 0,
                    "INCORRECT NUMBER OF ARGUMENTS:0");
            }
            // (numberp '(1 2))
            if (larglist.Count == 1) {
                // Nil is not a number.
                object obj1 = SysEvaluate(larglist.car, context);
                if (obj1 == null)
                    return null;
                // integer
                if (obj1.GetType() == typeof(long))
                    return TrueSymbol;
                // Only boxed long and double values count as numbers; any other numeric CLR type,
                // such as a boxed int, gives nil.
                if (obj1.GetType() == typeof(double))
                    return TrueSymbol;
                else
                    return null;
            } else // ==0 || ==2....
            {
                throw new LispException(context, "ERROR: numberp", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(larglist));
            }
        }


    } // class SystemSymbols
} // Namespace
