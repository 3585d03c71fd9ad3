using System.Windows;

namespace IS.Controls
{
    /// <summary>
    /// A shape placed, named and copied on an ISCanvas.
    /// </summary>
    public interface IISCanvasShape
    {
        double X { get; set; }

        double Y { get; set; }

        double Width { get; set; }

        double Height { get; set; }

        string ShapeName { get; set; }

        string PrefixShapeName { get; }

        ISCanvas Canvas { get; set; }

        UIElement Clone(ISCanvas canvas);
    }
}
