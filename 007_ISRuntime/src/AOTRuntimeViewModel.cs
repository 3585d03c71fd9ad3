/*
 * Loads a runtime project from a zip on a pool thread and builds the communication link it needs:
 * either one link, or a CommunicationManager with several member links for a synchro project. The
 * loaded objects are then exposed through RunCommand, a string-keyed dispatcher. Every command is
 * first checked by the current IAOTState through CanRunCommand, and ChangeState swaps that state
 * object. The load path is this: InitializeProject creates a ProjectRuntime and enters
 * LoadingState, RuntimeTabOpen queues RuntimeTabLoad, and RuntimeTabLoad fills Nodes, Coms and
 * Projects. It then marshals LoadFinished onto the dispatcher, which publishes LoadFinishedParams
 * and moves to LoadedState or LoadFailState. Two one-second timers count run time and publish it
 * as status text.
 */
using IS.Communication;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;
using IS.Core;
using IS.Helper;
using Infragistics;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Microsoft.Practices.Composite.Events;
using Unity;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using static IS.Helper.HistoryObj;
using System.Xml;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Timer = System.Timers.Timer;

namespace IS.Runtime
{
    /// <summary>
    /// View model for one runtime tab. Callers mostly drive it by command name through RunCommand
    /// and read its objects through GetDataObject. Results come back by filling the parameter
    /// object that was passed in, not through a return value.
    /// </summary>
    public class AOTRuntimeViewModel : AOTBasicViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Each tick publishes the running-time status text, but only while _runningtimer is
        /// enabled. The UpdateStatusText command starts and stops this timer, and Close stops it.
        /// </summary>
        private Timer _updatetimer;
        /// <summary>
        /// Each tick adds one second to _timerunning. CommunicationStartIntegrator starts it, and
        /// CommunicationStopIntegrator and Close stop it. Stopping does not reset the count, so a
        /// later start continues from the previous total.
        /// </summary>
        private Timer _runningtimer;
        /// <summary>
        /// The tick handler writes _timerunning directly, so per-second increments raise no
        /// PropertyChanged. Only assignments through this property notify listeners.
        /// </summary>
        public TimeSpan Timerunning { get { return _timerunning; } set { _timerunning = value; OnPropertyChanged("Timerunning"); } }
        private TimeSpan _timerunning;

        /// <summary>
        /// InitializeProject replaces this with a fresh ProjectRuntime before a load. LoadFinish
        /// assigns the loaded project back after a successful load.
        /// </summary>
        public Project Project { get { return _project; } set { _project = value; OnPropertyChanged("Project"); } }
        /// <summary>
        /// NewProject sets this to false, OPEN sets it to true, and the IsTestProjectMode command
        /// sets it from a boxed bool.
        /// </summary>
        public bool IsTestProjectMode { get; set; }
        /// <summary>
        /// Non-null once a synchro project has loaded, or after SetDataObject("Synchro"). Several
        /// commands (StartIntegrator, SaveSnapShot, LoadSnapShot, StartSequence, GetVariableValues,
        /// SetVariableValue) prefer it over Communication when it is set.
        /// </summary>
        public CommunicationManager Synchro { get { return _synchro; } set { _synchro = value; OnPropertyChanged("Synchro"); } }
        /// <summary>
        /// For a single-link project this is that link. For a synchro project LoadFinish sets it to
        /// the manager's MasterCommunication.
        /// </summary>
        public CommunicationBase Communication { get { return _communication; } set { _communication = value; OnPropertyChanged("Communication"); } }

        /// <summary>
        /// Child projects, one per synchro entry, loaded by LoadSynchro. RuntimeTabLoad replaces
        /// the list at the start of every load. GetBackgroundImage uses it to find a project by its
        /// zip file name.
        /// </summary>
        private List<Project> Projects = null;
        /// <summary>
        /// XML nodes returned by Project.LoadFromZip. A normal project holds its single node here;
        /// a synchro project holds one node per child. Close detaches each node from its parent
        /// node and then clears the list.
        /// </summary>
        private List<XmlNode> Nodes = null;
        /// <summary>
        /// The links handed to LoadFinished: the single link for a normal project, or every member
        /// of the manager for a synchro project.
        /// </summary>
        private List<CommunicationBase> Coms = null;

        /// <summary>
        /// Lock object for the state check at the top of RunCommand and for the check-and-switch in
        /// LoadSnapShot.
        /// </summary>
        public string _cmdrunlock = "Lock";
        /// <summary>
        /// Taken as a write lock in SetTagValue around finding a variable and setting its value.
        /// </summary>
        private System.Threading.ReaderWriterLockSlim _rwLockSlim = new System.Threading.ReaderWriterLockSlim();

        /// <summary>
        /// At most one sequencer exists at a time. CreateNewSequence and StartSequence call
        /// DestroySequence before assigning a new one, and the Finished handler clears it.
        /// </summary>
        private Sequencer _Sequencer = null;
        private Project _project;
        private CommunicationManager _synchro;
        private CommunicationBase _communication;

        /// <summary>
        /// The current state object. It decides through CanRunCommand which commands may run, and
        /// it answers GetState for GetCurrentState and GetProjectState.
        /// </summary>
        private IAOTState State
        {
            get
            {
                return _state;
            }

            set
            {
                _state = value;
            }
        }

        /// <summary>
        /// Runs the base ChangeState with the name, then swaps State for the five names listed. Any
        /// other name still reaches the base method but leaves State unchanged. Callers must pass
        /// the exact strings, including the spelling "SnapshotLoaddingState".
        /// </summary>
        public override void ChangeState(string state)
        {
            lock (this)
            {
                base.ChangeState(state);
                switch (state)
                {
                    case "LoadedState":
                        State = new AOTRuntimeLoadedState();
                        break;
                    case "RunningState":
                        State = new AOTRuntimeRunningState();
                        break;
                    case "SnapshotLoaddingState":
                        State = new AOTSnapshotLoaddingState();
                        break;
                    case "LoadFailState":
                        State = new AOTRuntimeLoadFailState();
                        break;
                    case "LoadingState":
                        State = new AOTRuntimeLoadingState();
                        break;
                }
            }
        }

        /// <summary>
        /// Mirrors Communication.MakeSnapshots. Communication_PropertyChanged updates it when one
        /// of the two link types it checks reports the snapshot property change.
        /// </summary>
        public bool MenuMakeSnapshot { get { return _menuMakeSnapshot; } set { _menuMakeSnapshot = value; OnPropertyChanged("MenuMakeSnapshot"); } }
        private bool _menuMakeSnapshot;

