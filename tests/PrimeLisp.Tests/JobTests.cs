/*
 * Sends expressions covering each area of the interpreter through the console of one shared Lisp
 * fixture and compares the printed result text. xUnit builds a new class instance for each test,
 * so each test gets its own random temporary folder, created in the constructor and deleted with
 * its contents in Dispose. Path1 and Quoted build file paths inside that folder, the second as a
 * Lisp string literal.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace PrimeLisp.Tests
{
    /// <summary>
    /// One test for each job the interpreter already does, through the console.
    /// </summary>
    public class JobTests : IClassFixture<Lisp>, IDisposable
    {
        private readonly Lisp lisp;
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public JobTests(Lisp lisp)
        {
            this.lisp = lisp;
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Path1(string name)
        {
            return Path.Combine(dir, name);
        }

        private string Quoted(string name)
        {
            return "\"" + Path1(name) + "\"";
        }

        [Fact]
        public void Numbers()
        {
            // Worked: div 7 2 = 3, mod 7 2 = 1, gcd 12 18 = 6, 2^10 = 1024, and round 2.6 = 3.
            Assert.Equal("(3.5 3 1 4 6 1024 3 3)", lisp.Eval("(list (+ 1 2.5) (div 7 2) (mod 7 2) (sqrt 16) (gcd 12 18) (expt 2 10) (float 3) (round 2.6))"));
            Assert.Contains("ARGUMENT IS NOT A NUMBER", lisp.Eval("(+ 1 'a)"));
        }

        [Fact]
        public void ComparisonsAndPredicates()
        {
            Assert.Equal("(t t t t t t t t)", lisp.Eval("(list (< 1 2) (= 2 2.0) (integerp 3) (floatp 1.5) (stringp \"a\") (symbolp 'a) (eq 'a 'a) (equal '(1 (2)) '(1 (2))))"));
        }

        [Fact]
        public void ListsAndMapping()
        {
            Assert.Equal("((3 2 1) (1 4 9) (b . 2) (3 4) 3)", lisp.Eval("(list (reverse '(1 2 3)) (mapcar (lambda (x) (* x x)) '(1 2 3)) (assoc 'b '((a . 1) (b . 2))) (member 3 '(1 2 3 4)) (length '(1 2 3)))"));
            // The error is given as this exact text, not raised in C#.
            Assert.Equal("INCORRECT ARGUMENT:5 ERROR: car", lisp.Eval("(car 5)"));
        }

        [Fact]
        public void StringsAndCharacters()
        {
            // #\c is at index 2 of "abc", and "bc" starts at index 1 of "abcd".
            Assert.Equal("(\"abcd\" 2 1 t \"xxx\")", lisp.Eval("(list (string-append \"ab\" \"cd\") (char-index #\\c \"abc\") (string-index \"bc\" \"abcd\") (string< \"a\" \"b\") (create-string 3 #\\x))"));
        }

        [Fact]
        public void VectorsAndArrays()
        {
            // subseq "hello" 1 3 takes the characters at indices 1 and 2, "el".
            Assert.Equal("(2 #2a((0 0) (0 0)) 3 \"el\" (2 3))", lisp.Eval("(list (aref (vector 1 2 3) 1) (create-array '(2 2) 0) (length \"abc\") (subseq \"hello\" 1 3) (array-dimensions (create-array '(2 3) 1)))"));
        }

        [Fact]
        public void ControlFlow()
        {
            // return-from skips the 6, throw gives 7, and the loop sums 0+1+2+3+4 = 10.
            Assert.Equal("(5 7 10)", lisp.Eval("(list (block b (return-from b 5) 6) (catch 'c (throw 'c 7)) (let ((i 0) (s 0)) (while (< i 5) (setq s (+ s i)) (setq i (+ i 1))) s))"));
            // go jumps over the setq, so x stays 1.
            Assert.Equal("1", lisp.Eval("(let ((x 1)) (tagbody (go skip) (setq x 2) skip) x)"));
            // The cleanup form runs while the throw passes through, so x is 9.
            Assert.Equal("9", lisp.Eval("(let ((x 0)) (catch 'u (unwind-protect (throw 'u 1) (setq x 9))) x)"));
        }

        [Fact]
        public void DefinitionsAndScope()
        {
            lisp.Eval("(defun fact (n) (if (= n 0) 1 (* n (fact (- n 1)))))");
            // let* lets b see a. In labels, ev and od call each other, so (ev 4) is t and (od 4)
            // is nil.
            Assert.Equal("(120 (1 2) (t nil))", lisp.Eval("(list (fact 5) (let* ((a 1) (b (+ a 1))) (list a b)) "
                + "(labels ((ev (n) (if (= n 0) t (od (- n 1)))) (od (n) (if (= n 0) nil (ev (- n 1))))) (list (ev 4) (od 4))))"));
            lisp.Eval("(defmacro my-inc (v) `(setq ,v (+ ,v 1)))");
            lisp.Eval("(defglobal gg 10)");
            lisp.Eval("(defdynamic dd 1)");
            lisp.Eval("(defun see-dd () (dynamic dd))");
            // The macro changes k in place, making it 2. dynamic-let rebinds dd, and see-dd,
            // called inside it, reads 2.
            Assert.Equal("(2 10 2)", lisp.Eval("(list (let ((k 1)) (my-inc k) k) gg (dynamic-let ((dd 2)) (see-dd)))"));
            // definition returns the source form as written.
            Assert.Equal("(defmacro my-inc (v) `(setq ,v (+ ,v 1)))", lisp.Eval("(definition my-inc)"));
        }

        [Fact]
        public void ReaderAndPrinter()
        {
            Assert.Equal("(31 \"a\\\"b\")", lisp.Eval("(list #x1F \"a\\\"b\")"));
            // ~A prints x plainly, ~S prints it in quotes, ~D gives 10 and ~X gives FF. Only the
            // start is checked because the result is printed after the output.
            Assert.StartsWith("x \"x\" 10 FF", lisp.Eval("(format (standard-output) \"~A ~S ~D ~X~%\" \"x\" \"x\" 10 255)"));
        }

        [Fact]
        public void Objects()
        {
            lisp.Eval("(defclass <animal> () ((name :accessor animal-name :initarg name)))");
            lisp.Eval("(defclass <dog> (<animal>) ())");
            lisp.Eval("(defgeneric speak (a))");
            lisp.Eval("(defmethod speak ((a <animal>)) 'generic)");
            lisp.Eval("(defmethod speak ((a <dog>)) (list 'woof (call-next-method)))");
            // The <dog> method adds woof and, through call-next-method, the <animal> method's
            // result.
            Assert.Equal("(woof generic)", lisp.Eval("(speak (create (class <dog>) 'name \"rex\"))"));
            lisp.Eval("(defmethod speak :before ((a <dog>)) (print 'before))");
            // The :before method prints before the primary method runs.
            Assert.StartsWith("before", lisp.Eval("(speak (create (class <dog>)))"));
            Assert.Equal("(t \"rex\")", lisp.Eval("(list (instancep (create (class <dog>)) (class <animal>)) (animal-name (create (class <dog>) 'name \"rex\")))"));
        }

        [Fact]
        public void ForeignFunctions()
        {
            string dll = "\"" + typeof(PrimeLisp_DLL.Number).Assembly.Location + "\"";
            // Loading the assembly that holds PrimeLisp_DLL.Number lists the functions it defines,
            // among them "val".
            Assert.Contains("\"val\"", lisp.Eval("(loadff " + dll + ")"));
            Assert.Equal("7", lisp.Eval("(val 7)"));
        }

        [Fact]
        public void StreamsAndFiles()
        {
            lisp.Eval("(let ((o (open-output-file " + Quoted("t.txt") + "))) (format o \"hello ~A~%\" 42) (close o))");
            // read-line returns the written line without its newline.
            Assert.Equal("\"hello 42\"", lisp.Eval("(let* ((i (open-input-file " + Quoted("t.txt") + ")) (l (read-line i))) (close i) l)"));
            Assert.Equal("\"a5b\"", lisp.Eval("(let ((s (create-string-output-stream))) (format s \"a~Ab\" 5) (get-output-stream-string s))"));
            Assert.Equal("((1 2) foo)", lisp.Eval("(let ((s (create-string-input-stream \"(1 2) foo\"))) (list (read s) (read s)))"));
            // The binary file uses 16 as its item size. Two items are written, the position is
            // reset to 0 and both are read back; file-length with the same size then gives 2.
            Assert.Equal("((7 300) 2 t)", lisp.Eval("(let ((b (open-io-file " + Quoted("i.bin") + " 16))) (write-item b 7) (write-item b 300) (set-file-position b 0) "
                + "(let ((r (list (read-item b) (read-item b)))) (close b) (list r (file-length " + Quoted("i.bin") + " 16) (probe-file " + Quoted("i.bin") + "))))"));
        }

        [Fact]
        public void LoadEvaluatesAFile()
        {
            File.WriteAllText(Path1("lib.lsp"), "(defun twice (x) (* 2 x))\n(defglobal loaded 21)\n");
            lisp.Eval("(load " + Quoted("lib.lsp") + ")");
            Assert.Equal("42", lisp.Eval("(twice loaded)"));
            File.WriteAllText(Path1("open.lsp"), "(defglobal loaded 1)\n(defun unclosed () (list 1 2)\n");
            // The second file ends inside an unclosed form; the printed result still ends in nil.
            Assert.EndsWith("nil", lisp.Eval("(load " + Quoted("open.lsp") + ")"));
        }

        [Fact]
        public void TimeAndProperties()
        {
            // The value comes first, then the symbol and the property name.
            lisp.Eval("(set-property 1 'sym 'prop)");
            Assert.Equal("(1 t)", lisp.Eval("(list (property 'sym 'prop) (integerp (get-universal-time)))"));
            // decode-time gives a vector of six integers.
            Assert.Matches(@"^#\(\d+ \d+ \d+ \d+ \d+ \d+\)$", lisp.Eval("(decode-time (get-universal-time))"));
        }

        [Fact]
        public void Threads()
        {
            // The status names the finished state together with the thread's value, 3.
            Assert.Equal("(finished 3)", lisp.Eval("(let ((th (create-thread (+ 1 2)))) (thread-wait 5 th) (thread-status th))"));
        }

        [Fact]
        public void ConsoleReadLineAndBreak()
        {
            // The second line is queued as the input that read-line receives.
            Assert.EndsWith("\"typed text\"", lisp.Eval("(read-line)", "typed text"));
            // Eval blocks until the prompt returns, so the endless loop runs on a task while Pause
            // is pressed half a second later.
            Task<string> run = Task.Run(() => lisp.Eval("(while t nil)"));
            System.Threading.Thread.Sleep(500);
            lisp.Pause();
            Assert.Contains("BREAK has been pressed", run.Result);
        }
    }
}
