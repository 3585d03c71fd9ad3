using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Core;
using IS.Helper;

namespace IS.Communication
{
    /// <summary>
    /// All communications must inherit from this class, as
    /// Base has a lot of methods, properties and variables
    /// declared and ready to use when needed.
    /// </summary>
    public class CommunicationBase : Base, ICommunication
    {
        #region Variables

        /// <summary>
        /// Job executor/Task manager
        /// </summary>
        protected JobPool worker;

        /// <summary>
        /// Number of active readers
        /// </summary>
        internal int _readerCount;

        /// <summary>
        /// Number of active writers
        /// </summary>
        internal int _writerCount;

        /// <summary>
        /// Number of active AlarmCheckers
        /// </summary>
        internal int _alarmCheckerCount;

        /// <summary>
        /// Threads will run while this is false
        /// </summary>
        internal volatile bool _stopThreads;

        /// <summary>
        /// Vector of execution data:
        /// N because will execute D*N simulation seconds
        /// D because will the number provided in Time Warp when the case was
        /// paused AND must be in multiples of 1 seconds (for example: 5, 15 or 60)
        /// 
        /// For example: Step every 1 minute. Time Warp = 60 = NORMAL
        /// Executing will check how many seconds it must wait (SpeedMultiplier),
        /// according to the stored Time Warp (EstimatedTimeWarp), so it can consider
        /// the time wrap as 1. It will then continue executing one second per second.
        /// And stop at the end of the minute.
        /// </summary>
        internal double? _stepsToExecute;

        #endregion

        #region Module data

        /// <summary>
        /// Name of the module used in the log
        /// </summary>
        public string module_name { get; set; }

        /// <summary>
        /// Manager flag
        /// </summary>
        public bool manager { get; set; }

        /// <summary>
        /// True if initialisation failed
        /// </summary>
        public bool error { get; set; }

        /// <summary>
        /// Project with all the properties loaded
        /// </summary>
        public Project _Project { get; set; }

        /// <summary>
        /// Current simulation speed multiplier
        /// </summary>
        public double SimulationSpeedMultipler { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// If it has more than one step to execute, this is true
        /// </summary>
        public bool IsStepByStepCommunication
        {
            get
            {
                // This is true whenever a value is set, including zero. Only null means continuous
                // running.
                return _stepsToExecute != null;
            }
        }

        /// <summary>
        /// If true, use stopper implemented for integrator
        /// </summary>
        public bool NeedStopIntegratorSnapshot { get; set; } = true;

        /// <summary>
        /// True while loading a snapshot. Thread access safed variable
        /// </summary>
        internal volatile bool _isLoadingSnapshot;

        #endregion

        #region For ViewModel

        /// <summary>
        /// View model ID to link the history data files
        /// </summary>
        public Guid ViewModelID { get; set; }

        /// <summary>
        /// Directory where working snapshots are stored before ActionLog can be saved
        /// </summary>
        public string SnapshotPath_Manual { get; set; }

        /// <summary>
        /// Directory where working snapshot is stored before automatic save (Loop for example)
        /// </summary>
        public string SnapshotPath_Automatic { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="project">Project object with settings</param>
        /// <param name="connect">Skip OPC connection if simulate</param>
        public CommunicationBase(Project project, bool connect = true)
        {
            // Starts as true so that a null project, which skips Init entirely, still counts as a
            // successful load. In that case Variables, Alarms, Issues and HistoricalDataManager
            // all stay null, and Historify or HistoricalDataRecordEvery will throw when accessed.
            _isLoadSuccess = true;
            if (project == null)
            {
                return;
            }

            // Init catches every exception, so construction never fails from here. Callers must
            // check error and _isLoadSuccess to tell whether setup completed.
            Init(project, connect);
        }

        /// <summary>
        /// True = Not stopped (Running); False = Stopped
        /// </summary>
        public bool AreThreadsRunning
        {
            get
            {
                // This reads the volatile flag, so it reflects a Stop or Start from another
                // thread.
                return !_stopThreads;
            }
        }

        #endregion

        #region Base Variables

        private string _Name;

        /// <summary>
        /// Name of this connection
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // Setters raise OnChange only when the value actually changes. For the object
                // properties below, that means a different reference.
                if (_Name == value)
                {
                    return;
                }

                _Name = value;
                OnChange("Name");
            }
        }

