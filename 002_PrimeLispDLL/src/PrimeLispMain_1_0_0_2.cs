/*
 * Defines a record of a class's name, parent name, CLR type and signature, plus an exception type
 * that carries only a message and a multi-dimensional loop driver. Loop.Execute steps through
 * every index tuple in a set of inclusive ranges and calls a delegate once per tuple.
 */
using System;

using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace PrimeLisp_DLL
{
    #region ClassDefinitions

    public class LispClass
    {
        public string class_name;
        public string parent;
        public Type tp;
        /// <summary>
        /// Not set by the constructor, so it stays null unless assigned afterwards.
        /// </summary>
        public string signature;

        public LispClass(string name, string parent1, Type object_type)
        {
            class_name = name;
            parent = parent1;
            tp = object_type;
        }
    }

    #endregion

    #region Exceptions

    public class CrystalException : Exception
    {
        public CrystalException(string message)
            : base(message)
        {
        }
    }

    #endregion

    #region CompilationUnitAndParser

    public class Loop
    {
        public delegate void Expression(long[] indices);

        /// <summary>
        /// Odometer iteration: row r of ranges is the inclusive low and high of dimension r, and
        /// the last dimension changes fastest. Example: {{0,1},{5,6}} calls ex with (0,5), (0,6),
        /// (1,5), (1,6). Any range with low greater than high means no calls, and rank 0 gives a
        /// single call with an empty array. The same indices array is passed each time and then
        /// changed, so ex must copy it to keep a tuple.
        /// </summary>
        public static void Execute(long[,] ranges, Loop.Expression ex)
        {
            int rank = ranges.GetLength(0);
            long[] indices = new long[rank];
            long r;
            for (r = 0; r < rank; r++)
            {
                if (ranges[r, 0] > ranges[r, 1])
                {
                    return;
                }
                indices[r] = ranges[r, 0];
            }
            bool go_on = true;
            while (go_on)
            {
                ex(indices);
                go_on = false;
                for (long i = rank - 1; i >= 0; i--)
                {
                    if (indices[i] < ranges[i, 1])
                    {
                        indices[i]++;
                        for (long j = i + 1; j < rank; j++)
                        {
                            indices[j] = ranges[j, 0];
                        }
                        go_on = true;
                        break;
                    }
                }
            }
        }
    }

    #endregion

}
