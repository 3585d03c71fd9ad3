// Stand-in for the host shell's plot library axes (AspenTech.Visualisation.Controls.Plot): axis contracts,
// the axis (with child axes per series group) and the annotators that map values onto an axis.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace AspenTech.Visualisation.Controls.Plot
{
    public interface IGraphAxis
    {
        string Title { get; set; }

        string DataLabelFormatString { get; set; }

        PlotAxisDataType DataType { get; set; }

        FontFamily LabelFontFamily { get; set; }

        double LabelFontSize { get; set; }

        FontWeight LabelFontWeight { get; set; }

        PlotAxisScaling Scaling { get; set; }

        AxisAnnotator AxisAnnotator { get; set; }

        IValueRange DataRange { get; }

        ValueRange ZoomRange { get; set; }

        void SetVisualElementVisibility(PlotAxisVisualElements element, bool visible);

        bool GetVisualElementVisibility(PlotAxisVisualElements element);

        void SetVisualElementColour(PlotAxisVisualElements element, Color colour);

        void ZoomReset();
    }

    public interface IMultiGraphAxis : IGraphAxis
    {
        ChildAxisLayout ChildAxisLayout { get; set; }

        IGraphAxis GetAxis(object series);

        void Stretch(double factor, object series);
    }

    internal class GraphAxis : IMultiGraphAxis
    {
        private readonly Graph _Graph;
        private readonly Dictionary<PlotAxisVisualElements, bool> _Visibility = new Dictionary<PlotAxisVisualElements, bool>();
        private readonly Dictionary<PlotAxisVisualElements, Color> _Colours = new Dictionary<PlotAxisVisualElements, Color>();
        private readonly Dictionary<string, GraphAxis> _Children = new Dictionary<string, GraphAxis>();

        public GraphAxis(Graph graph)
        {
            _Graph = graph;
            DataRange = new ValueRange();
            ZoomRange = new ValueRange();
        }

        public string Title { get; set; }

        public string DataLabelFormatString { get; set; }

        public PlotAxisDataType DataType { get; set; }

        public FontFamily LabelFontFamily { get; set; }

        public double LabelFontSize { get; set; }

        public FontWeight LabelFontWeight { get; set; }

        public PlotAxisScaling Scaling { get; set; }

        public AxisAnnotator AxisAnnotator { get; set; }

        public IValueRange DataRange { get; private set; }

        public ValueRange ZoomRange { get; set; }

        public ChildAxisLayout ChildAxisLayout { get; set; }

        public void SetVisualElementVisibility(PlotAxisVisualElements element, bool visible)
        {
            _Visibility[element] = visible;
        }

        /// <summary>
        /// Elements are visible until hidden.
        /// </summary>
        public bool GetVisualElementVisibility(PlotAxisVisualElements element)
        {
            bool visible;
            return !_Visibility.TryGetValue(element, out visible) || visible;
        }

        public void SetVisualElementColour(PlotAxisVisualElements element, Color colour)
        {
            _Colours[element] = colour;
        }

        /// <summary>
        /// Back to the whole axis: the zoom window 0..1.
        /// </summary>
        public void ZoomReset()
        {
            ZoomRange.SetAbsolute(0, 1, true);
            foreach (var child in _Children.Values)
            {
                child.ZoomReset();
            }
        }

        /// <summary>
        /// The child axis of the series' axis group, or null when it has none yet.
        /// </summary>
        public IGraphAxis GetAxis(object series)
        {
            GraphAxis child;
            var dataSeries = series as IDataSeries;
            if (dataSeries == null || !_Children.TryGetValue(dataSeries.AxisGroup ?? string.Empty, out child))
            {
                return null;
            }
            return child;
        }

        /// <summary>
        /// Gives the series' axis group its own child axis (made on first use, which raises the
        /// graph's ChildYAxisGenerated).
        /// </summary>
        public void Stretch(double factor, object series)
        {
            var dataSeries = series as IDataSeries;
            if (dataSeries == null || GetAxis(series) != null)
            {
                return;
            }
            var child = new GraphAxis(_Graph);
            _Children[dataSeries.AxisGroup ?? string.Empty] = child;
            _Graph.OnChildYAxisGenerated(child);
        }
    }

    /// <summary>
    /// Maps axis values to fractions of the axis (0 at Minimum, 1 at Maximum of its data range).
    /// </summary>
    public abstract class AxisAnnotator
    {
        public abstract string AnnotatorType { get; }

        /// <summary>
        /// The fraction for value; mapped is false when it falls outside the axis or cannot be placed.
        /// </summary>
        public double AxisFractionMapValue(IGraphAxis axis, double value, out bool mapped)
        {
            double min = Scale(axis.DataRange.Minimum.Value);
            double max = Scale(axis.DataRange.Maximum.Value);
            double fraction = (Scale(value) - min) / (max - min);
            mapped = !double.IsNaN(fraction) && !double.IsInfinity(fraction) && fraction >= 0 && fraction <= 1;
            return fraction;
        }

        protected virtual double Scale(double value)
        {
            return value;
        }
    }

    public class LinearAxisAnnotator : AxisAnnotator
    {
        public override string AnnotatorType
        {
            get { return "Linear"; }
        }
    }

    public class DateTimeAxisAnnotator : AxisAnnotator
    {
        public override string AnnotatorType
        {
            get { return "DateTime"; }
        }
    }

    public class LogarithmicAxisAnnotator : AxisAnnotator
    {
        public override string AnnotatorType
        {
            get { return "Logarithmic"; }
        }

        protected override double Scale(double value)
        {
            return value > 0 ? Math.Log10(value) : double.NaN;
        }
    }

    public class ChildYAxisEventArgs : EventArgs
    {
        public ChildYAxisEventArgs(IGraphAxis childYAxis)
        {
            ChildYAxis = childYAxis;
        }

        public IGraphAxis ChildYAxis { get; private set; }
    }
}
