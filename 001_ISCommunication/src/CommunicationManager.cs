/*
 * Coordinates a set of simulator and server connections, one per synchro entry of a project, and
 * keeps same-named variables in step across them. Initialise checks the synchro files and builds
 * one CommunicationBase per entry. It then groups matching variables into VariableManager objects,
 * using the master connection's list as the reference. Once started, a background task repeats
 * ReadWrite: all connections read in parallel, Reader folds each group into one value, Writer and
 * Synchroniser queue values in Value_ToSave, then all connections write in parallel. The UI thread
 * and that loop share _integratorRunning, StopRequest and _stopThreads, and a stop is a request
 * the loop honours after one last cycle.
 */
using Microsoft.Practices.Composite.Events;
using Unity;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using StableInterfaces = AspenTech.AspenOperatorTraining.Localization;
using IS.Core;
using IS.Helper;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;

namespace IS.Communication
{
    /// <summary>
    /// Items are added in the order of Project.Synchros, so an item's index equals the index of its
    /// synchro entry; MasterCommunication relies on that.
    /// </summary>
    public class CommunicationManager : ThreadSafeCollection<CommunicationBase>, ICommunication, IDisposable
    {
        /// <summary>
        /// Dispose releases this job pool when it is set.
        /// </summary>
        protected JobPool worker;
        private Window modal;
        private string module_name;
        private bool AllWritesOk;

        internal int _readerCount = 0;
        internal int _writerCount = 0;
        internal int _synchroniserCount = 0;

        /// <summary>
        /// Set by StopThreads and cleared by StartThreads; volatile because Synchroniser and
        /// SynchronizeStream read it from the integrator task while the UI thread may change it.
        /// </summary>
        internal volatile bool _stopThreads = false;

        /// <summary>
        /// True from the moment StartIntegrator accepts a start until the loop in
        /// StartIntegrator_START ends, either by a stop request or an exception; WaitStopping polls
        /// it to close its wait window.
        /// </summary>
        bool _integratorRunning = false;
        /// <summary>
        /// Set by StopIntegrator, or by CheckWatchdog after too many failed restarts; the loop
        /// reads it before each cycle, runs one final cycle, then clears it.
        /// </summary>
        bool StopRequest = false;
        /// <summary>
        /// Counts consecutive watchdog rounds that found a stopped connection.
        /// </summary>
        int warnings = 0;
        bool CheckAlarms = false;

        /// <summary>
        /// Number of consecutive failing watchdog rounds tolerated before the whole integrator is
        /// asked to stop.
        /// </summary>
        private readonly int MaxWarnings = 5;

        Project _Project;
        /// <summary>
        /// tciclo is the target cycle length in milliseconds and timeout is the wait allowed for
        /// each parallel read or write phase, twice tciclo; a ThreadReadDelay of 500 gives tciclo
        /// 500 and timeout 1000.
        /// </summary>
        int timeout, tciclo;

        /// <summary>
        /// True when any loaded connection other than CommunicationAPDynamics reports
        /// IsStepByStepCommunication; Reader then advances every connection one step per cycle and
        /// the loop does not sleep between cycles.
        /// </summary>
        bool _isStepByStepCommunication = false;

        private Guid ManId;

        /// <summary>
        /// Last speed given to SetSpeed, which also forwards it to every connection.
        /// </summary>
        public double SynSpeedMultipler { get; set; }

        #region Initialize

        /// <summary>
        /// Only stores the project and derives names and timings; connections and variable groups
        /// are built later by Initialise, which has to run before any read, write or integrator
        /// call.
        /// </summary>
        public CommunicationManager(Project project, bool connect = true)
        {
            _Project = project;

            SetModuleName();

            timeout = 2 * ConfigurationData.CurrentConfiguration.ThreadReadDelay;
            tciclo = ConfigurationData.CurrentConfiguration.ThreadReadDelay;

            if (!string.IsNullOrEmpty(project.OriginalZipPath))
            {
                FileInfo file = new FileInfo(project.OriginalZipPath);
                // Strips the extension from the zip file name, so a path ending in Plant.zip gives
                // the name Plant.
                Name = file.Name.Replace(file.Extension, "");
            }
            else
            {
                Name = "Synchro";
            }

            ManId = Guid.NewGuid();
        }

        private void SetModuleName()
        {
            // For a zip named Plant.zip this yields [SYNC-Plant], the prefix of every Traza
            // message.
            module_name = $"[{"SYNC"}-{Path.GetFileNameWithoutExtension(_Project.OriginalZipPath)}]";
        }

        private string _Name;
        /// <summary>
        /// Like the other backed properties here, the setter returns early on an equal value, so
        /// OnChange fires only on a real change.
        /// </summary>
        public string Name { get { return _Name; } set { if (_Name == value) return; _Name = value; OnChange(); } }

        private Variables _Variables;
        public Variables Variables { get { return _Variables; } set { if (_Variables == value) return; _Variables = value; OnChange(); } }

        public IAOTViewModel Parent { get; set; }

        /// <summary>
        /// Only for CommunicationHysys.
        /// </summary>
        public Variables StreamVariables { get; set; }

        private Variable _SimulationTimeVariable;
        public Variable SimulationTimeVariable { get { return _SimulationTimeVariable; } set { if (_SimulationTimeVariable == value) return; _SimulationTimeVariable = value; OnChange(); } }

        private CommunicationIssues _Issues = null;
        public CommunicationIssues Issues { get { return _Issues; } set { if (_Issues == value) return; _Issues = value; OnChange(); } }

        private bool _HasIssues;
        public bool HasIssues { get { return _HasIssues; } set { if (_HasIssues == value) return; _HasIssues = value; OnChange(); } }


        private bool _Historify;
        /// <summary>
        /// These four setters also copy the new value to each connection currently in the
        /// collection; an assignment that does not change the value reaches no connection.
        /// </summary>
        public bool Historify { get { return _Historify; } set { if (_Historify == value) return; _Historify = value; OnChange(); foreach (var item in this) item.Historify = value; } }

        private int _HistoricalDataRecordEvery;
        public int HistoricalDataRecordEvery { get { return _HistoricalDataRecordEvery; } set { if (_HistoricalDataRecordEvery == value) return; _HistoricalDataRecordEvery = value; OnChange(); foreach (var item in this) item.HistoricalDataRecordEvery = value; } }

        private bool _MakeSnapshots;
        public bool MakeSnapshots { get { return _MakeSnapshots; } set { if (_MakeSnapshots == value) return; _MakeSnapshots = value; OnChange(); foreach (var item in this) item.MakeSnapshots = value; } }

        private int _SnapshotRecordEvery;
        public int SnapshotRecordEvery { get { return _SnapshotRecordEvery; } set { if (_SnapshotRecordEvery == value) return; _SnapshotRecordEvery = value; OnChange(); foreach (var item in this) item.SnapshotRecordEvery = value; } }