        private Variables _Variables;

        /// <summary>
        /// Observable collection for all variables.
        /// </summary>
        public Variables Variables
        {
            get
            {
                return _Variables;
            }
            set
            {
                if (_Variables == value)
                {
                    return;
                }

                _Variables = value;
                OnChange("Variables");
            }
        }

        private AlarmVariables _Alarms;

        /// <summary>
        /// Sorted list of alarm variables
        /// </summary>
        public AlarmVariables Alarms
        {
            get
            {
                return _Alarms;
            }
            set
            {
                if (_Alarms == value)
                {
                    return;
                }

                _Alarms = value;
                OnChange("Alarms");
            }
        }

        private Variable _SimulationTimeVariable;

        /// <summary>
        /// Variable with info about simulation time
        /// </summary>
        public Variable SimulationTimeVariable
        {
            get
            {
                return _SimulationTimeVariable;
            }
            set
            {
                if (_SimulationTimeVariable == value)
                {
                    return;
                }

                _SimulationTimeVariable = value;
                OnChange("SimulationTimeVariable");
            }
        }

        private CommunicationIssues _Issues;

        /// <summary>
        /// Any communication issue detected
        /// </summary>
        public CommunicationIssues Issues
        {
            get
            {
                return _Issues;
            }
            set
            {
                if (_Issues == value)
                {
                    return;
                }

                _Issues = value;
                OnChange("Issues");
            }
        }

        private bool _HasIssues;

        /// <summary>
        /// True if there are any issues
        /// </summary>
        public bool HasIssues
        {
            get
            {
                return _HasIssues;
            }
            set
            {
                if (_HasIssues == value)
                {
                    return;
                }

                _HasIssues = value;
                OnChange("HasIssues");
            }
        }

        private HistoricalDataManager _HistoricalDataManager;

        /// <summary>
        /// Takes care of saving and showing historical data
        /// </summary>
        public HistoricalDataManager HistoricalDataManager
        {
            get
            {
                return _HistoricalDataManager;
            }
            set
            {
                if (_HistoricalDataManager == value)
                {
                    return;
                }

                _HistoricalDataManager = value;
                OnChange("HistoricalDataManager");
            }
        }

        /// <summary>
        /// True = Operator Training must generate action logs. 
        /// False = If instructor loads action logs, process will not save in new logs
        /// </summary>
        public bool ActionLogEnabled { get; set; }

        /// <summary>
        /// True if want to save historical data
        /// </summary>
        public bool Historify
        {
            get
            {
                // This forwards to HistoricalDataManager and throws if the manager has not been
                // created.
                return HistoricalDataManager.Historify;
            }
            set
            {
                if (HistoricalDataManager.Historify == value)
                {
                    return;
                }

                HistoricalDataManager.Historify = value;
                OnChange("Historify");
            }
        }

        /// <summary>
        /// Every X seconds, take a snapshot for history data
        /// </summary>
        public int HistoricalDataRecordEvery
        {
            get
            {
                return HistoricalDataManager.HistoricalDataRecordEvery;
            }
            set
            {
                if (HistoricalDataManager.HistoricalDataRecordEvery == value)
                {
                    return;
                }

                HistoricalDataManager.HistoricalDataRecordEvery = value;
                OnChange("HistoricalDataRecordEvery");
            }
        }

        private PerformanceIndexManager _PerformanceIndexManager;

        /// <summary>
        /// PerformanceIndexController
        /// </summary>
        public PerformanceIndexManager PerformanceIndexManager
        {
            get
            {
                return _PerformanceIndexManager;
            }
            set
            {
                if (_PerformanceIndexManager == value)
                {
                    return;
                }

                _PerformanceIndexManager = value;
                OnChange("PerformanceIndexManager");
            }
        }

