/*
 * Plots one time series with a time axis. Initialize resets the chart and builds a single line
 * series without symbols. It sets up a date-time x axis and a y axis titled from ChartInfo, then
 * adds each point and fits the zoom. ChartInfo carries a variable's description, and this chart
 * reads only its Name and HysysVarUnit.
 */
using AspenTech.Visualisation.Controls.Plot;
using IS.Controls;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using SD = System.Drawing;
using WM = System.Windows.Media;

namespace IS.Tools.HistoricalData
{
    public class ISHistoricalDataChart : ISChart
    {
        public ISHistoricalDataChart()
        {
        }

        public void Initialize(Dictionary<DateTime, double> data, ChartInfo info)
        {
            PrepareChart();
            // One color is generated, and index 0 serves both the symbol and the line.
            _colors = GenerateColors(1);

            IDataSeries objSeries = base.graph.NewDataSeries();
            objSeries.Label = "";
            objSeries.SymbolStyle = SymbolStyle.Solid;
            objSeries.SymbolColour = Drawing2MediaColor(_colors[0]);
            // A symbol scale of 0 draws the line only.
            objSeries.SymbolScale = 0;
            objSeries.LineColour = Drawing2MediaColor(_colors[0]);

            //取得X轴
            IGraphAxis xAxis = graph.Axes.GetAxis(PlotAxisID.PlotAxisBottomStandard);
            xAxis.Title = "";
            xAxis.DataType = PlotAxisDataType.PlotDateTimeData;
            xAxis.AxisAnnotator = new DateTimeAxisAnnotator();
            // Labels show minutes and seconds only, so 10:05:30 appears as "05:30".
            xAxis.DataLabelFormatString = "mm:ss";
            xAxis.SetVisualElementVisibility(PlotAxisVisualElements.PlotAxisMajorGridLines, false);
            xAxis.SetVisualElementVisibility(PlotAxisVisualElements.PlotAxisMinorGridLines, false);
            //取得Y轴
            IGraphAxis yAxis = graph.Axes.GetAxis(PlotAxisID.PlotAxisLeftStandard);

            yAxis.Title = info.Name;
            // With Name "Temp" and unit "C" the title becomes "Temp(C)"; an empty name keeps the
            // title empty even when a unit is set.
            if (!string.IsNullOrEmpty(info.Name) && !string.IsNullOrEmpty(info.HysysVarUnit))
            {
                yAxis.Title = string.Format("{0}({1})", info.Name, info.HysysVarUnit);
            }
            
            yAxis.SetVisualElementVisibility(PlotAxisVisualElements.PlotAxisMajorGridLines, false);
            yAxis.SetVisualElementVisibility(PlotAxisVisualElements.PlotAxisMinorGridLines, false);

            //数据绘制
            IPlotDataStore storeX = objSeries.DataSource as IPlotDataStore;
            // Points are added in the dictionary's enumeration order; this code does no sorting.
            foreach (var item in data)
            {
                storeX.AddPoint(item.Key, item.Value);
            }

            // The zoom is reset after all points are added, so the axes fit the whole data set.
            base.graph.ZoomReset();
            Refresh();
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Keeps the plot control the same size as this chart on each resize, before the base
            // handling runs.
            plotCtrl.Height = ActualHeight;
            plotCtrl.Width = ActualWidth;
            base.OnRenderSizeChanged(sizeInfo);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }

    public class ChartInfo
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string PAR1 { get; set; }
        public string PAR2 { get; set; }
        public string HysysVar { get; set; }
        public string HysysVarType { get; set; }
        public string HysysVarUnit { get; set; }
        public string IsConstant { get; set; }
        public string LowLimit { get; set; }
        public string HighLimit { get; set; }
    }
}
