using System;
using System.IO;
using AspenTech.AspenOperatorTraining.Infrastructure;
using IS.Core;
using IS.Helper;
using Newtonsoft.Json;

namespace IS.Communication
{
    /// <summary>
    /// Snapshot data: file path, wall-clock time and simulation time; each setter raises a change
    /// only when the value differs.
    /// </summary>
    public class APDynamicsSnapshot : Base
    {
        string _Path;
        public string Path
        {
            get
            {
                return _Path;
            }
            set
            {
                if (_Path == value) return;
                _Path = value;
                OnChange(nameof(Path));
            }
        }

        DateTime _Timestamp;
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
                OnChange(nameof(Timestamp));
            }
        }

        double _SimulationTime;
        public double SimulationTime
        {
            get
            {
                return _SimulationTime;
            }
            set
            {
                // Exact double comparison; a NaN never equals itself, so assigning NaN again
                // always raises a change.
                if (_SimulationTime == value) return;
                _SimulationTime = value;
                OnChange(nameof(SimulationTime));
            }
        }
    }
}
