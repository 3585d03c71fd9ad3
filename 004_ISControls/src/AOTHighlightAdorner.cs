using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;


namespace IS.Controls
{
    /// <summary>
    /// Draws a 4-pixel orange rounded outline around the adorned element. The fill is transparent,
    /// so the element's own content stays visible beneath it.
    /// </summary>
    public class AOTHighlightAdorner : Adorner
    {
        public AOTHighlightAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Rectangle to highlight (same size as the "AdornedElement").
            Rect rectToHighlight = new Rect(AdornedElement.DesiredSize);

            // Brush to draw with (transparent).
            SolidColorBrush brush = new SolidColorBrush(Colors.Transparent);
            brush.Opacity = 1;

            // Pen to draw with (orange with a thickness of 4).
            Pen pen = new Pen(new SolidColorBrush(Colors.Orange), 4);

            //Draw with a curved edge.
            double radiusX = 3;
            // Equal radii give circular corners, with 3 on both axes. Unequal values would give
            // elliptical corners.
            double radiusY = radiusX;//control it to become a circle or ellipse.

            // Draw a rounded rectangle.
            drawingContext.DrawRoundedRectangle(brush, pen, rectToHighlight, radiusX, radiusY);
        }
    }

}
