/*
 * Checks the interpreter's matrix builtins through the console of one shared Lisp fixture: each
 * test sends an expression and compares the printed text, or compares with crystal= where rounding
 * could change the digits. One assertion builds a PrimeLisp_DLL.Crystal directly from its
 * dimensions and its elements in row order.
 */
using Xunit;

namespace PrimeLisp.Tests
{
    public class CrystalTests : IClassFixture<Lisp>
    {
        private readonly Lisp lisp;

        public CrystalTests(Lisp lisp)
        {
            this.lisp = lisp;
        }

        [Fact]
        public void MultipliesMatricesAndAVectorByAMatrix()
        {
            // Worked: row [1 2] times columns [5 7] and [6 8] gives 1*5+2*7=19 and 1*6+2*8=22; row
            // [3 4] gives 43 and 50. The vector [1 2] times the same kind of matrix gives
            // 1*1+2*3=7 and 1*2+2*4=10.
            Assert.Equal("[[19 22] [43 50]]", lisp.Eval("(crystal* [[1 2] [3 4]] [[5 6] [7 8]])"));
            Assert.Equal("[7 10]", lisp.Eval("(crystal* [1 2] [[1 2] [3 4]])"));
        }

        [Fact]
        public void SolvesALinearSystemAndGivesNilForASingularOne()
        {
            // Worked: 2x+y=3 and x+3y=5 give x=0.8, y=1.4. The second system's rows are multiples
            // of each other, so it gives nil. A 3×3 matrix with a two-element vector gives an
            // error text.
            Assert.Equal("[0.8 1.4]", lisp.Eval("(solve-linear [[2 1] [1 3]] [3 5])"));
            Assert.Equal("nil", lisp.Eval("(solve-linear [[1 2] [2 4]] [1 2])"));
            Assert.Contains("Incompatible parameters", lisp.Eval("(solve-linear [[1 2 3] [4 5 6] [7 8 10]] [1 2])"));
        }

        [Fact]
        public void ABadlyScaledMatrixIsNotSingular()
        {
            // Determinant 1e-7*1e7=1, checked to 12 decimals; solving against [1 1] gives [1/1e-7
            // 1/1e7].
            Assert.Equal(1.0, (double)new PrimeLisp_DLL.Crystal(new long[] { 2, 2 }, new[] { 1e-7, 0, 0, 1e7 }).Det(), 12);
            Assert.Equal("t", lisp.Eval("(crystal= (solve-linear [[1e-7 0] [0 1e7]] [1 1]) [1e7 1e-7])"));
        }

        [Fact]
        public void DivisionByASingularMatrixAndAFitWithTooFewPointsGiveNil()
        {
            Assert.Equal("nil", lisp.Eval("(crystal/ [[1 2] [2 4]] [[1 2] [2 4]])"));
            Assert.Equal("nil", lisp.Eval("(polyfit [[0 0] [1 1]] [1 2] 2 2)"));
            Assert.Equal("nil", lisp.Eval("(polyfit [[0 0 0] [1 1 1]] [1 2] 2 2 2)"));
        }

        [Fact]
        public void AnIntegerIsStoredIntoAVector()
        {
            Assert.Equal("[1 5 3]", lisp.Eval("(let ((v [1 2 3])) (set-aref 5 v 1) v)"));
        }

        [Fact]
        public void DividesByAMatrix()
        {
            // The divisor swaps rows and is its own inverse, so the expected result is the
            // dividend with its rows swapped.
            Assert.Equal("[[4 3] [2 1]]", lisp.Eval("(crystal/ [[2 1] [4 3]] [[0 1] [1 0]])"));
        }

        [Fact]
        public void PolyfitRecoversAPolynomial()
        {
            // The samples are 1+2x+3x² at x=0..4 (for example x=3: 1+6+27=34), so the coefficients
            // come back lowest order first.
            Assert.Equal("t", lisp.Eval("(crystal= (polyfit [[0] [1] [2] [3] [4]] [1 6 17 34 57] 3) [1 2 3])"));
        }

        [Fact]
        public void SetExtractSetsARowOfTheFirstArgument()
        {
            // Row 1 of m is replaced in place, so printing m afterwards shows the change.
            Assert.Equal("[[1 2 3] [7 8 9]]", lisp.Eval("(let ((m [[1 2 3] [4 5 6]])) (set-extract m [7 8 9] 1 nil) m)"));
        }
    }
}
