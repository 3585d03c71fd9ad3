// Stand-in for an external driver DLL that CommunicationExt finds in the additionaldrivers folder
// and calls duck-typed: a simulator with connection type "ExtDriver" that keeps its running state,
// simulated time (one second a step) and the snapshots saved by name. Each call answers a message.
using System;
using System.Collections.Generic;
using System.IO;

namespace ExtDriver
{
    public class ExtDriver
    {
        private static readonly Dictionary<string, double> _Snapshots = new Dictionary<string, double>();
        private DateTime? _RunningSince;
        private double _Seconds;

        private double Seconds
        {
            get { return _Seconds + (_RunningSince == null ? 0 : (DateTime.Now - _RunningSince.Value).TotalSeconds); }
        }

        public string GetConnectionType()
        {
            return "ExtDriver";
        }

        public string StartIntegrator()
        {
            if (_RunningSince != null) return "Already running.";
            _RunningSince = DateTime.Now;
            return string.Format("Running from {0} s.", _Seconds);
        }

        public string StopIntegrator()
        {
            _Seconds = Seconds;
            _RunningSince = null;
            return string.Format("Stopped at {0} s.", _Seconds);
        }

        public string ExecuteNextStep()
        {
            _Seconds = Seconds + 1;
            if (_RunningSince != null) _RunningSince = DateTime.Now;
            return string.Format("Stepped to {0} s.", _Seconds);
        }

        public string SaveSnapshot(string name, string id)
        {
            lock (_Snapshots) _Snapshots[name ?? ""] = Seconds;
            return string.Format("Snapshot '{0}' ({1}) saved at {2} s.", name, id, Seconds);
        }

        /// <summary>
        /// The path is the snapshot's marker file, named "name@@...".
        /// </summary>
        public string LoadSnapshot(string path)
        {
            string name = Path.GetFileName(path ?? "").Split(new[] { "@@" }, StringSplitOptions.None)[0];
            double seconds;
            lock (_Snapshots)
            {
                if (!_Snapshots.TryGetValue(name, out seconds)) return string.Format("Snapshot '{0}' not found.", name);
            }
            _Seconds = seconds;
            if (_RunningSince != null) _RunningSince = DateTime.Now;
            return string.Format("Snapshot '{0}' loaded at {1} s.", name, seconds);
        }
    }
}
