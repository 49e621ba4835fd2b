/*
 * Tests the object system by evaluating Lisp source with Lisp.Eval and comparing the printed
 * result. The tests cover method dispatch, slot options, init errors and before/after ordering.
 * Every test shares one interpreter through the xUnit class fixture. So classes, methods and
 * globals stay defined for later tests, and each test uses its own names.
 */
using Xunit;

namespace PrimeLisp.Tests
{
    public class ObjectTests : IClassFixture<Lisp>
    {
        private readonly Lisp lisp;

        public ObjectTests(Lisp lisp)
        {
            this.lisp = lisp;
        }

        [Fact]
        public void MethodsWithAPlainOrARestParameter()
        {
            lisp.Eval("(defmethod describe-it (x) (list 'it x))");
            Assert.Equal("(it 5)", lisp.Eval("(describe-it 5)"));
            // The integer argument binds x and the leftover arguments 2 and 3 are collected by
            // &rest into one list, giving (1 (2 3)).
            lisp.Eval("(defmethod sum-all ((x <integer>) &rest more) (list x more))");
            Assert.Equal("(1 (2 3))", lisp.Eval("(sum-all 1 2 3)"));
        }

        [Fact]
        public void InitformUnlessAnInitargIsGiven()
        {
            lisp.Eval("(defclass <if> () ((a :accessor ia :initarg a :initform 42)))");
            lisp.Eval("(defclass <if2> (<if>) ())");
            // There are three cases: with no initarg the value is the initform 42, initarg a
            // overrides it with 7, and the subclass <if2> inherits both the slot and its initform.
            Assert.Equal("(42 7 42)", lisp.Eval("(list (ia (create (class <if>))) (ia (create (class <if>) 'a 7)) (ia (create (class <if2>))))"));
        }

        [Fact]
        public void BoundpBeforeAndAfterASlotIsSet()
        {
            lisp.Eval("(defclass <bp> () ((a :initarg a :boundp a-bound-p)))");
            // The boundp reader returns t when the initarg filled the slot. It returns nil when
            // there is neither initarg nor initform.
            Assert.Equal("(t nil)", lisp.Eval("(list (a-bound-p (create (class <bp>) 'a 1)) (a-bound-p (create (class <bp>))))"));
        }

        [Fact]
        public void UnknownInitargGivesTheLispError()
        {
            lisp.Eval("(defclass <pt> () ((x :initarg x)))");
            Assert.Contains("THE INITARG IS NOT RECOGNIZED:z", lisp.Eval("(create (class <pt>) 'z 1)"));
        }

        [Fact]
        public void NullIsASubclassOfSymbol()
        {
            Assert.Equal("t", lisp.Eval("(subclassp (class <null>) (class <symbol>))"));
        }

        [Fact]
        public void ARedefinedMethodReplacesTheOldOne()
        {
            lisp.Eval("(defmethod red ((x <integer>)) 'old)");
            // Same specializer as the method above, so this definition replaces it.
            lisp.Eval("(defmethod red ((x <integer>)) (list 'new (next-method-p)))");
            // With the old method gone there is no next method, so next-method-p gives nil.
            Assert.Equal("(new nil)", lisp.Eval("(red 1)"));
        }

        [Fact]
        public void AfterMethodsRunMostSpecificLast()
        {
            lisp.Eval("(defglobal calls nil)");
            lisp.Eval("(defclass <opt> () ())");
            lisp.Eval("(defclass <opt3> (<opt>) ())");
            foreach (string c in new[] { "<opt>", "<opt3>" })
            {
                // The class name without its angle brackets, used to tag each logged call.
                string n = c.Trim('<', '>');
                lisp.Eval("(defmethod order :before ((x " + c + ")) (setq calls (cons 'b-" + n + " calls)))");
                lisp.Eval("(defmethod order :after ((x " + c + ")) (setq calls (cons 'a-" + n + " calls)))");
            }
            lisp.Eval("(defmethod order ((x <opt>)) (setq calls (cons 'p-opt calls)))");
            // Each method conses its tag onto calls, so reverse gives the call order. Before
            // methods run most specific first, then the primary, then after methods least specific
            // first, ending with a-opt3.
            Assert.Equal("(b-opt3 b-opt p-opt a-opt a-opt3)", lisp.Eval("(progn (order (create (class <opt3>))) (reverse calls))"));
        }

        [Fact]
        public void AMethodIsChosenOnlyWhenEveryParameterHasAnArgument()
        {
            lisp.Eval("(defmethod arity ((a <integer>)) 'one)");
            lisp.Eval("(defmethod arity ((a <integer>) (b <integer>)) 'two)");
            // Each call matches only the method whose parameter count equals its argument count.
            Assert.Equal("(one two)", lisp.Eval("(list (arity 1) (arity 1 2))"));
        }

        [Fact]
        public void SecondArgumentOfAMethodIsEvaluatedOnce()
        {
            lisp.Eval("(defmethod two ((a <integer>) (b <integer>)) (+ a b))");
            // The progn increments cnt as a side effect, so cnt ending at 1 shows the argument ran
            // once.
            Assert.Equal("(3 1)", lisp.Eval("(let ((cnt 0)) (list (two 1 (progn (setq cnt (+ cnt 1)) 2)) cnt))"));
        }
    }
}
