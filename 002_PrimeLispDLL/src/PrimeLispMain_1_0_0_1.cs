/*
 * Supplies the runtime's core values: numeric coercion and tolerance-based comparison helpers, a
 * mutable string type backed by a StringBuilder, untyped and typed cons-cell lists, and exceptions
 * for errors and non-local control transfer. A list is a chain of nodes whose car holds an element
 * and whose cdr holds the next node, null at the end, or any other object as a dotted tail. Most
 * list routines follow cdr only while it is a node and treat anything else as the end. Add,
 * NconcAttach, Nconc, AddDotted and the indexer setters mutate existing nodes in place, so lists
 * shared between callers see each other's changes.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace PrimeLisp_DLL
{
    public class Number
    {
        /// <summary>
        /// Tolerance used by Even, Convert and Compare, so that doubles differing by at most 1e-12
        /// are treated as equal.
        /// </summary>
        public static double eps = 1.0e-12;

        public static double val(object a)
        {
            try
            {
                return System.Convert.ToDouble(a);
            }
            catch
            {
                throw new LispException("NOT A NUMBER", 0, 0, a + "");
            }
        }

        /// <summary>
        /// Accepts boxed int, long, float or double only; any other type, including a string,
        /// raises a LispException. Floating values go through Math.Round, which rounds halves to
        /// even, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public static long LongValue(object a)
        {
            Type tp = a.GetType();
            if (tp == typeof(long) || tp == typeof(int))
            {
                return System.Convert.ToInt64(a);
            }
            if (tp == typeof(double) || tp == typeof(float))
            {
                double x = System.Convert.ToDouble(a);
                return (long)Math.Round(x);
            }
            throw new LispException("CANNOT BE CONVERTED TO INTEGER", 0, 0, a + "");
        }

        /// <summary>
        /// Performs the same conversion as LongValue(object), but names the calling function in the
        /// error message.
        /// </summary>
        public static long LongValue(string function, object a)
        {
            Type tp = a.GetType();
            if (tp == typeof(long) || tp == typeof(int))
            {
                return System.Convert.ToInt64(a);
            }
            if (tp == typeof(double) || tp == typeof(float))
            {
                double x = System.Convert.ToDouble(a);
                return (long)Math.Round(x);
            }
            throw new LispException("ERROR IN " + function + ": ARGUMENT CANNOT BE CONVERTED TO INTEGER", 0, 0, a + "");
        }

        /// <summary>
        /// Works like LongValue but narrows to int. For a long outside the int range,
        /// Convert.ToInt32 throws OverflowException, which is not turned into a LispException.
        /// </summary>
        public static int IntValue(object a)
        {
            Type tp = a.GetType();
            if (tp == typeof(long) || tp == typeof(int))
            {
                return System.Convert.ToInt32(a);
            }
            if (tp == typeof(double) || tp == typeof(float))
            {
                double x = System.Convert.ToDouble(a);
                return (int)Math.Round(x);
            }
            throw new LispException("CANNOT BE CONVERTED TO INTEGER", 0, 0, a + "");
        }

        /// <summary>
        /// Non-throwing form of IntValue. For null or a non-numeric type it returns false with i
        /// set to 0. Floating values are rounded the same way as in IntValue.
        /// </summary>
        public static bool TryIntValue(out int i, object a)
        {
            i = 0;
            if (a == null)
            {
                return false;
            }
            Type tp = a.GetType();
            if (tp == typeof(long) || tp == typeof(int))
            {
                i = System.Convert.ToInt32(a);
                return true;
            }
            if (tp == typeof(double) || tp == typeof(float))
            {
                double x = System.Convert.ToDouble(a);
                i = (int)Math.Round(x);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Long counterpart of TryIntValue, with the same accepted types and the same rounding.
        /// </summary>
        public static bool TryLongValue(out long i, object a)
        {
            i = 0;
            if (a == null)
            {
                return false;
            }
            Type tp = a.GetType();
            if (tp == typeof(long) || tp == typeof(int))
            {
                i = System.Convert.ToInt64(a);
                return true;
            }
            if (tp == typeof(double) || tp == typeof(float))
            {
                double x = System.Convert.ToDouble(a);
                i = (long)Math.Round(x);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts the same four numeric types and converts without rounding. Anything else,
        /// including null, yields false and 0.0.
        /// </summary>
        public static bool TryDoubleValue(out double x, object a)
        {
            x = 0.0;
            if (a == null)
            {
                return false;
            }
            Type tp = a.GetType();
            if (tp == typeof(long) || tp == typeof(int) ||tp == typeof(double) || tp == typeof(float))
            {
                x = System.Convert.ToDouble(a);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts through double and then narrows to float, so a double beyond float range
        /// becomes infinity and precision finer than float is lost.
        /// </summary>
        public static bool TryFloatValue(out float x, object a)
        {
            x = 0f;
            if (a == null)
            {
                return false;
            }
            Type tp = a.GetType();
            if (tp == typeof(long) || tp == typeof(int) || tp == typeof(double) || tp == typeof(float))
            {
                x = (float)System.Convert.ToDouble(a);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Three-way parity test. It returns 1 for an even integer, -1 for an odd one, and 0 when a
        /// is not within eps of an integer or its magnitude reaches the long range. It works on the
        /// absolute value, so -3.0 gives -1. Example: 4.0000000000001 rounds to 4 and differs by
        /// 1e-13, so it returns 1; 4.5 rounds to 5 and differs by 0.5, so it returns 0.
        /// </summary>
        public static int Even(double a)
        {
            double abs = Math.Abs(a);
            if (abs >= 9.223372036854776E+18) // abs >= long.MaxValue
            {
                return 0;
            }
            // Adding 0.5 and truncating rounds a non-negative value to the nearest integer, with
            // halves going up.
            long rnd = (long)(abs + 0.5);
            if (Math.Abs(rnd - abs) <= eps)
            {
                if ((rnd & 0x1L) == 0)
                {
                    return 1;
                }
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Euclid's algorithm on the larger and the smaller argument. Example: gcd(12, 18) swaps to
        /// a=18, b=12; 18 % 12 = 6, so a=12, b=6; then 12 % 6 = 0 and it returns 6. A zero argument
        /// returns the other argument.
        /// </summary>
        public static long gcd(long a, long b)
        {
            if (a < b)
            {
                long t = a;
                a = b;
                b = t;
            }
            if (b == 0)
            {
                return a;
            }
            while (true)
            {
                long r = a % b;
                if (r == 0)
                {
                    return b;
                }
                if (b > r)
                {
                    a = b;
                    b = r;
                }
                else
                {
                    a = r;
                }
            }
        }

        /// <summary>
        /// Normalises a computed double to a long when it lies within eps of an integer, and
        /// otherwise keeps the double. Example: 2.9999999999999 becomes 3L, while 2.5 stays 2.5.
        /// Magnitudes at or beyond the long range stay doubles because the cast could not hold
        /// them.
        /// </summary>
        public static object Convert(double a)
        {
            if (Math.Abs(a) >= 9.223372036854776E+18) // >= long.MaxValue
            {
                return a;
            }
            double rnd = Math.Round(a);
            if (Math.Abs(a - rnd) <= eps)
            {
                return (long)rnd;
            }
            return a;
        }

        /// <summary>
        /// Three-way comparison that reports equality within eps, so Compare(1.0, 1.0 + 1e-13)
        /// returns 0.
        /// </summary>
        public static int Compare(double a, double b)
        {
            if (Math.Abs(a - b) <= eps)
            {
                return 0;
            }
            if (a < b)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Only a boxed long, or a double with no fractional part, returns true. An int, a float or
        /// any other type returns false, and null throws from GetType.
        /// </summary>
        public bool Integerp(object a)
        {
            if (a.GetType() == typeof(long))
            {
                return true;
            }
            if (a.GetType() == typeof(double))
            {
                double d = (double)a;
                if (d == Math.Round(d))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Acts as the complement of Integerp for doubles only. A double with a fractional part
        /// returns true, while a whole double or a long returns false. Every other type, including
        /// float, also returns false.
        /// </summary>
        public bool Floatp(object a)
        {
            if (a.GetType() == typeof(long))
            {
                return false;
            }
            if (a.GetType() == typeof(double))
            {
                double d = (double)a;
                if (d == Math.Round(d))
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }

    #region LispString

    public class Chars
    {
        /// <summary>
        /// Unboxes a boxed char. Any other type, or null, makes the cast throw, and that exception
        /// becomes a LispException naming the location and the value.
        /// </summary>
        public static char Convert(object a, string location)
        {
            try
            {
                return (char)a;
            }
            catch
            {
                throw new LispException("ERROR. ARGUMENT IS NOT A CHARACTER:" + location, 0, 0, string.Format("{0}", a));
            }
        }
    }

    public class LispString
    {
        /// <summary>
        /// Backing store used by every member. Clear swaps in a new builder rather than emptying
        /// this one.
        /// </summary>
        public StringBuilder sb;

        public void Remove(int i, int n)
        {
            sb.Remove(i, n);
        }

        #region CreationAndConversion
        public LispString()
        {
            sb = new StringBuilder(32);
        }

        public LispString(string s)
        {
            sb = new StringBuilder(32);
            Append(s);
        }

        public static explicit operator string(LispString s)
        {
            return s.ToString();
        }

        /// <summary>
        /// Pushes from the last character to the first, so the list of boxed chars reads in string
        /// order. Both null and an empty string give null, which is the empty list.
        /// </summary>
        public static LispList ConvertToList(LispString s)
        {
            if (s == null)
            {
                return null;
            }
            int n = s.sb.Length;
            if (n == 0)
            {
                return null;
            }
            LispList list = null;
            for (int i = n - 1; i >= 0; i--)
            {
                list = new LispList(s[i], list);
            }
            return list;
        }

        /// <summary>
        /// Returns an array of boxed chars. As with ConvertToList, an empty string gives null
        /// rather than an empty array.
        /// </summary>
        public static object[] ConvertToArray(LispString s)
        {
            if (s == null)
            {
                return null;
            }
            int n = s.sb.Length;
            if (n == 0)
            {
                return null;
            }
            object[] arr = new object[n];
            for (int i = n - 1; i >= 0; i--)
            {
                arr[i] = s[i];
            }
            return arr;
        }

        /// <summary>
        /// Copies the characters from i up to but not including k. A negative i is treated as 0,
        /// and a k past the end is clipped. Example: "hello".Slice(1, 3) has n = 4 and d = 2,
        /// giving "el". When k &lt;= i, or when i is past the end, d is not positive and the result
        /// is empty.
        /// </summary>
        public LispString Slice(int i, int k)
        {
            if (i < 0)
            {
                i = 0;
            }

            int n = sb.Length - i;
            int d = k - i;
            if (d > n)
            {
                d = n;
            }
            LispString s = new LispString();
            for (int j = 0; j < d; j++)
            {
                s.sb.Append(sb[j + i]);
            }

            return s;
        }

        public void Clear()
        {
            sb = new StringBuilder(256);
        }
        #endregion

        #region Indexer

        public char this[int i]
        {
            get
            {
                return sb[i];
            }
            set
            {
                sb[i] = value;
            }
        }

        #endregion

        /// <summary>
        /// Ordinal comparison by UTF-16 code unit over the common prefix; when that prefix matches,
        /// the longer string sorts after. Example: "ab" against "abc" returns -1, and "b" against
        /// "abc" returns 1.
        /// </summary>
        public int Compare(LispString s)
        {
            int length1 = sb.Length;
            int length2 = s.sb.Length;
            int n = length1;
            if (n > length2)
            {
                n = length2;
            }
            for (int i = 0; i < n; i++)
            {
                if (sb[i] < s.sb[i])
                {
                    return -1;
                }
                if (sb[i] > s.sb[i])
                {
                    return 1;
                }
            }

            if (length1 > n)
            {
                return 1;
            }
            if (length2 > n)
            {
                return -1;
            }
            return 0;
        }

        public override string ToString()
        {
            return sb.ToString();
        }

        public int Length
        {
            get
            {
                return sb.Length;
            }
        }

        public void Add(char c)
        {
            sb.Append(c);
        }

        public void Append(string s)
        {
            sb.Append(s);
        }

        /// <summary>
        /// Naive search from start. The last possible match begins at n - m, so when s is longer
        /// than this string the loop never runs and -1 is returned. An empty s matches at start
        /// whenever start is no greater than the length.
        /// </summary>
        public int IndexOf(LispString s, int start)
        {
            int n = sb.Length;
            int m = s.sb.Length;
            int end = n - m + 1;
            for (int i = start; i < end; i++)
            {
                bool found = true;
                for (int j = 0; j < m; j++)
                {
                    if (sb[i + j] != s.sb[j])
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                {
                    return i;
                }
            }
            return -1;
        }

        public int IndexOf(LispString s)
        {
            return IndexOf(s, 0);
        }

        /// <summary>
        /// Runs the same search against a plain string.
        /// </summary>
        public int IndexOf(string s, int start)
        {
            int n = Length;
            int m = s.Length;
            int end = n - m + 1;
            for (int i = start; i < end; i++)
            {
                bool found = true;
                for (int j = 0; j < m; j++)
                {
                    if (sb[i + j] != s[j])
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                {
                    return i;
                }
            }
            return -1;
        }

        public int IndexOf(string s)
        {
            return IndexOf(s, 0);
        }

        /// <summary>
        /// Linear scan from start for the first occurrence of c; returns -1 when there is none.
        /// </summary>
        public int IndexOf(char c, int start)
        {
            int n = Length;
            for (int i = start; i < n; i++)
            {
                if (sb[i] == c)
                {
                    return i;
                }
            }
            return -1;
        }

        public int IndexOf(char c)
        {
            return IndexOf(c, 0);
        }
    }

    #endregion

    #region ListWithUnknownElementTypes

    /// <summary>
    /// Builds a list front to back at constant cost per element. x is the head that Result returns,
    /// and y is the last node, which Attach extends in place.
    /// </summary>
    public class ListAttach
    {
        public LispList x;
        public LispList y;

        public ListAttach()
        {
        }

        public void Attach(object a)
        {
            if (x == null)
            {
                x = new LispList(a, null);
                y = x;
            }
            else
            {
                LispList z = new LispList(a, null);
                y.cdr = z;
                y = z;
            }
        }

        /// <summary>
        /// Puts a non-list tail after the last attached element, making the result a dotted list.
        /// It needs at least one earlier Attach, since y is null until then. A later Attach
        /// replaces this tail.
        /// </summary>
        public void AddDotted(object a)
        {
            y.cdr = a;
        }

        public LispList Result()
        {
            return x;
        }
    }

    /// <summary>
    /// Lists with unknown element type
    /// </summary>
    public class LispList
    {
        public object car;
        public object cdr; // a dotted pair or LispList

        /// <summary>
        /// Counts nodes along cdr while cdr is a LispList; a dotted tail is not counted. Past ten
        /// million nodes it returns -1, treating the list as one that loops back on itself.
        /// </summary>
        public int Count
        {
            get
            {
                int n = 1;
                LispList x = cdr as LispList;
                while (x != null)
                {
                    n++;
                    if (n > 10000000) // possibly a circular list
                    {
                        return -1;
                    }
                    x = x.cdr as LispList;
                }
                return n;
            }
        }

        /// <summary>
        /// Pushes from the last element to the first, so the list keeps the List order. An empty
        /// List gives null.
        /// </summary>
        public static LispList Convert(List<object> x)
        {
            if (x.Count == 0)
            {
                return null;
            }
            LispList list = null;
            for (int i = x.Count - 1; i >= 0; i--)
            {
                list = Push(x[i], list);
            }
            return list;
        }

        /// <summary>
        /// Works in two passes: it counts the nodes, then copies each car. A dotted tail is
        /// dropped, and null gives an empty array rather than null.
        /// </summary>
        public static object[] Convert(LispList list)
        {
            if (list == null)
            {
                return new object[0];
            }
            int n = 0;
            LispList node = list;
            while (list != null)
            {
                list = list.cdr as LispList;
                n++;
            }
            object[] x = new object[n];
            n = 0;
            while (node != null)
            {
                x[n++] = node.car;
                node = node.cdr as LispList;
            }
            return x;
        }

        /// <summary>
        /// Array counterpart of Convert(List&lt;object&gt;), with the same order and the same rule
        /// for empty input.
        /// </summary>
        public static LispList Convert(object[] x)
        {
            if (x.Length == 0)
            {
                return null;
            }
            LispList list = null;
            for (int i = x.Length - 1; i >= 0; i--)
            {
                list = Push(x[i], list);
            }
            return list;
        }

        /// <summary>
        /// Copies the elements from index start up to but not including finish into new nodes.
        /// Example: (a b c d).Slice(1, 3) copies b at n = 1 and c at n = 2, then stops when n
        /// reaches 3, giving (b c). When start is at or past the length, nothing is copied and null
        /// is returned.
        /// </summary>
        public LispList Slice(int start, int finish)
        {
            LispList list = this;
            int n = 0;
            LispList start_node = null;
            LispList new_block = null;
            while (list != null)
            {
                if (n == start)
                {
                    start_node = new LispList(list.car, null);
                    new_block = start_node;
                }
                else if (start_node != null)
                {
                    new_block.cdr = new LispList(list.car, null);
                    new_block = new_block.cdr as LispList;
                }

                n++;
                if (n >= finish)
                {
                    break;
                }
                list = list.cdr as LispList;
            }
            return start_node;
        }

        #region Indexer

        /// <summary>
        /// Walks from the head, costing O(i). Any index of 0 or less reads or writes car. An index
        /// past the last node throws, with n holding how many nodes followed the head.
        /// </summary>
        public object this[int i]
        {
            get
            {
                if (i <= 0)
                {
                    return car;
                }
                int n = 0;
                LispList x = cdr as LispList;
                while (x != null)
                {
                    if (++n == i)
                    {
                        return x.car;
                    }
                    x = x.cdr as LispList;
                }
                throw new LispException("List elem", i, n, "Index out of range");
            }
            set
            {
                if (i <= 0)
                {
                    car = value;
                    return;
                }
                int n = 0;
                LispList x = cdr as LispList;
                while (x != null)
                {
                    if (++n == i)
                    {
                        x.car = value;
                        return;
                    }
                    x = x.cdr as LispList;
                }
                throw new LispException("List elem", i, n, "Index out of range");
            }
        }

        #endregion

        public LispList()
        {
            car = null;
            cdr = null;
        }

        public LispList(object car1, object cdr1 = null)
        {
            car = car1;
            cdr = cdr1;
        }

        /// <summary>
        /// Pushes count times, so every element is the same elem reference. A count of 0 or less
        /// gives null.
        /// </summary>
        public static LispList CreateList(int count, object elem)
        {
            LispList list = null;
            while (count-- > 0)
            {
                list = new LispList(elem, list);
            }
            return list;
        }

        /// <summary>
        /// Returns the nodes themselves, so writing through lists[i].car changes the original list.
        /// The array's length comes from Count, so a dotted tail gets no entry.
        /// </summary>
        public static LispList[] CreateElementPointers(LispList list)
        {
            int n = list.Count;
            LispList[] lists = new LispList[n];
            for (int i = 0; i < n; i++)
            {
                lists[i] = list;
                list = list.cdr as LispList;
            }
            return lists;
        }

        /// <summary>
        /// Conses c onto list0. Because list0 may be any object, pushing onto a non-list produces a
        /// dotted pair.
        /// </summary>
        public static LispList Push(object c, object list0)
        {
            LispList list = new LispList();
            list.car = c;
            list.cdr = list0;
            return list;
        }

        /// <summary>
        /// Appends by walking to the last node and mutating its cdr, so the caller's list changes
        /// and any dotted tail there is replaced. When list0 is not a LispList, including null,
        /// only the new one-element list is returned.
        /// </summary>
        public static LispList Add(object list0, object c) // Inefficient. Takes O(n) operations.
        {
            LispList list = new LispList(c, null);
            LispList list1 = list0 as LispList;
            if (list1 == null)
            {
                return list;
            }
            LispList list2 = list1;
            while (true)
            {
                LispList list3 = list1.cdr as LispList;
                if (list3 == null)
                {
                    break;
                }
                list1 = list3;
            }
            list1.cdr = list;
            return list2;
        }

        /// <summary>
        /// Destructively links list1 after the last node of y, replacing that node's dotted tail if
        /// it has one.
        /// </summary>
        public static void NconcAttach(LispList y, object list1)
        {
            while (true)
            {
                LispList the_rest = y.cdr as LispList;
                if (the_rest == null)
                {
                    break;
                }
                y = the_rest;
            }
            y.cdr = list1;
        }

        /// <summary>
        /// New nodes share the original elements. list is advanced to each source node so that,
        /// after the loop, it is the last node, and its tail is carried over.
        /// </summary>
        public static LispList Copy(LispList list) // NOTE: The dotted pair at the end of 'list' is not copied!
        {
            if (list == null)
            {
                return null;
            }
            LispList x = new LispList(list.car, null);
            LispList y = x;
            LispList cdr = list.cdr as LispList;
            while (cdr != null)
            {
                list = cdr;
                LispList node = new LispList(list.car, null);
                y.cdr = node;
                y = node;
                cdr = list.cdr as LispList;
            }
            y.cdr = list.cdr; // the dotted pair, not copied
            return x;
        }

        /// <summary>
        /// Makes the same copy as Copy(LispList) and also hands back the last new node, so callers
        /// can append to it without another walk. last_node is null for a null list.
        /// </summary>
        public static LispList Copy(out LispList last_node, LispList list) // NOTE: The dotted pair at the end of 'list' is not copied!
        {
            last_node = null;
            if (list == null)
            {
                return null;
            }
            LispList x = new LispList(list.car, null);
            LispList y = x;
            LispList cdr = list.cdr as LispList;
            while (cdr != null)
            {
                list = cdr;
                LispList node = new LispList(list.car, null);
                y.cdr = node;
                y = node;
                cdr = list.cdr as LispList;
            }
            y.cdr = list.cdr; // the dotted pair, not copied
            last_node = y;
            return x;
        }

        /// <summary>
        /// Destructively concatenates the non-null lists in order and returns the first of them, or
        /// null when all are null. Each NconcAttach starts from the head of the previously added
        /// list, so each list is walked once. Example: {null, (1 2), null, (3)} returns the (1 2)
        /// node, which now reads (1 2 3).
        /// </summary>
        public static LispList Nconc(LispList[] lists)
        {
            LispList start = null;
            LispList last = null;
            int start_index = 0;
            for (int i = 0; i < lists.Length; i++)
            {
                if (lists[i] != null)
                {
                    start = lists[i];
                    start_index = i;
                    break;
                }
            }
            if (start == null)
            {
                return start;
            }
            last = start;
            for (int i = start_index + 1; i < lists.Length; i++)
            {
                if (lists[i] != null)
                {
                    NconcAttach(last, lists[i]);
                    last = lists[i];
                }
            }
            return start;
        }

        /// <summary>
        /// One iteration step. For a node, it yields the car, moves obj to the cdr and returns
        /// true. At the end it returns false, with x null for a proper list or x set to the dotted
        /// tail; in the dotted case obj is left unchanged.
        /// </summary>
        public static bool Next(out object x, ref object obj)
        {
            if (obj == null)
            {
                x = null;
                return false;
            }
            LispList node = obj as LispList;
            if (node != null)
            {
                x = node.car;
                obj = node.cdr;
                return true;
            }
            x = obj;
            return false; // the last element in a list
        }

        /// <summary>
        /// Returns null for null or a dotted tail, leaving 'rest' unchanged.
        /// </summary>
        public static object Pop(ref object rest)
        {
            // Uses an exact type test, so any object that is not exactly a LispList counts as the
            // end.
            if (rest?.GetType() != typeof(LispList))
            {
                return null;
            }
            LispList list = (LispList)rest;
            object res = list.car;
            rest = list.cdr;
            return res;
        }
    }

    #endregion

    #region TypedLists

    /// <summary>
    /// Lists with a uniform base element type
    /// </summary>
    public class TypedList<T>
    {
        public T car;
        public /* : TypedList<T> or user_defined_type*/ object cdr; // to be an improper list

        /// <summary>
        /// Counts nodes while cdr is a TypedList&lt;T&gt; of the same T. Unlike LispList.Count it
        /// has no limit, so a list that loops back on itself never returns.
        /// </summary>
        public int Count
        {
            get
            {
                int n = 1;
                TypedList<T> x = cdr as TypedList<T>;
                while (x != null)
                {
                    n++;
                    x = x.cdr as TypedList<T>;
                }
                return n;
            }
        }

        #region Conversion

        /// <summary>
        /// Builds in order by pushing from the back; empty input gives null.
        /// </summary>
        public static TypedList<T> Convert(List<T> x)
        {
            if (x.Count == 0)
            {
                return null;
            }
            TypedList<T> list = null;
            for (int i = x.Count - 1; i >= 0; i--)
            {
                list = TypedList<T>.Push(x[i], list);
            }
            return list;
        }

        public static TypedList<T> Convert(T[] x)
        {
            if (x.Length == 0)
            {
                return null;
            }
            TypedList<T> list = null;
            for (int i = x.Length - 1; i >= 0; i--)
            {
                list = TypedList<T>.Push(x[i], list);
            }
            return list;
        }

        #endregion

        #region Indexer

        /// <summary>
        /// Unlike the LispList indexer, only index 0 means car; a negative index walks to the end
        /// and throws. Each step advances x first, so n counts nodes after the head and the match
        /// is checked on the node just reached.
        /// </summary>
        public T this[int i] // Takes O(n) operations
        {
            get
            {
                if (i == 0)
                {
                    return car;
                }
                int n = 0;
                TypedList<T> x = this;
                while (x != null)
                {
                    n++;
                    x = x.cdr as TypedList<T>;
                    if (n == i && x != null)
                    {
                        return x.car;
                    }
                }
                throw new LispException("List elem", i, n, "Index out of range");
            }
            set
            {
                if (i == 0)
                {
                    car = value;
                    return;
                }
                int n = 0;
                TypedList<T> x = this;
                while (x != null)
                {
                    n++;
                    x = x.cdr as TypedList<T>;
                    if (n == i && x != null)
                    {
                        x.car = value;
                        return;
                    }
                }
                throw new LispException("List elem", i, n, "Index out of range");
            }
        }

        #endregion

        public TypedList()
        {
            car = default(T);
            cdr = null;
        }

        public TypedList(T car1, TypedList<T> cdr1)
        {
            car = car1;
            cdr = cdr1;
        }

        /// <summary>
        /// dot may be another TypedList&lt;T&gt; or any other object; any other object becomes a
        /// dotted tail.
        /// </summary>
        public static TypedList<T> Push(T c, object dot)
        {
            TypedList<T> list = new TypedList<T>();
            list.car = c;
            list.cdr = dot;
            return list;
        }

        /// <summary>
        /// Appends by mutating the last node's cdr, replacing any dotted tail. When list0 is not a
        /// TypedList&lt;T&gt;, only the new node is returned.
        /// </summary>
        public static TypedList<T> Add(object list0, T c) // Inefficient. Takes O(n) operations.
        {
            TypedList<T> list = new TypedList<T>(c, null);
            TypedList<T> list1 = list0 as TypedList<T>;
            if (list1 == null)
            {
                return list;
            }
            TypedList<T> list2 = list1;
            while (true)
            {
                TypedList<T> list3 = list1.cdr as TypedList<T>;
                if (list3 == null)
                {
                    break;
                }
                list1 = list3;
            }
            list1.cdr = list;
            return list2;
        }

        /// <summary>
        /// Returns the head element and advances rest. When the next cdr is a dotted tail rather
        /// than a node, rest becomes null and the tail is not returned. A null rest gives
        /// default(T).
        /// </summary>
        public static T Pop(ref TypedList<T> rest)
        {
            if (rest == null)
            {
                return default(T);
            }
            T res = rest.car;
            rest = rest.cdr as TypedList<T>;
            return res;
        }
    }

    #endregion

    #region Exceptions_and_exception_tags

    /// <summary>
    /// The location string is stored in Exception.Source rather than in the message. The second
    /// constructor can also attach an arbitrary context object.
    /// </summary>
    public class LispException : Exception
    {
        public int n1; /* error reported from stream 'stream'. n1 is the line number, n2 the position in the line */
        public int n2;

        public object context;

        public LispException(string location1, int number1, int number2, string message1)
            : base(message1)
        {
            Source = location1;
            n1 = number1;
            n2 = number2;
        }

        public LispException(object context1, string location1, int number1, int number2, string message1)
            : base(message1)
        {
            Source = location1;
            n1 = number1;
            n2 = number2;
            context = context1;
        }
    }
    
    /// <summary>
    /// Base of the control-transfer exceptions below; the label is stored as the exception Message.
    /// </summary>
    public class SafeException : Exception // used when 'return' from the function 'origin'
    {
        public SafeException(string label)
            : base(label)
        {
        }
    }

    public class CatchTag : SafeException // throw 'val' to tag
    {
        public object val;

        public CatchTag(string label, object val1)
            : base(label)
        {
            val = val1;
        }
    }

    public class BlockTag : SafeException // 'return-from block-name :$ val'
    {
        public object val;

        public BlockTag(string label, object val1)
            : base(label)
        {
            val = val1;
        }
    }

    public class GoTag : SafeException // go tag
    {
        public GoTag(string label1)
            : base(label1)
        {
        }
    }

    #endregion 
}
