/*
 * Bridges Lisp to static .NET methods in an assembly file. Load registers every public static
 * method of each public type in the context's foreign-function table under its lowercased name,
 * and returns a Lisp list of those names. Execute and ExecuteApplyToList then call a registered
 * MethodInfo with arguments collected from a Lisp argument list. Execute evaluates each argument
 * first, while ExecuteApplyToList passes them as they stand.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PrimeLisp_DLL;

namespace PrimeLisp
{
    public class ForeignFunction
    {
        public static LispList Load(string path, LispContext context)
        {
            try
            {
                Assembly assembly = Assembly.LoadFile(path);
                if (assembly == null)
                    return null;
                Type[] types = assembly.GetTypes();
                LispList list = null;
                foreach (Type t in types)
                {
                    if (t.IsPublic)
                    {
                        MethodInfo[] mi = t.GetMethods();
                        if (mi.Length > 0)
                        {
                            for (int k = 0; k < mi.Length; k++)
                            {
                                MethodInfo m = mi[k];
                                if (m.IsStatic && m.IsPublic)
                                {
                                    // The key is the lowercased name, so overloads, or methods
                                    // with the same name in different types, overwrite one another
                                    // and the last one seen wins.
                                    context.symbols.foreignFunctions[m.Name.ToLower()] = m;
                                    // Each name is prepended, so the returned list is in reverse
                                    // discovery order. It stays null when no method qualifies.
                                    list = new LispList(new LispString(m.Name.ToLower()), list);
                                }
                            }
                        }
                    }
                }
                return list;
            }
            catch (Exception)
            {
                // Any load or reflection failure, such as a bad path or a type that cannot be
                // loaded, returns null, just as when no methods are found.
                return null;
            }
        }

        public static object Execute(MethodInfo method, object args, LispContext context)
        {
            object x;
            List<object> list = new List<object>();
            while (LispList.Next(out x, ref args))
                list.Add(SystemSymbols.SysEvaluate(x, context));
            object[] margs = list.ToArray();
            try
            {
                // The target is null because only static methods are registered. The count and
                // types of the arguments must match the method's parameters, or Invoke throws.
                return method.Invoke(null, margs);
            }
            catch (Exception)
            {
                // Every invocation failure, including an exception thrown inside the called
                // method, becomes a LispException that names the method.
                throw new LispException("ERROR: FOREIGN FUNCTION EXECUTION", 0, 0, "FUNCTION NAME:" + method.Name);
            }
        }

        public static object ExecuteApplyToList(MethodInfo method, object args, LispContext context)
        {
            object x;
            List<object> list = new List<object>();
            // Elements are added as they are, without SysEvaluate.
            while (LispList.Next(out x, ref args))
                list.Add(x);
            object[] margs = list.ToArray();
            try
            {
                return method.Invoke(null, margs);
            }
            catch (Exception)
            {
                throw new LispException("ERROR: FOREIGN FUNCTION EXECUTION", 0, 0, "FUNCTION NAME:" + method.Name);
            }
        }
    }
}
