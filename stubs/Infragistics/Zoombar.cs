// Stand-in for the vendor zoom bar and range (Infragistics.Controls): a preview strip with a draggable window over 0..1.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Infragistics.Controls
{
    public class Range
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; }
    }

    public class ZoomChangedEventArgs : EventArgs
    {
        public ZoomChangedEventArgs(Range newRange)
        {
            NewRange = newRange;
        }

        public Range NewRange { get; }
    }

    public class XamZoombar : ContentControl
    {
        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register("Range", typeof(Range), typeof(XamZoombar),
            new FrameworkPropertyMetadata(new Range { Minimum = 0, Maximum = 1 }, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnRangeChanged));
        public static readonly DependencyProperty HorizontalPreviewContentProperty = DependencyProperty.Register("HorizontalPreviewContent", typeof(object), typeof(XamZoombar),
            new FrameworkPropertyMetadata(null, (d, e) => ((XamZoombar)d)._Preview.Content = e.NewValue));

        private readonly ContentPresenter _Preview = new ContentPresenter();
        private readonly Canvas _Canvas = new Canvas { ClipToBounds = true, Background = Brushes.Transparent };
        private readonly Thumb _Window = new Thumb { Opacity = 0.3, Background = Brushes.SteelBlue, Cursor = Cursors.SizeAll };
        private readonly Thumb _Start = new Thumb { Width = 6, Cursor = Cursors.SizeWE };
        private readonly Thumb _End = new Thumb { Width = 6, Cursor = Cursors.SizeWE };

        public XamZoombar()
        {
            MinHeight = 24;
            _Window.DragDelta += (s, e) => Move(e.HorizontalChange, e.HorizontalChange);
            _Start.DragDelta += (s, e) => Move(e.HorizontalChange, 0);
            _End.DragDelta += (s, e) => Move(0, e.HorizontalChange);
            _Canvas.Children.Add(_Window);
            _Canvas.Children.Add(_Start);
            _Canvas.Children.Add(_End);
            _Canvas.SizeChanged += (s, e) => PlaceThumbs();
            var grid = new Grid();
            grid.Children.Add(_Preview);
            grid.Children.Add(_Canvas);
            Content = grid;
        }

        public event EventHandler<ZoomChangedEventArgs> ZoomChanged;

        public Range Range
        {
            get { return (Range)GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }

        public object HorizontalPreviewContent
        {
            get { return GetValue(HorizontalPreviewContentProperty); }
            set { SetValue(HorizontalPreviewContentProperty, value); }
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bar = (XamZoombar)d;
            bar.PlaceThumbs();
            // This stub has no ZoomChanging event for cancelling a change, which the Infragistics
            // zoom bar raises before ZoomChanged.
            bar.ZoomChanged?.Invoke(bar, new ZoomChangedEventArgs(e.NewValue as Range));
        }

        private void Move(double startDelta, double endDelta)
        {
            double width = _Canvas.ActualWidth;
            var range = Range ?? new Range { Maximum = 1 };
            if (width <= 0)
            {
                return;
            }
            double start = Clamp(range.Minimum) + startDelta / width;
            double end = Clamp(range.Maximum) + endDelta / width;
            if (startDelta != 0 && endDelta != 0)
            {
                double shift = Math.Max(-start, Math.Min(0, 1 - end));
                start += shift;
                end += shift;
            }
            start = Clamp(start);
            end = Clamp(end);
            if (end - start > 0.01)
            {
                Range = new Range { Minimum = start, Maximum = end };
            }
        }

        private void PlaceThumbs()
        {
            double width = _Canvas.ActualWidth;
            double height = _Canvas.ActualHeight;
            var range = Range ?? new Range { Maximum = 1 };
            double start = Clamp(range.Minimum) * width;
            double end = Math.Max(start, Clamp(range.Maximum) * width);
            _Window.Width = end - start;
            _Window.Height = height;
            _Start.Height = height;
            _End.Height = height;
            Canvas.SetLeft(_Window, start);
            Canvas.SetLeft(_Start, start);
            Canvas.SetLeft(_End, Math.Max(start, end - _End.Width));
        }

        private static double Clamp(double value)
        {
            return double.IsNaN(value) ? 0 : Math.Max(0, Math.Min(1, value));
        }
    }
}
