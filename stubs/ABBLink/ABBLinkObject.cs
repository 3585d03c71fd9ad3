// Stand-in for the ABB simulator link library (its link interface and hosted object): one
// in-process simulator per host and port that keeps its running state, speed, simulated time and
// the states saved under IC and snapshot ids: its time and the values of the OPC DA servers on its
// host (the OPCDA.NET stand-in's items). Each call answers "Success" or the reason it failed.
using System;
using System.Collections.Generic;
using OPCDA.NET;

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
        private static readonly Dictionary<string, Simulator> _Simulators = new Dictionary<string, Simulator>();
        private Simulator _Sim;

        private class Simulator
        {
            public readonly Dictionary<string, State> ICs = new Dictionary<string, State>();
            public readonly Dictionary<string, State> Snapshots = new Dictionary<string, State>();
            public string Host;
            public bool Started;
            public DateTime? RunningSince;
            public float Speed = 1;
            public double Seconds;

            public double SimulatedSeconds
            {
                get { return Seconds + (RunningSince == null ? 0 : (DateTime.Now - RunningSince.Value).TotalSeconds * Speed); }
            }

            public void Freeze()
            {
                Seconds = SimulatedSeconds;
                RunningSince = null;
            }

            public State Save()
            {
                return new State { Seconds = SimulatedSeconds, Items = OpcServer.SaveHost(Host) };
            }
        }

        private class State
        {
            public double Seconds;
            public Dictionary<string, Dictionary<string, object>> Items;
        }

        /// <summary>
        /// Runs a call on the connected simulator (only once started, where asked).
        /// </summary>
        private string Do(bool started, Func<Simulator, string> call)
        {
            var sim = _Sim;
            if (sim == null) return "Not connected.";
            lock (sim)
            {
                return started && !sim.Started ? "Simulation not started." : call(sim);
            }
        }

        public string Connect(string host, int port)
        {
            if (string.IsNullOrEmpty(host) || port <= 0)
                return string.Format("Cannot connect to '{0}:{1}'.", host, port);
            lock (_Simulators)
            {
                string key = string.Format("{0}:{1}", host, port).ToLowerInvariant();
                if (!_Simulators.TryGetValue(key, out _Sim)) _Simulators.Add(key, _Sim = new Simulator { Host = host });
            }
            return Success;
        }

        public string StartSimulation()
        {
            return Do(false, s => { s.Started = true; return Success; });
        }

        public string Resume(DateTime start, float speed, bool wait)
        {
            return Do(true, s =>
            {
                s.Freeze();
                s.Speed = speed;
                s.RunningSince = DateTime.Now;
                return Success;
            });
        }

        public string StepExecution(int steps, float speed)
        {
            return Do(true, s =>
            {
                s.Freeze();
                s.Speed = speed;
                s.Seconds += steps;
                return Success;
            });
        }

        public string Freeze(int wait)
        {
            return Do(false, s => { s.Freeze(); return Success; });
        }

        public string SaveIC(string id, bool overwrite)
        {
            return Do(false, s =>
            {
                if (!overwrite && s.ICs.ContainsKey(id)) return string.Format("IC '{0}' exists.", id);
                s.ICs[id] = s.Save();
                return Success;
            });
        }

        public string SaveSnapshot(string id)
        {
            return Do(false, s => { s.Snapshots[id] = s.Save(); return Success; });
        }

        public string LoadIC(string id, bool wait)
        {
            return Do(false, s => Load(s, s.ICs, id));
        }

        public string LoadSnapshot(string id)
        {
            return Do(false, s => Load(s, s.Snapshots, id));
        }

        private static string Load(Simulator sim, Dictionary<string, State> saved, string id)
        {
            State state;
            if (id == null || !saved.TryGetValue(id, out state)) return string.Format("'{0}' not found.", id);
            sim.Freeze();
            sim.Seconds = state.Seconds;
            OpcServer.Restore(state.Items);
            return Success;
        }

        public string StopSimulation()
        {
            return Do(false, s => { s.Freeze(); s.Started = false; return Success; });
        }

        public string Release()
        {
            _Sim = null;
            return Success;
        }
    }
}
