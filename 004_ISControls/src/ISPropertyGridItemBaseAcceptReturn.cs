/*
 * Property-grid item subclass that adds nothing to its base class.
 */
using IS.Core;

namespace IS.Controls
{
	internal class ISPropertyGridItemBaseAcceptReturn : ISPropertyGridItemBase
	{
		public ISPropertyGridItemBaseAcceptReturn()
		{
		}
	}	
}
