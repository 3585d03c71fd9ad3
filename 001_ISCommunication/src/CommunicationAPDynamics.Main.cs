/*
 * Connects an ACM or Aspen Dynamics case to the communication layer and keeps per-table
 * bookkeeping of the tags and variables that reads and writes go through. LoadVariables builds the
 * variable set and a key lookup, and InitialisationFinished adds a snapshot manager once the
 * application object exists. The integrator methods run or pause the simulation and start or
 * cancel the shared read/write loop. CargaDatatables rebuilds dataTables from
 * _varDataTableAccessModes, and BuscarDatatable answers from _ACMVariables. Every member here that
 * touches appACM first checks it for null or catches the failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IS.Core;
using IS.Helper;
using Microsoft.Practices.Composite.Events;

namespace IS.Communication
{
    /// <summary>
    /// ACM / Aspen Dynamics case reached by ProgID. Variables are the tagged entries of the
    /// case's forms (process data tables), read and written a table at a time.
    /// </summary>
    public partial class CommunicationAPDynamics : CommunicationBase
    {
        /// <summary>
        /// Late-bound application object; with it null, the members here return false or skip the
        /// call instead of failing.
        /// </summary>
        private dynamic appACM;
        private string appName;
        private string ACMVersion;
        private string TempACMFilePath;
        /// <summary>
        /// Starts as construction time and is reset by every StartIntegrator call.
        /// </summary>
        private DateTime _StartTime = DateTime.Now;
        /// <summary>
        /// Token of the loop this driver started; null means none is running, which is how
        /// StartIntegrator avoids starting a second one.
        /// </summary>
        private CancellationTokenSource _integratorLoop;

        /// <summary>
        /// Per table, its tags in table order with their access.
        /// </summary>
        private readonly Dictionary<string, List<KeyValuePair<string, CommunicationHysys.DataTableAccessMode>>> _varDataTableAccessModes = new Dictionary<string, List<KeyValuePair<string, CommunicationHysys.DataTableAccessMode>>>();

        /// <summary>
        /// Per table, the variables written to it.
        /// </summary>
        private readonly Dictionary<string, List<Variable>> _ACMVariables = new Dictionary<string, List<Variable>>();

        /// <summary>
        /// Per table, the tags to read (object[]), in the order of _varDataTableAccessModes.
        /// </summary>
        private Dictionary<string, object> dataTables;

        /// <summary>
        /// Variables by key.
        /// </summary>
        private Dictionary<string, Variable> _variables = new Dictionary<string, Variable>();

        [Unity.Dependency]
        public IEventAggregator EventAggregator { get; set; }

        public APDynamicsSnapshotManager ACMSnapshotManager { get; private set; }

        public CommunicationAPDynamics(Project project, bool connect = true)
            : base(project, connect)
        {
        }

        internal override void SetModuleName()
        {
            // For example, an ACM project whose OriginalZipPath is "C:\cases\Plant.zip" gets the
            // module name "[ACM-Plant]".
            appName = _Project.Globals.ConnectionType == ConnectionTypes.AspenDynamics ? "Aspen Dynamics" : "ACM";
            module_name = string.Format("[{0}-{1}]", appName, Path.GetFileNameWithoutExtension(_Project.OriginalZipPath));
        }

        internal override void LoadVariables(Project project)
        {
            Variables = new VariablesAPDynamics(project.Tags, _Project.OriginalZipPath);
            // GroupBy followed by First keeps the first variable of a repeated key, where a plain
            // ToDictionary would throw on the duplicate.
            _variables = Variables.GroupBy(v => v.Key).ToDictionary(g => g.Key, g => g.First());
            // In simulate mode nothing is checked against the case, so every variable is marked
            // both readable and writable.
            if (project.Globals.Simulate)
            {
                foreach (var v in Variables)
                {
                    v.Status = VariableStatus.ReadWrite;
                }
            }
            if (project.Globals.SimulationTimeTag.HasValue)
            {
                // Stays null when no variable carries the configured ID.
                SimulationTimeVariable = Variables.FirstOrDefault(v => v.ID == project.Globals.SimulationTimeTag.Value);
            }
        }

        internal override void InitialisationFinished(Project project)
        {
            // Created at most once, and only after the application object exists.
            if (appACM != null && ACMSnapshotManager == null)
            {
                ACMSnapshotManager = new APDynamicsSnapshotManager(this);
            }
        }

        /// <summary>
        /// Fills the tags read from each table checked so far.
        /// </summary>
        private void CargaDatatables()
        {
            // Rebuilt in full on each call: every table maps to an object[] of its tag keys in
            // table order, so a table dropped from the access-mode map also drops out here.
            dataTables = _varDataTableAccessModes.ToDictionary(t => t.Key, t => (object)t.Value.Select(d => (object)d.Key).ToArray());
        }

        /// <summary>
        /// Tags written to a table, in the order of its written variables.
        /// </summary>
        private object BuscarDatatable(string dataTable)
        {
            List<Variable> variables;
            // An unknown table yields null rather than an empty array.
            if (!_ACMVariables.TryGetValue(dataTable, out variables)) return null;
            return variables.Select(v => (object)v.HysysVar).ToArray();
        }

        public bool IsACMVisible
        {
            get
            {
                try
                {
                    // Any failure of the late-bound call, such as a closed application, reads as
                    // not visible.
                    return appACM != null && (bool)appACM.Visible;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public override bool MakeSnapshots
        {
            // Reads false until InitialisationFinished has created the snapshot manager.
            get { return ACMSnapshotManager != null && ACMSnapshotManager.MakeACMSnapshots; }
            // Setting the value before the manager exists has no effect.
            set { if (ACMSnapshotManager != null) ACMSnapshotManager.MakeACMSnapshots = value; }
        }

        public override bool IsIntegratorRunning
        {
            get
            {
                try
                {
                    return appACM != null && (bool)appACM.Simulation.Running;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public override void StartIntegrator()
        {
            base.StartIntegrator();
            _StartTime = DateTime.Now;
            // In step-by-step mode the simulation is not started here.
            if (appACM != null && !IsStepByStepCommunication) appACM.Simulation.Run(false);
            // A manager drives the cycle itself; otherwise one loop is started and kept until
            // StopIntegrator.
            if (!manager && _integratorLoop == null) _integratorLoop = IntegratorLoop.Start(this);
        }

        public override void StopIntegrator()
        {
            base.StopIntegrator();
            if (appACM != null) appACM.Simulation.Pause();
            // Cancelling and then nulling the token lets the next StartIntegrator create a fresh
            // loop.
            if (_integratorLoop != null) _integratorLoop.Cancel();
            _integratorLoop = null;
        }
    }
}
