/*
 * Exception holding a label as its message and one public value field.
 */
namespace PrimeLisp
{
	public class CatchTag : SafeException
	{
		public object val;

		public CatchTag(string label, object val1) : base(label)
		{
			val = val1;
		}

	} // CatchTag
} // PrimeLisp
