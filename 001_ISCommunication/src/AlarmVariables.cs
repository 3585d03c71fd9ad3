/*
 * Runtime alarm state for configured alarms. AlarmVariable copies an alarm definition, links it to
 * the live variable with the same tag ID, and CheckAlarm moves its Status between NoAlarm,
 * NotAcknowledged, Acknowledged and Inactive by comparing the variable's double value with the
 * threshold. AlarmVariables builds one item per distinct alarm ID, passes each item's go-to-screen
 * request on through its own event, and CheckAlarms runs every check, keeps a short list of
 * recently raised alarms and recomputes the summary counts and priority flags.
 */
using System.Collections.Generic;
using IS.Core;
using System;
using IS.Helper;
using AspenTech.AspenOperatorTraining.Localization;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Threading;

namespace IS.Communication
{
    public delegate void GoToScreenEventDelegate(GoToScreenEventArgs args);
    /// <summary>
    /// Carries the Screen of the alarm that raised the request; it may be null.
    /// </summary>
    public class GoToScreenEventArgs : EventArgs
    {
        public GoToScreenEventArgs(Guid? screen)
        {
            Screen = screen;
        }

        public Guid? Screen { get; set; }
    }

    /// <summary>
    /// Adds live status, a link to the watched variable and per-column display widths and selection
    /// to the alarm definition.
    /// </summary>
    public class AlarmVariable : Alarm
    {
        #region Fields

        private AlarmStatuses _Status;
        private DateTime _Timestamp;

        private bool _Visible;
        private Variable _Variable;
        private bool _GoToScreen;
        private string _ScreenDisplay;

        private double _Width_Status;
        private double _Width_Timestamp;
        private double _Width_Screen;
        private double _Width_Name;
        private double _Width_Area;
        private double _Width_Tag;
        private double _Width_Type;
        private double _Width_Priority;
        private double _Width_Condition;
        private double _Width_Threshold;
        private double _Width_Value;
        private double _Width_EngineeringUnits;
        private double _Width_Description;
        private bool _IsSelected;

        public event GoToScreenEventDelegate GoToScreenHandler;
        private void NotifyGoToScreen()
        {
            if (GoToScreenHandler != null) GoToScreenHandler(new GoToScreenEventArgs(Screen));
        }

        #endregion

        #region Constructor

        public AlarmVariable(Tags tags) : base(tags)
        {
        }

        #endregion

        #region Properties

        public AlarmStatuses Status
        {
            get
            {
                return _Status;
            }
            // The early return for an equal value means the acknowledgement is logged only on a
            // real change into Acknowledged.
            set
            {
                if (_Status == value) return;
                _Status = value;
                OnChange();
                if (value == AlarmStatuses.Acknowledged)
                {
                    Logs.CurrentLog.AddNew(string.Format("Alarm '{0}' acknowledged at '{1:dd/MM/yyyy HH:mm:ss}'.", Name, DateTime.Now), LogType.Information);
                }
            }
        }

        public DateTime Timestamp
        {
            get
            {
                return _Timestamp;
            }
            set
            {
                if (_Timestamp == value) return;
                _Timestamp = value;
                OnChange();
            }
        }

        /// <summary>
        /// Derived from Status and has no setter, so a change of Status does not raise a separate
        /// change notice for it.
        /// </summary>
        public bool Visible
        {
            get
            {
                return Status != AlarmStatuses.NoAlarm;
            }
        }

        public Variable Variable
        {
            get
            {
                return _Variable;
            }
            set
            {
                if (_Variable == value) return;
                _Variable = value;
                OnChange();
            }
        }

        public bool GoToScreen
        {
            get
            {
                return _GoToScreen;
            }
            // Works as a one-shot trigger: setting true stores it, raises the event, then sets it
            // back to false, so handlers see one request and the property reads false afterwards.
            set
            {
                if (_GoToScreen == value) return;
                _GoToScreen = value;
                OnChange();

                // Calls the manager and resets the property
                if (GoToScreen)
                {
                    // Requests to go to screen
                    NotifyGoToScreen();
                    // Re-entering the setter with false passes the equality check once and stops
                    // there, because its inner branch needs true.
                    GoToScreen = false;
                }
            }
        }

        public string ScreenDisplay
        {
            get
            {
                return _ScreenDisplay;
            }
            set
            {
                if (_ScreenDisplay == value) return;
                _ScreenDisplay = value;
                OnChange();
            }
        }

