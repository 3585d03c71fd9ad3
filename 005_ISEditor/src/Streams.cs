/*
 * Editor streams extend SimStream with a screens list that is not serialized, plus per-column
 * widths. EditorStreams builds new streams with widths copied from the current configuration's
 * TagWidths. It reports a Name change through PropertyHasChanged when streams are removed or when
 * the collection is loaded. Validate marks streams that share a name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using IS.Core;
using System.Xml;
using System.Xml.Serialization;
using IS.Helper;
using System.ComponentModel;
using IS.Controls;

namespace IS.Editor
{
	public class EditorStream : SimStream
	{
		#region parameters
		/// <summary>
		/// Left out of XML serialization.
		/// </summary>
		[XmlIgnore]
		private ObservableCollection<ISScreen> _Screens;
		[XmlIgnore]
		public ObservableCollection<ISScreen> Screens
		{
			get { return _Screens; }
			set
			{
				if (_Screens == value)
					return;
				_Screens = value;
				OnChange("Screens");
			}
		}
		#endregion

		#region widths

		#region _Width_Name
		/// <summary>
		/// Width values start at zero unless set, as CreateNewStream does from the configuration.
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

		#region _Width_StreamTableName
		private double _Width_StreamTableName;
		public double Width_StreamTableName
		{
			get { return _Width_StreamTableName; }
			set
			{
				if (_Width_StreamTableName == value)
					return;
				_Width_StreamTableName = value;
				OnChange("Width_StreamTableName");
			}
		}
		#endregion

		#region _Width_StreamType
		private double _Width_StreamType;
		public double Width_StreamType
		{
			get { return _Width_StreamType; }
			set
			{
				if (_Width_StreamType == value)
					return;
				_Width_StreamType = value;
				OnChange("Width_StreamType");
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

	}

	public class EditorStreams : SimStreams
	{
		public EditorStreams()
			: base()
		{
			this.CollectionChanged += new NotifyCollectionChangedEventHandler(EditorStreams_CollectionChanged);
		}

		/// <summary>
		/// The first access to CurrentConfiguration may read the settings file. StreamTableName
		/// takes the PAR1 width and StreamType takes the HysysVar width from TagWidths.
		/// </summary>
		public override SimStream CreateNewStream()
		{
			return new EditorStream()
			{
				Width_Name = ConfigurationData.CurrentConfiguration.TagWidths.Name,
				Width_StreamTableName = ConfigurationData.CurrentConfiguration.TagWidths.PAR1,
				Width_StreamType = ConfigurationData.CurrentConfiguration.TagWidths.HysysVar,
				Width_NumDecimals = ConfigurationData.CurrentConfiguration.TagWidths.NumDecimals,
				Width_Historify = ConfigurationData.CurrentConfiguration.TagWidths.Historify,
				Width_PI_IsPartOf = ConfigurationData.CurrentConfiguration.TagWidths.PI_IsPartOf,
				Width_IsMaster = ConfigurationData.CurrentConfiguration.TagWidths.IsMaster
			};
		}

		void EditorStreams_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only removals are handled: each removed stream is passed to PropertyHasChanged with
			// Name.
			if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (SimStream s in e.OldItems)
					PropertyHasChanged(s, "Name");
			}
		}

		public override void Deserialize(XmlNode node)
		{
			base.Deserialize(node);
			// After loading, one call with a null sender stands for the whole collection instead
			// of one call per stream.
			PropertyHasChanged(null, "Name");
		}

		public void Validate() 
		{
				// Collects each name used more than once. With streams A, B, A the list is [A],
				// and both A streams get HasError while B is untouched.
				List<string> duplication = this
							.GroupBy(t => t.Name)
							.Where(g => g.Count() > 1)
							.Select(g => g.First())
							.Select(g => g.Name).ToList();

				if (duplication.Count > 0)
				{
					foreach (string s in duplication)
					{
						// HasError is only set here, never cleared, so a stream later renamed to a
						// unique name stays flagged until something else resets it.
						foreach (SimStream t in this.Where(t => t.Name == s))
							t.HasError = true;
					}
				}
		} 
	}
}
