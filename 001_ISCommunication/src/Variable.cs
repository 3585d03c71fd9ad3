/*
 * Represents one tag as a bindable runtime variable. It extends Tag with a current Value, a
 * separate pending Value_ToSave, status, timestamp and a set of layout widths, each raising
 * OnChange only when it actually changes. FromTag copies the configured tag fields in. SetValue
 * writes only Value_ToSave, never Value. A PropertyChanged handler attached in the constructor
 * keeps DisplayValue in step by reformatting Value whenever Value, NumDecimals or HysysVarUnit
 * change, rounding to the tag's decimals and appending its unit.
 */
using System;
using System.ComponentModel;
using IS.Helper;
using IS.Core;

namespace IS.Communication
{
    public class Variable : Tag
    {
        public Variable(string pcasename = "")
        {
            casename = pcasename;
            // The start value is a boxed short, not a double, so SetValue(string) stores text
            // unparsed until a double has been assigned to Value; the handler is attached after
            // this line, so DisplayValue is not computed for this first value.
            Value = (Int16)Int16.MinValue;
            Status = VariableStatus.Invalid;
            PropertyChanged += Variable_PropertyChanged;
        }

        /// <summary>
        /// Defaults to double. Switching to string resets Value to null and switching to bool
        /// resets it to false, while switching to any other type keeps Value as it is; setting the
        /// same type again does nothing.
        /// </summary>
        private Type _ExpectedType = typeof (double);
        public Type ExpectedType
        {
            set
            {
                if (_ExpectedType == value)
                    return;

                _ExpectedType = value;

                if (value == typeof(string))
                    Value = null;
                else if (value == typeof(bool))
                    Value = false;
            }
            get { return _ExpectedType; }
        }


        /// <summary>
        /// Compares PAR1 case-insensitively with the invariant culture, so "processdatatable" also
        /// matches.
        /// </summary>
        public bool IsProcessDataTable { get { return string.Equals(PAR1, "ProcessDataTable", StringComparison.InvariantCultureIgnoreCase); } }


        private string _NameMaster;
        public string NameMaster
        {
            // Built from casename and IsMaster on every read rather than from the stored field;
            // for casename "Plant" a master variable shows "*Plant".
            get
            {
                if (IsMaster)
                    return string.Format("*{0}", casename);
                else
                    return casename;
            }
            set
            {
                if (_NameMaster == value)
                    return;

                _NameMaster = value;

                OnChange("NameMaster");
            }
        }

        private object _Value;
        public object Value
        {
            get { return _Value; }
            set
            {
                // Equality is delegated to Injection.IsEquivalentTo with ExpectedType, so a new
                // value it judges equivalent for that type is neither stored nor announced, and
                // DisplayValue is not refreshed.
                if (Injection.IsEquivalentTo(_Value, value, ExpectedType))
                    return;

                _Value = value;

                OnChange("Value");
            }
        }

        private string _DisplayValue;
        public string DisplayValue
        {
            get { return _DisplayValue; }
            set
            {
                if (_DisplayValue == value)
                    return;

                _DisplayValue = value;

                OnChange("DisplayValue");
            }
        }

        private object _Value_ToSave;
        public object Value_ToSave
        {
            get { return _Value_ToSave; }
            set
            {
                if (_Value_ToSave == value)
                    return;

                _Value_ToSave = value;

                OnChange("Value_ToSave");
            }
        }

        public string casename { get; set; }

        private VariableStatus _Status;
        public VariableStatus Status
        {
            get { return _Status; }
            set
            {
                if (_Status == value)
                    return;

                _Status = value;

                OnChange("Status");
            }
        }

        private DateTime _Timestamp;
        public DateTime Timestamp
        {
            get { return _Timestamp; }
            set
            {
                if (_Timestamp == value)
                    return;

                _Timestamp = value;

                OnChange("Timestamp");
            }
        }

        private string _StatusError;
        public string StatusError
        {
            get { return _StatusError; }
            set
            {
                if (_StatusError == value)
                    return;

                _StatusError = value;

                OnChange("StatusError");
            }
        }

        /// <summary>
        /// This and the other Width_ properties compare doubles exactly and raise OnChange with
        /// their own name only on a real change.
        /// </summary>
        private double _Width_Name;
        public double Width_Name
        {
            get { return _Width_Name; }
            set
            {
                if (_Width_Name == value)
                    return;

                _Width_Name = value;

                OnChange("Width_Name");
            }
        }

        private string _NameComm;
        public string NameComm
        {
            // The prefix follows the runtime subclass, checked in this order: a VariableOpc named
            // "T1" gives "OPC.T1", and a plain Variable returns Name unchanged.
            get
            {
                if (this is VariableHysys)
                    return string.Format("Hysys.{0}", Name);
                if (this is VariableAPDynamics)
                    return string.Format("ACM.{0}", Name);
                if (this is VariableOpc)
                    return string.Format("OPC.{0}", Name);
                return Name;
            }
            set
            {
                if (_NameComm == value)
                    return;

                _NameComm = value;
            }
        }

        private double _Width_DisplayValue;
        public double Width_DisplayValue
        {
            get { return _Width_DisplayValue; }
            set
            {
                if (_Width_DisplayValue == value)
                    return;

                _Width_DisplayValue = value;

                OnChange("Width_DisplayValue");
            }
        }