        public string SnapshotPath_Manual { get; set; }
        public string SnapshotPath_Automatic { get; set; }

        [Unity.Dependency]
        public IUnityContainer UnityContainer { get; set; }

        [Unity.Dependency]
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Chooses the first synchro flagged IsMaster, falling back to the first synchro, and
        /// returns the connection at the same index in this collection. It returns null when there
        /// is no project, no synchro, or no connection at that index yet, for example before
        /// LoadIndividualCommunications has added it.
        /// </summary>
        public CommunicationBase MasterCommunication
        {
            get
            {
                if (_Project == null) return null;
                var synchro = _Project.Synchros.FirstOrDefault(m => m.IsMaster);
                if (synchro == null) synchro = _Project.Synchros.FirstOrDefault();
                if (synchro == null) return null;
                int idx = _Project.Synchros.IndexOf(synchro);
                if (this.Count > idx) return this[idx];
                return null;
            }
        }

        /// <summary>
        /// The steps are ordered: arguments are checked before any file is loaded, connections
        /// exist before variables are grouped, and snapshot paths are handed to connections only
        /// after they are built. ApplicationStatus.Finish sits in the finally block, so it runs
        /// even when CheckArguments or loading throws, and the exception still reaches the caller.
        /// </summary>
        public void Initialise(Project project, bool connect)
        {
            try
            {
                _Project = project;

                Logs.CurrentLog.ApplicationStatus.Start();

                // Defaults are set before the connections are loaded, so the propagating setters
                // reach only connections already in the collection, not those added afterwards.
                Historify = false;
                HistoricalDataRecordEvery = 1000;

                MakeSnapshots = false;
                SnapshotRecordEvery = 15;

                // A new issue list; its CollectionChanged handler keeps HasIssues equal to whether
                // the list holds any entry.
                Issues = new CommunicationIssues();
                Issues.CollectionChanged += Issues_CollectionChanged;

                CheckArguments(project);

                LoadIndividualCommunications(project, connect);

                // Variables and StreamVariables are created only when connect is true, and Reader,
                // Writer and Synchroniser iterate both, so read or write cycles need a manager
                // initialised with connect true.
                if (connect)
                {
                    LoadVariables(project);

                    LoadStreamVariables();
                }

                // Both snapshot folders share one base folder from generateNewSnapshotPath, built
                // from the connection type and Name.
                String _nowDate = CommunicationBase.generateNewSnapshotPath(_Project.Globals.ConnectionType, Name);

                SnapshotPath_Manual = Path.Combine(_nowDate, "Manual");
                SnapshotPath_Automatic = Path.Combine(_nowDate, "Automatic");

                // CheckAlarms turns on when at least one connection has alarms; ReadWrite and
                // OnlyRead then run an alarm phase for every connection.
                foreach (var com in this)
                {
                    if (com.Alarms != null && com.Alarms.Count > 0)
                    {
                        CheckAlarms = true;
                    }

                    // Every connection is given the manager's two snapshot folders.
                    com.SnapshotPath_Manual = SnapshotPath_Manual;
                    com.SnapshotPath_Automatic = SnapshotPath_Automatic;
                }
            }
            finally
            {
                Logs.CurrentLog.ApplicationStatus.Finish();
            }
        }

        public void SetSpeed(double speed)
        {
            SynSpeedMultipler = speed;

            foreach (var item in this)
            {
                item.SetSpeed(speed);
            }
        }

        #endregion

        #region Integrator Operations

        /// <summary>
        /// Chooses on _integratorRunning: it starts when idle and otherwise asks the running loop
        /// to stop.
        /// </summary>
        public void ChangeIntegratorState()
        {
            if (!_integratorRunning)
            {
                StartIntegrator();
            }
            else
            {
                StopIntegrator();
            }
        }

        /// <summary>
        /// Shows the wait window and polls once a second on a DispatcherTimer, so it needs a thread
        /// with a running dispatcher, such as the UI thread. It returns at once. The timer closes
        /// the window when the loop clears _integratorRunning, or after 31 ticks, about 31 seconds,
        /// if that never happens.
        /// </summary>
        void WaitStopping()
        {
            // Wait timer
            DispatcherTimer dis = new DispatcherTimer();
            int newtimeout = 30;
            int i = 0;
            string aux = "Please wait\nIntegrator is stopping.";
            dis.Interval = new TimeSpan(0, 0, 1);

            dis.Tick += (s, a) =>
            {
                i++;

                // i counts seconds; i > 30 first holds on the 31st tick, which also logs the
                // error.
                if (!_integratorRunning || i > newtimeout)
                {
                    AOTWaitUI.Ui.Close();
                    dis.Stop();

                    if (i > newtimeout)
                    {
                        Traza("Integrator is already stopping.", LogType.ERROR);
                    }
                }
                else
                {
                    aux = $"Please wait\nIntegrator is stopping {i}s.";
                    AOTWaitUI.Ui.SetDisplayText(aux);
                }
            };
            dis.Start();
            AOTWaitUI.Ui.SetDisplayText(aux);
            AOTWaitUI.Ui.Show();
        }

        /// <summary>
        /// While the loop runs, only StopRequest is set, and the loop stops the connections itself
        /// after its final cycle. Otherwise each connection is told to stop directly.
        /// </summary>
        public void StopIntegrator()
        {
            Logs.CurrentLog.ApplicationStatus.StopIntegrator();

            if (_integratorRunning)
            {
                StopRequest = true;
                WaitStopping();
            }
            else
            {
                // Forcing stop because this could be non started.
                Traza("Force stopping individual communication.", LogType.DEBUG);
                foreach (var item in this)
                {
                    item.StopIntegrator();
                }
                Traza("Integrator stopped.", LogType.DEBUG);
            }
        }

