/*
 * Implements a batch of Lisp built-ins: reading a number from a string, numeric conversion, type
 * predicates for numbers, strings, symbols, functions, vectors and arrays, short-circuiting
 * or/and, and indexed element access. Each method receives its raw argument list as a LispList
 * together with the LispContext, and passes each argument form through SysEvaluate itself, one at
 * a time and only when needed. Predicates answer with TrueSymbol for true and null for false, so
 * their results can be used directly as Lisp booleans. Errors are raised as LispException values
 * tagged with the operator name and the printed argument forms, built from context.symbols.print.
 */
using System;
using System.Collections.Generic;
using PrimeLisp_DLL;

namespace PrimeLisp {
    public partial class SystemSymbols {
        /// <summary>
        /// Takes exactly one argument whose value must be a LispString and returns a boxed long or
        /// double. The string is lowercased and trimmed before any branch runs, so "  #XFF "
        /// becomes "#xff" and yields 255L. An empty argument list, a non-string value, a string
        /// that does not parse, or more than one argument each end in a LispException.
        /// </summary>
        public static object Parse_Number(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: parse-number", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            // A null cdr means the list holds exactly one element; any longer list skips this
            // block and reaches the final throw.
            if (args.cdr == null) {
                object val = SysEvaluate(args.car,context);
                LispString lstr = val as LispString;
                if (lstr == null)
                    throw new LispException(context, "ERROR: parse-number", 0, 0, "ARGUMENT IS NOT A STRING:" + context.symbols.print.Text(args.car) +
                        " VALUE:"+context.symbols.print.Text(val));
                // Lowercasing here means the prefix tests below only need the lowercase forms, and
                // "1.5E3" is seen as "1.5e3".
                string str = lstr.ToString().ToLower().Trim();
                // A lone sign is rejected up front with the same message the parse branches
                // produce.
                if (str == "+" || str == "-")
                    throw new LispException(context, "ERROR: parse-number", 0, 0, "INCORRECT NUMBER REPRESENTATION:"+context.symbols.print.Text(args.car)+
                        " VALUE:"+str);
                // These two strings are rejected explicitly before any branch is tried, with the
                // same error text as a failed parse.
                if (str == "1+" || str == "1-") 
                    throw new LispException(context, "ERROR: parse-number", 0, 0, "INCORRECT NUMBER REPRESENTATION:"+context.symbols.print.Text(args.car)+
                        " VALUE:"+str);
                object ret;
                // Radix prefixes take precedence over the decimal and float tests, so "#b101" is
                // read as binary 5 and never reaches the '.'/'e' check.
                if (str.StartsWith("#x")) {
                    try {
                        // With base 16, Convert.ToInt64 reads the digits as a 64-bit
                        // two's-complement pattern, so "#xffffffffffffffff" gives -1L, while more
                        // than 16 hex digits overflows and is reported as an incorrect
                        // representation.
                        ret = Convert.ToInt64(str.Substring(2),16);
                    }
                    catch {
                        // Every conversion failure (format, overflow or argument errors) collapses
                        // into one Lisp error that shows both the original form and the
                        // lowercased, trimmed text.
                        throw new LispException(context, "ERROR: parse-number", 0, 0, "INCORRECT NUMBER REPRESENTATION:"+context.symbols.print.Text(args.car)+
                        " VALUE:"+str);
                    }
                }
                else if (str.StartsWith("#o")) {
                    try {
                        // Octal digits beyond 0-7 make Convert throw, which the catch turns into
                        // the Lisp error; for example "#o17" gives 15L and "#o19" fails.
                        ret = Convert.ToInt64(str.Substring(2),8);
                    }
                    catch {
                        throw new LispException(context, "ERROR: parse-number", 0, 0, "INCORRECT NUMBER REPRESENTATION:"+context.symbols.print.Text(args.car)+
                        " VALUE:"+str);
                    }
                }
                else if (str.StartsWith("#b")) {
                    try {
                        // Binary example: "#b1010" gives 10L; any digit other than 0 or 1 fails.
                        ret = Convert.ToInt64(str.Substring(2),2);
                    }
                    catch {
                        throw new LispException(context, "ERROR: parse-number", 0, 0, "INCORRECT NUMBER REPRESENTATION:"+context.symbols.print.Text(args.car)+
                        " VALUE:"+str);
                    }
                }
                else if (str.IndexOf('.') != -1 || str.IndexOf('e') != -1 || str.IndexOf('E') != -1) {
                    try {
                        // '.' is the decimal point whatever the machine's culture.
                        ret = Double.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
                    } catch {
                        // Text such as "1.2.3" or "e" reaches Double.Parse, throws, and is
                        // reported here.
                        throw new LispException(context, "ERROR: parse-number", 0, 0, "INCORRECT NUMBER REPRESENTATION:"+context.symbols.print.Text(args.car)+
                        " VALUE:"+str);
                    }
                }
                else {
                    try {
                        // Plain integers end up here, for example "-42" gives -42L; an empty
                        // string after trimming, or a value outside the long range such as
                        // "99999999999999999999", throws and becomes a Lisp error.
                        ret = Int64.Parse(str);
                    }
                    catch {
                        throw new LispException(context, "ERROR: parse-number", 0, 0, "INCORRECT NUMBER REPRESENTATION:"+context.symbols.print.Text(args.car)+
                        " VALUE:"+str);
                    }

               }
                // The result is a boxed long from the radix and integer branches or a boxed double
                // from the float branch, which lets integerp and floatp tell them apart by exact
                // type.
                return ret;

                     
            }
            throw new LispException(context, "ERROR: parse-number", 0, 0, "INCORRECT ARGUMENTS:"+context.symbols.print.Text(args));
        }

