/*
 * Stand-in for the native library solve_linear.dll that Crystal.cs (PrimeLisp_DLL) imports and
 * that is not part of these sources. It does the same arithmetic in plain C; the build compiles
 * it into libsolve_linear.so beside PrimeLisp_DLL.dll, where Mono finds it.
 *
 * Every array is row-major, the k problems one after another; each function returns 0 on success.
 */
#include <math.h>
#include <stdlib.h>

/* Gaussian elimination with partial pivoting on the m x m matrix a, applying the same row
   operations to the n right-hand sides in rhs (each a run of m values). Returns the
   determinant; 0 when the matrix is singular. */
static double eliminate(double *a, double *rhs, int m, int n)
{
    /* Each pivot is compared with the largest entry of its own row as given. */
    double det = 1.0, scale[m];
    for (int r = 0; r < m; r++) {
        scale[r] = 0.0;
        for (int c = 0; c < m; c++)
            if (fabs(a[r * m + c]) > scale[r]) scale[r] = fabs(a[r * m + c]);
    }
    for (int col = 0; col < m; col++) {
        int piv = col;
        for (int r = col + 1; r < m; r++)
            if (fabs(a[r * m + col]) > fabs(a[piv * m + col])) piv = r;
        if (fabs(a[piv * m + col]) <= 1e-13 * scale[piv]) return 0.0;
        if (piv != col) {
            for (int c = 0; c < m; c++) {
                double t = a[col * m + c]; a[col * m + c] = a[piv * m + c]; a[piv * m + c] = t;
            }
            double s = scale[col]; scale[col] = scale[piv]; scale[piv] = s;
            for (int j = 0; j < n; j++) {
                double t = rhs[j * m + col]; rhs[j * m + col] = rhs[j * m + piv]; rhs[j * m + piv] = t;
            }
            det = -det;
        }
        double p = a[col * m + col];
        det *= p;
        for (int r = col + 1; r < m; r++) {
            double f = a[r * m + col] / p;
            if (f == 0.0) continue;
            for (int c = col; c < m; c++) a[r * m + c] -= f * a[col * m + c];
            for (int j = 0; j < n; j++) rhs[j * m + r] -= f * rhs[j * m + col];
        }
    }
    return det;
}

int Det(double *x, double *a1, int k, int m)
{
    for (int i = 0; i < k; i++)
        x[i] = m == 0 ? 1.0 : eliminate(a1 + (long)i * m * m, NULL, m, 0);
    return 0;
}

int Solve(double *x, double *a, double *b, int k, int m, int n)
{
    for (int i = 0; i < k; i++) {
        double *ai = a + (long)i * m * m, *bi = b + (long)i * n * m, *xi = x + (long)i * n * m;
        if (m > 0 && eliminate(ai, bi, m, n) == 0.0) return 1;
        for (int j = 0; j < n; j++)
            for (int r = m - 1; r >= 0; r--) {
                double s = bi[j * m + r];
                for (int c = r + 1; c < m; c++) s -= ai[r * m + c] * xi[j * m + c];
                xi[j * m + r] = s / ai[r * m + r];
            }
    }
    return 0;
}

int Multiply(double *c, double *a, double *b, int k, int m, int p, int n)
{
    for (int i = 0; i < k; i++) {
        double *ci = c + (long)i * m * n, *ai = a + (long)i * m * p, *bi = b + (long)i * p * n;
        for (int r = 0; r < m; r++)
            for (int col = 0; col < n; col++) {
                double s = 0.0;
                for (int t = 0; t < p; t++) s += ai[r * p + t] * bi[t * n + col];
                ci[r * n + col] = s;
            }
    }
    return 0;
}

/* Matrix times vector and vector times matrix are products with one column or one row. */
int MultiplyMV(double *c, double *a, double *b, int k, int m, int n)
{
    return Multiply(c, a, b, k, m, n, 1);
}

int MultiplyVM(double *c, double *b, double *a, int k, int m, int n)
{
    return Multiply(c, b, a, k, 1, m, n);
}
