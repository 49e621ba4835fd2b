using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;


namespace PrimeLisp_DLL
{
/// <summary>
/// The class provides the functionality of the multidimensional arrays:
/// - sets an array of any dimension using a list arrays
/// - sets an array of any dimension filled with the specified scalar value
/// - sets an array of any dimension using a flat list of known dimensions
/// - copy constructor
/// - index-based access to a particular array element
/// - normal summation, subtraction and multiplication
/// </summary>
public class Crystal
{
    const string DLLPATH = "solve_linear.dll"; // path to DLL, relative or absolute
    /// <summary>
    /// The lengths of all array dimensions.
    //  For example, for a two-dimensional array:
    /// sizes = new long[2] { <the number of rows> , <the number of columns>};
    /// </summary>
    public long[] sizes;
    /// <summary>
    /// The flat array of values.
    /// </summary>
    public double[] v;

    /// <summary>
    /// For using to use the properties of quick calculation of the determinant
    /// of a square matrix
    /// </summary>
    /// <param name="x"> the output array of length 1 for the determinant of a square matrix </param>
    /// <param name="a1"> the input array with square matrices, each is written
    /// as a flat array of float numbers</param>
    /// <param name="k"> the number of square matrices </param>
    /// <param name="m">the dimension = the length of a side of each matrix</param>
    /// <returns>0 when successful, not 0 otherwise</returns>
    [DllImport(DLLPATH)]
    static extern int Det(double[] x, double[] a1, int k, int m);

    /// <summary>
    /// For using to use the properties of quick solving of systems of linear equations
    /// </summary>
    /// <param name="x"> the output array of solutions </param>
    /// <param name="a"> the input array of square matrices, each is written as a flat array,
    /// all the flat arrays are written in a single flat array </param>
    /// <param name="b"> the input array of free terms, each is written as a flat array,
    /// all the flat arrays are written in a single flat array </param>
    /// <param name="k"> the number of square matrices </param>
    /// <param name="m">the dimension = the length of a side of each square matrix </param>
    /// <param name="n">the number of columns in each matrix b </param>
    /// <returns>0 when successful, not 0 otherwise</returns>
    [DllImport(DLLPATH)]
    static extern int Solve(double[] x, double[] a, double[] b, int k, int m, int n);

    /// <summary>
    /// For using to use the properties of quick matrix multiplication
    /// </summary>
    /// <param name="c"> the resulting array, written as a flat array </param>
    /// <param name="a"> the first factors of the form l * m, written as a flat array,
    /// all the flat arrays are written in a single flat array </param>
    /// <param name="b"> the second factors of the form m * n, for in advance, transposed,
    /// all the flat arrays are written in a single flat array</param>
    /// <param name="k"> the number of products </param>
    /// <param name="m">the length of a common side of factors, in fact the number
    /// of products for each pair</param>
    /// <param name="p">the common number of lines in all cases of the first factor </param>
    /// <param name="n">the common the number of columns in all cases of the second factor </param>
    /// <returns>0 when successful, not 0 otherwise</returns>
    [DllImport(DLLPATH)]
    static extern int Multiply(double[] c, double[] a, double[] b,
        int k, int m, int p, int n);

    /// <summary>
    /// For using to use the properties of quick multiplication of a matrix by a vector
    /// </summary>
    /// <param name="c"> the resulting array, written as a flat array </param>
    /// <param name="a"> the matrices of the form l * m, written as a flat array,
    /// all the flat arrays are written in a single flat array </param>
    /// <param name="b"> the the terms, each is written as a flat array,
    /// all the flat arrays are written in a single flat array</param>
    /// <param name="k"> the number of products </param>
    /// <param name="m">the length of a common side = the number of columns in each matrix </param>
    /// <param name="n">the common number of lines in all cases of the matrix </param>
    /// <returns>0 when successful, not 0 otherwise</returns>
    [DllImport(DLLPATH)]
    static extern int MultiplyMV(double[] c, double[] a, double[] b, int k, int m, int n);


    /// <summary>
    /// For using to use the properties of quick multiplication of a vector by a matrix
    /// </summary>
    /// <param name="c"> the resulting array, written as a flat array </param>
    /// <param name="a"> the matrices of the form m * n, written as a flat array,
    /// all the flat arrays are written in a single flat array </param>
    /// <param name="b"> the vectors, each is written as a flat array,
    /// all the flat arrays are written in a single flat array</param>
    /// <param name="k"> the number of products </param>
    /// <param name="m"> the common length vector = the number of columns in each matrix </param>
    /// <param name="n">the common number of lines in all cases of the matrix </param>
    /// <returns>0 when successful, not 0 otherwise</returns>
    [DllImport(DLLPATH)]
    static extern int MultiplyVM(double[] c, double[] b, double[] a, int k, int m, int n);

    /// <summary>
    /// Sets an array of any dimension using a list arrays of the lengths of the dimension.
    /// Allocates and initializes an array with the dimensions of specified arrays,
    /// all elements are set to 0.
    /// </summary>
    /// <param name="sz">a list of pairs, defining the number of dimensions
    /// and lengths of each dimension </param>
    public Crystal(long[] sz)
    {
        // The caller's sizes array is kept, not copied, so changing it later changes this array's
        // shape.
        sizes = sz;
        long p = 1;
        for (int i = 0; i < sizes.Length; i++)
            p *= sizes[i];
        // An empty sizes array gives a product of 1, so a rank-0 array holds a single element.
        v = new double[p];
    }

    /// <summary>
    /// Sets an array of any dimension filled with the specified scalar value.  
    /// </summary>
    /// <param name="sz">a list of pairs, defining the number of dimensions
    /// and lengths of each dimension </param>
    /// <param name="initial">the scalar value to fill the array </param>
    public Crystal(long[] sz, double initial)
    {
        sizes = sz;
        long p = 1;
        for (int i = 0; i < sizes.Length; i++)
            p *= sizes[i];
        v = new double[p];
        for (int i = 0; i < p; i++)
            v[i] = initial;
    }

    /// <summary>
    /// Sets an array of any dimension using a flat list of known dimensions.
    /// </summary>
    /// <param name="sz">the lengths 
    /// of each dimension </param>
    /// <param name="elems">the flat list of array elements </param>
    public Crystal(long[] sz, double[] elems)
    {
        sizes = sz;
        long p = 1;
        for (int i = 0; i < sizes.Length; i++)
            p *= sizes[i];
        if (p != elems.Length)
        {
            throw new CrystalException("Incompatible parameters in the constructor");
        }
        // elems is kept as is, not copied; later writes through either reference affect both.
        v = elems;
    }

    /// <summary>
    /// It is designed to generate a copy of a multidimensional array to save it
    /// without affecting the original array. Allocates and initializes an array
    /// with the dimensions of the specified array.
    /// </summary>
    /// <param name="x">the array used for copying existing arrays</param>
    public Crystal(Crystal x)
    {
        // Both arrays are cloned so the copy shares no storage with x.
        sizes = (long[])x.sizes.Clone();
        v = (double[])x.v.Clone();
    }

    /// <summary>
    /// Converts multidimensional indexes into a flat index
    /// </summary>
    /// <param name="len">length of subsequent array (all except indexed ones)</param>
    /// <param name="idx">multidimensional index</param>
    /// <returns>flat array index</returns>
    public long Index(out long len, long[] idx)
    {
        long res = 0;
        // The prefix idx must not be longer than sizes; no range check is made here.
        for (long i = 0; i < idx.Length; i++)
            res = res * sizes[i] + idx[i];
        len = 1;
        for (long i = idx.Length; i < sizes.Length; i++)
            len = len * sizes[i];
        // res is the row-major position counting only the indexed leading dimensions, so it is
        // scaled by len, the size of one trailing block; for sizes 2 x 3 x 4 and idx {1, 2} this
        // gives (1 * 3 + 2) * 4 = 20 with len 4.
        return res * len;
    }