        /// <summary>
        /// Answers TrueSymbol only when the single argument's value has the exact runtime type
        /// Double, so a boxed long such as 3 gives null even though it is numeric.
        /// </summary>
        public static object Floatp(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: floatp", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                // A null value (nil) is not a float; checking it first also keeps GetType from
                // being called on null.
                if (val == null)
                    return null;
                if (val.GetType() == typeof(Double)) {
                    return TrueSymbol;
                }
                else
                    return null;
            }
            throw new LispException(context, "ERROR: floatp", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Returns the single argument's value as a double; the conversion and its error handling
        /// are left to ConvertToDouble, which receives the operator name and the original form.
        /// </summary>
        public static object Float(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: float", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                double ret = ConvertToDouble("float", args.car,val,context);
                return ret;
            }
            throw new LispException(context, "ERROR: float", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Converts the single argument to a long through Number.LongValue.
        /// </summary>
        public static object Integer(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: integer", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                // The try covers the SysEvaluate call as well, so any exception raised while the
                // argument form is being evaluated is also replaced by the generic "INCORRECT
                // ARGUMENTS" error of integer.
                try {
                    long ret = PrimeLisp_DLL.Number.LongValue(SysEvaluate(args.car,context));
                    return ret;
                }
                catch {}
            }            
            throw new LispException(context, "ERROR: integer", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// True only for a value whose exact runtime type is Int64, the type parse-number and
        /// integer produce; a double such as 2.0 gives null.
        /// </summary>
        public static object Integerp(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: integerp", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                if (val == null)
                    return null;
                if (val.GetType() == typeof(Int64)) {
                    return TrueSymbol;
                }
                else
                    return null;
            }
            throw new LispException(context, "ERROR: integerp", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Unlike the other predicates here, a null value answers TrueSymbol, so nil counts as a
        /// symbol; otherwise the value must be exactly a LispSymbol.
        /// </summary>
        public static object Symbolp(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: symbolp", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                if (val == null)
                    return TrueSymbol;
                if (val.GetType() == typeof(LispSymbol)) {
                    return TrueSymbol;
                }
                else
                    return null;
            }
            throw new LispException(context, "ERROR: symbolp", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// True only for a boxed char value.
        /// </summary>
        public static object Characterp(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: characterp", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                if (val == null)
                    return null;
                if (val.GetType() == typeof(char)) {
                    return TrueSymbol;
                }
                else
                    return null;
            }
            throw new LispException(context, "ERROR: characterp", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Exact type test: only an object whose runtime type is LispString itself counts, not an
        /// instance of a derived type.
        /// </summary>
        public static object Stringp(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: stringp", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                if (val == null)
                    return null;
                if (val.GetType() == typeof(LispString)) {
                    return TrueSymbol;
                }
                else
                    return null;
            }
            throw new LispException(context, "ERROR: stringp", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Recognises several callable shapes by exact runtime type, then falls back to a
        /// list-shaped lambda test.
        /// </summary>
        public static object Functionp(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: functionp", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                if (val == null)
                    return null;
                Type t = val.GetType();
                if (t == typeof(FunctionValue)) 
                    return TrueSymbol;
                if (t == typeof(StandardForm))
                    return TrueSymbol;
                if (t == typeof(SortedCollection<MethodValue>))
                    return TrueSymbol;
                if (t == typeof(StandardMethod))
                    return TrueSymbol;
                // Matches objects whose type derives directly from MethodInfo, the usual case for
                // reflected .NET methods; a type further down that hierarchy would not match.
                if (t.BaseType == typeof(System.Reflection.MethodInfo))
                    return TrueSymbol;
                // A list is treated as a function only when it has at least two elements, which
                // also guarantees that sub[1] exists below.
                LispList sub = val as LispList;
                if (sub == null || sub.cdr == null)
                    return null;
                LispSymbol name = sub.car as LispSymbol;
                if (name == null)
                    return null;
                object cond = sub[1];
                // Only lists headed by the symbol named "lambda" qualify, and only when their
                // second element is null (an empty parameter list) or a list; (lambda (x) x)
                // answers true while (lambda x) answers null.
                if (name.name == "lambda") {
                    if (cond == null || cond is LispList)
                        return TrueSymbol;
                }
                return null;
            }
            throw new LispException(context, "ERROR: functionp", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Evaluates the single argument and lets ForeignFunction_Test decide, with BoolTest
        /// turning the helper's result into the Lisp answer.
        /// </summary>
        public static object Foreign_Function_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: foreign-function-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                return BoolTest(PrimeLisp.SystemSymbols.ForeignFunction_Test(val));
            }
            // This group of helper-backed predicates prints the offending arguments with TextElems
            // rather than Text.
            throw new LispException(context, "ERROR: foreign-function-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args));
        }

        /// <summary>
        /// Same pattern as foreign-function-p, delegating to ForeignClass_Test.
        /// </summary>
        public static object Foreign_Class_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: foreign-class-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                return BoolTest(PrimeLisp.SystemSymbols.ForeignClass_Test(val));
            }
            throw new LispException(context, "ERROR: foreign-class-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args));
        }

        /// <summary>
        /// Delegates to UserFunction_Test on the evaluated argument.
        /// </summary>
        public static object User_Function_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: user-function-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                return BoolTest(PrimeLisp.SystemSymbols.UserFunction_Test(val));
            }
            throw new LispException(context, "ERROR: user-function-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args));
        }

        /// <summary>
        /// Delegates to UserMacro_Test on the evaluated argument.
        /// </summary>
        public static object User_Macro_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: user-macro-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                return BoolTest(PrimeLisp.SystemSymbols.UserMacro_Test(val));
            }
            throw new LispException(context, "ERROR: user-macro-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args));
        }

        /// <summary>
        /// Delegates to SystemForm_Test on the evaluated argument.
        /// </summary>
        public static object System_Form_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: system-form-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                return BoolTest(PrimeLisp.SystemSymbols.SystemForm_Test(val));
            }
            throw new LispException(context, "ERROR: system-form-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args));
        }

        /// <summary>
        /// A user generic function is recognised purely by the runtime type
        /// SortedCollection&lt;MethodValue&gt;, the same type functionp also accepts.
        /// </summary>
        public static object User_Generic_Function_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: user-generic-function-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                if (val == null)
                    return null;
                Type t = val.GetType();
                if (t == typeof(SortedCollection<MethodValue>))
                    return TrueSymbol;
                return null;
            }
            throw new LispException(context, "ERROR: user-generic-function-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Returns null for nil itself and otherwise leaves the decision to
        /// SystemGenericFunction_Test through BoolTest.
        /// </summary>
        public static object System_Generic_Function_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: system-generic-function-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                if (val == null)
                    return null;
                return BoolTest(PrimeLisp.SystemSymbols.SystemGenericFunction_Test(val));
                
            }
            throw new LispException(context, "ERROR: system-generic-function-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Exact type comparison with object[] matches only one-dimensional object arrays; a
        /// LispString[] or a multi-dimensional object array answers null.
        /// </summary>
        public static object General_Vector_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: general-vector-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                if (val == null)
                    return null;
                if (val.GetType() ==typeof(object[]))
                    return TrueSymbol;
                return null;
                
            }
            throw new LispException(context, "ERROR: general-vector-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// True only for a one-dimensional LispString[]; string arrays of higher rank are covered
        /// by string-array*-p.
        /// </summary>
        public static object String_Vector_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: string-vector-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                if (val == null)
                    return null;
                if (val.GetType() ==typeof(LispString[]))
                    return TrueSymbol;
                return null;
                
            }
            throw new LispException(context, "ERROR: string-vector-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// True only for a one-dimensional Int64[], so a long[,] answers null here.
        /// </summary>
        public static object Integer_Vector_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: integer-vector-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                if (val == null)
                    return null;
                if (val.GetType() ==typeof(Int64[]))
                    return TrueSymbol;
                return null;
                
            }
            throw new LispException(context, "ERROR: integer-vector-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// True only for a one-dimensional Double[].
        /// </summary>
        public static object Float_Vector_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: float-vector-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                if (val == null)
                    return null;
                if (val.GetType() ==typeof(Double[]))
                    return TrueSymbol;
                return null;
                
            }
            throw new LispException(context, "ERROR: float-vector-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Delegates to BasicVector_Test on the evaluated argument.
        /// </summary>
        public static object Basic_Vector_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: basic-vector-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                return BoolTest(PrimeLisp.SystemSymbols.BasicVector_Test(val));
            }
            throw new LispException(context, "ERROR: basic-vector-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Delegates to BasicArray_Test on the evaluated argument.
        /// </summary>
        public static object Basic_Array_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: basic-array-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                return BoolTest(PrimeLisp.SystemSymbols.BasicArray_Test(val));
            }
            throw new LispException(context, "ERROR: basic-array-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }
        /// <summary>
        /// Delegates to BasicArray_Star_Test on the evaluated argument.
        /// </summary>
        public static object Basic_Array_Star_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: basic-array*-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                return BoolTest(PrimeLisp.SystemSymbols.BasicArray_Star_Test(val));
            }
            throw new LispException(context, "ERROR: basic-array*-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }
        /// <summary>
        /// Delegates to GeneralArray_Test on the evaluated argument.
        /// </summary>
        public static object General_Array_Star_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: general-array*-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                return BoolTest(PrimeLisp.SystemSymbols.GeneralArray_Test(val));
            }
            throw new LispException(context, "ERROR: general-array*-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }
        /// <summary>
        /// Recognises multi-dimensional arrays whose element type name contains "String".
        /// </summary>
        public static object String_Array_Star_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: string-array*-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                if (val == null)
                    return null;
                // Every .NET array type has Array as its BaseType, so the first test accepts any
                // array; the element type is then picked by a substring of the type's full name,
                // so "System.String[,]" and a LispString[,] both contain "String".
                if (val.GetType().BaseType == typeof(Array) && val.GetType().ToString().IndexOf("String") != -1) {
                    Array arr = val as Array;
                    // Rank above one is required, so a one-dimensional string array answers null
                    // here and is left to string-vector-p.
                    if (arr.Rank > 1)
                        return TrueSymbol;
                }
                return null;
                
            }
            throw new LispException(context, "ERROR: string-array*-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }
        public static object Float_Array_Star_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: float-array*-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                if (val == null)
                    return null;
                // For example a double[2,3] has the type name "System.Double[,]" and rank 2, so it
                // answers true, while a double[] of rank 1 answers null.
                if (val.GetType().BaseType == typeof(Array) && val.GetType().ToString().IndexOf("Double") != -1) {
                    Array arr = val as Array;
                    if (arr.Rank >1)
                        return TrueSymbol;
                }
                return null;
                
            }
            throw new LispException(context, "ERROR: float-array*-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }
        public static object Integer_Array_Star_P(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: integer-array*-p", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 1) {
                object val = SysEvaluate(args.car, context);
                if (val == null)
                    return null;
                // The name test looks for "Int64", so a long[,] ("System.Int64[,]") answers true
                // but an int[,] does not.
                if (val.GetType().BaseType == typeof(Array) && val.GetType().ToString().IndexOf("Int64") != -1) {
                    Array arr = val as Array;
                    if (arr.Rank >1)
                        return TrueSymbol;
                }
                return null;
                
            }
            throw new LispException(context, "ERROR: integer-array*-p", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Evaluates forms left to right and returns the first non-null value, leaving later forms
        /// unevaluated; (or) with no forms and a list of only nil values both give null.
        /// </summary>
        public static object Or(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                return null;
            object val = SysEvaluate(args.car, context);
            if (val != null)
                return val;
            // The first form is handled before the loop; the loop walks the rest of the list and
            // stops at the first cdr that is not a LispList.
            LispList arg = args.cdr as LispList;
            while (arg != null) {
                val = SysEvaluate(arg.car, context);
                if (val != null)
                    return val;
                arg = arg.cdr as LispList;
            }
            return null;
        }

        /// <summary>
        /// Evaluates forms left to right, returns null at the first null value without evaluating
        /// the rest, and otherwise returns the last value, so (and 1 2 3) gives 3.
        /// </summary>
        public static object And(object args1, LispContext context) {
            LispList args = args1 as LispList;
            // With no forms at all the result is TrueSymbol, the identity for and.
            if (args == null)
                return TrueSymbol;
            object val = SysEvaluate(args.car, context);
            if (val == null)
                return val;
            LispList arg = args.cdr as LispList;
            while (arg != null) {
                val = SysEvaluate(arg.car, context);
                if (val == null)
                    return null;
                arg = arg.cdr as LispList;
            }
            return val;
        }
        
        /// <summary>
        /// Takes a sequence and an index and reads one element from a LispString, a .NET array or a
        /// LispList, tried in that order.
        /// </summary>
        public static object Elt(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: elt", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2) {
                object str = SysEvaluate(args.car,context);
                // The index is computed outside the try, so an error raised while evaluating or
                // converting it is not replaced by the elt message.
                int pos = PrimeLisp_DLL.Number.IntValue(SysEvaluate(args[1], context));
                // Out-of-range indexes, and multi-dimensional arrays (GetValue with one index
                // throws for rank above one), throw inside the try and are rewrapped as a Lisp
                // error.
                try {
                    LispString lstr = str as LispString;
                    if (lstr != null)
                        return lstr[pos];
                    Array arr = str as Array;
                    if (arr != null)
                        return arr.GetValue(pos);
                    LispList a = str as LispList;
                    if (a != null)
                        return a[pos];
                } catch {
                    throw new LispException(context, "ERROR: elt", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                }
            }
            // Also reached when the sequence is none of the three supported kinds, or when the
            // argument count is not two.
            throw new LispException(context, "ERROR: elt", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Argument order is value, sequence, index: the value form is evaluated first, then the
        /// sequence, then the index, and the stored value is returned.
        /// </summary>
        public static object Set_Elt(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: set-elt", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            object obj = SysEvaluate(args.car, context);
            // From here args holds only the sequence and index forms, so error messages print
            // those two and not the value form.
            args = args.cdr as LispList;
            if (args != null && args.Count == 2) {
                object str = SysEvaluate(args.car,context);
                // As in elt, the index is converted outside the try block.
                int pos = PrimeLisp_DLL.Number.IntValue(SysEvaluate(args[1], context));
                try {
                    LispString lstr = str as LispString;
                    if (lstr != null) {
                        // The unboxing cast requires the value to be a boxed char; anything else
                        // throws InvalidCastException, which the catch turns into the set-elt
                        // error.
                        lstr[pos] = (char)obj;
                        return obj;
                    }
                    object[] arr = str as object[];
                    if (arr != null) {
                        arr[pos] = obj;
                        return obj;
                    }
                    LispList a = str as LispList;
                    if (a != null) {
                        a[pos] = obj;
                        return obj;
                    }
                    double[] d = str as double[];
                    if (d != null) {
                        // Numeric values are converted with Number.val before storing, so an
                        // integer value can be stored into a double vector; the original object,
                        // not the converted double, is returned.
                        d[pos] = PrimeLisp_DLL.Number.val(obj);
                        return obj;
                    }
                    long[] i = str as long[];
                    if (i != null) {
                        // Here the returned value is the long conversion of the value rather than
                        // the original object, so storing 2.0 into a long vector returns 2.
                        i[pos] = PrimeLisp_DLL.Number.LongValue(obj);
                        return PrimeLisp_DLL.Number.LongValue(obj);
                    }
                    LispString[] ls = str as LispString[];
                    if (ls != null) {
                        ls[pos] =obj as LispString;
                        return obj;
                    }
                } catch {
                    throw new LispException(context, "ERROR: set-elt", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                }
            }
            // Reached for unsupported sequence types and when there are not exactly a sequence and
            // an index after the value.
            throw new LispException(context, "ERROR: set-elt", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Dispatches on the number of arguments: one means a zero-dimensional array, two means a
        /// single index, more means one index per dimension.
        /// </summary>
        public static object Aref(object args1, LispContext context) {
            LispList args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: aref", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            int count = args.Count;
            if (count == 1) {
                // A single argument must be a ZeroDimArray; its only element is returned.
                ZeroDimArray a = SysEvaluate(args.car, context) as ZeroDimArray;
                if (a == null)
                    throw new LispException(context, "ERROR: aref", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                return a.elem;
            }
            else if (count == 2) {
                // With one index a LispString, any .NET array or a Crystal is accepted; none of
                // this is wrapped in a try, so a bad index propagates as the underlying .NET
                // exception.
                object lst = SysEvaluate(args.car, context);
                int pos = PrimeLisp_DLL.Number.IntValue(SysEvaluate(args[1], context));
                LispString lstr = lst as LispString;
                if (lstr != null)
                    return lstr[pos];
                Array arr = lst as Array;
                if (arr != null)
                    return arr.GetValue(pos);
                Crystal crys = lst as Crystal;
                if (crys != null)
                    return crys[pos];
                throw new LispException(context, "ERROR: aref", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
            }
            else {
                // Every form after the array is evaluated in order and collected as one
                // coordinate, so (aref a 1 2) builds the indices [1, 2].
                object lst = SysEvaluate(args.car, context);
                List<long> courd = new List<long>();
                LispList arg = args.cdr as LispList;
                while (arg != null) {
                    int pos1 = PrimeLisp_DLL.Number.IntValue(SysEvaluate(arg.car, context));
                    courd.Add(pos1);
                    arg = arg.cdr as LispList;
                }
                Array arr = lst as Array;
                if (arr != null)
                    return arr.GetValue(courd.ToArray());
                Crystal crys = lst as Crystal;
                // A Crystal receives the same coordinate array through its indexer.
                if (crys != null)
                    return crys[courd.ToArray()];
                // Reached when the evaluated first argument is neither an Array nor a Crystal.
                throw new LispException(context, "ERROR: aref", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
            }
        }
    }
    
}