        public double Width_Status
        {
            get
            {
                return _Width_Status;
            }
            set
            {
                if (_Width_Status == value) return;
                _Width_Status = value;
                OnChange();
            }
        }

        public double Width_Timestamp
        {
            get
            {
                return _Width_Timestamp;
            }
            set
            {
                if (_Width_Timestamp == value) return;
                _Width_Timestamp = value;
                OnChange();
            }
        }

        public double Width_Screen
        {
            get
            {
                return _Width_Screen;
            }
            set
            {
                if (_Width_Screen == value) return;
                _Width_Screen = value;
                OnChange();
            }
        }

        public double Width_Name
        {
            get
            {
                return _Width_Name;
            }
            set
            {
                if (_Width_Name == value) return;
                _Width_Name = value;
                OnChange();
            }
        }

        public double Width_Area
        {
            get
            {
                return _Width_Area;
            }
            set
            {
                if (_Width_Area == value) return;
                _Width_Area = value;
                OnChange();
            }
        }

        public double Width_Tag
        {
            get
            {
                return _Width_Tag;
            }
            set
            {
                if (_Width_Tag == value) return;
                _Width_Tag = value;
                OnChange();
            }
        }

        public double Width_Type
        {
            get
            {
                return _Width_Type;
            }
            set
            {
                if (_Width_Type == value) return;
                _Width_Type = value;
                OnChange();
            }
        }

        public double Width_Priority
        {
            get
            {
                return _Width_Priority;
            }
            set
            {
                if (_Width_Priority == value) return;
                _Width_Priority = value;
                OnChange();
            }
        }

        public double Width_Condition
        {
            get
            {
                return _Width_Condition;
            }
            set
            {
                if (_Width_Condition == value) return;
                _Width_Condition = value;
                OnChange();
            }
        }

        public double Width_Threshold
        {
            get
            {
                return _Width_Threshold;
            }
            set
            {
                if (_Width_Threshold == value) return;
                _Width_Threshold = value;
                OnChange();
            }
        }

        public double Width_Value
        {
            get
            {
                return _Width_Value;
            }
            set
            {
                if (_Width_Value == value) return;
                _Width_Value = value;
                OnChange();
            }
        }

        public double Width_EngineeringUnits
        {
            get
            {
                return _Width_EngineeringUnits;
            }
            set
            {
                if (_Width_EngineeringUnits == value) return;
                _Width_EngineeringUnits = value;
                OnChange();
            }
        }

        public double Width_Description
        {
            get
            {
                return _Width_Description;
            }
            set
            {
                if (_Width_Description == value) return;
                _Width_Description = value;
                OnChange();
            }
        }

        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                if (_IsSelected == value) return;
                _IsSelected = value;
                OnChange();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns this so it can be chained right after the constructor. Variable is the item in
        /// variables whose ID matches the alarm's tag; it is null when there is no tag or no match,
        /// and then CheckAlarm never changes the status.
        /// </summary>
        public virtual AlarmVariable FromAlarm(Alarm alarm, Variables variables)
        {
            this.ID = alarm.ID;
            this.Name = alarm.Name;
            this.Area = alarm.Area;
            this.Variable = alarm.Tag != null ? variables.FirstOrDefault(v => v.ID == alarm.Tag.ID) : null;
            this.Threshold = alarm.Threshold;
            this.EngineeringUnits = alarm.EngineeringUnits;
            this.Condition = alarm.Condition;
            this.Type = alarm.Type;
            this.Priority = alarm.Priority;
            this.Description = alarm.Description;
            this.Screen = alarm.Screen;
            return this;
        }

