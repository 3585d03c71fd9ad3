/*
 * Editor tags extend Tag with one width per grid column, and each width raises OnChange only when
 * its value actually changes. TagsEditor creates new tags with those widths copied by name from
 * the current configuration's TagWidths. It reports a Name change through PropertyHasChanged when
 * tags are removed or the collection is loaded. It marks tags that share a name in Validate, and
 * EndImport clears the imported flag on every tag.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using IS.Core;
using System.Xml;
using IS.Controls;

namespace IS.Editor
{
	/// <summary>
	/// Each width setter passes its own property name to OnChange; keep that string equal to the
	/// property name when adding or renaming a width.
	/// </summary>
	public class TagEditor : Tag
	{
		#region parameters
        #region widths
		
        #region _Width_Name
		/// <summary>
		/// Widths are zero until set; CreateNewTag fills all fifteen from the configuration.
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
		#endregion

		#region _Width_PAR1
		private double _Width_PAR1;

		public double Width_PAR1
		{
			get { return _Width_PAR1; }
			set
			{
				if (_Width_PAR1 == value)
					return;
				_Width_PAR1 = value;
				OnChange("Width_PAR1");
			}
		}
		#endregion

		#region _Width_PAR2
		private double _Width_PAR2;

		public double Width_PAR2
		{
			get { return _Width_PAR2; }
			set
			{
				if (_Width_PAR2 == value)
					return;
				_Width_PAR2 = value;
				OnChange("Width_PAR2");
			}
		}
		#endregion

		#region _Width_HysysVar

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
		#endregion
		
		#region _Width_HysysVarType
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
		#endregion

		#region _Width_HysysVarUnit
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
		#endregion

		#region _Width_HighLimit
		private double _Width_HighLimit;
		public double Width_HighLimit
		{
			get { return _Width_HighLimit; }
			set
			{
				if (_Width_HighLimit == value)
					return;
				_Width_HighLimit = value;
				OnChange("Width_HighLimit");
			}
		}
		#endregion

		#region _Width_LowLimit
		private double _Width_LowLimit;
		public double Width_LowLimit
		{
			get { return _Width_LowLimit; }
			set
			{
				if (_Width_LowLimit == value)
					return;
				_Width_LowLimit = value;
				OnChange("Width_LowLimit");
			}
		}
		#endregion

		#region _Width_IsConstant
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
		#endregion

		#region _Width_DefaultValue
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
		#endregion

		#region _Width_NumDecimals
		private double _Width_NumDecimals;
		public double Width_NumDecimals
		{
			get { return _Width_NumDecimals; }
			set
			{
				if (_Width_NumDecimals == value)
					return;
				_Width_NumDecimals = value;
				OnChange("Width_NumDecimals");
			}
		}
		#endregion

		#region _Width_Historify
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
		#endregion

		#region _Width_PI_IsPartOf
		private double _Width_PI_IsPartOf;
		public double Width_PI_IsPartOf
		{
			get { return _Width_PI_IsPartOf; }
			set
			{
				if (_Width_PI_IsPartOf == value)
					return;
				_Width_PI_IsPartOf = value;
				OnChange("Width_PI_IsPartOf");
			}
		}
		#endregion

		#region _Width_PI_Definition
		private double _Width_PI_Definition;
		public double Width_PI_Definition
		{
			get { return _Width_PI_Definition; }
			set
			{
				if (_Width_PI_Definition == value)
					return;
				_Width_PI_Definition = value;
				OnChange("Width_PI_Definition");
			}
		}
		#endregion

		#region _Width_IsMaster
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
		#endregion
        #endregion
        #endregion
	}

	public class TagsEditor : Tags
	{
		public TagsEditor()
			: base()
		{
			// Subscribed once per instance in the constructor, so removals are reported for the
			// collection's whole life.
			this.CollectionChanged += new NotifyCollectionChangedEventHandler(TagsEditor_CollectionChanged);
		}

		/// <summary>
		/// Each width comes from the TagWidths entry with the same name; the first access to
		/// CurrentConfiguration may load the settings file from disk.
		/// </summary>
		public override Tag CreateNewTag()
		{
			return new TagEditor()
			{
				Width_Name = ConfigurationData.CurrentConfiguration.TagWidths.Name,
				Width_PAR1 = ConfigurationData.CurrentConfiguration.TagWidths.PAR1,
				Width_PAR2 = ConfigurationData.CurrentConfiguration.TagWidths.PAR2,
				Width_HysysVar = ConfigurationData.CurrentConfiguration.TagWidths.HysysVar,
				Width_HysysVarType = ConfigurationData.CurrentConfiguration.TagWidths.HysysVarType,
				Width_HysysVarUnit = ConfigurationData.CurrentConfiguration.TagWidths.HysysVarUnit,
				Width_LowLimit = ConfigurationData.CurrentConfiguration.TagWidths.LowLimit,
				Width_HighLimit = ConfigurationData.CurrentConfiguration.TagWidths.HighLimit,
				Width_DefaultValue = ConfigurationData.CurrentConfiguration.TagWidths.DefaultValue,
				Width_NumDecimals = ConfigurationData.CurrentConfiguration.TagWidths.NumDecimals,
				Width_IsConstant = ConfigurationData.CurrentConfiguration.TagWidths.IsConstant,
				Width_Historify = ConfigurationData.CurrentConfiguration.TagWidths.Historify,
				Width_PI_IsPartOf = ConfigurationData.CurrentConfiguration.TagWidths.PI_IsPartOf,
				Width_PI_Definition = ConfigurationData.CurrentConfiguration.TagWidths.PI_Definition,
				Width_IsMaster = ConfigurationData.CurrentConfiguration.TagWidths.IsMaster
			};
		}

		void TagsEditor_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only removals are handled; adds, moves and resets such as Clear pass through without
			// a Name report.
			if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (Tag t in e.OldItems)
					PropertyHasChanged(t, "Name");
			}
		}

		public override void Deserialize(XmlNode node)
		{
			base.Deserialize(node);
			// One call with a null sender after loading, rather than one call per tag.
			PropertyHasChanged(null, "Name");
		}

	    public void Validate()
	    {
	        // Names used more than once: tags T1, T2, T1 give [T1].
	        var duplication = this
	            .GroupBy(t => t.Name)
	            .Where(g => g.Count() > 1)
	            .Select(g => g.First())
				.Select(g => g.Name).ToList();

	        if (duplication.Count > 0)
	        {
	            foreach (var s in duplication)
	            {
	                // Both T1 tags get HasError. Tags that are already flagged are left as they
	                // are. Flags are never cleared here, so a tag whose duplicate was renamed
	                // stays marked.
	                foreach (var t in this.Where(t => t.Name == s))
	                {
	                    if (t.HasError == false)
	                    {
	                        t.HasError = true;
	                    }
	                }
	            }
	        }
	    } 
			
		public void EndImport()
		{
			// The loop casts every element to TagEditor, so an element of any other Tag type makes
			// it throw; tags created by CreateNewTag meet this requirement.
			foreach (TagEditor t in this)
			{
				// Afterwards no tag has imported set to true.
				if (t.imported == true)
					t.imported = false;
			}
		}
	}
}
