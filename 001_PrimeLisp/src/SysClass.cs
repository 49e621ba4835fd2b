/*
 * Static table, shared process-wide, from each Type to its SysMethods.
 */
using System;
using System.Collections.Generic;

namespace PrimeLisp
{
    public class SysClass
    {
        public static Dictionary<Type, SysMethods> method_dict = new Dictionary<Type, SysMethods>();
    }
}
