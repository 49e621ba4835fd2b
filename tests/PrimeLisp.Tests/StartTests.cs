/*
 * Creates fresh interpreters outside any fixture and checks basic evaluation. It also checks that
 * reading, parsing and converting numbers use a decimal point whatever the default thread culture
 * is.
 */
using System.Globalization;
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
                // Two forms in one call, and only the end of the result, the mapcar value, is
                // checked.
                Assert.EndsWith("(1 4 9)", lisp.Eval("(defun sq (x) (* x x))", "(mapcar (function sq) '(1 2 3))"));
            }
        }

        [Fact]
        public void DecimalPointUnderACommaCulture()
        {
            CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
            // de-DE writes decimals with a comma, and the interpreter is created after the switch
            // so it runs under it. finally restores the old default even if an assertion fails.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (Lisp comma = new Lisp())
                {
                    Assert.Equal("(1.5 2.5 \"0.5\")", comma.Eval("(list 1.5 (parse-number \"2.5\") (convert 0.5 <string>))"));
                }
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }
    }
}
