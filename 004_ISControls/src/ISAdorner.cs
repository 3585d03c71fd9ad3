using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace IS.Controls
{
    /// <summary>
    /// Outline of the selected shape with a handle at each corner; dragging a handle resizes the
    /// shape while the opposite corner stays in place. Moving is done by the canvas itself.
    /// </summary>
    public class ISAdorner : Adorner
    {
        private const double MinimumSize = 5;
        private const double HandleSize = 8;
        private readonly VisualCollection _Visuals;
        private readonly Thumb _TopLeft, _TopRight, _BottomLeft, _BottomRight;
        private readonly Brush _Brush;

        public ISAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            _Brush = ConfigurationData.CurrentConfiguration.CanvasAdornerColor ?? Brushes.MediumBlue;
            _Visuals = new VisualCollection(this);
            _TopLeft = CreateHandle(Cursors.SizeNWSE, true, true);
            _TopRight = CreateHandle(Cursors.SizeNESW, false, true);
            _BottomLeft = CreateHandle(Cursors.SizeNESW, true, false);
            _BottomRight = CreateHandle(Cursors.SizeNWSE, false, false);
        }

        private Thumb CreateHandle(Cursor cursor, bool left, bool top)
        {
            var thumb = new Thumb { Width = HandleSize, Height = HandleSize, Cursor = cursor, Background = _Brush };
            thumb.DragDelta += (sender, e) => Resize(e.HorizontalChange, e.VerticalChange, left, top);
            _Visuals.Add(thumb);
            return thumb;
        }

        private void Resize(double horizontalChange, double verticalChange, bool left, bool top)
        {
            var element = AdornedElement as FrameworkElement;
            if (element == null)
            {
                return;
            }
            double oldWidth = double.IsNaN(element.Width) ? element.ActualWidth : element.Width;
            double oldHeight = double.IsNaN(element.Height) ? element.ActualHeight : element.Height;
            double width = Math.Max(MinimumSize, oldWidth + (left ? -horizontalChange : horizontalChange));
            double height = Math.Max(MinimumSize, oldHeight + (top ? -verticalChange : verticalChange));
            var shape = element as IISCanvasShape;
            if (shape != null)
            {
                if (left)
                {
                    shape.X += oldWidth - width;
                }
                if (top)
                {
                    shape.Y += oldHeight - height;
                }
            }
            element.Width = width;
            element.Height = height;
            InvalidateVisual();
        }

        protected override int VisualChildrenCount => _Visuals.Count;

        protected override Visual GetVisualChild(int index)
        {
            return _Visuals[index];
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var size = AdornedElement.RenderSize;
            double offset = HandleSize / 2;
            _TopLeft.Arrange(new Rect(-offset, -offset, HandleSize, HandleSize));
            _TopRight.Arrange(new Rect(size.Width - offset, -offset, HandleSize, HandleSize));
            _BottomLeft.Arrange(new Rect(-offset, size.Height - offset, HandleSize, HandleSize));
            _BottomRight.Arrange(new Rect(size.Width - offset, size.Height - offset, HandleSize, HandleSize));
            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(null, new Pen(_Brush, 1), new Rect(AdornedElement.RenderSize));
        }
    }
}
