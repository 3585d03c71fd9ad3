/*
 * Drives a HYSYS case through late binding, and every variable resolves to one entry of a named
 * data table (PAR2, HysysVar). EstablishCommunication starts the application and opens the case.
 * LoadVariables builds the variables, and CheckVariables then sets their status from each entry's
 * CanModify flag. Reader and Writer filter on that status, so they only touch entries found in the
 * case. The integrator either runs freely or advances a fixed number of seconds per
 * ExecuteNextStep. Snapshots save the case under a composite name and reload it by reopening the
 * case, which replaces simCase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IS.Core;
using IS.Helper;

namespace IS.Communication
{
    /// <summary>
    /// HYSYS case reached by ProgID: each variable is the entry HysysVar of the case's data
    /// table PAR2; the integrator is the case's solver integrator.
    /// </summary>
    public class CommunicationHysys : CommunicationBase
    {
        /// <summary>
        /// Access of a data table entry; numbered as VariableStatus.
        /// </summary>
        public enum DataTableAccessMode
        {
            /// <summary>
            /// These values are cast straight to VariableStatus in CheckVariables, so they must
            /// match the numbering of Read and ReadWrite there.
            /// </summary>
            Read = 1,
            ReadWrite = 3
        }

        private dynamic appHysys;
        /// <summary>
        /// The open case. LoadSnapshot replaces it, and Dispose sets it to null.
        /// </summary>
        private dynamic simCase;
        private CancellationTokenSource _integratorLoop;

        /// <summary>
        /// Variables of the case's streams, merged by the manager.
        /// </summary>
        public Variables StreamVariables { get; set; }

        public CommunicationHysys(Project project, bool connect = true)
            : base(project, connect)
        {
        }

        internal override void SetModuleName()
        {
            module_name = string.Format("[{0}-{1}]", "HYSYS", Path.GetFileNameWithoutExtension(_Project.OriginalZipPath));
        }

        internal override bool EstablishCommunication(Project project)
        {
            try
            {
                string version = project.Globals.HysysVersion;
                // A version such as "9.0" becomes ".9.0", giving
                // "HYSYS.Application.NewInstance.9.0"; an empty version gives the ProgID with no
                // suffix.
                if (!string.IsNullOrEmpty(version) && !version.StartsWith(".")) version = "." + version;
                appHysys = Invocation.GetInstance(string.Format("HYSYS.Application.NewInstance{0}", version));
                if (appHysys == null)
                {
                    Traza("HYSYS could not be started.", LogType.ERROR);
                    return false;
                }
                simCase = appHysys.SimulationCases.Open(Path.Combine(project.TempFolderPath, project.Globals.CaseName));
                if (simCase == null)
                {
                    Traza("The HYSYS case could not be opened.", LogType.ERROR);
                    return false;
                }
                appHysys.Visible = project.Globals.HysysVisible;
                // A value in _stepsToExecute switches the integrator to step-by-step:
                // StartIntegrator then does not run it, and ExecuteNextStep advances it.
                if (project.Globals.ExecuteStepByStep)
                {
                    _stepsToExecute = project.Globals.ExecuteStepByStep_Steps;
                }
                // Syncs the base flag with the case, which may already have its integrator running
                // when opened.
                _integratorRunning = IsIntegratorRunning;
                return true;
            }
            catch (Exception ex)
            {
                Traza(ex.ToString(), LogType.ERROR);
                return false;
            }
        }

        internal override void LoadVariables(Project project)
        {
            Variables = new VariablesHysys(project.Tags, _Project.OriginalZipPath);
            // Starts empty, with no tags.
            StreamVariables = new VariablesHysys(new Tag[0], _Project.OriginalZipPath);
            foreach (var v in Variables)
            {
                // Outside simulate mode every variable stays Invalid until CheckVariables finds
                // its entry.
                v.Status = project.Globals.Simulate ? VariableStatus.ReadWrite : VariableStatus.Invalid;
            }
            if (project.Globals.SimulationTimeTag.HasValue)
            {
                SimulationTimeVariable = Variables.FirstOrDefault(v => v.ID == project.Globals.SimulationTimeTag.Value);
            }
        }

        /// <summary>
        /// Any missing table or entry surfaces as an exception from the late-bound call, and each
        /// caller catches it.
        /// </summary>
        private dynamic GetEntry(Variable v)
        {
            return simCase.DataTables.Item(v.PAR2).VarDefinitions.Item(v.HysysVar).Variable;
        }

        /// <summary>
        /// Entries found become ReadWrite when they can be changed, else Read; missing ones are
        /// Invalid and reported.
        /// </summary>
        internal override void CheckVariables(Project project)
        {
            foreach (var v in Variables)
            {
                try
                {
                    dynamic entry = GetEntry(v);
                    // Through the enum, CanModify true gives status 3 (ReadWrite) and false gives
                    // 1 (Read).
                    v.Status = (VariableStatus)((bool)entry.CanModify ? DataTableAccessMode.ReadWrite : DataTableAccessMode.Read);
                }
                catch (Exception)
                {
                    v.Status = VariableStatus.Invalid;
                    string msg = string.Format(AspenTech.AspenOperatorTraining.Localization.AOTResource.MESSAGE_COMMUNICATION_VARIABLE_NOT_FOUND, v.Name);
                    Traza(msg, LogType.ERROR);
                    Issues.Add(new CommunicationIssue_Warning(v, msg));
                }
            }
        }

        public override void Reader(JobPool.JobArguments e, CancellationToken token)
        {
            if (_Project == null || _Project.Globals.Simulate || simCase == null) return;
            // ToList takes a snapshot, so status changes made during the pass do not affect which
            // variables are read.
            foreach (var v in Variables.Where(x => !x.IsConstant && (x.Status == VariableStatus.Read || x.Status == VariableStatus.ReadWrite)).ToList())
            {
                if (token.IsCancellationRequested) return;
                try
                {
                    double value = Injection.ConvertTo<double>((object)GetEntry(v).Value, v.HysysVar);
                    // Value and timestamp change only when the new reading is not equivalent, so
                    // an unchanged reading keeps its old timestamp.
                    if (!Injection.IsEquivalentTo(v.Value, value, v.ExpectedType))
                    {
                        v.Value = value;
                        v.Timestamp = DateTime.UtcNow;
                    }
                    // A successful read clears any earlier error, even when the value did not
                    // change.
                    v.StatusError = null;
                }
                catch (Exception ex)
                {
                    v.StatusError = ex.Message;
                }
            }
        }

        public override void Writer(JobPool.JobArguments e, CancellationToken ct)
        {
            if (_Project == null || _Project.Globals.Simulate || simCase == null) return;
            var actions = new List<ActionLogVariableDate>();
            // Read-only variables are never written; ReadWrite variables are both read and
            // written.
            foreach (var v in Variables.Where(x => x.Status == VariableStatus.Write || x.Status == VariableStatus.ReadWrite).ToList())
            {
                if (ct.IsCancellationRequested) return;
                // A constant sends its DefaultValue on every cycle, and any other variable sends
                // only a pending Value_ToSave.
                object value = v.IsConstant ? (object)v.DefaultValue : v.Value_ToSave;
                if (value == null) continue;
                try
                {
                    double number = value.ConvertTo<double>();
                    GetEntry(v).Value = number;
                    // A constant's value is never cleared or logged, so it is written again on the
                    // next cycle.
                    if (v.IsConstant) continue;
                    // Clearing the pending value after the write succeeds means a failed write is
                    // tried again on the next cycle.
                    v.Value_ToSave = null;
                    actions.Add(new ActionLogVariableDate(v.ID, DateTime.Now, number));
                }
                catch (Exception ex)
                {
                    v.StatusError = ex.Message;
                }
            }
            if (ActionLogEnabled && ActionLogs != null) ActionLogs.AddActions(actions);
        }

        public override bool IsIntegratorRunning
        {
            get
            {
                try
                {
                    return simCase != null && (bool)simCase.Solver.Integrator.IsRunning;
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
            // In step-by-step mode the integrator is left stopped, and ExecuteNextStep advances
            // it.
            if (simCase != null && !_stepsToExecute.HasValue) simCase.Solver.Integrator.Run();
            if (!manager && _integratorLoop == null) _integratorLoop = IntegratorLoop.Start(this);
        }

        public override void StopIntegrator()
        {
            base.StopIntegrator();
            if (simCase != null) simCase.Solver.Integrator.Stop();
            if (_integratorLoop != null) _integratorLoop.Cancel();
            _integratorLoop = null;
        }

        public override void ExecuteNextStep()
        {
            // Does nothing unless step mode is set, the threads are not stopping, the integrator
            // is flagged running and a case is open.
            if (!_stepsToExecute.HasValue || _stopThreads || !_integratorRunning || simCase == null) return;
            // Advances the case by the configured number of seconds, then reads immediately so the
            // variables reflect the new state.
            simCase.Solver.Integrator.RunFor(_stepsToExecute.Value, "seconds");
            Reader(null, CancellationToken.None);
        }

        /// <summary>
        /// Saves the case as "name@@id@@Name" with the case's extension in the folder given.
        /// </summary>
        public override bool SaveSnapshot(string path, string name, string snapshotID)
        {
            base.SaveSnapshot(path, name, snapshotID);
            try
            {
                // For example, name "S1", snapshotID "7", Name "Unit" and CaseName "plant.hsc"
                // give "S1@@7@@Unit.hsc".
                var fullpath = Path.Combine(path, string.Format("{0}@@{1}@@{2}{3}", name, snapshotID, Name, Path.GetExtension(_Project.Globals.CaseName)));
                simCase.SaveAs(fullpath);
                Traza(string.Format("Snapshot {0} Saved.", fullpath), LogType.Information);
                return true;
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Reopens the case from this link's snapshot file beside the path given and reads it.
        /// </summary>
        public override void LoadSnapshot(string path)
        {
            try
            {
                // The flag is reset in finally, so it does not stay set after a failed load.
                _isLoadingSnapshot = true;
                // The case extension goes in without its dot, so "plant.hsc" passes "hsc".
                path = LoadSnapshot_FindRightFile(path, Path.GetExtension(_Project.Globals.CaseName).Replace(".", ""));
                if (!File.Exists(path)) return;
                // The integrator is stopped before its case is closed, and it is not restarted
                // here.
                if (IsIntegratorRunning) StopIntegrator();
                simCase.Close(false);
                simCase = appHysys.SimulationCases.Open(path);
                // Reads at once so the variables show the snapshot's values.
                Reader(null, CancellationToken.None);
                Traza(string.Format("Snapshot {0} Loaded.", path), LogType.INFO);
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
            finally
            {
                _isLoadingSnapshot = false;
            }
        }

        public override void MakeVisible()
        {
            // Toggles the window's visibility rather than only showing it.
            if (appHysys != null) appHysys.Visible = !(bool)appHysys.Visible;
        }

        public bool IsHysysVisible
        {
            get
            {
                try
                {
                    return appHysys != null && (bool)appHysys.Visible;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public override void Dispose()
        {
            if (_integratorLoop != null) StopIntegrator();
            // Read before base.Dispose runs, and used to decide whether the case and the
            // application are left open.
            bool leaveOpened = _Project != null && _Project.Globals.LeaveHysysOpened;
            base.Dispose();
            try
            {
                if (simCase != null && !leaveOpened) simCase.Close(false);
                if (appHysys != null && !leaveOpened) appHysys.Quit();
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
            simCase = null;
            appHysys = null;
        }
    }
}
