// Stand-in for the host shell's plot library graph model (AspenTech.Visualisation.Controls.Plot): the graph with
// its axes, series and scooters, its layout, and the frames a plot control shows.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AspenTech.Visualisation.Controls.Plot.Wpf;

namespace AspenTech.Visualisation.Controls.Plot
{
    public class Graph
    {
        private readonly ObservableCollection<IDataSeries> _DataSeriesCollection = new ObservableCollection<IDataSeries>();
        private readonly ObservableCollection<IGraphScooter> _ScooterCollection = new ObservableCollection<IGraphScooter>();

        public Graph()
        {
            Axes = new GraphAxes(this);
            GraphLayout = new GraphLayout(this);
        }

        public GraphAxes Axes { get; private set; }

        public GraphLayout GraphLayout { get; private set; }

        public PlotAxesStyle AxesStyle { get; set; }

        public string Title { get; set; }

        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }

        public ObservableCollection<IDataSeries> DataSeriesCollection
        {
            get { return _DataSeriesCollection; }
        }

        public ObservableCollection<IGraphScooter> ScooterCollection
        {
            get { return _ScooterCollection; }
        }

        public event EventHandler<ChildYAxisEventArgs> ChildYAxisGenerated;

        public IDataSeries NewDataSeries()
        {
            var series = new DataSeries();
            _DataSeriesCollection.Add(series);
            return series;
        }

        public IGraphScooter NewScooter()
        {
            var scooter = new GraphScooter();
            _ScooterCollection.Add(scooter);
            return scooter;
        }

        public void DeleteScooter(IGraphScooter scooter)
        {
            _ScooterCollection.Remove(scooter);
        }

        public void ZoomReset()
        {
            foreach (var axis in Axes.All)
            {
                axis.ZoomReset();
            }
        }

        /// <summary>
        /// With a multi-axis style each series' axis group gets its own child of the left axis.
        /// </summary>
        internal void UpdateChildAxes()
        {
            if (AxesStyle == PlotAxesStyle.KamInv)
            {
                return;
            }
            var left = (IMultiGraphAxis)Axes.GetAxis(PlotAxisID.AxisLeft);
            foreach (var series in _DataSeriesCollection)
            {
                left.Stretch(double.NaN, series);
            }
        }

        internal void OnChildYAxisGenerated(IGraphAxis child)
        {
            ChildYAxisGenerated?.Invoke(this, new ChildYAxisEventArgs(child));
        }
    }

    /// <summary>
    /// The graph's axes by id; XAxis, AxisBottom and PlotAxisBottomStandard name the bottom axis,
    /// YAxis, AxisLeft and PlotAxisLeftStandard the left one.
    /// </summary>
    public class GraphAxes
    {
        private readonly Dictionary<PlotAxisID, GraphAxis> _Axes = new Dictionary<PlotAxisID, GraphAxis>();

        internal GraphAxes(Graph graph)
        {
            var bottom = new GraphAxis(graph);
            var left = new GraphAxis(graph);
            _Axes[PlotAxisID.XAxis] = _Axes[PlotAxisID.AxisBottom] = _Axes[PlotAxisID.PlotAxisBottomStandard] = bottom;
            _Axes[PlotAxisID.YAxis] = _Axes[PlotAxisID.AxisLeft] = _Axes[PlotAxisID.PlotAxisLeftStandard] = left;
            _Axes[PlotAxisID.SubAxis1] = new GraphAxis(graph);
            _Axes[PlotAxisID.SubAxis2] = new GraphAxis(graph);
        }

        internal IEnumerable<IGraphAxis> All
        {
            get { return new HashSet<IGraphAxis>(_Axes.Values); }
        }

        public IGraphAxis GetAxis(PlotAxisID id)
        {
            return _Axes[id];
        }
    }

    public class GraphLayout
    {
        internal GraphLayout(Graph graph)
        {
            Graph = graph;
        }

        internal Graph Graph { get; private set; }

        public bool AutoElementVisibility { get; set; }

        public Brush BackgroundColour { get; set; }

        public GraphElementPosition LegendPosition { get; set; }

        public Color LegendColour { get; set; }

        public int LegendPointSize { get; set; }

        public FontFamily LegendFontFamily { get; set; }

        public FontWeight LegendFontWeight { get; set; }

        public TextDecorationCollection LegendTextDecorations { get; set; }

        public GraphTitlePosition TitlePosition { get; set; }

        public int TitlePointSize { get; set; }

        public Color TitleColour { get; set; }
    }

    public interface IPlotFrame
    {
        GraphLayout GraphLayout { get; }
    }

    internal class PlotFrame : IPlotFrame
    {
        public GraphLayout GraphLayout { get; set; }

        /// <summary>
        /// Position and size as fractions of the plot control.
        /// </summary>
        public Rect Bounds { get; set; }
    }

    /// <summary>
    /// The frames a plot control shows, each drawing one graph's layout.
    /// </summary>
    public class PlotArea
    {
        private readonly List<PlotFrame> _Frames = new List<PlotFrame>();

        internal IEnumerable<PlotFrame> Frames
        {
            get { return _Frames; }
        }

        public IPlotFrame CreateFrame(Rect bounds, GraphLayout layout)
        {
            var frame = new PlotFrame { Bounds = bounds, GraphLayout = layout };
            _Frames.Add(frame);
            return frame;
        }
    }

    public interface IGraphScooter
    {
        Color LineColour { get; set; }

        LineStyle LineStyle { get; set; }

        int LineWidth { get; set; }

        PlotAxisID LinkedAxisId { get; set; }

        ScooterType ScooterType { get; set; }

        bool ShowIntersectTicks { get; set; }

        bool ShowIntersectValues { get; set; }

        ScooterRenderer Renderer { get; }

        void SetFractionalPosition(double fraction);
    }

    internal class GraphScooter : IGraphScooter
    {
        private readonly ScooterRenderer _Renderer = new ScooterRenderer();

        public Color LineColour { get; set; }

        public LineStyle LineStyle { get; set; }

        public int LineWidth { get; set; }

        public PlotAxisID LinkedAxisId { get; set; }

        public ScooterType ScooterType { get; set; }

        public bool ShowIntersectTicks { get; set; }

        public bool ShowIntersectValues { get; set; }

        public ScooterRenderer Renderer
        {
            get { return _Renderer; }
        }

        /// <summary>
        /// Fraction of the linked axis (0 bottom, 1 top) where the line sits.
        /// </summary>
        public double Position { get; private set; }

        public void SetFractionalPosition(double fraction)
        {
            Position = fraction;
        }
    }

    public class PlotZoomEventArgs : EventArgs
    {
        public PlotZoomEventArgs(bool isZoomReset)
        {
            IsZoomReset = isZoomReset;
        }

        public bool IsZoomReset { get; private set; }
    }
}

namespace AspenTech.Visualisation.Controls.Plot.Wpf
{
    using System.Windows.Shapes;

    /// <summary>
    /// The WPF line that shows a scooter on the plot control.
    /// </summary>
    public class ScooterRenderer
    {
        private readonly Line _Visual = new Line();

        public Line Visual
        {
            get { return _Visual; }
        }
    }
}
