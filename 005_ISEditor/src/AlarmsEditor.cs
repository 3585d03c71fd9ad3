/*
 * Alarm collection for the editor. New alarms are AlarmEditor instances sized from the configured
 * column widths, removals and deserialisation report a Name change through PropertyHasChanged, and
 * Validate sets HasError from duplicate names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IS.Core;
using IS.Controls;

using System.Collections.Specialized;
using System.ComponentModel;
using System.Xml;

namespace IS.Editor
{
    public class AlarmsEditor : Alarms
    {
        public AlarmsEditor(Project project)
            : base(project)
        {
            this.CollectionChanged += new NotifyCollectionChangedEventHandler(AlarmsEditor_CollectionChanged);
        }

        /// <summary>
        /// Widths are read from the configuration once, at creation, so later configuration changes
        /// do not alter existing alarms.
        /// </summary>
        public override Alarm CreateNewAlarm()
        {
            return new AlarmEditor(_Project.Tags)
            {
                Width_Name = ConfigurationData.CurrentConfiguration.AlarmWidths.Name,
                Width_Area = ConfigurationData.CurrentConfiguration.AlarmWidths.Area,
                Width_Tag = ConfigurationData.CurrentConfiguration.AlarmWidths.Tag,
                Width_Threshold = ConfigurationData.CurrentConfiguration.AlarmWidths.Threshold,
                Width_EngineeringUnits = ConfigurationData.CurrentConfiguration.AlarmWidths.EngineeringUnits,
                Width_Condition = ConfigurationData.CurrentConfiguration.AlarmWidths.Condition,
                Width_Type = ConfigurationData.CurrentConfiguration.AlarmWidths.Type,
                Width_Priority = ConfigurationData.CurrentConfiguration.AlarmWidths.Priority,
                Width_Description = ConfigurationData.CurrentConfiguration.AlarmWidths.Description,
                Width_Screen = ConfigurationData.CurrentConfiguration.AlarmWidths.Screen
            };
        }

        /// <summary>
        /// Acts on Remove only: each removed alarm is passed to PropertyHasChanged as a Name
        /// change. Add, replace, move and reset actions are ignored.
        /// </summary>
        private void AlarmsEditor_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (Alarm oldAlarm in e.OldItems)
                {
                    this.PropertyHasChanged(oldAlarm, "Name");
                }
            }
        }

        public override void Deserialize(XmlNode node)
        {
            base.Deserialize(node);

            // A single Name notification with a null alarm, sent after the whole node is loaded.
            this.PropertyHasChanged(null, "Name");
        }

        /// <summary>
        /// Marks every alarm that shares its name with another and clears HasError on alarms
        /// whose names are set and unique (ignoring case, as the name check in Alarms counts).
        /// </summary>
        public void Validate()
        {
            // Duplicates are found by exact, case-sensitive grouping, and null or empty names are
            // grouped too. For example, names P1, P1, P2 give the list [P1].
            List<string> duplications = this.GroupBy(t => t.Name).Where(g => g.Count() > 1).Select(g => g.First()).Select(g => g.Name).ToList();
            // Clears HasError only for non-empty names that are unique when case is ignored; with
            // P1, P1, P2 only P2 is cleared. Alarms that are neither cleared here nor flagged
            // below keep their previous HasError.
            foreach (Alarm alarm in this.Where(a => !string.IsNullOrEmpty(a.Name) && this.Count(o => string.Equals(o.Name, a.Name, StringComparison.InvariantCultureIgnoreCase)) == 1))
            {
                alarm.HasError = false;
            }
            if (duplications.Count > 0)
            {
                foreach (var duplication in duplications)
                {
                    // Flags every alarm that carries a duplicated name, so both P1 alarms get
                    // HasError set to true; two alarms sharing the same empty or null name are
                    // flagged the same way.
                    foreach (Alarm alarm in this.Where(a => a.Name == duplication))
                    {
                        alarm.HasError = true;
                    }
                }
            }

        }
    }
}
