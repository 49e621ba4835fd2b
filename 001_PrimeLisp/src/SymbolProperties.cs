/*
 * String-keyed dictionary of arbitrary object values with only a default constructor.
 */
using System.Collections.Generic;

using PrimeLisp_DLL;

namespace PrimeLisp
{
	public class SymbolProperties: Dictionary<string, object>
	{
		public SymbolProperties() {}
	}
}
