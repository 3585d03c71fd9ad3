using System;
using System.Collections.Generic;
using System.ComponentModel;
using IS.Core;
using IS.Helper;

namespace IS.Communication
{
    /// <summary>
    /// Contribution of one variable to the performance index, accumulated over time from its value:
    /// Integrate adds weight x value x seconds; Threshold adds weight x seconds spent beyond the
    /// threshold (below Min, or above Max).
    /// </summary>
    public class PerformanceIndex : Base
    {
        private DateTime _LastTime;
        private double _LastValue = double.NaN;

        public PerformanceIndex(Variable variable)
        {
            Variable = variable;
            _LastTime = DateTime.Now;
            _LastValue = ValueRead();
        }

        public Variable Variable { get; private set; }

        private double _IndexContribution;
        public double IndexContribution
        {
            get { return _IndexContribution; }
            set
            {
                if (_IndexContribution == value) return;
                _IndexContribution = value;
                OnChange("IndexContribution");
            }
        }

        /// <summary>
        /// Adds the time since the last update at the last value, then keeps the new value.
        /// </summary>
        public void Update(DateTime now)
        {
            double seconds = (now - _LastTime).TotalSeconds;
            if (!double.IsNaN(_LastValue) && seconds > 0)
            {
                if (Variable.PI_Type == PerformanceIndicatorTypes.Integrate)
                {
                    IndexContribution += Variable.PI_WeightFactor * _LastValue * seconds;
                }
                else if ((Variable.PI_ThresholdType == ThresholdTypes.Min && _LastValue < Variable.PI_ThresholdMin)
                      || (Variable.PI_ThresholdType == ThresholdTypes.Max && _LastValue > Variable.PI_ThresholdMax))
                {
                    IndexContribution += Variable.PI_WeightFactor * seconds;
                }
            }
            _LastTime = now;
            _LastValue = ValueRead();
        }

        /// <summary>
        /// The variable's value, or NaN while it still holds the placeholder it starts with
        /// (short.MinValue) because nothing has been read yet.
        /// </summary>
        private double ValueRead()
        {
            return Equals(Variable.Value, short.MinValue) ? double.NaN : Variable.Value.ConvertTo<double>();
        }
    }

    /// <summary>
    /// One PerformanceIndex per variable that is part of the index, keyed by variable key and
    /// updated on each change of the variable's value.
    /// </summary>
    public class PerformanceIndexManager : Dictionary<string, PerformanceIndex>, IDisposable
    {
        public PerformanceIndexManager(CommunicationBase communication)
        {
            if (communication.Variables == null) return;
            foreach (var v in communication.Variables)
            {
                if (!v.PI_IsPartOf || ContainsKey(v.Key)) continue;
                Add(v.Key, new PerformanceIndex(v));
                v.PropertyChanged += Variable_PropertyChanged;
            }
        }

        private void Variable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PerformanceIndex pi;
            if (e.PropertyName == "Value" && TryGetValue(((Variable)sender).Key, out pi))
                pi.Update(DateTime.Now);
        }

        public void Dispose()
        {
            foreach (var pi in Values)
                pi.Variable.PropertyChanged -= Variable_PropertyChanged;
            Clear();
        }
    }
}
