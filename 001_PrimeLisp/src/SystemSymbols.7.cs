/*
 * Built-in Lisp primitives for reading, writing and creating arrays, vectors and strings, for
 * searching and joining strings, and for comparing numbers, strings and characters. Each takes its
 * argument forms unevaluated as a LispList, evaluates them itself with SysEvaluate, and throws
 * LispException naming the operation when the count or the types are wrong. The array readers and
 * writers pick their path by argument count: a ZeroDimArray holder, one index into a
 * one-dimensional store, or one index per dimension of a .NET Array or Crystal. Every comparison
 * takes exactly two arguments and hands the bool to BoolTest for its Lisp result.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Cryptography;
using PrimeLisp_DLL;

namespace PrimeLisp
{
    public partial class SystemSymbols
    {   
        //--------------------  ARRAY AND STRING ACCESSOR FUNCTIONS --------
        public static Object Garef(Object args1, LispContext context)
        {
            // A null argument list, meaning no arguments at all, is rejected before anything is
            // evaluated.
            var args = args1 as LispList; 
            if (args == null)
                throw new LispException(context, "ERROR: garef", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");

            // The argument count picks the shape. One means the holder alone, two means container
            // plus one index, and three or more means container plus one index per dimension.
            var count = args.Count;
            if (count == 1)
            {   //ZERO DIMENSIONAL ARRAY
                // A zero-dimensional array is a ZeroDimArray holder, so its single element is read
                // with no index.
                var adapter = SysEvaluate(args.car, context) as ZeroDimArray;
                if (adapter == null)
                    throw new LispException(context, "ERROR: garef", 0, 0,
                        "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));

                return adapter.elem;
            }
            if (count == 2)
            {
                // The container is evaluated before its index. Only an Object[] is read here. Any
                // other value, typed arrays included, skips the return and reaches the final
                // throw.
                var array0 = SysEvaluate(args.car, context);
                var index0 = Number.IntValue(SysEvaluate(args[1], context));
                // An index outside the bounds raises the runtime's IndexOutOfRangeException, which
                // is not converted to a LispException here.
                var array1 = array0 as Object[];    if (array1 != null) return array1[index0];
            }
            else
            {
                var array0 = SysEvaluate(args.car, context);
                // Any .NET Array is accepted, whether typed or object, provided its rank matches
                // the number of indices.
                var array1 = array0 as Array;
                if (array1 == null)
                    throw new LispException(context, "ERROR: garef", 0, 0,
                        "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));

                // Indices are collected in argument order, so (garef a 1 2) builds {1, 2} and
                // reads a[1, 2].
                var list = new List<int>();
                var args2 = args.cdr as LispList;
                while (args2 != null)
                {
                    var i = Number.IntValue(SysEvaluate(args2.car, context));
                    list.Add(i);
                    args2 = args2.cdr as LispList;
                }

                // Array.GetValue throws if the index count differs from the rank or an index is
                // out of range. Those exceptions propagate unchanged.
                return array1.GetValue(list.ToArray());
            }

            // Only the two-argument path, when it found no Object[], falls through to here.
            throw new LispException(context, "ERROR: garef", 0, 0,
                "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        /// <summary>
        /// Writer that mirrors Garef. The first argument is the new value and the rest are the
        /// container and its indices. Every successful path returns the stored value.
        /// </summary>
        public static Object Set_Aref(Object args1, LispContext context)
        {
            // Checking cdr requires at least two items, the value plus a container.
            var args = args1 as LispList;
            if (args == null || args.cdr == null)
                throw new LispException(context, "ERROR: aref", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");

            // The value form is evaluated before the container and index forms, so its side
            // effects happen first.
            var value = SysEvaluate(args.car, context);
            // From here args is the tail after the value, so counts exclude it. For example,
            // (set-aref 7 v 3) gives a count of 2.
            args = args.cdr as LispList;
            var count = args.Count;
            if (count == 1)
            {   //ZERO DIMENSIONAL ARRAY
                // With only the container left, it must be a ZeroDimArray, and its one element is
                // replaced.
                var adapter = SysEvaluate(args.car, context) as ZeroDimArray;
                if (adapter == null)
                    throw new LispException(context, "ERROR: aref", 0, 0,
                        "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args1));

                adapter.elem = value;
                return value;
            }
            else
                if (count == 2)
            {   //LISTS AND STRINGS
                var array0 = SysEvaluate(args.car, context);
                var index0 = Number.IntValue(SysEvaluate(args[1], context));
                // A LispString is checked first because a string of characters is indexed here
                // like a one-dimensional array.
                var array = array0 as LispString;
                if (array != null)
                {
                    // The unboxing cast succeeds only for a boxed char. Any exception from the
                    // cast or from the string's indexer is replaced by a LispException listing the
                    // arguments.
                    try {  array[index0] = (char)value;}
                    catch { throw new LispException(context, "ERROR: aref", 0, 0,
                           "INCORRECT ARGUMENTS:" + context.symbols.print.TextElems(args1)); }
                    return value;
                }
                else
                {
                    // An Object[] stores the value exactly as given, with no conversion.
                    var array1 = array0 as Object[];
                    if (array1 != null)
                    {
                        array1[index0] = value;
                        return value;
                    };
                    var crystal = array0 as Crystal;
                    if (crystal != null)
                    {
                        // Number.val converts an integer too, as in the multidimensional path
                        // below.
                        crystal[index0] = Number.val(value);
                        return value;
                    };
                    // A double[] stores the value converted by Number.val, so an integer argument
                    // is accepted too.
                    var doubles = array0 as double[];
                    if (doubles != null)
                    {
                        doubles[index0] = Number.val(value);
                        return value;
                    };
                    // A long[] stores Number.LongValue(value). This is the one-dimensional case
                    // that returns the converted number rather than the value passed in.
                    var longs = array0 as long[];
                    if (longs != null)
                    {
                        longs[index0] = Number.LongValue(value);
                        return Number.LongValue(value);
                    };
                    // The `as` cast means a value that is not a LispString is stored as null
                    // rather than raising an error.
                    var strings = array0 as LispString[];
                    if (strings != null)
                    {
                        strings[index0] = value as LispString;
                        return value;
                    };
                }
                // Any other container, or a null one, ends here.
                throw new LispException(context, "ERROR: aref", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args1));
            }
            else
            {   //MULTIDIMENSIONAL ARRAYS
                // Multidimensional path: the container is evaluated first, then each index form in
                // order.
                var array0 = SysEvaluate(args.car, context);
                // Indices are kept as long because both Crystal's indexer and Array.SetValue take
                // a long[] here.
                var list = new List<long>();
                var args1a = args.cdr as LispList;
                while (args1a != null)
                {
                    var i = Number.IntValue(SysEvaluate(args1a.car, context));
                    list.Add((long)i);
                    args1a = args1a.cdr as LispList;
                }
                // A Crystal is tested before the general Array check, so a Crystal is never
                // handled as a .NET Array.
                var crystal = array0 as Crystal;
                if (crystal != null)
                {
                    crystal[list.ToArray()] = Number.val(value);
                    return value;
                }
                // A null or non-array container raises the error before any index is used.
                var array = array0 as Array;
                if (array == null)
                    throw new LispException(context, "ERROR: aref", 0, 0,
                        "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                // Any array whose runtime type name contains "Int" receives a long rather than the
                // raw value, converted to the element type. That covers long[,] as well as any
                // other integer element type.
                if (array.GetType().ToString().IndexOf("Int") != -1)
                {
                    // Convert.ChangeType narrows the long to the element type. For example, 5
                    // stored into an int[,] becomes an Int32. A long outside that type's range
                    // throws OverflowException, which propagates. The long is what gets returned.
                    var val1 = Number.LongValue(value); 
                    array.SetValue(Convert.ChangeType(val1, array.GetType().GetElementType()), list.ToArray());
                    return val1;
                }
                else array.SetValue(value, list.ToArray());
                // Other element types receive the raw value, and SetValue throws if it cannot be
                // stored as that element type.
                return value;
            }
        }

        // (create-array dims) = (create-array dims defaultvalue), returns an unassigned array
        public static Object Create_Array(Object args1, LispContext context)
        {
            // There are three forms: (create-array dims), (create-array dims init) and
            // (create-array type dims init). Any exception inside the try is swallowed and
            // replaced by the general error after it.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: create-array", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            try
            {
                if (args.cdr == null)
                {
                    // The dimension list is evaluated. A nil list gives a ZeroDimArray with a null
                    // element, a one-item list gives an Object[], and a longer list gives an
                    // object array of that rank.
                    var args2 = SysEvaluate(args.car, context) as LispList;
                    if (args2 == null) return new ZeroDimArray(null);
                    // For example, a dimension list of (4) yields a four-slot Object[] whose slots
                    // all hold null.
                    if (args2.cdr == null) return new Object[Number.IntValue(args2.car)];
                    var array0 = new List<int>();
                    while (args2 != null)                    
                    {
                        // Dimension items are already values, so they are converted, not
                        // evaluated. Convert.ToInt32 throws on non-numeric items, and the catch
                        // turns that into the general error.
                        array0.Add(Convert.ToInt32(args2.car));
                        args2 = args2.cdr as LispList;
                    }
                    // A dimension list of (2 3) creates object[2,3] with every element null.
                    return Array.CreateInstance(typeof(System.Object), array0.ToArray());
                }
                else
                if (args.Count == 2)
                {
                    // The dimensions are evaluated before the initial value.
                    var args2 = SysEvaluate(args.car, context) as LispList;                    
                    var refarray = SysEvaluate(args[1], context);
                    if (args2 == null) return new ZeroDimArray(refarray);
                    if (args2.cdr == null)
                    {
                        var count = Number.IntValue(args2.car);
                        var array = new Object[count];
                        // Every slot receives the same object reference, so a mutable initial
                        // value such as a list is shared by all slots.
                        for (var i = 0; i < count; i++) array[i] = refarray;
                        return array;
                    }
                    var array0 = new List<int>();                    
                    while (args2 != null)
                    {
                        array0.Add(Convert.ToInt32(args2.car));
                        args2 = args2.cdr as LispList;
                    }
                    {   int[] array1 = array0.ToArray();
                        Array array = Array.CreateInstance(typeof(System.Object), array1);
                        // Initialise receives the dimensions, a zeroed index buffer of the same
                        // rank, starting depth 0 and the initial value. It fills the array from
                        // those.
                        ArrayAccess.Initialise(array, array1, new int[array1.Length], 0, refarray);
                        return array;
                    }
                }
                else
                if (args.Count == 3)
                {
                    // If the first argument does not evaluate to a symbol, reading type1.name
                    // throws NullReferenceException, and the catch turns that into the general
                    // error.
                    var type1 = SysEvaluate(args.car, context) as LispSymbol;
                    var args2 = SysEvaluate(args[1], context) as LispList;
                    var refarray = SysEvaluate(args[2], context);
                    Type type2 = typeof(System.Object);
                    // On a miss, TryGetValue sets the out value to null, so Object is assigned
                    // again. Names not registered in classes create object arrays.
                    if (!context.symbols.classes.TryGetValue(type1.name, out type2))
                        type2 = typeof(System.Object);
                    // A nil dimension list still yields a ZeroDimArray, and the requested type is
                    // ignored.
                    if (args2 == null) return new ZeroDimArray(refarray);
                    var array0 = new List<int>();                    
                    while (args2 != null)
                    {
                        array0.Add(Convert.ToInt32(args2.car));
                        args2 = args2.cdr as LispList;
                    }                                        
                    int[] array1 = array0.ToArray();
                    // Even a one-item dimension list goes through CreateInstance here, which gives
                    // an ordinary one-dimensional array of the chosen element type rather than an
                    // Object[].
                    Array array = Array.CreateInstance(type2, array1);
                    ArrayAccess.Initialise(array, array1, new int[array1.Length], 0, refarray);
                    return array;
                }
            }
            catch (Exception) {}
            // This is reached when there are more than three arguments or when any step inside the
            // try threw.
            throw new LispException(context, "ERROR: elt", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        // (create-vector size) = (create-vector size defaultvalue), returns an unassigned array
        public static Object Create_Vector(Object args1, LispContext context)
        {
            // Forms are (create-vector size) with null slots and (create-vector size init) with
            // every slot set to the same init reference.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: create-vector", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            try
            {
                if (args.cdr == null)
                {
                    // A negative size makes new object[size] throw OverflowException. The catch
                    // swallows it and the general error below is raised.
                    var size = Number.IntValue(SysEvaluate(args.car, context));                    
                    return new object[size];
                }
                else
                if (args.Count == 2)
                {
                    var size = Number.IntValue( SysEvaluate(args.car, context) );
                    var refobj = SysEvaluate(args[1], context);
                    Object[] vector = new object[size];
                    // No copying happens: all slots point at the one evaluated object.
                    for (int i = 0; i < size; i++) vector[i] = refobj;
                    return vector;
                }
            }
            catch (Exception) { }
            // This is reached with more than two arguments or when anything above threw.
            throw new LispException(context, "ERROR: create-vector", 0, 0,
                    "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        // (create-string size) = (create-string size character), returns an unassigned array
        public static Object Create_String(Object args1, LispContext context)
        {
            // Without a fill character, the string is made of size spaces. A negative size throws
            // inside the try and becomes the general error.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: create-string", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            try
            {
                if (args.cdr == null)
                {
                    var size = Number.IntValue(SysEvaluate(args.car, context));
                    return new LispString(new string(' ', size));
                }
                else
                if (args.Count == 2)
                {
                    var size = Number.IntValue(SysEvaluate(args.car, context));
                    var refchar = SysEvaluate(args[1], context);
                    // Only an exact boxed char passes, and a null value throws from GetType. The
                    // NOT A CHARACTER exception is raised inside the try, so the catch below
                    // replaces it with INCORRECT ARGUMENTS.
                    if (refchar.GetType() != typeof(char))
                        throw new LispException(context, "ERROR: create-string", 0, 0,
                                              "NOT A CHARACTER:" + context.symbols.print.Text(refchar));                    
                    return new LispString(new string((char)refchar,size));
                }
            }
            catch (Exception) { }
            // This is also the error a caller sees for a bad fill character, because the inner
            // exception was swallowed.
            throw new LispException(context, "ERROR: create-string", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object Char_Index(Object args1, LispContext context)
        {
            // (char-index ch str) or (char-index ch str start) returns the position as a long, or
            // null when the character is absent.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: char_index", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            var count = args.Count;
            try {
                if (count == 2) // no start supplied, scan from 0
                {
                    var refchar = SysEvaluate(args.car, context);
                    if (refchar.GetType() != typeof(char))
                        throw new LispException(context,"ERROR: char-index", 0, 0,
                                                "NOT A CHARACTER:" + context.symbols.print.Text(refchar));
                    var refstr = SysEvaluate(args[1], context) as LispString;
                    // Holding the int result in a long makes the boxed return value a long. A
                    // non-string second argument leaves refstr null, and the call throws into the
                    // catch.
                    long n = refstr.IndexOf((char)refchar);
                    if (n < 0) return null;
                    return n; //INDEX
                }
                else
                if (count == 3) // start index supplied
                {
                    var refchar = SysEvaluate(args.car, context);
                    if (refchar.GetType() != typeof(char))
                        throw new LispException(context, "ERROR: char-index", 0, 0,
                                                "NOT A CHARACTER:" + context.symbols.print.Text(refchar));
                    var refstr = SysEvaluate(args[1], context) as LispString;
                    var i = Number.IntValue(SysEvaluate(args[2], context));
                    // The start index is evaluated last and passed to the string's own search,
                    // which handles any out-of-range value. An exception from it ends in the
                    // general error.
                    long n = refstr.IndexOf((char)refchar, i);
                    if (n < 0) return null;
                    return n; //INDEX
                }
            }
            catch { }
            throw new LispException(context, "ERROR: char-index", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object String_Index(Object args1, LispContext context)
        {
            // (string-index sub str) or (string-index sub str start): the first argument is the
            // string searched for, and the second is the string searched in. The result is a long
            // position, or null when nothing is found.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: string_index", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            var count = args.Count;
            try {
                if (count == 2) // no start supplied, scan from 0
                {
                    var refstr0 = SysEvaluate(args.car, context) as LispString;
                    if (refstr0 == null)
                        throw new LispException(context, "ERROR: string-index", 0, 0,
                                                "NOT A STRING:" + context.symbols.print.Text(refstr0));
                    var refstr1 = SysEvaluate(args[1], context) as LispString;
                    // The negative not-found result is mapped to null, so the caller receives nil
                    // rather than -1.
                    long n = refstr1.IndexOf(refstr0);
                    if (n < 0) return null;
                    return n; //INDEX
                }
                else
                if (count == 3) // start supplied
                {
                    // The error raised on this path is thrown inside the try, so only the general
                    // string-index error below reaches the caller.
                    var refstr0 = SysEvaluate(args.car, context) as LispString; 
                    if (refstr0 == null)
                        throw new LispException(context, "ERROR: char-index", 0, 0,
                                                "NOT A CHARACTER:" + context.symbols.print.Text(refstr0));
                    var refstr1 = SysEvaluate(args[1], context) as LispString;
                    var i = Number.IntValue(SysEvaluate(args[2], context));
                    long n = refstr1.IndexOf(refstr0, i);
                    if (n < 0) return null;
                    return n; //INDEX
                }
            }
            catch { }
            throw new LispException(context, "ERROR: string-index", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object String_Append(Object args1, LispContext context)
        {
            // With no arguments, the result is a new empty string. Otherwise every argument must
            // evaluate to a LispString, and they are joined left to right into a fresh LispString.
            var args = args1 as LispList;
            if (args == null) return new LispString("");
            try {                
                    var refstr = new LispString();
                    while (args != null)
                    {
                        // args advances with each argument. After a failure it points at the
                        // failing cell, so (string-append "a" 5 "c") reports the remaining list (5
                        // "c").
                        var refstr0 = SysEvaluate(args.car, context) as LispString;
                        if (refstr0 == null)
                            throw new LispException(context, "ERROR: string-append", 0, 0,
                                                    "NOT A STRING:" + context.symbols.print.Text(refstr0));
                        // The contents are copied out through ToString, so later changes to an
                        // argument do not affect the result.
                        refstr.Append(refstr0.sb.ToString());
                        args = args.cdr as LispList;
                    }
                    return refstr;
            }
            catch { }
            // The LispException raised for a non-string argument is also caught, so every failure
            // ends here.
            throw new LispException(context, "ERROR: string-append", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object Array_Dimensions(Object args1, LispContext context)
        {
            // Exactly one argument is accepted. The dimension list itself comes from
            // ArrayAccess.Dimensions.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: array-dimensions", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.cdr == null)
            {   var refobj =  SysEvaluate(args.car, context);                    
                return ArrayAccess.Dimensions(refobj); // LIST OF DIMENSIONS
            };

            throw new LispException(context, "ERROR: array-dimensions", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));         
        }


        //  ========================== RELATIONAL OPERATORS ============================
        // HERE WE IMPLEMENT OPERATORS TO COMPARE NUMBERS AND STRINGS
        public static Object NumberEQ(Object args1, LispContext context)
        {
            // Both arguments are converted with Number.val and compared with Number.Compare, and
            // only the sign of its result is tested. Exactly two arguments are accepted, so (= 1 2
            // 3) is an error.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: =", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = Number.val(SysEvaluate(args.car, context)); 
                var y = Number.val(SysEvaluate(args[1], context));
                // Numeric equality compares the converted values, not object identity, so the
                // boxed forms of equal numbers count as equal.
                return BoolTest(Number.Compare(x,y)==0);                
            };
            throw new LispException(context, "ERROR: =", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }
        
        public static Object NumberLT(Object args1, LispContext context)
        {
            // Same pattern as numeric equality. The result is true when Number.Compare is
            // negative.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: <", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = Number.val(SysEvaluate(args.car, context)); 
                var y = Number.val(SysEvaluate(args[1], context));
                return BoolTest(Number.Compare(x,y)<0);                
            };
            throw new LispException(context, "ERROR: <", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object NumberGT(Object args1, LispContext context)
        {
            // True when Number.Compare reports the first number as larger.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: >", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = Number.val(SysEvaluate(args.car, context)); 
                var y = Number.val(SysEvaluate(args[1], context));
                return BoolTest(Number.Compare(x,y)>0);                
            };
            throw new LispException(context, "ERROR: >", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object NumberLE(Object args1, LispContext context)
        {
            // Differs from the strict less-than test only in also accepting a zero comparison
            // result.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: <=", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = Number.val(SysEvaluate(args.car, context)); 
                var y = Number.val(SysEvaluate(args[1], context));
                return BoolTest(Number.Compare(x,y)<=0);                
            };
            throw new LispException(context, "ERROR: <=", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object NumberGE(Object args1, LispContext context)
        {
            // True when the comparison result is zero or positive.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: >=", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = Number.val(SysEvaluate(args.car, context)); 
                var y = Number.val(SysEvaluate(args[1], context));
                return BoolTest(Number.Compare(x,y)>=0);    
            };
            throw new LispException(context, "ERROR: >=", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object NumberNE(Object args1, LispContext context)
        {
            // The inverse of numeric equality, using the same Number.val conversion of both
            // arguments.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: /=", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = Number.val(SysEvaluate(args.car, context));
                var y = Number.val(SysEvaluate(args[1], context));
                return BoolTest(Number.Compare(x,y)!=0);    
            };
            throw new LispException(context, "ERROR: /=", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object StringEQ(Object args1, LispContext context)
        {
            // Both arguments must evaluate to LispString. Anything else raises INCORRECT
            // ARGUMENTS, since there is no try here to swallow it.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: string=", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = SysEvaluate(args.car, context) as LispString;
                var y = SysEvaluate(args[1], context) as LispString;
                if (x == null || y == null ) throw new LispException(context, "ERROR: string=", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                // Ordering and equality follow LispString.Compare, and only the sign of its result
                // is tested.
                return BoolTest(x.Compare(y) == 0);                
            };
            throw new LispException(context, "ERROR: string=", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object StringLT(Object args1, LispContext context)
        {
            // True when LispString.Compare puts the first string before the second.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: string<", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = SysEvaluate(args.car, context) as LispString;
                var y = SysEvaluate(args[1], context) as LispString;
                if (x == null || y == null ) throw new LispException(context, "ERROR: string<", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                return BoolTest(x.Compare(y) < 0);                
            };
            throw new LispException(context, "ERROR: string<", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

         public static Object StringGT(Object args1, LispContext context)
        {
            // True when the first string orders after the second.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: string>", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = SysEvaluate(args.car, context) as LispString;
                var y = SysEvaluate(args[1], context) as LispString;
                if (x == null || y == null ) throw new LispException(context, "ERROR: string>", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                return BoolTest(x.Compare(y) > 0);                
            };
            throw new LispException(context, "ERROR: string>", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object StringLE(Object args1, LispContext context)
        {
            // Accepts equal strings as well as a first string that orders earlier.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: string<=", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = SysEvaluate(args.car, context) as LispString;
                var y = SysEvaluate(args[1], context) as LispString;
                if (x == null || y == null ) throw new LispException(context, "ERROR: string<=", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                return BoolTest(x.Compare(y) <= 0);                
            };
            throw new LispException(context, "ERROR: string<=", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object StringGE(Object args1, LispContext context)
        {
            // Accepts equal strings as well as a first string that orders later.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: string>=", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = SysEvaluate(args.car, context) as LispString;
                var y = SysEvaluate(args[1], context) as LispString;
                if (x == null || y == null ) throw new LispException(context, "ERROR: string>=", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                return BoolTest(x.Compare(y) >= 0);                
            };
            throw new LispException(context, "ERROR: string>=", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object StringNE(Object args1, LispContext context)
        {
            // The negation of string equality, built on the same Compare call.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: string/=", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = SysEvaluate(args.car, context) as LispString;
                var y = SysEvaluate(args[1], context) as LispString;
                if (x == null || y == null ) throw new LispException(context, "ERROR: string/=", 0, 0, "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
                return BoolTest(x.Compare(y) != 0);                
            };
            throw new LispException(context, "ERROR: string/=", 0, 0,
                   "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object CharEQ(Object args1, LispContext context)
        {
            // Each argument goes through Chars.Convert with the operator name. The (char) casts
            // then require it to return a boxed char.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: char=", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = Chars.Convert(SysEvaluate(args.car, context),"char=");
                var y = Chars.Convert(SysEvaluate(args[1], context),"char=");
                // Characters compare by UTF-16 code unit value, so #\A (65) is not equal to #\a
                // (97).
                return BoolTest((char)x == (char)y);                
            };
            throw new LispException(context, "ERROR: char=", 0, 0,
            "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object CharGT(Object args1, LispContext context)
        {
            // Code-unit ordering means every uppercase ASCII letter is less than every lowercase
            // one. For example, 'a' (97) > 'Z' (90) is true.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: char>", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = Chars.Convert(SysEvaluate(args.car, context),"char>");
                var y = Chars.Convert(SysEvaluate(args[1], context),"char>");
                return BoolTest((char)x > (char)y);                
            };
            throw new LispException(context, "ERROR: char>", 0, 0,
            "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object CharLT(Object args1, LispContext context)
        {
            // Also compared by code unit, so '9' (57) < 'A' (65) is true.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: char<", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = Chars.Convert(SysEvaluate(args.car, context),"char<");
                var y = Chars.Convert(SysEvaluate(args[1], context),"char<");
                return BoolTest((char)x < (char)y);         
            };
            throw new LispException(context, "ERROR: char<", 0, 0,
            "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }

        public static Object CharGE(Object args1, LispContext context)
        {
            // Equal characters satisfy this test as well as larger ones.
            var args = args1 as LispList;
            if (args == null)
                throw new LispException(context, "ERROR: char>=", 0, 0, "INCORRECT NUMBER OF ARGUMENTS:0");
            if (args.Count == 2)
            {
                var x = Chars.Convert( SysEvaluate(args.car, context),"char>=");
                var y = Chars.Convert(SysEvaluate(args[1], context),"char>=");
                return BoolTest((char)x >= (char)y);               
            };
            throw new LispException(context, "ERROR: char>=", 0, 0,
            "INCORRECT ARGUMENTS:" + context.symbols.print.Text(args));
        }
    }
}
