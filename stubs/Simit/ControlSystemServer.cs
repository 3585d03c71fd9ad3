// Stand-in for the Simit simulator's control-system service: one in-process simulation served over
// the WCF duplex contract IControlSystem at net.tcp://<host>:50800/ControlSystemServer. It keeps the
// open project, the simulation state, speed, simulated time and the snapshots taken by name: the
// time and the values of the OPC DA servers on its host (the OPCDA.NET stand-in's items).
using System;
using System.Collections.Generic;
using System.ServiceModel;
using OPCDA.NET;

namespace Siemens.Simit.CS.CSAPI
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ControlSystemServer : IControlSystem
    {
        public const string Address = "net.tcp://127.0.0.1:50800/ControlSystemServer";

        private readonly object _Lock = new object();
        private readonly Dictionary<int, IControlSystemCallback> _Clients = new Dictionary<int, IControlSystemCallback>();
        private readonly Dictionary<string, Tuple<double, Dictionary<string, Dictionary<string, object>>>> _Snapshots = new Dictionary<string, Tuple<double, Dictionary<string, Dictionary<string, object>>>>();
        private int _LastId;
        private string _Project;
        private SimState _State = SimState.NoSimulation;
        private SyncMode _Mode;
        private double _Speed = 1;
        private double _Seconds;
        private DateTime? _RunningSince;

        /// <summary>
        /// Opens the service at Address, on this machine only; the program calls it once at start.
        /// </summary>
        public static ServiceHost Start()
        {
            var host = new ServiceHost(new ControlSystemServer());
            host.AddServiceEndpoint(typeof(IControlSystem), new NetTcpBinding(SecurityMode.None, true) { HostNameComparisonMode = HostNameComparisonMode.Exact }, Address);
            host.Open();
            return host;
        }

        private double Seconds
        {
            get { return _Seconds + (_RunningSince == null ? 0 : (DateTime.Now - _RunningSince.Value).TotalSeconds * _Speed); }
        }

        private SimInfo Info
        {
            get { return new SimInfo { state = _State, project = _Project }; }
        }

        /// <summary>
        /// Runs a command on the simulation when the client id is known and the command accepts the
        /// current state (it returns the error text otherwise).
        /// </summary>
        private void Do(int id, ref ControlSystemResult result, ref string errorMessage, Func<string> command)
        {
            lock (_Lock)
            {
                errorMessage = _Clients.ContainsKey(id) ? command() : string.Format("Unknown client {0}.", id);
            }
            result = errorMessage == null ? ControlSystemResult.OK : ControlSystemResult.Error;
        }

        private string Require(params SimState[] states)
        {
            return Array.IndexOf(states, _State) >= 0 ? null : string.Format("Not possible in state {0}.", _State);
        }

        private void Freeze()
        {
            _Seconds = Seconds;
            _RunningSince = null;
        }

        public int SimConnect(ref ControlSystemResult result, ref string errorMessage, ref string projectPath, ref SimInfo info, string options, string clientName)
        {
            lock (_Lock)
            {
                _Clients.Add(++_LastId, OperationContext.Current == null ? null : OperationContext.Current.GetCallbackChannel<IControlSystemCallback>());
                projectPath = _Project;
                info = Info;
                result = ControlSystemResult.OK;
                errorMessage = null;
                return _LastId;
            }
        }

        public void SimDisconnect(int id, ref ControlSystemResult result, ref string errorMessage)
        {
            Do(id, ref result, ref errorMessage, () => { _Clients.Remove(id); return null; });
        }

        public SimInfo SimGetInfo(int id, ref ControlSystemResult result, ref string errorMessage)
        {
            Do(id, ref result, ref errorMessage, () => null);
            lock (_Lock) return Info;
        }

        public void SimOpenProject(int id, ref ControlSystemResult result, ref string errorMessage, string projectFile)
        {
            Do(id, ref result, ref errorMessage, () =>
            {
                if (string.IsNullOrEmpty(projectFile)) return "No project file.";
                string error = Require(SimState.NoSimulation);
                if (error == null) _Project = projectFile;
                return error;
            });
        }

        public void SimCloseProject(int id, ref ControlSystemResult result, ref string errorMessage)
        {
            Do(id, ref result, ref errorMessage, () =>
            {
                string error = Require(SimState.NoSimulation);
                if (error == null) _Project = null;
                return error;
            });
        }

        public void SimOpen(int id, ref ControlSystemResult result, ref string errorMessage)
        {
            Do(id, ref result, ref errorMessage, () =>
            {
                string error = Require(SimState.NoSimulation);
                if (error != null) return error;
                if (_Project == null)
                {
                    _State = SimState.Error;
                    return "No project open.";
                }
                _State = SimState.Open;
                return null;
            });
        }

        public void SimClose(int id, ref ControlSystemResult result, ref string errorMessage)
        {
            Do(id, ref result, ref errorMessage, () =>
            {
                string error = Require(SimState.Open, SimState.Init);
                if (error == null) _State = SimState.NoSimulation;
                return error;
            });
        }

        public void SimInit(int id, ref ControlSystemResult result, ref string errorMessage)
        {
            Do(id, ref result, ref errorMessage, () =>
            {
                string error = Require(SimState.Open);
                if (error != null) return error;
                _Seconds = 0;
                _State = SimState.Init;
                return null;
            });
        }

        public void SimReset(int id, ref ControlSystemResult result, ref string errorMessage)
        {
            Do(id, ref result, ref errorMessage, () =>
            {
                Freeze();
                _Seconds = 0;
                _State = _State == SimState.Error || _State == SimState.NoSimulation ? SimState.NoSimulation : SimState.Init;
                return null;
            });
        }

        public void SimStop(int id, ref ControlSystemResult result, ref string errorMessage)
        {
            Do(id, ref result, ref errorMessage, () =>
            {
                string error = Require(SimState.Running);
                if (error != null) return error;
                Freeze();
                _State = SimState.Init;
                return null;
            });
        }

        public void SimRun(int id, ref ControlSystemResult result, ref string errorMessage, SyncMode mode, double speed, int steps)
        {
            Do(id, ref result, ref errorMessage, () =>
            {
                string error = Require(SimState.Init) ?? (speed > 0 ? null : "Speed must be positive.");
                if (error != null) return error;
                _Mode = mode;
                _Speed = speed;
                _State = SimState.Running;
                if (mode == SyncMode.Sync) _RunningSince = DateTime.Now;
                else _Seconds += steps;
                Notify(id, ControlSystemService.Run);
                return null;
            });
        }

        public void SimSetSpeed(int id, ref ControlSystemResult result, ref string errorMessage, double speed)
        {
            Do(id, ref result, ref errorMessage, () =>
            {
                if (speed <= 0) return "Speed must be positive.";
                bool running = _RunningSince != null;
                Freeze();
                _Speed = speed;
                if (running) _RunningSince = DateTime.Now;
                return null;
            });
        }

        /// <summary>
        /// In step-by-step mode, one step is one simulated second.
        /// </summary>
        public void SimProceed(int id, ref ControlSystemResult result, ref string errorMessage, int steps)
        {
            Do(id, ref result, ref errorMessage, () =>
            {
                string error = Require(SimState.Running) ?? (_Mode == SyncMode.StepByStep ? null : "Not in step-by-step mode.");
                if (error != null) return error;
                _Seconds += steps;
                Notify(id, ControlSystemService.Proceed);
                return null;
            });
        }

        public void SimCreateSnapshot(int id, ref ControlSystemResult result, ref string errorMessage, string snapshot)
        {
            Do(id, ref result, ref errorMessage, () =>
            {
                string error = Require(SimState.Init, SimState.Running) ?? (string.IsNullOrEmpty(snapshot) ? "No snapshot name." : null);
                if (error == null) _Snapshots[snapshot] = Tuple.Create(Seconds, OpcServer.SaveHost(new Uri(Address).Host));
                return error;
            });
        }

        public void SimLoadSnapshot(int id, ref ControlSystemResult result, ref string errorMessage, string snapshot)
        {
            Do(id, ref result, ref errorMessage, () =>
            {
                string error = Require(SimState.Open, SimState.Init);
                if (error != null) return error;
                Tuple<double, Dictionary<string, Dictionary<string, object>>> saved;
                if (snapshot == null || !_Snapshots.TryGetValue(snapshot, out saved)) return string.Format("Snapshot '{0}' not found.", snapshot);
                _Seconds = saved.Item1;
                OpcServer.Restore(saved.Item2);
                _State = SimState.Init;
                return null;
            });
        }

        /// <summary>
        /// This service asks its clients nothing, so their answers are only accepted.
        /// </summary>
        public void SimCommandAnswerCanExecute(int id, ControlSystemResult result, string errorMessage, ControlSystemServiceParams parameters)
        {
        }

        public void SimCommandAnswerDoExecute(int id, ControlSystemResult result, string errorMessage, ControlSystemService service)
        {
        }

        private void Notify(int id, ControlSystemService service)
        {
            IControlSystemCallback callback;
            if (!_Clients.TryGetValue(id, out callback) || callback == null) return;
            try
            {
                callback.SimCommandNotifyExecuted(new ControlSystemServiceParams { Service = service, SyncMode = _Mode }, ControlSystemResult.OK, null, Info);
            }
            catch (CommunicationException)
            {
            }
        }
    }
}