        /// <summary>
        /// True if want to save snapshots
        /// </summary>
        public virtual bool MakeSnapshots { get; set; }

        /// <summary>
        /// Every X seconds, take a snapshot to save in disk
        /// </summary>
        public virtual int SnapshotRecordEvery { get; set; }

        private ActionLogVariables _ActionLogs;

        /// <summary>
        /// Collection of variables and datetimes with useful info to recreate the actions 
        /// </summary>
        public ActionLogVariables ActionLogs
        {
            get
            {
                return _ActionLogs;
            }
            set
            {
                if (_ActionLogs == value)
                {
                    return;
                }

                _ActionLogs = value;
                OnChange("ActionLogs");
            }
        }

        /// <summary>
        /// True while the integrator is running
        /// </summary>
        public bool _integratorRunning { get; set; }

        /// <summary>
        /// The _firstRead is used in ComHyLib to ensure that the first time read snapshot is done. Should be "true" initially.
        /// </summary>
        internal bool _firstRead = true;

        /// <summary>
        /// The _isLoadSuccess is used to check whether catch exception is listed during the loading of Project or Source
        /// </summary>
        public bool _isLoadSuccess = true;

        #endregion

        #region Parent Methods Definition

        /// <summary>
        /// Initialize data
        /// </summary>
        /// <param name="project">Project with all the properties loaded</param>
        /// <param name="connect">If false, do not connect to OPC Server (flat file)</param>
        private void Init(Project project, bool connect)
        {
            try
            {
                this._Project = project;

                SetModuleName();
                error = false;

                Logs.CurrentLog.ApplicationStatus.Start();

                // Name
                if (!String.IsNullOrEmpty(project.Globals.CaseFile))
                {
                    FileInfo fi = new FileInfo(project.Globals.CaseFile);
                    // The extension text is removed from the file name, so a case file "Plant.hsc"
                    // gives the name "Plant".
                    this.Name = Path.GetFileNameWithoutExtension(fi.Name);
                }
                else
                {
                    // With no case file, the name comes from the server, for example "OPC "
                    // followed by OPCServerName.
                    this.Name = string.Format("OPC {0}", project.Globals.OPCServerName);
                }

                // The manager must exist before the next two lines, because Historify and
                // HistoricalDataRecordEvery read and write through it and would throw on null.
                HistoricalDataManager = new HistoricalDataManager(this);
                this.Historify = false;
                // Recording interval is 1000. Its unit is whatever HistoricalDataManager uses for
                // HistoricalDataRecordEvery.
                this.HistoricalDataRecordEvery = 1000;

                Issues = new CommunicationIssues();
                // The handler is attached only to the collection created here. HasIssues follows
                // this instance's count through adds, removes and Clear.
                Issues.CollectionChanged += Issues_CollectionChanged;

                // This hook runs before any arguments are checked or any connection is made. It
                // runs for simulate mode as well.
                InitialisationStarted(project);

                // In simulate mode the argument check, the connection and the variable cross-check
                // are all skipped. Only variables and alarms are loaded.
                if (!project.Globals.Simulate)
                {
                    CheckArguments(project);
                }

                if (connect)
                {
                    // Connect to source
                    if (!project.Globals.Simulate)
                    {
                        // A false result is stored but does not stop the sequence. Variables and
                        // alarms are still loaded after a failed connection.
                        _isLoadSuccess = EstablishCommunication(project);
                    }

                    // Load variables
                    LoadVariables(project);

                    // Check for errors between XML and Source variables
                    // --------------------------------------------------
                    if (!project.Globals.Simulate)
                    {
                        CheckVariables(project);
                    }

                    // Load alarms
                    LoadAlarms(project);
                }
                else
                {
                    // With connect false, Variables and Alarms are not loaded here. They remain
                    // null unless a derived class sets them, and AlarmChecker then reaches its
                    // catch.
                    Traza("Simulator mode (No real connection).", LogType.WARNING);
                }

                PerformanceIndexManager = new PerformanceIndexManager(this);

                // Action timestamps are relative to the moment initialisation reached this line,
                // not to when the simulation starts.
                ActionLogs = new ActionLogVariables() { InitialTimestamp = DateTime.Now };

                // Calculate the snapshot folders for this session
                string newPath = generateNewSnapshotPath(project.Globals.ConnectionType, this.Name);
                SnapshotPath_Manual = Path.Combine(newPath, "Manual");
                SnapshotPath_Automatic = Path.Combine(newPath, "Automatic");
            }
            catch (Exception ex)
            {
                // An exception skips every remaining step. Fields later in the sequence, such as
                // PerformanceIndexManager, ActionLogs or the snapshot paths, can stay null.
                _isLoadSuccess = false;
                Traza(ex.ToString(), LogType.ERROR);
                error = true;
            }
            finally
            {
                // This runs on success and on failure alike. Finish pairs with the Start call made
                // at the top of the try block.
                InitialisationFinished(project);

                Logs.CurrentLog.ApplicationStatus.Finish();
            }
        }

