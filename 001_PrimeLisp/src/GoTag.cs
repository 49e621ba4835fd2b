/*
 * Exception that carries only a label, passed through as its message.
 */
namespace PrimeLisp
{
	public class GoTag : SafeException
	{
		public GoTag(string label1) : base(label1)
		{}

	} // GoTag
} // PrimeLisp
