// Stand-in for the host shell's plot library data types (AspenTech.Visualisation.Controls.Plot): data points,
// data stores, series and value ranges.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace AspenTech.Visualisation.Controls.Plot
{
    public interface IDataPoint
    {
        object X { get; }

        object Y { get; }
    }

    public class RDataPoint : IDataPoint
    {
        public DateTime? X { get; set; }

        public double Y { get; set; }

        object IDataPoint.X
        {
            get { return X; }
        }

        object IDataPoint.Y
        {
            get { return Y; }
        }
    }

    public interface IPlotDataStore : IList<IDataPoint>
    {
        void AddPoint(object x, double y);
    }

    internal class PlotDataStore : Collection<IDataPoint>, IPlotDataStore
    {
        private class DataPoint : IDataPoint
        {
            public object X { get; set; }

            public object Y { get; set; }
        }

        public void AddPoint(object x, double y)
        {
            Add(new DataPoint { X = x, Y = y });
        }
    }

    public interface IDataSeries
    {
        string Label { get; set; }

        string AxisGroup { get; set; }

        bool Visible { get; set; }

        Color LineColour { get; set; }

        Color SymbolColour { get; set; }

        int SymbolScale { get; set; }

        SymbolStyle SymbolStyle { get; set; }

        LineStyle LineStyle { get; set; }

        PlotDataSourceType DataSourceType { get; set; }

        object DataSource { get; }
    }

    internal class DataSeries : IDataSeries
    {
        private readonly PlotDataStore _DataSource = new PlotDataStore();

        public DataSeries()
        {
            Visible = true;
            LineStyle = LineStyle.Solid;
            LineColour = Colors.Black;
        }

        public string Label { get; set; }

        public string AxisGroup { get; set; }

        public bool Visible { get; set; }

        public Color LineColour { get; set; }

        public Color SymbolColour { get; set; }

        public int SymbolScale { get; set; }

        public SymbolStyle SymbolStyle { get; set; }

        public LineStyle LineStyle { get; set; }

        public PlotDataSourceType DataSourceType { get; set; }

        public object DataSource
        {
            get { return _DataSource; }
        }
    }

    public class RRangeValue
    {
        public double Value { get; set; }
    }

    public interface IValueRange
    {
        RRangeValue Minimum { get; }

        RRangeValue Maximum { get; }

        void SetAbsolute(double minimum, double maximum, bool notify);

        event EventHandler ValueChanged;
    }

    public class ValueRange : IValueRange
    {
        public ValueRange()
        {
            Minimum = new RRangeValue();
            Maximum = new RRangeValue { Value = 1 };
        }

        public RRangeValue Minimum { get; set; }

        public RRangeValue Maximum { get; set; }

        public event EventHandler ValueChanged;

        public void SetAbsolute(double minimum, double maximum, bool notify)
        {
            Minimum = new RRangeValue { Value = minimum };
            Maximum = new RRangeValue { Value = maximum };
            if (notify)
            {
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