        internal virtual void InitialisationStarted(Project project)
        {
        }

        internal virtual void InitialisationFinished(Project project)
        {
        }

        /// <summary>
        /// Check if all arguments are valid. 
        /// If there is any issue, it throws a CommunicationsException
        /// </summary>
        /// <param name="project">Project with all the properties loaded</param>
        internal virtual void CheckArguments(Project project)
        {
        }

        /// <summary>
        /// Will load all the variables specified in the project.
        /// Sets the variable Proeprty for ViewModel
        /// </summary>
        /// <param name="project">Project with all the properties loaded</param>
        internal virtual void LoadVariables(Project project)
        {
        }


        /// <summary>
        /// Will load all alarms. Look for matches in Communication Variables using the Tag
        /// </summary>
        /// <param name="project">Project with all the properties loaded</param>
        internal virtual void LoadAlarms(Project project)
        {
            string txt = AOTResource.MESSAGE_COMMUNICATION_LOADING_ALARMS;
            Logs.CurrentLog.ApplicationStatus.UpdateStatus(txt);
            Logs.CurrentLog.AddNew(txt);

            this.Alarms = new AlarmVariables(project.Tags, project.Alarms, this.Variables);
        }


        /// <summary>
        /// If there is any mismatch between the Communication Variables and
        /// the original file obtained, add this to the variable Errors.
        /// Each class specialises in this function. 
        /// </summary>
        /// <param name="project">Project with all the properties loaded</param>
        internal virtual void CheckVariables(Project project)
        {
        }

        /// <summary>
        /// Sets Variable named moduleName
        /// </summary>
        internal virtual void SetModuleName()
        {
        }

        /// <summary>
        /// Establishes a communication with the OPC or other vendor depending on the parent
        /// class.
        /// Just start the communications. Does not read any variable at this point.
        /// </summary>
        /// <param name="project">Project with all the properties loaded</param>
        internal virtual bool EstablishCommunication(Project project)
        {
            return true;
        }

        /// <summary>
        /// Initializes all the workers required for this communication
        /// </summary>
        /// <param name="name">Name of the worker to report</param>
        private void InitWorker(string name)
        {
        }

        #region Common used delays

        /// <summary>
        /// Delay used to start Reading thread
        /// </summary>
        /// <returns>Delay in milli seconds</returns>
        internal virtual int ThreadReadDelay()
        {
            return ConfigurationData.CurrentConfiguration.ThreadReadDelay;
        }

        /// <summary>
        /// Delay used to start Writing thread
        /// </summary>
        /// <returns>Delay in milli seconds</returns>
        internal virtual int ThreadInvocationDelay()
        {
            return ConfigurationData.CurrentConfiguration.ThreadInvocationDelay;
        }

        /// <summary>
        /// Delay used to start Alarms Checker thread
        /// </summary>
        /// <returns>Delay in milli seconds</returns>
        internal virtual int ThreadAlarmCheckerDelay()
        {
            return ConfigurationData.CurrentConfiguration.ThreadAlarmCheckerDelay;
        }

