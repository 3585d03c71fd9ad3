/*
 * Extends an alarm with editor-side state: the list of screens to pick from, and a selected screen
 * object kept in step with the base Guid Screen and the CurrentScreenString name. It also holds
 * one column width per alarm field. Each setter raises OnChange only when the value actually
 * changes. SetCurrentScreen resolves the stored Guid against Screens, PropertyHasChanged resolves
 * the screen by name when none is selected, and ConverFronAlarm copies field values from another
 * alarm.
 */
using IS.Controls;
using IS.Core;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace IS.Editor
{
    public class AlarmEditor : Alarm
    {
        public AlarmEditor()
            : base()
        {
        }

        public AlarmEditor(Tags tags)
            : base(tags)
        {
        }

        [XmlIgnoreAttribute]
        private ObservableCollection<ISScreen> _Screens;
        /// <summary>
        /// Candidate screens for the lookups below; excluded from XML serialisation, as
        /// CurrentScreen is.
        /// </summary>
        [XmlIgnoreAttribute]
        public ObservableCollection<ISScreen> Screens
        {
            set
            {
                if (_Screens != value)
                {
                    _Screens = value;
                    OnChange("Screens");
                }
            }
            get
            {
                return _Screens;
            }
        }
        [XmlIgnoreAttribute]
        private ISScreen _CurrentScreen;
        /// <summary>
        /// Setting a different screen writes its name to CurrentScreenString, raises the change,
        /// then stores its ID in Screen. Null gives an empty string and a null Screen. Assigning
        /// the same instance does nothing.
        /// </summary>
        [XmlIgnoreAttribute]
        public ISScreen CurrentScreen
        {
            set
            {
                if (_CurrentScreen != value)
                {
                    _CurrentScreen = value;
                    this.CurrentScreenString = _CurrentScreen == null ? string.Empty : _CurrentScreen.ScreenName;

                    OnChange("CurrentScreen");

                    if (value != null)
                    {
                        this.Screen = CurrentScreen.ID;
                    }
                    else
                    {
                        this.Screen = null;
                    }
                }
            }
            get
            {
                return _CurrentScreen;
            }
        }

        /// <summary>
        /// Column widths start at 0 until AlarmsEditor.CreateNewAlarm fills them from the current
        /// configuration. Unlike the screen members, the width properties carry no XmlIgnore.
        /// </summary>
        private double _Width_Name;

        public double Width_Name
        {
            get { return _Width_Name; }
            set
            {
                if (_Width_Name != value)
                {
                    _Width_Name = value;
                    OnChange("Width_Name");
                }
            }
        }


        private double _Width_Area;

        public double Width_Area
        {
            get { return _Width_Area; }
            set
            {
                if (_Width_Area != value)
                {
                    _Width_Area = value;
                    OnChange("Width_Area");
                }
            }
        }


        private double _Width_Tag;

        public double Width_Tag
        {
            get { return _Width_Tag; }
            set
            {
                if (_Width_Tag != value)
                {
                    _Width_Tag = value;
                    OnChange("Width_Tag");
                }
            }
        }


        private double _Width_Threshold;

        public double Width_Threshold
        {
            get { return _Width_Threshold; }
            set
            {
                if (_Width_Threshold != value)
                {
                    _Width_Threshold = value;
                    OnChange("Width_Threshold");
                }
            }
        }


        private double _Width_EngineeringUnits;

        public double Width_EngineeringUnits
        {
            get { return _Width_EngineeringUnits; }
            set
            {
                if (_Width_EngineeringUnits != value)
                {
                    _Width_EngineeringUnits = value;
                    OnChange("Width_EngineeringUnits");
                }
            }
        }


        private double _Width_Condition;

        public double Width_Condition
        {
            get { return _Width_Condition; }
            set
            {
                if (_Width_Condition != value)
                {
                    _Width_Condition = value;
                    OnChange("Width_Condition");
                }
            }
        }


        private double _Width_Type;

        public double Width_Type
        {
            get { return _Width_Type; }
            set
            {
                if (_Width_Type != value)
                {
                    _Width_Type = value;
                    OnChange("Width_Type");
                }
            }
        }


        private double _Width_Priority;

        public double Width_Priority
        {
            get { return _Width_Priority; }
            set
            {
                if (_Width_Priority != value)
                {
                    _Width_Priority = value;
                    OnChange("Width_Priority");
                }
            }
        }


        private double _Width_Description;

        public double Width_Description
        {
            get { return _Width_Description; }
            set
            {
                if (_Width_Description != value)
                {
                    _Width_Description = value;
                    OnChange("Width_Description");
                }
            }
        }


        private double _Width_Screen;
        public double Width_Screen
        {
            get { return _Width_Screen; }
            set
            {
                if (_Width_Screen != value)
                {
                    _Width_Screen = value;
                    OnChange("Width_Screen");
                }
            }
        }

        /// <summary>
        /// Looks up the screen whose ID equals Screen. A failed match, a null Screens or an empty
        /// Screen all assign null, and that clears Screen only when a screen was selected before.
        /// For example, if Screen holds an ID that is not in Screens and CurrentScreen is already
        /// null, the setter does nothing and the ID stays; had a screen been selected, both it and
        /// Screen would be cleared.
        /// </summary>
        public void SetCurrentScreen()
        {
            if (this.Screen.HasValue && this.Screens != null)
            {
                this.CurrentScreen = this.Screens.FirstOrDefault(s => s.ID == this.Screen.Value);
            }
            else
            {
                this.CurrentScreen = null;
            }

        }

        /// <summary>
        /// Reacts only to CurrentScreenString changes while no screen is selected, matching by name
        /// against the given alarm's CurrentScreenString; Screens must already be assigned. A match
        /// sets CurrentScreen, which also fills Screen, and OnChange for CurrentScreen is then
        /// raised again even though the setter already raised it.
        /// </summary>
        public override void PropertyHasChanged(Alarm alarm, string propertyName)
        {
            if (propertyName == "CurrentScreenString" && CurrentScreen == null)
            {
                this.CurrentScreen = this.Screens.FirstOrDefault(s => s.ScreenName == alarm.CurrentScreenString);
                OnChange("CurrentScreen");
            }
        }

        /// <summary>
        /// Copies the alarm fields but neither the widths nor CurrentScreen. A null or empty source
        /// Screen leaves this alarm's Screen unchanged rather than clearing it, and
        /// CurrentScreenString is copied last.
        /// </summary>
        public void ConverFronAlarm(IS.Core.Alarm alarm)
        {
            Name = alarm.Name;
            Area = alarm.Area;
            Tag = alarm.Tag;
            Threshold = alarm.Threshold;
            EngineeringUnits = alarm.EngineeringUnits;
            Condition = alarm.Condition;
            Type = alarm.Type;
            Priority = alarm.Priority;
            Description = alarm.Description;

            if (alarm.Screen != null && alarm.Screen != Guid.Empty)
            {
                Screen = alarm.Screen;
            }

            CurrentScreenString = alarm.CurrentScreenString;
        }
    }
}
