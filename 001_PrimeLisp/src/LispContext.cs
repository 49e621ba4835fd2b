/*
 * Bundles the variable, dynamic-variable and function stacks with the symbol table and path into
 * one context. Each Add method returns a new context that shares the unchanged parts and leaves
 * this one untouched.
 */
using PrimeLisp_DLL;

using System.Runtime.CompilerServices;

namespace PrimeLisp
{
    public class LispContext
    {
        public PairStack varStack;

        public PairStack dynStack;

        public FunctionStack fnStack;

        public SystemSymbols symbols;

        public TypedList<string> path;

        public LispContext(PairStack v1, PairStack d1, FunctionStack f1, SystemSymbols s1, TypedList<string> p1)
        {
            varStack = v1;
            dynStack = d1;
            fnStack = f1;
            symbols = s1;
            path = p1;
        }

        /// <summary>
        /// Uses the dynamic stack passed in instead of this context's own, and wraps the current
        /// function stack with fp.
        /// </summary>
        public LispContext AddFunctionPairs(FunctionPairs fp, PairStack dynStack1)
        {
            return new LispContext(varStack, dynStack1, new FunctionStack(fp, fnStack), symbols, path);
        }

        public LispContext AddVarPairs(Pairs vp, PairStack dynStack1)
        {
            return new LispContext(new PairStack(vp, varStack), dynStack1, fnStack, symbols, path);
        }

        public LispContext AddDynVarPair(Pairs dyn)
        {
            return new LispContext(varStack, new PairStack(dyn, dynStack), fnStack, symbols, path);
        }

        /// <summary>
        /// Keeps every part except the variable stack, which becomes null.
        /// </summary>
        public LispContext CreateNonEvalContext()
        {
            return new LispContext(null, dynStack, fnStack, symbols, path);
        }
    }
}
