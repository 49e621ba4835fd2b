/*
 * Checks evaluation rules through the console of one shared Lisp fixture, so functions defined by
 * one test stay defined for later tests in the class. The rules covered are nil as a value in
 * clauses, lists and keys, &rest binding, the depth count after non-local exits, late lookup of
 * called functions, closures in flet, throw through eval, Pause while idle, integer results, and
 * error texts.
 */
using Xunit;

namespace PrimeLisp.Tests
{
    public class EvaluatorTests : IClassFixture<Lisp>
    {
        private readonly Lisp lisp;

        public EvaluatorTests(Lisp lisp)
        {
            this.lisp = lisp;
        }

        [Fact]
        public void NilInClausesListsAndKeys()
        {
            // A clause whose test is nil is skipped.
            Assert.Equal("2", lisp.Eval("(cond (nil 1) (t 2))"));
            Assert.Equal("2", lisp.Eval("(case 'a ((nil b) 1) (t 2))"));
            // member returns the tail from the match, and a nil element is found like any other.
            // assoc passes over the pair whose key is nil. nil as a case key matches no key list
            // here, so the t clause answers.
            Assert.Equal("((2) (nil 2) (b . 2) b)",
                lisp.Eval("(list (member 2 '(1 nil 2)) (member nil '(1 nil 2)) (assoc 'b '((nil . 1) (b . 2))) (case nil ((1) 'a) (t 'b)))"));
        }

        [Fact]
        public void RestParameterTakesEverySurplusArgument()
        {
            lisp.Eval("(defun rst (a &rest r) (list a r))");
            // r binds the list of all arguments after a, both in a direct call and through
            // funcall.
            Assert.Equal("((1 (2 3)) (1 (2 3)))", lisp.Eval("(list (rst 1 2 3) (funcall (function rst) 1 2 3))"));
        }

        [Fact]
        public void LeavingAFunctionByThrowOrErrorKeepsTheDepthLimit()
        {
            lisp.Eval("(defun thrower (x) (throw 'done x))");
            lisp.Eval("(defun failer (x) (car x))");
            // Each pass leaves one function by throw and one by an error, 1000 exits in all. The
            // expected 500 requires the call depth to be restored on every one of those exits.
            Assert.Equal("500", lisp.Eval("(let ((i 0)) (while (< i 500) (catch 'done (thrower i)) (ignore-errors (failer i)) (setq i (+ i 1))) i)"));
        }

        [Fact]
        public void CallsFindTheFunctionInForceInTheirContext()
        {
            lisp.Eval("(defun g () 'old)");
            // f looks up g each time it runs, so redefining g changes what f returns.
            lisp.Eval("(defun f () (g))");
            Assert.Equal("old", lisp.Eval("(f)"));
            lisp.Eval("(defun g () 'new)");
            Assert.Equal("new", lisp.Eval("(f)"));
            lisp.Eval("(defun mk (n) (flet ((inner () n)) (inner)))");
            // Each call of mk gets an inner function that sees that call's n.
            Assert.Equal("(1 2)", lisp.Eval("(list (mk 1) (mk 2))"));
        }

        [Fact]
        public void BackquoteFormWrittenOut()
        {
            Assert.Equal("(a (1 2))", lisp.Eval("(backquote (a (1 2)))"));
        }

        [Fact]
        public void EvalLetsAThrowThrough()
        {
            Assert.Equal("thrown", lisp.Eval("(catch 'ev (eval '(throw 'ev 'thrown)))"));
        }

        [Fact]
        public void FletBodyOfTwoForms()
        {
            // print writes 1 before the result, so only the ending is checked.
            Assert.EndsWith("2", lisp.Eval("(flet ((f1 (x) (print x) (+ x 1))) (f1 1))"));
        }

        [Fact]
        public void BreakWhileIdleDoesNotStopTheNextEntry()
        {
            // Pause is pressed with nothing running; the next entry must still evaluate normally.
            lisp.Pause();
            Assert.Equal("7", lisp.Eval("(+ 3 4)"));
        }

        [Fact]
        public void ExptOfANegativeBaseIsAnInteger()
        {
            // (-2)^3 = -8, and it must stay an integer rather than become a float.
            Assert.Equal("(-8 t)", lisp.Eval("(list (expt -2 3) (integerp (expt -2 3)))"));
        }

        [Fact]
        public void DivisionByZeroAndAFailingMacroExpansionAreErrors()
        {
            Assert.Contains("DIVISION BY ZERO", lisp.Eval("(div 7 0)"));
            lisp.Eval("(defmacro bad-expansion (x) (car 5))");
            // The expansion itself fails on (car 5), and the error text replaces the result.
            Assert.Contains("ERROR: car", lisp.Eval("(list 1 (bad-expansion 2) 3)"));
        }

        [Fact]
        public void PrecisionZeroIsAnInteger()
        {
            // The value of (precision 0) is kept, and precision is set back to 12 before the value
            // is printed as the integer 0.
            Assert.Equal("(0 t)", lisp.Eval("(let ((p (precision 0))) (precision 12) (list p (integerp p)))"));
        }
    }
}
