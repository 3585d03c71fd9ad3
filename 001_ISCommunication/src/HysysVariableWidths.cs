/*
 * Holds twelve double-valued settings, each stored in a private backing field and exposed through
 * a property. Each setter calls OnChange with the property's name, but only when the new value
 * differs from the stored one. The constructor fills every setting with a fixed default by going
 * through those setters, so each assignment there already reports a change.
 */
using IS.Helper;

namespace IS.Communication
{
    /// <summary>
    /// Every property below follows the same compare, store, then notify pattern, so a new setting
    /// should copy it to keep change reporting consistent.
    /// </summary>
    public class HysysVariableWidths : Base
    {
        private double _Name;
        public double Name
        {
            get { return _Name; }
            set
            {
                // Exact double equality decides whether anything happens; NaN never compares
                // equal, so assigning NaN twice calls OnChange both times.
                if ( _Name == value ) return;
                _Name = value ;
                // OnChange runs after the field is updated, so anything it triggers that reads
                // Name sees the new value.
                OnChange(nameof(Name));
            }
        }

        private double _DisplayValue;
        public double DisplayValue
        {
            get { return _DisplayValue; }
            set
            {
                if ( _DisplayValue == value ) return;
                _DisplayValue = value ;
                OnChange(nameof(DisplayValue));
            }
        }

        private double _Timestamp;
        public double Timestamp
        {
            get { return _Timestamp; }
            set
            {
                if ( _Timestamp == value ) return;
                _Timestamp = value ;
                OnChange(nameof(Timestamp));
            }
        }

        private double _Historify;
        public double Historify
        {
            get { return _Historify; }
            set
            {
                if ( _Historify == value ) return;
                _Historify = value ;
                OnChange(nameof(Historify));
            }
        }

        private double _PAR1;
        public double PAR1
        {
            get { return _PAR1; }
            set
            {
                if ( _PAR1 == value ) return;
                _PAR1 = value ;
                OnChange(nameof(PAR1));
            }
        }

        private double _PAR2;
        public double PAR2
        {
            get { return _PAR2; }
            set
            {
                if ( _PAR2 == value ) return;
                _PAR2 = value ;
                OnChange(nameof(PAR2));
            }
        }

        private double _HysysVar;
        public double HysysVar
        {
            get { return _HysysVar; }
            set
            {
                if ( _HysysVar == value ) return;
                _HysysVar = value ;
                OnChange(nameof(HysysVar));
            }
        }

        private double _HysysVarType;
        public double HysysVarType
        {
            get { return _HysysVarType; }
            set
            {
                if ( _HysysVarType == value ) return;
                _HysysVarType = value ;
                OnChange(nameof(HysysVarType));
            }
        }

        private double _HysysVarUnit;
        public double HysysVarUnit
        {
            get { return _HysysVarUnit; }
            set
            {
                if ( _HysysVarUnit == value ) return;
                _HysysVarUnit = value ;
                OnChange(nameof(HysysVarUnit));
            }
        }

        private double _IsConstant;
        public double IsConstant
        {
            get { return _IsConstant; }
            set
            {
                if ( _IsConstant == value ) return;
                _IsConstant = value ;
                OnChange(nameof(IsConstant));
            }
        }

        private double _DefaultValue;
        public double DefaultValue
        {
            get { return _DefaultValue; }
            set
            {
                if ( _DefaultValue == value ) return;
                _DefaultValue = value ;
                OnChange(nameof(DefaultValue));
            }
        }

        private double _IsMaster;
        public double IsMaster
        {
            get { return _IsMaster; }
            set
            {
                if ( _IsMaster == value ) return;
                _IsMaster = value ;
                OnChange(nameof(IsMaster));
            }
        }

        /// <summary>
        /// Backing fields start at 0.0 and every default here is nonzero, so each line calls
        /// OnChange; for example Name goes from 0.0 to 125.0 and reports "Name". These calls happen
        /// after the Base constructor has already run.
        /// </summary>
        public HysysVariableWidths()
        {
            Name = 125.0;
            DisplayValue = 100.0;
            Timestamp = 125.0;
            Historify = 75.0;
            PAR1 = 100.0 ;
            PAR2 = 75.0 ;
            HysysVar = 100.0 ;
            HysysVarType = 75.0 ;
            HysysVarUnit = 70.0 ;
            IsConstant = 70.0 ;
            DefaultValue = 75.0 ;
            // Reassigning the same default later, such as IsMaster = 75.0, returns early without
            // calling OnChange.
            IsMaster = 75.0 ;
        }
    }
}
