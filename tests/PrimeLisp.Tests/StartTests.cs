using Xunit;

namespace PrimeLisp.Tests
{
    public class StartTests
    {
        [Fact]
        public void ConsoleEvaluatesWhatTheRunMenuGivesIt()
        {
            using (Lisp lisp = new Lisp())
            {
                Assert.Equal("3", lisp.Eval("(+ 1 2)"));
                Assert.EndsWith("(1 4 9)", lisp.Eval("(defun sq (x) (* x x))", "(mapcar (function sq) '(1 2 3))"));
            }
        }
    }
}
