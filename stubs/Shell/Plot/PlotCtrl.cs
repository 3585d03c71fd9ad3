// Stand-in for the host shell's plot control (AspenTech.Visualisation.Controls.Plot.PlotCtrl): a plain canvas that
// draws each frame's series as lines and symbols, shows the scooters and offers a default-zoom menu.
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AspenTech.Visualisation.Controls.Plot.Wpf;

namespace AspenTech.Visualisation.Controls.Plot
{
    public class PlotCtrl : Canvas
    {
        private readonly PlotArea _Plot = new PlotArea();
        private ContextMenuItems _ContextMenuItems;

        public PlotCtrl()
        {
            ClipToBounds = true;
        }

        public PlotArea Plot
        {
            get { return _Plot; }
        }

        public MouseTrackMode TrackMode { get; set; }

        public ContextMenuItems ContextMenuItems
        {
            get { return _ContextMenuItems; }
            set
            {
                _ContextMenuItems = value;
                ContextMenu = null;
                if ((value & ContextMenuItems.MenuDefaultZoom) != 0)
                {
                    var zoomReset = new MenuItem { Header = "Default zoom" };
                    zoomReset.Click += (s, e) => ResetZoom();
                    ContextMenu = new ContextMenu();
                    ContextMenu.Items.Add(zoomReset);
                }
            }
        }

        public event EventHandler<PlotZoomEventArgs> GraphZoom;

        public void Refresh()
        {
            Children.Clear();
            foreach (var frame in _Plot.Frames)
            {
                var graph = frame.GraphLayout.Graph;
                graph.UpdateChildAxes();
                var bounds = Scale(frame.Bounds);
                foreach (GraphScooter scooter in graph.ScooterCollection)
                {
                    var line = scooter.Renderer.Visual;
                    line.X1 = bounds.Left;
                    line.X2 = bounds.Right;
                    line.Y1 = line.Y2 = bounds.Bottom - scooter.Position * bounds.Height;
                    line.Stroke = new SolidColorBrush(scooter.LineColour);
                    line.StrokeThickness = Math.Max(1, scooter.LineWidth);
                    line.StrokeDashArray = Dashes(scooter.LineStyle);
                    Children.Add(line);
                }
            }
            InvalidateVisual();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Refresh();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            foreach (var frame in _Plot.Frames)
            {
                var bounds = Scale(frame.Bounds);
                if (frame.GraphLayout.BackgroundColour != null)
                {
                    dc.DrawRectangle(frame.GraphLayout.BackgroundColour, null, bounds);
                }
                foreach (var series in frame.GraphLayout.Graph.DataSeriesCollection)
                {
                    DrawSeries(dc, bounds, series);
                }
            }
        }

        private void ResetZoom()
        {
            foreach (var frame in _Plot.Frames)
            {
                frame.GraphLayout.Graph.ZoomReset();
            }
            Refresh();
            GraphZoom?.Invoke(this, new PlotZoomEventArgs(true));
        }

        private Rect Scale(Rect fraction)
        {
            return new Rect(fraction.X * ActualWidth, fraction.Y * ActualHeight, fraction.Width * ActualWidth, fraction.Height * ActualHeight);
        }

        /// <summary>
        /// Scales the series' points to fill bounds; X is a number or a time, otherwise the point's index.
        /// </summary>
        private static void DrawSeries(DrawingContext dc, Rect bounds, IDataSeries series)
        {
            var store = series.DataSource as IPlotDataStore;
            if (!series.Visible || store == null || store.Count == 0)
            {
                return;
            }
            var points = store.Select((p, i) => new Point(ToDouble(p.X, i), ToDouble(p.Y, 0))).ToList();
            double minX = points.Min(p => p.X), maxX = points.Max(p => p.X);
            double minY = points.Min(p => p.Y), maxY = points.Max(p => p.Y);
            Func<Point, Point> map = p => new Point(
                bounds.Left + (maxX > minX ? (p.X - minX) / (maxX - minX) : 0.5) * bounds.Width,
                bounds.Bottom - (maxY > minY ? (p.Y - minY) / (maxY - minY) : 0.5) * bounds.Height);
            if (series.LineStyle != LineStyle.None)
            {
                var pen = new Pen(new SolidColorBrush(series.LineColour), 1) { DashStyle = new DashStyle(Dashes(series.LineStyle), 0) };
                for (int i = 1; i < points.Count; i++)
                {
                    dc.DrawLine(pen, map(points[i - 1]), map(points[i]));
                }
            }
            if (series.SymbolStyle != SymbolStyle.None && series.SymbolScale > 0)
            {
                var brush = new SolidColorBrush(series.SymbolColour);
                foreach (var p in points)
                {
                    dc.DrawEllipse(brush, null, map(p), 2 * series.SymbolScale, 2 * series.SymbolScale);
                }
            }
        }

        private static double ToDouble(object value, double fallback)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).ToOADate();
            }
            if (value is IConvertible && !(value is string))
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            return fallback;
        }

        private static DoubleCollection Dashes(LineStyle style)
        {
            switch (style)
            {
                case LineStyle.Dash:
                case LineStyle.Dashed:
                    return new DoubleCollection { 4, 2 };
                case LineStyle.DashDot:
                    return new DoubleCollection { 4, 2, 1, 2 };
                case LineStyle.DashDotDot:
                    return new DoubleCollection { 4, 2, 1, 2, 1, 2 };
                case LineStyle.Dot:
                    return new DoubleCollection { 1, 2 };
                default:
                    return new DoubleCollection();
            }
        }
    }
}
