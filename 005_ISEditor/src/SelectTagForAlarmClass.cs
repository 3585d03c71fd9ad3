/*
 * Holds the alarm choices for a tag (area, condition, priority and screen) on top of the base tag
 * selection, with the screens list supplied by the caller.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

using IS.Controls;
using IS.Core;

using AspenTech.AspenOperatorTraining.Localization;

namespace IS.Editor
{
	public class SelectTagForAlarmClass : SelectTagClassBase
	{
		/// <summary>
		/// Starts at the localized default area. The setter ignores an equal value and raises no
		/// change notification.
		/// </summary>
		private string _area = AOTResource.MODULE_EDITOR_TAGS_AREA_DEFAULT_VALUE;

		
		#region --- Constructors ---
		
		public SelectTagForAlarmClass(Tag tag, ObservableCollection<ISScreen> screens) : base (tag)
		{
			Screens = screens;
		}

		#endregion

		#region --- Public Properties ---
		
		public string Area
		{
			get { return _area; }
			set
			{
				if (_area == value)
				{
					return;
				}
				_area = value;
			}
		}
		
		public AlarmConditions Condition { get; set; }
		
		public AlarmPriorities Priority { get; set; }
		
		public ObservableCollection<ISScreen> Screens { get; set; }

		public ISScreen CurrentScreen { get; set; }

		public string CurrentScreenString { get; set; }

		#endregion
	}
}
