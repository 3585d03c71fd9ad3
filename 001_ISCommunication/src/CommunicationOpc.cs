/*
 * OPC DA client that keeps one server connection and one group, adding an item per variable under
 * its HysysVar id. CheckVariables adds every item at once and sets each status from the per-item
 * error. Reader and Writer then make one batched call each over the valid variables. In both calls
 * the returned error array lines up by index with the list sent. Subclasses add control tags
 * through LoadVariables_InjectExtraVariables, and VMGSim runs its own loop instead of the shared
 * one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Core;
using IS.Helper;

namespace IS.Communication
{
    /// <summary>
    /// OPC DA client: one group on the server OPCServerName at OPCIPAddress holding an item per
    /// variable (item id = HysysVar). Base of the simulator drivers that add control tags.
    /// </summary>
    public class CommunicationOpc : CommunicationBase
    {
        private OPCDA.NET.OpcServer _opcServer;
        private OPCDA.NET.OpcGroup _opcGroup;
        private CancellationTokenSource _integratorLoop;

        public CommunicationOpc(Project project, bool isCsv = true)
            : base(project, isCsv)
        {
        }

        internal override void SetModuleName()
        {
            module_name = string.Format("[{0}-{1}]", "OPC", Path.GetFileNameWithoutExtension(_Project.OriginalZipPath));
        }

        internal override void CheckArguments(Project project)
        {
            base.CheckArguments(project);
            // A server name is only required when the project has tags.
            if (project.Tags.Any() && string.IsNullOrEmpty(project.Globals.OPCServerName))
            {
                throw new ArgumentException(AOTResource.MESSAGE_COMMUNICATION_ARGUMENT_OPCSERVERNAME);
            }
        }

        /// <summary>
        /// Connects once; later calls keep the open connection.
        /// </summary>
        internal override bool EstablishCommunication(Project project)
        {
            // A second call while the connection is still up does nothing and reports success.
            if (_opcServer != null && _opcServer.IsConnected) return true;
            try
            {
                var server = new OPCDA.NET.OpcServer();
                // A nonzero result is a failure code, logged in eight-digit hex.
                int hr = server.Connect(project.Globals.OPCIPAddress, project.Globals.OPCServerName);
                if (hr != 0)
                {
                    Traza(string.Format("Cannot connect to OPC server '{0}' on '{1}' (0x{2:X8}).", project.Globals.OPCServerName, project.Globals.OPCIPAddress, hr), LogType.ERROR);
                    return false;
                }
                // The group takes the configured name, or the module name when none is set.
                _opcGroup = server.AddGroup(string.IsNullOrEmpty(project.Globals.OPCGroup) ? module_name : project.Globals.OPCGroup, true, project.Globals.OPCGroupRate);
                // The server is kept only once its group exists.
                _opcServer = server;
                Traza(string.Format("Connected to OPC server '{0}'.", project.Globals.OPCServerName), LogType.INFO);
                return true;
            }
            catch (Exception ex)
            {
                Traza(ex);
                return false;
            }
        }

        internal override void LoadVariables(Project project)
        {
            this.Variables = new VariablesOpc(project.Tags, _Project.OriginalZipPath);
            // Extra tags are added before the simulate and time-tag steps, so they are covered by
            // both.
            LoadVariables_InjectExtraVariables(project);

            if (project.Globals.Simulate)
            {
                foreach (var v in this.Variables)
                {
                    v.Status = VariableStatus.ReadWrite;
                }
            }

            if (project.Globals.SimulationTimeTag.HasValue)
            {
                SimulationTimeVariable = this.Variables.FirstOrDefault(v => v.ID == project.Globals.SimulationTimeTag.Value);
            }
        }

        /// <summary>
        /// Drivers add their control tags here, after the project's tags are loaded.
        /// </summary>
        internal virtual void LoadVariables_InjectExtraVariables(Project project)
        {
        }

        /// <summary>
        /// Adds every variable to the group: found items become ReadWrite, the others Invalid.
        /// </summary>
        internal override void CheckVariables(Project project)
        {
            var variables = this.Variables.ToList();
            // With no group, every item is given a failure code, so every variable becomes Invalid
            // and is reported.
            int[] errors = _opcGroup == null
                ? variables.Select(v => OPCDA.NET.OpcServer.E_FAIL).ToArray()
                : _opcGroup.AddItems(variables.Select(v => v.HysysVar).ToArray());
            for (int i = 0; i < variables.Count; i++)
            {
                // Zero means the item was added.
                if (errors[i] == 0)
                {
                    variables[i].Status = VariableStatus.ReadWrite;
                    continue;
                }
                variables[i].Status = VariableStatus.Invalid;
                // A variable with no Name is reported by its item id.
                string msg = string.Format(AOTResource.MESSAGE_COMMUNICATION_VARIABLE_NOT_FOUND, variables[i].Name ?? variables[i].HysysVar);
                Traza(msg, LogType.ERROR);
                Issues.Add(new CommunicationIssue_Warning(variables[i], msg));
            }
        }

        public override void Reader(JobPool.JobArguments e, CancellationToken token)
        {
            if (_Project == null || _Project.Globals.Simulate || _opcGroup == null) return;
            var variables = this.Variables.Where(v => !v.IsConstant && (v.Status == VariableStatus.Read || v.Status == VariableStatus.ReadWrite)).ToList();
            // Skips the server call when nothing is readable.
            if (variables.Count == 0 || token.IsCancellationRequested) return;

            int[] errors;
            // One read for every item; values and errors come back in the order of the ids sent.
            object[] values = _opcGroup.Read(variables.Select(v => v.HysysVar).ToArray(), out errors);
            for (int i = 0; i < variables.Count; i++)
            {
                var v = variables[i];
                if (errors[i] != 0)
                {
                    v.StatusError = string.Format(AOTResource.MESSAGE_COMMUNICATION_OPC_READER_VARIABLE_FAILED_SHORT, errors[i]);
                    continue;
                }
                object newValue;
                // Converts to the variable's expected type: bool, string or, otherwise, double.
                if (v.ExpectedType == typeof(bool))
                    newValue = Injection.ConvertTo<bool>(values[i], v.HysysVar);
                else if (v.ExpectedType == typeof(string))
                    newValue = Injection.ConvertTo<string>(values[i], v.HysysVar);
                else
                    newValue = Injection.ConvertTo<double>(values[i], v.HysysVar);
                // A null conversion leaves the old value, but the error is still cleared below.
                if (newValue != null && !Injection.IsEquivalentTo(v.Value, newValue, v.ExpectedType))
                {
                    v.Value = newValue;
                    v.Timestamp = DateTime.UtcNow;
                }
                v.StatusError = null;
            }
        }

        /// <summary>
        /// Writes every pending Value_ToSave (a constant's DefaultValue) in one write, so that the
        /// server sees the values set together (an IC number with its command), and clears them.
        /// </summary>
        public override void Writer(JobPool.JobArguments e, CancellationToken ct)
        {
            if (_Project == null || _Project.Globals.Simulate || _opcGroup == null) return;
            var actions = new List<ActionLogVariableDate>();
            var pending = new List<Variable>();
            var values = new List<object>();
            foreach (var v in this.Variables.Where(x => x.Status == VariableStatus.Write || x.Status == VariableStatus.ReadWrite).ToList())
            {
                object value = v.IsConstant ? (object)v.DefaultValue : v.Value_ToSave;
                if (value == null) continue;
                // Doubles and bools are converted before sending; any other type is sent as it is.
                if (v.ExpectedType == typeof(double)) value = value.ConvertTo<double>();
                else if (v.ExpectedType == typeof(bool)) value = value.ConvertTo<bool>();
                pending.Add(v);
                values.Add(value);
            }
            // Cancellation is checked once, after collecting and before the single write.
            if (ct.IsCancellationRequested || pending.Count == 0) return;
            int[] errors = _opcGroup.Write(pending.Select(v => v.HysysVar).ToArray(), values.ToArray());
            for (int i = 0; i < pending.Count; i++)
            {
                Variable v = pending[i];
                object value = values[i];
                if (errors[i] != 0)
                {
                    v.StatusError = string.Format(AOTResource.MESSAGE_COMMUNICATION_OPC_READER_VARIABLE_FAILED_SHORT, errors[i]);
                    continue;
                }
                // A constant keeps its value so it is sent again every cycle. Any other variable
                // is logged, unless its value does not convert to a number, and its pending value
                // is cleared.
                if (!v.IsConstant)
                {
                    double number = value.ConvertTo<double>();
                    if (!double.IsNaN(number)) actions.Add(new ActionLogVariableDate(v.ID, DateTime.Now, number));
                    v.Value_ToSave = null;
                }
            }
            if (ActionLogEnabled && ActionLogs != null) ActionLogs.AddActions(actions);
        }

        public override bool IsIntegratorRunning
        {
            // Only the base flag; the server has no integrator state to query.
            get { return _integratorRunning; }
        }

        /// <summary>
        /// Starts the read/write/alarm cycle, unless a manager drives it or the driver runs its own
        /// (VMGSim).
        /// </summary>
        public override void StartIntegrator()
        {
            base.StartIntegrator();
            if (manager || _integratorLoop != null || this is CommunicationVMGSim) return;
            _integratorLoop = IntegratorLoop.Start(this);
        }

        public override void StopIntegrator()
        {
            base.StopIntegrator();
            if (_integratorLoop != null) _integratorLoop.Cancel();
            _integratorLoop = null;
        }

        public override void Dispose()
        {
            // Stops the loop before the base cleanup and before the connection is dropped.
            if (_integratorLoop != null) StopIntegrator();
            base.Dispose();
            if (_opcServer != null) _opcServer.Disconnect();
            _opcServer = null;
            _opcGroup = null;
        }
    }
}
