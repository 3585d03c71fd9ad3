/*
 * Plot data types: a numeric range with optional time bounds, a per-chart data holder, and two
 * event argument types for looking up values by record index. PlotData keeps a record count and a
 * collection of data series, and a change to the count notifies the owning ISChart through
 * OnRecordsCountChanged. The event argument types carry the record index, plus the X value and
 * series for points, and let a handler write the requested value back.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using AspenTech.Visualisation.Controls.Plot;

namespace IS.Controls
{
    public class PlotValueRange : ICloneable
    {
        public double Left { get; private set; }
        public double Right { get; private set; }
        /// <summary>
        /// Valid only when neither bound is NaN and Left is strictly below Right. Example: Left 10
        /// and Right 40 give Length 30 and a valid range, while Left 40 and Right 10 give Length
        /// -30 and an invalid one.
        /// </summary>
        public bool IsValid { get { return !double.IsNaN(Left) && !double.IsNaN(Right) && Left < Right; } }
        public double Length { get { return Right - Left; } }
        public double MinRange { get; private set; }
        public double MaxRange { get; private set; }

        public object LeftTimeValue { get; private set; }
        public object RightTimeValue { get; private set; }
        
        public PlotValueRange(double left, double right, double leftValue, double rightValue, object leftTimeValue, object rightTimeValue)
        {
            Left = left;
            Right = right;
            MinRange = leftValue;
            MaxRange = rightValue;
            LeftTimeValue = leftTimeValue;
            RightTimeValue = rightTimeValue;
        }

        /// <summary>
        /// Both time values stay null with this constructor.
        /// </summary>
        public PlotValueRange(double left, double right, double leftValue, double rightValue)
        {
            Left = left;
            Right = right;
            MinRange = leftValue;
            MaxRange = rightValue;
        }

        /// <summary>
        /// MinRange and MaxRange stay 0, and both time values stay null.
        /// </summary>
        public PlotValueRange(double left, double right)
        {
            Left = left;
            Right = right;
        }

        /// <summary>
        /// Copies only the four numbers, so LeftTimeValue and RightTimeValue are null in the clone.
        /// </summary>
        public object Clone()
        {
            return new PlotValueRange(this.Left, this.Right, this.MinRange, this.MaxRange);
        }

    }

    public class PlotData : DependencyObject
    {
        #region "RecordsCount"
        /// <summary>
        /// Describes How many values the baseline of each chart got
        /// </summary>
        public int RecordsCount
        {
            get { return (int)this.GetValue(RecordsCountProperty); }
            set { this.SetValue(RecordsCountProperty, value); }
        }
        /// <summary>
        /// The default value is 0, and the callback runs only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty RecordsCountProperty = DependencyProperty.Register(
                "RecordsCount", typeof(int), typeof(PlotData), new PropertyMetadata(new PropertyChangedCallback(RecordsCountProperty_Changed)));
        private static void RecordsCountProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PlotData)._parentPlotControl.OnRecordsCountChanged();
        }
        #endregion
        /// <summary>
        /// All the DataSeries of this Plot control
        /// </summary>
        public ObservableCollection<IDataSeries> DataSeriesCollection { get; private set; }

        private readonly ISChart _parentPlotControl;


        /// <summary>
        /// The parent is required because the RecordsCount callback calls into it without a null
        /// check.
        /// </summary>
        internal PlotData(ISChart parentPlotControl)
        {
            if (parentPlotControl == null)
            {
                throw new ArgumentNullException("parentPlotControl");
            }
            this._parentPlotControl = parentPlotControl;
            DataSeriesCollection = new ObservableCollection<IDataSeries>();
            this.DataSeriesCollection.CollectionChanged += DataSeries_CollectionChanged;
        }

        private void DataSeries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }
    }

    /// <summary>
    /// Value is writable, so a handler can supply the X-axis value for RecordIndex.
    /// </summary>
    public class PlotXAxisDataQueryEventArgs : EventArgs
    {
        /// <summary>
        /// Returns The Index of this Record
        /// </summary>
        public int RecordIndex { get; private set; }

        /// <summary>
        /// This is the requested value 
        /// </summary>
        public double Value { get; set; }

        public PlotXAxisDataQueryEventArgs(int recordIndex)
        {
            this.RecordIndex = recordIndex;
        }

    }

    public class PlotPointDataQueryEventArgs : EventArgs
    {
        /// <summary>
        /// Returns The Index of this Record
        /// </summary>
        public int RecordIndex { get; private set; }
        /// <summary>
        /// Returns The value of the X axis
        /// </summary>
        public double XAxisValue { get; private set; }

        /// <summary>
        /// The dataSeries this point belong to
        /// </summary>
        public IDataSeries DataSeries { get; private set; }

        /// <summary>
        /// This is the requested Data point value
        /// </summary>
        public double? Value { get; set; }

        /// <summary>
        /// baselineValue is stored as XAxisValue. Value is not set here and starts null, so it
        /// stays null if no handler writes it.
        /// </summary>
        public PlotPointDataQueryEventArgs(int recordIndex, double baselineValue, IDataSeries dataSeries)
        {
            this.RecordIndex = recordIndex;
            this.XAxisValue = baselineValue;
            this.DataSeries = dataSeries;
        }

    }
}
