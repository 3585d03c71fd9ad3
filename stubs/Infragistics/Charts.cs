// Stand-in for the vendor chart (Infragistics.Controls.Charts): draws category line series against numeric Y axes,
// zoomed through WindowRect and the chart's own zoom bars.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Infragistics.Controls.Charts
{
    /// <summary>
    /// Only two marker kinds exist in this stub, unlike the vendor enum, which also names shapes
    /// such as circles and triangles; no markers are drawn here.
    /// </summary>
    public enum MarkerType { Automatic, None }
    /// <summary>
    /// The vendor enum also has OutsideRight and the inside positions; this stub knows only these
    /// three.
    /// </summary>
    public enum AxisLabelsLocation { OutsideTop, OutsideBottom, OutsideLeft }

    /// <summary>Base of the chart parts: tells the chart to redraw when a property changes.</summary>
    public abstract class ChartPart
    {
        internal event Action Changed;

        protected void Set<T>(ref T field, T value)
        {
            var old = field as INotifyCollectionChanged;
            if (old != null)
            {
                old.CollectionChanged -= Items_CollectionChanged;
            }
            field = value;
            var items = value as INotifyCollectionChanged;
            if (items != null)
            {
                items.CollectionChanged += Items_CollectionChanged;
            }
            OnChanged();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnChanged();
        }

        internal void OnChanged()
        {
            Changed?.Invoke();
        }

        /// <summary>Copies the items; a collection changed meanwhile by another thread gives none this time.</summary>
        internal static object[] Snapshot(IEnumerable items)
        {
            try
            {
                return items?.Cast<object>().ToArray() ?? new object[0];
            }
            catch (InvalidOperationException)
            {
                return new object[0];
            }
        }
    }

    public class AxisLabelSettings : ChartPart
    {
        private double _Extent = double.NaN;
        private Brush _Foreground = Brushes.Black;
        private AxisLabelsLocation _Location;
        private Visibility _Visibility = Visibility.Visible;

        public double Extent { get { return _Extent; } set { Set(ref _Extent, value); } }
        public Brush Foreground { get { return _Foreground; } set { Set(ref _Foreground, value); } }
        public AxisLabelsLocation Location { get { return _Location; } set { Set(ref _Location, value); } }
        public Visibility Visibility { get { return _Visibility; } set { Set(ref _Visibility, value); } }
    }

    public abstract class Axis : ChartPart
    {
        private AxisLabelSettings _LabelSettings;
        private Brush _MajorStroke;
        private Brush _MinorStroke;
        private Brush _Stroke = Brushes.Black;
        private double _TickLength;
        private string _Title;

        public AxisLabelSettings LabelSettings
        {
            get { return _LabelSettings; }
            set
            {
                Set(ref _LabelSettings, value);
                if (value != null)
                {
                    value.Changed += OnChanged;
                }
            }
        }

        /// <summary>
        /// MajorStroke, MinorStroke and TickLength are stored but never read by the drawing code in
        /// this stub, so no gridlines or tick marks appear, unlike the vendor chart.
        /// </summary>
        public Brush MajorStroke { get { return _MajorStroke; } set { Set(ref _MajorStroke, value); } }
        public Brush MinorStroke { get { return _MinorStroke; } set { Set(ref _MinorStroke, value); } }
        public Brush Stroke { get { return _Stroke; } set { Set(ref _Stroke, value); } }
        public double TickLength { get { return _TickLength; } set { Set(ref _TickLength, value); } }
        public string Title { get { return _Title; } set { Set(ref _Title, value); } }

        internal bool LabelsVisible
        {
            get { return LabelSettings == null || LabelSettings.Visibility == Visibility.Visible; }
        }
    }

    public class CategoryXAxis : Axis
    {
        private IEnumerable _ItemsSource;
        private string _Label;

        public IEnumerable ItemsSource { get { return _ItemsSource; } set { Set(ref _ItemsSource, value); } }

        /// <summary>Label text; "{Path}" is replaced by that property of the item.</summary>
        public string Label { get { return _Label; } set { Set(ref _Label, value); } }

        internal string LabelFor(object item)
        {
            if (item == null || string.IsNullOrEmpty(Label))
            {
                return Convert.ToString(item, CultureInfo.CurrentCulture);
            }
            var text = Label;
            int start;
            while ((start = text.IndexOf('{')) >= 0 && text.IndexOf('}', start) > start)
            {
                int end = text.IndexOf('}', start);
                var value = TypeDescriptor.GetProperties(item)[text.Substring(start + 1, end - start - 1)]?.GetValue(item);
                text = text.Substring(0, start) + Convert.ToString(value, CultureInfo.CurrentCulture) + text.Substring(end + 1);
            }
            return text;
        }
    }

    public class NumericYAxis : Axis
    {
        private double _MinimumValue = double.NaN;
        private double _MaximumValue = double.NaN;

        public double MinimumValue { get { return _MinimumValue; } set { Set(ref _MinimumValue, value); } }
        public double MaximumValue { get { return _MaximumValue; } set { Set(ref _MaximumValue, value); } }
    }

    public abstract class Series : ChartPart
    {
        private IEnumerable _ItemsSource;
        private Brush _Brush = Brushes.Blue;
        private DoubleCollection _DashArray;
        private MarkerType _MarkerType;
        private bool _ShowDefaultTooltip;
        private string _Title;

        public IEnumerable ItemsSource { get { return _ItemsSource; } set { Set(ref _ItemsSource, value); } }
        public Brush Brush { get { return _Brush; } set { Set(ref _Brush, value); } }
        public DoubleCollection DashArray { get { return _DashArray; } set { Set(ref _DashArray, value); } }
        public MarkerType MarkerType { get { return _MarkerType; } set { Set(ref _MarkerType, value); } }
        /// <summary>
        /// ShowDefaultTooltip is stored but never read here, so this stub shows no tooltip over a
        /// series, unlike the vendor chart.
        /// </summary>
        public bool ShowDefaultTooltip { get { return _ShowDefaultTooltip; } set { Set(ref _ShowDefaultTooltip, value); } }
        public string Title { get { return _Title; } set { Set(ref _Title, value); } }
    }

    /// <summary>
    /// This stub joins the points with straight segments (LineTo in DrawSeries), unlike the vendor
    /// SplineSeries, which draws a smoothed curve through them.
    /// </summary>
    public class SplineSeries : Series
    {
        private string _ValueMemberPath;
        private CategoryXAxis _XAxis;
        private NumericYAxis _YAxis;

        public string ValueMemberPath { get { return _ValueMemberPath; } set { Set(ref _ValueMemberPath, value); } }
        public CategoryXAxis XAxis { get { return _XAxis; } set { Set(ref _XAxis, value); } }
        public NumericYAxis YAxis { get { return _YAxis; } set { Set(ref _YAxis, value); } }

        internal double[] Values()
        {
            var items = Snapshot(ItemsSource);
            return items.Select(item =>
            {
                var value = item == null || ValueMemberPath == null ? item : TypeDescriptor.GetProperties(item)[ValueMemberPath]?.GetValue(item);
                try
                {
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return double.NaN;
                }
            }).ToArray();
        }
    }

    public class XamDataChart : ContentControl
    {
        public static readonly DependencyProperty WindowRectProperty = DependencyProperty.Register("WindowRect", typeof(Rect), typeof(XamDataChart),
            new FrameworkPropertyMetadata(new Rect(0, 0, 1, 1), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnWindowRectChanged, CoerceWindowRect));

        private readonly PlotArea _Plot;
        private bool _Syncing;

        public XamDataChart()
        {
            _Plot = new PlotArea(this);
            Axes.CollectionChanged += Parts_CollectionChanged;
            Series.CollectionChanged += Parts_CollectionChanged;
            HorizontalZoombar.ZoomChanged += (s, e) => Zoom(e.NewRange, true);
            VerticalZoombar.ZoomChanged += (s, e) => Zoom(e.NewRange, false);
            VerticalZoombar.LayoutTransform = new RotateTransform(90);
            HorizontalZoombarVisibility = Visibility.Collapsed;
            VerticalZoombarVisibility = Visibility.Collapsed;
            var panel = new DockPanel();
            DockPanel.SetDock(HorizontalZoombar, Dock.Bottom);
            DockPanel.SetDock(VerticalZoombar, Dock.Right);
            panel.Children.Add(HorizontalZoombar);
            panel.Children.Add(VerticalZoombar);
            panel.Children.Add(_Plot);
            Content = panel;
        }

        public ObservableCollection<Axis> Axes { get; } = new ObservableCollection<Axis>();
        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();
        public XamZoombar HorizontalZoombar { get; } = new XamZoombar();
        public XamZoombar VerticalZoombar { get; } = new XamZoombar();
        public bool IsHorizontalZoomEnabled { get; set; }
        public bool IsVerticalZoomEnabled { get; set; }

        public Visibility HorizontalZoombarVisibility
        {
            get { return HorizontalZoombar.Visibility; }
            set { HorizontalZoombar.Visibility = value; }
        }

        public Visibility VerticalZoombarVisibility
        {
            get { return VerticalZoombar.Visibility; }
            set { VerticalZoombar.Visibility = value; }
        }

        public Rect WindowRect
        {
            get { return (Rect)GetValue(WindowRectProperty); }
            set { SetValue(WindowRectProperty, value); }
        }

        public double WindowScaleHorizontal
        {
            get { return WindowRect.Width; }
            set { WindowRect = new Rect(WindowRect.X, WindowRect.Y, value, WindowRect.Height); }
        }

        public double WindowScaleVertical
        {
            get { return WindowRect.Height; }
            set { WindowRect = new Rect(WindowRect.X, WindowRect.Y, WindowRect.Width, value); }
        }

        private static object CoerceWindowRect(DependencyObject d, object value)
        {
            var rect = (Rect)value;
            rect.Intersect(new Rect(0, 0, 1, 1));
            return rect.IsEmpty || rect.Width <= 0 || rect.Height <= 0 ? new Rect(0, 0, 1, 1) : rect;
        }

        private static void OnWindowRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (XamDataChart)d;
            var rect = (Rect)e.NewValue;
            chart._Plot.InvalidateVisual();
            if (!chart._Syncing)
            {
                chart._Syncing = true;
                chart.HorizontalZoombar.Range = new Range { Minimum = rect.Left, Maximum = rect.Right };
                chart.VerticalZoombar.Range = new Range { Minimum = rect.Top, Maximum = rect.Bottom };
                chart._Syncing = false;
            }
        }

        private void Zoom(Range range, bool horizontal)
        {
            if (_Syncing || range == null)
            {
                return;
            }
            _Syncing = true;
            var rect = WindowRect;
            WindowRect = horizontal ? new Rect(range.Minimum, rect.Y, range.Maximum - range.Minimum, rect.Height)
                : new Rect(rect.X, range.Minimum, rect.Width, range.Maximum - range.Minimum);
            _Syncing = false;
        }

        private void Parts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (ChartPart part in e.NewItems ?? new ChartPart[0])
            {
                part.Changed += _Plot.Redraw;
            }
            foreach (ChartPart part in e.OldItems ?? new ChartPart[0])
            {
                part.Changed -= _Plot.Redraw;
            }
            _Plot.Redraw();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            double factor = e.Delta > 0 ? 0.8 : 1.25;
            var rect = WindowRect;
            double width = IsHorizontalZoomEnabled ? rect.Width * factor : rect.Width;
            double height = IsVerticalZoomEnabled ? rect.Height * factor : rect.Height;
            WindowRect = new Rect(rect.X + (rect.Width - width) / 2, rect.Y + (rect.Height - height) / 2, width, height);
        }

        /// <summary>Draws the axes and series inside the current window.</summary>
        private class PlotArea : FrameworkElement
        {
            private readonly XamDataChart _Chart;
            private bool _Pending;

            public PlotArea(XamDataChart chart)
            {
                _Chart = chart;
                ClipToBounds = true;
            }

            public void Redraw()
            {
                if (_Pending)
                {
                    return;
                }
                _Pending = true;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    _Pending = false;
                    InvalidateVisual();
                }));
            }

            protected override void OnRender(DrawingContext dc)
            {
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
                var yAxes = _Chart.Axes.OfType<NumericYAxis>().ToList();
                var xAxis = _Chart.Axes.OfType<CategoryXAxis>().FirstOrDefault();
                double left = yAxes.Where(a => a.LabelsVisible).Sum(a => Extent(a, 45));
                double top = xAxis != null && xAxis.LabelsVisible && xAxis.LabelSettings?.Location == AxisLabelsLocation.OutsideTop ? Extent(xAxis, 20) : 0;
                double bottom = xAxis != null && xAxis.LabelsVisible && top == 0 ? Extent(xAxis, 20) : 0;
                var plot = new Rect(left, top, Math.Max(0, ActualWidth - left), Math.Max(0, ActualHeight - top - bottom));
                var window = _Chart.WindowRect;
                dc.PushClip(new RectangleGeometry(new Rect(RenderSize)));
                double x = 0;
                foreach (var axis in yAxes)
                {
                    if (axis.LabelsVisible)
                    {
                        var range = Range(axis);
                        var brush = axis.LabelSettings?.Foreground ?? Brushes.Black;
                        // Only the top and bottom values of each Y axis get a label in this stub,
                        // where the vendor axis spaces labels along its whole length.
                        DrawText(dc, Format(range.Item2 - window.Top * (range.Item2 - range.Item1)), brush, new Point(x, plot.Top));
                        DrawText(dc, Format(range.Item2 - window.Bottom * (range.Item2 - range.Item1)), brush, new Point(x, plot.Bottom - 14));
                        DrawText(dc, axis.Title, brush, new Point(x, plot.Top + plot.Height / 2 - 7));
                        x += Extent(axis, 45);
                    }
                }
                // Only the first Y axis gets an axis line in this stub, and the X axis Stroke is
                // never drawn, unlike the vendor chart, which strokes each axis.
                var stroke = yAxes.FirstOrDefault()?.Stroke;
                if (stroke != null)
                {
                    dc.DrawLine(new Pen(stroke, 1), plot.TopLeft, plot.BottomLeft);
                }
                var items = ChartPart.Snapshot(xAxis?.ItemsSource);
                if (items.Length > 0 && xAxis.LabelsVisible)
                {
                    int first = (int)Math.Ceiling(window.Left * (items.Length - 1));
                    int last = (int)Math.Floor(window.Right * (items.Length - 1));
                    double y = top > 0 ? 0 : plot.Bottom + 2;
                    // Only the first and last visible categories get a label, always in black
                    // regardless of the axis Foreground, unlike the vendor axis, which labels
                    // categories along its length.
                    DrawText(dc, xAxis.LabelFor(items[first]), Brushes.Black, new Point(plot.Left, y));
                    var text = MakeText(xAxis.LabelFor(items[last]), Brushes.Black);
                    dc.DrawText(text, new Point(Math.Max(plot.Left, plot.Right - text.Width), y));
                }
                dc.PushClip(new RectangleGeometry(plot));
                foreach (var series in _Chart.Series.OfType<SplineSeries>())
                {
                    DrawSeries(dc, series, plot, window);
                }
                dc.Pop();
                dc.Pop();
            }

            private void DrawSeries(DrawingContext dc, SplineSeries series, Rect plot, Rect window)
            {
                var values = series.Values();
                if (values.Length < 2 || series.Brush == null)
                {
                    return;
                }
                var range = Range(series.YAxis, values);
                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    bool open = false;
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (double.IsNaN(values[i]))
                        {
                            open = false;
                            continue;
                        }
                        double fx = (double)i / (values.Length - 1);
                        double fy = 1 - (values[i] - range.Item1) / (range.Item2 - range.Item1);
                        var point = new Point(plot.Left + (fx - window.Left) / window.Width * plot.Width, plot.Top + (fy - window.Top) / window.Height * plot.Height);
                        if (open)
                        {
                            context.LineTo(point, true, false);
                        }
                        else
                        {
                            context.BeginFigure(point, false, false);
                            open = true;
                        }
                    }
                }
                geometry.Freeze();
                var pen = new Pen(series.Brush, 1.5);
                if (series.DashArray != null)
                {
                    pen.DashStyle = new DashStyle(series.DashArray, 0);
                }
                dc.DrawGeometry(null, pen, geometry);
            }

            private Tuple<double, double> Range(NumericYAxis axis, double[] values = null)
            {
                double min = axis?.MinimumValue ?? double.NaN;
                double max = axis?.MaximumValue ?? double.NaN;
                if (double.IsNaN(min) || double.IsNaN(max))
                {
                    var data = (values ?? _Chart.Series.OfType<SplineSeries>().Where(s => s.YAxis == axis).SelectMany(s => s.Values()).ToArray()).Where(v => !double.IsNaN(v)).ToArray();
                    min = double.IsNaN(min) ? (data.Length > 0 ? data.Min() : 0) : min;
                    max = double.IsNaN(max) ? (data.Length > 0 ? data.Max() : 1) : max;
                }
                return max > min ? Tuple.Create(min, max) : Tuple.Create(min - 1, min + 1);
            }

            private static double Extent(Axis axis, double fallback)
            {
                var extent = axis.LabelSettings?.Extent ?? double.NaN;
                return double.IsNaN(extent) ? fallback : extent;
            }

            private static string Format(double value)
            {
                return value.ToString("G4", CultureInfo.CurrentCulture);
            }

            private FormattedText MakeText(string text, Brush brush)
            {
                return new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11, brush,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip);
            }

            private void DrawText(DrawingContext dc, string text, Brush brush, Point origin)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    dc.DrawText(MakeText(text, brush), origin);
                }
            }
        }
    }
}
