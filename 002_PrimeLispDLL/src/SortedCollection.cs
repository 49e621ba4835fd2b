/*
 * Keeps a List<T> in ascending order by inserting each added element before the first existing
 * element that compares greater.
 */
using System;
using System.Collections.Generic;

namespace PrimeLisp_DLL
{
    #region ListUtilies

    public class SortedCollection<T> : List<T> where T : IComparable<T>
    {
        /// <summary>
        /// Equal elements keep their insertion order, and each add is a linear scan. This Add hides
        /// List&lt;T&gt;.Add rather than overriding it. Insert, AddRange and the indexer setter are
        /// unchanged. So only Add called through this type keeps the order.
        /// </summary>
        public void Add(T elem)
        {
            if (Count == 0)
            {
                base.Add(elem);
                return;
            }
            for (int i = 0; i < Count; i++)
            {
                if (this[i].CompareTo(elem) > 0)
                {
                    Insert(i, elem);
                    return;
                }
            }
            base.Add(elem);
            return;
        }
    }

    #endregion
}
