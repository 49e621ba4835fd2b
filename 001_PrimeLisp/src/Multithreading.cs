/*
 * Gives Lisp code threads. Each ThreadObject starts a new Thread at construction that evaluates
 * one expression through SystemSymbols.SysEvaluate in the caller's LispContext. Its LispThread
 * records the outcome as a list headed by the finished or exception symbol and then sets ok. The
 * static entry points take an unevaluated Lisp argument list plus the context, check its shape,
 * and raise a LispException naming the operation on bad input. EvaluateParList runs several
 * expressions at once and polls until enough have finished or time runs out, then aborts the
 * survivors; the other entry points create, inspect, abort, wait for or test single threads. Every
 * thread shares the context object passed in.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using PrimeLisp_DLL;

namespace PrimeLisp
{
    public class Multithreading
    {
        /// <summary>
        /// Symbols returned by ThreadObject.Status. The finished and exception symbols also head a
        /// completed result list.
        /// </summary>
        public static readonly LispSymbol ThreadRunningSymbol = new LispSymbol("running");
        public static readonly LispSymbol ThreadWaitingSymbol = new LispSymbol("waiting");
        public static readonly LispSymbol ThreadExceptionSymbol = new LispSymbol("exception");
        public static readonly LispSymbol ThreadFinishedSymbol = new LispSymbol("finished");
        public static readonly LispSymbol ThreadAbortedSymbol = new LispSymbol("aborted");

        /// <summary>
        /// Work item for one thread: it evaluates expr in context and leaves the outcome in result.
        /// ok is the flag that pollers check to learn whether result is set.
        /// </summary>
        public class LispThread
        {
            public object result;
            public bool ok;
            public LispContext context;
            public object expr;
            public LispList error;

            public LispThread(object ex, LispContext context1)
            {
                expr = ex;
                context = context1;
            }

            public void Run()
            {
                try
                {
                    // A normal finish stores the two-element list (finished value).
                    result = new LispList(ThreadFinishedSymbol, new LispList(SystemSymbols.SysEvaluate(expr, context), null));
                }
                catch (ThreadAbortException ex)
                {
                    // Caught ahead of the general handler, so an abort is never recorded as an
                    // exception result and ok stays false.
                    throw ex;
                }
                catch (LispException ex)
                {
                    // Lisp errors become (exception text), with the exception's Source placed
                    // before its message.
                    result = new LispList(ThreadExceptionSymbol, new LispList(new LispString(ex.Source.ToString() + " " + ex.Message.ToString()), null));
                }
                catch (Exception ex)
                {
                    result = new LispList(ThreadExceptionSymbol, new LispList(new LispString(ex.Message.ToString() + ex.Source.ToString()), null));
                }
                // Reached after both normal and error outcomes, once result is stored; an abort
                // skips it.
                ok = true;
            }
        }

        /// <summary>
        /// Lisp value for one running expression. The constructor starts the thread right away, so
        /// there is no separate start step.
        /// </summary>
        public class ThreadObject : SysClass
        {
            public LispThread result;
            public Thread thread;

            /// <summary>
            /// A completed result takes precedence over thread state. Any of the stop and abort flags
            /// reports aborted (Mono combines them, as in Stopped|AbortRequested); states such as
            /// WaitSleepJoin or Unstarted report waiting.
            /// </summary>
            public object Status()
            {
                System.Threading.ThreadState state = thread.ThreadState;
                if (result.ok)
                    return result.result;
                // ThreadState.Running is zero, so this matches only a state with no other flags
                // set.
                if (state == ThreadState.Running)
                    return ThreadRunningSymbol;
                if ((state & (ThreadState.Aborted | ThreadState.Stopped | ThreadState.AbortRequested)) != 0)
                    return ThreadAbortedSymbol;
                return ThreadWaitingSymbol;
            }

            public ThreadObject(object expr, LispContext context)
            {
                // The LispThread is created before the Thread, so Status never reads a null
                // result.
                this.result = new LispThread(expr, context);
                this.thread = new Thread(this.result.Run);
                this.thread.Start();
            }
        }

        /// <summary>
        /// Starts one thread per list element, then polls every 100 ms until at least min have
        /// finished and min_seconds have passed, or all have finished, or max_seconds have passed.
        /// Live threads are then aborted, and the array gets each thread's Status in list order.
        /// </summary>
        public static object EvaluateParList(LispList list, LispContext context, int min, double min_seconds, double max_seconds)
        {
            // Seconds are split into whole seconds and milliseconds for TimeSpan, e.g. 2.5 gives 2
            // s and 500 ms.
            int min_sec = (int)min_seconds;
            int min_msec = (int)(1000 * (min_seconds - min_sec));
            DateTime dt = DateTime.Now;
            DateTime dt_min = dt + new TimeSpan(0, 0, 0, min_sec, min_msec);
            int max_sec = (int)max_seconds;
            int max_msec = (int)(1000 * (max_seconds - max_sec));
            DateTime dt_max = dt + new TimeSpan(0, 0, 0, max_sec, max_msec);

            int n = list.Count;
            ThreadObject[] threads = new ThreadObject[n];
            for (int i = 0; i < n; i++)
            {
                // Every thread gets the same context object.
                threads[i] = new ThreadObject(list.car, context);
                list = list.cdr as LispList;
            }
            int ok = 0;
            // ok starts at 0, so with min 0 and min_seconds 0 the loop is skipped and every thread
            // still running is aborted at once.
            while (ok < min || DateTime.Now < dt_min)
            {
                ok = 0;
                for (int i = 0; i < n; i++)
                {
                    if (threads[i].result.ok)
                        ok++;
                }
                System.Threading.Thread.Sleep(100);
                // When all threads finish, the wait ends even before min_seconds. Passing
                // max_seconds ends it even if fewer than min have finished.
                if (ok == n || DateTime.Now > dt_max)
                    break;
                // Keeps this thread's window messages pumped while it polls.
                Application.DoEvents();
            }
            Console.WriteLine("{0} {1} {2}", DateTime.Now, dt_min, dt_max);
            for (int i = 0; i < n; i++)
                if (threads[i].thread.IsAlive)
                {
                    // A thread that already stored its result still reports that result, because
                    // Status checks ok before thread state.
                    threads[i].thread.Abort();
                }
            object[] results = new object[n];
            for (int i = 0; i < n; i++)
                results[i] = threads[i].Status();
            return results;
        }

        /// <summary>
        /// Arguments are (stats expr ...), with at least one expression. stats holds up to three
        /// forms, each evaluated: the minimum number of finished threads, the minimum seconds and
        /// the maximum seconds, defaulting to all expressions, 0 and 100000. A stats that is not a
        /// list, such as nil, keeps every default. E.g. stats (2 0 5) with three expressions waits
        /// until two finish, for at most 5 seconds.
        /// </summary>
        public static object Thread_Collection(object args1, LispContext context)
        {
            LispList list = args1 as LispList;
            if (list == null || list.cdr == null)
                throw new LispException(context, "ERROR: par", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list));
            LispList stats = list.car as LispList;
            list = list.cdr as LispList;

            int min_ok = list.Count;
            double min_seconds = 0;
            double max_seconds = 100000;
            if (stats != null)
            {
                int n = stats.Count;
                if (n >= 1)
                    min_ok = Number.IntValue(SystemSymbols.SysEvaluate(stats.car, context));
                if (n >= 2)
                    min_seconds = Number.val(SystemSymbols.SysEvaluate(stats[1], context));
                if (n >= 3)
                    max_seconds = Number.val(SystemSymbols.SysEvaluate(stats[2], context));
            }
            return EvaluateParList(list, context, min_ok, min_seconds, max_seconds);
        }

        /// <summary>
        /// Takes exactly one expression and does not evaluate it here; the new thread evaluates it.
        /// With no arguments it returns null.
        /// </summary>
        public static object Create_Thread(object args1, LispContext context)
        {
            LispList list = args1 as LispList;
            if (list == null)
                return null;

            if (list.cdr == null)
            {
                return new ThreadObject(list.car, context);
            }
            throw new LispException(context, "ERROR: thread", 0, 0, "INCORRECT ARGUMENT:" + context.symbols.print.Text(list));
        }

        /// <summary>
        /// Takes one argument, which must evaluate to a ThreadObject, and returns its Status. With
        /// no arguments it returns null.
        /// </summary>
        public static object Thread_Status(object args1, LispContext context)
        {
            LispList list = args1 as LispList;
            if (list == null)
                return null;
            if (list.cdr == null)
            {
                ThreadObject th = SystemSymbols.SysEvaluate(list.car, context) as ThreadObject;
                if (th == null)
                    throw new LispException(context, "ERROR: thread-status", 0, 0, "INCORRECT ARGUMENT:" + context.symbols.print.Text(list));
                return th.Status();
            }
            throw new LispException(context, "ERROR: thread-status", 0, 0, "INCORRECT ARGUMENT:" + context.symbols.print.Text(list));
        }

        public static object Abort_Thread(object args1, LispContext context)
        {
            LispList list = args1 as LispList;
            if (list == null)
                return null;
            if (list.cdr == null)
            {
                ThreadObject th = SystemSymbols.SysEvaluate(list.car, context) as ThreadObject;
                if (th == null)
                    throw new LispException(context, "ERROR: thread-abort", 0, 0, "INCORRECT ARGUMENT:" + context.symbols.print.Text(list));
                // Any exception from Abort turns into a null result instead of a LispException.
                // True means Abort returned.
                try
                {
                    th.thread.Abort();
                    return SystemSymbols.TrueSymbol;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            throw new LispException(context, "ERROR: thread-abort", 0, 0, "INCORRECT ARGUMENT:" + context.symbols.print.Text(list));
        }

        /// <summary>
        /// Needs a function form and at least one argument. The evaluated FunctionValue is itself
        /// the lock, so calls through this path on the same function run one at a time across
        /// threads. The rest of the list goes to EvaluateDefunLambda as list.cdr, and a value that
        /// is not a FunctionValue falls through to the error below.
        /// </summary>
        public static object Exclusive_Funcall(object args1, LispContext context)
        {
            LispList list = args1 as LispList;
            if (list == null)
                throw new LispException(context, "ERROR: exclusive-funcall", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (list.Count >= 2)
            {
                object o_fun = list.car;
                if (o_fun == null)
                    throw new LispException(context, "ERROR: exclusive-funcall", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list));
                o_fun = SystemSymbols.SysEvaluate(o_fun, context);
                FunctionValue fun = o_fun as FunctionValue;
                if (fun != null)
                {
                    lock (fun)
                        return SystemSymbols.EvaluateDefunLambda(fun, list.cdr, context);
                }
            }
            throw new LispException(context, "ERROR: exlusive-funcall", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(list));
        }

        /// <summary>
        /// Takes seconds and accepts fractions, so 0.25 sleeps 250 ms. Zero or less returns at once.
        /// </summary>
        public static object Thread_Sleep(object args1, LispContext context)
        {
            LispList list = args1 as LispList;
            if (list == null)
                throw new LispException(context, "ERROR: thread-sleep", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (list.cdr == null)
            {
                double t = Number.val(SystemSymbols.SysEvaluate(list.car, context));
                if (t > 0)
                    System.Threading.Thread.Sleep((int)(t * 1000));
                return null;
            }
            throw new LispException(context, "ERROR: thread-sleep", 0, 0, "ICORRECT ARGUMENTS:" + context.symbols.print.Text(list));
        }

        /// <summary>
        /// Arguments are (seconds thread ...). With one thread it calls Join with that timeout and
        /// returns whether the thread ended. With several it polls every 100 ms and returns true
        /// once none is alive. After the timeout it aborts those still alive and returns false if
        /// any had to be aborted.
        /// </summary>
        public static object Thread_Wait(object args1, LispContext context)
        {
            if (args1 == null)
                throw new LispException(context, "ERROR: thread-wait", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            LispList list = args1 as LispList;
            // beg is taken before the timeout form is evaluated, so that evaluation counts toward
            // the wait.
            DateTime beg = DateTime.Now;
            double t = Number.val(SystemSymbols.SysEvaluate(list.car, context));
            list = list.cdr as LispList;
            if (list == null)
                throw new LispException(context, "ERROR: thread-wait", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.Text(args1));
            int n = list.Count;
            if (n == 1)
            {
                ThreadObject th = SystemSymbols.SysEvaluate(list.car, context) as ThreadObject;
                if (th == null)
                    throw new LispException(context, "ERROR: thread-wait", 0, 0, "INVALID ARGUMENTS:" + context.symbols.print.Text(args1));
                // Join takes milliseconds, e.g. 1.5 seconds becomes 1500.
                return SystemSymbols.BoolTest(th.thread.Join((int)(t * 1000)));
            }

            ThreadObject[] th_ar = new ThreadObject[n];
            object x;
            object arg = list;
            int i = 0;
            while (LispList.Next(out x, ref arg))
            {
                ThreadObject th = SystemSymbols.SysEvaluate(x, context) as ThreadObject;
                if (th == null)
                    throw new LispException(context, "ERROR: thread-wait", 0, 0, "INVALID ARGUMENTS:" + context.symbols.print.Text(args1));
                th_ar[i++] = th;
            }
            // The loop sleeps before its first check, so even threads that have already finished
            // cost 100 ms.
            do
            {
                System.Threading.Thread.Sleep(100);
                bool nok = false;
                for (i = 0; i < n; i++)
                    if (th_ar[i].thread.IsAlive)
                    {
                        nok = true;
                        break;
                    }
                if (!nok)
                    return SystemSymbols.TrueSymbol;
            }
            while (((TimeSpan)(DateTime.Now - beg)).TotalSeconds <= t);
            // Stays false when every thread ended within the timeout, making the result true.
            bool used = false;
            for (i = 0; i < n; i++)
                if (th_ar[i].thread.IsAlive)
                {
                    th_ar[i].thread.Abort();
                    used = true;
                }
            return SystemSymbols.BoolTest(!used);
        }

        /// <summary>
        /// Takes exactly one argument, evaluated. It returns true if the value is a ThreadObject
        /// and null otherwise.
        /// </summary>
        public static object Threadp(object args1, LispContext context)
        {
            LispList list = args1 as LispList;
            if (list == null || list.cdr != null)
                throw new LispException(context, "ERROR: threadp", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:" + context.symbols.print.Text(args1));
            ThreadObject th = SystemSymbols.SysEvaluate(list.car, context) as ThreadObject;
            if (th == null)
                return null;
            return SystemSymbols.TrueSymbol;
        }
    }
}
