/*
 * A preview variant of ISRuntimePlot that draws a non-interactive chart from the plot's axis and
 * series configurations. PrepareChart builds one shared category x axis and, for each series, a
 * hidden numeric y axis with a spline series, then stores the chart objects back into the
 * configurations. Configuration changes raised by any ISRuntimeChartWindow reach every live
 * preview plot through one static class handler and a shared list of weak references. The handler
 * uses those stored chart objects to restyle or rescale series in place without rebuilding.
 */
using AspenTech.Visualisation.Controls.Plot;
using Infragistics;
using Infragistics.Controls.Charts;
using IS.Core;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using Color = System.Drawing.Color;

namespace IS.Runtime
{
    public class ISRuntimePreviewPlot : ISRuntimePlot
    {
        /// <summary>
        /// Shared by all instances. Weak references keep the static list from holding plots alive,
        /// and dead entries are pruned on each event.
        /// </summary>
        private static readonly List<WeakReference> _previewPlots = new List<WeakReference>();

        static ISRuntimePreviewPlot()
        {
            // Registered once, because the static constructor runs once. It fires for
            // SeriesConfigChangedEvent raised on any ISRuntimeChartWindow instance.
            System.Windows.EventManager.RegisterClassHandler(typeof(ISRuntimeChartWindow), ISRuntimeChartWindow.SeriesConfigChangedEvent, new EventHandler<ConfigChangedEventArgs>(OnAnySeriesConfigChanged));
        }

        private static void OnAnySeriesConfigChanged(object sender, ConfigChangedEventArgs e)
        {
            _previewPlots.RemoveAll(w => !w.IsAlive);
            // Iterates over a copy, so the list can change while plots handle the event.
            foreach (var w in _previewPlots.ToList())
            {
                var plot = w.Target as ISRuntimePreviewPlot;
                if (plot != null)
                    plot.OnSeriesConfigChanged(sender, e);
            }
        }

        public ISRuntimePreviewPlot()
        {
            // A class handler, registered once, fires for series configuration events from every
            // chart window, not just one. Each preview plot is reached through a weak reference.
            _previewPlots.Add(new WeakReference(this));
            ContextMenuEnable = false;
        }