        private double _Width_Timestamp;
        public double Width_Timestamp
        {
            get { return _Width_Timestamp; }
            set
            {
                if (_Width_Timestamp == value)
                    return;

                _Width_Timestamp = value;

                OnChange("Width_Timestamp");
            }
        }

        private double _Width_Historify;
        public double Width_Historify
        {
            get { return _Width_Historify; }
            set
            {
                if (_Width_Historify == value)
                    return;

                _Width_Historify = value;

                OnChange("Width_Historify");
            }
        }

        private double _Width_HysysVar;
        public double Width_HysysVar
        {
            get { return _Width_HysysVar; }
            set
            {
                if (_Width_HysysVar == value)
                    return;

                _Width_HysysVar = value;

                OnChange("Width_HysysVar");
            }
        }

        private double _Width_HysysVarType;
        public double Width_HysysVarType
        {
            get { return _Width_HysysVarType; }
            set
            {
                if (_Width_HysysVarType == value)
                    return;

                _Width_HysysVarType = value;

                OnChange("Width_HysysVarType");
            }
        }

        private double _Width_HysysVarUnit;
        public double Width_HysysVarUnit
        {
            get { return _Width_HysysVarUnit; }
            set
            {
                if (_Width_HysysVarUnit == value)
                    return;

                _Width_HysysVarUnit = value;

                OnChange("Width_HysysVarUnit");
            }
        }

        private double _Width_IsConstant;
        public double Width_IsConstant
        {
            get { return _Width_IsConstant; }
            set
            {
                if (_Width_IsConstant == value)
                    return;

                _Width_IsConstant = value;

                OnChange("Width_IsConstant");
            }
        }

        private double _Width_DefaultValue;
        public double Width_DefaultValue
        {
            get { return _Width_DefaultValue; }
            set
            {
                if (_Width_DefaultValue == value)
                    return;

                _Width_DefaultValue = value;

                OnChange("Width_DefaultValue");
            }
        }

        private double _Width_IsMaster;
        public double Width_IsMaster
        {
            get { return _Width_IsMaster; }
            set
            {
                if (_Width_IsMaster == value)
                    return;

                _Width_IsMaster = value;

                OnChange("Width_IsMaster");
            }
        }


        /// <summary>
        /// Copies the configuration fields of tag onto this instance and returns this, so a fresh
        /// object can be created and filled in one expression as Variables.Init does; casename,
        /// Value and Status are left alone. Virtual so subclasses can copy more.
        /// </summary>
        public virtual Variable FromTag(Tag tag)
        {
            ID = tag.ID;
            Name = tag.Name;

            PAR1 = tag.PAR1;
            PAR2 = tag.PAR2;

            HysysVar = tag.HysysVar;
            HysysVarType = tag.HysysVarType;
            HysysVarUnit = tag.HysysVarUnit;

            HighLimit = tag.HighLimit;
            LowLimit = tag.LowLimit;
            DefaultValue = tag.DefaultValue;
            NumDecimals = tag.NumDecimals;

            Historify = tag.Historify;

            PI_IsPartOf = tag.PI_IsPartOf;
            PI_ThresholdMax = tag.PI_ThresholdMax;
            PI_ThresholdMin = tag.PI_ThresholdMin;
            PI_ThresholdType = tag.PI_ThresholdType;
            PI_Type = tag.PI_Type;
            PI_WeightFactor = tag.PI_WeightFactor;

            IsMaster = tag.IsMaster;

            Tooltip = tag.Tooltip;

            return this;
        }


        public void SetValue(string value)
        {
            // Null or empty input is ignored and leaves Value_ToSave as it was.
            if (string.IsNullOrEmpty(value)) return;

            // The branch depends on the type currently held in Value, not on ExpectedType.
            if (Value is double)
            {
                // Only the text before the first space is parsed, dropping a trailing unit: "12.5
                // bar" gives 12.5. TryParse uses the current culture, and text that fails to parse
                // leaves Value_ToSave unchanged.
                var splitted = value.Split(new [] {' '});
                double outDbl;
                if (double.TryParse(splitted[0].Trim(), out outDbl))
                    Value_ToSave = outDbl;
            }
            else
            {
                Value_ToSave = value;
            }
        }
        public void SetValue(double value)
        {
            Value_ToSave = value;
        }

        /// <summary>
        /// A value that ConvertTo turns into a number is rounded to NumDecimals and followed by a
        /// space and HysysVarUnit, so 3.14159 with 2 decimals and unit "bar" gives "3.14 bar"; a
        /// NaN result falls back to the value's own string form.
        /// </summary>
        public string GetDisplayValue(object value)
        {
            var v = value.ConvertTo<double>();

            if(!Double.IsNaN(v))
            {
                var numDecimals = NumDecimals;
                if (numDecimals > 15)
                    numDecimals = 15; // digits after decimal point limit is 15

                return string.Format("{0} {1}", Math.Round(v, numDecimals), HysysVarUnit);
            }

            return string.Format("{0}", value);
        }
        
        /// <summary>
        /// DisplayValue's own change also reaches this handler but is filtered out by the name
        /// check, so updating it does not recurse.
        /// </summary>
        private void Variable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName=="Value" || e.PropertyName=="NumDecimals" || e.PropertyName=="HysysVarUnit")
                DisplayValue = GetDisplayValue(Value);
        }
    }
}
