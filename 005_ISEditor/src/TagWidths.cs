/*
 * TagWidths holds sixteen double values, one per named property, with defaults assigned in the
 * constructor. Each property pairs a plain getter over its backing field with a setter. The setter
 * returns early when the new value equals the stored one; otherwise it writes the field and then
 * calls OnChange from Base with the property's name. Nothing clamps or validates the values, so
 * zero or negative numbers are kept as given.
 */
using IS.Helper;

namespace IS.Editor
{
    public class TagWidths : Base
    {
        #region Fields

        double _Name;
        double _PAR1;
        double _PAR2;
        double _HysysVar;
        double _HysysVarType;
        double _HysysVarUnit;
        double _HighLimit;
        double _LowLimit;
        double _IsConstant;
        double _DefaultValue;
        double _NumDecimals;
        double _Historify;
        double _PI_IsPartOf;
        double _PI_Definition;
        double _IsMaster;
        double _ToolTip;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Defaults are set through the setters, and every field starts at 0 while each default is
        /// nonzero, so construction makes sixteen OnChange calls. Their order follows this block,
        /// not the field list: LowLimit is set before HighLimit, and DefaultValue and NumDecimals
        /// come before IsConstant.
        /// </summary>
        public TagWidths()
            :
            base()
        {
            // Ten properties default to 75 and four get 100, while PI_Definition gets 175 and
            // IsMaster gets 50.
            Name = 100;
            PAR1 = 100;
            PAR2 = 75;
            HysysVar = 100;
            HysysVarType = 75;
            HysysVarUnit = 75;
            LowLimit = 75;
            HighLimit = 75;
            DefaultValue = 75;
            NumDecimals = 75;
            IsConstant = 75;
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
                // Because of the early return, writing the current value again triggers no
                // OnChange, for example setting Name to 100 right after construction. NaN never
                // compares equal, so assigning it notifies every time.
                if (_Name == value)
                    return;

                _Name = value;
                // The property name is passed as a literal string, which a rename does not update,
                // so keep it identical to the property name in every setter.
                OnChange("Name");
            }
        }

        public double PAR1
        {
            get { return _PAR1; }
            set
            {
                if (_PAR1 == value)
                    return;

                _PAR1 = value;
                OnChange("PAR1");
            }
        }

        public double PAR2
        {
            get { return _PAR2; }
            set
            {
                if (_PAR2 == value)
                    return;

                _PAR2 = value;
                OnChange("PAR2");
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

        public double HysysVarType
        {
            get { return _HysysVarType; }
            set
            {
                if (_HysysVarType == value)
                    return;

                _HysysVarType = value;
                OnChange("HysysVarType");
            }
        }

        public double HysysVarUnit
        {
            get { return _HysysVarUnit; }
            set
            {
                if (_HysysVarUnit == value)
                    return;

                _HysysVarUnit = value;
                OnChange("HysysVarUnit");
            }
        }

        /// <summary>
        /// HighLimit is declared before LowLimit here and in the fields, but the constructor sets
        /// them the other way round. The setters never compare the two values, so any pair is
        /// accepted.
        /// </summary>
        public double HighLimit
        {
            get { return _HighLimit; }
            set
            {
                if (_HighLimit == value)
                    return;

                _HighLimit = value;
                OnChange("HighLimit");
            }
        }

        public double LowLimit
        {
            get { return _LowLimit; }
            set
            {
                if (_LowLimit == value)
                    return;

                _LowLimit = value;
                OnChange("LowLimit");
            }
        }

        public double IsConstant
        {
            get { return _IsConstant; }
            set
            {
                if (_IsConstant == value)
                    return;

                _IsConstant = value;
                OnChange("IsConstant");
            }
        }

        public double DefaultValue
        {
            get { return _DefaultValue; }
            set
            {
                if (_DefaultValue == value)
                    return;

                _DefaultValue = value;
                OnChange("DefaultValue");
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
                // setter with the same compare, store and notify steps as ToolTip.
                OnChange("ToolTip");
            }
        }

        #endregion // Public Properties
    }
}