    /// <summary>
    /// Obtaining part or assignment an array element with an index only for the last dimension
    /// </summary>
    /// <param name="ix">Index of an array element</param>
    /// <returns>the value of the element</returns>
    /// <exception cref="System.Exception">if the number of array
    /// dimensions and arrays index dimensions do not match </exception>
    public object this[long ix]
    {
        get
        {
            // An index out of range on a one-dimensional array gives null rather than an
            // exception.
            if (sizes.Length == 1 && ix >= 0 && ix < sizes[0])
                return v[ix];
            else if (sizes.Length > 1)
            {
                long len;
                // With rank above 1, ix is not range-checked here; the copy reads the len values
                // after offset m.
                long m = Index(out len, new long[] { ix });
                long[] lenn = new long[sizes.Length - 1];
                for (int i = 0; i < lenn.Length; i++)
                    lenn[i] = sizes[i + 1];
                Crystal res = new Crystal(lenn);
                for (int i = 0; i < len; i++)
                    res.v[i] = v[m + i];
                return res;
            }
            else return null;
        }
        set
        {
            if (sizes.Length == 1 && ix >= 0 && ix < sizes[0])
            {
                // Only a boxed double is accepted; an int or other numeric box throws.
                if (value.GetType() != typeof(double))
                    throw new CrystalException("ASSIGNMENT. Incorrect value:" + value.ToString());
                else
                    v[ix] = (double)value;
            }
            else if (sizes.Length > 1)
            {
                long len;
                long m = Index(out len, new long[] { ix });
                Crystal xtemp = value as Crystal;
                if (xtemp == null)
                    throw new CrystalException("ASSIGNMENT. Not a Crystal:" + value.ToString());
                if (xtemp.sizes.Length != sizes.Length - 1)
                    throw new CrystalException("ASSIGNMENT. Incompatible indices:" + value.ToString());
                for (int i = 0; i < xtemp.sizes.Length; i++)
                    if (xtemp.sizes[i] != sizes[i + 1])
                        throw new CrystalException("ASSIGNMENT. Incompatible indices:" + value.ToString());
                // Copies one whole sub-block of len values into place; its shape must equal the
                // trailing dimensions.
                for (int i = 0; i < len; i++)
                    v[i + m] = xtemp.v[i];
            }
        }
    }

    /// <summary>
    /// Obtaining  part or assignment an array element with full index
    /// </summary>
    /// <param name="ix">Index of an array element</param>
    /// <returns>the value of the element</returns>
    /// <exception cref="System.Exception">if the number of array
    /// dimensions and arrays index dimensions do not match </exception>
    public object this[long[] ix]
    {
        get
        {
            // FullIndexArray
            if (sizes.Length == ix.Length)
            {
                // IndexOutOfRangeForEachDimension
                for (int i = 0; i < sizes.Length; i++)
                    if (ix[i] < 0 || ix[i] >= sizes[i])
                        throw new CrystalException("Incorrect index range:" + ix[i]);

                long len;
                long m = Index(out len, ix);
                return v[m];

            }
            else if (sizes.Length > ix.Length)
            {
                long len;
                long m = Index(out len, ix);
                long[] lenn = new long[sizes.Length - ix.Length];
                for (int i = 0; i < lenn.Length; i++)
                    lenn[i] = sizes[i + ix.Length];
                Crystal res = new Crystal(lenn);
                for (int i = 0; i < len; i++)
                    res.v[i] = v[m + i];
                return res;
            }
            else return null;
        }
        set
        {
            if (sizes.Length == ix.Length)
            {
                // IndexOutOfRangeForEachDimension
                for (int i = 0; i < sizes.Length; i++)
                    if (ix[i] < 0 || ix[i] >= sizes[i])
                        throw new CrystalException("Incorrect index range:" + ix[i]);

                long len;
                long m = Index(out len, ix);
                // value must be a boxed double; the cast throws otherwise.
                v[m] = (double)value;
            }
        }
    }

    /// <summary>
    /// Obtaining a part of an array
    /// in the form <code> crystalName[ix1,ix2] </code> where ix1 and ix2
    /// are the first and last elements of the specified indexes.
    /// The dimension of the resulting array is equal to the dimension of
    /// the original array.The size of the other dimensions of the received
    /// array is exactly equal to the original if only the first dimension is
    /// cut, and equal to 1 if indexation is done in the following ways
    /// <code> crystalName[ix1,ix2][i1,i2,…,ip] </code>
    /// </summary>
    /// <param name="ix1">the first element of the index array</param>
    /// <param name="ix2">the last element of the index array</param>
    /// <returns>the par from index. (isn't supposed to provide direct calling)</returns>
    /// <exception cref="System.Exception">if the number of array
    /// dimensions and arrays index dimensions do not match </exception>
    public Crystal this[long ix1, long ix2]
    {
        get
        {
            // Both ends are inclusive, so ix1 = 2 and ix2 = 4 gives three elements; ranges outside
            // the first dimension give null.
            if (sizes.Length == 1 && ix1 >= 0 && ix1 <= ix2 && ix2 < sizes[0])
            {
                long len = ix2 - ix1 + 1;
                Crystal res = new Crystal(new long[] { len });
                for (int i = 0; i < len; i++)
                    res.v[i] = v[ix1 + i];
                return res;
            }
            else if (sizes.Length > 1 && ix1 >= 0 && ix1 <= ix2 && ix2 < sizes[0])
            {
                long len = ix2 - ix1 + 1;
                // The value assigned to len on the line above is overwritten by Index.
                long M = Index(out len, new long[1] { ix1 });
                long[] lenn = new long[sizes.Length];
                lenn[0] = ix2 - ix1 + 1;
                for (int i = 1; i < sizes.Length; i++)
                    lenn[i] = sizes[i];
                Crystal res = new Crystal(lenn);
                // len now holds the size of one block under the first dimension, as set by Index,
                // so the copy takes lenn[0] whole contiguous blocks; for sizes 5 x 4 and the range
                // 1..2 it copies 2 * 4 = 8 values from offset 4.
                long M1 = len * lenn[0];
                for (int i = 0; i < M1; i++)
                    res.v[i] = v[M + i];
                return res;
            }
            else return null;
        }
    }

    /// <summary>
    /// Obtaining a part of an array
    /// in the form <code> crystalName[ix] </code> where
    /// ix[i, 0] and ix[i, 1] are the first and last elements of the specified i-index.
    /// The dimension of the resulting array is equal to the dimension of
    /// the original array. The size of the other dimensions of the received
    /// array is exactly equal to the original if only the first dimension is
    /// cut, and equal to 1 if indexation is done in the following ways
    /// <code> crystalName[ix][i1,i2,…,ip] </code>
    /// </summary>
    /// <param name="ix">a two-dimensional array with index limits for each dimension</param>
    /// <returns>the part from index. (isn't supposed to provide direct calling)</returns>
    /// <exception cref="System.Exception">if the number of array
    /// dimensions and rows in an arrays index do not match </exception>
    public Crystal this[long[,] ix]
    {
        get
        {
            // One row of bounds is handled as a slice along the first dimension only.
            if (ix.GetLength(0) == 1)
            {
                if (ix.GetLength(1) != 2)
                    throw new CrystalException("Incorrect index array:" + ix.ToString());
                return this[ix[0, 0], ix[0, 1]];
            }
            else if (ix.GetLength(0) > 1)
            {
                if (ix.GetLength(1) != 2)
                    throw new CrystalException("Incorrect index array:" + ix.ToString());

                int n = ix.GetLength(0);
                int m = sizes.Length;
                long[] I = new long[m];
                long[] J = new long[m];
                for (long i = 0; i < n; i++)
                {
                    I[i] = 0;
                    J[i] = ix[i, 0];
                }
                for (long i = n; i < m; i++)
                {
                    I[i] = 0;
                    J[i] = 0;
                }
                long[] lenn = new long[m];
                for (long i = 0; i < n; i++)
                    lenn[i] = ix[i, 1] - ix[i, 0] + 1;
                for (long i = n; i < m; i++)
                    lenn[i] = sizes[i];
                Crystal res = new Crystal(lenn);
                bool flag = true;
                while (flag)
                {
                    // res[I] and this[J] hold full indices here, so one element is copied per
                    // step; dimensions past the given ranges are taken in full starting from 0.
                    res[I] = this[J];
                    flag = false;
                    for (long j = m - 1; j >= 0; j--)
                    {
                        if (I[j] < lenn[j] - 1)
                        {
                            I[j]++;
                            J[j]++;
                            for (long s = j + 1; s < n; s++)
                            {
                                I[s] = 0;
                                J[s] = ix[s, 0];
                            }
                            long k = n;
                            if (k < j + 1)
                                k = j + 1;
                            for (long s = k; s < m; s++)
                            {
                                I[s] = 0;
                                J[s] = 0;
                            }
                            flag = true;
                            break;
                        }
                    }
                }
                return res;
            }
            else return null;
        }
    }

