/*
 * Drives a HYSYS simulator through late-bound calls, made with the Invocation helper and dynamic
 * objects, to open a project's case file and read its data-table names or its boundary streams.
 * GetDataTablesFromCase, OpenSimulatorCase and GetBoundaryStreamsFromCase each call LaunchHYSYS
 * first. LaunchHYSYS tears down any earlier application and case, starts a new application
 * instance and returns its SimulationCases collection, which the caller then uses to open the case
 * from the project's temp folder into simCase. The fields appHysys, simCase, HYSYSDataTables and
 * IsCaseDirty carry that connection to later calls such as GetCaseDataTable, SaveCase, CloseCase,
 * MakeSimulatorVisible and KillSimulator, so those calls rely on an earlier open. Progress is
 * reported both to the application status bar and to the log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using IS.Core;
using IS.Helper;
using Localization = AspenTech.AspenOperatorTraining.Localization;

namespace IS.Editor
{
    /// <summary>
    /// Holds at most one HYSYS application and one open case at a time, because every launch first
    /// resets the previous connection.
    /// </summary>
    public class HYSYSCaseHelper : ISimulatorCase
    {
        /// <summary>
        /// Log prefix built in LaunchHYSYS from the project's zip name; for example, an
        /// OriginalZipPath ending in "plant.zip" gives "[HYSYS-plant]". It is emptied on reset.
        /// </summary>
        private string module_name = string.Empty;
        private object appHysys;
        private object simCase;
        /// <summary>
        /// Only OpenSimulatorCase sets this flag, so SaveCase writes only cases opened that way,
        /// never those opened by the two reading methods.
        /// </summary>
        private bool IsCaseDirty;

        #region Properties

        /// <summary>
        /// Filled by GetDataTablesFromCase and read by GetCaseDataTable; it is null again after
        /// each reset.
        /// </summary>
        public object HYSYSDataTables { get; set; }

        public object HYSYSStreams { get; set; }

        /// <summary>
        /// Read through late binding on appHysys, so it only has a value after LaunchHYSYS has
        /// created the application.
        /// </summary>
        private object HysysSimulationCases
        {
            get
            {
                return
                    Invocation.Get(appHysys, "SimulationCases", typeof(object));
            }
        }

        #endregion Properties

        #region Private methods

        /// <summary>
        /// Closes the case without saving (the false argument), then quits the application,
        /// ignoring errors so that a dead or already-closed instance cannot block a new launch;
        /// afterwards, all connection state is cleared.
        /// </summary>
        private void ReSetHYSYSCaseConnection()
        {
            if (simCase != null)
            {
                try { Invocation.Invoke(simCase, "Close", false); }
                catch (Exception) { }
            }
            if (appHysys != null)
            {
                try { Invocation.Invoke(appHysys, "Quit"); }
                catch (Exception) { }
            }
            appHysys = null;
            simCase = null;
            module_name = String.Empty;
            HYSYSDataTables = null;
            IsCaseDirty = false;
        }

        /// <summary>
        /// Returns the SimulationCases collection of a new application, or null when the project is
        /// null or the collection cannot be read. Exceptions propagate to the caller, which logs
        /// them.
        /// </summary>
        private object LaunchHYSYS(Project _project)
        {
            ReSetHYSYSCaseConnection();

            if (_project == null)
            {
                return null;
            }

            module_name = string.Format("[{0}-{1}]", "HYSYS", Path.GetFileNameWithoutExtension(_project.OriginalZipPath));
            try
            {
                // Every caller ends this status in its finally block with Finish.
                Logs.CurrentLog.ApplicationStatus.Start();
                Traza("trying to establish communication ....", LogType.Info);
                string status = Localization.AOTResource.MESSAGE_COMMUNICATION_HYSYS_LOADING;
                Logs.CurrentLog.ApplicationStatus.UpdateStatus(status);
                Traza(status, LogType.Info);

                string hysysVersion = _project.Globals.HysysVersion;
                // Turns the configured version into a dotted suffix: "11" becomes ".11", ".11"
                // stays as is, and an empty value adds no suffix.
                if (!string.IsNullOrEmpty(hysysVersion) && !hysysVersion.StartsWith(".")) hysysVersion = "." + hysysVersion;
                // Runtime installs use a different class name, for example
                // "HYSYS.Application.NewInstance.Runtime.11" instead of
                // "HYSYS.Application.NewInstance.11".
                if (_project.Globals.IsHysysRuntime)
                {
                    appHysys =
                        Invocation.GetInstance(string.Format("HYSYS.Application.NewInstance.Runtime{0}", hysysVersion));
                }
                else
                {
                    appHysys =
                        Invocation.GetInstance(string.Format("HYSYS.Application.NewInstance{0}", hysysVersion));
                }


                // A missing cases collection is treated as a failed connection.
                var __HysCases = HysysSimulationCases;
                if (__HysCases == null)
                {
                    Traza("Error to try to establish connection.", LogType.Error);
                    if (_project.Globals.HysysVersion != null) Traza(string.Format("Review Hysys version {0}.", hysysVersion), LogType.Error);
                    return null;
                }

                Traza("Connection established.", LogType.Info);

                return __HysCases;
            }
            catch (Exception ex)
            {
                throw ex;
            }          
        }

        /// <summary>
        /// HasType
        /// </summary>
        private bool HasType(dynamic strm, string type)
        {
            // Returns true when any name in the stream's AttachedOpers.Names contains the given
            // text as a substring; a stream with no attached operations gives false.
            dynamic types = strm.AttachedOpers.Names;
            foreach (dynamic t in types)
            {
                if (((string)t.ToString()).Contains(type))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion Private methods

        #region ISimulatorCase implementation

        /// <summary>
        /// Get the List of datatables in the case
        /// </summary>
        public List<DataTableClass> GetDataTablesFromCase(Project _project)
        {
            // This list is returned on every path, so callers get an empty list rather than null
            // on any failure.
            var lista = new List<DataTableClass>();
            try
            {
                var __HysCases = LaunchHYSYS(_project);
                if (__HysCases == null)
                {
                    return lista;
                }

                string status = Localization.AOTResource.MESSAGE_COMMUNICATION_HYSYS_OPENING;
                Logs.CurrentLog.ApplicationStatus.UpdateStatus(status);
                Traza(status, LogType.Info);
                Traza("Trying to open hysys project ....", LogType.Info);

                // The case file is expected in the project's temp folder under the case name
                // stored in the project globals.
                var path = Path.Combine(_project.TempFolderPath, _project.Globals.CaseName);
                simCase = Invocation.Invoke(__HysCases, "Open", path);

                if (simCase == null)
                {
                    Traza("Error to try to open hysys project.", LogType.Error);
                    return lista;
                }

                Traza("Hysys project was opened ok.", LogType.Info);
                status = Localization.AOTResource.MESSAGE_COMMUNICATION_HYSYS_READING;
                Logs.CurrentLog.ApplicationStatus.UpdateStatus(status);
                Traza(status, LogType.Info);

                // Kept in a field so that GetCaseDataTable can later look up tables without
                // reopening the case.
                HYSYSDataTables = Invocation.Get(simCase, "DataTables", typeof(object));

                if (HYSYSDataTables != null)
                {
                    string[] _names = Invocation.Get(HYSYSDataTables, "Names", typeof(object)) as string[];
                    lista = new List<DataTableClass>();
                    foreach (string s in _names)
                    {
                        // Blank names are skipped, so the list can be shorter than the Names
                        // array.
                        if (!string.IsNullOrEmpty(s))
                        {
                            lista.Add(new DataTableClass(s));
                        }
                    }
                }

                return lista;
            }
            catch (Exception ex)
            {
                Traza(ex.ToString(), LogType.Error);
                return lista;
            }
            finally
            {
                // Runs on every path, including the early returns, so the status started in
                // LaunchHYSYS is always ended.
                Logs.CurrentLog.ApplicationStatus.Finish();
            }
        }

        /// <summary>
        /// Get the CaseDataTable object from the Simulator IF
        /// </summary>
        public object GetCaseDataTable(String dataTableName)
        {
            try
            {
                // Returns null instead of throwing, both when no tables have been loaded and when
                // the lookup fails, such as for an unknown name.
                if (HYSYSDataTables != null)
                {
                    return Invocation.Get(HYSYSDataTables, "Item", dataTableName);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Follows the same null-on-failure pattern as GetCaseDataTable, but looks the item up in
        /// HYSYSStreams.
        /// </summary>
        public object GetCaseStrems(String dataTableName)
        {
            try
            {
                if (HYSYSDataTables != null)
                {
                    return Invocation.Get(HYSYSStreams, "Item", dataTableName);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void Traza(string txt, LogType tipo = LogType.Normal)
        {
            // The module tag is left-aligned and padded to at least 6 characters, and the text to
            // at least 8, giving lines such as "[HYSYS-plant] Connection established.".
            Logs.CurrentLog.AddNew(string.Format("{0,-6} {1,-8}", module_name, txt), tipo);
        }

        /// <summary>
        /// Open Hysys simulatir case
        /// </summary>
        public bool OpenSimulatorCase(Project _project)
        {
            try
            {
                var __HysCases = LaunchHYSYS(_project);
                if (__HysCases == null)
                {
                    return false;
                }

                string status = Localization.AOTResource.MESSAGE_COMMUNICATION_HYSYS_OPENING;
                Logs.CurrentLog.ApplicationStatus.UpdateStatus(status);
                Traza(status, LogType.Info);
                Traza("Trying to open hysys project ....", LogType.Info);

                var path = Path.Combine(_project.TempFolderPath, _project.Globals.CaseName);
                simCase = Invocation.Invoke(__HysCases, "Open", path);

                if (simCase == null)
                {
                    Traza("Error to try to open hysys project.", LogType.Error);
                    return false;
                }

                Traza("Hysys project was opened ok.", LogType.Info);
                status = Localization.AOTResource.MESSAGE_COMMUNICATION_HYSYS_READING;
                Logs.CurrentLog.ApplicationStatus.UpdateStatus(status);
                Traza(status, LogType.Info);
                // Marks the case so that a later SaveCase writes it.
                IsCaseDirty = true;
                return true;
            }
            catch (Exception ex)
            {
                Traza(ex.ToString(), LogType.Error);
                return false;
            }
            finally
            {
                Logs.CurrentLog.ApplicationStatus.Finish();
            }
        }

        /// <summary>
        /// Save the project
        /// </summary>
        public void SaveCase()
        {
            try
            {
                // The flag is cleared even when nothing was saved, so a second SaveCase call
                // without reopening does nothing.
                if (this.IsCaseDirty)
                {
                    Invocation.Invoke(simCase, "Save");
                }

                IsCaseDirty = false;
            }
            catch (TargetInvocationException)
            {
                Traza(Localization.AOTResource.HYSYS_CASE_CLOSED_SAVE_FAIL, LogType.Warning);
            }
            catch (Exception ex)
            {
                Traza(ex.ToString(), LogType.Error);
            }
        }

        /// <summary>
        /// Close the project
        /// </summary>
        public void CloseCase()
        {
            try
            {
                // If Close throws, Quit is skipped and the flag stays as it was; a
                // TargetInvocationException from either call is ignored without logging.
                Invocation.Invoke(simCase, "Close", false);
                Invocation.Invoke(appHysys, "Quit");

                IsCaseDirty = false;
            }
            catch (TargetInvocationException) { }
            catch (Exception ex)
            {
                Traza(ex.ToString(), LogType.Error);
            }
        }

        /// <summary>
        /// Shows the simulatior form
        /// </summary>
        public void MakeSimulatorVisible(bool visible)
        {
            // Both appHysys and simCase must already be set; the application is updated before the
            // case.
            Invocation.Set(appHysys, "Visible", visible);
            Invocation.Set(simCase, "Visible", visible);
        }

        /// <summary>
        /// Kill the simulator process
        /// </summary>
        /// <param name="_project">Project parameters</param>
        public void KillSimulator(Project _project)
        {
            // Both steps are skipped when LeaveHysysOpened is set. Each step swallows its own
            // errors, so a failed Close does not stop Quit.
            if (!_project.Globals.LeaveHysysOpened)
            {
                try
                {
                    Invocation.Invoke(simCase, "Close", false);
                }
                catch (Exception) { }
            }

            if (!_project.Globals.LeaveHysysOpened)
            {
                try
                {
                    Invocation.Invoke(appHysys, "Quit");
                    // Forced termination runs only when Quit returned without throwing and
                    // KillHysys is set.
                    if (_project.Globals.KillHysys) KillProcess();
                }
                catch (Exception) { }
            }
        }

        private void KillProcess()
        {
            // Ends every running process with either name, including instances not started by this
            // class.
            Process[] hyralProcs = Process.GetProcessesByName("hysys");
            foreach (Process p in hyralProcs)
            {
                p.Kill();
            }
            hyralProcs = Process.GetProcessesByName("AspenHysys");
            foreach (Process p in hyralProcs)
            {
                p.Kill();
            }            
        }

        #endregion ISimulatorCase implementation

        /// <summary>
        /// GetCaseBoundaryStreams
        /// </summary>
        public List<SimStreamClass> GetBoundaryStreamsFromCase(Project _project)
        {
            // Uses the same launch and open sequence as GetDataTablesFromCase, but reads the
            // flowsheet's streams instead of data tables.
            var lista = new List<SimStreamClass>();
            try
            {
                var __HysCases = LaunchHYSYS(_project);
                if (__HysCases == null)
                {
                    return lista;
                }

                string status = Localization.AOTResource.MESSAGE_COMMUNICATION_HYSYS_OPENING;
                Logs.CurrentLog.ApplicationStatus.UpdateStatus(status);
                Traza(status, LogType.Info);
                Traza("Trying to open hysys project ....", LogType.Info);

                var path = Path.Combine(_project.TempFolderPath, _project.Globals.CaseName);
                simCase = Invocation.Invoke(__HysCases, "Open", path);

                if (simCase == null)
                {
                    Traza("Error to try to open hysys project.", LogType.Error);
                    return lista;
                }

                Traza("Hysys project was opened ok.", LogType.Info);
                status = Localization.AOTResource.MESSAGE_COMMUNICATION_HYSYS_READING;
                Logs.CurrentLog.ApplicationStatus.UpdateStatus(status);
                Traza(status, LogType.Info);

                // The streams are then walked through dynamic calls, so member names such as
                // Streams and name are resolved only at run time.
                dynamic flowsheet = Invocation.Get(simCase, "Flowsheet", typeof(object));
                if (flowsheet != null)
                {
                    dynamic strms = flowsheet.Streams;
                    lista = new List<SimStreamClass>();
                    foreach (dynamic strm in strms)
                    {
                        // FeederBlock is checked first, so a stream attached to both kinds counts
                        // as an inlet; streams attached to neither, such as internal streams, are
                        // left out.
                        if (HasType(strm, "FeederBlock"))
                        {
                            lista.Add(new SimStreamClass() { Name = strm.name, Type = "Inlet Stream" });
                        }
                        else if (HasType(strm, "ProductBlock"))
                        {
                            lista.Add(new SimStreamClass() { Name = strm.name, Type = "Outlet Stream" });
                        }
                    }
                }

                return lista;
            }
            catch (Exception ex)
            {
                // Errors from any dynamic member access are logged here, and any streams collected
                // before the error are discarded in favour of the list as it stood.
                Traza(ex.ToString(), LogType.Error);
                return lista;
            }
            finally
            {
                Logs.CurrentLog.ApplicationStatus.Finish();
            }
        }
    }
}