        /// <summary>
        /// Runs on the integrator task before each cycle when the project's Watchdog is on. Each
        /// round restarts any connection whose IsIntegratorRunning is false, then waits 200 ms, and
        /// it returns as soon as a round finds all of them running. A connection that never
        /// restarts gets five restart attempts and about 800 ms of sleep, after which StopRequest
        /// makes the loop run its final cycle and stop.
        /// </summary>
        void CheckWatchdog()
        {
            while (true)
            {
                int countProblems = 0;

                foreach (var item in this)
                {
                    if (item.IsIntegratorRunning == false)
                    {
                        string txt = $"Watchdog enabled: Integrator ({item.module_name}) is stopped. Trying to restart it. [{warnings + 1}/{MaxWarnings}].";

                        item.Traza(txt, LogType.DEBUG);
                        item.StartIntegrator();
                        countProblems += 1;
                    }
                }

                if (countProblems == 0)
                {
                    warnings = 0;
                    break;
                }
                else
                {
                    warnings += 1;

                    // Five consecutive failing rounds end the watchdog with a stop request;
                    // warnings is cleared on this exit and on the all-running exit, so the count
                    // never carries over between calls.
                    if (warnings >= MaxWarnings)
                    {
                        warnings = 0;
                        StopRequest = true;
                        break;
                    }
                }

                System.Threading.Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Runs the integrator loop on a long-lived task. Each pass runs the optional watchdog and
        /// the stop check, then one ReadWrite and its timing, then a sleep that aligns the next
        /// cycle to a multiple of tciclo. After the task is queued, each connection's own
        /// integrator is started. Exceptions in the loop end it and clear both flags; exceptions
        /// while starting are logged and swallowed.
        /// </summary>
        public void StartIntegrator_START()
        {
            try
            {
                var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                var cancellationToken = cancellationTokenSource.Token;

                Traza("StartIntegrator [Coms.StartIntegrator] .. ", LogType.DEBUG);

                Logs.CurrentLog.ApplicationStatus.StartIntegrator();

                // Already true when called from StartIntegrator; set again here so a direct call
                // also marks the integrator as running.
                _integratorRunning = true;

                // Reset on every start, because the final cycle of the previous run left timeout
                // at 15000.
                timeout = 2 * ConfigurationData.CurrentConfiguration.ThreadReadDelay;
                tciclo = ConfigurationData.CurrentConfiguration.ThreadReadDelay;

                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    var sw = new Stopwatch();

                    try
                    {
                        bool last = false;

                        Traza("StartIntegrator [RW cycles] .. ", LogType.DEBUG);

                        while (true)
                        {
                            // After Dispose, _Project is null; the task then returns without its
                            // closing status call.
                            if (_Project == null) return;

                            if (_Project.Globals.Watchdog == true)
                            {
                                CheckWatchdog();
                            }

                            // A stop request does not break at once: the cycle about to run,
                            // including its write phase, becomes the last one, and each of its
                            // phases may take up to 15 seconds.
                            if (StopRequest)
                            {
                                Traza("Trying to stop integrator...", LogType.DEBUG);

                                last = true;
                                timeout = 15000;
                            }

                            sw.Restart();

                            ReadWrite(timeout);

                            sw.Stop();

                            int tread = (int)sw.ElapsedMilliseconds;

                            Traza(string.Format("t.total {0}ms.", tread), LogType.TRACE);

                            // The flags are cleared before the connections are stopped, so
                            // WaitStopping closes its window and a new start is accepted while the
                            // connections are still stopping on their own thread.
                            if (last == true)
                            {
                                _integratorRunning = false;
                                StopRequest = false;

                                // A separate thread lets the loop task end without waiting for
                                // every connection's StopIntegrator.
                                var stop = new System.Threading.Thread(() =>
                                {
                                    foreach (var item in this)
                                    {
                                        item.StopIntegrator();
                                    }
                                });

                                stop.Start();

                                break;
                            }

                            // Write in the log if the cycle read/write has taken at least 2 times more.
                            if (tread > tciclo * 2)
                            {
                                Traza(string.Format("t.total ({0}ms) > Timeout (2 x t.read) ({1}ms).", tread, tciclo * 2), LogType.ERROR);
                            }

                            // For instructor logic instance, the read cycle is managed remotely
                            if (!_isStepByStepCommunication)
                            {
                                // Sleeps until the next multiple of tciclo, counted from the
                                // cycle's start. With tciclo 500, a 120 ms cycle waits 380 ms, and
                                // a 730 ms cycle waits 270 ms, so the next cycle starts at 1000 ms
                                // and the missed slot is skipped.
                                var espera = (tread / tciclo + 1) * tciclo - tread;
                                Traza(string.Format("Wait next read {0}ms.", espera));
                                System.Threading.Thread.Sleep(espera);
                            }                            
                        }
                    }
                    catch(AggregateException e)
                    {
                        // Each inner exception is logged at TRACE level with the outer message;
                        // like the general catch below, this ends the loop with both flags
                        // cleared.
                        foreach(var inner in e.InnerExceptions)
                        {
                            Logs.CurrentLog.AddNew(e.Message + " " + inner.Message, LogType.TRACE);
                        }
                        _integratorRunning = false;
                        StopRequest = false;
                    }
                    catch (Exception e)
                    {
                        Traza(e);
                        _integratorRunning = false;
                        StopRequest = false;
                    }

                    // Reached after a normal stop or a caught exception, but not after the early
                    // return on a null project.
                    Logs.CurrentLog.ApplicationStatus.StopIntegrator();

                }, cancellationToken);

                // Each connection's integrator is started after the loop task has been queued;
                // AOTStartIntegratorEvent is published once per connection, not once per start.
                foreach (var item in this)
                {
                    item.StartIntegrator();

                    if (EventAggregator != null)
                    {
                        EventAggregator.GetEvent<AOTStartIntegratorEvent>().Publish(new AOTStartIntegratorEventArgs());
                    }
                }
            }
            catch (Exception e)
            {
                Traza(e);
            }
        }

        /// <summary>
        /// Rejects a second start with a message box. The flag is set before the first cycle, so a
        /// repeat call during that cycle is also rejected. One ReadWrite runs on a task with the
        /// current timeout, and the loop starts only after that cycle has ended.
        /// </summary>
        public void StartIntegrator()
        {
            if (_integratorRunning)
            {
                System.Windows.MessageBox.Show("Integrator is already started.", "Instructor Station", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            _integratorRunning = true;

            Traza($"StartIntegrator starting .. [T.Cycle: {tciclo}ms. Timeout: {timeout}ms.]", LogType.DEBUG);

            Traza("StartIntegrator [init. RW cycle] .. ", LogType.DEBUG);

            var cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            var taskReadInit = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ReadWrite(timeout);
            },
            cancellationToken
            );

            // ContinueWhenAll runs its continuation whether the first cycle completed or faulted,
            // so the loop starts in both cases.
            System.Threading.Tasks.Task.Factory.ContinueWhenAll(new[] { taskReadInit }, t =>
            {
                StartIntegrator_START();
            });
        }

        #endregion

        #region Others

        /// <summary>
        /// Exceptions are always logged under module_name, while the string overloads log only when
        /// ActivateVerboseLog is on.
        /// </summary>
        public void Traza(Exception e)
        {
            Logs.CurrentLog.AddNewError(e, module_name);
        }

        public void Traza(string txt, LogType tipo)
        {
            if (ConfigurationData.CurrentConfiguration.ActivateVerboseLog)
            {
                // module_name is left-aligned in a field of at least six characters; longer names
                // are kept whole.
                Logs.CurrentLog.AddNew($"{module_name,-6} {txt}", tipo);
            }
        }

