/*
 * Implements built-in Lisp functions for arithmetic, list mapping and reading from text streams,
 * each taking its raw argument list and the current LispContext. Every function first casts the
 * argument list to LispList, treating a null result as a call with no arguments, then checks the
 * argument count, passes each argument through SysEvaluate and converts it with the
 * PrimeLisp_DLL.Number helpers. Bad counts or values end in a LispException that carries the
 * function name and the printed arguments. The mapping functions share one scheme: they walk
 * several lists in step and refill a single reused argument list for each call. The two readers
 * share a lock on the class type and an end-of-file marker string.
 */
using System;

namespace PrimeLisp
{
	public partial class SystemSymbols
	{
        //====================================================================
        //arithmetic

        //double abs(double)
        public static object Abs(object args1, LispContext context)
        {
            // The as cast also gives null when the argument object is not a LispList, and a null
            // is reported as zero arguments; the same opening recurs in every function below.
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: abs", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            // A null cdr means the list holds exactly one argument; two or more arguments fall
            // through to the INCORRECT ARGUMENTS error at the end.
            if (args.cdr == null)
            {
                double arg1 = PrimeLisp_DLL.Number.val(SysEvaluate(args.car, context));
                // The absolute value goes back through Number.Convert, unlike Log and Exp below,
                // which return the raw double.
                return PrimeLisp_DLL.Number.Convert(Math.Abs(arg1));
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: absh", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//abs


        //double log(double)
        public static object Log(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: log", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            if (args.cdr == null)
            {
                double arg1 = PrimeLisp_DLL.Number.val(SysEvaluate(args.car, context));
                // The double from Math.Log is returned directly, boxed as object, with no
                // Number.Convert step.
                return Math.Log(arg1 );
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: log", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//logf


        //double exp(double)
        public static object Exp(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: exp", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            if (args.cdr == null)
            {
                double arg1 = PrimeLisp_DLL.Number.val(SysEvaluate(args.car, context));
                // As with Log, the raw double is returned, so (exp 0) yields the double 1.0.
                return Math.Exp(arg1 );
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: exp", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//expf


        //double sqrt(double)
        public static object Sqrt(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: sqrt", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            if (args.cdr == null)
            {
                double arg1 = PrimeLisp_DLL.Number.val(SysEvaluate(args.car, context));
                // Negative input is rejected before Math.Sqrt, which would otherwise give NaN; the
                // message prints the converted double, not the source expression.
                if ( arg1 < 0 )
                {
                    throw new PrimeLisp_DLL.LispException(context, "ERROR: sqrt", 0, 0, "NEGATIVE ARGUMENT:" + context.symbols.print.Text( (object)arg1 ));
                }
                return PrimeLisp_DLL.Number.Convert(Math.Sqrt(arg1 ));
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: sqrt", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//sqrt

        //double isqrt(double)
        public static object Isqrt(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: isqrt", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            if (args.cdr == null)
            {
                double arg1 = PrimeLisp_DLL.Number.val(SysEvaluate(args.car, context));
                // Unlike Sqrt, this error text prints the unevaluated argument list rather than
                // the number.
                if (arg1 < 0)
                    throw new PrimeLisp_DLL.LispException(context, "ERROR: isqrt", 0, 0, "ILLEGAL ARGUMENT:" + context.symbols.print.Text(args));
                // The cast to long truncates toward zero, so (isqrt 10) gives (long)3.162... = 3
                // and (isqrt 16) gives 4; the result is a boxed long, not passed through
                // Number.Convert.
                return (long)Math.Sqrt(arg1);
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: isqrt", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//isqrt


        //double expt(double,double)
        public static object Expt(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: expt", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            // Exactly two arguments are required, and both are evaluated, first then second,
            // before any range check on their values.
            if (args.Count == 2)
            {
                double arg1 = PrimeLisp_DLL.Number.val(SysEvaluate(args.car, context));
                double arg2 = PrimeLisp_DLL.Number.val(SysEvaluate(args[1], context));
                // A positive base uses exp(y * ln x); for example, (expt 2 3) computes exp(3 *
                // 0.693...), which is 8 up to floating-point rounding, and the result then goes
                // through Number.Convert.
                if (arg1 > 0)
                {
                    return PrimeLisp_DLL.Number.Convert(Math.Exp(arg2 * Math.Log(arg1 )));
                }
                // A zero base gives 1 for a zero exponent and 0 for a positive one.
                else if (arg1 == 0 && arg2 >= 0)
                {
                    return PrimeLisp_DLL.Number.Convert(Math.Pow(0, arg2));
                }
                else
                {
                    // For a negative base, or zero with a negative exponent, Even classifies the
                    // exponent. A result of 0 is rejected, and any other result multiplies
                    // |x| ^ y, so Even decides the sign.
                    int even = PrimeLisp_DLL.Number.Even(arg2);
                    if (even == 0)
                    {
                        throw new PrimeLisp_DLL.LispException(context, "ERROR: expt", 0, 0, "ILLEGAL ARGUMENTS:" + context.symbols.print.Text(args));
                    }
                    else
                    {
                        // The magnitude comes from -arg1, which is positive for a negative base,
                        // so a base of -2 with exponent 3 computes exp(3 * ln 2), about 8, and the
                        // sign is the value Even returned.
                        return PrimeLisp_DLL.Number.Convert(even * Math.Exp(arg2 * Math.Log(-arg1 )));
                    }
                }
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: expt", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//pow


        //reciprocal( x )
        public static object Reciprocal(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: reciprocal", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            if (args.cdr == null)
            {
                double arg1 = PrimeLisp_DLL.Number.val(SysEvaluate(args.car, context));
                // The division is done before the check so that double arithmetic flags bad input:
                // 1/0 gives infinity, a NaN input stays NaN, and a value so small that its
                // reciprocal overflows also gives infinity, and all of these are caught below.
                arg1 = 1.0 / arg1;
                if ( Double.IsNaN( arg1 ) || Double.IsInfinity( arg1 ) )
                {
                    throw new PrimeLisp_DLL.LispException(context, "ERROR: reciprocal", 0, 0, "DVISION BY ZERO:" + context.symbols.print.Text(args));
                }
                else
                {
                    // The double is returned as is, so (reciprocal 4) gives 0.25, with no
                    // Number.Convert step.
                    return arg1;
                }
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: reciprocal", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//reciprocal


        //div( x , y )
        public static object Div(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: div", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            if (args.Count == 2)
            {
                double arg1 = PrimeLisp_DLL.Number.val(SysEvaluate(args.car, context));
                double arg2 = PrimeLisp_DLL.Number.val(SysEvaluate(args[1], context));
                // The zero test uses the converted divisor, while the message prints the divisor's
                // source expression followed by a fixed VALUE:0.
                if (arg2 == 0)
                    throw new PrimeLisp_DLL.LispException(context, "ERROR: div", 0, 0, "DIVISION BY ZERO. ARGUMENT: " + context.symbols.print.Text(args[1]) + " VALUE:0");
                // Division rounds toward negative infinity, so (div 7 2) gives 3 and (div -7 2)
                // gives floor(-3.5) = -4; the result is a boxed long.
                return (long)Math.Floor( arg1 / arg2 );
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: div", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//div


        //mod( x , y )
        public static object Mod(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: mod", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            if (args.Count == 2)
            {
                double arg1 = PrimeLisp_DLL.Number.val(SysEvaluate(args.car, context));
                double arg2 = PrimeLisp_DLL.Number.val(SysEvaluate(args[1], context));
                if (arg2 == 0)
                    throw new PrimeLisp_DLL.LispException(context, "ERROR: mod", 0, 0, "DIVISION BY ZERO. ARGUMENT: " + context.symbols.print.Text(args[1]) + " VALUE:0");
                // This remainder matches Div's floor, so its sign follows the divisor: (mod -7 2)
                // = -7 - 2 * (-4) = 1, and (mod 7 -2) = 7 - (-2) * (-4) = -1. The floored quotient
                // is cast to long and then multiplied in double.
                return PrimeLisp_DLL.Number.Convert( arg1 - arg2 * (long)Math.Floor( arg1 / arg2 ) );
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: mod", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//mod

        //gcd( a, b )
        public static object Gcd(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: gcd", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            if (args.Count == 2)
            {
                // Both values go through LongValue, so gcd works on whole numbers, and the signs
                // are dropped before Number.gcd: (gcd -12 18) passes 12 and 18.
                long arg1 = PrimeLisp_DLL.Number.LongValue(SysEvaluate(args.car, context));
                long arg2 = PrimeLisp_DLL.Number.LongValue(SysEvaluate(args[1], context));
                return PrimeLisp_DLL.Number.gcd( Math.Abs( arg1 ), Math.Abs( arg2 ) );
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: gcd", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//gcd


        //最小公倍数を得る関数。
        public static object Lcm(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: lcm", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            if (args.Count == 2)
            {
                // Absolute values are taken up front, so (lcm -4 6) is computed from 4 and 6.
                long arg1 = Math.Abs(PrimeLisp_DLL.Number.LongValue(SysEvaluate(args.car, context)));
                long arg2 = Math.Abs(PrimeLisp_DLL.Number.LongValue(SysEvaluate(args[1], context)));
                // Answering the both-zero case here means gcd is never called with two zeros on
                // this path.
                if (arg1 == 0 && arg2 == 0)
                {
                    return 0L;
                }
                // Uses lcm = a / gcd(a, b) * b, e.g. lcm(4, 6) = 4 / 2 * 6 = 12. Dividing first
                // keeps the product within long whenever the lcm is.
                return arg1 / PrimeLisp_DLL.Number.gcd(arg1, arg2) * arg2;
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: lcm", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//lcm


        //round( x )
        public static object Round(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: round", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            if (args.cdr == null)
            {
                double arg1;
                // The four rounding functions use TryDoubleValue instead of Number.val, so a value
                // it cannot convert gets this function's own INCORRECT ARGUMENT error, and their
                // messages print with TextElems rather than Text.
                if ( ! PrimeLisp_DLL.Number.TryDoubleValue( out arg1, SysEvaluate(args.car, context)) )
                {
                    throw new PrimeLisp_DLL.LispException(context, "ERROR: round", 0, 0, "INCORRECT ARGUMENT:" + context.symbols.print.TextElems(args));
                }
                // Math.Round with no mode rounds halves to the even neighbour: (round 2.5) gives
                // 2, (round 3.5) gives 4 and (round -2.5) gives -2.
                return (long)Math.Round( arg1 );
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: round", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args));
        }//round


        //truncate( x )
        public static object Truncate(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: truncate", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            if (args.cdr == null)
            {
                double arg1;
                if (!PrimeLisp_DLL.Number.TryDoubleValue(out arg1, SysEvaluate(args.car, context)))
                {
                    throw new PrimeLisp_DLL.LispException(context, "ERROR: truncate", 0, 0, "INCORRECT ARGUMENT:" + context.symbols.print.TextElems(args));
                }
                // Truncation moves toward zero: 2.7 gives 2 and -2.7 gives -2.
                return (long)Math.Truncate( arg1 );
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: truncate", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args));
        }//trunc


        //ceiling( x )
        public static object Ceiling(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: ceiling", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            if (args.cdr == null)
            {
                double arg1;
                if (!PrimeLisp_DLL.Number.TryDoubleValue(out arg1, SysEvaluate(args.car, context)))
                {
                    throw new PrimeLisp_DLL.LispException(context, "ERROR: ceiling", 0, 0, "INCORRECT ARGUMENT:" + context.symbols.print.TextElems(args));
                }
                // Ceiling moves toward positive infinity: 2.1 gives 3 and -2.7 gives -2.
                return (long)Math.Ceiling( arg1 );
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: ceiling", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args));
        }//ceil


        //floor( x )
        public static object Floor(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: floor", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            if (args.cdr == null)
            {
                double arg1;
                if (!PrimeLisp_DLL.Number.TryDoubleValue(out arg1, SysEvaluate(args.car, context)))
                {
                    throw new PrimeLisp_DLL.LispException(context, "ERROR: floor", 0, 0, "INCORRECT ARGUMENT:" + context.symbols.print.TextElems(args));
                }
                // Floor moves toward negative infinity: 2.7 gives 2 and -2.1 gives -3, so it
                // differs from truncate only for negative non-integers.
                return (long)Math.Floor( arg1 );
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: floor", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args));
        }//floor

        //========================================================================
        //リスト関連
        //
        //(create-list n [ x ] )
        public static object Create_List(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: create-list", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            // One or two arguments are accepted: the length and an optional fill value, which
            // stays null when omitted.
            int n = args.Count;
            if ((n == 1) || (n == 2))
            {
                // The sign of the length is dropped, so (create-list -3 x) asks for the same three
                // elements as (create-list 3 x); the long is then narrowed to int for CreateList.
                long count = Math.Abs( PrimeLisp_DLL.Number.LongValue(SysEvaluate(args.car, context)) );
                object init = null;
                if (n == 2)
                {
                    init = SysEvaluate(args[1], context);
                }
                return PrimeLisp_DLL.LispList.CreateList((int)count, init);
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: create-list", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//create-list
		
        
        //(member object list)
        public static object Member(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: member", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            if (args.Count == 2)
            {
                object pattern = SysEvaluate(args.car, context);
                // A second argument that does not evaluate to a LispList becomes null through the
                // as cast and is passed to LispMember that way, with no error raised here.
                PrimeLisp_DLL.LispList list = SysEvaluate(args[1], context) as PrimeLisp_DLL.LispList;
                return LispMember(pattern, list);
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: member", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//member
		
        
        //(assoc item alist)
        public static object Assoc(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: assoc", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            if (args.Count == 2)
            {
                object key = SysEvaluate(args.car, context);
                // As in member, a non-list second value arrives as null; unlike member, the
                // context is passed on to LispAssoc as well.
                PrimeLisp_DLL.LispList alist = SysEvaluate(args[1], context) as PrimeLisp_DLL.LispList;
                return LispAssoc(key, alist, context);
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: assoc", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//assoc


        // (mapcar function list ... )
        public static object Mapcar(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: mapcar", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            int n = args.Count;
            if (n >= 2)
            {
                // The function form is evaluated before the lists, and each list argument is
                // evaluated once up front, left to right.
                object function = SysEvaluate(args.car, context);
                int m = n - 1;
                // This array holds one cursor per list argument, and each cursor is advanced on
                // its own as its elements are consumed; a non-list value becomes a null cursor and
                // ends the walk in the first round, before any call.
                PrimeLisp_DLL.LispList[] list = new PrimeLisp_DLL.LispList[m];
                for (int i = 0; i < m; i++)
                {
                    list[i] = SysEvaluate(args[i + 1], context) as PrimeLisp_DLL.LispList;
                }
                // largs is a single argument list of m cells, built once and reused for every
                // call. largselem gives direct access to each cell, so each round's elements are
                // stored into the cars without rebuilding the list, and every call sees only the
                // current round's values there.
                PrimeLisp_DLL.LispList largs = PrimeLisp_DLL.LispList.CreateList(m, null);
                PrimeLisp_DLL.LispList[] largselem = PrimeLisp_DLL.LispList.CreateElementPointers(largs);
                PrimeLisp_DLL.LispList newlist = null;
                while (true)
                {
                    // Each round takes the current element of every list in order, and the first
                    // exhausted list ends the loop, so the walk stops at the shortest list. For
                    // (mapcar f '(1 2 3) '(10 20)) the calls are (f 1 10) and (f 2 20), and the
                    // third round stops at the second list.
                    for (int i = 0; i < m; i++)
                    {
                        if (list[i] == null)
                        {
                            return Nrev(newlist);
                        }
                        largselem[i].car = list[i].car;
                        list[i] = list[i].cdr as PrimeLisp_DLL.LispList;
                    }
                    // Each result is consed onto the front of newlist, so newlist holds them with
                    // the latest call first until the Nrev call on exit; null results are kept as
                    // elements too.
                    newlist = new PrimeLisp_DLL.LispList(Call_Function("mapcar", function, context, largs), newlist);
            }
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: mapcar", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//mapcar


        // (mapc function list ... )
        public static object Mapc(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: mapc", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            int n = args.Count;
            if (n >= 2)
            {
                object function = SysEvaluate(args.car, context);
                int m = n - 1;
                PrimeLisp_DLL.LispList[] list = new PrimeLisp_DLL.LispList[m];
                for (int i = 0; i < m; i++)
                {
                    list[i] = SysEvaluate(args[i + 1], context) as PrimeLisp_DLL.LispList;
                }
                //top of the list returned.
                PrimeLisp_DLL.LispList retList = list[0];
                PrimeLisp_DLL.LispList largs = PrimeLisp_DLL.LispList.CreateList(m, null);
                PrimeLisp_DLL.LispList[] largselem = PrimeLisp_DLL.LispList.CreateElementPointers(largs);
                while (true)
                {
                    for (int i = 0; i < m; i++)
                    {
                        if (list[i] == null)
                        {
                            // retList was taken from list[0] before any advance, so this returns
                            // the first list argument itself, and the function's results are
                            // dropped.
                            return retList;
                        }
                        largselem[i].car = list[i].car;
                        list[i] = list[i].cdr as PrimeLisp_DLL.LispList;
                    }
                    // The call's value is ignored; the function runs once per round only for its
                    // effects.
                    Call_Function("mapc", function, context, largs);
                }
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: mapc", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//mapc


        // (mapcan function list ... )
        public static object Mapcan(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: mapcan", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            int n = args.Count;
            if (n >= 2)
            {
                object function = SysEvaluate(args.car, context);
                int m = n - 1;
                PrimeLisp_DLL.LispList[] list = new PrimeLisp_DLL.LispList[m];
                for (int i = 0; i < m; i++)
                {
                    list[i] = SysEvaluate(args[i + 1], context) as PrimeLisp_DLL.LispList;
                }
                PrimeLisp_DLL.LispList largs = PrimeLisp_DLL.LispList.CreateList(m, null);
                PrimeLisp_DLL.LispList[] largselem = PrimeLisp_DLL.LispList.CreateElementPointers(largs);
                PrimeLisp_DLL.LispList retadvance = null;
                PrimeLisp_DLL.LispList retlist = null;
                while (true)
                {
                    for (int i = 0; i < m; i++)
                    {
                        if (list[i] == null)
                        {
                            return retlist;
                        }
                        largselem[i].car = list[i].car;
                        list[i] = list[i].cdr as PrimeLisp_DLL.LispList;
                    }
                    // A result that is not a LispList, including null, becomes null through the as
                    // cast and is skipped, so it adds nothing to the output.
                    PrimeLisp_DLL.LispList result = Call_Function("mapcan", function, context, largs) as PrimeLisp_DLL.LispList;
                    if (result != null)
                    {
                        if (retlist == null)
                        {
                            retlist = result; retadvance = result;
                        }
                        else
                        {
                            // retadvance is moved to the newest result, so the next NconcAttach is
                            // given that latest piece rather than the head of retlist.
                            PrimeLisp_DLL.LispList.NconcAttach(retadvance, result);
                            retadvance = result;
                        }// retlist の後方に result を追加する。
                    }
                }
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: mapcan", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//mapcan


        // (mapcon function list ... )
        public static object Mapcon(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: mapcon", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            int n = args.Count;
            if (n >= 2)
            {
                object function = SysEvaluate(args.car, context);
                int m = n - 1;
                PrimeLisp_DLL.LispList[] list = new PrimeLisp_DLL.LispList[m];
                for (int i = 0; i < m; i++)
                {
                    list[i] = SysEvaluate(args[i + 1], context) as PrimeLisp_DLL.LispList;
                }
                PrimeLisp_DLL.LispList largs = PrimeLisp_DLL.LispList.CreateList(m, null);
                PrimeLisp_DLL.LispList[] largselem = PrimeLisp_DLL.LispList.CreateElementPointers(largs);
                PrimeLisp_DLL.LispList retadvance = null;
                PrimeLisp_DLL.LispList retlist = null;
                while (true)
                {
                    for (int i = 0; i < m; i++)
                    {
                        if (list[i] == null)
                        {
                            return retlist;
                        }
                        // Unlike mapcan, each cell receives the remaining list itself rather than
                        // its first element, so for '(1 2 3) the function sees (1 2 3), then (2
                        // 3), then (3).
                        largselem[i].car = list[i];
                        list[i] = list[i].cdr as PrimeLisp_DLL.LispList;
                    }
                    // Results are chained the same way as in mapcan, and non-list results are
                    // skipped.
                    PrimeLisp_DLL.LispList result = Call_Function("mapcon", function, context, largs) as PrimeLisp_DLL.LispList;
                    if (result != null)
                    {
                        if (retlist == null)
                        {
                            retlist = result; retadvance = result;
                        }
                        else
                        {
                            PrimeLisp_DLL.LispList.NconcAttach(retadvance, result);
                            retadvance = result;
                        }// retlist の後方に result を追加する。
                    }
                }
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: mapcon", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//mapcon


        // (maplist function list ... )
        public static object Maplist(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: maplist", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            int n = args.Count;
            if (n >= 2)
            {
                object function = SysEvaluate(args.car, context);
                int m = n - 1;
                PrimeLisp_DLL.LispList[] list = new PrimeLisp_DLL.LispList[m];
                for (int i = 0; i < m; i++)
                {
                    list[i] = SysEvaluate(args[i + 1], context) as PrimeLisp_DLL.LispList;
                }
                PrimeLisp_DLL.LispList largs = PrimeLisp_DLL.LispList.CreateList(m, null);
                PrimeLisp_DLL.LispList[] largselem = PrimeLisp_DLL.LispList.CreateElementPointers(largs);
                PrimeLisp_DLL.LispList newlist = null;
                while (true)
                {
                    for (int i = 0; i < m; i++)
                    {
                        if (list[i] == null)
                        {
                            // The walk ends at the shortest list as in mapcar; newlist holds one
                            // entry per round, with the latest first until Nrev.
                            return Nrev(newlist);
                        }
                        // As in mapcon, the function receives successive tails, while results are
                        // collected as in mapcar, one per round, including null results.
                        largselem[i].car = list[i];
                        list[i] = list[i].cdr as PrimeLisp_DLL.LispList;
                    }
                    newlist = new PrimeLisp_DLL.LispList(Call_Function("maplist", function, context, largs), newlist);
                }
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: maplist", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//maplist


        // (mapl function list ... )
        public static object Mapl(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: mapl", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            int n = args.Count;
            if (n >= 2)
            {
                object function = SysEvaluate(args.car, context);
                int m = n - 1;
                PrimeLisp_DLL.LispList[] list = new PrimeLisp_DLL.LispList[m];
                for (int i = 0; i < m; i++)
                {
                    list[i] = SysEvaluate(args[i + 1], context) as PrimeLisp_DLL.LispList;
                }
                PrimeLisp_DLL.LispList largs = PrimeLisp_DLL.LispList.CreateList(m, null);
                PrimeLisp_DLL.LispList[] largselem = PrimeLisp_DLL.LispList.CreateElementPointers(largs);
                //top of the list returned.
                PrimeLisp_DLL.LispList retlist = list[0];
                while (true)
                {
                    for (int i = 0; i < m; i++)
                    {
                        if (list[i] == null)
                        {
                            return retlist;
                        }
                        // Tails are passed as in maplist, but the results are discarded and the
                        // first list argument is returned, as in mapc.
                        largselem[i].car = list[i];
                        list[i] = list[i].cdr as PrimeLisp_DLL.LispList;
                    }
                    Call_Function("mapl", function, context, largs );
                }
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: mapl", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//mapl

        // (map-into resultSequence function sequence ... )
        public static object Map_Into(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: map-into", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            // The destination is evaluated first, and the remaining list is then read as the
            // function followed by the source sequences, so at least two arguments are needed to
            // get past the second null check.
            object resultSeq = SysEvaluate(args.car, context);
            args = args.cdr as PrimeLisp_DLL.LispList;
            if (args == null)
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: map-into", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + "0");
            }
            int n = args.Count;
            try
            {
                // With only the function given, m is 0, so every index of the destination is
                // filled by calling the function with no arguments.
                if (n >= 1)
                {
                    object function = SysEvaluate(args.car, context);
                    int m = n - 1;
                    object[] list = new object[m];
                    for (int i = 0; i < m; i++)
                    {
                        list[i] = SysEvaluate(args[i + 1], context);
                    }
                    // The arguments here go in a plain object array rather than a reused LispList,
                    // and the sequences are accessed through Length, GetValue and SetValue instead
                    // of car and cdr.
                    object[] largs = new object[m];

                    // The loop bound is the destination's length, and the check below also stops
                    // at the shortest source, so the number of calls is the smallest of all the
                    // lengths. For example, a destination of length 5 with sources of lengths 3
                    // and 4 gets slots 0 to 2 set, and this code does not touch slots 3 and 4.
                    int minLength = Length(resultSeq);
                    for (int count = 0; count < minLength; count++)
                    {
                        for (int i = 0; i < m; i++)
                        {
                            // Length is computed again for each source on every round, so a source
                            // of length 0 returns the destination before any call.
                            if (Length(list[i]) == count)
                            {
                                return resultSeq;
                            }
                            largs[i] = GetValue(list[i], count);
                        }
                        // The destination is updated in place through SetValue, and it is also the
                        // return value.
                        SetValue(resultSeq, count, Call_Function("map-into", function, context, largs));
                    }
                    return resultSeq;
                }
            }
            catch (Exception exc)
            {
            	// Any exception raised in the try block, including one from the mapped function or
            	// from SetValue, is written to the console and then replaced by the generic error
            	// below, so the caller sees its original message only on that console line.
            	Console.WriteLine("{0} {1} {2}", exc.Message, exc.Source, exc.StackTrace );
            }
            throw new PrimeLisp_DLL.LispException(context, "ERROR: map-into", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }//map-into



        // (read stream eof_error_p eof_value)
        public static object Read(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            // A null or non-list argument object counts as zero arguments, which selects standard
            // input.
            int argc = 0;
            if ( args != null )
            {
                 argc = args.Count;
            }
            // By default, end of file raises an error, and the value returned at end of file is
            // null.
            bool eof_error_p = true;
            object eof_value = null;

            TextStream stream;

            if ( argc == 0 )
            {
                stream = GetStandardInput(context);
            }
            else
            {
                object Stream = SysEvaluate(args.car, context);
                stream = Stream as TextStream;
                if ( stream == null )
                {
                    throw new PrimeLisp_DLL.LispException(context, "ERROR: read", 0, 0, "THE FIRST ARGUMENT IS NOT A STREAM. ARGUMENT:" + context.symbols.print.Text(args.car) + " VALUE:" + context.symbols.print.Text(Stream) );
                }
            }

            if (argc >= 2)
            {
                // Only a null result turns the end-of-file error off; any non-null value, such as
                // 0, keeps it on.
                eof_error_p = (SysEvaluate(args[1], context) != null);
            }
            if (argc == 3)
            {
                eof_value = SysEvaluate(args[2], context);
            }

            // This count check runs after the stream, the flag and the default value have been
            // evaluated, so a call with four or more arguments still evaluates its first three
            // before it fails.
            if (argc > 3 )
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: read", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.TextElems(args.car) );
            }

		object result;
		// read and read-char both lock the SystemSymbols type object, so only one of these reads
		// runs at a time across threads, whatever stream each one uses.
		lock(typeof(SystemSymbols))
		{
            if (eof_error_p)
            {
            	// When end of file must raise an error, a marker string is passed as the
            	// end-of-file value, and a returned string equal to it counts as end of file. The
            	// comparison is by value, since both sides are typed as string.
            	result = stream.Read("<<<#EOF#>>>");
            	if ( (result as string) == "<<<#EOF#>>>" )
            	{
	                throw new PrimeLisp_DLL.LispException(context, "ERROR: read", 0, 0, "END-OF-FILE" );
            	}
	            return result;
            }
            // Otherwise the caller's end-of-file value, null by default, is handed to the stream,
            // and whatever the stream returns is passed back.
            result = stream.Read(eof_value);
      }
      return result;
            
       }// Read
       


        // (read-char stream eof_error_p eof_value)
        public static object Read_Char(object args1, LispContext context)
        {
            PrimeLisp_DLL.LispList args = args1 as PrimeLisp_DLL.LispList;
            int argc = 0;
            if ( args != null )
            {
                 argc = args.Count;
            }
            bool eof_error_p = true;
            object eof_value = null;

            TextStream stream;

            if ( argc == 0 )
            {
                // The argument handling and defaults match read: with no arguments standard input
                // is used, and a first value that is not a TextStream is rejected.
                stream = GetStandardInput(context);
            }
            else
            {
                object Stream = SysEvaluate(args.car, context);
                stream = Stream as TextStream;
                if ( stream == null )
                {
                    throw new PrimeLisp_DLL.LispException(context, "ERROR: read-char", 0, 0, "THE FIRST ARGUMENT IS NOT A STREAM. ARGUMENT:" + context.symbols.print.Text(args.car) + " VALUE:" + context.symbols.print.Text(Stream) );
                }
            }

            if (argc >= 2)
            {
                // As in read, only a null second value turns off the end-of-file error.
                eof_error_p = (SysEvaluate(args[1], context) != null);
            }
            if (argc == 3)
            {
                eof_value = SysEvaluate(args[2], context);
            }

            if (argc > 3 )
            {
                throw new PrimeLisp_DLL.LispException(context, "ERROR: read-char", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.TextElems(args.car) );
            }

		object result;
		lock(typeof(SystemSymbols))
		{
            if (eof_error_p)
            {
            	// This is the same marker test as in read, applied to one character read through
            	// ReadChar; because it holds read's lock, a read-char never runs at the same time
            	// as a read.
            	result = stream.ReadChar("<<<#EOF#>>>");
            	if ( (result as string) == "<<<#EOF#>>>" )
            	{
	                throw new PrimeLisp_DLL.LispException(context, "ERROR: read-char", 0, 0, "END-OF-FILE" );
            	}
	            return result;
            }
            // Without the error flag, whatever ReadChar returns, including the caller's
            // end-of-file value, is passed back unchanged.
            result = stream.ReadChar(eof_value);
        }
        return result;

        }// Read_Char


	}// class SystemSymbols

}// namespace PrimeLisp
