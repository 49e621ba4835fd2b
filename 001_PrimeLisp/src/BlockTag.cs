/*
 * Exception that carries a label as its message plus one public value.
 */
namespace PrimeLisp
{
	public class BlockTag : SafeException
	{
		public object val;

		public BlockTag(string label, object val1) : base(label)
		{
			val = val1;
		}

	} // BlockTag 
} // PrimeLisp
