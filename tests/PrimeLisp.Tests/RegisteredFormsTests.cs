/*
 * Tests extra registered forms: with-handler, predicates for system forms, threads and windows,
 * and the *extended_syntax* switch that controls brace lists.
 */
using Xunit;

namespace PrimeLisp.Tests
{
    public class RegisteredFormsTests : IClassFixture<Lisp>
    {
        private readonly Lisp lisp;

        public RegisteredFormsTests(Lisp lisp)
        {
            this.lisp = lisp;
        }

        [Fact]
        public void WithHandlerCatchesAnErrorAndLetsAThrowThrough()
        {
            // The handler receives the error message and a source string, and its return value
            // becomes the form's value.
            Assert.Equal("(caught \"INCORRECT ARGUMENT:5\" \"ERROR: car\")",
                lisp.Eval("(with-handler (lambda (msg src) (list 'caught msg src)) (car 5))"));
            // A throw is not handled as an error, so it reaches the catch.
            Assert.Equal("thrown", lisp.Eval("(catch 'wt (with-handler (lambda (msg src) 'handled) (throw 'wt 'thrown)))"));
        }

        [Fact]
        public void PredicatesForSystemFormsWindowsAndThreads()
        {
            lisp.Eval("(defun uf (x) x)");
            Assert.Equal("(t nil)", lisp.Eval("(list (system-form-p (function car)) (system-form-p (function uf)))"));
            Assert.Equal("(t nil)", lisp.Eval("(list (threadp (create-thread (+ 1 2))) (threadp 5))"));
            lisp.Eval("(defglobal pw (create-window \"p\" 10 10 200 100 #xFFFFFF nil))");
            Assert.Equal("(t nil)", lisp.Eval("(list (windowp pw) (windowp 5))"));
            // Closes the window so it does not outlive the test.
            lisp.Eval("(close pw)");
        }

        [Fact]
        public void ExtendedSyntaxVariableSwitchesBraceLists()
        {
            Assert.Equal("a", lisp.Eval("(car '{a 1 2 a})"));
            // Both forms go in one call. With the switch off, the brace list no longer reads so
            // that car gives a.
            Assert.NotEqual("a", lisp.Eval("(setq *extended_syntax* nil)", "(car '{a 1 2 a})"));
            // Restored because later tests share this interpreter.
            lisp.Eval("(setq *extended_syntax* t)");
        }
    }
}