        public void Traza(string txt)
        {
            if (ConfigurationData.CurrentConfiguration.ActivateVerboseLog)
            {
                Logs.CurrentLog.AddNew($"{module_name,-6} {txt}", LogType.TRACE);
            }
        }

        /// <summary>
        /// Fails before any file is opened. An empty or missing synchro list throws
        /// ArgumentException, and so does a synchro whose file is not in
        /// TempFolderCommunicationsPath; a missing file is also logged as FATAL.
        /// </summary>
        internal virtual void CheckArguments(Project project)
        {
            if (project.Synchros == null || project.Synchros.Count == 0)
            {
                throw new ArgumentException(StableInterfaces.AOTResource.MESSAGE_COMMUNICATION_ARGUMENT_SYNCHROS);
            }

            foreach (Synchro synchro in project.Synchros)
            {
                if (!File.Exists(Path.Combine(project.TempFolderCommunicationsPath, synchro.Path)))
                {
                    string message = string.Format(StableInterfaces.AOTResource.MESSAGE_COMMUNICATION_FILE_NOT_EXIST_PATH, synchro.Path);
                    Logs.CurrentLog.AddNew(message, LogType.FATAL);
                    throw new ArgumentException(message);
                }
            }
        }

        /// <summary>
        /// Builds one connection per synchro entry, in list order, from the project zipped inside
        /// that entry. The concrete class follows the sub-project's ConnectionType, and for the two
        /// OPC types also its OPCServerType. Any failure is logged as FATAL and rethrown;
        /// connections added before the failure stay in the collection.
        /// </summary>
        internal virtual void LoadIndividualCommunications(Project project, bool connect)
        {
            try
            {
                foreach (Synchro synchro in project.Synchros)
                {
                    Project synchroProject = Project.LoadFromZip(Path.Combine(project.TempFolderCommunicationsPath, synchro.Path));
                    CommunicationBase com = null;

                    switch (synchroProject.Globals.ConnectionType)
                    {
                        case ConnectionTypes.OPC:
                            // OPC client connections are always constructed with true rather than
                            // with connect.
                            if (synchroProject.Globals.OPCServerType == OPCServerTypes.OPCDA)
                            {
                                com = new CommunicationOpc(synchroProject, true);
                            }
                            else if (synchroProject.Globals.OPCServerType == OPCServerTypes.OPCUA)
                            {
                                com = new CommunicationOpcUA(synchroProject, true);
                            }
                            break;
                        case ConnectionTypes.OPCServer:
                            if (synchroProject.Globals.OPCServerType == OPCServerTypes.OPCDA)
                            {
                                com = new CommunicationOPCServer(synchroProject, connect);
                            }
                            else if (synchroProject.Globals.OPCServerType == OPCServerTypes.OPCUA)
                            {
                                com = new CommunicationOPCUAServer(synchroProject, connect);
                            }
                            break;
                        case ConnectionTypes.Hysys:
                            var hysys = new CommunicationHysys(synchroProject, connect);
                            // Hysys and Aspen connections get their dependency properties injected
                            // by the Unity container, so UnityContainer has to be set before
                            // Initialise when such a synchro exists.
                            UnityContainer.BuildUp(hysys);
                            com = hysys;
                            break;
                        case ConnectionTypes.ACM:
                        case ConnectionTypes.AspenDynamics:
                            var apDynamics = new CommunicationAPDynamics(synchroProject, connect);
                            UnityContainer.BuildUp(apDynamics);
                            com = apDynamics;
                            break;
                        case ConnectionTypes.PCXSim:
                            com = new CommunicationPCXSim(synchroProject);
                            break;
                        case ConnectionTypes.JSSim:
                            com = new CommunicationJSSim(synchroProject);
                            break;
                        case ConnectionTypes.Simit:
                            com = new CommunicationSimit(synchroProject);
                            break;
                        case ConnectionTypes.ABB:
                            com = new CommunicationABB(synchroProject);
                            break;
                        case ConnectionTypes.DeltaV:
                            com = new CommunicationDeltaV(synchroProject);
                            break;
                        case ConnectionTypes.External:
                            com = new CommunicationExt(synchroProject);
                            break;
                        case ConnectionTypes.VMGSim:
                            com = new CommunicationVMGSim(synchroProject, connect);
                            break;
                        // An unknown connection type throws NotSupportedException, which the catch
                        // below logs and rethrows.
                        default:
                            throw new NotSupportedException();
                    }

                    // Stepping is turned on by any non-Aspen connection that steps and is never
                    // turned off again in this loop.
                    if (com != null && !(com is CommunicationAPDynamics))
                    {
                        _isStepByStepCommunication = _isStepByStepCommunication || com.IsStepByStepCommunication;
                    }

                    Add(com);
                }
            }
            catch (Exception ex)
            {
                Traza(ex.Message, LogType.FATAL);
                throw;
            }
        }

        internal virtual void LoadVariablesNew(Project project)
        {
        }

        /// <summary>
        /// Groups variables by case-insensitive name into VariableManager objects, taking the
        /// master connection's list as the reference. pending starts as a copy of each connection's
        /// variables and loses every variable that found a partner; CheckVariables reports what is
        /// left. It reads MasterCommunication's Variables, so the connections have to be loaded
        /// first.
        /// </summary>
        internal virtual void LoadVariables(Project project)
        {
            Variables = new VariablesManager(project.Tags);

            CommunicationBase master = MasterCommunication;
            var pending = new Dictionary<CommunicationBase, List<Variable>>();

            foreach (var com in this)
            {
                pending.Add(com, com.Variables.ToList());
            }

            // Suppose the master has A and B, and a second connection has a and C. A and a form
            // one group. B has no partner, so no group is added and B stays pending, as does C.
            // Variables found only on non-master connections never get a group.
            foreach (Variable variable in master.Variables)
            {
                var manager = new VariableManager("")
                {
                    Name = variable.Name,
                    HasError = variable.HasError,
                    Status = variable.Status,
                    StatusError = variable.StatusError,
                    NumDecimals = variable.NumDecimals,
                    HysysVarUnit = variable.HysysVarUnit,
                    PAR1 = variable.PAR1,
                    PAR2 = variable.PAR2,
                    HysysVar = variable.HysysVar
                };

                manager.Variables.Add(variable);

                foreach (var com in this)
                {
                    if (com != master)
                    {
                        foreach (Variable other in com.Variables)
                        {
                            // Every same-named variable of every other connection joins the group,
                            // including several from the same connection.
                            if (string.Equals(other.Name, variable.Name, StringComparison.InvariantCultureIgnoreCase))
                            {
                                manager.Variables.Add(other);
                                manager.HasError = manager.HasError || other.HasError;

                                // The group keeps the lowest Status and ORs HasError, while
                                // StatusError is the last matching variable's text.
                                if (other.Status < manager.Status)
                                {
                                    manager.Status = other.Status;
                                }

                                manager.StatusError = other.StatusError;
                                pending[com].Remove(other);
                            }
                        }
                    }
                }

                // A group is kept only if at least one other connection matched; the master
                // variable then leaves pending.
                if (manager.Variables.Count > 1)
                {
                    pending[master].Remove(variable);
                    Variables.Add(manager);
                }

                // Applied to every master variable, matched or not: a timestamp one minute ahead
                // makes it compare as the newest copy in later timestamp comparisons until another
                // copy's timestamp passes it.
                variable.Timestamp = DateTime.UtcNow.AddMinutes(1);
            }

            CheckVariables(project, pending);
        }

