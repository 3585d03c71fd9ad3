/*
 * Holds the settings for one y axis of a runtime plot: its ID, label, scale range, units, enabled
 * flag, colour and the series drawn against it. Every data setter returns early when the value is
 * unchanged and otherwise calls OnChange. The scale range follows the series collection, so adding
 * or removing a series recomputes MinScale and MaxScale from all remaining series. Plots fill
 * YAxis, OriginalYAxis and SubAxis when they build a chart, and Reset drops the live chart axes
 * before a rebuild.
 */
using AspenTech.Visualisation.Controls.Plot;
using Infragistics.Controls.Charts;
using IS.Communication;
using IS.Core;
using IS.Helper;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;
using Color = System.Drawing.Color;

namespace IS.Runtime
{
    /// <summary>
    /// Container for Configuration of an Axis
    /// </summary>
    public class AxisConfiguration : Base
    {
        #region Fields

        private int _ID;
        private string _Name;
        private double _MinScale;
        private double _MaxScale;
        private string _Units;
        private bool _IsEnabled;
        private Color _AxisColor;
        private Brush _Colour;
        private ThreadSafeCollection<SeriesConfiguration> _Series;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The minScale and maxScale passed here hold only until the first series is added, because
        /// the collection-change handler then replaces them with the range of the series. The
        /// handler is attached after the empty collection is created, so construction itself never
        /// triggers it.
        /// </summary>
        public AxisConfiguration(int id, string groupName, double minScale, double maxScale, Color color)
        {
            ID = id;
            AxisLabel = groupName;
            MinScale = minScale;
            MaxScale = maxScale;
            AxisColor = color;
            IsEnabled = true;
            Series = new ThreadSafeCollection<SeriesConfiguration>();
            Series.CollectionChanged += Series_CollectionChanged;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Chart axis built for this configuration. ISRuntimePreviewPlot overwrites it for each
        /// series it places on this axis, so it ends up holding the last one created.
        /// </summary>
        public NumericYAxis YAxis { get; set; }

        public IGraphAxis SubAxis { get; set; }

        public int ID
        {
            get { return _ID; }
            set
            {
                if (_ID == value)
                    return;

                _ID = value;
                OnChange();
            }
        }

        public string AxisLabel
        {
            get { return _Name; }
            set
            {
                if (_Name == value)
                    return;

                _Name = value;
                OnChange("Name");
            }
        }

        public double MinScale
        {
            get { return _MinScale; }
            set
            {
                if (_MinScale == value)
                    return;

                _MinScale = value;
                OnChange();
            }
        }

        public double MaxScale
        {
            get { return _MaxScale; }
            set
            {
                if (_MaxScale == value)
                    return;

                _MaxScale = value;
                OnChange();
            }
        }

        public string Units
        {
            get { return _Units; }
            set
            {
                if (_Units == value)
                    return;

                _Units = value;
                OnChange();
            }
        }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                if (_IsEnabled == value)
                    return;

                _IsEnabled = value;
                OnChange();
            }
        }

        /// <summary>
        /// There is no equality check here. Every assignment builds a new SolidColorBrush, and
        /// because Colour compares brushes by reference, each call reaches OnChange.
        /// </summary>
        public Color AxisColor
        {
            get
            {
                return _AxisColor;
            }
            set
            {
                _AxisColor = value;
                Colour = new SolidColorBrush(value.ToMediaColor());
            }
        }

        public Brush Colour
        {
            get { return _Colour; }
            set
            {
                if (_Colour == value)
                    return;

                _Colour = value;
                OnChange();
            }
        }

        public ThreadSafeCollection<SeriesConfiguration> Series
        {
            get { return _Series; }
            set
            {
                if (_Series == value)
                    return;

                _Series = value;
                OnChange();
            }
        }

        public NumericYAxis OriginalYAxis { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Clears only the live chart axes. OriginalYAxis, the scale range and the series
        /// collection are kept, so a plot can rebuild from them.
        /// </summary>
        public void Reset()
        {
            YAxis = null;
            SubAxis = null;
        }

        /// <summary>
        /// For debug information
        /// </summary>
        public override string ToString()
        {
            return ID.ToString();
        }

        /// <summary>
        /// Runs on any add, remove or replace in Series. Example: series scaled 0..100 and -5..50
        /// give MinScale -5 and MaxScale 100, and an empty collection gives 1 and 1. A series whose
        /// own scale is edited after it was added does not change these values until the collection
        /// changes again.
        /// </summary>
        private void Series_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Series.Count > 0)
            {
                MinScale = Series.Min(s => { return s.MinScale; });
                MaxScale = Series.Max(s => { return s.MaxScale; });
            }
            else
            {
                MinScale = 1;
                MaxScale = 1;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            Reset();
            YAxis = null;
            SubAxis = null;
        }

        #endregion Methods
    }
}
