/*
 * Exception carrying a fixed message for expressions the printer cannot render.
 */
using System;
using PrimeLisp_DLL;

namespace PrimeLisp
{
    public class PrintException : Exception
    {
        public PrintException()
            : base("PRINTING ERROR: Expression cannot be printed")
        { }
    }
}
