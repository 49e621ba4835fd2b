/*
 * Tests the reader and printer through Lisp.Eval. The tests cover block comments, how strings and
 * characters print inside lists and vectors, append forms printed back as backquote, format edge
 * cases, and user-macro-p. Every test shares one interpreter through the class fixture.
 */
using Xunit;

namespace PrimeLisp.Tests
{
    public class ReaderPrinterTests : IClassFixture<Lisp>
    {
        private readonly Lisp lisp;

        public ReaderPrinterTests(Lisp lisp)
        {
            this.lisp = lisp;
        }

        [Fact]
        public void BlockCommentIsSkipped()
        {
            Assert.Equal("3", lisp.Eval("#|c|#(+ 1 2)"));
            Assert.Equal("car", lisp.Eval("#|c|#'car"));
            Assert.Equal("(1 2)", lisp.Eval("(list 1 #|c|#2)"));
            Assert.Equal("5", lisp.Eval("#||# 5"));
            // A bar just before the closing |# stays inside the comment.
            Assert.Equal("6", lisp.Eval("#|a||# 6"));
        }

        [Fact]
        public void CharactersInListsAndVectorsAreSeparatedByOneSpace()
        {
            // prin1 prints before its value is returned, so only the start is compared. Strings
            // keep their quotes and characters print as #\c and #\space.
            Assert.StartsWith("(\"s\" #\\c #\\space)", lisp.Eval("(prin1 (list \"s\" #\\c #\\space))"));
            // ~S writes the readable form into the string, which is then shown as a string
            // literal, hence the doubled escapes.
            Assert.Equal("\"(1 \\\"a\\\" #\\\\b)\"", lisp.Eval("(let ((s (create-string-output-stream))) (format s \"~S\" (list 1 \"a\" #\\b)) (get-output-stream-string s))"));
            Assert.Equal("(#\\a #\\space)", lisp.Eval("'(#\\a #\\space)"));
            Assert.Equal("#(\"a\" #\\b)", lisp.Eval("(vector \"a\" #\\b)"));
        }

        [Fact]
        public void BadCharacterNameIsAReaderError()
        {
            Assert.Contains("INCORRECT CHARACTER SYNTAX", lisp.Eval("(characterp #\\zz)"));
        }

        [Fact]
        public void AppendFormPrintsSeparatedElements()
        {
            Assert.StartsWith("`(1 2 3 4)", lisp.Eval("(print '(append '(1 2) '(3 4)))"));
            lisp.Eval("(defun f2 () (append '(1 2) '(3 4)))");
            // The stored definition prints the constant append of two quoted lists as one
            // backquoted list.
            Assert.Equal("(defun f2 nil `(1 2 3 4))", lisp.Eval("(definition f2)"));
            string name = new string('a', 75);
            // Unquoted arguments print as ,@ splices. The 75-character name makes the output long,
            // and removing newlines keeps line breaking out of the comparison.
            Assert.Equal("`(,@x ,@" + name + ")", lisp.Eval("'(append x " + name + ")").Replace("\n", ""));
        }

        [Fact]
        public void FormatDropsATrailingTilde()
        {
            Assert.Equal("trailing  \nnil", lisp.Eval("(format (standard-output) \"trailing ~\")"));
            // ~1R is rejected with a format error instead of producing output.
            Assert.Contains("format error", lisp.Eval("(format (standard-output) \"~1R\" 5)"));
        }

        [Fact]
        public void PrtOfNil()
        {
            Assert.Contains("nil", lisp.Eval("(prt nil)"));
        }

        [Fact]
        public void UserMacroP()
        {
            lisp.Eval("(defmacro m1 (x) x)");
            lisp.Eval("(defun f1 (x) x)");
            // Only the defmacro gives t, not the defun.
            Assert.Equal("(t nil)", lisp.Eval("(list (user-macro-p (function m1)) (user-macro-p (function f1)))"));
        }
    }
}