    /// <summary>
    /// Obtaining part of the array from the index array.
    /// For example, the index array is [i1,i2,null,i3]
    /// the resulting array has one dimension less because it consists
    /// of three elements of indices [i1,i2,k,i3] where k is running over
    /// the full range of values
    /// </summary>
    /// <param name="idx">array index, where the elements at the indices which are
    /// retained, and wildcard (-1 long) at those where the extraction is made
    /// from the full range of values</param>
    /// <returns>the resulting array</returns>
    /// <exception cref="System.Exception">if dimensions and indices do not match correctly </exception>
    public object Extract(long[] idx)
    {
        int n = sizes.Length;
        if (idx.Length != sizes.Length)
            throw new CrystalException("Incompatible indices");
        int nhyp = 0;
        for (int i = 0; i < n; i++)
            if (idx[i] == -1)
                nhyp++;
        if (nhyp == 0)
            return this[idx];
        long[] lenn = new long[nhyp];
        nhyp = 0;
        for (int i = 0; i < n; i++)
            if (idx[i] == -1)
                lenn[nhyp++] = sizes[i];
        Crystal res = new Crystal(lenn);
        long[] I = new long[n];
        long[] ress = new long[nhyp];
        for (int i = 0; i < nhyp; i++)
            ress[i] = 0;
        for (int i = 0; i < n; i++)
        {
            if (idx[i] == -1)
                I[i] = 0;
            else
                I[i] = idx[i];
            // Only the upper bound is checked; a negative index other than -1 is not rejected
            // here.
            if (idx[i] >= sizes[i])
                throw new CrystalException("Incompatible indices");
        }
        bool flag = true;
        while (flag)
        {
            res[ress] = this[I];
            flag = false;
            for (int j = nhyp - 1; j >= 0; j--)
            {
                if (ress[j] < res.sizes[j] - 1)
                {
                    ress[j]++;
                    flag = true;
                    break;
                }
                else
                    ress[j] = 0;
            }
            if (!flag) break;
            for (int j = n - 1; j >= 0; j--)
            {
                if (idx[j] == -1)
                {
                    if (I[j] < sizes[j] - 1)
                    {
                        I[j]++;
                        break;
                    }
                    else
                        I[j] = 0;
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Assignment of a part of the array to value from the index array.
    /// For example, the index array is [i1,i2,null,i3]
    /// the value can be an array of dimension one less than the original,
    /// because it consists of four elements of indices [i1,i2,k,i3] where
    /// k is run over the full range of values.
    /// </summary>
    /// <param name="x">an array which should be assigned to part of the original array</param>
    /// <param name="idx">array index, where the elements at the indices which are
    /// retained, and wildcard (-1 long) at those where the full range of values is considered</param>
    /// <exception cref="System.Exception">if dimensions and indices do not match correctly </exception>
    public void Set_Extract(Crystal x, long[] idx)
    {
        int n = sizes.Length;
        if (idx.Length != sizes.Length)
            throw new CrystalException("Incompatible indices");
        int nhyp = 0;
        for (int i = 0; i < n; i++)
            if (idx[i] == -1)
                nhyp++;
        if (nhyp == 0)
        {
            // With no wildcard this is a full-index assignment, so x is cast to double and a
            // Crystal value will throw.
            this[idx] = x;
            return;
        }
        nhyp = 0;
        long[] I = new long[n];
        for (int i = 0; i < n; i++)
        {
            if (idx[i] == -1)
            {
                I[i] = 0;
                // Each wildcard dimension must match the next dimension of x in order; x may have
                // more dimensions than wildcards, and extra ones are not checked.
                if (sizes[i] != x.sizes[nhyp])
                    throw new CrystalException("Incompatible indices");
                nhyp++;
            }
            else
                I[i] = idx[i];
            if (idx[i] >= sizes[i])
                throw new CrystalException("Incompatible indices");
        }
        long[] ress = new long[nhyp];
        for (int i = 0; i < nhyp; i++)
            ress[i] = 0;
        bool flag = true;
        while (flag)
        {
            // x[ress] returns a double only when ress covers every dimension of x, which holds
            // because x must have exactly one dimension per wildcard.
            this[I] = x[ress];
            flag = false;
            for (int j = nhyp - 1; j >= 0; j--)
            {
                if (ress[j] < x.sizes[j] - 1)
                {
                    ress[j]++;
                    flag = true;
                    break;
                }
                else
                    ress[j] = 0;
            }
            if (!flag) break;
            for (int j = n - 1; j >= 0; j--)
            {
                if (idx[j] == -1)
                {
                    if (I[j] < sizes[j] - 1)
                    {
                        I[j]++;
                        break;
                    }
                    else
                        I[j] = 0;
                }
            }
        }
    }

                       
    /// <summary>
    /// Concatenation of multidimensional arrays along the specified dimension.
    /// Only the size of the specified dimensions may be different, all the others must be the same.
    /// </summary>
    /// <param name="dim">dimension to join along</param>
    /// <param name="x">the first array to concatenate</param>
    /// <param name="y">the second array to concatenate</param>
    /// <returns>the resulting array of the same dimension as the original,
    /// only the length along the dimension is increased by the length along the dimension
    /// of the added array</returns>
    /// <exception cref="System.Exception">if dimensions or the lengths do not match (the lengths may coincide only
    /// along the concatenation dimension)</exception>
    public static Crystal Cat(long dim, Crystal x, Crystal y)
    {
        long n = x.sizes.Length;
        long[] lenn = new long[n];
        if (n != y.sizes.Length)
            throw new CrystalException("Incompatible indices");
        for (long i = 0; i < n; i++)
            if (i == dim)
                lenn[i] = x.sizes[i] + y.sizes[i];
            else
            {
                if (x.sizes[i] != y.sizes[i])
                    throw new CrystalException("Incompatible indices");
                lenn[i] = x.sizes[i];
            }
        long[] I = new long[n];
        long[] J = new long[n];
        for (long i = 0; i < n; i++)
        {
            I[i] = 0;
            J[i] = 0;
        }
        Crystal res = new Crystal(lenn);
        bool flag = true;
        while (flag)
        {
            // First pass copies x into the leading part of res; both share indices because x fits
            // inside res along every dimension.
            res[I] = x[I];
            flag = false;
            for (long j = n - 1; j >= 0; j--)
            {
                if (I[j] < x.sizes[j] - 1)
                {
                    I[j]++;
                    for (long k = j + 1; k < n; k++)
                        I[k] = 0;
                    flag = true;
                    break;
                }
            }
        }
        for (long i = 0; i < n; i++)
        {
            I[i] = 0;
            J[i] = 0;
        }
        // Second pass starts along dim right after the copy of x, so y lands at offset
        // x.sizes[dim] in that dimension.
        I[dim] = x.sizes[dim];
        flag = true;
        while (flag)
        {
            res[I] = y[J];
            flag = false;
            for (long j = n - 1; j >= 0; j--)
            {
                if (I[j] < res.sizes[j] - 1)
                {
                    I[j]++;
                    J[j]++;
                    for (long k = j + 1; k < n; k++)
                    {
                        // When an inner dimension resets, the concatenation dimension returns to
                        // x.sizes[dim] and not 0, so y never overwrites the part from x.
                        if (k == dim) I[k] = x.sizes[k];
                        else I[k] = 0;
                        J[k] = 0;
                    }
                    flag = true;
                    break;
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Joins arrays of equal size into an array with one more dimension,
    /// the new first dimension runs over the joined arrays
    /// </summary>
    /// <param name="x">the arrays to join</param>
    /// <returns>resulting multidimensional array</returns>
    /// <exception cref="System.Exception">if the arrays differ in size</exception>
    public static Crystal Link(Crystal[] x)
    {
        long n = x[0].sizes.Length;
        long n1 = n + 1;
        long[] lenn = new long[n1];
        long count = x.Length;
        lenn[0] = count;
        for (int i = 1; i < n1; i++)
            lenn[i] = x[0].sizes[i - 1];
        Crystal res = new Crystal(lenn);
        long len = x[0].v.Length;
        for (long i = 0; i < count; i++)
        {
            // Only total element counts are compared, so arrays of equal count but different
            // shapes are joined using the shape of x[0].
            if (x[i].v.Length != x[0].v.Length)
                throw new CrystalException("Incompatible sizes");
            for (int j = 0; j < len; j++)
                res.v[len * i + j] = x[i].v[j];
        }
        return res;
    }

    // transposes one m * n matrix stored at the given offset
    static void trans1(long m, long n, double[] res, long start, double[] v)
    {
        long src = start;
        for (long i = 0; i < m; i++)
        {
            // Element (i, j) of the m x n source goes to (j, i) of the n x m result, i.e. offset
            // start + j * m + i; dst steps by m for each j.
            long dst = start + i;
            for (long j = 0; j < n; j++)
            {
                res[dst] = v[src + j];
                dst += m;
            }
            src += n;
        }
    }

    /// <summary>
    /// Transposition of the last two dimensions of the array
    /// </summary>
    /// <returns>the transposed array; a copy if there are fewer than two dimensions</returns>
    public Crystal Trans()
    {
        int n = sizes.Length;
        if (n < 2)
            return new Crystal(this);
        long rows = sizes[n - 2];
        long cols = sizes[n - 1];
        long size = rows * cols;
        long[] lenn = (long[])sizes.Clone();
        lenn[n - 1] = rows;
        lenn[n - 2] = cols;
        Crystal res = new Crystal(lenn);
        // The leading dimensions give count independent matrices stored back to back, each of rows
        // * cols values.
        long count = v.Length / size;
        for (long i = 0; i < count; i++)
            trans1(rows, cols, res.v, i * size, v);
        return res;
    }

    /// <summary>
    /// Inserts a dimension of length 1 at the specified position
    /// </summary>
    /// <param name="d">position of the new dimension</param>
    /// <returns>resulting multidimensional array</returns>
    public Crystal Expand(long d)
    {
        int n = sizes.Length;
        int k = (int)d;
        long[] lenn = new long[n + 1];
        for (int i = 0; i < k; i++)
            lenn[i] = sizes[i];
        for (int i = k; i < n; i++)
            lenn[i + 1] = sizes[i];
        // Only the shape changes; the flat values are row-major either way, so a length-1
        // dimension needs no data move.
        lenn[d] = 1;
        // The values are cloned so the new array does not share storage with this one.
        return new Crystal(lenn, (double[])v.Clone());
    }

    /// <summary>
    /// Conversion to an array in which all dimensions are nontrivial
    /// </summary>
    /// <returns>the array without dimensions of length 1,
    /// or the single element if all dimensions are trivial</returns>
    public object Reduce()
    {
        int n = 0;
        for (int i = 0; i < sizes.Length; i++)
            if (sizes[i] > 1)
                n++;
        if (n == 0)
            return v[0];
        long[] lenn = new long[n];
        n = 0;
        for (int i = 0; i < sizes.Length; i++)
            if (sizes[i] > 1)
            {
                lenn[n] = sizes[i];
                n++;
            }
        // Dropping length-1 dimensions keeps the row-major order, so the values are reused as they
        // are after copying.
        return new Crystal(lenn, (double[])v.Clone());
    }


    /// <summary>
    /// Calculates the determinants of square matrices contained in the original
    /// array of dimension at least 2.
    /// </summary>
    /// <returns>the array of determinants of the dimension of the original array minus 2</returns>
    /// <exception cref="System.Exception">if the last two sizes do not match</exception>
    public object Det()
    {
        if (sizes.Length < 2)
            throw new CrystalException("Incorrect sizes");
        int n = sizes.Length;
        int m = (int)(sizes[n - 1]);
        if (m != sizes[n - 2])
            throw new CrystalException("Incorrect sizes");
        // k is the number of m x m matrices packed in v; for sizes 3 x 2 x 2 it is 12 / 2 / 2 = 3.
        int k = v.Length / m / m;
        long[] lenn = new long[n - 2];
        for (int i = 0; i < lenn.Length; i++)
            lenn[i] = sizes[i];
        Crystal res = new Crystal(lenn);

        // A copy of v is passed so the native routine cannot alter this array's values; its return
        // code is not checked.
        Det(res.v, (double[])v.Clone(), k, m);
        // For a single matrix the result has zero dimensions and one element, which is returned as
        // a plain double.
        if (sizes.Length == 2) return res.v[0];
        return res;
    }

    /// <summary>
    /// Solution of systems of linear equations of a certain extended form
    /// </summary>
    /// <param name="a">the left-hand side of the systems of linear equations</param>
    /// <param name="b">the right-hand side of the systems of linear equations: its transposition
    /// replaces the summation along the first dimension</param>
    /// <returns>resulting multidimensional array</returns>
    public static Crystal SolveExtended(Crystal a, Crystal b)
    {
        // Builds the normal equations aᵀa x = aᵀb, so an overdetermined system is solved in the
        // least-squares sense.
        Crystal a1 = a.Trans();
        Crystal a2 = a1 * a;
        Crystal b1 = a1 * b;
        Crystal res = Solve(a2, b1);
        return res;
    }

    public static double power(double x, int i)
    {
        // the degree of a number
        if (i == 0) return 1.0;
        // Values within 1.0e-10 of zero are treated as exactly zero for positive powers; power 0
        // still gives 1.
        if (Math.Abs(x) < 1.0e-10) return 0.0;

        return Math.Pow(x, i);
    }

    /// <summary>
    /// One dimensional polynomial regression
    /// </summary>
    /// <param name="m">is the degree of the polynomial</param>
    /// <param name="x">is a one-dimensional array of values of the argument x</param>
    /// <param name="fx">is a one-dimensional array of the corresponding values of the function</param>
    /// <returns>one-dimensional polynomial regression coefficients</returns>
    public static Crystal Poly1(int m, Crystal x, Crystal fx)
    {
        int n = (int)x.sizes[0];
        if (n != fx.sizes[0])
            throw new CrystalException("Incompatible parameters");

        // Row j of g holds x[j]^0 .. x[j]^(m-1), so m is the number of coefficients and the fit
        // has degree m - 1.
        Crystal g = new Crystal(new long[] { n, m });
        for (int i = 0; i < m; i++)
            for (int j = 0; j < n; j++)
            {
                int jm = j * m + i;
                g.v[jm] = power(x.v[j], i);
            }
        return SolveExtended(g, fx);
    }


    /// <summary>
    /// Two dimensional polynomial regression
    /// </summary>
    /// <param name="m">the grade (height) of the polynomial</param>
    /// <param name="n">the grade (width) of the polynomial</param>
    /// <param name="xy">is a two-dimensional array of pairs of values of arguments x
    /// written with an interval of 2</param>
    /// <param name="fxy">one-dimensional array of corresponding values of the function</param>
    /// <returns>two-dimensional polynomial regression coefficients</returns>
    public static Crystal Poly2(int m, int n, Crystal xy, Crystal fxy)
    {
        int k = (int)xy.sizes[0];
        if (k != fxy.sizes[0])
            throw new CrystalException("Incompatible parameters");

        int mn = m * n;
        Crystal g = new Crystal(new long[] { k, mn });
        for (int i = 0; i < m; i++)
            for (int j = 0; j < n; j++)
                for (int s = 0; s < k; s++)
                {
                    // Column i * n + j of row s holds x^i * y^j, so the solution read back as m x
                    // n puts the coefficient of x^i y^j at [i, j].
                    int e = s * mn + i * n + j;
                    // xy.v is read as interleaved pairs: point s has x at 2s and y at 2s + 1.
                    g.v[e] = power(xy.v[s + s], i) * power(xy.v[s + s + 1], j);
                }

        Crystal r = SolveExtended(g, fxy);
        if (r == null) return null;
        Crystal res = new Crystal(new long[] { m, n });
        // The flat coefficients are reused under an m x n shape; their count is m * n.
        res.v = r.v;
        return res;
    }


    /// <summary>
    /// Three dimensional polynomial regression
    /// </summary>
    /// <param name="m">the grade (height) of the polynomial</param>
    /// <param name="n">the grade (width) of the polynomial</param>
    /// <param name="p">the grade (length) of the polynomial</param>
    /// <param name="xyz">is a three-dimensional array of triples of values of arguments x
    /// written with an interval of 3</param>
    /// <param name="fxyz">one-dimensional array of corresponding values of the function</param>
    /// <returns>three-dimensional polynomial regression coefficients</returns>
    public static Crystal Poly3(int m, int n, int p, Crystal xyz, Crystal fxyz)
    {
        int k = (int)xyz.sizes[0];
        if (k != fxyz.sizes[0])
            throw new CrystalException("Incompatible parameters");

        int mn = m * n * p;
        int mnn = n * p;
        Crystal g = new Crystal(new long[] { k, mn });
        
        for (int i = 0; i < m; i++)
            for (int j = 0; j < n; j++)
                for (int l = 0; l < p; l++)
                    for (int s = 0; s < k; s++)
                    {
                        // Column i * n * p + j * p + l of row s holds x^i y^j z^l, which gives the
                        // m x n x p layout of the result.
                        int e = s * mn + i * mnn + j * p + l;
                        // xyz.v is read as interleaved triples: point s has x at 3s, y at 3s + 1
                        // and z at 3s + 2.
                        g.v[e] = power(xyz.v[s + s + s], i) * power(xyz.v[s + s + s + 1], j) * power(xyz.v[s + s + s + 2], l);
                    }

        Crystal r = SolveExtended(g, fxyz);
        if (r == null) return null;
        Crystal res = new Crystal(new long[] { m, n, p });
        res.v = r.v;
        return res;
    }
    /// <summary>
    /// Solution of systems of linear equations of the specified form
    /// </summary>
    /// <param name="a">the left-hand side of the systems of linear equations</param>
    /// <param name="b">the right-hand side of the systems of linear equations:
    /// with the same number of dimensions as in a</param>
    /// <returns>solution if they have all dimensions coinciding with the dimensions
    //  of the left side or two dimensions are different in the right part,
    //  one of them is the number of equations</returns>
    /// <exception cref="System.Exception">if the dimensions do not match conditions described above
    /// </exception>
    public static Crystal Solve(Crystal a, Crystal b)
    {
        int verify = 0;
        int n = a.sizes.Length;
        int m = (int)a.sizes[n - 1];
        // This check comes after a.sizes[n - 1] has already been read, so a rank-0 a fails earlier
        // with an index error.
        if (a.sizes.Length < 2)
            throw new CrystalException("Incorrect first parameter sizes");
        if (a.sizes[n - 2] != m)
            throw new CrystalException("Incorrect first parameter sizes");
        if (b.sizes.Length > 0 && b.sizes[b.sizes.Length - 1] != m)
            throw new CrystalException("Incompatible parameters");

        if (a.sizes.Length == b.sizes.Length)
        {
            // With equal ranks, the second-to-last size of b is the number of right-hand sides per
            // system, and the result takes b's shape.
            int p = (int)b.sizes[n - 2];
            long k = 1;
            int m1 = n - 2;
            long[] lenn = (long[])b.sizes.Clone();
            for (int i = 0; i < m1; i++)
            {
                if (a.sizes[i] != b.sizes[i])
                    throw new CrystalException("Incompatible parameters");
                // k counts the independent systems, the product of all leading dimensions shared
                // by a and b.
                k = k * b.sizes[i];
            }
            Crystal res = new Crystal(lenn);
            verify = Solve(res.v, (double[])a.v.Clone(), (double[])b.v.Clone(), (int)k, m, p);
            if (verify == 0) return res;
        }
        else if (a.sizes.Length == b.sizes.Length + 1)
        {
            // When b has one dimension fewer than a, each system has a single right-hand side
            // vector.
            int p = 1;
            long k = 1;
            int m1 = n - 2;
            long[] lenn = (long[])b.sizes.Clone();
            for (int i = 0; i < m1; i++)
            {
                if (a.sizes[i] != b.sizes[i])
                    throw new CrystalException("Incompatible parameters");
                k = k * b.sizes[i];
            }
            Crystal res = new Crystal(lenn);
            verify = Solve(res.v, (double[])a.v.Clone(), (double[])b.v.Clone(), (int)k, m, p);
            if (verify == 0) return res;
        }
        else throw new CrystalException("Incompatible parameters");
        // A nonzero code from the native solver gives null rather than an exception.
        return null;
    }

    /// <summary>
    /// Quick multiplication of a matrix by a vector, a vector by a matrix,
    /// in the general case multiplication of three-dimensional arrays - for each
    /// index of the first array [i, j, *] the sum of multiplications of square submatrices
    /// from the range [i, k, * *] and [k, j] for each index value k is calculated as a differential
    /// multiplication of square matrices
    /// </summary>
    /// <param name="a">the left factor</param>
    /// <param name="b">the right factor</param>
    /// <returns>the result of matrix multiplication</returns>
    public static Crystal operator *(Crystal a, Crystal b)
    {
        int n = a.sizes.Length;
        if (b.sizes.Length == n - 1)
        {
            // Matrix-vector case: each m x p matrix of a is multiplied by the p-length vector of b
            // at the same leading index.
            if (b.sizes[n - 2] != a.sizes[n - 1])
                throw new CrystalException("Illegal parameters");

            int m = (int)a.sizes[n - 2];
            int p = (int)a.sizes[n - 1];

            long[] lenn = (long[])b.sizes.Clone();
            lenn[n - 2] = m;
            Crystal res = new Crystal(lenn);
            int m1 = 1;
            for (int i = 0, m2 = n - 2; i < m2; i++)
            {
                m1 *= (int)a.sizes[i];
                if (b.sizes[i] != a.sizes[i])
                    throw new CrystalException("Illegal parameters");
            }
            // The return codes of the native products are not checked in any branch.
            MultiplyMV(res.v, a.v, b.v, m1, m, p);
            return res;
        }
        else if (b.sizes.Length == n + 1)
        {
            // Vector-matrix case: each p-length vector of a is multiplied by the p x q matrix of b
            // at the same leading index.
            if (b.sizes[n - 1] != a.sizes[n - 1])
                throw new CrystalException("Illegal parameters");

            int p = (int)b.sizes[n - 1];
            int q = (int)b.sizes[n];
            long[] lenn = (long[])a.sizes.Clone();
            lenn[n - 1] = q;
            Crystal res = new Crystal(lenn);
            int m1 = 1;
            for (int i = 0; i < n - 1; i++)
            {
                m1 *= (int)a.sizes[i];
                if (b.sizes[i] != a.sizes[i])
                    throw new CrystalException("Illegal parameters");
            }
            MultiplyVM(res.v, a.v, b.v, m1, p, q);
            return res;
        }
        else
        {
            // General case: a and b are assumed to have equal rank, pairing m x p with p x q
            // matrices over matching leading dimensions.
            int m = (int)a.sizes[n - 2];
            int p = (int)a.sizes[n - 1];
            if (p != (int)b.sizes[n - 2])
                throw new CrystalException("Illegal parameters");

            int q = (int)b.sizes[n - 1];

            int m1 = 1;
            int m2 = n - 2;
            long[] lenn = (long[])a.sizes.Clone();
            lenn[n - 1] = q;
            for (int i = 0; i < m2; i++)
            {
                m1 *= (int)a.sizes[i];
                if (b.sizes[i] != a.sizes[i])
                    throw new CrystalException("Illegal parameters");
            }
            Crystal res = new Crystal(lenn);
            Multiply(res.v, a.v, b.v, m1, m, p, q);
            return res;
        }
    }

    /// <summary>
    /// Dividing an array by square matrices
    /// or elementwise division of arrays of equal dimensions,
    /// apparently there is an opportunity for multiplying
    /// an array of matrix-divisors either
    /// from the right (left division by matrix-divisor)
    /// or from the left (division by matrix-divisor on the left),
    /// so in this case the transposition
    /// of the left and right parts will be required when solving
    /// the remaining corresponding systems of linear equations).
    /// </summary>
    /// <param name="b">the dividend</param>
    /// <param name="a">the divisor</param>
    /// <returns>resulting multidimensional array</returns>
    public static Crystal operator /(Crystal b, Crystal a)
    {
        if (a.sizes.Length == b.sizes.Length)
            return Solve(a, b.Trans())?.Trans();
        return Solve(a, b);
    }

    /// <summary>
    /// Elementwise division of a scalar by an array
    /// </summary>
    /// <param name="x">scalar</param>
    /// <param name="a">array</param>
    /// <returns>resulting multidimensional array</returns>
    public static Crystal operator /(double x, Crystal a)
    {
        Crystal res = new Crystal(a);
        for (int i = 0; i < a.v.Length; i++)
            res.v[i] = x / a.v[i];
        return res;
    }

    /// <summary>
    /// Elementwise division of an array by a scalar
    /// </summary>
    /// <param name="a">array</param>
    /// <param name="x">scalar</param>
    /// <returns>resulting multidimensional array</returns>
    public static Crystal operator /(Crystal a, double x) // a is divided by x
    {
        Crystal res = new Crystal(a);
        for (int i = 0; i < a.v.Length; i++)
            res.v[i] = a.v[i] / x;
        return res;
    }

    /// <summary>
    /// Elementwise summation of arrays
    /// </summary>
    /// <param name="a">the first addend</param>
    /// <param name="b">the second addend</param>
    /// <returns>resulting multidimensional array</returns>
    public static Crystal operator +(Crystal a, Crystal b)
    {
        // A shorter b makes the index throw, and the catch turns any failure into null; shapes are
        // never compared, so a b of the same length but another shape is added elementwise.
        try
        {
            Crystal res = new Crystal(a);
            for (int i = 0; i < a.v.Length; i++)
                res.v[i] = a.v[i] + b.v[i];
            return res;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Multiplying an array by a scalar
    /// </summary>
    /// <param name="a">multidimensional array</param>
    /// <param name="x">scalar</param>
    /// <returns>resulting multidimensional array</returns>
    public static Crystal operator *(Crystal a, double x)
    {
        Crystal res = new Crystal(a);
        for (int i = 0; i < a.v.Length; i++)
            res.v[i] = a.v[i] * x;
        return res;
    }

    /// <summary>
    /// Multiplying an array by a scalar
    /// </summary>
    /// <param name="a">multidimensional array</param>
    /// <param name="x">scalar</param>
    /// <returns>resulting multidimensional array</returns>
    public static Crystal operator *(double x, Crystal a)
    {
        Crystal res = new Crystal(a);
        for (int i = 0; i < a.v.Length; i++)
            res.v[i] = a.v[i] * x;
        return res;
    }


    /// <summary>
    /// Adding an array with a scalar
    /// </summary>
    /// <param name="a">multidimensional array</param>
    /// <param name="x">scalar</param>
    /// <returns>resulting multidimensional array</returns>
    public static Crystal operator +(Crystal a, double x)
    {
        Crystal res = new Crystal(a);
        for (int i = 0; i < a.v.Length; i++)
            res.v[i] = a.v[i] + x;
        return res;
    }

    public static Crystal operator +(double x, Crystal a)
    {
        Crystal res = new Crystal(a);
        for (int i = 0; i < a.v.Length; i++)
            res.v[i] = a.v[i] + x;
        return res;
    }

    public static Crystal operator -(Crystal a, Crystal b)
    {
        try
        {
            Crystal res = new Crystal(a);
            for (int i = 0; i < a.v.Length; i++)
                res.v[i] = a.v[i] - b.v[i];
            return res;
        }
        catch
        {
            return null;
        }
    }

    public static Crystal operator -(Crystal a, double x)
    {
        Crystal res = new Crystal(a);
        for (int i = 0; i < a.v.Length; i++)
            res.v[i] = a.v[i] - x;
        return res;
    }

    public static Crystal operator -(double x, Crystal a)
    {
        Crystal res = new Crystal(a);
        for (int i = 0; i < a.v.Length; i++)
            res.v[i] = x - a.v[i];
        return res;
    }

    /// <summary>
    /// Finding the inverse matrix
    /// </summary>
    /// <returns>matrix, inverse to original</returns>
    /// <exception cref="System.Exception">if there is a dimension not equal to 2</exception>
    public Crystal Invert()
    {
        int n = sizes.Length;
        int m = (int)sizes[n - 1];

        if (n < 2 || sizes[n - 2] != m)
            throw new CrystalException("The array cannot be inverted");

        long[] lenn = (long[])sizes.Clone();
        Crystal res = new Crystal(lenn);
        int m2 = m * m;
        // p is the number of m x m matrices; each is set to the identity below.
        int p = res.v.Length / m2;
        for (int i1 = 0; i1 < p; i1++)
        {
            for (int i = 0; i < m; i++)
                for (int j = 0; j < m; j++)
                {
                    if (j == i)
                        res.v[i1 * m2 + i * m + i] = 1;
                    else
                        res.v[i1 * m2 + i * m + j] = 0;
                }
        }
        Crystal res1 = Solve(this, res);
        // Solve is given the identity as the right-hand side with the same rank as this, so each
        // solution comes back row-wise and Trans turns it into the inverse.
        return res1?.Trans();
    }

    /// <summary>
    /// Testing the equality of two arrays with a precision of 1.0e-12
    /// </summary>
    /// <param name="a">the first array</param>
    /// <param name="b">the second array</param>
    /// <returns>true if their sizes and values coincide; false if sizes  do not coincide(how!)
    /// or if the elements do not coincide with a precision of 1.0e-12</returns>
    public static bool Equal(Crystal a, Crystal b)
    {
        int n = a.sizes.Length;
        // Shapes are compared first, so arrays with the same values in different shapes are
        // unequal.
        if (b.sizes.Length != n) return false;
        for (int i = 0; i < n; i++)
            if (a.sizes[i] != b.sizes[i]) return false;
        for (int i = 0; i < a.v.Length; i++)
            if (Math.Abs(a.v[i] - b.v[i]) > 1e-12) return false;
        return true;
    }

    /// <summary>
    /// Converts a text, presented as several numbers enclosed in brackets, whitespaces,
    /// to a multidimensional array
    /// </summary>
    /// <param name="s">initial text</param>
    /// <returns>Multidimensional array of values;
    /// the number of dimensions is equal to the maximum number of nesting brackets, 
    /// the size of the dimension is the maximum number of elements in the dimension
    /// </returns>
    public static Crystal Read(string s)
    {
        // Any parse or shape failure, including a number double.Parse rejects or an uneven
        // nesting, yields null rather than an exception.
        try
        {
            int k = 0;
            List<long> sp = new List<long>();
            List<double> cnt = new List<double>();
            StringBuilder s1 = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                // Any character up to the space, control characters included, separates numbers.
                if (s[i] <= ' ')
                {
                    if (s1.Length != 0)
                        cnt.Add(double.Parse(s1.ToString()));
                    s1 = new StringBuilder();
                }
                else if (s[i] == '[')
                {
                    if (s1.Length != 0)
                        cnt.Add(double.Parse(s1.ToString()));
                    s1 = new StringBuilder();
                    k++;
                    // A new list entry is added only on the first bracket that reaches a new
                    // depth, so sp.Count ends as the deepest nesting level.
                    if (sp.Count < k)
                        sp.Add(0);
                }
                else if (s[i] == ']')
                {
                    if (s1.Length != 0)
                        cnt.Add(double.Parse(s1.ToString()));
                    s1 = new StringBuilder();
                    // sp[k - 1] counts every closed bracket group at depth k, summed over the
                    // whole text, not per parent group.
                    sp[k - 1]++;
                    k--;
                }
                else
                    s1.Append(s[i]);
            }
            long[] lenn = new long[sp.Count];
            // A dimension's length is the number of bracket groups at the next depth divided by
            // the number at this depth; "[[1 2] [3 4] [5 6]]" has 1 outer and 3 inner groups, so
            // the first size is 3 / 1 = 3.
            for (int i = 0; i < lenn.Length - 1; i++)
                lenn[i] = sp[i + 1] / sp[i];
            // The last dimension is the total count of numbers divided by the number of innermost
            // bracket groups; "[[1 2] [3 4] [5 6]]" gives 6 / 3 = 2.
            lenn[lenn.Length - 1] = cnt.Count / sp[lenn.Length - 1];
            Crystal res = new Crystal(lenn, cnt.ToArray());
            return res;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Conversion to a parenthesized string
    /// </summary>
    /// <returns>resulting string</returns>
    public StringBuilder Print1(string format)
    {
        StringBuilder s = new StringBuilder();
        int m = sizes.Length;
        long[] I = new long[m];
        for (int i = 0; i < m; i++)
            I[i] = 0;
        bool flag = true;
        int q = 0;
        s.Append("\n{");
        for (int i = 0; i < m - 1; i++)
            s.Append(string.Format("{0}, ", I[i]));
        // Each output line starts with a header naming the leading indices and the range 0:last of
        // the final dimension.
        s.Append(string.Format("0:{0}", sizes[m - 1] - 1) + "}:");
        while (flag)
        {
            s.Append(string.Format(format, v[q++]));
            flag = false;

            for (int j = m - 1; j >= 0; j--)
            {
                if (I[j] >= sizes[j] - 1)
                    I[j] = 0;
                else
                {
                    I[j]++;
                    flag = true;
                    // Moving along the last dimension stays on the same line; a carry into an
                    // outer dimension starts a new line with its header.
                    if (j >= m - 1)
                        break;

                    s.Append("\n{");
                    for (int j1 = 0; j1 < m - 1; j1++)
                        s.Append(string.Format("{0}, ", I[j1]));
                    s.Append(string.Format("0:{0}", sizes[m - 1] - 1) + "}:");
                    break;
                }
            }
        }
        return s;
    }

    public StringBuilder Print2()
    {
        StringBuilder s = new StringBuilder();
        int m = sizes.Length;
        long[] I = new long[m];
        for (int i = 0; i < m; i++)
            I[i] = 0;
        bool flag = true;
        int q = 0;
        // One opening bracket per dimension starts the text; closing brackets are added as each
        // dimension wraps, so the output has the bracket form Read parses.
        s.Append(new string('[', m));
        while (flag)
        {
            s.Append(string.Format("{0} ", v[q++]));
            flag = false;

            for (int j = m - 1; j >= 0; j--)
            {
                if (I[j] >= sizes[j] - 1)
                {
                    // The trailing space is dropped before a closing bracket, giving "[1 2]"
                    // rather than "[1 2 ]".
                    if (s[s.Length - 1] == ' ')
                        s.Remove(s.Length - 1, 1);
                    s.Append(']');
                    I[j] = 0;
                }
                else
                {
                    I[j]++;
                    flag = true;
                    if (s[s.Length - 1] == ']')
                        s.Append(' ');
                    // After a carry into dimension j, a bracket is reopened for every inner
                    // dimension below it.
                    for (int q1 = j; q1 < m - 1; q1++)
                        s.Append('[');
                    break;
                }
            }
        }
        return s;
    }

    /// <summary>
    /// Converts a typed standard one-to-nine-dimensional array of double numbers
    /// to a multidimensional array of the specified class
    /// </summary>
    /// <param name="z">typed one-to-nine-dimensional array of double numbers</param>
    /// <returns>multidimensional array of the specified class</returns>
    public unsafe static Crystal Convert(double[] z)
    {
        int m = z.Rank;
        long[] lenn = new long[m];
        for (int i = 0; i < m; i++)
            lenn[i] = z.GetLength(i);
        Crystal res = new Crystal(lenn);
        int n = z.Length;
        // Multidimensional .NET arrays are stored in row-major order, so a linear walk from the
        // first element matches the flat layout of v.
        fixed (double* z1 = &z[0]) // the address of the array
            for (int i = 0; i < n; i++)
                res.v[i] = z1[i];
        return res;
    }

    public unsafe static Crystal Convert(double[,] z)
    {
        int m = z.Rank;
        long[] lenn = new long[m];
        for (int i = 0; i < m; i++)
            lenn[i] = z.GetLength(i);
        Crystal res = new Crystal(lenn);
        int n = z.Length;
        fixed (double* z1 = &z[0, 0])
            for (int i = 0; i < n; i++)
                res.v[i] = z1[i];
        return res;
    }

    public unsafe static Crystal Convert(double[, ,] z)
    {
        int m = z.Rank;
        long[] lenn = new long[m];
        for (int i = 0; i < m; i++)
            lenn[i] = z.GetLength(i);
        Crystal res = new Crystal(lenn);
        int n = z.Length;
        fixed (double* z1 = &z[0, 0, 0])
            for (int i = 0; i < n; i++)
                res.v[i] = z1[i];
        return res;
    }
    public unsafe static Crystal Convert(double[, , ,] z)
    {
        int m = z.Rank;
        long[] lenn = new long[m];
        for (int i = 0; i < m; i++)
            lenn[i] = z.GetLength(i);
        Crystal res = new Crystal(lenn);
        int n = z.Length;
        fixed (double* z1 = &z[0, 0, 0, 0])
            for (int i = 0; i < n; i++)
                res.v[i] = z1[i];
        return res;
    }
    public unsafe static Crystal Convert(double[, , , ,] z)
    {
        int m = z.Rank;
        long[] lenn = new long[m];
        for (int i = 0; i < m; i++)
            lenn[i] = z.GetLength(i);
        Crystal res = new Crystal(lenn);
        int n = z.Length;
        fixed (double* z1 = &z[0, 0, 0, 0, 0])
            for (int i = 0; i < n; i++)
                res.v[i] = z1[i];
        return res;
    }
    public unsafe static Crystal Convert(double[, , , , ,] z)
    {
        int m = z.Rank;
        long[] lenn = new long[m];
        for (int i = 0; i < m; i++)
            lenn[i] = z.GetLength(i);
        Crystal res = new Crystal(lenn);
        int n = z.Length;
        fixed (double* z1 = &z[0, 0, 0, 0, 0, 0])
            for (int i = 0; i < n; i++)
                res.v[i] = z1[i];
        return res;
    }
    public unsafe static Crystal Convert(double[, , , , , ,] z)
    {
        int m = z.Rank;
        long[] lenn = new long[m];
        for (int i = 0; i < m; i++)
            lenn[i] = z.GetLength(i);
        Crystal res = new Crystal(lenn);
        int n = z.Length;
        fixed (double* z1 = &z[0, 0, 0, 0, 0, 0, 0])
            for (int i = 0; i < n; i++)
                res.v[i] = z1[i];
        return res;
    }
    public unsafe static Crystal Convert(double[, , , , , , ,] z)
    {
        int m = z.Rank;
        long[] lenn = new long[m];
        for (int i = 0; i < m; i++)
            lenn[i] = z.GetLength(i);
        Crystal res = new Crystal(lenn);
        int n = z.Length;
        fixed (double* z1 = &z[0, 0, 0, 0, 0, 0, 0, 0])
            for (int i = 0; i < n; i++)
                res.v[i] = z1[i];
        return res;
    }
    public unsafe static Crystal Convert(double[, , , , , , , ,] z)
    {
        int m = z.Rank;
        long[] lenn = new long[m];
        for (int i = 0; i < m; i++)
            lenn[i] = z.GetLength(i);
        Crystal res = new Crystal(lenn);
        int n = z.Length;
        fixed (double* z1 = &z[0, 0, 0, 0, 0, 0, 0, 0, 0])
            for (int i = 0; i < n; i++)
                res.v[i] = z1[i];
        return res;
    }

    /// <summary>
    /// Conversion of an one-to-nine-dimensional array of double numbers
    /// to a multidimensional array of the specified class of casting to the array class.
    /// </summary>
    /// <param name="z">arbitrary one-to-nine-dimensional array of double numbers</param>
    /// <returns>multidimensional array of the specified class</returns>
    public static Crystal Convert(Array z)
    {
        // Each rank is tried in turn; any other element type or a rank above nine gives null.
        double[] x1 = z as double[];
        if (x1 != null)
            return Convert(x1);

        double[,] x2 = z as double[,];
        if (x2 != null)
            return Convert(x2);

        double[,,] x3 = z as double[,,];
        if (x3 != null)
            return Convert(x3);

        double[,,,] x4 = z as double[,,,];
        if (x4 != null)
            return Convert(x4);

        double[,,,,] x5 = z as double[,,,,];
        if (x5 != null)
            return Convert(x5);

        double[,,,,,] x6 = z as double[,,,,,];
        if (x6 != null)
            return Convert(x6);

        double[,,,,,,] x7 = z as double[,,,,,,];
        if (x7 != null)
            return Convert(x7);

        double[,,,,,,,] x8 = z as double[,,,,,,,];
        if (x8 != null)
            return Convert(x8);

        double[,,,,,,,,] x9 = z as double[,,,,,,,,];
        if (x9 != null)
            return Convert(x9);

        return null;
    }

    /// <summary>
    /// Converting a one-dimensional array to an untyped double-dimensional array.
    /// </summary>
    /// <returns>an untyped one-dimensional array constructed from the elements of the original array,
    /// with a number of dimensions equal to one</returns>
    public unsafe double[] Convert1()
    {
        double[] res = new double[sizes[0]];
        // The native array's memory is row-major like v, so the values are copied in a linear
        // walk.
        fixed (double* res1 = &res[0])
        {
            for (int i = 0; i < v.Length; i++)
                res1[i] = v[i];
        }
        return res;
    }

    /// <summary>
    /// Converting a two-dimensional array to an untyped double-dimensional array.
    /// </summary>
    /// <returns>an untyped two-dimensional array constructed from the elements of the original array,
    /// with a number of dimensions equal to two</returns>
    public unsafe double[,] Convert2()
    {
        double[,] res = new double[sizes[0], sizes[1]];
        fixed (double* res1 = &res[0, 0])
        {
            for (int i = 0; i < v.Length; i++)
                res1[i] = v[i];
        }
        return res;
    }

    public unsafe double[, ,] Convert3()
    {
        double[, ,] res = new double[sizes[0], sizes[1], sizes[2]];
        fixed (double* res1 = &res[0, 0, 0])
        {
            for (int i = 0; i < v.Length; i++)
                res1[i] = v[i];
        }
        return res;
    }

    public unsafe double[, , ,] Convert4()
    {
        double[, , ,] res = new double[sizes[0], sizes[1], sizes[2], sizes[3]];
        fixed (double* res1 = &res[0, 0, 0, 0])
        {
            for (int i = 0; i < v.Length; i++)
                res1[i] = v[i];
        }
        return res;
    }
    
    public unsafe double[, , , ,] Convert5()
    {
        double[, , , ,] res = new double[sizes[0], sizes[1], sizes[2], sizes[3], sizes[4]];
        fixed (double* res1 = &res[0, 0, 0, 0, 0])
        {
            for (int i = 0; i < v.Length; i++)
                res1[i] = v[i];
        }
        return res;
    }

    public unsafe double[, , , , ,] Convert6()
    {
        double[, , , , ,] res = new double[sizes[0], sizes[1], sizes[2], sizes[3], sizes[4], sizes[5]];
        fixed (double* res1 = &res[0, 0, 0, 0, 0, 0])
        {
            for (int i = 0; i < v.Length; i++)
                res1[i] = v[i];
        }
        return res;
    }

    public unsafe double[, , , , , ,] Convert7()
    {
        double[, , , , , ,] res = new double[sizes[0], sizes[1], sizes[2], sizes[3], sizes[4], sizes[5], sizes[6]];
        fixed (double* res1 = &res[0, 0, 0, 0, 0, 0, 0])
        {
            for (int i = 0; i < v.Length; i++)
                res1[i] = v[i];
        }
        return res;
    }

    public unsafe double[, , , , , , ,] Convert8()
    {
        double[, , , , , , ,] res = new double[sizes[0], sizes[1], sizes[2], sizes[3], sizes[4], sizes[5], sizes[6], sizes[7]];
        fixed (double* res1 = &res[0, 0, 0, 0, 0, 0, 0, 0])
        {
            for (int i = 0; i < v.Length; i++)
                res1[i] = v[i];
        }
        return res;
    }

    public unsafe double[, , , , , , , ,] Convert9()
    {
        double[, , , , , , , ,] res = new double[sizes[0], sizes[1], sizes[2], sizes[3], sizes[4], sizes[5], sizes[6], sizes[7], sizes[8]];
        fixed (double* res1 = &res[0, 0, 0, 0, 0, 0, 0, 0, 0])
        {
            for (int i = 0; i < v.Length; i++)
                res1[i] = v[i];
        }
        return res;
    }
    
    /// <summary>
    /// Conversion to an one-dimensional, one-to-nine-dimensional array of double
    /// numbers with the number of dimensions exactly equal to the number of dimensions
    /// of the original crystal
    /// </summary>
    /// <returns>one-dimensional, one-to-nine-dimensional array of double numbers</returns>
    public Array Convert()
    {
        int n = sizes.Length;
        switch (n)
        {
            case 1:
                return Convert1();
            case 2:
                return Convert2();
            case 3:
                return Convert3();               
            case 4:
                return Convert4();                
            case 5:
                return Convert5();                
            case 6:
                return Convert6();             
            case 7:
                return Convert7();                
            case 8:
                return Convert8();              
            case 9:
                return Convert9();
            // Ranks other than one to nine yield null.
            default:
                return null;
        }
    }

    public void Sort(bool ascending)
    {
        IComparer<double> cmp;
        if (ascending)
            cmp = new Ascending();
        else
            cmp = new Descending();
        // n is the length of the last dimension; with a length of 0 the loop would never advance.
        int n = (int)(sizes[sizes.Length - 1]);
        int k = 0;
        while (k < v.Length)
        {
            // Sorts each run of the last dimension in place; with 2 x 3 sizes the runs are v[0..2]
            // and v[3..5]. Every run has length n because v.Length is the product of all sizes.
            Array.Sort(v, k, n, cmp);
            k += n;
        }
    }
}

/// <summary>
/// Orders doubles from the smallest to the largest (Crystal.Sort).
/// </summary>
public class Ascending : IComparer<double>
{
    public int Compare(double x, double y)
    {
        return x.CompareTo(y);
    }
}

/// <summary>
/// Orders doubles from the largest to the smallest (Crystal.Sort).
/// </summary>
public class Descending : IComparer<double>
{
    public int Compare(double x, double y)
    {
        return y.CompareTo(x);
    }
}
}
