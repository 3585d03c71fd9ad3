// Stand-in for the ABB simulator link library (its link interface and hosted object): an
// in-process simulator that keeps its running state, speed, simulated time and the states saved
// under IC and snapshot ids. Each call answers "Success" or the reason it failed.
using System;
using System.Collections.Generic;

namespace IS.Communication
{
    public interface IABBLinkObject
    {
        string Connect(string host, int port);
        string StartSimulation();
        string Resume(DateTime start, float speed, bool wait);
        string StepExecution(int steps, float speed);
        string Freeze(int wait);
        string SaveIC(string id, bool overwrite);
        string SaveSnapshot(string id);
        string LoadIC(string id, bool wait);
        string LoadSnapshot(string id);
        string StopSimulation();
        string Release();
    }

    public class ABBLinkObject : IABBLinkObject
    {
        private const string Success = "Success";
        private readonly Dictionary<string, double> _ICs = new Dictionary<string, double>();
        private readonly Dictionary<string, double> _Snapshots = new Dictionary<string, double>();
        private bool _Connected;
        private bool _Started;
        private DateTime? _RunningSince;
        private float _Speed = 1;
        private double _SimulatedSeconds;

        public bool IsRunning { get { return _RunningSince != null; } }

        public double SimulatedSeconds
        {
            get { return _SimulatedSeconds + (_RunningSince == null ? 0 : (DateTime.Now - _RunningSince.Value).TotalSeconds * _Speed); }
        }

        public string Connect(string host, int port)
        {
            if (string.IsNullOrEmpty(host) || port <= 0)
                return string.Format("Cannot connect to '{0}:{1}'.", host, port);
            _Connected = true;
            return Success;
        }

        public string StartSimulation()
        {
            if (!_Connected) return "Not connected.";
            _Started = true;
            return Success;
        }

        public string Resume(DateTime start, float speed, bool wait)
        {
            if (!_Started) return "Simulation not started.";
            _SimulatedSeconds = SimulatedSeconds;
            _Speed = speed;
            _RunningSince = DateTime.Now;
            return Success;
        }

        public string StepExecution(int steps, float speed)
        {
            if (!_Started) return "Simulation not started.";
            Freeze(0);
            _Speed = speed;
            _SimulatedSeconds += steps;
            return Success;
        }

        public string Freeze(int wait)
        {
            _SimulatedSeconds = SimulatedSeconds;
            _RunningSince = null;
            return Success;
        }

        public string SaveIC(string id, bool overwrite)
        {
            if (!overwrite && _ICs.ContainsKey(id)) return string.Format("IC '{0}' exists.", id);
            _ICs[id] = SimulatedSeconds;
            return Success;
        }

        public string SaveSnapshot(string id)
        {
            _Snapshots[id] = SimulatedSeconds;
            return Success;
        }

        public string LoadIC(string id, bool wait)
        {
            return Load(_ICs, id);
        }

        public string LoadSnapshot(string id)
        {
            return Load(_Snapshots, id);
        }

        private string Load(Dictionary<string, double> saved, string id)
        {
            double seconds;
            if (id == null || !saved.TryGetValue(id, out seconds)) return string.Format("'{0}' not found.", id);
            Freeze(0);
            _SimulatedSeconds = seconds;
            return Success;
        }

        public string StopSimulation()
        {
            Freeze(0);
            _Started = false;
            return Success;
        }

        public string Release()
        {
            _Connected = false;
            return Success;
        }
    }
}
