/*
 * Keeps a thread-safe collection of alarms for one project and validates their names. New alarms
 * are created with the project's Tags, and the collection subscribes to each alarm's change events
 * as it is added. Every forwarded change first runs validation and then raises the collection's
 * own change notification. An empty name, or one shared case-insensitively with another alarm,
 * sets HasError, and any change to an alarm's Delete property removes it. Serialize writes each
 * alarm in order, and Deserialize appends one alarm per child node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IS.Helper;
using System.ComponentModel;
using System.Xml;

namespace IS.Core
{
    public class Alarms : ThreadSafeCollection<Alarm>, IISSerializable
    {
        /// <summary>
        /// Supplies the Tags collection given to every alarm created by CreateNewAlarm.
        /// </summary>
        public Project _Project;

        public Alarms(Project project)
        {
            this._Project = project;
        }

        /// <summary>
        /// Virtual factory, so a subclass can return a derived alarm type.
        /// </summary>
        public virtual Alarm CreateNewAlarm()
        {
            return new Alarm(_Project.Tags);
        }

        public Alarm AddNew(bool hasErrorFlg = true)
        {
            Alarm alarm = CreateNewAlarm();
            AddNew(alarm);
            if (string.IsNullOrEmpty(alarm.Name))
            {
                if (hasErrorFlg)
                {
                    alarm.HasError = true;
                }
            }

            return alarm;
        }

        public Alarm AddNew(XmlNode child)
        {
            Alarm alarm = CreateNewAlarm();
            alarm.Deserialize(child);
            AddNew(alarm);
            if (string.IsNullOrEmpty(alarm.Name))
            {
                alarm.HasError = true;
            }
            return alarm;
        }

        /// <summary>
        /// Subscribes before adding, so later edits reach validation. A nameless alarm is flagged
        /// immediately because the default flag is true.
        /// </summary>
        private void AddNew(Alarm alarm, bool hasErrorFlg = true)
        {
            alarm.PropertyChanged += new PropertyChangedEventHandler(alarm_PropertyChanged);

            if (string.IsNullOrEmpty(alarm.Name))
            {
                if (hasErrorFlg)
                {
                    alarm.HasError = true;
                }
            }

            Add(alarm);
        }

        private void alarm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Alarm alarm = sender as Alarm;
            if (alarm == null)
            { return; }

            PropertyHasChanged(alarm, e.PropertyName);
            OnChange(e.PropertyName);
        }

        public virtual void PropertyHasChanged(Alarm alarm, string propertyName)
        {
            // When CanUpdate is false, changes are neither validated nor acted on, so a Delete
            // change does not remove the alarm.
            if (alarm == null || !this.CanUpdate)
            { return; }
            if (propertyName == "Delete")
            {
                this.Remove(alarm);
            }
            else if (propertyName == "Name")
            {
                // For example, alarms named "P1" and "p1" give a count of 2, so the renamed alarm
                // is flagged and a notification is logged.
                if (NumName(alarm.Name) > 1)
                {
                    alarm.HasError = true;
                    Logs.CurrentLog.AddNew(string.Format("Alarm '{0}' already exists.", alarm.Name), LogType.Notification);
                }
                else if (string.IsNullOrEmpty(alarm.Name))
                {
                    alarm.HasError = true;
                }
                else
                {
                    alarm.HasError = false;
                }

                // Rechecks every alarm, so renaming one of a duplicate pair also clears the error
                // on the other.
                foreach (var var in this)
                {
                    if (NumName(var.Name) > 1 || string.IsNullOrEmpty(var.Name))
                    {
                        var.HasError = true;
                    }
                    else
                    {
                        var.HasError = false;
                    }
                }
            }
            else if (string.IsNullOrEmpty(alarm.Name))
            {
                alarm.HasError = true;
            }
        }

        /// <summary>
        /// Counts case-insensitively and includes the alarm being checked, so a count above 1 means
        /// a duplicate.
        /// </summary>
        private int NumName(string name)
        {
            int i = 0;
            foreach (var var in this)
            {
                if (string.Equals(var.Name, name, StringComparison.InvariantCultureIgnoreCase))
                {
                    i++;
                }
            }
            return i;
        }

        public Alarm GetAlarm(string alarm)
        {
            if (string.IsNullOrEmpty(alarm))
            {
                return null;
            }
            try
            {
                // An invalid GUID string throws inside the lambda and is turned into a null
                // result.
                return this.Where(t => t.ID == new Guid(alarm)).FirstOrDefault();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Skips the alarm whose ID equals id, unless id is empty, and stops at the first other
        /// alarm with the same case-insensitive name. When isOverride is set, that alarm takes the
        /// given alarm's fields but keeps its own ID.
        /// </summary>
        public bool IsDuplicated(Guid id, Alarm alarm, bool isOverride)
        {
            bool isDuplicated = false;
            for (int i = 0; i < Count; i++)
            {
                if (id != Guid.Empty)
                {
                    if (this[i].ID.Equals(id))
                    { continue; }
                }
                if (string.Equals(this[i].Name, alarm.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (isOverride)
                    {
                        this[i].BeReplacedWithOutID(alarm);
                    }
                    isDuplicated = true;
                    break;
                }
            }
           
            return isDuplicated;
        }

        public void Serialize(StringBuilder sb)
        {
            foreach (var alarm in this)
            {
                alarm.Serialize(sb);
            }
        }

        public virtual void Deserialize(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                // Appends to the existing alarms without clearing them, and each child goes
                // through the same validation as a new alarm.
                AddNew(child);
            }
        }
    }
}
