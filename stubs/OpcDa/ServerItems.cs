// Stand-in for the simulators behind the OPC DA servers that drivers steer through control items:
// "<workstation>/CONT/SIM_*" (DeltaV), "SCR.SimControl/*" (JSSim) and "PCXSIM.CONTROL.SIMCMD.*"
// (PCXSim). When read or written, a server answers the commands written to those items: it keeps a
// simulated time, and saves, restores and deletes its other items' values as named states.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace OPCDA.NET
{
    internal class ServerItems : Dictionary<string, object>
    {
        private const string DeltaV = "/CONT/SIM_";
        private const string JSSim = "SCR.SimControl/";
        private const string PCXSim = "PCXSIM.CONTROL.SIMCMD.";

        private readonly Dictionary<string, Dictionary<string, object>> _States = new Dictionary<string, Dictionary<string, object>>();
        private readonly Dictionary<string, double> _StateSeconds = new Dictionary<string, double>();
        private readonly DateTime _Start = DateTime.UtcNow;
        private DateTime? _RunningSince;
        private double _Speed = 1;
        private double _Seconds;

        public ServerItems()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        private double Seconds
        {
            get { return _Seconds + (_RunningSince == null ? 0 : (DateTime.UtcNow - _RunningSince.Value).TotalSeconds * _Speed); }
        }

        private void Run(bool run, double speed)
        {
            _Seconds = Seconds;
            _RunningSince = run ? DateTime.UtcNow : (DateTime?)null;
            _Speed = double.IsNaN(speed) || speed <= 0 ? 1 : speed;
        }

        private static bool IsControl(string id)
        {
            return id.Contains(DeltaV) || id.StartsWith(JSSim, StringComparison.OrdinalIgnoreCase) || id.StartsWith(PCXSim, StringComparison.OrdinalIgnoreCase);
        }

        private object Get(string id)
        {
            object value;
            return TryGetValue(id, out value) ? value : null;
        }

        private double Number(string id)
        {
            object value = Get(id);
            if (value is string)
            {
                bool b;
                if (bool.TryParse((string)value, out b)) return b ? 1 : 0;
                double d;
                return double.TryParse((string)value, NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : double.NaN;
            }
            try
            {
                return value == null ? double.NaN : Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return double.NaN;
            }
        }

        private bool IsSet(string id)
        {
            double d = Number(id);
            return !double.IsNaN(d) && d != 0;
        }

        private bool Save(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            _States[name] = this.Where(i => !IsControl(i.Key)).ToDictionary(i => i.Key, i => i.Value);
            _StateSeconds[name] = Seconds;
            return true;
        }

        private bool Load(string name)
        {
            Dictionary<string, object> state;
            if (name == null || !_States.TryGetValue(name, out state)) return false;
            foreach (var item in state) this[item.Key] = item.Value;
            _Seconds = _StateSeconds[name];
            if (_RunningSince != null) _RunningSince = DateTime.UtcNow;
            return true;
        }

        /// <summary>
        /// Answers the pending commands of each kind of control item the server holds.
        /// </summary>
        public void Scan()
        {
            foreach (string init in Keys.Where(k => k.EndsWith(DeltaV + "INIT", StringComparison.OrdinalIgnoreCase)).ToList())
            {
                string prefix = init.Substring(0, init.Length - 4);
                if (ContainsKey(prefix + "FACTOR")) Run(IsSet(prefix + "FACTOR"), Number(prefix + "FACTOR"));
                if (!IsSet(init)) continue;
                double request = Number(prefix + "REQUEST");
                string file = Convert.ToString(Get(prefix + "FILE"), CultureInfo.InvariantCulture);
                bool ok = request == 9 ? Save(file) : request == 10 && Load(file);
                this[prefix + "ERROR"] = ok ? 0 : 1;
                this[init] = 0;
            }

            if (ContainsKey(JSSim + "CurrentStateTxt"))
            {
                string name = Convert.ToString(Get(JSSim + "IC_Name"), CultureInfo.InvariantCulture);
                if (IsSet(JSSim + "Reset"))
                {
                    Run(false, _Speed);
                    _Seconds = 0;
                    this[JSSim + "UserMessage"] = "Reset.";
                    this[JSSim + "Reset"] = false;
                }
                if (IsSet(JSSim + "Save_IC"))
                {
                    this[JSSim + "UserMessage"] = Save(name) ? string.Format("IC '{0}' saved.", name) : "No IC name.";
                    this[JSSim + "Save_IC"] = false;
                }
                if (IsSet(JSSim + "Load_IC"))
                {
                    this[JSSim + "UserMessage"] = Load(name) ? string.Format("IC '{0}' loaded.", name) : string.Format("IC '{0}' not found.", name);
                    this[JSSim + "Load_IC"] = false;
                }
                if (IsSet(JSSim + "Delete_IC"))
                {
                    this[JSSim + "UserMessage"] = _States.Remove(name ?? "") ? string.Format("IC '{0}' deleted.", name) : string.Format("IC '{0}' not found.", name);
                    this[JSSim + "Delete_IC"] = false;
                }
                if (IsSet(JSSim + "Step"))
                {
                    double step = Number(JSSim + "StepSize");
                    _Seconds += double.IsNaN(step) ? 1 : step;
                    this[JSSim + "Step"] = false;
                }
                Run(IsSet(JSSim + "Running"), Number(JSSim + "Speed"));
                this[JSSim + "CurrentStateTxt"] = _RunningSince == null ? "READY_TO_RUN" : "RUNNING";
                this[JSSim + "SimTimeUtcTxt"] = _Start.AddSeconds(Seconds).ToString("u", CultureInfo.InvariantCulture);
            }

            if (ContainsKey(PCXSim + "RUN"))
            {
                if (IsSet(PCXSim + "RUN"))
                {
                    double deltat = Number(PCXSim + "DELTAT");
                    _Seconds += double.IsNaN(deltat) ? 0 : deltat;
                    this[PCXSim + "RUN"] = 0.0;
                }
                double command = Number(PCXSim + "ICCOMMAND");
                if (command == 1 || command == 2)
                {
                    string ic = Convert.ToString(Number(PCXSim + "ICNUM"), CultureInfo.InvariantCulture);
                    this[PCXSim + "STATUS"] = (command == 1 ? Save(ic) : Load(ic)) ? 0.0 : 1.0;
                    this[PCXSim + "ICCOMMAND"] = 0.0;
                }
            }
        }
    }
}