        public void CheckAlarm()
        {
            var variable = this.Variable;

            // A value that is null or not a boxed double (an int, for example) skips the check, so
            // the status stays as it was.
            if (variable == null || Threshold.HasValue == false || (variable.Value is double) == false)
            {
                return;
            }

            var value = (double)variable.Value;

            // Low fires only when the value is strictly below the threshold: with threshold 10,
            // 9.9 fires and 10 counts as cleared.
            if (Condition == AlarmConditions.Low)
            {
                if (value < Threshold.Value)
                {
                    // Timestamp is set only when coming from NoAlarm, so an Inactive alarm that
                    // fires again keeps its first time; both cases write an "on" log entry.
                    if (Status == AlarmStatuses.NoAlarm || Status == AlarmStatuses.Inactive)
                    {
                        // Saves timestamp and adds to logs
                        if (Status == AlarmStatuses.NoAlarm) Timestamp = DateTime.Now;
                        Logs.CurrentLog.AddNew(string.Format("Alarm '{0}' on at '{1:dd/MM/yyyy HH:mm:ss}'. Threshold: '{2}'. Value: '{3} {4}'. Condition: '{5}'.", Name, Timestamp, Threshold, value, EngineeringUnits, Condition), LogType.Information);
                    }
                    // An acknowledged alarm stays acknowledged while its condition lasts; any
                    // other status becomes NotAcknowledged. A second pass that finds the condition
                    // still true writes no new log entry and leaves the status unchanged.
                    if (Status == AlarmStatuses.Acknowledged) return;
                    Status = AlarmStatuses.NotAcknowledged;
                    return;
                }
            }
            else if (Condition == AlarmConditions.High)
            {
                // Mirror of the Low branch; only a value strictly above the threshold fires.
                // Conditions other than Low and High fall through to the clearing code below, so
                // such alarms are never raised here.
                if (value > Threshold.Value)
                {
                    if (Status == AlarmStatuses.NoAlarm || Status == AlarmStatuses.Inactive)
                    {
                        // Saves timestamp and adds to logs
                        if (Status == AlarmStatuses.NoAlarm) Timestamp = DateTime.Now;
                        Logs.CurrentLog.AddNew(string.Format("Alarm '{0}' on at '{1:dd/MM/yyyy HH:mm:ss}'. Threshold: '{2}'. Value: '{3} {4}'. Condition: '{5}'.", Name, Timestamp, Threshold, value, EngineeringUnits, Condition), LogType.Information);
                    }
                    if (Status == AlarmStatuses.Acknowledged) return;
                    Status = AlarmStatuses.NotAcknowledged;
                    return;
                }
            }
            // Condition is not happening but it was happening before.
            if (Status != AlarmStatuses.NoAlarm)
            {
                // Was acknowledged: the alarm is cleared
                if (Status == AlarmStatuses.Acknowledged)
                {
                    // Acknowledged and no longer happening is the only path back to NoAlarm in
                    // this method.
                    Status = AlarmStatuses.NoAlarm;
                    Logs.CurrentLog.AddNew(string.Format("Alarm '{0}' was acknowledged and is currently off at '{1:dd/MM/yyyy HH:mm:ss}'. Threshold: '{2}'. Value: '{3} {4}'. Condition: '{5}'.", Name, DateTime.Now, Threshold, value, EngineeringUnits, Condition), LogType.Information);
                }
                // Not acknowledged: goes back to inactive (should be manually cleared)
                else if (Status != AlarmStatuses.Inactive)
                {
                    // An unacknowledged alarm that stops becomes Inactive and is logged once; an
                    // Inactive alarm is left alone until it fires again or its Status is set
                    // elsewhere.
                    Status = AlarmStatuses.Inactive;
                    Logs.CurrentLog.AddNew(string.Format("Alarm '{0}' off at '{1:dd/MM/yyyy HH:mm:ss}'. Threshold: '{2}'. Value: '{3} {4}'. Condition: '{5}'.", Name, DateTime.Now, Threshold, value, EngineeringUnits, Condition), LogType.Information);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// The summary properties below are recomputed only at the end of a full CheckAlarms pass.
    /// </summary>
    public class AlarmVariables : ThreadSafeCollection<AlarmVariable>
	{
		#region Fields

		private int _TotalNumberOfAlarms;
		private int _NumberOfAlarmsNotAcknowledged;
		private bool _HasCritical;
		private bool _HasWarning;

		#endregion

		#region Properties

		public int TotalNumberOfAlarms
		{
			get
			{
				return _TotalNumberOfAlarms;
			}
			set
			{
				if (_TotalNumberOfAlarms == value) return;
				_TotalNumberOfAlarms = value;
				OnChange();
			}
		}

		public int NumberOfAlarmsNotAcknowledged
		{
			get
			{
				return _NumberOfAlarmsNotAcknowledged;
			}
			set
			{
				if (_NumberOfAlarmsNotAcknowledged == value) return;
				_NumberOfAlarmsNotAcknowledged = value;
				OnChange();
			}
		}

		public bool HasCritical
		{
			get
			{
				return _HasCritical;
			}
			set
			{
				if (_HasCritical == value) return;
				_HasCritical = value;
				OnChange();
			}
		}

		public bool HasWarning
		{
			get
			{
				return _HasWarning;
			}
			set
			{
				if (_HasWarning == value) return;
				_HasWarning = value;
				OnChange();
			}
		}

        #endregion
        
        #region Events

        public event GoToScreenEventDelegate GoToScreenHandler;
        private void NotifyGoToScreen(GoToScreenEventArgs args)
        {
            if (GoToScreenHandler != null) GoToScreenHandler(args);
        }

        #endregion

        /// <summary>
        /// Recently raised alarms, oldest first, capped at five by CheckAlarms.
        /// </summary>
        public List<AlarmVariable> LastAlarms = new List<AlarmVariable>();

        #region Constructors

        public AlarmVariables(Tags tags, Alarms alarms, Variables variables)
		{
            Init(tags, alarms, variables);
		}

        #endregion

        #region Alarms management

        /// <summary>
        /// Each AlarmVariable is built before the duplicate check, so for a repeated ID only the
        /// first one is kept and subscribed. An exception stops the loop and is written out, and
        /// the alarms already added stay.
        /// </summary>
        internal virtual void Init(Tags tags, Alarms alarms, Variables variables)
        {
            try
            {
                foreach (var alarm in alarms)
                {
                    // Creates a new item
                    var newAlarmVariable = new AlarmVariable(tags).FromAlarm(alarm, variables);
                    if (this.Any(a => a.ID == alarm.ID)) continue; // Don't allow duplicated
                    this.Add(newAlarmVariable);
                    newAlarmVariable.GoToScreenHandler += alarmVariable_GoToScreenHandler;
                }
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// Relays the request unchanged, so listeners subscribe once to the collection instead of
        /// to each alarm.
        /// </summary>
        void alarmVariable_GoToScreenHandler(GoToScreenEventArgs args)
        {
            NotifyGoToScreen(args);
        }

		/// <summary>
		/// Checks the alarms
		/// </summary>
		public void CheckAlarms(CancellationToken ct)
		{
			// Status is read before and after each check to find alarms that just turned on or
			// off.
			foreach (var alarm in this)
			{
                // Cancellation is checked before each alarm. Returning here skips the summary
                // below, so the counts keep their values from the last full pass while some alarms
                // are already updated.
                if (ct.IsCancellationRequested == true)
                {
                    Logs.CurrentLog.AddNew("Alarms cancelled by timeout.", LogType.Warning);
                    return;
                }

				var oldAlarmStatus = alarm.Status;
				alarm.CheckAlarm();
				var newAlarmStatus = alarm.Status;
				// A newly raised alarm is added at the end, and the oldest entry is dropped first
				// when five are held: with five entries, Count 5 > 4 removes index 0, and the add
				// brings it back to five. An alarm that returns to NoAlarm is removed from the
				// list.
				if (oldAlarmStatus == AlarmStatuses.NoAlarm && newAlarmStatus != AlarmStatuses.NoAlarm)
				{
					// It was off and is now on
					if (LastAlarms.Count > 4) LastAlarms.RemoveAt(0);
					LastAlarms.Add(alarm);
				}
				else if (oldAlarmStatus != AlarmStatuses.NoAlarm && newAlarmStatus == AlarmStatuses.NoAlarm)
				{
					// It was on and is now off
					LastAlarms.Remove(alarm);
				}
			}

			// Counts every status except NoAlarm, including Acknowledged and Inactive.
			TotalNumberOfAlarms = this.Count(a => a.Status != AlarmStatuses.NoAlarm);
			// Inactive counts as unacknowledged because it is reached only by an alarm that went
			// off without being acknowledged.
			NumberOfAlarmsNotAcknowledged = this.Count(a => a.Status == AlarmStatuses.NotAcknowledged || a.Status == AlarmStatuses.Inactive);
			// Only alarms not in NoAlarm set these flags; priorities other than Critical and
			// Warning affect neither flag.
			HasCritical = this.Any(a => a.Status != AlarmStatuses.NoAlarm && a.Priority == AlarmPriorities.Critical);
			HasWarning = this.Any(a => a.Status != AlarmStatuses.NoAlarm && a.Priority == AlarmPriorities.Warning);
		}

		#endregion
	}
}
