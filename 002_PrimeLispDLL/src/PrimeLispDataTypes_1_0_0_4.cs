/*
 * Declares a wrapper that holds the single element of a zero-dimensional array, alongside a set of
 * classes that have no members of their own.
 */
namespace PrimeLisp_DLL
{
    #region LispTypes

    public class ZeroDimArray
    {
        /// <summary>
        /// The array's sole element, stored exactly as passed to the constructor.
        /// </summary>
        public object elem;

        public ZeroDimArray(object e1)
        {
            elem = e1;
        }
    }

    public class GeneralArray
    {
    }

    public class GeneralList
    {
    }

    public class StringArray
    {
    }

    public class FloatArray
    {
    }

    public class IntegerArray
    {
    }

    public class GeneralVector
    {
    }

    public class StringElemVector
    {
    }

    public class FloatElemVector
    {
    }

    public class IntegerElemVector
    {
    }

    public class Null
    {
    }

    public class StandardClass
    {
    }

    #endregion
}
