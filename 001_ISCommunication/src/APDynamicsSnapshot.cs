/*
 * Holds one snapshot's path, revision, creation time, timestamp, simulation time and auto flag as
 * a serializable, change-notifying object. Each setter returns early when the new value equals the
 * stored one; otherwise it stores the value and calls the base OnChange.
 */
using System;
using IS.Helper;
using System.Runtime.CompilerServices;
using System.IO;
using System.Xml.Serialization;

namespace IS.Communication
{
    [Serializable]
    public class APDynamicsSnapshot : Base
    {
        #region Fields

        private string _Path;
        private DateTime _CreationTime;
        private int _Revision;
        private bool _IsAutoSnapshot;
        private DateTime _Timestamp;
        private double _SimulationTime;

        #endregion

        #region Properties
        public bool IsAutoSnapshot
        {
            get
            {
                return _IsAutoSnapshot;
            }
            set
            {
                if (_IsAutoSnapshot == value) return;
                _IsAutoSnapshot = value;
                OnChange();
            }
        }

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
                OnChange();
            }
        }

        public DateTime CreationTime
        {
            get
            {
                return _CreationTime;
            }
            set
            {
                // DateTime equality compares ticks only, so assigning the same instant with a
                // different Kind counts as unchanged and raises nothing.
                if (_CreationTime == value) return;
                _CreationTime = value;
                OnChange();
            }
        }

        public int Revision
        {
            get
            {
                return _Revision;
            }
            set
            {
                if (_Revision == value) return;
                _Revision = value;
                OnChange();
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
                // Timestamp and SimulationTime pass their property name to OnChange explicitly;
                // the other four setters call it with no argument.
                OnChange(nameof(Timestamp));
            }
        }

        public double SimulationTime
        {
            get
            {
                return _SimulationTime;
            }
            set
            {
                // Double equality means NaN never equals itself, so setting NaN when NaN is stored
                // still stores it and calls OnChange every time. 0.0 and -0.0 compare equal, so
                // switching between them raises nothing.
                if (_SimulationTime == value) return;
                _SimulationTime = value;
                OnChange(nameof(SimulationTime));
            }
        }

        #endregion

        #region Constructor

        public APDynamicsSnapshot()
        {

        }

        #endregion

    }
}
