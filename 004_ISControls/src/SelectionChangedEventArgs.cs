/*
 * Event arguments carrying the canvas control passed at construction, exposed read-only through
 * the overridable Shape property.
 */
using System;

namespace IS.Controls
{
    public class SelectionChangedEventArgs : EventArgs
    {
        private IISCanvasControl _Shape;

        public SelectionChangedEventArgs(IISCanvasControl s)
        {
            _Shape = s;
        }

        public virtual IISCanvasControl Shape => _Shape;
    }
}