        /// <summary>
        /// Groups the stream variables of Hysys connections by case-insensitive name; the first
        /// connection to carry a name supplies the group's reference variable. Groups are built
        /// only when at least two Hysys connections exist. Otherwise StreamVariables stays an empty
        /// manager, which Reader, Writer and Synchroniser then skip.
        /// </summary>
        private void LoadStreamVariables()
        {
            StreamVariables = new VariablesManager(new Tags());

            var pending = new Dictionary<CommunicationBase, List<Variable>>();
            var streamVariables = new List<Variable>();

            for (int i = 0; i < Count; i++)
            {
                CommunicationBase com = GetItem(i);
                var hysys = com as CommunicationHysys;

                if (hysys != null)
                {
                    pending.Add(com, hysys.StreamVariables.ToList());

                    foreach (Variable variable in hysys.StreamVariables)
                    {
                        bool found = false;

                        // The linear search keeps only the first variable per name, so the list
                        // holds unique names in connection order.
                        foreach (Variable existing in streamVariables)
                        {
                            if (string.Equals(existing.Name, variable.Name, StringComparison.InvariantCultureIgnoreCase))
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            streamVariables.Add(variable);
                        }
                    }
                }
            }

            if (pending.Count < 2) return;

            foreach (Variable variable in streamVariables)
            {
                var manager = new VariableManager("")
                {
                    Name = variable.Name,
                    HasError = variable.HasError,
                    Status = variable.Status,
                    StatusError = variable.StatusError,
                    NumDecimals = variable.NumDecimals,
                    HysysVarUnit = variable.HysysVarUnit,
                    PAR1 = variable.PAR1,
                    PAR2 = variable.PAR2,
                    HysysVar = variable.HysysVar
                };

                manager.Variables.Add(variable);

                foreach (var com in this)
                {
                    var hysys = com as CommunicationHysys;

                    if (hysys != null)
                    {
                        foreach (Variable other in hysys.StreamVariables)
                        {
                            // The reference variable is excluded by identity, so same-named
                            // variables from the same Hysys connection still join the group.
                            if (other != variable && string.Equals(other.Name, variable.Name, StringComparison.InvariantCultureIgnoreCase))
                            {
                                manager.Variables.Add(other);
                                manager.HasError = manager.HasError || other.HasError;

                                if (other.Status < manager.Status)
                                {
                                    manager.Status = other.Status;
                                }

                                manager.StatusError = other.StatusError;
                                pending[com].Remove(other);
                            }
                        }
                    }
                }

                // As in LoadVariables, a group needs at least two members to be kept.
                if (manager.Variables.Count > 1)
                {
                    StreamVariables.Add(manager);
                }

                variable.Timestamp = DateTime.UtcNow.AddMinutes(1);
            }
        }

        /// <summary>
        /// Reports what LoadVariables could not pair. Each leftover variable becomes a warning
        /// issue and is marked HasError with the message as its StatusError, and each connection
        /// with leftovers adds one error log line. Groups with no IsMaster member and no error also
        /// get a warning.
        /// </summary>
        internal virtual void CheckVariables(Project project, Dictionary<CommunicationBase, List<Variable>> dict)
        {
            foreach (var pair in dict)
            {
                if (pair.Value.Count != 0)
                {
                    Logs.CurrentLog.AddNew("There are some variables that do not exist in some communications. Check issues on Communication Window.", LogType.ERROR);
                }

                foreach (Variable variable in pair.Value)
                {
                    string message = string.Format(StableInterfaces.AOTResource.MESSAGE_COMMUNICATION_SYNCHRONISATION_ERROR_VARIABLE_NO_EXIST, variable.Name, pair.Key.Name);
                    Issues.Add(new CommunicationIssue_Warning(variable, message));
                    variable.HasError = true;
                    variable.StatusError = message;
                }

                foreach (VariableManager manager in Variables)
                {
                    if (!manager.Variables.Any(v => v.IsMaster) && !manager.HasError)
                    {
                        string message = string.Format("Master not defined for '{0}'.", manager.Name);
                        Logs.CurrentLog.AddNew(message, LogType.ERROR);
                        Issues.Add(new CommunicationIssue_Warning(manager, message));
                    }
                }
            }
        }

