/*
 * Public property-grid item subclass that adds nothing to its base class.
 */
using IS.Core;

namespace IS.Controls
{
	public class ISPropertyGridItemTextBlock : ISPropertyGridItemBase
	{
		public ISPropertyGridItemTextBlock()
		{
		}
	}
}
