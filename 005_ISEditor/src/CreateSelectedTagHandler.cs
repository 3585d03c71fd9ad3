using System.Collections.Generic;

namespace IS.Editor
{
    /// <summary>
    /// Hands the rows ticked in the tag-select window to the tab that opened it.
    /// </summary>
    public delegate void CreateSelectedTagHandler(List<SelectTagClassBase> items);
}
