/*
 * Draws one performance-indicator line with a time x axis and an optional horizontal marker line
 * (the scooter) at a chosen y value. Initialize must run first: it builds the series, configures
 * both axes, takes the series' data store and creates the scooter. The RecordsCount dependency
 * property caps the data at 100 points by dropping the oldest one, and turns gridlines on once
 * more than one record exists. SetScooterPosition widens the y range when needed so the marker is
 * on the scale, and RemoveScooter deletes it until the next SetScooterPosition recreates it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using IS.Helper;
using IS.Core;
using IS.Communication;
using Infragistics.Controls.Charts;
using Axis = Infragistics.Controls.Charts.Axis;
using Color = System.Drawing.Color;
using AspenTech.Visualisation.Controls.Plot;
using AspenTech.Visualisation.Controls.Plot.Wpf;
using IS.Controls;

namespace IS.Runtime
{
    public class PerformanceIndexChart : ISChart
    {
        #region Fields

        /// <summary>
        /// The count is set from outside, not read from the data store. Each change runs
        /// OnRecordsCountChanged.
        /// </summary>
        public static readonly DependencyProperty RecordsCountProperty =
           DependencyProperty.Register("RecordsCount", typeof(int), typeof(PerformanceIndexChart),
               new PropertyMetadata(OnRecordsCountPropertyChanged));

        private IGraphScooter scooter;

        #endregion Fields

        #region Constructors

        public PerformanceIndexChart()
            : base()
        {
        }

        #endregion Constructors

        #region Properties

        public IPlotDataStore DataStore { get; set; }

        public int RecordsCount
        {
            get { return (int)GetValue(RecordsCountProperty); }
            set { SetValue(RecordsCountProperty, value); }
        }

        private static void OnRecordsCountPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PerformanceIndexChart).OnRecordsCountChanged();
        }

        /// <summary>
        /// This uses DataStore and the graph axes, so it depends on Initialize having run. Trace:
        /// setting 101 removes the first point and sets 100, which re-enters this method and takes
        /// the second branch, turning gridlines on. One point is removed per change, and counts of
        /// 0 or 1 change nothing.
        /// </summary>
        private void OnRecordsCountChanged()
        {
            if (RecordsCount > 100)
            {
                // remove the first point in the data store to improve performance
                DataStore.RemoveAt(0);
                RecordsCount--;
            }
            else if (RecordsCount > 1)
            {
                var xAxis = graph.Axes.GetAxis(PlotAxisID.SubAxis1);
                UpdateAxisElementVisibilities(xAxis, true);

                var yAxis = graph.Axes.GetAxis(PlotAxisID.SubAxis2);
                UpdateAxisElementVisibilities(yAxis, true);
            }
        }

        #endregion Properties

        #region Methods

        public void Initialize(string yTitle)
        {
            PrepareChart();

            // Turn off all context menu items
            plotCtrl.ContextMenuItems = ContextMenuItems.None;

            // A single colour is generated and used for both the symbols and the line.
            _colors = GenerateColors(1);

            // Create a new series
            IDataSeries series = graph.NewDataSeries();
            series.Label = "";
            series.SymbolStyle = SymbolStyle.None;
            series.SymbolColour = Drawing2MediaColor(_colors[0]);
            series.SymbolScale = 0;
            series.LineColour = Drawing2MediaColor(_colors[0]);

            // Configure the x axis
            IGraphAxis xAxis = graph.Axes.GetAxis(PlotAxisID.SubAxis1);
            xAxis.Title = "";
            xAxis.DataType = PlotAxisDataType.DateTime;
            xAxis.AxisAnnotator = new DateTimeAxisAnnotator();
            xAxis.DataLabelFormatString = "HH:mm:ss";

            // hide all x axis elements
            xAxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorLabels, false);
            xAxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorLabels, false);
            xAxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorTicks, false);
            xAxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorGridlines, false);

            // enable specific x axis elements
            xAxis.SetVisualElementVisibility(PlotAxisVisualElements.AxisLabel, true);
            xAxis.SetVisualElementVisibility(PlotAxisVisualElements.AxisStroke, false);

            // Configure the y axis
            IGraphAxis yAxis = graph.Axes.GetAxis(PlotAxisID.SubAxis2);
            yAxis.Title = yTitle;

            // hide all y axis elements
            yAxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorLabels, false);
            yAxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorLabels, false);
            yAxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorTicks, false);
            yAxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorGridlines, false);

            // enable specific y axis elements
            yAxis.SetVisualElementVisibility(PlotAxisVisualElements.AxisLabel, true);
            yAxis.SetVisualElementVisibility(PlotAxisVisualElements.AxisStroke, false);
            // The store is null if the series' data source is not an IPlotDataStore.
            DataStore = series.DataSource as IPlotDataStore;

            InitScooter();

            // configure the axis visual
            UpdateAxisElementVisibilities(xAxis, false);
            UpdateAxisElementVisibilities(yAxis, false);

            // Zoom out... just for cosmetics except for the initial zoom which ensures that graph
            // axes are scaled / positioned appropriately
            graph.ZoomReset();
            Refresh();
        }

        private void InitScooter()
        {
            // Linked to the y axis, so the marker is placed by y value. It is a dashed red
            // horizontal line that shows its intersect values without ticks, and it ignores mouse
            // hits.
            scooter = graph.NewScooter();
            scooter.LinkedAxisId = PlotAxisID.SubAxis2;
            scooter.LineStyle = LineStyle.Dash;
            scooter.LineWidth = 1;
            scooter.LineColour = Colors.Red;
            scooter.ScooterType = ScooterType.HorizontalFixed;
            scooter.ShowIntersectTicks = false;
            scooter.ShowIntersectValues = true;
            scooter.Renderer.Visual.IsHitTestVisible = false;
        }

        /// <summary>
        /// The scooter is recreated if RemoveScooter deleted it. Example: with a y range of 0..50,
        /// position 80 first widens the range to 0..80 and refreshes, then maps 80 to a fraction of
        /// the axis. If that mapping fails, the method returns without moving the marker. The range
        /// is only ever widened here, never narrowed.
        /// </summary>
        public void SetScooterPosition(double posValue)
        {
            if (scooter == null)
            {
                InitScooter();
            }

            var yAxis = graph.Axes.GetAxis(PlotAxisID.SubAxis2);
            IValueRange yRn = yAxis.DataRange;
            double maxY = yRn.Maximum.Value;
            double minY = yRn.Minimum.Value;
            if (maxY < posValue)
            {
                //setting scooter with position currently not in yAxis range. Extend the yAxis range
                maxY = posValue;
                SetYAxisDataRange(yAxis, minY, maxY);
                Refresh();
            }
            else if (minY > posValue)
            {
                minY = posValue;
                SetYAxisDataRange(yAxis, minY, maxY);
                Refresh();
            }

            bool b;
            double fracPos = yAxis.AxisAnnotator.AxisFractionMapValue(yAxis, posValue, out b);
            if (!b)
            {
                return;
            }
            scooter.SetFractionalPosition(fracPos);

            //This will generate the correct height for the yAxis.
            yAxis.Scaling = PlotAxisScaling.None;
            Refresh();
        }

        /// <summary>
        /// The scooter is deleted only if it is still in the graph's collection. Clearing the field
        /// makes the next SetScooterPosition create a new one, and the chart is refreshed either
        /// way.
        /// </summary>
        public void RemoveScooter()
        {
            if (scooter != null && graph.ScooterCollection.Contains(scooter))
            {
                graph.DeleteScooter(scooter);
                scooter = null;
            }
            Refresh();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // The inner plot is sized to this control before the base handler runs.
            plotCtrl.Height = ActualHeight;
            plotCtrl.Width = ActualWidth;

            base.OnRenderSizeChanged(sizeInfo);
        }

        /// <summary>
        /// Only the minor and major gridlines are toggled. Labels and ticks keep the settings from
        /// Initialize.
        /// </summary>
        private void UpdateAxisElementVisibilities(IGraphAxis axis, bool visibility)
        {
            axis.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridlines, visibility);
            axis.SetVisualElementVisibility(PlotAxisVisualElements.MajorGridlines, visibility);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion Methods
    }
}
