/*
 * Holds one automation project for editing, either created fresh or loaded from a zipped package,
 * and writes it back as a package. Callers send string commands through RunCommand, which
 * dispatches to the private methods and returns results through the Results list of a
 * CommandComplexParameter or the Result of a CommandGeneralParameter. Saving first lets the
 * simulator helper save its case, then serializes the project into project.xml inside its temp
 * folder and zips that whole folder to the target path. The remembered path _LastFileOpened
 * decides whether Save writes directly or falls back to the SaveAs dialog. The sync project name
 * and parent id decide naming, history entries and whether a parent editor is told about a renamed
 * case.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Controls;
using IS.Core;
using IS.Helper;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;

namespace IS.Editor
{
    /// <summary>
    /// This class alows to save and open an automation project called aot
    /// </summary>
    public class AOTEditorViewModel : AOTBasicViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Path of the package last opened or saved. While it is null or empty, Save falls through
        /// to SaveAs, so a new project is always saved through the dialog first.
        /// </summary>
        private string _LastFileOpened;
        /// <summary>
        /// A non-empty value marks this editor as a child of a synchronised project: saves then
        /// append "@" plus this name to Name, and neither Open nor a save adds the file to the
        /// history list.
        /// </summary>
        private string _SyncProjectName = string.Empty;
        /// <summary>
        /// Id of the parent editor; Guid.Empty means there is none, and ReSetCaseInfo then sends
        /// nothing.
        /// </summary>
        private Guid _ParentSyncVMID;
        /// <summary>
        /// Cached helper shared by the save, close, open and visibility commands; each of them
        /// except CloseSimulatorCase rebuilds it when it is missing or its connection type no
        /// longer matches the project globals.
        /// </summary>
        private SimulatorHelper _SimulatorHelper;

        public AOTEditorViewModel(IUnityContainer container, IEventAggregator eventAggregator)
        {
            this.EventAggregator = eventAggregator;
            this.UnityContainer = container;
            // This Type string is what the CanOpenFile command compares against the caller's
            // origin type.
            this.Type = "AOTEditorViewModel";
            this.Name = AOTResource.TAB_DEFAULT_EDITOR_NAME;
        }

        #region Events
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }
        #endregion

        #region Properties
        private Core.Project _project;
        public Core.Project Project
        {
            get
            {
                return _project;
            }
            set
            {
                // The value is stored without comparison, so PropertyChanged fires on every set,
                // including when the same project is assigned again.
                _project = value;
                OnPropertyChanged("Project");
            }
        }

        public override string Name
        {
            get { return base.Name; }
            // Raises PropertyChanged so the tab title follows renames done by the save methods.
            set { base.Name = value; OnPropertyChanged("Name"); }
        }
        #endregion


        #region Overrides

        public override object GetDataObject(string name)
        {
            switch (name)
            {
                case "Project":
                    return this.Project;
                case "HistoryType":
                    // Always reports a file-path history type, whatever project is loaded.
                    return HistoryObj.HistoryType.FilePath;
                case "ParentSyncVMID":
                    // An unset parent id comes back as null rather than the empty Guid text.
                    if (_ParentSyncVMID == Guid.Empty)
                        return null;
                    else
                        return _ParentSyncVMID.ToString();
                default:
                    // Any unrecognised name, including the empty string used by
                    // SetNameAndFilePathToVM, returns the project.
                    return this.Project;
            }
        }

        public override void SetDataObject(string name, object data)
        {
            switch (name)
            {
                case "Project":
                    // A value that is not a Project leaves Project null because of the "as" cast.
                    this.Project = data as Core.Project;
                    break;
                case "SyncProjectName":
                    this._SyncProjectName = data as string;
                    break;
                case "ParentSyncVMID":
                    // The Guid constructor throws on a null string and on text that is not in a
                    // Guid format, so this key needs a valid Guid string.
                    this._ParentSyncVMID = new Guid(data as string);
                    break;
                default:
                    this.Project = data as Core.Project;
                    break;
            }
        }

        public override void RunCommand(string commandname, object args)
        {
            switch (commandname)
            {
                case "InitializeProject":
                    // Any args that is not a boxed ProjectTypes value becomes null here and falls
                    // back to Normal.
                    var projecttype = args as Core.ProjectTypes?;
                    if (!projecttype.HasValue)
                        projecttype = Core.ProjectTypes.Normal;

                    // A new ProjectEditor replaces any current project, and assigning it raises
                    // PropertyChanged.
                    this.Project = new ProjectEditor() { ProjectType = projecttype.Value };

                    //OPC Servers initialization
                    var editor = this.Project as ProjectEditor;
                    // Which address field is filled depends on the server type already set in the
                    // new project's globals.
                    if (editor.Globals.OPCServerType == OPCServerTypes.OPCDA)
                        editor.Globals.OPCIPAddress = "Aspen.AOT.OPCDA.11";
                    else
                        editor.Globals.OPCUAServerAddress = "http://localhost:3438/AOT/OpcUAServer";

                    editor.Globals.OPCIPAddress = ConfigurationData.CurrentConfiguration.DefaultIPAddress;
                    // Each new project gets its own temp folder named by a fresh Guid, so two
                    // editors never share working files.
                    this.Project.TempFolderPath = System.IO.Path.Combine(ApplicationSessionInformation.TemporalProjectsFolderPath, Guid.NewGuid().ToString());

                    //Default values
                    foreach (DefaultTypeValue defaultvalue in ConfigurationData.CurrentConfiguration.DefaultValues)
                    {
                        // Null entries in the configured defaults are skipped; each remaining
                        // control gets a new data item filled from its own serialized form.
                        if (defaultvalue == null)
                            continue;

                        //Get the canvas item control
                        var item = defaultvalue.Control as IISCanvasDataItem;
                        item.DataItem = new Core.CanvasDataItem();

                        //Initialize the control
                        Core.IISSerializable control = defaultvalue.Control as Core.IISSerializable;
                        var sb = new StringBuilder();
                        control.Serialize(sb);
                        // The control's serialized text is pushed into its data item, and only
                        // after that is the item flagged initialized.
                        item.UpdateDataItem(sb.ToString());
                        item.DataItem.IsInitialized = true;
                    }

                    this.Project.TempFolderImagesPath = Path.Combine(this.Project.TempFolderPath, "images");
                    this.Project.TempFolderAlarmsPath = Path.Combine(this.Project.TempFolderPath, "alarms");
                    this.Project.TempFolderCommunicationsPath = Path.Combine(this.Project.TempFolderPath, "individual_communications");
                    // Only the root temp folder is created here; the images, alarms and
                    // communications subfolders are just assigned paths.
                    System.IO.Directory.CreateDirectory(this.Project.TempFolderPath);
                    break;
                case "CreateInstance":
                    var instancedata = args as CommandComplexParameter;
                    if (instancedata != null)
                    {
                        var datacontrol = instancedata.Parameters != null && instancedata.Parameters.Count > 0 ? instancedata.Parameters[0] as IS.Controls.IISCanvasDataItem : null;
                        // Only the first parameter is used, and only when it is a canvas data
                        // item; otherwise the command does nothing.
                        if (instancedata.Parameters != null && instancedata.Parameters.Count > 0 && datacontrol != null)
                        {
                            datacontrol.DataItem = new CanvasDataItem();
                            Core.IISSerializable control = datacontrol as Core.IISSerializable;
                            var sb = new StringBuilder();
                            control.Serialize(sb);
                            datacontrol.UpdateDataItem(sb.ToString());
                            datacontrol.DataItem.IsInitialized = true;
                        }
                    }
                    break;
                //Request delete viewmodel
                case "Close":
                    // The editor detaches itself from its parent's Children and clears Parent;
                    // without a parent or child list nothing happens.
                    if (Parent != null && Parent.Children != null)
                    {
                        Parent.Children.Remove(this);
                        Parent = null;
                    }
                    break;
                case "CanOpenFile":
                    var commandargscheck = args as CommandComplexParameter;
                    //Comprobar que el fichero seleccionado no esta emplanteado ya este o otro modulo
                    if (commandargscheck != null && commandargscheck.Parameters.Count > 0)
                    {
                        string FilePath = string.Empty;
                        if (commandargscheck.Parameters[0] != null)
                            FilePath = commandargscheck.Parameters[0].ToString();

                        string OriginType = string.Empty;

                        if (commandargscheck.Parameters.Count > 1 && commandargscheck.Parameters[1] != null)
                            OriginType = commandargscheck.Parameters[1].ToString();

                        // A match needs the same editor Type and the same package path as this
                        // project, compared exactly with string.Equals, so a path that differs
                        // only in letter case is not a match.
                        if (string.Equals(Type, OriginType) && Project != null
                                && string.Equals(Project.OriginalZipPath, FilePath))
                        {
                            //File is already opened
                            commandargscheck.Results.Add(false);
                            string message = string.Format(AOTResource.ApplicationFormatFileIsAlreadyOpened, FilePath);
                            commandargscheck.Results.Add(AOTResource.File_Is_Already_Open);
                            commandargscheck.Results.Add(message); //Message if available
                        }
                    }
                    break;
                case "OpenProject":
                    var commandargsopen = args as CommandGeneralParameter;

                    // The path is remembered before loading, so a later Save writes back to this
                    // same file.
                    _LastFileOpened = commandargsopen.Parameter as string;
                    // Open throws when the file is missing; if loading itself fails, Load logs the
                    // error and the result is null.
                    var xmlnodeui = this.Open(_LastFileOpened);
                    commandargsopen.Result = xmlnodeui;
                    break;
                case "GetFileLocation":
                    var commandargsloc = args as CommandComplexParameter;
                    if (commandargsloc != null && Project != null)
                        commandargsloc.Results.Add(Project.OriginalZipPath);
                    break;
                case "SetProjectInitialized":
                    //Set the first canvas (which is also a canvasdata) as initialized, opening the entire project
                    if (Project != null && Project.CanvasSet != null)
                    {
                        // Every canvas and every item in it is flagged initialized, not just the
                        // first canvas.
                        foreach (Core.CanvasData app in Project.CanvasSet)
                        {
                            app.IsInitialized = true;
                            foreach (var item in app.Items)
                            {
                                item.IsInitialized = true;
                            }
                        }
                    }
                    break;
                case "Save":
                    this.Save();
                    break;
                case "SaveAs":
                    this.SaveAs();
                    break;
                case "SaveToFile":
                    var commandargssave = args as CommandGeneralParameter;
                    var filetosavepath = commandargssave.Parameter as string;
                    // Writes the package to the given path without changing _LastFileOpened, the
                    // name or the dirty flag.
                    this.SaveToFile(filetosavepath);
                    break;
                case "ReSetCaseInfo":
                    //Get the children projects and close
                    var commandargscloseinfo = args as CommandComplexParameter;
                    if (commandargscloseinfo.Parameters != null)
                    {
                        // Expects the old case path at index 0 and the new one at index 1; the
                        // update only runs when both are non-empty.
                        string odlPath = commandargscloseinfo.Parameters[0] as string;
                        string newPath = commandargscloseinfo.Parameters[1] as string;

                        if (!string.IsNullOrEmpty(odlPath) && !string.IsNullOrEmpty(newPath))
                            this.ReSetCaseInfoFromSaveAsCase(odlPath, newPath);
                    }

                    break;

                case "CloseHYSYSCase":
                    this.CloseHYSYSCase();
                    break;
                case "CloseSimulatorCase":
                    this.CloseSimulatorCase();
                    break;
                case "OpenSimulatorCase":
                    //Open the Simulator (Integrated Environment or Harmony)
                    var commandargsOpenSimulator = args as CommandGeneralParameter;
                    // The case to open comes from the parameter, while the helper is built from
                    // this editor's own project.
                    var projectForCase = commandargsOpenSimulator.Parameter as Project;
                    // Rebuilding the helper whenever the connection type has changed keeps it
                    // matched to the project's current simulator connection.
                    if (this._SimulatorHelper == null || this._SimulatorHelper.SimulatorConnectionTypes != this.Project.Globals.ConnectionType)
                    {
                        this._SimulatorHelper = new SimulatorHelper(this.Project);
                    }
                    commandargsOpenSimulator.Result = this._SimulatorHelper.OpenSimulatorCase(projectForCase);

                    break;
                case "MakeSimulatorVisible":
                    //Show or hide de Simulator
                    var commandargsSimulatorVisible = args as CommandGeneralParameter;
                    bool? visibleFlag = commandargsSimulatorVisible.Parameter as bool?;

                    if (this._SimulatorHelper == null || this._SimulatorHelper.SimulatorConnectionTypes != this.Project.Globals.ConnectionType)
                    {
                        this._SimulatorHelper = new SimulatorHelper(this.Project);
                    }
                    // A parameter that is null or not a bool hides the simulator, since the else
                    // branch passes false.
                    if (visibleFlag != null && visibleFlag.HasValue)
                    {
                        this._SimulatorHelper.MakeSimulatorVisible(visibleFlag.Value);
                    }
                    else
                    {
                        this._SimulatorHelper.MakeSimulatorVisible(false);
                    }

                    break;
                case "CloseChildrenProjects":
                    //Get the children projects and close
                    CloseChildrenProjects();
                    break;
                default:
                    break;
            }
        }
        #endregion
        #region Command Methods
        //
        //Save Module Type Application
        //
        private void Save()
        {
            try
            {
                // The busy cursor is reset in finally, so it is restored even when the save fails.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.AppStarting;//Load the hour cursor

                if (!string.IsNullOrEmpty(this._LastFileOpened))
                {
                    // A synchronised project offers to save its dirty child editors before its own
                    // package is written.
                    if (this.Project.ProjectType == ProjectTypes.Synchro)
                        this.SaveChildrenProjects();

                    //Save HYSYS case if already exits
                    if (_SimulatorHelper == null || this._SimulatorHelper.SimulatorConnectionTypes != this.Project.Globals.ConnectionType)
                    {
                        _SimulatorHelper = new SimulatorHelper(this.Project);
                    }

                    // The simulator case is saved before packaging, in the same order SaveAs uses.
                    _SimulatorHelper.SaveCase();

                    this.SaveToFile(_LastFileOpened);
                    // Renames the editor to the file name and clears the dirty flags; for a child
                    // editor the next line appends "@" and the sync project name. Example: saving
                    // Unit1.aot with Name "Unit1@Plant" and sync name "Plant" first sets Name to
                    // "Unit1" and then back to "Unit1@Plant".
                    this.SetNameAndFilePathToVM(_LastFileOpened);
                    if (!string.IsNullOrEmpty(this._SyncProjectName))
                        this.Name = string.Format("{0}@{1}", this.Name, this._SyncProjectName);
                    else
                        ApplicationSessionInformation.History.AddFile(new HistoryObj(_LastFileOpened, HistoryObj.HistoryType.FilePath));
                }
                else
                {
                    SaveAs();
                }
                // This line is logged after either branch, including when SaveAs was cancelled or
                // failed.
                Logs.CurrentLog.AddNew(String.Format("Editor file saved: {0}", _LastFileOpened), LogType.Info);
            }
            catch (Exception ex)
            {
                // Every exception is reported to the user and logged here, so callers of the Save
                // command never see it.
                var message = string.Format("Error trying save file {0}.", _LastFileOpened);
                MessageBox.Show(message, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                Logs.CurrentLog.AddNew(message, LogType.Error);
                Injection.WriteLine(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null; //return the cursor to its initial state
            }
        }
        private void SaveAs()
        {
            try
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.AppStarting;//Load the hour cursor

                //Open the dialog to save the file
                if (this.Project.ProjectType == ProjectTypes.Synchro)
                    this.SaveChildrenProjects();
                var sfd = new SaveFileDialog();
                sfd.CheckFileExists = false;
                sfd.Filter = "Aspen Operator Training files (*.aot)|*.aot|Bravoto files (*.iis)|*.iis|All files (*.*)|*.*";
                sfd.InitialDirectory = ApplicationSessionInformation.ProjectsPath;
                sfd.OverwritePrompt = true;

                var result = sfd.ShowDialog();
                // A cancelled dialog leaves _LastFileOpened and the project unchanged.
                if (result.HasValue && result.Value)
                {
                    // The previous path is kept so the parent editor can be told which case file
                    // was replaced.
                    var oldfilepath = _LastFileOpened;
                    _LastFileOpened = sfd.FileName;

                    //Simulator Cases are saved
                    //HYSYS case if already exits
                    if (_SimulatorHelper == null || this._SimulatorHelper.SimulatorConnectionTypes != this.Project.Globals.ConnectionType)
                    {
                        _SimulatorHelper = new SimulatorHelper(this.Project);
                    }

                    _SimulatorHelper.SaveCase();

                    this.SaveToFile(_LastFileOpened);
                    this.SetNameAndFilePathToVM(_LastFileOpened);

                    if (!string.IsNullOrEmpty(this._SyncProjectName))
                    {
                        this.Name = string.Format("{0}@{1}", this.Name, this._SyncProjectName);
                        //Update the a HYSYS Case File Name and Path in Parent Module Editor
                        this.ReSetCaseInfo(oldfilepath, _LastFileOpened);
                    }
                    else
                        ApplicationSessionInformation.History.AddFile(new HistoryObj(_LastFileOpened, HistoryObj.HistoryType.FilePath));

                    Logs.CurrentLog.AddNew(String.Format("Editor file saved as: {0}", _LastFileOpened), LogType.Info);
                }
            }
            catch (Exception ex)
            {
                var message = string.Format("Error trying save file {0}.", _LastFileOpened);
                MessageBox.Show(message, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                Logs.CurrentLog.AddNew(message, LogType.Error);
                Injection.WriteLine(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null; //return the cursor to its initial state
            }
        }
        private void SaveChildrenProjects()
        {
            // The session manager is looked up by name from the container at each call.
            var vmViewManager = this.UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");
            if (vmViewManager != null)
            {
                var commandargs = new CommandComplexParameter();
                commandargs.Parameters.Add(this.DataId.ToString());
                // The session manager fills Results with the view models of this project's dirty
                // children, keyed by this DataId; an empty list means nothing needs saving.
                vmViewManager.RunCommand("IsChildProjectDirty", commandargs);
                if (commandargs.Results.Count == 0)
                    return;

                // A Yes/No box cannot return Cancel, so the user either saves every dirty child or
                // none of them.
                var dres = MessageBox.Show(string.Format(AOTResource.MESSAGE_MODULE_EDITOR_SYNCHRO_SAVE_CHILDRENPROJECT, this.Name), AOTResource.PROGRAM_NAME, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (dres == MessageBoxResult.No)
                    return;
                else if (dres == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < commandargs.Results.Count; i++)
                        (commandargs.Results[i] as IAOTViewModel).RunCommand("Save", null);
                }
            }
        }

        private void CloseChildrenProjects()
        {
            var vmViewManager = this.UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");
            if (vmViewManager != null)
            {
                var commandargs = new CommandComplexParameter();
                commandargs.Parameters.Add(this.DataId.ToString());
                // The session manager returns the names of the child projects it closed in
                // Results.
                vmViewManager.RunCommand("CloseChildProject", commandargs);
                if (commandargs.Results.Count == 0)
                    return;

                List<string> PaneNames = new List<string>();
                for (int i = 0; i < commandargs.Results.Count; i++)
                {
                    // Names are converted to legal pane names, and empty names or repeats are
                    // dropped. Example: two results that map to the same pane name give one entry.
                    var panemname = AOTBasicViewModel.MakeLegalPaneName(commandargs.Results[i] as string);
                    if (!String.IsNullOrEmpty(panemname) && !PaneNames.Contains(panemname))
                        PaneNames.Add(panemname);
                }

                // A single event carries every pane name, so all matching screens are closed
                // together.
                EventAggregator.GetEvent<AOTCloseScreensEvent>().Publish(new AOTCloseScreensEventArgs() { PaneNames = PaneNames });
            }
        }

        private void CloseHYSYSCase()
        {
            //Simulator Cases are closed
            //HYSYS case if already exits
            if (_SimulatorHelper == null || _SimulatorHelper.SimulatorConnectionTypes != this.Project.Globals.ConnectionType)
            {
                // Unlike CloseSimulatorCase, this method builds a helper when needed and does not
                // catch exceptions from CloseCase.
                _SimulatorHelper = new SimulatorHelper(this.Project);
            }
            _SimulatorHelper.CloseCase();
        }


        private void CloseSimulatorCase()
        {
            try
            {
                // Only an existing helper is closed, and any exception from CloseCase is ignored.
                if (_SimulatorHelper != null)
                {
                    _SimulatorHelper.CloseCase();
                }
            }
            catch (Exception)
            {

            }
        }
        private void ReSetCaseInfo(string odlPath, string newPath)
        {
            //If is there is a parent module in edition send this information
            if (_ParentSyncVMID != Guid.Empty)
            {
                var vmViewManager = this.UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");
                if (vmViewManager != null)
                {
                    var commandargsSet = new CommandComplexParameter();
                    // Parameters go in the order parent id, old path, new path.
                    commandargsSet.Parameters.Add(_ParentSyncVMID.ToString()); //search in the modules with this guid.
                    commandargsSet.Parameters.Add(odlPath);
                    commandargsSet.Parameters.Add(newPath);
                    vmViewManager.RunCommand("ReSetCaseInfo", commandargsSet);
                }
            }
        }

        private void ReSetCaseInfoFromSaveAsCase(string oldPath, string newPath)
        {
            //Update  and re-establish the new Case name and path in the correct Sinchro

            if (this.Project == null || this.Project.Synchros == null || this.Project.Synchros.Count == 0)
                return;

            // Both files have to exist on disk, otherwise nothing is changed.
            if (!File.Exists(newPath) || !File.Exists(oldPath))
                return;

            string oldFilename = Path.GetFileName(oldPath);
            // The synchro is found by comparing the old file name alone, case-sensitive, with the
            // Path of each SynchroEditor; the first match wins.
            var synchroFound = this.Project.Synchros.Where(s => s is SynchroEditor && !string.IsNullOrEmpty((s as SynchroEditor).Path) && oldFilename.Equals((s as SynchroEditor).Path)).FirstOrDefault();
            if (synchroFound == null)
                return;


            //delete the old name
            if (File.Exists(oldPath))
                File.Delete(oldPath);

            //check the tempFolder
            if (!Directory.Exists(this.Project.TempFolderCommunicationsPath))
                Directory.CreateDirectory(this.Project.TempFolderCommunicationsPath);

            // Example: old C:\p\CaseA.hsc and new C:\p\CaseB.hsc with a synchro Path of
            // "CaseA.hsc" deletes the old file, copies CaseB.hsc into the communications temp
            // folder and sets Path to "CaseB.hsc".
            string newName = Path.GetFileName(newPath);
            string tempName = Path.Combine(this.Project.TempFolderCommunicationsPath, newName);
            // A copy that is already in the temp folder is kept, so this step does not overwrite
            // it.
            if (!File.Exists(tempName))
                File.Copy(newPath, tempName);

            // The synchro stores just the file name, which is resolved against the communications
            // temp folder.
            synchroFound.Path = newName;

        }


        private void SetNameAndFilePathToVM(string LastFileOpened)
        {
            try
            {
                // When the file does not exist, the name and path stay unchanged, but the dirty
                // flags are still cleared below.
                if (File.Exists(LastFileOpened))
                {
                    var name = Path.GetFileNameWithoutExtension(LastFileOpened);
                    // The name is only replaced when it differs ignoring case, so a name already
                    // matching the file keeps its casing.
                    if (!this.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.Name = name;
                        FileNameWithExtension = Path.GetFileName(LastFileOpened);
                    }

                    // The empty key takes the default branch of GetDataObject and returns the
                    // current project.
                    var project = GetDataObject(string.Empty) as IS.Core.Project;
                    if (project != null && !LastFileOpened.Equals(project.OriginalZipPath, StringComparison.InvariantCultureIgnoreCase))
                        project.OriginalZipPath = LastFileOpened;
                }
                // Setting false also clears the flags of every canvas and item, so the project
                // reads as saved.
                this.IsDirty = false;//modifications saved
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }
        #endregion
        public void SaveToFile(string file)
        {
            // A null or empty target path is rejected before any file is written.
            if (String.IsNullOrEmpty(file))
                throw new Exception("File cannot be null.");

            //Save header and project
            System.Text.StringBuilder sb = new StringBuilder();
            // The text is written with StreamWriter's default UTF-8 encoding, which matches this
            // declaration.
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            sb.AppendLine("<Project>");
            Project.Serialize(sb);
            sb.AppendLine("</Project>");
            // project.xml is overwritten in the temp folder, which already holds the images and
            // other working files that go into the package.
            using (var fs = new System.IO.StreamWriter(Path.Combine(Project.TempFolderPath, "project.xml")))
            {
                fs.Write(sb.ToString());
            }

            //Package files into a aot file
            try
            {
                // The entire temp folder, project.xml included, becomes the contents of the
                // package file.
                Compression.ZipDirectory(Project.TempFolderPath, file);
            }
            catch (System.IO.IOException)
            {
                // The first zip attempt can fail with an IOException, for example when a file in
                // the temp folder is still held open; one retry follows after a 2.5 second wait.
                // If the retry throws too, that exception reaches the caller, since it is not
                // covered by the catch blocks below. Any other exception from the first attempt is
                // logged and then passed on to the caller.
                System.Threading.Thread.Sleep(2500);
                Compression.ZipDirectory(Project.TempFolderPath, file);
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Only Save and SaveAs are reported as runnable; RunCommand does not consult this method.
        /// </summary>
        public override bool CanRunCommand(string commandname, object args)
        {
            var commandenabledon = false;
            switch (commandname)
            {
                case "Save":
                    commandenabledon = true;
                    break;
                case "SaveAs":
                    commandenabledon = true;
                    break;
            }
            return commandenabledon;
        }

        private bool _isDirty;
        public override bool IsDirty
        {
            get
            {
                // Once any canvas or item has been found dirty, the result is latched in _isDirty
                // and stays true until the setter is called with false.
                if (!_isDirty)
                {
                    // With no project loaded the editor is never dirty.
                    if (Project == null)
                        return false;
                    // The loop stops at the first dirty canvas, or the first dirty item inside
                    // one.
                    foreach (var c in Project.CanvasSet)
                    {
                        if (c.IsDirty)
                        {
                            _isDirty = true;
                            break;
                        }
                        else
                        {
                            foreach (var i in c.Items)
                            {
                                if (i.IsDirty)
                                {
                                    _isDirty = true;
                                    break;
                                }
                            }
                            if (_isDirty)
                                break;
                        }
                    }
                }
                return _isDirty;
            }
            set
            {
                // Clearing walks every canvas and item of the project, so Project must not be null
                // when false is assigned; assigning true only sets the latch.
                if (!value)
                {
                    foreach (var c in Project.CanvasSet)
                    {
                        c.IsDirty = false;
                        foreach (var i in c.Items)
                        {
                            i.IsDirty = false;
                        }
                    }
                }
                _isDirty = value;
            }
        }

        public XmlNode Open(string file)
        {
            // A missing file throws here; every other load failure is handled inside Load.
            if (!System.IO.File.Exists(file))
                throw new Exception("File not found.");
            var xmlnode = Load(file);

            // Child editors of a synchronised project are kept out of the history list.
            if (string.IsNullOrEmpty(this._SyncProjectName))
                ApplicationSessionInformation.History.AddFile(new HistoryObj(file, HistoryObj.HistoryType.FilePath));

            return xmlnode;
        }

        //Load File, check Version
        private XmlNode Load(string file)
        {
            XmlNode xmlnode = null;
            try
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                // A fresh ProjectEditor is assigned before loading, so a failed load leaves an
                // empty project rather than the previous one.
                Project = new ProjectEditor();

                //Load
                xmlnode = IS.Core.Project.LoadFromZip(file, Project, false);

                //Check Version
                CheckVersion();
            }
            catch (Exception ex)
            {
                // Load errors are only logged, and the caller gets a null node.
                Injection.WriteLine(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            return xmlnode;
        }

        public void CheckVersion()
        {
            // A version check never blocks opening; it only writes to the log.
            var versionapp = ApplicationSessionInformation.ApplicationVersion.ToString();
            // A project without a stored version gets a warning, while a version that differs from
            // the application version only gets an info entry.
            if (Project.ProjectVersion == null)
            {
                Logs.CurrentLog.AddNew(string.Format("Project version unknown (Application version {0}).", versionapp), LogType.Warning);
                return;
            }

            if (!Project.ProjectVersion.Equals(versionapp))
            {
                Logs.CurrentLog.AddNew(string.Format("Project version {0} different than application version {1}.", Project.ProjectVersion, versionapp), LogType.Info);
            }
        }
    }
}
