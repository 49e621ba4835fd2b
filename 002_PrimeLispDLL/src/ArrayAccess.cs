/*
 * Fills, measures, reads and writes multi-dimensional arrays for the Lisp runtime. Initialise
 * recurses one dimension at a time through a shared scratch index buffer. Dimensions reports a
 * value's shape as a Lisp list of lengths. GetRevValue and SetRevValue take an element position as
 * a typed list whose first element is the index of the last dimension, and reverse it into the
 * order Array expects.
 */
using System;

namespace PrimeLisp_DLL
{
    #region ArrayAccessAndManipulation

    public class ArrayAccess
    {
        /// <summary>
        /// Called with dim 0, sets every element of a to init_value. idx holds the length of each
        /// dimension, and indices is a scratch buffer of the same length that the recursion
        /// overwrites. Each level fixes indices[dim] and recurses into the next dimension, writing
        /// only at the last one. Example: idx {2,3} visits (0,0),(0,1),(0,2),(1,0),(1,1),(1,2),
        /// which is six SetValue calls. A zero length in any dimension means nothing is written.
        /// </summary>
        public static void Initialise(Array a, int[] idx, int[] indices, int dim, object init_value)
        {
            if (dim == idx.Length - 1)
            {
                int n = idx[dim];
                for (int i = 0; i < n; i++)
                {
                    indices[dim] = i;
                    a.SetValue(init_value, indices);
                }
            }
            else
            {
                int n = idx[dim];
                for (int i = 0; i < n; i++)
                {
                    indices[dim] = i;
                    Initialise(a, idx, indices, dim + 1, init_value);
                }
            }
        }

        /// <summary>
        /// Returns the shape as a list of lengths. Null, and any value that is neither a LispString
        /// nor an array, gives null. Strings and object[] give a one-element list holding their
        /// length.
        /// </summary>
        public static LispList Dimensions(object a)
        {
            if (a == null)
            {
                return null;
            }
            Type tp = a.GetType();
            if (tp == typeof(LispString))
            {
                return new LispList((long)((LispString)a).Length, null);
            }
            if (tp == typeof(object[]))
            {
                return new LispList((long)((object[])a).Length, null);
            }
            // BaseType is Array for every CLR array type, so this branch also catches typed
            // one-dimensional arrays such as long[].
            if (tp.BaseType == typeof(Array))
            {
                Array ar = (Array)a;
                int r = ar.Rank;
                LispList list = null;
                // The list is built from the last dimension backwards so that it reads in
                // dimension order: a 2-by-3 array gives (2 3).
                for (int i = r - 1; i >= 0; i--)
                {
                    list = new LispList((long)ar.GetLength(i), list);
                }
                return list;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The index list is reversed relative to the array's dimensions: car is the index of the
        /// last dimension and list[r-1] is the index of the first. Example: rank 3 with list (4 1
        /// 2) writes element [2,1,4]. Each list[k] walks k nodes. Ranks above 9 raise a
        /// LispException.
        /// </summary>
        public static void SetRevValue(Array a, object v, TypedList<int> list)
        {
            int r = a.Rank;
            switch (r)
            {
                case (1):
                    a.SetValue(v, list.car);
                    return;

                case (2):
                    a.SetValue(v, list[1], list.car);
                    return;

                case (3):
                    a.SetValue(v, list[2], list[1], list.car);
                    return;

                case (4):
                    a.SetValue(v, new int[] { list[3], list[2], list[1], list.car });
                    return;

                case (5):
                    a.SetValue(v, new int[] { list[4], list[3], list[2], list[1], list.car });
                    return;

                case (6):
                    a.SetValue(v, new int[] { list[5], list[4], list[3], list[2], list[1], list.car });
                    return;

                case (7):
                    a.SetValue(v, new int[] { list[6], list[5], list[4], list[3], list[2], list[1], list.car });
                    return;

                case (8):
                    a.SetValue(v, new int[] { list[7], list[6], list[5], list[4], list[3], list[2], list[1], list.car });
                    return;

                case (9):
                    a.SetValue(v, new int[] { list[8], list[7], list[6], list[5], list[4], list[3], list[2], list[1], list.car });
                    return;

                default:
                    throw new LispException("ERROR in setting the value of an arrey element", 0, 0, "");
            }
        }

        /// <summary>
        /// Reads with the same reversed index convention as SetRevValue, so a position built for
        /// one works unchanged for the other. Only ranks 1 to 9 are handled.
        /// </summary>
        public static object GetRevValue(Array a, TypedList<int> list)
        {
            int r = a.Rank;
            switch (r)
            {
                case (1):
                    return a.GetValue(list.car);

                case (2):
                    return a.GetValue(list[1], list.car);

                case (3):
                    return a.GetValue(list[2], list[1], list.car);

                case (4):
                    return a.GetValue(new int[] { list[3], list[2], list[1], list.car });

                case (5):
                    return a.GetValue(new int[] { list[4], list[3], list[2], list[1], list.car });

                case (6):
                    return a.GetValue(new int[] { list[5], list[4], list[3], list[2], list[1], list.car });

                case (7):
                    return a.GetValue(new int[] { list[6], list[5], list[4], list[3], list[2], list[1], list.car });

                case (8):
                    return a.GetValue(new int[] { list[7], list[6], list[5], list[4], list[3], list[2], list[1], list.car });

                case (9):
                    return a.GetValue(new int[] { list[8], list[7], list[6], list[5], list[4], list[3], list[2], list[1], list.car });

                default:
                    throw new LispException("ERROR in setting the value of an arrey element", 0, 0, "");
            }
        }
    }

    #endregion
}
