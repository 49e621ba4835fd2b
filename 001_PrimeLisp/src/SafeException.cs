/*
 * Exception base whose one constructor passes a label through as the message.
 */
using System;

namespace PrimeLisp
{
	public class SafeException : Exception
	{
		public SafeException(string label) : base(label)
		{}
	} // SafeException
} // PrimeLisp