        /// <summary>
        /// After a successful load this holds [loadSucc, Nodes, Coms]; after a failed load it is an
        /// empty list. Listeners react to the change notification, so RuntimeTabLoadActivate
        /// assigns a copy to raise it again with a new reference.
        /// </summary>
        public List<object> LoadFinishedParams { get { return _LoadFinishedParams; } set { _LoadFinishedParams = value; OnPropertyChanged("LoadFinishedParams"); } }
        private List<object> _LoadFinishedParams = null;

        /// <summary>
        /// Set false by _Sequencer_Finished when a sequence ends.
        /// </summary>
        public bool ShowSequencerToolbar { get { return _showSequencerToolbar; } set { _showSequencerToolbar = value; OnPropertyChanged("ShowSequencerToolbar"); } }
        private bool _showSequencerToolbar = false;

        #region Constructor

        /// <summary>
        /// Starting state before any load. Which commands work before InitializeProject depends on
        /// this object's CanRunCommand.
        /// </summary>
        private IAOTState _state = new AOTRuntimeOriginalState();

        /// <summary>
        /// Both timers are created here with a 1000 ms interval but are not started. They only run
        /// after the commands that start them.
        /// </summary>
        public AOTRuntimeViewModel(IUnityContainer container, IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
            UnityContainer = container;
            Type = "AOTRuntimeViewModel";

            _updatetimer = new Timer(1000);
            _updatetimer.Elapsed += _timer_Elapsed;

            _runningtimer = new Timer(1000);
            _runningtimer.Elapsed += _runningtimer_Elapsed;
        }