        /// <summary>
        /// Plot Window call back for series configuration change
        /// </summary>
        private void OnSeriesConfigChanged(object sender, ConfigChangedEventArgs e)
        {
            // Only the first series with a matching ID and an already built chart series is
            // touched, because every path through the block leaves the loop. A series that has not
            // yet been through PrepareChart has a null Series and is skipped.
            if (e.ChangeType == ConfigChangeType.colourChange)
            {
                foreach (var series in _SeriesConfigurations)
                {
                    if (series.ID == e.ID && series.Series != null)
                    {
                        if (e.PropertyName == "IsEnabled")
                        {
                            (series.Series as SplineSeries).Brush = e.ChangeValue as Brush;
                        }

                        else if (e.PropertyName == "MinScale")
                        {
                            // The axis lookup only gates the update: a series that is not listed
                            // under any axis configuration is left unchanged.
                            AxisConfiguration axis = _AxisConfigurations.GetAxisBySeries(series);
                            if (axis == null)
                                break;
                            double d;
                            // The value is parsed from its text with the current culture. Example:
                            // "12.5" sets the minimum to 12.5, while text that does not parse
                            // leaves the axis as it was.
                            if (!double.TryParse(e.ChangeValue.ToString(), out d))
                                break;
                            (series.Series as SplineSeries).YAxis.MinimumValue = d;
                        }

                        else if (e.PropertyName == "MaxScale")
                        {
                            AxisConfiguration axis = _AxisConfigurations.GetAxisBySeries(series);
                            if (axis == null)
                                break;

                            double d;
                            if (!double.TryParse(e.ChangeValue.ToString(), out d))
                                break;
                            (series.Series as SplineSeries).YAxis.MaximumValue = d;
                        }
                        break;
                    }
                }
            }

            else if (e.ChangeType == ConfigChangeType.axisChange)
            {
                // Only the IsEnabled property is handled for axis changes. Its value is copied
                // onto every series of each local axis whose ID matches the changed axis.
                AxisConfiguration axisChange = e.ChangeValue as AxisConfiguration;
                if (axisChange == null)
                    return;

                if (e.PropertyName == "IsEnabled")
                {
                    foreach (var axis in _AxisConfigurations)
                    {
                        if (axis.ID == axisChange.ID)
                        {
                            foreach (var ser in axis.Series)
                            {
                                ser.IsEnabled = axisChange.IsEnabled;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The _preparingChart counter stays raised for the whole build and is lowered in finally,
        /// even when an exception is logged.
        /// </summary>
        protected override void PrepareChart()
        {
            try
            {
                Interlocked.Increment(ref _preparingChart);

                DoPrepareChart();

                // Clears the chart references held by the configurations before new axes and
                // series are created.
                _AxisConfigurations.Reset();
                _SeriesConfigurations.Reset();

                CategoryXAxis xAxis = new CategoryXAxis();
                // Every series shares this x axis, fed from the first entry of _chartData. If
                // _chartData is empty, ElementAt throws, and the catch below logs it.
                xAxis.ItemsSource = _chartData.ElementAt(0).Value;
                xAxis.Label = "{XAxisValue}";
                xAxis.TickLength = 3;
                AxisLabelSettings xLabelSettings = new AxisLabelSettings() { Location = AxisLabelsLocation.OutsideTop, Extent = 30, Visibility = System.Windows.Visibility.Visible };
                xAxis.LabelSettings = xLabelSettings;
                xAxis.MajorStroke = new SolidColorBrush(Colors.Black);

                _PlotCtrl.Axes.Add(xAxis);

                // dont display the axis visually but we can use them to do the auto scaling
                AxisLabelSettings yLabelSettings = new AxisLabelSettings() { Location = AxisLabelsLocation.OutsideLeft, Extent = 0, Visibility = System.Windows.Visibility.Collapsed };

                // Each series gets its own y axis, even when several series share one axis
                // configuration. Each new axis takes its limits from that configuration's scale
                // range.
                for (int i = 0; i < _SeriesConfigurations.Count; i++)
                {
                    var seriesConf = _SeriesConfigurations[i];
                    var axis = _AxisConfigurations.GetAxisBySeries(seriesConf);
                    // Entries without an axis configuration get no chart series and keep a null
                    // Series.
                    if (seriesConf == null || axis == null)
                        continue;

                    NumericYAxis yAxis = new NumericYAxis();
                    yAxis.MajorStroke = new SolidColorBrush(Colors.Transparent);
                    yAxis.MinorStroke = new SolidColorBrush(Colors.Transparent);
                    yAxis.Stroke = new SolidColorBrush(Colors.Black);
                    yAxis.TickLength = 3;
                    yAxis.MaximumValue = axis.MaxScale;
                    yAxis.MinimumValue = axis.MinScale;

                    axis.YAxis = yAxis;
                    axis.OriginalYAxis = yAxis;
                    yAxis.LabelSettings = yLabelSettings;
                    _PlotCtrl.Axes.Add(yAxis);

                    SplineSeries series = new SplineSeries();
                    series.ValueMemberPath = "YAxisValue";
                    series.XAxis = xAxis;
                    series.YAxis = axis.YAxis;
                    series.MarkerType = MarkerType.None;

                    // _variableKeys maps a data key to a variable ID. The key whose value matches
                    // this series' variable selects its data in _chartData.
                    KeyValuePair<Guid, Guid> kp = _variableKeys.Where(a => { return a.Value.Equals(seriesConf.Variable.ID); }).FirstOrDefault();
                    series.ItemsSource = _chartData[kp.Key];
                    series.Brush = seriesConf.SeriesColor;
                    // The cast requires the series variable to be a DynamicVariable, whose Style
                    // becomes the dash pattern.
                    series.DashArray = ConvertIntToDoubleCollection((int)((seriesConf.Variable as DynamicVariable).Style));
                    series.ShowDefaultTooltip = false;

                    // Storing the chart series here lets OnSeriesConfigChanged find and restyle it
                    // later.
                    seriesConf.Series = series;
                    _PlotCtrl.Series.Add(series);
                }

                _PlotCtrl.HorizontalZoombarVisibility = System.Windows.Visibility.Collapsed;
                _PlotCtrl.IsHorizontalZoomEnabled = true;
                _PlotCtrl.IsVerticalZoomEnabled = false;
                _PlotCtrl.VerticalZoombarVisibility = System.Windows.Visibility.Collapsed;
                // Together with the hidden zoombars, turning off hit testing and tab stop keeps
                // the preview from reacting to the mouse or keyboard.
                _PlotCtrl.IsHitTestVisible = false;
                _PlotCtrl.IsTabStop = false;
            }
            catch (Exception e)
            {
                Logs.CurrentLog.AddNew(e.ToString(), LogType.Error);
            }
            finally
            {
                Interlocked.Decrement(ref _preparingChart);
            }
        }
    }
}
