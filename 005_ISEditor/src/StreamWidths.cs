/*
 * StreamWidths holds nine double values, one per named property, with defaults set in the
 * constructor. Each setter ignores an assignment equal to the current value, and otherwise stores
 * it and calls OnChange from Base with the property's name. The values are not range checked, so
 * any double is accepted.
 */
using IS.Helper;

namespace IS.Editor
{
    public class StreamWidths : Base
    {
        #region Fields

        double _Name;
        double _StreamTableName;
        double _HysysVar;
        double _NumDecimals;
        double _Historify;
        double _PI_IsPartOf;
        double _PI_Definition;
        double _IsMaster;
        double _ToolTip;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Defaults go through the setters, and each field starts at 0 while every default is
        /// nonzero. As a result OnChange fires nine times during construction, in the order
        /// written. Most defaults are 100 or 75, with PI_Definition larger at 175 and IsMaster
        /// smaller at 50.
        /// </summary>
        public StreamWidths()
            :
            base()
        {
            Name = 100;
            StreamTableName = 100;
            HysysVar = 100;
            NumDecimals = 75;
            Historify = 75;
            PI_IsPartOf = 75;
            PI_Definition = 175;
            IsMaster = 50;
            ToolTip = 100;
        }

        #endregion // Constructors

        #region Public Properties

        public double Name
        {
            get { return _Name; }
            set
            {
                // An equal value returns before the field is written, so no OnChange call happens.
                // NaN compares unequal to itself, so assigning NaN always notifies.
                if (_Name == value)
                    return;

                _Name = value;
                // The literal must match the property name exactly; the compiler does not tie it
                // to the property, so a rename leaves it stale.
                OnChange("Name");
            }
        }

        public double StreamTableName
        {
            get { return _StreamTableName; }
            set
            {
                if (_StreamTableName == value)
                    return;

                _StreamTableName = value;
                OnChange("StreamTableName");
            }
        }

        public double HysysVar
        {
            get { return _HysysVar; }
            set
            {
                if (_HysysVar == value)
                    return;

                _HysysVar = value;
                OnChange("HysysVar");
            }
        }

        public double NumDecimals
        {
            get { return _NumDecimals; }
            set
            {
                if (_NumDecimals == value)
                    return;

                _NumDecimals = value;
                OnChange("NumDecimals");
            }
        }

        public double Historify
        {
            get { return _Historify; }
            set
            {
                if (_Historify == value)
                    return;

                _Historify = value;
                OnChange("Historify");
            }
        }

        public double PI_IsPartOf
        {
            get { return _PI_IsPartOf; }
            set
            {
                if (_PI_IsPartOf == value)
                    return;

                _PI_IsPartOf = value;
                OnChange("PI_IsPartOf");
            }
        }

        public double PI_Definition
        {
            get { return _PI_Definition; }
            set
            {
                if (_PI_Definition == value)
                    return;

                _PI_Definition = value;
                OnChange("PI_Definition");
            }
        }

        public double IsMaster
        {
            get { return _IsMaster; }
            set
            {
                if (_IsMaster == value)
                    return;

                _IsMaster = value;
                OnChange("IsMaster");
            }
        }

        public double ToolTip
        {
            get { return _ToolTip; }
            set
            {
                if (_ToolTip == value)
                    return;

                _ToolTip = value;
                // Adding a property means a backing field, a default in the constructor and a
                // matching name string passed to OnChange, as ToolTip does here.
                OnChange("ToolTip");
            }
        }

        #endregion // Public Properties
    }
}