        /// <summary>
        /// Runs on a timer thread once per second. For example, 90 ticks make Timerunning 00:01:30.
        /// </summary>
        private void _runningtimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timerunning += new TimeSpan(0, 0, 1);
        }

        /// <summary>
        /// Publishes the resource text, ": " and TimeSpan.ToString, for example "&lt;running
        /// text&gt;: 00:01:30". Nothing is published while the integrator clock is stopped, so the
        /// status bar keeps whatever was last sent.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_runningtimer.Enabled)
            {
                var time = _timerunning.ToString();
                EventAggregator.GetEvent<AOTUpdateStatusTextEvent>()
                .Publish(new AOTUpdateStatusTextEventArgs()
                {
                    Text = AOTResource.TextStatusRuning + ": " + time
                });
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name. Every property setter in this class calls
        /// it.
        /// </summary>
        public void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Looks up an object by name. Any unknown name returns Project, and "Projects" returns the
        /// child list, which is still null before the first load. "HistoryType" always returns
        /// HistoryType.Runtime.
        /// </summary>
        public override object GetDataObject(string name)
        {
            switch (name)
            {
                case "Project":
                    return Project;
                case "Communication":
                    return Communication;
                case "Synchro":
                    return Synchro;
                case "Projects":
                    return Projects;
                case "HistoryType":
                    return HistoryType.Runtime;
                default:
                    return Project;
            }
        }

        /// <summary>
        /// Stores an object by name. The data is cast with as, so a value of the wrong type stores
        /// null. The Synchro case sets Parent on the result, so it needs a real
        /// CommunicationManager. Unknown names store into Project.
        /// </summary>
        public override void SetDataObject(string name, object data)
        {
            switch (name)
            {
                case "Project":
                    Project = data as Project;
                    break;
                case "Communication":
                    Communication = data as CommunicationBase;
                    break;
                case "Synchro":
                    Synchro = data as CommunicationManager;
                    Synchro.Parent = this;
                    break;
                default:
                    Project = data as Project;
                    break;
            }
        }

        /// <summary>
        /// Reacts only when Communication is one of the two link types tested below. Other links
        /// never update MenuMakeSnapshot through this handler.
        /// </summary>
        private void Communication_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Communication is CommunicationHysys || Communication is CommunicationAPDynamics)
            {
                if (e.PropertyName == "MakeHysysSnapshots")
                {
                    //Синхронизация с настроками в проекте
                    this.MenuMakeSnapshot = Communication.MakeSnapshots;
                }
            }
        }

        /// <summary>
        /// Central command dispatcher. The current State must approve the command: a non-empty
        /// message from CanRunCommand is logged as an error and the command is dropped. Names not
        /// listed do nothing. Many cases return data by filling Results or Result on the argument
        /// object.
        /// </summary>
        public override void RunCommand(string commandname, object args)
        {
            string message = null;
            // The check runs under _cmdrunlock, but the command itself runs outside the lock. Only
            // LoadSnapShot repeats its check and switches state inside the lock.
            lock (_cmdrunlock)
            {
                message = State.CanRunCommand(commandname, args);
                if (!string.IsNullOrEmpty(message))
                {
                    Logs.CurrentLog.AddNew(message, Helper.LogType.Error);
                    return;
                }
            }

            switch (commandname)
            {
                case "InitializeProject":
                    // Any args that is not a boxed bool counts as false.
                    bool simulate = args as bool? ?? false;
                    ProjectRuntime proj = new ProjectRuntime();
                    Project = proj;
                    Project.Globals.Simulate = simulate;
                    // Only marks the load as started. The zip is read later, when RuntimeTabOpen
                    // queues RuntimeTabLoad for this new Project.
                    ChangeState("LoadingState");
                    break;
                case "Close":
                    // When a manager exists it is disposed, and Communication is disposed only
                    // when there is no manager. For a synchro project Communication is the
                    // manager's master link.
                    if (Synchro != null)
                    {
                        Synchro.Parent = null;
                        Synchro.Dispose();
                    }
                    else if (Communication != null)
                    {
                        Communication.Dispose();
                    }

                    if (Projects != null)
                    {
                        Projects.Clear();
                    }
                    if (Nodes != null)
                    {
                        // Removes each loaded node from its parent node, then empties the list so
                        // GetXmlData and GetProjectsXML return nothing afterwards.
                        foreach (var node in Nodes)
                        {
                            if (node != null)
                            {
                                node.ParentNode.RemoveChild(node);
                            }
                        }
                        Nodes.Clear();
                    }

                    // Detaches this view model from its parent's children before clearing Parent.
                    if (Parent != null && Parent.Children != null)
                    {
                        Parent.Children.Remove(this);
                    }

                    Parent = null;
                    // Stops both timers and publishes an empty status text so the running clock
                    // disappears.
                    _runningtimer.Stop();
                    _updatetimer.Stop();
                    this.EventAggregator.GetEvent<AOTUpdateStatusTextEvent>().Publish(new AOTUpdateStatusTextEventArgs() { Text = string.Empty });
                    break;
                case "GetFileLocation":
                    var parametersLocation = args as CommandComplexParameter;
                    if (parametersLocation != null && this.Project != null)
                    {
                        // Adds the zip path the project was loaded from. Nothing is added when
                        // there is no project or the argument is not a CommandComplexParameter.
                        parametersLocation.Results.Add(this.Project.OriginalZipPath);
                    }
                    break;
                case "ChangeIntegratorState":
                    if (Communication != null)
                    {
                        Communication.ChangeIntegratorState();
                    }
                    break;
                // The single-link start: it starts the integrator, enters RunningState and starts
                // the running clock. The manager variant StartIntegrator does not start the clock.
                case "CommunicationStartIntegrator":
                    if (Communication != null)
                    {
                        Communication.StartIntegrator();
                        ChangeState("RunningState");
                        _runningtimer.Start();
                    }
                    break;
                case "CommunicationStopIntegrator":
                    // Stops the clock and clears the status text before returning to LoadedState.
                    // Nothing happens when there is no Communication.
                    if (Communication != null)
                    {
                        Communication.StopIntegrator();
                        _runningtimer.Stop();
                        this.EventAggregator.GetEvent<AOTUpdateStatusTextEvent>().Publish(new AOTUpdateStatusTextEventArgs() { Text = string.Empty });
                        ChangeState("LoadedState");
                    }
                    break;
                case "SynchroChangeIntegratorState":
                    if (Synchro != null)
                    {
                        Synchro.ChangeIntegratorState();
                    }
                    break;
                case "ChangeThreadsState":
                    if (Communication != null)
                    {
                        Communication.ChangeThreadsState();
                    }
                    break;
                // Manager variant. It enters RunningState but leaves both timers alone.
                case "StartIntegrator":
                    if (Synchro != null)
                    {
                        Synchro.StartIntegrator();
                        ChangeState("RunningState");
                    }
                    break;
                case "StopIntegrator":
                    if (Synchro != null)
                    {
                        Synchro.StopIntegrator();
                        ChangeState("LoadedState");
                    }
                    break;
                // args must be a boxed double; a boxed int fails the unboxing cast.
                case "SetSpeed":
                    if (Communication != null)
                    {
                        Communication.SetSpeed((double)args);
                    }
                    break;
                case "SynchroSetSpeed":
                    if (Synchro != null)
                    {
                        Synchro.SetSpeed((double)args);
                    }
                    break;
                // Each call adds one more handler to Communication.PropertyChanged, so
                // Communication_PropertyChanged runs once per subscription for every change.
                case "CommunicationPropertyChanged":
                    if (Communication != null)
                    {
                        Communication.PropertyChanged += Communication_PropertyChanged;
                    }
                    break;

                case "IsTestProjectMode":
                    // args must be a boxed bool; the unboxing cast fails on anything else.
                    this.IsTestProjectMode = (bool)args;
                    break;

                case "IsIntegratorRunning":
                    var integratorRunningParams = args as CommandComplexParameter;
                    if (integratorRunningParams != null && this.Communication != null)
                    {
                        // Adds the link's _integratorRunning field to Results. Nothing is added
                        // without a Communication.
                        integratorRunningParams.Results.Add(this.Communication._integratorRunning);
                    }
                    break;
                case "RuntimeTabOpen":
                    RuntimeTabOpen(args);
                    break;
                // A re-activated tab rebuilds from the loaded result, published again as a new list.
                case "RuntimeTabLoadActivate":
                    LoadFinishedParams = LoadFinishedParams == null ? null : new List<object>(LoadFinishedParams);
                    break;

                // args must be a CommandGeneralParameter. A null Parameter stops the status-text
                // timer, and any other value starts it.
                case "UpdateStatusText":
                    if ((args as CommandGeneralParameter).Parameter == null)
                    {
                        _updatetimer.Stop();
                    }
                    else
                    {
                        _updatetimer.Start();
                    }

                    break;

                // Adds one OuterXml string per loaded node. This reads Nodes directly, so it
                // expects a load to have run first.
                case "GetXmlData":
                    var commandGetXmlDataParams = args as CommandComplexParameter;
                    foreach (XmlNode node in Nodes)
                    {
                        commandGetXmlDataParams.Results.Add(node.OuterXml);
                    }
                    break;

                // args is a list [path, optional simulate flag]. For example, [path, true] runs
                // InitializeProject(true), clears test mode and queues the load of path. An empty
                // list or a null first item returns without any effect.
                case "NewProject":
                    var loadLocalFileParams = args as List<object>;
                    if (loadLocalFileParams == null || loadLocalFileParams.Count < 1)
                    {
                        return;
                    }
                    if (loadLocalFileParams.First() == null)
                    {
                        return;
                    }

                    var path = loadLocalFileParams.First().ToString();
                    bool simulateProject = false;
                    if (loadLocalFileParams.Count > 1)
                    {
                        // A second item that is not a bool leaves simulateProject false.
                        bool? _simulate = loadLocalFileParams[1] as bool?;
                        if (_simulate != null)
                            simulateProject = _simulate.Value;
                    }

                    // Goes back through RunCommand, so InitializeProject gets its own state check.
                    this.RunCommand("InitializeProject", simulateProject);
                    this.IsTestProjectMode = false;
                    var commandRuntimeTabOpenParams = new CommandComplexParameter();
                    commandRuntimeTabOpenParams.Parameters.Add(path);
                    this.RuntimeTabOpen(commandRuntimeTabOpenParams);
                    break;

                // args must be a list of exactly two items. Only the first item, the path, is
                // read; the project is created with simulate false and marked as test mode.
                case "OPEN":

                    if (args == null)
                    {
                        return;
                    }
                    var writeAndLoadFileParams = args as List<object>;

                    if (writeAndLoadFileParams == null || writeAndLoadFileParams.Count != 2)
                        return;

                    var writeAndLoadPath = writeAndLoadFileParams[0] as string;
                    this.RunCommand("InitializeProject", false);
                    this.IsTestProjectMode = true;
                    CommandComplexParameter loadTempParams = new CommandComplexParameter();
                    loadTempParams.Parameters.Add(writeAndLoadPath);
                    this.RuntimeTabOpen(loadTempParams);
                    break;

                // Sets Result to the file name of the source zip, extension included, for example
                // "plant.zip" from a full path ending in it. Result is left untouched when there
                // is no project or path.
                case "GetFileName":
                    var getFileNameParams = args as CommandGeneralParameter;
                    if (this.Project != null && !string.IsNullOrEmpty(this.Project.OriginalZipPath))
                    {
                        FileInfo fi = new FileInfo(this.Project.OriginalZipPath);
                        getFileNameParams.Result = fi.Name;
                    }
                    break;

                case "PauseOrResumeSequencer":
                    if (_Sequencer == null)
                        return;
                    // true pauses and false resumes. Any value that is not a bool is ignored, and
                    // the command returns at once when no sequencer exists.
                    var pauseOrResume = args as bool? ?? null;
                    if (pauseOrResume != null)
                    {
                        if (pauseOrResume.Value)
                            _Sequencer.Pause();
                        else
                            _Sequencer.Resume();
                    }
                    break;

                case "DestroySequence":
                    DestroySequence();
                    break;

                // args is serialized ActionLogVariables. The sequencer always uses the single
                // Communication, even when a Synchro is loaded. Any earlier _Sequencer is unhooked
                // and disposed before it is replaced.
                case "CreateNewSequence":
                    {
                        DestroySequence();
                        ActionLogVariables variables = ActionLogVariables.Deserialize(args.ToString());
                        _Sequencer = new Sequencer(Communication, variables);
                        // Finished clears the sequencer and hides the toolbar through
                        // _Sequencer_Finished.
                        _Sequencer.Finished += _Sequencer_Finished;
                        _Sequencer.Start();
                        break;
                    }


                // When a Synchro exists, the sequence runs through the manager, otherwise through
                // the single link. Any earlier _Sequencer is unhooked and disposed before it is
                // replaced.
                case "StartSequence":
                    {
                        string sequencePath = args.ToString();
                        DestroySequence();

                        if (Synchro != null)
                        {
                            _Sequencer = new Sequencer(Synchro, sequencePath);
                        }
                        else
                        {
                            _Sequencer = new Sequencer(Communication, sequencePath);
                        }
                        _Sequencer.Finished += _Sequencer_Finished;
                        _Sequencer.Start();
                        break;
                    }

                // Parameters are [file name, comment, id text]. The manager receives the id as
                // text. A single link needs an integer: "12" becomes 12, while "abc" logs "id is
                // not number." and adds false. With fewer than three parameters nothing is added
                // to Results.
                case "SaveSnapShot":
                    var saveSnapshotParams = args as CommandComplexParameter;
                    if (saveSnapshotParams == null || saveSnapshotParams.Parameters.Count < 3)
                        return;

                    var filename = saveSnapshotParams.Parameters[0].ToString();
                    var comment = saveSnapshotParams.Parameters[1].ToString();
                    var idstr = saveSnapshotParams.Parameters[2].ToString();

                    var synchro = GetDataObject("Synchro") as CommunicationManager;
                    if (synchro != null)
                    {
                        var result = synchro.SaveSnapshot(filename, comment, idstr);
                        saveSnapshotParams.Results.Add(result);
                    }
                    else
                        if (int.TryParse(idstr, out int id))
                    {
                        var communication = GetDataObject("Communication") as CommunicationBase;
                        if (communication != null)
                        {
                            saveSnapshotParams.Results.Add(communication.SaveSnapshot(filename, comment, id));
                        }
                        else
                        {
                            Logs.CurrentLog.AddNew("no Communication.", Helper.LogType.Error);
                            saveSnapshotParams.Results.Add(false);
                        }
                    }
                    else
                    {
                        Logs.CurrentLog.AddNew("id is not number.", Helper.LogType.Error);
                        saveSnapshotParams.Results.Add(false);
                    }
                    break;

                case "LoadSnapShot":

                    // The check is repeated, and the state switched, inside one lock, so two
                    // callers cannot both pass the check before either has entered
                    // SnapshotLoaddingState.
                    lock (_cmdrunlock)
                    {
                        message = State.CanRunCommand(commandname, args);
                        if (!string.IsNullOrEmpty(message))
                        {
                            Logs.CurrentLog.AddNew(message, Helper.LogType.Error);
                            return;
                        }
                        ChangeState("SnapshotLoaddingState");
                    }
                    {
                        var snapshotPath = args as string;

                        var snapshotSynchro = GetDataObject("Synchro") as CommunicationManager;
                        // With a manager only LoadSnapshot is called here. The single-link branch
                        // below also calls Reader with a fresh token and moves back to
                        // LoadedState.
                        if (snapshotSynchro != null)
                        {
                            snapshotSynchro.LoadSnapshot(snapshotPath);
                        }
                        else
                        {
                            var communication = GetDataObject("Communication") as CommunicationBase;
                            CancellationTokenSource ts = new CancellationTokenSource();
                            CancellationToken ct = ts.Token;
                            communication.LoadSnapshot(snapshotPath);
                            communication.Reader(null, ct);
                            ChangeState("LoadedState");
                        }
                    }
                    break;

                case "StartSnapShot":
                    var communicationStartSnapShot = GetDataObject("Communication") as CommunicationBase;
                    if (communicationStartSnapShot == null)
                        return;
                    // Toggles snapshot making on the current link: false becomes true and true
                    // becomes false. args is ignored.
                    communicationStartSnapShot.MakeSnapshots = !communicationStartSnapShot.MakeSnapshots;
                    break;

                case "EnableWatchDog":
                    // Toggles the project's watchdog flag and logs its new state as a hint. args
                    // is ignored.
                    Project.Globals.Watchdog = !Project.Globals.Watchdog;
                    if (Project.Globals.Watchdog)
                        Logs.CurrentLog.AddNew("Watchdog enabled.", Helper.LogType.Hint);
                    else
                        Logs.CurrentLog.AddNew("Watchdog disabled.", Helper.LogType.Hint);
                    break;

                case "EnableAlarm":

                    // The bool is stored as DisableAlarmSound, so true silences alarms. Any value
                    // that is not a bool leaves the setting unchanged.
                    var disableAlarm = args as bool?;
                    if (disableAlarm == null)
                        return;
                    Project.Globals.DisableAlarmSound = disableAlarm.Value;

                    break;

                case "AcknowledgeSelected":
                    var communicationAcknowledgeSelected = GetDataObject("Communication") as CommunicationBase;
                    if (communicationAcknowledgeSelected == null)
                        return;

                    // Acknowledges only alarms whose IsSelected flag is set, for example by
                    // SelectAlarms.
                    foreach (var alarm in communicationAcknowledgeSelected.Alarms.Where(a => a.IsSelected))
                    {
                        alarm.Status = AlarmStatuses.Acknowledged;
                    }
                    break;

                case "AcknowledgeAll":
                    var communicationAcknowledgeAll = GetDataObject("Communication") as CommunicationBase;
                    if (communicationAcknowledgeAll == null)
                        return;

                    // Acknowledges every alarm on the current link, selected or not.
                    foreach (var alarm in communicationAcknowledgeAll.Alarms)
                    {
                        alarm.Status = AlarmStatuses.Acknowledged;
                    }
                    break;

                case "GetHistoryList":

                    // Delegates to the historical-data view model registered under that name in
                    // the container, running InitializeFolder before the list is requested.
                    var aotHisWindowForPath = UnityContainer.Resolve<IAOTViewModel>("AOTHistoricalDataViewModel");
                    aotHisWindowForPath.RunCommand("InitializeFolder", null);
                    aotHisWindowForPath.RunCommand("GetHistoryList", args);

                    break;

                case "GetHistoryData":
                    // Forwards the same args to the historical-data view model.
                    var aotHisWindow = UnityContainer.Resolve<IAOTViewModel>("AOTHistoricalDataViewModel");
                    aotHisWindow.RunCommand("GetHistoryData", args);
                    break;

                case "GetPerformanceIndex":
                    if (args is CommandGeneralParameter parameter)
                    {
                        var comm = (this.GetDataObject("Communication") as CommunicationBase);
                        // Serializes the link's performance index values into a JSON array and
                        // sets it as Result.
                        var jToken = JArray.FromObject(comm.PerformanceIndexManager.Values.ToList());
                        parameter.Result = jToken;
                    }
                    break;

                case "GetAllAlarm":
                    if (args is CommandGeneralParameter parameter2)
                    {
                        var comm = (this.GetDataObject("Communication") as CommunicationBase);
                        // Serializes every alarm of the current link into a JSON array and sets it
                        // as Result.
                        var jToken = JArray.FromObject(comm.Alarms.ToList());
                        parameter2.Result = jToken;
                    }
                    break;

                // Parameter is a JSON array of objects that name an alarm by "ID" or "Name"; ID
                // wins when both are present. Matches only ever set IsSelected, never clear it.
                // Result lists selected alarm names joined by ";", gathered once per object.
                // Example: [{"ID":"3"},{"Name":"High"}] with alarm 3 named "A" gives "A;A;High;"
                // when neither was selected before.
                case "SelectAlarms":
                    if (args is CommandGeneralParameter parameter3 && parameter3.Parameter != null)
                    {
                        var builder = new StringBuilder();
                        var tokens = JArray.Parse(parameter3.Parameter.ToString());
                        foreach (JToken token in tokens)
                        {
                            if (token is JObject jsonObj)
                            {
                                var comm = (this.GetDataObject("Communication") as CommunicationBase);
                                foreach (var alarm in comm.Alarms.ToList())
                                {
                                    if (jsonObj.ContainsKey("ID"))
                                    {
                                        if (string.Equals(jsonObj["ID"].ToString(), alarm.ID.ToString()))
                                        {
                                            alarm.IsSelected = true;
                                        }
                                    }
                                    else if (jsonObj.ContainsKey("Name"))
                                    {
                                        if (string.Equals(jsonObj["Name"].ToString(), alarm.Name))
                                        {
                                            alarm.IsSelected = true;
                                        }
                                    }
                                    if (alarm.IsSelected)
                                    {
                                        builder.Append(alarm.Name);
                                        builder.Append(";");
                                    }
                                }
                            }
                        }
                        parameter3.Result = builder.ToString();
                    }
                    break;

                case "GetSnapshotsFromPath":
                    // Parameter is a folder path. Result is the list of snapshot file names found
                    // there, as built by GetFilesFromPath.
                    if (!(args is CommandGeneralParameter getSnapshotsFromPathParams))
                        return;
                    if (getSnapshotsFromPathParams.Parameter == null)
                        return;
                    var p = getSnapshotsFromPathParams.Parameter.ToString();
                    getSnapshotsFromPathParams.Result = GetFilesFromPath(false, p);
                    break;

                case "GetSequencersFromPath":
                    // Same as above, but it lists sequence files (.xml).
                    if (!(args is CommandGeneralParameter getSequencersFromPath))
                        return;
                    if (getSequencersFromPath.Parameter == null)
                        return;
                    var p1 = getSequencersFromPath.Parameter.ToString();
                    getSequencersFromPath.Result = GetFilesFromPath(true, p1);
                    break;

                case "UpdateState":
                    if (args == null)
                        return;
                    // Passes the text of args straight to ChangeState, so any of the state names
                    // switches the state directly without a CanRunCommand check of its own.
                    var state = args.ToString();
                    this.ChangeState(state);
                    break;

                case "GetCurrentState":
                    {
                        // Sets Result to the state object's GetState value. It returns silently
                        // without a CommandGeneralParameter.
                        var param = args as CommandGeneralParameter;
                        if (param == null || State == null)
                            return;
                        var result = this.State.GetState();
                        param.Result = result;
                        break;
                    }

                case "GetProjectsXML":
                    //Join list nodes to array 
                    CommandGeneralParameter commandGetProjectsXMLParams = args as CommandGeneralParameter;
                    JArray query = new JArray();
                    // Each node with non-empty InnerXml becomes a standalone document with an XML
                    // declaration and a Project root. Result is a JArray of these strings, empty
                    // when nothing is loaded.
                    if (Nodes != null && Nodes.Count > 0)
                    {
                        foreach (XmlNode node in Nodes)
                        {
                            if (node != null && !string.IsNullOrEmpty(node.InnerXml))
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.AppendLine(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
                                sb.AppendLine("<Project>");
                                sb.AppendLine(node.InnerXml);
                                sb.AppendLine("</Project>");
                                query.Add(sb.ToString());
                            }
                        }
                    }
                    if (commandGetProjectsXMLParams != null)
                    {
                        commandGetProjectsXMLParams.Result = query;
                    }
                    break;

                // Parameter is a string[] of tag IDs. With a Synchro, each tag takes its value
                // from the first member link that reports a non-empty one.
                case "GetVariableValues":
                    var getVariableValueParams = args as CommandGeneralParameter;
                    var tagIDs = getVariableValueParams.Parameter as string[];
                    var csGVVs = GetDataObject("Synchro") as CommunicationManager;
                    JArray jsonResult = new JArray();

                    if (csGVVs != null)
                    {
                        foreach (CommunicationBase cs in csGVVs)
                        {
                            if (cs == null)
                                continue;
                            var part = GetTagValueJarray(cs.Variables, tagIDs);
                            // Merges by position. Example with tags ["5","7"]: the first link
                            // knows only 5, giving [{5:v},{7:""}]. The second knows 7, so slot 1
                            // is empty and is replaced, giving [{5:v},{7:w}]. A link with null
                            // Variables returns an empty part and changes nothing.
                            for (int i = 0; i < part.Count; i++)
                            {
                                if (i >= jsonResult.Count)
                                    jsonResult.Add(part[i]);
                                else if (((JObject)jsonResult[i]).Properties().First().Value.ToString() == string.Empty)
                                    jsonResult[i] = part[i];
                            }
                        }
                    }
                    else
                    {
                        var cs = GetDataObject("Communication") as CommunicationBase;
                        if (cs != null)
                            jsonResult = GetTagValueJarray(cs.Variables, tagIDs);
                    }
                    if (getVariableValueParams != null)
                    {
                        getVariableValueParams.Result = jsonResult;
                    }
                    break;

                case "SetVariableValue":
                    // Parameters are [tag ID, value text]. Results gets one bool that says whether
                    // any link held the tag.
                    var setVariableValueParams = args as CommandComplexParameter;
                    string tagID = (setVariableValueParams.Parameters[0]) as string;
                    string tagValue = (setVariableValueParams.Parameters[1]) as string;
                    var csSVVs = GetDataObject("Synchro") as CommunicationManager;
                    bool seVaSucc = false;

                    if (csSVVs != null)
                    {
                        // Members are tried in order, and the loop stops at the first link that
                        // holds the tag, so only one link is written.
                        foreach (CommunicationBase cs in csSVVs)
                        {
                            if (cs != null)
                                seVaSucc = SetTagValue(cs.Variables, tagID, tagValue);
                            if (seVaSucc)
                                break;

                        }
                    }
                    else
                    {
                        var cs = GetDataObject("Communication") as CommunicationBase;
                        if (cs != null)
                            seVaSucc = SetTagValue(cs.Variables, tagID, tagValue);
                    }

                    if (setVariableValueParams != null)
                    {
                        setVariableValueParams.Results.Add(seVaSucc);
                    }
                    break;

                case "GetBackgroundImage":

                    // Parameters are [relative image path, project zip file name]. Results gets an
                    // open stream or null, and the caller owns the stream. With child projects and
                    // a name, the first existing zip whose file name matches (case ignored) is
                    // used. Otherwise the current Project's image folder is used.
                    var getBackgroundImageParams = args as CommandComplexParameter;
                    var imageSource = getBackgroundImageParams.Parameters[0] as string;
                    var projectName = getBackgroundImageParams.Parameters[1] as string;
                    Stream imageStream = null;

                    if (Projects != null && Projects.Count > 0 && !string.IsNullOrEmpty(projectName))
                    {
                        foreach (var project in Projects)
                        {
                            if (!string.IsNullOrEmpty(project.OriginalZipPath) && System.IO.File.Exists(project.OriginalZipPath))
                            {
                                var name = Path.GetFileName(project.OriginalZipPath);

                                if (projectName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    var projectFolder = new Uri(project.TempFolderImagesPath);
                                    Uri imageUri = new Uri(imageSource, UriKind.Relative);
                                    var filePath = new Uri(projectFolder, imageUri);
                                    // The resolved file is opened only if IsUnderFolder confirms
                                    // it lies inside the image folder and the file exists. A
                                    // failed open is swallowed and leaves the stream null.
                                    if (IsUnderFolder(projectFolder, filePath) && File.Exists(filePath.LocalPath))
                                    {
                                        try
                                        {
                                            imageStream = File.OpenRead(filePath.LocalPath);
                                            break;
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        var projectFolder = new Uri(Project.TempFolderImagesPath);
                        Uri imageUri = new Uri(imageSource, UriKind.Relative);
                        var filePath = new Uri(projectFolder, imageUri);
                        if (IsUnderFolder(projectFolder, filePath) && File.Exists(filePath.LocalPath))
                        {
                            try
                            {
                                imageStream = File.OpenRead(filePath.LocalPath);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    if (getBackgroundImageParams != null)
                    {
                        getBackgroundImageParams.Results.Add(imageStream);
                    }
                    break;

                case "GetProjectState":
                    var commandGetProjectState = args as CommandGeneralParameter;
                    if (commandGetProjectState != null && State != null)
                    {
                        commandGetProjectState.Result = this.State.GetState();
                    }
                    break;
            }
        }

        /// <summary>
        /// Resolves "." against the folder URI to get its directory and normalizes both paths with
        /// GetFullPath, so ".." segments collapse first. A trailing separator is added so a folder
        /// "img" does not match a file under "img2". The comparison ignores case, and any exception
        /// returns false.
        /// </summary>
        private static bool IsUnderFolder(Uri folderUri, Uri fileUri)
        {
            try
            {
                var basePath = Path.GetFullPath(new Uri(folderUri, ".").LocalPath);
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    basePath += Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(fileUri.LocalPath);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds one JSON object per requested ID, in request order: {id: value} when a variable's
        /// ID text equals it exactly, or {id: ""} otherwise. Null Variables gives an empty array.
        /// An exception, including a null tagIDs, ends the loop and returns what was built so far.
        /// </summary>
        private JArray GetTagValueJarray(Variables vs, string[] tagIDs)
        {
            var result = new JArray();

            try
            {
                if (vs != null)
                {
                    foreach (var tagID in tagIDs)
                    {
                        var tag = vs.Where(v => v.ID.ToString().Equals(tagID)).FirstOrDefault();
                        if (tag != null)
                        {
                            result.Add(new JObject(new JProperty(tagID, tag.Value)));
                        }
                        else
                        {
                            result.Add(new JObject(new JProperty(tagID, string.Empty)));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Sets the first variable whose ID text equals tagID and returns true. It returns false
        /// when Variables is null, no ID matches, or SetValue throws.
        /// </summary>
        private bool SetTagValue(Variables vs, string tagID, string tagValue)
        {
            try
            {
                if (vs != null)
                {
                    _rwLockSlim.EnterWriteLock();
                    var tag = vs.Where(v => v.ID.ToString().Equals(tagID)).FirstOrDefault();
                    if (tag != null)
                    {
                        tag.SetValue(tagValue);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The lock is released only when held, because the null Variables path never takes
                // it.
                if (_rwLockSlim.IsWriteLockHeld)
                    _rwLockSlim.ExitWriteLock();
            }
            return false;
        }

        /// <summary>
        /// Returns file names without folders. Sequence mode keeps ".xml", and snapshot mode keeps
        /// ".hsc", ".acmf" and ".dynf". Extensions are matched case-sensitively, so "Run.XML" is
        /// skipped. A missing folder yields a one-element list holding an error message, not an
        /// empty list.
        /// </summary>
        private List<string> GetFilesFromPath(bool isSequencer, string path)
        {
            var result = new List<string>();
            if (!Directory.Exists(path))
            {
                result.Add(string.Format("The directory '{0}' does not exist.", path));
                return result;
            }
            else
            {
                var paths = Directory.GetFiles(path);
                if (paths == null || paths.Length == 0)
                {
                    return result;
                }

                foreach (var name in paths)
                {
                    var fileName = string.Empty;
                    if (isSequencer)
                    {
                        if (name.EndsWith(".xml"))
                        {
                            fileName = Path.GetFileName(name);
                        }
                    }
                    else
                    {
                        if (name.EndsWith(".hsc") || name.EndsWith(".acmf") || name.EndsWith(".dynf"))
                        {
                            fileName = Path.GetFileName(name);
                        }
                    }
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        result.Add(fileName);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Expects a CommandComplexParameter with the zip path at Parameters[0]. The current
        /// Project, created by InitializeProject, and the path are queued to RuntimeTabLoad on the
        /// thread pool. Null args do nothing.
        /// </summary>
        private void RuntimeTabOpen(object args)
        {
            if (args != null)
            {
                var commandRuntimeTabOpenParams = args as CommandComplexParameter;
                var filePath = commandRuntimeTabOpenParams.Parameters[0].ToString();

                ThreadPool.QueueUserWorkItem(RuntimeTabLoad, new List<object>() { Project, filePath });
            }
        }

        /// <summary>
        /// Signature used to marshal LoadFinished through the dispatcher with the load results.
        /// </summary>
        delegate void LoadFinishedDelegate(ICommunication communication, ProjectRuntime project, List<XmlNode> Nodes, List<CommunicationBase> Coms);
        /// <summary>
        /// Runs on a pool thread. It loads the zip into the passed ProjectRuntime and builds a link
        /// for the project's type or connection type. It then binds each dynamic variable of trend
        /// and map curves to that link's variables, using the master link's variables for a
        /// manager. The finally block always hands the results to LoadFinished, even after an
        /// exception.
        /// </summary>
        private void RuntimeTabLoad(object status)
        {
            ICommunication communication = null;
            XmlNode node = null;
            ProjectRuntime project = null;
            // New lists replace the old ones, so lists handed out by an earlier LoadFinishedParams
            // keep their contents.
            Nodes = new List<XmlNode>();
            Coms = new List<CommunicationBase>();
            Projects = new List<Project>();
            List<object> param = (List<object>)status;
            project = (ProjectRuntime)param[0];
            string filepath = (string)param[1];

            try
            {
                // Fills project from the zip and returns its XML node. For a synchro project this
                // node is not added to Nodes.
                node = Project.LoadFromZip(filepath, project);

                if (project.ProjectType == ProjectTypes.Synchro)  //Synchro
                {
                    LoadSynchro(project, ref communication);
                }
                else  //normal project
                {
                    if (project.Globals.ConnectionType == ConnectionTypes.Hysys)  //Hysys direct connection
                    {
                        var hc = new CommunicationHysys(project, true);

                        // BuildUp injects container dependencies into the already constructed
                        // link.
                        UnityContainer.BuildUp(hc);
                        communication = hc;
                    }
                    else if (project.Globals.ConnectionType == ConnectionTypes.OPC)  //OPC client
                    {
                        // A server type other than the two tested leaves communication null. A
                        // null then goes into Coms, and LoadFinished takes its failure path.
                        if (project.Globals.OPCServerType == OPCServerTypes.OPCDA)
                        {
                            communication = new CommunicationOpc(project, true);
                        }
                        else if (project.Globals.OPCServerType == OPCServerTypes.OPCUA)
                        {
                            communication = new CommunicationOpcUA(project, true);
                        }
                    }
                    else if (project.Globals.ConnectionType == ConnectionTypes.OPCServer) //OPC Server
                    {
                        if (project.Globals.OPCServerType == OPCServerTypes.OPCDA)
                        {
                            communication = new CommunicationOPCServer(project, true);
                        }
                        else if (project.Globals.OPCServerType == OPCServerTypes.OPCUA)
                        {
                            communication = new CommunicationOPCUAServer(project, true);
                        }
                    }
                    else if (project.Globals.ConnectionType == ConnectionTypes.JSSim)  //JSSim Direct Connection
                    {
                        communication = new CommunicationJSSim(project);
                    }
                    else if (project.Globals.ConnectionType == ConnectionTypes.Simit)  //Simit Direct Connection
                    {
                        communication = new CommunicationSimit(project);
                    }
                    else if (project.Globals.ConnectionType == ConnectionTypes.PCXSim)  //PCXSim Direct Connection
                    {
                        communication = new CommunicationPCXSim(project);
                    }
                    else if (project.Globals.ConnectionType == ConnectionTypes.ABB)
                    {
                        communication = new CommunicationABB(project);
                    }
                    else if (project.Globals.ConnectionType == ConnectionTypes.DeltaV)
                    {
                        communication = new CommunicationDeltaV(project);
                    }
                    else if (project.Globals.ConnectionType == ConnectionTypes.ACM || project.Globals.ConnectionType == ConnectionTypes.AspenDynamics)
                    {
                        var ac = new CommunicationAPDynamics(project, true);

                        UnityContainer.BuildUp(ac);
                        communication = ac;
                    }
                    else if (project.Globals.ConnectionType == ConnectionTypes.External)
                    {
                        communication = new CommunicationExt(project);
                    }
                    else if (project.Globals.ConnectionType == ConnectionTypes.VMGSim)
                    {
                        communication = new CommunicationVMGSim(project, true);
                    }
                    else
                    {
                        // An unknown connection type ends up in the catch. LoadFinished then sees
                        // a null communication, logs an incorrect type and moves to
                        // LoadFailState.
                        throw new NotSupportedException();
                    }

                    if (communication != null)
                        communication.ViewModelID = this.DataId;

                    // Added with an as cast, so a link that is not a CommunicationBase is stored
                    // as null.
                    Coms.Add(communication as CommunicationBase);
                    Nodes.Add(node);
                }

                foreach (Curve curve in project.Trends)
                {
                    // Each trend curve is cast to TrendCurve, and only DynamicVariable points are
                    // bound.
                    foreach (IS.Core.Variable pt in (curve as TrendCurve).Variables)
                    {
                        if (pt is DynamicVariable)
                        {
                            if (communication is CommunicationManager)
                            {
                                ISCanvasShapeSetter.SetVariables(pt, (communication as CommunicationManager).MasterCommunication.Variables);
                            }
                            else
                            {
                                ISCanvasShapeSetter.SetVariables(pt, communication.Variables);
                            }
                        }
                    }
                }

                foreach (Curve curve in project.Maps)
                {
                    // Each map curve is cast to MapCurve, and its DynamicVariables are bound the
                    // same way as trends.
                    foreach (IS.Core.Variable pt in (curve as MapCurve).DynamicVariables)
                    {
                        if (pt is DynamicVariable)
                        {
                            if (communication is CommunicationManager)
                            {
                                ISCanvasShapeSetter.SetVariables(pt, (communication as CommunicationManager).MasterCommunication.Variables);
                            }
                            else
                            {
                                ISCanvasShapeSetter.SetVariables(pt, communication.Variables);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is only written out. communication may still be null or half built
                // when finally reports it.
                Injection.WriteLine(ex);
            }
            finally
            {
                // Invoke is synchronous at Background priority, so this pool thread waits until
                // LoadFinished has run on the UI thread. Without a dispatcher, LoadFinished runs
                // on this thread.
                var d = new LoadFinishedDelegate(LoadFinished);
                if (Helper.Base.Dispatcher != null)
                    Helper.Base.Dispatcher.Invoke(d, System.Windows.Threading.DispatcherPriority.Background, communication, project, Nodes, Coms);
                else
                    LoadFinished(communication, project, Nodes, Coms);
            }
        }

        /// <summary>
        /// Creates and initialises the manager, and marks each member as managed before adding it
        /// to Coms. Then each synchro entry's zip is loaded from the communications temp folder
        /// into its own ProjectRuntime, filling Nodes and Projects. communication is assigned
        /// before these loops, so the caller still receives the manager if a child load throws.
        /// </summary>
        private void LoadSynchro(ProjectRuntime project, ref ICommunication communication)
        {
            var c = new CommunicationManager(project);

            UnityContainer.BuildUp(c);
            c.Initialise(project, true);

            communication = c;

            foreach (CommunicationBase cs in communication as CommunicationManager)
            {
                cs.manager = true;
                Coms.Add(cs);
            }

            foreach (Synchro synchro in project.Synchros)
            {
                var path = Path.Combine(project.TempFolderCommunicationsPath, synchro.Path);
                ProjectRuntime child = new ProjectRuntime();
                Nodes.Add(Project.LoadFromZip(path, child, true));
                Projects.Add(child);
            }
        }

        /// <summary>
        /// Runs on the UI thread. A manager counts as loaded. A single link with _isLoadSuccess
        /// false, or any other type including null, publishes an empty list and enters
        /// LoadFailState. On success the first element is true for a manager and false for a single
        /// link, so it tells which kind loaded.
        /// </summary>
        private void LoadFinished(ICommunication communication, ProjectRuntime project, List<XmlNode> Nodes, List<CommunicationBase> Coms)
        {
            try
            {
                List<object> loadFinishedParams = new List<object>();

                bool loadSucc;
                if (communication is CommunicationManager)
                {
                    loadSucc = true;
                }
                else if (communication is CommunicationBase)
                {
                    loadSucc = false;
                    if (!(communication as CommunicationBase)._isLoadSuccess)
                    {
                        LoadFinishedParams = loadFinishedParams;
                        ChangeState("LoadFailState");
                        return;
                    }
                }
                else
                {
                    Logs.CurrentLog.AddNew("Communication type is incorrect.", Helper.LogType.Exception);
                    LoadFinishedParams = loadFinishedParams;
                    ChangeState("LoadFailState");
                    return;
                }
                loadFinishedParams.Add(loadSucc);
                loadFinishedParams.Add(Nodes);
                loadFinishedParams.Add(Coms);

                // LoadFinish runs before LoadFinishedParams is set, so Project, Communication and
                // Synchro are already in place when listeners react to the change.
                LoadFinish(communication, project);

                LoadFinishedParams = loadFinishedParams;
                ChangeState("LoadedState");
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// For a manager it sets Synchro, links it back to this view model, takes the master as
        /// Communication and starts OnlyRead(5000) on a task. For a single link it sets Project and
        /// Communication and calls Reader with a fresh token. A null link does nothing.
        /// </summary>
        private void LoadFinish(ICommunication communication, ProjectRuntime project)
        {
            try
            {
                if (communication == null)
                    return;
                CancellationTokenSource ts = new CancellationTokenSource();
                CancellationToken ct = ts.Token;

                if (communication is CommunicationManager)
                {
                    Synchro = communication as CommunicationManager;
                    Synchro.Parent = this;
                    Communication = Synchro.MasterCommunication;
                    Project = project;
                    //只运行read数据线程.
                    CancellationTokenSource _onlyRead = new CancellationTokenSource();
                    CancellationToken ct2 = _onlyRead.Token;
                    Task.Factory.StartNew(() =>
                    {
                        (communication as CommunicationManager).OnlyRead(5000);
                    }, ct2);
                }
                else if (communication is CommunicationBase)
                {
                    Project = project;
                    Communication = communication as CommunicationBase;
                    if (Communication != null)
                    {
                        Communication.Reader(null, ct);
                    }
                }
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// Unhooks Finished before Dispose, so the handler cannot run for this instance after it is
        /// disposed, then clears the field. Calling it with no sequencer does nothing.
        /// </summary>
        private void DestroySequence()
        {
            if (_Sequencer != null)
            {
                _Sequencer.Finished -= _Sequencer_Finished;
                _Sequencer.Dispose();
                _Sequencer = null;
            }
        }

        /// <summary>
        /// Raised by the sequencer when it ends. It disposes the sequencer and hides the sequencer
        /// toolbar.
        /// </summary>
        private void _Sequencer_Finished(object sender, EventArgs e)
        {
            DestroySequence();
            this.ShowSequencerToolbar = false;
        }
    }
}
