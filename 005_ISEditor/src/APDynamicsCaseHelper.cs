/*
 * Drives an Aspen Custom Modeler or Aspen Dynamics instance through late-bound COM calls on a
 * dynamic object: it opens a project's case file, reads the case's table forms as lists of
 * resolved variables, and saves, closes or kills the simulator. LaunchACMAndOpenDocument is the
 * shared entry used by GetDataTablesFromCase and OpenSimulatorCase. It drops any earlier
 * connection, picks the ProgID from the project's connection type, creates the instance and opens
 * the document. The appACM field holds the live instance that later calls rely on, so
 * GetCaseDataTable, SaveCase, CloseCase, MakeSimulatorVisible and KillSimulator need a prior
 * successful open. IsCaseDirty is set to true only by OpenSimulatorCase and decides whether
 * SaveCase writes the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Core;
using IS.Helper;
using AOTLogs = IS.Helper.Logs;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Dynamic;

namespace IS.Editor
{
    public class APDynamicsCaseHelper : ISimulatorCase
    {
        #region Properties
        /// <summary>
        /// Log prefix built on each launch: a case whose OriginalZipPath ends in Plant.zip under
        /// Aspen Dynamics gives "[Aspen Dynamics-Plant]".
        /// </summary>
        private string module_name = string.Empty;
        /// <summary>
        /// Not cleared by ReSetACMCaseConnection, so later save warnings still name the last
        /// launched application.
        /// </summary>
        private string appName = string.Empty;        
        /// <summary>
        /// Late-bound simulator application object; every member call on it is resolved at run
        /// time, and null means no live connection.
        /// </summary>
        private dynamic appACM = null;
        private bool IsCaseDirty = false;
        public object ACMDataTables { get; set; }
        public object ACMStreams { get; set; }
        #endregion

        #region Common Methods
        /// <summary>
        /// Closes the document without saving and quits, each in its own try so Quit still runs
        /// when CloseDocument throws, then clears all connection state except appName.
        /// </summary>
        private void ReSetACMCaseConnection()
        {            
            if (this.appACM != null)
            {
                try { this.appACM.CloseDocument(false); }
                catch (Exception) { }
                try { this.appACM.Quit(); }
                catch (Exception) { }
            }
            this.appACM = null;            
            this.module_name = string.Empty;
            this.ACMDataTables = null;
            this.ACMStreams = null;
            IsCaseDirty = false;
        }
        /// <summary>
        /// Returns true only when the document opened and exposes both a Simulation and its
        /// Flowsheet; launch failures return false, while unexpected exceptions are rethrown to the
        /// caller.
        /// </summary>
        private bool LaunchACMAndOpenDocument(IS.Core.Project _project)
        {
            ReSetACMCaseConnection();
            if (_project == null)
                return false;

            string appProgID = "";
            // The two checks are independent; with any other connection type appProgID stays empty
            // and appName keeps its previous value.
            if (_project.Globals.ConnectionType == ConnectionTypes.ACM)
            {
                this.appName = "ACM";
                appProgID = "ACM Application";     
            }
                        
            if (_project.Globals.ConnectionType == ConnectionTypes.AspenDynamics)
            {
                this.appName = "Aspen Dynamics";                
                appProgID = "AD Application";                    
            }
            
            this.module_name = string.Format("[{0}-{1}]", this.appName, System.IO.Path.GetFileNameWithoutExtension(_project.OriginalZipPath));

            try 
            {                
                // The status started here is finished in the callers' finally blocks.
                Logs.CurrentLog.ApplicationStatus.Start();
                Traza("trying to establish communication ....", LogType.Information);
                string my_msg = string.Format(AOTResource.MESSAGE_COMMUNICATION_ACM_LOADING, this.appName);
                Logs.CurrentLog.ApplicationStatus.UpdateStatus(my_msg);
                Traza(my_msg, LogType.Information);

                // A non-empty internal version is appended to the ProgID, as in "AD Application"
                // plus a space plus that version; otherwise the unversioned ProgID is used.
                var progID_internal_version = SimulatorVersionConvert.InternalVersionConvert(_project.Globals.HysysVersion);
                if (!string.IsNullOrEmpty(progID_internal_version))
                {
                    this.appACM = Invocation.GetInstance(string.Format("{0} {1}",appProgID,progID_internal_version));
                }
                else
                {
                    this.appACM = Invocation.GetInstance(appProgID);
                }
                
                if (this.appACM == null)
                {
                    Traza(string.Format(AOTResource.ACM_APP_LAUNCH_FAIL,this.appName), LogType.Error);
                    return false;
                }
                
                my_msg = AOTResource.MESSAGE_COMMUNICATION_ACM_OPENING;
                Logs.CurrentLog.ApplicationStatus.UpdateStatus(my_msg);
                Traza( my_msg, LogType.Information);
                Traza(string.Format("Trying to open {0} project ....", this.appName), LogType.Information); 

                // The case file is expected to already sit in the project's temporary folder under
                // the case name.
                string file_full_path = Path.Combine(_project.TempFolderPath, _project.Globals.CaseName);
                
                try
                {
                    this.appACM.OpenDocument(file_full_path);
                }
                catch(System.NullReferenceException)
                {
                    System.Windows.MessageBox.Show(string.Format(AOTResource.MESSAGE_ACM_PROJECT_ISEDITING, _project.Globals.CaseName), AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }                

                if ((this.appACM.Simulation != null) && (this.appACM.Simulation.Flowsheet != null))
                {
                    Traza(string.Format("{0} project was opened ok.", this.appName), LogType.Information);
                    my_msg = AOTResource.MESSAGE_COMMUNICATION_ACM_READING;
                    Logs.CurrentLog.ApplicationStatus.UpdateStatus(my_msg);
                    Traza(my_msg, LogType.Information);
                    return true;
                }
                Traza(string.Format("Error to try to open {0} project.", this.appName), LogType.Error);
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Launches the simulator and collects every form that GetLegalDataTable accepts; on any
        /// failure it logs the exception and returns whatever was collected so far, possibly an
        /// empty list.
        /// </summary>
        public List<DataTableClass> GetDataTablesFromCase(IS.Core.Project _project)
        {
            List<DataTableClass> dataTablesDescription = new List<DataTableClass>();

            try
            {             
                if(!LaunchACMAndOpenDocument(_project))
                    return dataTablesDescription;

                var _forms = this.appACM.Simulation.Flowsheet.Forms;

                // The COM collection is cast to IEnumerable so foreach can enumerate a dynamic
                // value.
                System.Collections.IEnumerable forms = _forms; 
                foreach (var form in forms)
                {
                    DataTableClass data_table = GetLegalDataTable(form);

                    if (data_table != null)
                        dataTablesDescription.Add(data_table);
                }
                return dataTablesDescription;
            }
            catch (Exception ex)
            {
                Traza(ex.ToString(), LogType.Error);
                return dataTablesDescription;
            }
            finally
            {                
                Logs.CurrentLog.ApplicationStatus.Finish();                    
            }            
        }
        
        /// <summary>
        /// Returns a table only for a form of type "Table" other than AllVariables or
        /// LocalVariables that yields at least one resolved, tagged variable; any other case or any
        /// exception returns null.
        /// </summary>
        private DataTableClass GetLegalDataTable(dynamic form)
        {
            DataTableClass data_table = null;

            try
            {
                if (form == null || string.IsNullOrEmpty(form.Name))
                    return data_table;

                if ((form.Name == "AllVariables" || form.Name == "LocalVariables") || form.Type != "Table")
                    return data_table;
                
                data_table = new DataTableClass(form.Name);                
                System.Collections.IEnumerable tableVariablesPaths = form.VariablesPaths;
                foreach (var varPath in tableVariablesPaths)
                {
                    if (varPath == null)
                        continue;

                    try
                    {
                        // Paths that fail to resolve, or whose variable has no tag, are skipped
                        // one by one without dropping the rest of the table.
                        var myVar = appACM.Simulation.Flowsheet.Resolve(varPath);
                        if (myVar == null || string.IsNullOrEmpty(myVar.Tag))
                            continue;

                        data_table.Variables.Add(myVar);
                    }
                    catch (Exception ex)
                    {
                        continue;
                    }
                }

                if ((data_table.Variables != null) && (data_table.Variables.Count > 0))
                    return data_table;
                else
                    return null;
            }
            catch (Exception e)
            {        
                return null;
            }
        }
                
        /// <summary>
        /// Uses the existing connection without launching one. It returns every resolved variable
        /// of the named form, including untagged ones, or null when there is no connection, no form
        /// or any outer exception.
        /// </summary>
        public object GetCaseDataTable(string dataTableName)
        {
            List<object> variables = null;

            try
            {
                if (this.appACM == null || this.appACM.Simulation == null || this.appACM.Simulation.Flowsheet == null)
                    return null;
                                
                // Forms is invoked with the name to look up a single form.
                dynamic myForm = this.appACM.Simulation.Flowsheet.Forms(dataTableName);
                if(myForm == null)
                    return null;

                variables = new List<object>();
                System.Collections.IEnumerable tableVariablesPaths = myForm.VariablesPaths; 
                foreach (var varPath in tableVariablesPaths)
                {
                    if (varPath == null)
                        continue;

                    dynamic myVar;
                    try
                    {                        
                        myVar = appACM.Simulation.Flowsheet.Resolve(varPath);
                    }
                    catch (Exception ex)
                    {
                        continue;
                    }

                    if (myVar != null)
                        variables.Add(myVar);
                }

                return variables;
            }
            catch (Exception ex)
            {
                return null;
            }
        }        
        #endregion

        #region Utilities
        /// <summary>
        /// Pads the prefix to at least six characters and the text to at least eight, both
        /// left-aligned, before adding the entry to the current log.
        /// </summary>
        private void Traza(string txt, LogType tipo = LogType.Debug)
        {
            IS.Helper.Logs.CurrentLog.AddNew(string.Format("{0,-6} {1,-8}", module_name, txt), tipo);
        }
        #endregion


        #region Methods implement from ISimulatorCase
        /// <summary>
        /// Marking the case dirty here is what later lets SaveCase write the document.
        /// </summary>
        public bool OpenSimulatorCase(IS.Core.Project _project)
        {
            try
            {       
                if(!LaunchACMAndOpenDocument(_project))
                    return false;

                this.IsCaseDirty = true;

                return true;                
            }
            catch (Exception e)
            {                
                Traza(e.ToString(), LogType.Error);
                return false;
            }
            finally
            {                
                Logs.CurrentLog.ApplicationStatus.Finish();                    
            }
        }
        /// <summary>
        /// Saves only when the case is dirty and a document is active, then closes and quits. COM
        /// or invocation failures are logged as warnings; because appACM is cleared last, a failure
        /// leaves the reference set.
        /// </summary>
        public void SaveCase()
        {
            try
            {
                if(this.appACM == null)
                    return;
                
                if (this.IsCaseDirty && this.appACM.ActiveDocument != null)
                {
                    this.appACM.SaveDocument(this.appACM.ActiveDocument);
                }
                this.IsCaseDirty = false;       
                this.appACM.CloseDocument(false);
                this.appACM.Quit();
                this.appACM  = null;                
            }
            catch(System.Reflection.TargetInvocationException )
            {
                Traza(string.Format(AOTResource.ACM_CASE_CLOSED_SAVE_FAIL, this.appName), LogType.Warning);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                Traza(string.Format(AOTResource.ACM_CASE_CLOSED_SAVE_FAIL, this.appName), LogType.Warning);
            }
            catch(Exception e)
            {                
                Traza(e.ToString(), LogType.Error);
            }
        }
        /// <summary>
        /// Discards unsaved changes; invocation and COM failures are swallowed silently, leaving
        /// appACM set, and only other exceptions are logged.
        /// </summary>
        public void CloseCase()
        {
            try
            {
                if (this.appACM == null)
                    return;
                
                this.appACM.CloseDocument(false);
                this.appACM.Quit();
                this.IsCaseDirty = false;
                this.appACM = null;                
            }
            catch(System.Reflection.TargetInvocationException)
            {
                    
            }
            catch (System.Runtime.InteropServices.COMException)
            {

            }
            catch (Exception e)
            {                
                Traza(e.ToString(), LogType.Error);
            }
        }
        /// <summary>
        /// Needs an open connection, since the property is set on appACM without a null check.
        /// </summary>
        public void MakeSimulatorVisible(bool visible)
        {
            this.appACM.Visible = visible;
        }
        /// <summary>
        /// Does nothing when LeaveHysysOpened is set; otherwise it closes and quits, and kills
        /// processes only if KillHysys is set and Quit did not throw. appACM is not cleared here.
        /// </summary>
        public void KillSimulator(Project _project)
        {
            if (this.appACM == null)
                return;

            if (!_project.Globals.LeaveHysysOpened)
            {
                try
                {
                    this.appACM.CloseDocument(false);
                }
                catch (Exception) { }

                try
                {
                    this.appACM.Quit();

                    if(_project.Globals.KillHysys)
                        KillProcess();

                }catch (Exception) { }
            }
        }
        /// <summary>
        /// Kills every running process named AspenModeler, not just the instance this class
        /// launched.
        /// </summary>
        private void KillProcess()
        {
            System.Diagnostics.Process[] myProcess = System.Diagnostics.Process.GetProcessesByName("AspenModeler");
            foreach (System.Diagnostics.Process item in myProcess)
            {
                item.Kill();
            }
        }

        #region ISimulatorCase Members


        /// <summary>
        /// Always returns an empty list; no boundary streams are read for this simulator.
        /// </summary>
        public List<SimStreamClass> GetBoundaryStreamsFromCase(IS.Core.Project _project)
        {
            return new List<SimStreamClass>();
        }


        /// <summary>
        /// Always returns null.
        /// </summary>
        public object GetCaseStrems(string dataTableName)
        {
            return null;
        }

        #endregion
        #endregion
    }
}
