/*
 * Event data for palette selection changes; AOTPaletteItem is null when the selection was cleared.
 */
using System;

namespace IS.Controls
{
    public class ISPaletteItemSelectionChangedEventArgs : EventArgs
    {
        public ISPaletteItem AOTPaletteItem { get; set; }
        public ISPaletteItemSelectionChangedEventArgs(ISPaletteItem aotPaletteItem)
        {
            AOTPaletteItem = aotPaletteItem;
        }
    }
}