        /// <summary>
        /// A read-and-sync cycle without a connection write phase. Connections read in parallel,
        /// Reader merges the values, alarms are checked, and Writer and Synchroniser queue values
        /// in Value_ToSave, but this method does not hand those values to the connections.
        /// </summary>
        public void OnlyRead(int _timeout)
        {
            var sw = new Stopwatch();

            sw.Start();

            var tasks = new List<System.Threading.Tasks.Task>();

            //Read thread cancellation token
            var cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var tokenRead = cancellationTokenSource.Token;

            Traza("[Coms.Reader cycle] .. ", LogType.DEBUG);

            var args = new JobPool.JobArguments();

            for (int i = 0; i < Count; i++)
            {
                var com = GetItem(i);

                // Each read task gets tokenRead both as its start token and as Reader's argument,
                // so a read still queued when the timeout cancels never starts.
                tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    com.Reader(args, tokenRead);
                }, tokenRead,
                        System.Threading.Tasks.TaskCreationOptions.None,
                        System.Threading.Tasks.TaskScheduler.Default
                ));
            }

            Traza($"Waiting {tasks.Count} read tasks (timeout {_timeout} ms)...", LogType.TRACE);

            System.Threading.Tasks.Task.WaitAll(tasks.ToArray(), _timeout);

            // If any read is still running after _timeout, the token is cancelled and the cycle
            // ends without merging, so the groups keep their previous values.
            if (tasks.Where(t => t.IsCompleted == false).Count() > 0)
            {
                cancellationTokenSource.Cancel();

                Traza($"NOT all READ finished < timeout ({_timeout}ms).", LogType.ERROR);

                tasks.Clear();
                return;
            }

            tasks.Clear();

            Reader(args);

            sw.Stop();

            Traza($"All Readers took {sw.ElapsedMilliseconds} ms.");

            if (CheckAlarms == true)
            {
                var alarmTokenSource = new System.Threading.CancellationTokenSource();
                var tokenAlarm = alarmTokenSource.Token;

                sw.Restart();

                for (int i = 0; i < Count; i++)
                {
                    var com = GetItem(i);

                    tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        com.AlarmChecker(args, tokenAlarm);
                    },
                    System.Threading.CancellationToken.None,
                    System.Threading.Tasks.TaskCreationOptions.None,
                    System.Threading.Tasks.TaskScheduler.Default
                    ));
                }

                // Alarm checks run without cancellation and are waited on for the field timeout
                // rather than _timeout; unfinished checks are only logged.
                System.Threading.Tasks.Task.WaitAll(tasks.ToArray(), timeout);

                if (tasks.Where(t => t.IsCompleted == false).Count() > 0)
                {
                    Traza($"NOT all ALARM_CHECKER finished < timeout ({_timeout}ms).", LogType.ERROR);
                }

                tasks.Clear();

                sw.Stop();

                Traza($"Alarms took {sw.ElapsedMilliseconds} ms.");
            }

            Writer(args);

            Synchroniser(args);
        }

        /// <summary>
        /// One full cycle, used by the integrator loop, StartIntegrator and LoadSnapshot.
        /// Connections read in parallel, and only if all finish within _timeout does Reader merge
        /// each group. The optional alarm phase follows, then Writer and Synchroniser queue
        /// outgoing values, and finally the connections write in parallel. AllWritesOk records
        /// whether that last phase finished in time, and SaveSnapshot asks the user before saving
        /// when it did not.
        /// </summary>
        public void ReadWrite(int _timeout)
        {
            var sw = new Stopwatch();

            sw.Start();

            var tasks = new List<System.Threading.Tasks.Task>();

            var cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var tokenRead = cancellationTokenSource.Token;

            var args = new JobPool.JobArguments();

            for (int i = 0; i < Count; i++)
            {
                var com = GetItem(i);

                // Read tasks start with CancellationToken.None, so all of them start even after a
                // cancel; tokenRead reaches only each connection's Reader.
                tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    com.Reader(args, tokenRead);
                },
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                System.Threading.Tasks.TaskScheduler.Default
                ));
            }

            Traza($"Waiting {tasks.Count} read tasks (timeout {_timeout} ms)...", LogType.TRACE);

            System.Threading.Tasks.Task.WaitAll(tasks.ToArray(), _timeout);

            // A late read aborts the whole cycle before anything is merged or written, leaving
            // AllWritesOk at its value from the last completed write phase.
            if (tasks.Where(t => t.IsCompleted == false).Count() > 0)
            {
                cancellationTokenSource.Cancel();

                Traza($"NOT all READ finished < timeout ({_timeout}ms).", LogType.ERROR);

                tasks.Clear();
                return;
            }

            sw.Stop();

            Traza($"All com.Readers took {sw.ElapsedMilliseconds} ms.");

            sw.Restart();

            // Reader has to follow the reads so that the groups hold this cycle's values before
            // anything is queued for writing.
            Reader(args);

            sw.Stop();

            Traza($"sync.update vars took {sw.ElapsedMilliseconds} ms.");

            if (CheckAlarms == true)
            {
                var alarmTokenSource = new System.Threading.CancellationTokenSource();
                var tokenAlarm = alarmTokenSource.Token;

                sw.Restart();

                for (int i = 0; i < Count; i++)
                {
                    var com = GetItem(i);

                    tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        com.AlarmChecker(args, tokenAlarm);
                    },
                    System.Threading.CancellationToken.None,
                    System.Threading.Tasks.TaskCreationOptions.None,
                    System.Threading.Tasks.TaskScheduler.Default
                    ));
                }

                System.Threading.Tasks.Task.WaitAll(tasks.ToArray(), timeout);

                if (tasks.Where(t => t.IsCompleted == false).Count() > 0)
                {
                    Traza($"NOT all ALARM_CHECKER finished < timeout ({_timeout}ms).", LogType.ERROR);
                }

                tasks.Clear();

                sw.Stop();

                Traza($"Alarms took {sw.ElapsedMilliseconds} ms.");
            }

            sw.Restart();

            // Writer first queues snapshot or constant values. Synchroniser runs after it, unless
            // _stopThreads is set, and for each copy whose value differs from the chosen master it
            // replaces the queued value with the master's.
            Writer(args);

            Synchroniser(args);

            var writeTokenSource = new System.Threading.CancellationTokenSource();
            var token = writeTokenSource.Token;

            // Write tasks use token as their start token too, so writes not yet started when the
            // timeout cancels are skipped.
            for (int i = 0; i < Count; i++)
            {
                var com = GetItem(i);

                tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    com.Writer(args, token);
                },
                token,
                System.Threading.Tasks.TaskCreationOptions.None,
                System.Threading.Tasks.TaskScheduler.Default
                ));
            }

            System.Threading.Tasks.Task.WaitAll(tasks.ToArray(), _timeout);

            // True only if every write task ended within _timeout.
            AllWritesOk = tasks.Where(t => t.IsCompleted == false).Count() == 0;

            if (AllWritesOk == false)
            {
                writeTokenSource.Cancel();

                Traza($"NOT all WRITE finished < timeout ({timeout}ms).", LogType.ERROR);
            }

            tasks.Clear();
            sw.Stop();

            Traza($"All Writers took {sw.ElapsedMilliseconds} ms.");
        }

        /// <summary>
        /// Merges each group into one value. Candidates are the IsMaster copies, or all copies when
        /// none is master. The newest timestamp wins the value: copies at 10:00 holding 5 and at
        /// 10:01 holding 7 give 7 and 10:01. A copy whose timestamp is DateTime.MinValue always
        /// takes over and resets ts, so any later copy wins after it. Status only goes down from
        /// ReadWrite, and only among copies that won the timestamp test, carrying their StatusError
        /// when it is not empty.
        /// </summary>
        private void _readAllVariables()
        {
            foreach (VariableManager item in Variables)
            {
                DateTime ts = DateTime.MinValue;
                object value = null;
                VariableStatus st = VariableStatus.ReadWrite;
                string error = string.Empty;

                var variables = item.Variables.Where(v => v.IsMaster);
                if (variables.Any() == false) variables = item.Variables;

                foreach (var variable in variables)
                {
                    if (variable.Timestamp > ts || variable.Timestamp == DateTime.MinValue)
                    {
                        ts = variable.Timestamp;
                        value = variable.Value;

                        if (st > variable.Status)
                        {
                            st = variable.Status;
                            if (!string.IsNullOrEmpty(variable.StatusError))
                            {
                                error = variable.StatusError;
                            }
                        }
                    }
                }

                item.Timestamp = ts;
                item.Value = value;
                item.Status = st;
                item.StatusError = error;
            }
        }

        /// <summary>
        /// Same merge as _readAllVariables, for the stream groups; it returns at once when there
        /// are none.
        /// </summary>
        private void _readAllStreamVariables()
        {
            if (StreamVariables.Any() == false) return;

            foreach (VariableManager item in StreamVariables)
            {
                DateTime ts = DateTime.MinValue;
                object value = null;
                VariableStatus st = VariableStatus.ReadWrite;
                string error = string.Empty;

                var variables = item.Variables.Where(v => v.IsMaster);
                if (variables.Any() == false) variables = item.Variables;

                foreach (var variable in variables)
                {
                    if (variable.Timestamp > ts || variable.Timestamp == DateTime.MinValue)
                    {
                        ts = variable.Timestamp;
                        value = variable.Value;

                        if (st > variable.Status)
                        {
                            st = variable.Status;
                            if (!string.IsNullOrEmpty(variable.StatusError))
                            {
                                error = variable.StatusError;
                            }
                        }
                    }
                }

                item.Timestamp = ts;
                item.Value = value;
                item.Status = st;
                item.StatusError = error;
            }
        }

        /// <summary>
        /// Forwards to every connection; the first exception is written out and the remaining
        /// connections are skipped.
        /// </summary>
        public void MakeVisible()
        {
            try
            {
                foreach (var item in this)
                {
                    item.MakeVisible();
                }
            }
            catch (Exception e)
            {
                Injection.WriteLine(e);
            }
        }

        /// <summary>
        /// Runs after all connection reads. In step-by-step mode each connection first executes its
        /// next step; an exception there ends stepping for the remaining connections this cycle,
        /// but the merge still runs.
        /// </summary>
        protected virtual void Reader(JobPool.JobArguments e)
        {
            if (_isStepByStepCommunication)
            {
                try
                {
                    foreach (var item in this)
                    {
                        item.ExecuteNextStep();
                    }
                }
                catch (Exception ex)
                {
                    Injection.WriteLine(ex);
                }
            }

            _readAllVariables();
            _readAllStreamVariables();
        }

        /// <summary>
        /// Queues outgoing values from group level down to every copy. A value placed in a group's
        /// Value_ToSave, for example by a snapshot, is consumed once and cleared. A constant group
        /// resends its DefaultValue every cycle, which takes precedence over a snapshot value.
        /// Nothing is queued for a group with neither.
        /// </summary>
        protected virtual void Writer(JobPool.JobArguments e)
        {
            foreach (VariableManager item in Variables)
            {
                object _value = null;

                // Value in manual or automatic snapshot
                if (item.Value_ToSave != null)
                {
                    _value = item.Value_ToSave;
                    item.Value_ToSave = null;
                }

                // Constant varaiables are always saved.
                if (item.IsConstant)
                {
                    _value = item.DefaultValue;
                }

                if (_value != null)
                {
                    foreach (var variable in item.Variables)
                    {
                        variable.Value_ToSave = _value;
                      }
                }
            }

            if (StreamVariables.Any())
                StreamWriter();
        }

        /// <summary>
        /// Same rules as Writer, for the stream groups.
        /// </summary>
        private void StreamWriter()
        {
            foreach (VariableManager item in StreamVariables)
            {
                object _value = null;

                // Value in manual or automatic snapshot
                if (item.Value_ToSave != null)
                {
                    _value = item.Value_ToSave;
                    item.Value_ToSave = null;
                }

                // Constant varaiables are always saved.
                if (item.IsConstant)
                {
                    _value = item.DefaultValue;
                }

                if (_value != null)
                {
                    foreach (var variable in item.Variables)
                    {
                        variable.Value_ToSave = _value;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the copies of a variable equal across connections, and is skipped entirely while
        /// _stopThreads is set. On a group's first pass the first candidate is the master; later
        /// the candidate with the newest timestamp is, and an earlier one wins a tie because the
        /// comparison is strict. Every other copy whose value is not equivalent, as judged by
        /// Injection.IsEquivalentTo with the master's ExpectedType, gets the master's value queued.
        /// </summary>
        protected virtual void Synchroniser(JobPool.JobArguments e)
        {
            if (_stopThreads) return;

            foreach (VariableManager item in Variables)
            {
                // Groups with HasError set, such as those whose members disagreed in error state
                // at load time, are never synchronised.
                if (item.HasError == false)
                {
                    var variables = item.Variables.Where(v => v.IsMaster);
                    if (variables.Any() == false) variables = item.Variables;

                    Variable master = null;

                    if (item.FirstTime)
                    {
                        master = variables.FirstOrDefault();
                        item.FirstTime = false;
                    }
                    else
                    {
                        // Check the latest Timestamp
                        foreach (var variable in variables)
                        {
                            //constantes ...
                            if (variable.IsConstant)
                            {
                                // A constant candidate cancels synchronisation of the whole group
                                // for this pass; Writer already resends its default value.
                                master = null;
                                break;
                            }

                            // With copies at 10:00 and 10:02, the 10:02 copy becomes master, and
                            // the other copy gets its value queued if the two differ.
                            if (master == null || master.Timestamp < variable.Timestamp)
                            {
                                master = variable;
                            }
                        }
                    }

                    // master stays null when a candidate is constant or the group has no members,
                    // and then nothing is queued.
                    if (master != null)
                    {
                        foreach (var variable in item.Variables)
                        {
                            if (master != variable)
                            {
                                if (Injection.IsEquivalentTo(master.Value, variable.Value, master.ExpectedType) == false)
                                {
                                    variable.Value_ToSave = master.Value;
                                }
                            }
                        }
                    }
                }
            }

            if (StreamVariables.Any())
                SynchronizeStream();
        }

        /// <summary>
        /// Same rules as Synchroniser, for the stream groups.
        /// </summary>
        void SynchronizeStream()
        {
            if (_stopThreads) return;

            foreach (VariableManager item in StreamVariables)
            {
                if (item.HasError == false)
                {
                    var variables = item.Variables.Where(v => v.IsMaster);
                    if (variables.Any() == false) variables = item.Variables;

                    Variable master = null;

                    if (item.FirstTime)
                    {
                        master = variables.FirstOrDefault();
                        item.FirstTime = false;
                    }
                    else
                    {
                        // Check the latest Timestamp
                        foreach (var variable in variables)
                        {
                            //constantes ...
                            if (variable.IsConstant)
                            {
                                master = null;
                                break;
                            }

                            if (master == null || master.Timestamp < variable.Timestamp)
                            {
                                master = variable;
                            }
                        }
                    }

                    if (master != null)
                    {
                        foreach (var variable in item.Variables)
                        {
                            if (master != variable)
                            {
                                if (Injection.IsEquivalentTo(master.Value, variable.Value, master.ExpectedType) == false)
                                {
                                    variable.Value_ToSave = master.Value;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Threads

        protected void StopThreads()
        {
            _stopThreads = true;
        }

        protected void StartThreads()
        {
            _stopThreads = false;
        }

        /// <summary>
        /// Toggles every connection, then this manager's own flag; each toggles its own state, so
        /// they stay aligned only if they started aligned.
        /// </summary>
        public void ChangeThreadsState()
        {
            foreach (var item in this)
            {
                item.ChangeThreadsState();
            }

            if (_stopThreads)
            {
                StartThreads();
            }
            else
            {
                StopThreads();
            }
        }

        #endregion

        #region Snapshot

        /// <summary>
        /// Refuses while the integrator runs or is stopping. If AllWritesOk is false, which is also
        /// its value before any write phase has run, the user has to confirm. It then writes an
        /// index file and lets each connection save its own snapshot. Every connection is tried
        /// even after one fails, and the result is true only if all succeed.
        /// </summary>
        public bool SaveSnapshot(string path, string name, string snapshotID)
        {
            if (_integratorRunning)
            {
                AOTMessageService.HandleMessage("You must stop integrator first.");
                return false;
            }

            if (StopRequest)
            {
                AOTMessageService.HandleMessage("Integrator is stopping.");
                return false;
            }

            if (AllWritesOk == false)
            {
                if (System.Windows.MessageBox.Show("Possible inconsistency, do you want to continue ?", StableInterfaces.AOTResource.PROGRAM_NAME, MessageBoxButton.YesNo) ==
                    System.Windows.MessageBoxResult.No)
                {
                    return false;
                }
            }

            var ss = 0;
            // A snapshotID that is not an integer yields 0 for the connections, while the index
            // file name keeps the text as given.
            int.TryParse(snapshotID, out ss);

            // Local time to the second, used as the connections' snapshot name when name is empty.
            var fecha = DateTime.Now.ToString("yyyyMMddHHmmss");

            if (Directory.Exists(path) == false)
            {
                Directory.CreateDirectory(path);
            }

            // The index file, named name@@snapshotID@@Name.syn with Name made path-safe, lists
            // each connection's Name one per line in collection order; it uses name as given, even
            // when empty.
            using (System.IO.StreamWriter file = new System.IO.StreamWriter(Path.Combine(path, $"{name}@@{snapshotID}@@{Injection.MakePathSafe(Name)}.syn")))
            {
                foreach (var item in this)
                {
                    file.WriteLine(item.Name);
                }
            }

            bool saved = true;
            foreach (var item in this)
            {
                saved &= item.SaveSnapshot(path, string.IsNullOrEmpty(name) ? fecha : name, ss);
            }

            return saved;
        }

        /// <summary>
        /// Runs on a task thread after LoadSnapshot's cycle, whether that cycle succeeded or not.
        /// </summary>
        public void LoadSnapshot_FINISH()
        {
            Traza("LoadSnapshot finished.", LogType.DEBUG);

            AOTMessageService.HandleMessage("Snapshot loaded.");

            if (Parent != null)
            {
                Parent.RunCommand("UpdateState", "LoadedState");
            }
        }

        /// <summary>
        /// Refuses while the integrator runs or is stopping, and still sends Parent the same
        /// UpdateState command as on success. Otherwise each connection loads from path, one
        /// ReadWrite with a 5000 ms phase timeout runs in the background, and LoadSnapshot_FINISH
        /// follows it. The method returns before that cycle ends.
        /// </summary>
        public void LoadSnapshot(string path)
        {
            if (_integratorRunning)
            {
                AOTMessageService.HandleMessage("You must stop integrator first.");

                if (Parent != null)
                {
                    Parent.RunCommand("UpdateState", "LoadedState");
                }

                return;
            }

            if (StopRequest)
            {
                AOTMessageService.HandleMessage("Integrator is stopping.");

                if (Parent != null)
                {
                    Parent.RunCommand("UpdateState", "LoadedState");
                }

                return;
            }

            Traza("LoadSnapshot [communication.LoadSnapshots] .. ", LogType.DEBUG);

            foreach (var item in this)
            {
                item.LoadSnapshot(path);
            }

            Traza("LoadSnapshot [RW cycle] .. ", LogType.DEBUG);

            var cancellationTokenSource = new System.Threading.CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            int initTimeout = 5000;

            var task_ReadWriteAfterInit = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ReadWrite(initTimeout);
            },
            cancellationToken
            );

            System.Threading.Tasks.Task.Factory.ContinueWhenAll(new[] { task_ReadWriteAfterInit }, t =>
            {
                LoadSnapshot_FINISH();
            }
            );
        }

        #endregion

        #region Issues

        void Issues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            HasIssues = Issues.Count > 0;
        }

        /// <summary>
        /// Mirrors add and remove notifications from a connection's issue list into Issues; other
        /// actions such as Reset are ignored.
        /// </summary>
        void IndividualCommunicationIssues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (CommunicationIssueBase item in e.NewItems)
                {
                    Issues.Add(item);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (CommunicationIssueBase item in e.OldItems)
                {
                    Issues.Remove(item);
                }
            }
        }

        #endregion

        /// <summary>
        /// Looks only at the first OPC DA or OPC UA server connection and returns OPCDA for a DA
        /// type and OPCUA for any other type; it returns an empty string when there is no such
        /// connection.
        /// </summary>
        public string InternalOPCServerName()
        {
            foreach (var item in this)
            {
                if (item is CommunicationOPCServer || item is CommunicationOPCUAServer)
                {
                    if (item._Project.Globals.OPCServerType == OPCServerTypes.OPCDA)
                    {
                        return "OPCDA";
                    }
                    else
                    {
                        return "OPCUA";
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// True as soon as one connection is a CommunicationABB.
        /// </summary>
        public bool ContainCommunicationABB()
        {
            bool contentsOPCA = false;

            foreach (var item in this)
            {
                if (item is CommunicationABB)
                {
                    contentsOPCA = true;
                    break;
                }
            }


            return contentsOPCA;
        }

        #region ICommunication Members

        public Guid ViewModelID { get; set; }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the project, the job pool, the variable groups and the issues, then disposes
        /// every connection, which stay in the collection. Afterwards _Project, _Variables and
        /// _Issues are null.
        /// </summary>
        public override void Dispose()
        {
            // Each assignment to null on these lines runs whether or not the check before it
            // passed.
            if (_Project != null) _Project.Dispose(); _Project = null;
            if (worker != null) worker.Dispose();
            if (_Variables != null) _Variables.Clear(); _Variables = null;
            if (_Issues != null) _Issues.Clear(); _Issues = null;

            foreach (var item in this)
            {
                item.Dispose();
            }
        }

        #endregion

    }
}
