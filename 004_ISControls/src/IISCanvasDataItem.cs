using IS.Core;

namespace IS.Controls
{
    /// <summary>
    /// A shape that keeps its saved XML in a CanvasDataItem of the canvas.
    /// </summary>
    public interface IISCanvasDataItem
    {
        CanvasDataItem DataItem { get; set; }

        void UpdateDataItem(string data);
    }
}