        #endregion

        /// <summary>
        /// Operation to do for reader. Each class specialises in this method
        /// </summary>
        /// <param name="e">Job Arguments</param>
        /// <param name="token">Token for cancellation</param>
        public virtual void Reader(JobPool.JobArguments e, CancellationToken token)
        {
        }

        /// <summary>
        /// Operation to do for writer. Each class specialises in this method
        /// </summary>
        /// <param name="e">Job Arguments</param>
        /// <param name="ct">Cancellation token</param>
        public virtual void Writer(JobPool.JobArguments e, CancellationToken ct)
        {
        }

        /// <summary>
        /// Operation to do for AlarmChecker. Each class specialises in this method
        /// </summary>
        /// <param name="e">Job Arguments</param>
        /// <param name="ct">Cancellation Token</param>
        public virtual void AlarmChecker(JobPool.JobArguments e, CancellationToken ct)
        {
            try
            {
                // A null Alarms throws here. The exception is caught below instead of reaching the
                // job pool.
                if (this.Alarms.Any())
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    this.Alarms.CheckAlarms(ct);
                    sw.Stop();
                    // Timing is logged only when there is at least one alarm. An empty alarm list
                    // produces no log line.
                    Traza(String.Format("AlarmsChecker took {0} ms.", sw.ElapsedMilliseconds), LogType.EVENT);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are written out and swallowed, so one failed alarm pass does not end
                // the checker job.
                Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// Operation to do for AlarmChecker
        /// </summary>
        /// <param name="e">Job arguments</param>
        public virtual void AlarmCheckerThread(JobPool.JobArguments e)
        {
        }

        /// <summary>
        /// Stops reading, writing and alarm threads
        /// </summary>
        protected void StopThreads()
        {
            // This only sets the volatile flag that the worker loops read. It does not wait for
            // the threads to finish their current pass.
            _stopThreads = true;
            Logs.CurrentLog.AddNew(AOTResource.MESSAGE_COMMUNICATION_THREADS_STOP, LogType.OPERATION_RESULT);
        }

        /// <summary>
        /// Restarts reading, writing and alarm threads
        /// </summary>
        protected void StartThreads()
        {
            _stopThreads = false;
            Logs.CurrentLog.AddNew(AOTResource.MESSAGE_COMMUNICATION_THREADS_START, LogType.OPERATION_RESULT);
        }

        /// <summary>
        /// Stop any reading, writing and alarm threads. If they are stopped, start them again.
        /// </summary>
        public void ChangeThreadsState()
        {
            // This toggles on the flag alone. Calling it twice restores the original state.
            if (_stopThreads)
            {
                StartThreads();
            }
            else
            {
                StopThreads();
            }
        }

        /// <summary>
        /// Executes the next step.
        /// When doing any changes, update child classes, if necessary
        /// </summary>
        public virtual void ExecuteNextStep()
        {
        }

        #region Errors & information

        /// <summary>
        /// Save the exception in the log file
        /// </summary>
        /// <param name="e">Exception</param>
        public void Traza(Exception e)
        {
            Logs.CurrentLog.AddNewError(e, this.module_name);
        }

        /// <summary>
        /// Saves a message with information or an exception into the log file
        /// </summary>
        /// <param name="txt">Informative text</param>
        /// <param name="tipo">Message type</param>
        public void Traza(string txt, LogType tipo = LogType.EVENT)
        {
            // The module name is left-aligned and padded to 6 characters, and the text to at least
            // 8. For example, module "HY" with text "ok" gives "HY     ok      ".
            Logs.CurrentLog.AddNew(String.Format("{0,-6} {1,-8}", this.module_name, txt), tipo);
        }

        #endregion

        #endregion

        #region Parent methods

        /// <summary>
        /// Shows the communication panel/gadget, depending
        /// on each module
        /// </summary>
        public virtual void MakeVisible()
        {
        }

        /// <summary>
        /// Changes speed multiplier
        /// </summary>
        /// <param name="speed">New speed multiplier</param>
        public virtual void SetSpeed(double speed)
        {
            // The value is stored as given. No range check is made, so zero or negative speeds
            // pass through.
            SimulationSpeedMultipler = speed;

            Logs.CurrentLog.ApplicationStatus.ShowSpeed(speed);
        }

        /// <summary>
        /// Start the integrator. Read the variables as well, if required
        /// </summary>
        /// <param name="read">If true, reads all variables from Comm module</param>
        public virtual void StartIntegrator(bool read)
        {
            Logs.CurrentLog.ApplicationStatus.StartIntegrator();

            // Only the flag and the status display change here. Derived classes do the actual
            // starting.
            _integratorRunning = true;
        }

        /// <summary>
        /// True if its is running
        /// </summary>
        public virtual bool IsIntegratorRunning { get { return true; } }

        /// <summary>
        /// Starts the integrator
        /// </summary>
        public virtual void StartIntegrator()
        {
            Logs.CurrentLog.ApplicationStatus.StartIntegrator();

            _integratorRunning = true;
        }

        /// <summary>
        /// Stops integrator
        /// </summary>
        public virtual void StopIntegrator()
        {
            Logs.CurrentLog.ApplicationStatus.StopIntegrator();

            _integratorRunning = false;
        }

        /// <summary>
        /// Stop the integrator. If already stopped, start it.
        /// </summary>
        public void ChangeIntegratorState()
        {
            // The field is refreshed from IsIntegratorRunning before deciding. The base property
            // always returns true, so without an override this always stops the integrator.
            _integratorRunning = IsIntegratorRunning;

            if (_integratorRunning)
            {
                StopIntegrator();
            }
            else
            {
                StartIntegrator();
            }
        }

        /// <summary>
        /// Save the current state of the variables into a file called Name_SnapshotID.snapshot
        /// <br /> Eg: Default_18.snapshot
        /// </summary>
        /// <param name="path">Directory where the snapshot will be stored</param>
        /// <param name="name">Name of the simulation</param>
        /// <param name="snapshotID">Snapshot count. Indicates if it is Manual or Automatic</param>
        /// <returns>True on success</returns>
        public bool SaveSnapshot(string path, string name, int snapshotID)
        {
            // Use the manual snapshot directory if no path is provided
            return SaveSnapshot(string.IsNullOrEmpty(path) ? SnapshotPath_Manual : path, name, snapshotID.ToString());
        }

        /// <summary>
        /// Save the current state of the variables into a file called Name_SnapshotID.snapshot
        /// <br/>Eg: Default_18.snapshot
        /// </summary>
        /// <param name="path">Directory where the snapshot will be stored</param>
        /// <param name="name">Name of the simulation</param>
        /// <param name="snapshotID">The snapshot id.</param>
        /// <returns>
        /// True on success
        /// </returns>
        public virtual bool SaveSnapshot(string path, string name, string snapshotID)
        {
            // The base version only ensures the directory exists and reports success. Derived
            // classes write the actual file.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return true;
        }

        /// <summary>
        /// Generates a new snapshot path for the connection type and identifier provided
        /// </summary>
        /// <param name="type">Connection type</param>
        /// <param name="identifier">
        /// ID of the tab (or the project/case name)
        /// </param>
        /// <returns>
        /// Path to use as path. Snapshot folder will be there
        /// </returns>
        public static string generateNewSnapshotPath(ConnectionTypes type, string identifier)
        {
            // An empty or null identifier falls back to "unknown", so Path.Combine always receives
            // a name.
            if (string.IsNullOrEmpty(identifier))
            {
                identifier = "unknown";
            }

            // Depending on connection type, use one folder or the other
            string snapshotPath;
            // The folder is chosen only by connection type. HYSYS has one root, and every other
            // type shares the other.
            if (type == ConnectionTypes.Hysys)
            {
                snapshotPath = ApplicationSessionInformation.HysysSnapshotsFolderPath;
            }
            else
            {
                snapshotPath = ApplicationSessionInformation.APDynamicsSnapshotsFolderPath;
            }

            // Calculate new path for the new simulation segment
            string newSnapshotPath = Path.Combine(snapshotPath, identifier);
            // Candidates are tried in order: identifier, then identifier-1, identifier-2 and so
            // on. The first name for which Directory.Exists is false is returned.
            int incremental = 1;
            while (System.IO.Directory.Exists(newSnapshotPath))
            {
                newSnapshotPath = Path.Combine(snapshotPath, String.Format("{0}-{1}", identifier, incremental));
                incremental++;
            }
            return newSnapshotPath;
        }

        /// <summary>
        /// Delete snapshot. Check if it is current snapshot
        /// </summary>
        public virtual void DeleteSnapshot()
        {
        }

        /// <summary>
        /// Reset the case
        /// </summary>
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Loads and shows the snapshot for the path and name provided
        /// </summary>
        /// <param name="path">Where the snapshot to load is located</param>
        public virtual void LoadSnapshot(string path)
        {
        }

        internal string LoadSnapshot_FindRightFile(string path, string extension)
        {
            // The path is split on "@@". The last segment is replaced by Name plus the extension.
            // For example, "A@@B@@C" becomes "A@@B@@Name.ext" and "A@@B" becomes "A@@Name.ext".
            string sep = "@@";
            // A missing separator, path or extension yields null rather than the original path.
            if (String.IsNullOrEmpty(path) || String.IsNullOrEmpty(extension) || path.IndexOf(sep) == -1)
            {
                return null;
            }

            string[] pth = path.Split(new string[] { sep }, StringSplitOptions.None);
            if (pth.Length == 3)
            {
                return string.Format("{0}{1}{2}{3}{4}.{5}", pth[0], sep, pth[1], sep, this.Name, extension);
            }
            if (pth.Length == 2)
            {
                return string.Format("{0}{1}{2}.{3}", pth[0], sep, this.Name, extension);
            }
            // Four or more segments are returned unchanged, with no extension added.
            return path;
        }

        /// <summary>
        /// Observes if any changes are made to Issues and updates HasIssues accordingly
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        private void Issues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This is recomputed on every change, including Reset from Clear. HasIssues' own
            // setter raises OnChange only when the value flips.
            this.HasIssues = (Issues.Count > 0);
        }
        #endregion

        #region Disposable
        /// <summary>
        /// Close any connections. 
        /// Release any resources. 
        /// Suspend any threads.
        /// </summary>
        public override void Dispose()
        {
            // Save Actions
            if ((this.ActionLogs != null) && (!this.ActionLogs.IsNull))
            {
                // Actions are saved before the project is disposed and before Name-related state
                // is cleared, because the file name uses Name.
                this.ActionLogs.Save(this.Name);
                this.ActionLogs.Dispose();
            }

            // Finish project
            if (_Project != null)
            {
                _Project.Dispose();
            }
            // This is nulled even when it was already null, so a second Dispose skips this block.
            _Project = null;

            // Save historical data
            if (this.HistoricalDataManager != null)
            {
                // The historical data manager is disposed but not nulled. A second Dispose call
                // would reach it again.
                this.HistoricalDataManager.Dispose();
            }

            // Stop worker/task manager
            if (worker != null)
            {
                // The worker is disposed but not nulled, so a repeated Dispose calls it again.
                worker.Dispose();
            }

            // Clear variables
            if (_Variables != null)
            {
                _Variables.Clear();
                // The backing field is cleared directly, so no OnChange("Variables") is raised.
                // Bound views are not notified.
                _Variables = null;
            }
            
            // Clear Issues
            if (_Issues != null)
            {
                _Issues.Clear();
                // Issues is cleared first, which fires Issues_CollectionChanged and sets HasIssues
                // to false before the reference is dropped.
                _Issues = null;
            }
        }
        #endregion

        private enum ComType
        {
            Hysys,
            OPC,
            Simit,
            JSSIM,
            DeltaV
        }
    }
}
