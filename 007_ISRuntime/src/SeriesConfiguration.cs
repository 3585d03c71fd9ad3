/*
 * Holds the settings for one plotted series: ID, name, owning axis configuration, scale range,
 * units, enabled flag, colour, cursor text and its data source. One constructor takes a single
 * core variable, and the other takes separate X and Y communication variables. Most setters return
 * early when the value is unchanged and otherwise call OnChange. Series holds the chart object a
 * plot built for this configuration, and Reset drops it so the plot can build a new one.
 */
using Infragistics.Controls.Charts;
using IS.Communication;
using IS.Core;
using IS.Helper;
using System.Windows.Media;

namespace IS.Runtime
{
    /// <summary>
    /// Container for Configuration of a Series
    /// </summary>
    public class SeriesConfiguration : Base
    {
        #region Fields
        /// <summary>
        /// Assigned only by the first constructor and by Dispose, since the Variable setter is
        /// private. The second constructor leaves it null.
        /// </summary>
        private IS.Core.Variable _Variable;

        private int _ID;
        private string _Name;
        private AxisConfiguration _Axis;
        private double _MinScale;
        private double _MaxScale;
        private string _Units;
        private bool _IsEnabled;
        private Brush _SeriesColor;
        private string _CursorPosition;

        private IS.Communication.Variable _PointX;
        private IS.Communication.Variable _PointY;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The axis must not be null, because its ID is read at once. Name reaches OnChange as
        /// well.
        /// </summary>
        public SeriesConfiguration(int id, string name, AxisConfiguration axis, double minScale, double maxScale, Brush color, IS.Core.Variable variable)
        {
            ID = id;
            Name = name;
            Axis = axis;
            // Records the axis ID at construction. Unlike Axis, it has no change notification and
            // keeps its value when Axis is reassigned.
            originalAxisId = axis.ID;
            MinScale = minScale;
            MaxScale = maxScale;
            SeriesColor = color;
            IsEnabled = true;
            Variable = variable;
        }

        public SeriesConfiguration(int id, string name, AxisConfiguration axis, double minScale, double maxScale, Brush color, IS.Communication.Variable pointX, IS.Communication.Variable pointY)
        {
            ID = id;
            Name = name;
            Axis = axis;
            originalAxisId = axis.ID;
            MinScale = minScale;
            MaxScale = maxScale;
            SeriesColor = color;
            IsEnabled = true;
            PointX = pointX;
            PointY = pointY;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Typed as object. ISRuntimePreviewPlot stores a SplineSeries here and casts it back when
        /// it applies changes.
        /// </summary>
        public object Series { get; set; }
        public int originalAxisId { get; set; }

        public IS.Core.Variable Variable
        {
            get
            {
                return _Variable;
            }

            private set
            {
                if (_Variable == value)
                    return;

                _Variable = value;
                OnChange();
            }
        }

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

        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value)
                    return;

                _Name = value;
                OnChange();
            }
        }

        public AxisConfiguration Axis
        {
            get { return _Axis; }
            set
            {
                if (_Axis == value)
                    return;

                _Axis = value;
                OnChange();
            }
        }

        /// <summary>
        /// Axis configurations read this value, together with MaxScale, when the series is added to
        /// or removed from their collection.
        /// </summary>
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
        /// Unlike the other setters, this one has no equality check and does not call OnChange.
        /// </summary>
        public Brush SeriesColor
        {
            get
            {
                return _SeriesColor;
            }
            set
            {
                _SeriesColor = value;
            }
        }

        public string CursorPosition
        {
            get { return _CursorPosition; }
            set
            {
                if (_CursorPosition == value)
                    return;

                _CursorPosition = value;
                OnChange();
            }
        }


        public IS.Communication.Variable PointX
        {
            get { return _PointX; }
            set
            {
                if (_PointX == value)
                    return;

                _PointX = value;
                OnChange();
            }
        }

        public IS.Communication.Variable PointY
        {
            get { return _PointY; }
            set
            {
                if (_PointY == value)
                    return;

                _PointY = value;
                OnChange();
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Only the chart object is dropped; every configuration value stays in place.
        /// </summary>
        public void Reset()
        {
            Series = null;
        }

        /// <summary>
        /// Clearing Variable after base.Dispose goes through its private setter, so OnChange runs
        /// if a variable was set.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            Reset();
            Series = null;
            Variable = null;
        }

        #endregion Methods
    }
}
