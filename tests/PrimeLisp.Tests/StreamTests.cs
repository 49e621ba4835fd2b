/*
 * Tests string, text and binary file streams through Lisp.Eval. xUnit builds a new instance for
 * each test, so each test gets its own random temporary directory, which Dispose deletes with its
 * contents. The interpreter is shared through the class fixture. File turns a name in that
 * directory into a quoted Lisp string for splicing into source.
 */
using System;
using System.IO;
using Xunit;

namespace PrimeLisp.Tests
{
    public class StreamTests : IClassFixture<Lisp>, IDisposable
    {
        private readonly Lisp lisp;
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public StreamTests(Lisp lisp)
        {
            this.lisp = lisp;
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string File(string name)
        {
            // Quoted so the path is read as a Lisp string literal.
            return "\"" + Path.Combine(dir, name) + "\"";
        }

        [Fact]
        public void ReadLineAfterReadGivesTheRestOfTheLine()
        {
            // read stops after abc, so read-line returns the rest of that line including its
            // leading space.
            Assert.Equal("(abc \" def\")", lisp.Eval("(let ((s (create-string-input-stream (string-append \"abc def\" (create-string 1 #\\newline) \"second line\")))) (list (read s) (read-line s)))"));
            // With nothing after abc on its line, read-line returns the next line, "line2".
            Assert.Equal("(abc \"line2\")", lisp.Eval("(let ((s (create-string-input-stream (string-append \"abc\" (create-string 1 #\\newline) \"line2\")))) (list (read s) (read-line s)))"));
        }

        [Fact]
        public void TextStreamMethodsEvaluateTheirArgument()
        {
            lisp.Eval("(let ((o (open-output-file " + File("t.txt") + "))) (print: o (list 1 2)) (close o))");
            // print: wrote one form, so the second read: reaches end of file and returns the
            // supplied value eof.
            Assert.Equal("((1 2) eof)", lisp.Eval("(let* ((i (open-input-file " + File("t.txt") + ")) (r (list (read: i 'eof) (read: i 'eof)))) (close i) r)"));
        }

        [Fact]
        public void ReadingPastTheEndOfANumberFileGivesNil()
        {
            // One item is written to each file, so after set-file-position 5 the reads are past
            // the end and both return nil.
            Assert.Equal("(nil nil)", lisp.Eval("(let ((b (open-io-file " + File("i.bin") + " 16)) (f (open-io-file " + File("f.bin") + " '<float>))) "
                + "(write-item b 7) (write-item f 1.5) (set-file-position b 5) (set-file-position f 5) "
                + "(let ((r (list (read-item b) (read-item f)))) (close b) (close f) r))"));
        }

        [Fact]
        public void FileLengthWithASignedWidth()
        {
            // Read with the same width -16, file-length counts items, so four writes give 4.
            Assert.Equal("4", lisp.Eval("(let ((b (open-io-file " + File("s.bin") + " -16))) (write-item b 1) (write-item b -2) (write-item b 3) (write-item b 4) (close b) (file-length " + File("s.bin") + " -16))"));
        }

        [Fact]
        public void FileLengthOfAFileOpenForInput()
        {
            System.IO.File.WriteAllText(Path.Combine(dir, "r.txt"), "12345678");
            // The eight characters counted at width 8 give 8, while the file is still open for
            // input.
            Assert.Equal("8", lisp.Eval("(let* ((i (open-input-file " + File("r.txt") + ")) (n (file-length " + File("r.txt") + " 8))) (close i) n)"));
        }

        [Fact]
        public void OpenIOFileEvaluatesItsWidthOnce()
        {
            // The counter ends at 1, so the width form was evaluated only once.
            Assert.Equal("(1)", lisp.Eval("(let ((n 0)) (close (open-io-file " + File("o.bin") + " (progn (setq n (+ n 1)) 16))) (list n))"));
        }
    }
}
