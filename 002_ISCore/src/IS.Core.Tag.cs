/*
 * Defines Tag, a set of variable, limit, display and performance-indicator settings, and Tags, the
 * collection that validates them. Each Tag setter except PAR1 calls OnChange only on a real
 * change. Tags hooks each tag's PropertyChanged and runs PropertyHasChanged, which sets HasError
 * for blank names, for LowLimit above HighLimit and for case-insensitive duplicates; it then
 * forwards the name to the collection's OnChange. A tag is stored as one XML element whose
 * HysysVar attribute packs PAR1, PAR2 and HysysVar joined by "@@". ConvertToTag fills a tag from a
 * fixed-order field array instead.
 */
using IS.Helper;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace IS.Core
{
    /// <summary>
    /// Marker attribute for properties, at most one per property; it carries no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class MasterTagAttribute : Attribute
    {
    }

    public class Tag : Base, IISSerializable
	{
		#region Fields

		private Guid _ID;
		/// <summary>
		/// When true, Tags.PropertyHasChanged skips its name and limit checks for this tag.
		/// Serialize does not write it and neither BeReplaced method copies it.
		/// </summary>
		public bool imported {get;set;}

        private string _Name;
		/// <summary>
		/// PAR1 starts as ProcessDataTable, the same value ConvertToTag assigns. Deserialize keeps
		/// it when the packed HysysVar attribute does not split into exactly three parts.
		/// </summary>
		private string _PAR1 = "ProcessDataTable";
		/// <summary>
		/// Hysys Proxy:1_200001
		/// </summary>
		private string _PAR2;
		/// <summary>
		/// Hysys Variable
		/// </summary>
		private string _HysysVar;
		/// <summary>
		/// HysysVarType Proxy: 1_200001
		/// </summary>
		private string _HysysVarType;
		/// <summary>
		/// Hysys Variable Unit
		/// </summary>
		private string _HysysVarUnit;
		/// <summary>
		/// OPC Variable Max Value
		/// </summary>
		private double _HighLimit;
		/// <summary>
		/// OPC Variable Min Value
		/// </summary>
		private double _LowLimit;
		/// <summary>
		/// Tag is not variable
		/// </summary>
		private bool _IsConstant;
		/// <summary>
		/// OPC Variable Default Value
		/// </summary>
		private double _DefaultValue;
		/// <summary>
		/// Decimals Digit Numbers
		/// </summary>
		private int _NumDecimals;
        /// <summary>
		/// Whether save to sqlite
		/// </summary>
		private bool _Historify;
        /// <summary>
        /// if is master tag for snapshot show
        /// </summary>
        private bool _IsMaster;

		#region PI parameter
		/// <summary>
		/// definine if this variable is taken into account in the performance indicator
		/// </summary>
		private bool _PI_IsPartOf;
		/// <summary>
		/// Computation method for the current value
		/// </summary>
		private PerformanceIndicatorTypes _PI_Type;
		/// <summary>
		/// Type of the threshold(s) as follow:
		///     0 = No threshold
		///     1 = Min
		///     2 = Max
		///     3 = Min and Max
		/// </summary>
		private ThresholdTypes _PI_ThresholdType;
		/// <summary>
		/// Minimum threshold
		/// </summary>
		private double _PI_ThresholdMin;
		/// <summary>
		/// Maximum threshold
		/// </summary>
		private double _PI_ThresholdMax;
		/// <summary>
		/// Weight Factor
		/// </summary>
		private double _PI_WeightFactor;
		/// <summary>
		/// Type + ThresholdMin + ThresholdMax + WeightFactor
        /// for backward compatible
		/// </summary>
		private string _PI_Definition;
		#endregion

		private bool _HasError;

		#endregion

		#region Properties
        public string Tooltip { get; set; }

		/// <summary>
		/// Each new tag gets a fresh Guid. Deserialize and BeReplaced overwrite it, while
		/// BeReplacedWithOutID keeps it.
		/// </summary>
		public Tag()
		{
			ID = Guid.NewGuid();
		}

		public Guid ID
		{
			get { return _ID; }
			set
			{
				if (_ID == value) {return;}
				_ID = value;
				OnChange("ID");
			}
		}

        public string Name
		{
            get { return _Name; }
			set
			{
                if (_Name == value) {return;}
                _Name = value;
                OnChange("Name");
			}
		}

		public string PAR1
		{
			get { return _PAR1; }
			// Unlike the other setters, this one has no equality check, so it notifies even when
			// the value is unchanged.
			set { _PAR1 = value;OnChange("PAR1"); }
		}

        public string PAR2
		{
            get { return _PAR2; }
			set
			{
                if (_PAR2 == value) {return;}
                _PAR2 = value;
                OnChange("PAR2");
			}
		}

		public string HysysVar
		{
			get { return _HysysVar; }
			set
			{
                if (_HysysVar == value) {return;}
                _HysysVar = value;
                OnChange("HysysVar");
			}
		}

		public string HysysVarType
		{
			get { return _HysysVarType; }
			set
			{
                if (_HysysVarType == value) {return;}
                _HysysVarType = value;
                OnChange("HysysVarType");
			}
		}

		public string HysysVarUnit
		{
			get { return _HysysVarUnit; }
			set
			{
                if (_HysysVarUnit == value) {return;}
                _HysysVarUnit = value;
                OnChange("HysysVarUnit");
			}
		}

		public double HighLimit
		{
			get { return _HighLimit; }
			set
			{
                if (_HighLimit == value) {return;}
                _HighLimit = value;
                OnChange("HighLimit");
			}
		}

		public double LowLimit
		{
			get { return _LowLimit; }
			set
			{
                if (_LowLimit == value) {return;}
                _LowLimit = value;
                OnChange("LowLimit");
			}
		}

		public bool IsConstant
		{
			get { return _IsConstant; }
			set
			{
                if (_IsConstant == value) {return;}
                _IsConstant = value;
                OnChange("IsConstant");
			}
		}

		public double DefaultValue
		{
			get { return _DefaultValue; }
			set
			{
                if (_DefaultValue == value) {return;}
                _DefaultValue = value;
                OnChange("DefaultValue");
			}
		}

		public int NumDecimals
		{
			get { return _NumDecimals; }
			set
			{
                if (_NumDecimals == value) {return;}
                _NumDecimals = value;
                OnChange("NumDecimals");
			}
		}

		/// <summary>
		/// Derived on every read from PAR1, PAR2 and HysysVar through generateKey. It has no
		/// setter, so it raises no change notice of its own.
		/// </summary>
		public string Key
		{
			get { return generateKey(PAR1,PAR2,HysysVar); }
		}

		public bool Historify
		{
			get { return _Historify; }
			set
			{
                if (_Historify == value) {return;}
                _Historify = value;
                OnChange("Historify");
			}
		}

        public bool IsMaster
        {
            get { return _IsMaster; }
            set
            {
                if (_IsMaster == value) {return;}
                _IsMaster = value;
                OnChange("IsMaster");
            }
        }

		public bool PI_IsPartOf
		{
			get { return _PI_IsPartOf; }
			set
			{
                if (_PI_IsPartOf == value) {return;}
                _PI_IsPartOf = value;
                OnChange("PI_IsPartOf");
			}
		}

        public PerformanceIndicatorTypes PI_Type
        {
            get { return _PI_Type; }
            set
            {
                if (_PI_Type == value) {return;}
                _PI_Type = value;
                OnChange("PI_Type");
                // PI_Definition is computed from the PI fields, so each PI setter also reports it
                // as changed.
                OnChange("PI_Definition");
            }
        }

        public ThresholdTypes PI_ThresholdType
		{
			get { return _PI_ThresholdType; }
			set
			{
                if (_PI_ThresholdType == value) {return;}
                _PI_ThresholdType = value;
                OnChange("PI_ThresholdType");
                OnChange("PI_Definition");
			}
		}

		public double PI_ThresholdMin
		{
			get { return _PI_ThresholdMin; }
			set
			{
                if (_PI_ThresholdMin == value) {return;}
                _PI_ThresholdMin = value;
                OnChange("PI_ThresholdMin");
                OnChange("PI_Definition");
			}
		}

		public double PI_ThresholdMax
		{
			get { return _PI_ThresholdMax; }
			set
			{
                if (_PI_ThresholdMax == value) {return;}
                _PI_ThresholdMax = value;
                OnChange("PI_ThresholdMax");
                OnChange("PI_Definition");
			}
		}

		public double PI_WeightFactor
		{
			get { return _PI_WeightFactor; }
			set
			{
                if (_PI_WeightFactor == value) {return;}
                _PI_WeightFactor = value;
                OnChange("PI_WeightFactor");
                OnChange("PI_Definition");
			}
		}

		public string PI_Definition
		{
			get
			{
                // Rebuilt on every read: the PI_Type name, then ThresholdMin, ThresholdMax and
                // WeightFactor, separated by tabs and formatted in the current culture. For
                // example, Integrate with 0, 10 and 1.5 gives Integrate, tab, 0, tab, 10, tab,
                // 1.5. The cached field is written only here.
                _PI_Definition = "" + PI_Type + "\t" + PI_ThresholdMin + "\t" + PI_ThresholdMax + "\t" + PI_WeightFactor;
				return _PI_Definition;
			}
		}

		public bool HasError
		{
			get { return _HasError; }
			set
			{
                if (_HasError == value) {return;}
                _HasError = value;
                OnChange("HasError");
			}
		}

		private bool _Delete;
		public bool Delete
		{
			get { return _Delete; }
			set
			{
				if (_Delete == value) { return; }
				_Delete = value;
				this.OnChange("Delete");
			}
		}

		#endregion

		#region Methods
		/// <summary>
		/// Replaces whatever follows the first "__" in shapeName with the tag's name, or appends
		/// "__" and the name when there is none. For example, "Pump__Old" with tag T1 gives
		/// "Pump__T1" and "Pump" gives "Pump__T1". "__X" gives "__X__T1", because its index 0 is
		/// not above 0. A null tag or an empty shapeName gives null.
		/// </summary>
		public static string generateShapeName(string shapeName, Tag tag)
		{
			if (tag != null && !string.IsNullOrEmpty(shapeName))
			{
				int index = shapeName.IndexOf("__");
				
                if(index>0){
                    return shapeName.Substring(0, index) + "__" + tag.Name;
                }else{
                    return shapeName + "__" + tag.Name;
                }
                
			}
			else
			{
				return null;
			}
		}

        /// <summary>
        /// Uses par1_par2_hysysVar only when both par1 and par2 are non-empty, else hysysVar alone,
        /// then lowercases it with the current culture. For example, ("A","B","Temp") gives
        /// "a_b_temp" and ("A","","Temp") gives "temp". A null hysysVar with a blank par1 or par2
        /// gives an empty string.
        /// </summary>
        public static string generateKey(string par1,string par2,string hysysVar){
		    string key = "" + hysysVar;
            if(!string.IsNullOrEmpty(par1) && !string.IsNullOrEmpty(par2)){
		        key = par1 + "_" + par2 + "_" + hysysVar;
            }

            return key.ToLower();
        }
        /// <summary>
        /// Resets through the setters, so each value that actually changes raises its notice. PAR1
        /// becomes empty rather than its initial ProcessDataTable, and ID, Delete, HasError and
        /// imported are left as they are.
        /// </summary>
        public void Clear()
        {
            this.Name = "";
            this.PAR1 = "";
            this.PAR2 = "";
            this.HysysVar = "";
            this.HysysVarType = "";
            this.HysysVarUnit = "";
            this.HighLimit = 0;
            this.LowLimit = 0;
            this.DefaultValue = 0;
            this.NumDecimals = 0;
            this.IsConstant = false;
            this.Historify = false;
            this.PI_IsPartOf = false;
            this.PI_Type = PerformanceIndicatorTypes.Integrate;
            this.PI_ThresholdType = ThresholdTypes.Min;
            this.PI_ThresholdMin = 0;
            this.PI_ThresholdMax = 0;
            this.PI_WeightFactor = 0;
            this.IsMaster = false;
            this.Tooltip = "";
        }

		/// <summary>
		/// Writes one self-closing Tag element. Numbers use the invariant culture so Deserialize
		/// can parse them under any culture, enums are written as integers and bools as True or
		/// False. PAR1, PAR2 and HysysVar are packed into the HysysVar attribute with "@@" between
		/// them. Delete, HasError and imported are not written.
		/// </summary>
		public void Serialize(StringBuilder sb)
		{
			sb.AppendLine(string.Format(@"<Tag ID=""{0}"" Name=""{1}"" HysysVar=""{2}"" HysysVarType=""{3}"" HysysVarUnit=""{4}"" HighLimit=""{5}"" LowLimit=""{6}"" DefaultValue=""{7}"" NumDecimals=""{8}"" IsConstant=""{9}"" Historify=""{10}"" PI_IsPartOf=""{11}"" PI_Type=""{12}"" PI_ThresholdType=""{13}"" PI_ThresholdMin=""{14}"" PI_ThresholdMax=""{15}"" PI_WeightFactor=""{16}"" IsMaster=""{17}"" Tooltip=""{18}""/>", ID, Injection.ChangeSpecialCharacters(Name, true), Injection.ChangeSpecialCharacters(PAR1 + "@@" + PAR2 + "@@" + HysysVar, true), Injection.ChangeSpecialCharacters(HysysVarType, true), Injection.ChangeSpecialCharacters(HysysVarUnit, true), HighLimit.ToString(CultureInfo.InvariantCulture), LowLimit.ToString(CultureInfo.InvariantCulture), DefaultValue.ToString(CultureInfo.InvariantCulture), NumDecimals.ToString(CultureInfo.InvariantCulture), IsConstant, Historify, PI_IsPartOf, (int)PI_Type, (int)PI_ThresholdType, PI_ThresholdMin.ToString(CultureInfo.InvariantCulture), PI_ThresholdMax.ToString(CultureInfo.InvariantCulture), PI_WeightFactor.ToString(CultureInfo.InvariantCulture), IsMaster, Injection.ChangeSpecialCharacters(Tooltip, true)));
		}

		public void Deserialize(XmlNode node)
		{
			// ID, Name and HysysVar must be present, because GetNamedItem returns null for a
			// missing attribute and reading .Value then throws. Every later attribute is optional,
			// and a missing one leaves the current value.
			ID = new Guid(node.Attributes.GetNamedItem("ID").Value);
            Name = Injection.ChangeSpecialCharacters(node.Attributes.GetNamedItem("Name").Value, false);
            // Name and the packed field go through ChangeSpecialCharacters with false, the reverse
            // flag of Serialize. HysysVarType, HysysVarUnit and Tooltip are taken as the parser
            // returns them.
            string nodevalue = Injection.ChangeSpecialCharacters(node.Attributes.GetNamedItem("HysysVar").Value, false);
		    if(!string.IsNullOrEmpty(nodevalue)){
		        // Only an exact three-way split is used: "A@@B@@Temp" sets PAR1 "A", PAR2 "B" and
		        // HysysVar "Temp". A value with no "@@" or with an extra one leaves all three
		        // unchanged.
		        string[] parts = nodevalue.Split(new string[] { "@@" }, StringSplitOptions.None);
                if (parts.Length == 3)
                {
                    PAR1 = parts[0];
                    PAR2 = parts[1]; 
                    HysysVar = parts[2];
                }
		    }

            var attribute = node.Attributes.GetNamedItem("HysysVarType");
            if (attribute != null)
            {
                HysysVarType = node.Attributes.GetNamedItem("HysysVarType").Value;
            }

            attribute = node.Attributes.GetNamedItem("HysysVarUnit");
            if (attribute != null)
            {
                HysysVarUnit = node.Attributes.GetNamedItem("HysysVarUnit").Value;
            }

            attribute = node.Attributes.GetNamedItem("HighLimit");
            if (attribute != null)
            {
                HighLimit = double.Parse(node.Attributes.GetNamedItem("HighLimit").Value, CultureInfo.InvariantCulture);
            }

            attribute = node.Attributes.GetNamedItem("LowLimit");
            if (attribute != null)
            {
                LowLimit = double.Parse(node.Attributes.GetNamedItem("LowLimit").Value, CultureInfo.InvariantCulture);
            }

            attribute = node.Attributes.GetNamedItem("DefaultValue");
            if (attribute != null)
            {
                DefaultValue = double.Parse(node.Attributes.GetNamedItem("DefaultValue").Value, CultureInfo.InvariantCulture);
            }

            attribute = node.Attributes.GetNamedItem("NumDecimals");
            if (attribute != null)
            {
                // NumDecimals is parsed with the current culture, while the double attributes use
                // the invariant one.
                NumDecimals = int.Parse(node.Attributes.GetNamedItem("NumDecimals").Value);
            }

            attribute = node.Attributes.GetNamedItem("IsConstant");
            if (attribute != null)
            {
                IsConstant = bool.Parse(attribute.Value);
            }

            attribute = node.Attributes.GetNamedItem("Historify");
            if (attribute != null)
            {
                Historify = bool.Parse(attribute.Value);
            }

            attribute = node.Attributes.GetNamedItem("PI_IsPartOf");
            if (attribute != null)
            {
                PI_IsPartOf = bool.Parse(attribute.Value);
            }

            attribute = node.Attributes.GetNamedItem("PI_Type");
            if (attribute != null)
            {
                // Enum values are stored as integers and cast back without a range check, so an
                // unknown number becomes an unnamed enum value.
                PI_Type = (PerformanceIndicatorTypes)int.Parse(attribute.Value);
            }

            attribute = node.Attributes.GetNamedItem("PI_ThresholdType");
            if (attribute != null)
            {
                PI_ThresholdType = (ThresholdTypes)int.Parse(attribute.Value);
            }

            attribute = node.Attributes.GetNamedItem("PI_ThresholdMin");
            if (attribute != null)
            {
                PI_ThresholdMin = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }

            attribute = node.Attributes.GetNamedItem("PI_ThresholdMax");
            if (attribute != null)
            {
                PI_ThresholdMax = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }

            attribute = node.Attributes.GetNamedItem("PI_WeightFactor");
            if (attribute != null)
            {
                PI_WeightFactor = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }
            attribute = node.Attributes.GetNamedItem("IsMaster");
            if (attribute != null)
            {
                IsMaster = bool.Parse(attribute.Value);
            }
            attribute = node.Attributes.GetNamedItem("Tooltip");
            if (attribute != null)
            {
                Tooltip = attribute.Value;
            }
		}

        /// <summary>
        /// Copies every setting Serialize writes, ID included, through the setters, so each changed
        /// value raises its notice. imported, Delete and HasError are not copied. An argument that
        /// is not a Tag does nothing.
        /// </summary>
        public void BeReplaced(object tagObj)
        {
            var tag = tagObj as Tag;
            if (tag == null)
            {
                return;
            }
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
            IsConstant = tag.IsConstant;
            Historify = tag.Historify;
            PI_IsPartOf = tag.PI_IsPartOf;
            PI_Type = tag.PI_Type;
            PI_ThresholdType = tag.PI_ThresholdType;
            PI_ThresholdMin = tag.PI_ThresholdMin;
            PI_ThresholdMax = tag.PI_ThresholdMax;
            PI_WeightFactor = tag.PI_WeightFactor;
            IsMaster = tag.IsMaster;
            Tooltip = tag.Tooltip;
        }
		/// <summary>
		/// Same copy without ID, so the target keeps its identity. IsDuplicated uses this with
		/// isOverride to overwrite a matching tag in place.
		/// </summary>
		public void BeReplacedWithOutID(object tagObj)
        {
            var tag = tagObj as Tag;
            if (tag == null)
            {
                return;
            }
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
            IsConstant = tag.IsConstant;
            Historify = tag.Historify;
            PI_IsPartOf = tag.PI_IsPartOf;
            PI_Type = tag.PI_Type;
            PI_ThresholdType = tag.PI_ThresholdType;
            PI_ThresholdMin = tag.PI_ThresholdMin;
            PI_ThresholdMax = tag.PI_ThresholdMax;
            PI_WeightFactor = tag.PI_WeightFactor;
            IsMaster = tag.IsMaster;
            Tooltip = tag.Tooltip;
        }

        /// <summary>
        /// Expects at least 17 fields in this order: 0 Name, 1 PAR2, 2 HysysVar, 3 IsMaster, 4
        /// HysysVarType, 5 HysysVarUnit, 6 LowLimit, 7 HighLimit, 8 DefaultValue, 9 NumDecimals, 10
        /// IsConstant, 11 Historify, 12 PI_IsPartOf, 13 PI_Type, 14 to 16 threshold min, threshold
        /// max and weight, and an optional 17 Tooltip. PAR1 is always set to ProcessDataTable.
        /// PI_ThresholdType is not set.
        /// </summary>
        public bool ConvertToTag(string[] parms)
        {
            try
            {
                if (parms == null || parms.Length < 17)
                {
                    return false;
                }

                #region parse fields from Lines
                Name = parms[0];
                PAR1 = "ProcessDataTable";
                PAR2 = parms[1];
                HysysVar = parms[2];
                HysysVarType = parms[4];
                HysysVarUnit = parms[5];

                // Numbers parse with the current culture, unlike the invariant XML format. Fields
                // are assigned as they pass, so a false return can leave the earlier ones already
                // changed.
                double dValue1 = 0;
                if (double.TryParse(parms[7], out dValue1) == false)
                {
                    return false;
                }
                HighLimit = dValue1;

                double dValue2 = 0;
                if (double.TryParse(parms[6], out dValue2) == false)
                {
                    return false;
                }
                LowLimit = dValue2;

                double dValue3 = 0;
                if (double.TryParse(parms[8], out dValue3) == false)
                {
                    return false;
                }
                DefaultValue = dValue3;

                int dValue4 = 0;
                if (int.TryParse(parms[9], out dValue4) == false)
                {
                    return false;
                }
                NumDecimals = dValue4;

                bool dValue5 = false;
                if (bool.TryParse(parms[10], out dValue5) == false)
                {
                    return false;
                }
                IsConstant = dValue5;

                bool dValue6 = false;
                if (bool.TryParse(parms[11], out dValue6) == false)
                {
                    return false;
                }
                Historify = dValue6;

                bool dValue7 = false;
                if (bool.TryParse(parms[12], out dValue7) == false)
                {
                    return false;
                }
                PI_IsPartOf = dValue7;

                // Enum.Parse accepts a member name or a number and throws on anything else. The
                // catch below logs that exception and the method returns false.
                PI_Type = (PerformanceIndicatorTypes)Enum.Parse(typeof(PerformanceIndicatorTypes), parms[13]);

                double dValue8 = 0;
                if (double.TryParse(parms[14], out dValue8) == false)
                {
                    return false;
                }
                PI_ThresholdMin = dValue8;

                double dValue9 = 0;
                if (double.TryParse(parms[15], out dValue9) == false)
                {
                    return false;
                }
                PI_ThresholdMax = dValue9;

                double dValue10 = 0;
                if (double.TryParse(parms[16], out dValue10) == false)
                {
                    return false;
                }
                PI_WeightFactor = dValue10;

                // IsMaster comes from field 3 but is checked last, so a bad value there fails only
                // after every other field is set.
                bool dValue11 = false;
                if (bool.TryParse(parms[3], out dValue11) == false)
                {
                    return false;
                }
                IsMaster = dValue11;
                if (parms.Length > 17)
                {

                    Tooltip = parms[17];
                }
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
            return false;

        }


        /// <summary>
        /// Returns Name, so a tag shows by its name wherever it is turned into text.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

		#endregion
	}

    public class Tags : ThreadSafeCollection<Tag>, IISSerializable
    {
        #region Methods
        /// <summary>
        /// Overridable factory behind every AddNew overload, so a subclass can supply a derived tag
        /// type.
        /// </summary>
        public virtual Tag CreateNewTag()
        {
            return new Tag();
        }

        /// <summary>
        /// The fields are set before the tag is subscribed, so these assignments skip
        /// PropertyHasChanged. Only a blank name with hasErrorflg marks an error here; no duplicate
        /// or limit check runs.
        /// </summary>
        public Tag AddNew(bool hasErrorflg, string tagName, string tagPAR1, string tagPAR2, string tagHysysVar, bool tagIsMaster, string tagHysysVarType, bool imported, string tagHysysVarUnit)
        {
            Tag tag = CreateNewTag();
            tag.Name = tagName;
            tag.PAR1 = tagPAR1;
            tag.PAR2 = tagPAR2;
            tag.HysysVar = tagHysysVar;
            tag.IsMaster = tagIsMaster;
            tag.HysysVarType = tagHysysVarType;
            tag.imported = imported;
            tag.HysysVarUnit = tagHysysVarUnit;

            AddNew(tag,hasErrorflg);

            if (string.IsNullOrEmpty(tag.Name))
		    {
                 if (hasErrorflg)
                {
                    tag.HasError = true;
                }
		    }

            return tag;
        }

        public Tag AddNew(bool hasErrorflg = true)
        {
            Tag tag = CreateNewTag();
            AddNew(tag,hasErrorflg);

            if (string.IsNullOrEmpty(tag.Name))
		    {
                  if (hasErrorflg)
                {
                    tag.HasError = true;
                }
		    }

            return tag;
        }

        public Tag AddNew(XmlNode child)
        {
            Tag tag = CreateNewTag();
            tag.Deserialize(child);
            AddNew(tag);
            if (string.IsNullOrEmpty(tag.Name))
            {
                tag.HasError = true;
            }
            return tag;
        }

        /// <summary>
        /// Every tag is hooked here before Add. Passing hasErrorflg as false lets a blank-named tag
        /// join without an error mark.
        /// </summary>
        private void AddNew(Tag tag,bool hasErrorflg = true)
        {
            tag.PropertyChanged += tag_PropertyChanged;
            if (string.IsNullOrEmpty(tag.Name))
            {
                if (hasErrorflg)
                {
                    tag.HasError = true;
                }
            }
            Add(tag);
        }

        /// <summary>
        /// Runs the validation first, then forwards the same property name to the collection's
        /// OnChange.
        /// </summary>
        void tag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var tag = sender as Tag;
            if (tag == null)
            {
                return;
            }
            PropertyHasChanged(tag, e.PropertyName);
            OnChange(e.PropertyName);
        }

		/// <summary>
		/// Returns at once for a null tag or while CanUpdate is false. After a Delete removal the
		/// checks below still run for the removed tag.
		/// </summary>
		public virtual void PropertyHasChanged(Tag tag, string propertyName)
		{
			if (tag == null || !CanUpdate){return;}
            if (propertyName == "Delete")
            {
                Remove(tag);
            }

            // Imported tags skip the name and limit checks and go straight to the general check
            // below.
            if (tag.imported == false)
            {
			    if (propertyName=="Name" || propertyName=="LowLimit" || propertyName=="HighLimit"){
                // For the changed tag, an inverted range takes precedence over a blank name, which
                // takes precedence over a duplicate, and only a duplicate is logged. For example,
                // LowLimit 10 with HighLimit 5 sets HasError whatever the name.
                if (tag.LowLimit > tag.HighLimit)
                {
                    tag.HasError = true;
                }
                else if (string.IsNullOrEmpty(tag.Name))
                {
                    tag.HasError = true;
                }
                else if (NumName(tag.Name) > 1)
                {
                    tag.HasError = true;
                    Logs.CurrentLog.AddNew(string.Format("Tag '{0}' already exists.", tag.Name), LogType.Error);
                }
                else
                {
                    tag.HasError = false;
                }

                // Re-checks all tags so fixing one duplicate clears its partner. A blank name
                // keeps its error in this sweep.
                foreach (var t in this)
                {
                    // NumName counts t itself, so a count above 1 means another tag shares its
                    // name, ignoring case.
                    if (t.LowLimit > t.HighLimit || NumName(t.Name) > 1 || string.IsNullOrEmpty(t.Name))
                    {
                        t.HasError = true;
                    }
                    else if (t.HasError)
                    {
                        t.HasError = false;
                    }
                }
                // Returning here means a Name or limit change on a non-imported tag never reaches
                // the HysysVar duplicate check below.
                return;
			    }
			}
            // HasError changes are skipped because this block assigns HasError itself. Other
            // properties, and imported tags' Name or limit changes, are checked for a blank name
            // and for another tag sharing the name or HysysVar.
            if (propertyName != "HasError")
            {
			if (string.IsNullOrEmpty(tag.Name))
            {
                tag.HasError = true;
                return;
            }
            else if (IsDuplicated(tag.ID, tag.Name, tag.HysysVar))
            {
                tag.HasError = true;
                return;
            }
            else
            {
                tag.HasError = false;
            }
		    }
		}

        /// <summary>
        /// Skips the entry with the given ID unless id is Guid.Empty, then reports the first entry
        /// matching either Name or HysysVar, ignoring case. Two null HysysVar values compare equal,
        /// so tags that both lack one match each other.
        /// </summary>
        public bool IsDuplicated(Guid id, string tagName, string tagHysysVar)
        {
            bool isDuplicate = false;

            for (int i = 0; i < Count; i++)
            {
                if (id != Guid.Empty)
                {
                    if (this[i].ID.Equals(id))
                    {
                        continue;
                    }
                }
                if (string.Equals(this[i].Name, tagName, StringComparison.InvariantCultureIgnoreCase) || string.Equals(this[i].HysysVar, tagHysysVar, StringComparison.InvariantCultureIgnoreCase))
                {
                    isDuplicate = true;
                    break;
                }
            }
            return isDuplicate;
        }

        /// <summary>
        /// Uses the same match and the same ID exclusion as the overload above. With isOverride,
        /// the first matching entry takes all of tag's settings except its ID.
        /// </summary>
        public bool IsDuplicated(Tag tag , bool isOverride = false)
        {
            bool isDuplicate = false;
            for (int i = 0; i < Count; i++)
            {
                if(tag.ID != Guid.Empty){
                    if (this[i].ID.Equals(tag.ID))
                    {
                        continue;
                    }
                }
                if (string.Equals(this[i].Name, tag.Name, StringComparison.InvariantCultureIgnoreCase) || string.Equals(this[i].HysysVar, tag.HysysVar, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (isOverride)
                    {
                       this[i].BeReplacedWithOutID(tag);
                    }

                    isDuplicate = true;
                    break;
                }
            }
            return isDuplicate;
        }

        /// <summary>
        /// Name-only check with no ID exclusion, so a tag already in the collection finds itself
        /// when passed its own name.
        /// </summary>
        public bool IsDuplicated(string tagName)
        {
            bool isDuplicate = false;
            for (int i = 0; i < Count; i++)
            {
                if (string.Equals(this[i].Name, tagName, StringComparison.InvariantCultureIgnoreCase))
                {
                    isDuplicate = true;
                    break;
                }
            }
            return isDuplicate;
        }

        private int NumName(string name)
        { 
             var num =0;
             for (int i = 0; i < Count; i++)
             {
                 if (string.Equals(this[i].Name, name, StringComparison.InvariantCultureIgnoreCase))
                 {
                     num++;
                 }
             }
            return num;
        }

        /// <summary>
        /// A malformed ID string makes the Guid constructor throw inside the query, and the catch
        /// turns that into null, as for no match.
        /// </summary>
        public Tag GetTag(string tagID)
        {
            if (string.IsNullOrEmpty(tagID)){return null;}
            try
            {
                 return this.Where(t=> t.ID == new Guid(tagID)).FirstOrDefault();
            }
            catch (Exception){
                 return null;
            }
        }

        /// <summary>
        /// The name comparison here is exact and case-sensitive, unlike the duplicate checks, so
        /// "Tag1" does not find "tag1".
        /// </summary>
        public Tag GetTagByName(string tag)
        {
            if (string.IsNullOrEmpty(tag)) { return null; }
            try
            {
                return this.Where(t => t.Name == tag).FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Serialize(StringBuilder sb)
        {
            foreach (Tag item in this)
            {
                item.Serialize(sb);
            }
        }

        /// <summary>
        /// Each child node becomes a tag through AddNew(XmlNode), in document order.
        /// </summary>
        public virtual void Deserialize(XmlNode node)
        {
            foreach (XmlNode item in node.ChildNodes)
            {
                AddNew(item);
            }
        }
        #endregion
    }
}
