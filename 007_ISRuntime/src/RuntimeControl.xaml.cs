/*
 * Hosts one runtime project in a ribbon-driven screen. Opening a project through Open, QuickOpen
 * or RunCommand ("NewProject", "OPEN", "ActivateProject") builds a new ISRuntimeTab through Unity,
 * wires its events and places it in PART_Runtime_Container. Most ribbon handlers act on that tab's
 * view model and its "Synchro" and "Communication" data objects, using the Synchro
 * CommunicationManager first where they check for it. The lazily built DelegateCommands wrap those
 * handlers, and most of their CanExecute checks stay false until the tab raises
 * RunAndStopButtonEnabledChecking, which sets IsLoadFinished and re-queries them. Dispose closes
 * the secondary windows, the tab and the property grid, then sends "Close" to the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Communication;
using IS.Core;
using Action = System.Action;
using IS.Helper;
using Localisation = IS.Helper.Localisation;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using Microsoft.Win32;
using Microsoft.Windows.Controls.Ribbon;

namespace IS.Runtime
{
    public partial class RuntimeControl : UserControl, IAOTCommonControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by Open2 from its start argument after the file has been opened.
        /// </summary>
        private bool startintegrator;
        /// <summary>
        /// The runtime tab currently displayed. It is replaced by NewProject, QuickOpen and
        /// ActivateProject and is null until the first of these runs, which is why most handlers
        /// test it before reading Tab.ViewModel or Tab.Project.
        /// </summary>
        private ISRuntimeTab Tab;
        /// <summary>
        /// Single open instance of the communication window. PART_Ribbon_Communication_Click reuses
        /// it while it is set, and window_Closed clears it when the user closes the window.
        /// </summary>
        private ISRuntimeCommunicationWindow _communicationWindow;
        /// <summary>
        /// Single open instance of the OPC server window. StartOpcServer reuses it while it is set,
        /// and _opcServerWindow_Closed disposes and clears it.
        /// </summary>
        private IS.OpcServer.MainWindow _opcServerWindow;
        /// <summary>
        /// Single open instance of the find-tag window. ExecuteFindTagCommand only brings it
        /// forward while it is set, and FindTagWindow_Closed or Dispose clears it.
        /// </summary>
        private IS.Controls.AOTFindTagWindow findTagWindow;
        /// <summary>
        /// Gate read by most CanExecute methods. It starts false and is only ever assigned true, in
        /// Tab_RunAndStopButtonEnabledChecking, so ribbon commands stay disabled until a tab opened
        /// through NewProject reports it is ready.
        /// </summary>
        private bool IsLoadFinished;

        /// <summary>
        /// Backing fields for the ribbon commands. Each stays null until its property getter first
        /// runs. Code that refreshes them, such as Tab_RunAndStopButtonEnabledChecking and
        /// CheckRunAndStopIntegratorStatus, must therefore skip the nulls.
        /// </summary>
        private DelegateCommand<object> _RunIntegratorCommand;
        private DelegateCommand<object> _StopIntegratorCommand;
        private DelegateCommand<object> _OpenCommunicationCommand;
        private DelegateCommand<object> _MakeHysysVisibleCommand;
        private DelegateCommand<object> _EnableWatchdogCommand;
        private DelegateCommand<object> _PlaySessionCommand;
        private DelegateCommand<object> _ActionLogEnableCommand;
        private DelegateCommand<object> _HistorifyCommand;
        private DelegateCommand<object> _SnapshotsCommand;
        private DelegateCommand<object> _SaveSnapshotCommand;
        private DelegateCommand<object> _LoadSnapshotCommand;
        private DelegateCommand<object> _StartSequenceCommand;
        private DelegateCommand<object> _StartOpcServerCommand;
        private DelegateCommand<object> _UpdateProjectCommand;
        private DelegateCommand<object> _FindTagCommand;
        private DelegateCommand<object> _PerformanceIndexCommand;
        private DelegateCommand<object> _EnableAlarmCommand;
        private DelegateCommand<object> _AcknowledgeAllCommand;
        private DelegateCommand<object> _AcknowledgeSelectedCommand;
        private DelegateCommand<object> _SetSpeedCommand;
        private DelegateCommand<object> _ShowHistoricalDataCommand;

        /// <summary>
        /// Path of the project file last opened or activated. PART_Ribbon_UpdateProject_Click uses
        /// it, and it is passed to Tab.Open or Tab.Activate.
        /// </summary>
        private string __LastFileOpened;

        /// <summary>
        /// Pack URI of the plugin icon in the localization assembly. The Icon property loads it
        /// into a new BitmapImage on each read.
        /// </summary>
        private const string RuntimeIcon = "pack://application:,,,/AspenTech.AspenOperatorTraining.Localization;component/Resources/AOT_RuntimeIcon.png";

        public event OpenPluginEventHandler OpenPlugin;

        /// <summary>
        /// Raises OpenPlugin with the plugin wrapped in OpenPluginEventsArgs. When no handler is
        /// attached nothing happens.
        /// </summary>
        private void OnOpenPlugin(IPlugin plugin)
        {
            if (OpenPlugin != null)
            {
                OpenPlugin(this, new OpenPluginEventsArgs(plugin));
            }
        }

        public RuntimeControl()
        {
            InitializeComponent();
            // Binds the ShowSequencerToolbar dependency property TwoWay to
            // ViewModel.ShowSequencerToolbar, with this control as the source. The path is
            // resolved again whenever ViewModel changes, and values set here, for example by
            // HideSequencerToolbar, flow back into the view model.
            BindingOperations.SetBinding(this, ShowSequencerToolbarProperty,
                new Binding
                {
                    Path = new PropertyPath("ViewModel.ShowSequencerToolbar"),
                    Source = this,
                    Mode = BindingMode.TwoWay
                });
        }

        #region Commands

        /// <summary>
        /// Returns the start-integrator command, creating it on first access together with an event
        /// subscription.
        /// </summary>
        public ICommand RunIntegratorCommand
        {
            get
            {
                if (_RunIntegratorCommand == null)
                {
                    _RunIntegratorCommand = new DelegateCommand<object>(ExecuteRunIntegratorCommand, CanExecuteRunIntegratorCommand);
                    // Subscribes only once because it sits inside the null check. Later
                    // AOTStartIntegratorEvent publications refresh both the run and stop commands.
                    // EventAggregator must already be injected by the first time the ribbon reads
                    // this property.
                    EventAggregator.GetEvent<AOTStartIntegratorEvent>().Subscribe(CheckRunAndStopIntegratorStatus);
                }
                return _RunIntegratorCommand;
            }
        }

        /// <summary>
        /// Sends the start request through the ribbon handler, then asks the UI to re-query
        /// CanExecute for both run and stop, so the buttons reflect the new integrator state.
        /// </summary>
        private void ExecuteRunIntegratorCommand(object args)
        {
            PART_Ribbon_Integrator_Start(null, null);
            CheckRunAndStopIntegratorStatus(null);
        }

        /// <summary>
        /// Asks the view model for "IsIntegratorRunning" and expects a bool in Results[0]. Run is
        /// enabled only when that value is explicitly false. For example, Results = [false] gives
        /// true, while Results = [true], an empty list, a non-bool entry or a null ViewModel all
        /// give false.
        /// </summary>
        private bool CanExecuteRunIntegratorCommand(object args)
        {
            if (ViewModel != null)
            {
                CommandComplexParameter parameter = new CommandComplexParameter();
                ViewModel.RunCommand("IsIntegratorRunning", parameter);
                if (parameter.Results.Count > 0)
                {
                    bool? isRunning = parameter.Results[0] as bool?;
                    if (isRunning.HasValue && !isRunning.Value)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the stop-integrator command. Unlike the run command, it subscribes to no event
        /// and relies on the refresh calls in CheckRunAndStopIntegratorStatus.
        /// </summary>
        public ICommand StopIntegratorCommand
        {
            get
            {
                if (_StopIntegratorCommand == null)
                {
                    _StopIntegratorCommand = new DelegateCommand<object>(ExecuteStopIntegratorCommand, CanExecuteStopIntegratorCommand);
                }
                return _StopIntegratorCommand;
            }
        }

        private void ExecuteStopIntegratorCommand(object args)
        {
            PART_Ribbon_Integrator_Stop(null, null);
            CheckRunAndStopIntegratorStatus(null);
        }

        /// <summary>
        /// Mirror of CanExecuteRunIntegratorCommand. Stop is enabled only when Results[0] is
        /// explicitly true, so while the state is unknown both run and stop stay disabled.
        /// </summary>
        private bool CanExecuteStopIntegratorCommand(object args)
        {
            if (ViewModel != null)
            {
                CommandComplexParameter parameter = new CommandComplexParameter();
                ViewModel.RunCommand("IsIntegratorRunning", parameter);
                if (parameter.Results.Count > 0)
                {
                    bool? isRunning = parameter.Results[0] as bool?;
                    if (isRunning.HasValue && isRunning.Value)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public ICommand OpenCommunicationCommand
        {
            get
            {
                if (_OpenCommunicationCommand == null)
                {
                    _OpenCommunicationCommand = new DelegateCommand<object>(ExecuteOpenCommunicationCommand, CanExecuteOpenCommunicationCommand);
                }
                return _OpenCommunicationCommand;
            }
        }

        /// <summary>
        /// The commands call the ribbon click handlers directly with a null sender and null event
        /// args. Handlers that use the sender, such as PART_Ribbon_Speed_Click with its button
        /// label, skip that step on this path.
        /// </summary>
        private void ExecuteOpenCommunicationCommand(object args)
        {
            PART_Ribbon_Communication_Click(null, null);
        }

        /// <summary>
        /// Like most CanExecute methods here, this only waits for loading to finish. Availability
        /// does not depend on the communication type.
        /// </summary>
        private bool CanExecuteOpenCommunicationCommand(object args)
        {
            return IsLoadFinished;
        }

        public ICommand MakeHysysVisibleCommand
        {
            get
            {
                if (_MakeHysysVisibleCommand == null)
                {
                    _MakeHysysVisibleCommand = new DelegateCommand<object>(ExecuteMakeHysysVisibleCommand, CanExecuteMakeHysysVisibleCommand);
                }
                return _MakeHysysVisibleCommand;
            }
        }

        private void ExecuteMakeHysysVisibleCommand(object args)
        {
            PART_Ribbon_MakeHysysVisible_Click(null, null);
        }

        /// <summary>
        /// Enabled once loading finishes, even when no communication object exists. The click
        /// handler then simply returns.
        /// </summary>
        private bool CanExecuteMakeHysysVisibleCommand(object args)
        {
            return IsLoadFinished;
        }

        public ICommand EnableWatchdogCommand
        {
            get
            {
                if (_EnableWatchdogCommand == null)
                {
                    _EnableWatchdogCommand = new DelegateCommand<object>(ExecuteEnableWatchdogCommand, CanExecuteEnableWatchdogCommand);
                }
                return _EnableWatchdogCommand;
            }
        }

        private void ExecuteEnableWatchdogCommand(object args)
        {
            PART_Ribbon_Watchdog_Click(null, null);
        }

        /// <summary>
        /// PART_Ribbon_Watchdog_Click reads Tab.Project directly, so this gate is what keeps it
        /// from running before a tab exists on the command path.
        /// </summary>
        private bool CanExecuteEnableWatchdogCommand(object args)
        {
            return IsLoadFinished;
        }

        public ICommand PlaySessionCommand
        {
            get
            {
                if (_PlaySessionCommand == null)
                {
                    _PlaySessionCommand = new DelegateCommand<object>(ExecutePlaySessionCommand, CanExecutePlaySessionCommand);
                }
                return _PlaySessionCommand;
            }
        }

        private void ExecutePlaySessionCommand(object args)
        {
            PART_Ribbon_PlaySession_Click(null, null);
        }

        /// <summary>
        /// The play-session handler also checks the communication and the integrator state itself
        /// and shows a message when they do not allow playback.
        /// </summary>
        private bool CanExecutePlaySessionCommand(object args)
        {
            return IsLoadFinished;
        }

        public ICommand ActionLogEnableCommand
        {
            get
            {
                if (_ActionLogEnableCommand == null)
                {
                    _ActionLogEnableCommand = new DelegateCommand<object>(ExecuteActionLogEnableCommand, CanExecuteActionLogEnableCommand);
                }
                return _ActionLogEnableCommand;
            }
        }

        private void ExecuteActionLogEnableCommand(object args)
        {
            PART_Ribbon_ActionLogEnable_Click(null, null);
        }

        private bool CanExecuteActionLogEnableCommand(object args)
        {
            return IsLoadFinished;
        }

        public ICommand HistorifyCommand
        {
            get
            {
                if (_HistorifyCommand == null)
                {
                    _HistorifyCommand = new DelegateCommand<object>(ExecuteHistorifyCommand, CanExecuteHistorifyCommand);
                }
                return _HistorifyCommand;
            }
        }

        private void ExecuteHistorifyCommand(object args)
        {
            PART_Ribbon_Historify_Click(null, null);
        }

        private bool CanExecuteHistorifyCommand(object args)
        {
            return IsLoadFinished;
        }

        public ICommand SnapshotsCommand
        {
            get
            {
                if (_SnapshotsCommand == null)
                {
                    _SnapshotsCommand = new DelegateCommand<object>(ExecuteSnapshotsCommand, CanExecuteSnapshotsCommand);
                }
                return _SnapshotsCommand;
            }
        }

        private void ExecuteSnapshotsCommand(object args)
        {
            PART_Ribbon_Snapshots_Click(null, null);
        }

        /// <summary>
        /// Snapshot commands share the same load gate. The handlers pick the Synchro manager or the
        /// single communication at execution time.
        /// </summary>
        private bool CanExecuteSnapshotsCommand(object args)
        {
            return IsLoadFinished;
        }

        public ICommand SaveSnapshotCommand
        {
            get
            {
                if (_SaveSnapshotCommand == null)
                {
                    _SaveSnapshotCommand = new DelegateCommand<object>(ExecuteSaveSnapshotCommand, CanExecuteSaveSnapshotCommand);
                }
                return _SaveSnapshotCommand;
            }
        }

        private void ExecuteSaveSnapshotCommand(object args)
        {
            PART_Ribbon_SaveSnapshots_Click(null, null);
        }

        private bool CanExecuteSaveSnapshotCommand(object args)
        {
            return IsLoadFinished;
        }

        public ICommand LoadSnapshotCommand
        {
            get
            {
                if (_LoadSnapshotCommand == null)
                {
                    _LoadSnapshotCommand = new DelegateCommand<object>(ExecuteLoadSnapshotCommand, CanExecuteLoadSnapshotCommand);
                }
                return _LoadSnapshotCommand;
            }
        }

        private void ExecuteLoadSnapshotCommand(object args)
        {
            PART_Ribbon_LoadSnapshots_Click(null, null);
        }

        private bool CanExecuteLoadSnapshotCommand(object args)
        {
            return IsLoadFinished;
        }

        public ICommand StartSequenceCommand
        {
            get
            {
                if (_StartSequenceCommand == null)
                {
                    _StartSequenceCommand = new DelegateCommand<object>(ExecuteStartSequenceCommand, CanExecuteStartSequenceCommand);
                }
                return _StartSequenceCommand;
            }
        }

        private void ExecuteStartSequenceCommand(object args)
        {
            PART_Ribbon_ExecuteSequence_Click(null, null);
        }

        /// <summary>
        /// The start-sequence handler validates the project type and communication itself and
        /// reports problems through message boxes.
        /// </summary>
        private bool CanExecuteStartSequenceCommand(object args)
        {
            return IsLoadFinished;
        }

        public ICommand StartOpcServerCommand
        {
            get
            {
                if (_StartOpcServerCommand == null)
                {
                    _StartOpcServerCommand = new DelegateCommand<object>(ExecuteStartOpcServerCommand, CanExecuteStartOpcServerCommand);
                }
                return _StartOpcServerCommand;
            }
        }

        private void ExecuteStartOpcServerCommand(object args)
        {
            PART_Ribbon_StartOpcServer_Click(null, null);
        }

        /// <summary>
        /// There are two routes. When a Synchro object exists it is treated as a
        /// CommunicationManager, and the command needs a non-empty internal OPC server name.
        /// Otherwise the single communication must be one of the four OPC or OPC UA client and
        /// server types. Both routes also require IsLoadFinished. For example, with no Synchro and
        /// a CommunicationHysys communication the result is false even after loading.
        /// </summary>
        private bool CanExecuteStartOpcServerCommand(object args)
        {
            if (Tab == null || Tab.ViewModel == null)
            {
                return false;
            }
            object synchro = Tab.ViewModel.GetDataObject("Synchro");
            if (synchro != null)
            {
                // The direct cast requires the Synchro data object to be a CommunicationManager.
                // An empty server name disables the command regardless of load state.
                if (string.IsNullOrEmpty(((CommunicationManager)synchro).InternalOPCServerName()))
                {
                    return false;
                }
                return IsLoadFinished;
            }

            object communication = Tab.ViewModel.GetDataObject("Communication");
            if (communication == null)
            {
                return false;
            }
            // Only these four communication types support the OPC server window. Any other
            // CommunicationBase disables the command.
            if (!(communication is CommunicationOpc) && !(communication is CommunicationOPCServer)
                && !(communication is CommunicationOpcUA) && !(communication is CommunicationOPCUAServer))
            {
                return false;
            }
            return IsLoadFinished;
        }

        public ICommand UpdateProjectCommand
        {
            get
            {
                if (_UpdateProjectCommand == null)
                {
                    _UpdateProjectCommand = new DelegateCommand<object>(ExecuteUpdateProjectCommand, CanExecuteUpdateProjectCommand);
                }
                return _UpdateProjectCommand;
            }
        }

        private void ExecuteUpdateProjectCommand(object args)
        {
            PART_Ribbon_UpdateProject_Click(null, null);
        }

        private bool CanExecuteUpdateProjectCommand(object args)
        {
            return IsLoadFinished;
        }

        public ICommand FindTagCommand
        {
            get
            {
                if (_FindTagCommand == null)
                {
                    _FindTagCommand = new DelegateCommand<object>(ExecuteFindTagCommand, CanExecuteFindTagCommand);
                }
                return _FindTagCommand;
            }
        }

        /// <summary>
        /// Keeps a single find window: a repeated request only activates and focuses the existing
        /// one. For Synchro projects the window searches the project shown in the property grid,
        /// falling back to the tab's master project, and it returns silently when neither exists.
        /// Other project types search Tab.Project.
        /// </summary>
        private void ExecuteFindTagCommand(object args)
        {
            if (findTagWindow != null)
            {
                findTagWindow.Activate();
                findTagWindow.Focus();
                return;
            }

            // Tab is dereferenced without a check, so this relies on CanExecuteFindTagCommand
            // keeping the command disabled until a tab has loaded.
            if (Tab.Project.ProjectType == ProjectTypes.Synchro)
            {
                ProjectRuntime project = PART_PropertyGrid.Project == null ? Tab.GetMaster() : PART_PropertyGrid.Project;
                if (project == null)
                {
                    return;
                }
                findTagWindow = new IS.Controls.AOTFindTagWindow(project, Tab);
            }
            else
            {
                findTagWindow = new IS.Controls.AOTFindTagWindow(Tab.Project, Tab);
            }

            // The title is built from the FIND_TAG_WINDOW_TITLE resource format and the view
            // model's Name.
            findTagWindow.Title = string.Format(AOTResource.FIND_TAG_WINDOW_TITLE, ViewModel.Name);
            // Clearing the field on close lets the next request build a new window instead of
            // activating a closed one.
            findTagWindow.Closed += FindTagWindow_Closed;
            findTagWindow.Show();
        }

        private void FindTagWindow_Closed(object sender, EventArgs e)
        {
            findTagWindow = null;
        }

        /// <summary>
        /// Find tag needs the tab's project, which exists only after loading.
        /// </summary>
        private bool CanExecuteFindTagCommand(object args)
        {
            return IsLoadFinished;
        }

        public ICommand PerformanceIndexCommand
        {
            get
            {
                if (_PerformanceIndexCommand == null)
                {
                    _PerformanceIndexCommand = new DelegateCommand<object>(ExecutePerformanceIndexCommand, CanExecutePerformanceIndexCommand);
                }
                return _PerformanceIndexCommand;
            }
        }

        private void ExecutePerformanceIndexCommand(object args)
        {
            PART_Ribbon_PerformanceIndex_Click(null, null);
        }

        private bool CanExecutePerformanceIndexCommand(object args)
        {
            return IsLoadFinished;
        }

        public ICommand EnableAlarmCommand
        {
            get
            {
                if (_EnableAlarmCommand == null)
                {
                    _EnableAlarmCommand = new DelegateCommand<object>(ExecuteEnableAlarmCommand, CanExecuteEnableAlarmCommand);
                }
                return _EnableAlarmCommand;
            }
        }

        private void ExecuteEnableAlarmCommand(object args)
        {
            PART_Ribbon_Alarms_Click(null, null);
        }

        /// <summary>
        /// The three alarm commands share hasAlarm. They become available only after loading and
        /// only while the communication lists at least one alarm.
        /// </summary>
        private bool CanExecuteEnableAlarmCommand(object args)
        {
            return hasAlarm();
        }

        public ICommand AcknowledgeAllCommand
        {
            get
            {
                if (_AcknowledgeAllCommand == null)
                {
                    _AcknowledgeAllCommand = new DelegateCommand<object>(ExecuteAcknowledgeAllCommand, CanExecuteAcknowledgeAllCommand);
                }
                return _AcknowledgeAllCommand;
            }
        }

        private void ExecuteAcknowledgeAllCommand(object args)
        {
            PART_Ribbon_Alarms_Acknowledge_All_Click(null, null);
        }

        private bool CanExecuteAcknowledgeAllCommand(object args)
        {
            return hasAlarm();
        }

        public ICommand AcknowledgeSelectedCommand
        {
            get
            {
                if (_AcknowledgeSelectedCommand == null)
                {
                    _AcknowledgeSelectedCommand = new DelegateCommand<object>(ExecuteAcknowledgeSelectedCommand, CanExecuteAcknowledgeSelectedCommand);
                }
                return _AcknowledgeSelectedCommand;
            }
        }

        private void ExecuteAcknowledgeSelectedCommand(object args)
        {
            PART_Ribbon_Alarms_Acknowledge_Selected_Click(null, null);
        }

        private bool CanExecuteAcknowledgeSelectedCommand(object args)
        {
            return hasAlarm();
        }

        /// <summary>
        /// Reads alarms only from the single "Communication" object, not from a Synchro manager's
        /// children. For example, once loaded with Alarms holding two entries it returns true. If
        /// Alarms is empty or null, or loading has not finished, it returns false.
        /// </summary>
        private bool hasAlarm()
        {
            bool alarmsPresent = false;
            if (IsLoadFinished && Tab != null && Tab.ViewModel != null)
            {
                CommunicationBase communication = Tab.ViewModel.GetDataObject("Communication") as CommunicationBase;
                if (communication != null && communication.Alarms != null && communication.Alarms.Any())
                {
                    alarmsPresent = true;
                }
            }
            // The non-short-circuit & combines the two flags. It gives the same result as && here,
            // because alarmsPresent can only be true when IsLoadFinished was true.
            return IsLoadFinished & alarmsPresent;
        }

        public ICommand SetSpeedCommand
        {
            get
            {
                if (_SetSpeedCommand == null)
                {
                    _SetSpeedCommand = new DelegateCommand<object>(ExecuteSetSpeedCommand, CanExecuteSetSpeedCommand);
                }
                return _SetSpeedCommand;
            }
        }

        private void ExecuteSetSpeedCommand(object args)
        {
            PART_Ribbon_Speed_Click(null, null);
        }

        /// <summary>
        /// The dialog itself rejects nothing here. Validation of the entered value happens in
        /// PART_Ribbon_Speed_Click.
        /// </summary>
        private bool CanExecuteSetSpeedCommand(object args)
        {
            return IsLoadFinished;
        }

        public ICommand ShowHistoricalDataCommand
        {
            get
            {
                if (_ShowHistoricalDataCommand == null)
                {
                    _ShowHistoricalDataCommand = new DelegateCommand<object>(ExecuteShowHistoricalDataCommand, CanExecuteShowHistoricalDataCommand);
                }
                return _ShowHistoricalDataCommand;
            }
        }

        /// <summary>
        /// Unlike the other commands, this does not go through a ribbon handler. It publishes
        /// AOTOpenPlugInScreenEvent asking the host to open the "AOTHistoricalDataScreen" screen
        /// with an empty parameter.
        /// </summary>
        private void ExecuteShowHistoricalDataCommand(object args)
        {
            EventAggregator.GetEvent<AOTOpenPlugInScreenEvent>().Publish(
                new AOTOpenPlugInScreenEventArgs { ScreenType = "AOTHistoricalDataScreen", Parameter = "" });
        }

        private bool CanExecuteShowHistoricalDataCommand(object args)
        {
            return IsLoadFinished;
        }

        #endregion

        #region Properties

        /// <summary>
        /// View model shared with every tab this control creates. Changing it calls
        /// OnViewModelChanged.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IAOTViewModel), typeof(RuntimeControl),
                new PropertyMetadata(null, OnViewModelChanged));

        public IAOTViewModel ViewModel
        {
            get { return (IAOTViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        /// <summary>
        /// Static DependencyProperty callback that forwards the old and new values, cast to
        /// IAOTViewModel, to the instance method.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RuntimeControl).OnViewModelChanged(e.OldValue as IAOTViewModel, e.NewValue as IAOTViewModel);
        }

        /// <summary>
        /// Unity BuildUp of the property grid runs only for a real change to a non-null view model,
        /// and only once UnityContainer has been injected. A view model assigned before injection
        /// does not build up the grid through this path.
        /// </summary>
        public void OnViewModelChanged(IAOTViewModel oldValue, IAOTViewModel newValue)
        {
            if (oldValue != newValue && newValue != null && UnityContainer != null)
            {
                UnityContainer.BuildUp(PART_PropertyGrid);
            }
        }

        /// <summary>
        /// Reports the visibility flag of whichever of the two supported communication types is
        /// present. A missing tab, view model or communication, or any other communication type,
        /// yields false, because the final expression can only be false once the CommunicationHysys
        /// case has returned.
        /// </summary>
        public bool IsHysysVisibleChecked
        {
            get
            {
                if (Tab == null || Tab.ViewModel == null)
                {
                    return false;
                }
                object communication = Tab.ViewModel.GetDataObject("Communication");
                if (communication is CommunicationHysys)
                {
                    return (communication as CommunicationHysys).IsHysysVisible;
                }
                if (communication is CommunicationAPDynamics)
                {
                    return (communication as CommunicationAPDynamics).IsACMVisible;
                }
                return communication is CommunicationHysys && (communication as CommunicationHysys).IsHysysVisible;
            }
        }

        /// <summary>
        /// Defaults to true when there is no tab. Otherwise it mirrors Project.Globals.Watchdog,
        /// the flag PART_Ribbon_Watchdog_Click toggles.
        /// </summary>
        public bool EnableWatchdogChecked
        {
            get
            {
                if (Tab == null)
                {
                    return true;
                }
                return Tab.Project.Globals.Watchdog;
            }
        }

        /// <summary>
        /// This and the next two checked-state properties read a flag from the single
        /// "Communication" object. They fall back to false when the tab, view model or
        /// CommunicationBase is missing. Tab_CommunicationHasFinishedLoading raises PropertyChanged
        /// for them once data is available.
        /// </summary>
        public bool ActionLogChecked
        {
            get
            {
                if (Tab == null || Tab.ViewModel == null)
                {
                    return false;
                }
                CommunicationBase communication = Tab.ViewModel.GetDataObject("Communication") as CommunicationBase;
                if (communication == null)
                {
                    return false;
                }
                return communication.ActionLogEnabled;
            }
        }

        /// <summary>
        /// Mirrors CommunicationBase.Historify, the flag PART_Ribbon_Historify_Click flips.
        /// </summary>
        public bool HistorifyChecked
        {
            get
            {
                if (Tab == null || Tab.ViewModel == null)
                {
                    return false;
                }
                CommunicationBase communication = Tab.ViewModel.GetDataObject("Communication") as CommunicationBase;
                if (communication == null)
                {
                    return false;
                }
                return communication.Historify;
            }
        }

        /// <summary>
        /// Mirrors CommunicationBase.MakeSnapshots. Its change notification is raised only for the
        /// two communication types handled in Tab_CommunicationHasFinishedLoading.
        /// </summary>
        public bool SnapshotsChecked
        {
            get
            {
                if (Tab == null || Tab.ViewModel == null)
                {
                    return false;
                }
                CommunicationBase communication = Tab.ViewModel.GetDataObject("Communication") as CommunicationBase;
                if (communication == null)
                {
                    return false;
                }
                return communication.MakeSnapshots;
            }
        }

        /// <summary>
        /// Returns Project.Globals.DisableAlarmSound unchanged, so checked means that flag is true.
        /// It defaults to true when there is no tab, and PART_Ribbon_Alarms_Click toggles the flag.
        /// </summary>
        public bool IsEnableAlarmChecked
        {
            get
            {
                if (Tab == null)
                {
                    return true;
                }
                return Tab.Project.Globals.DisableAlarmSound;
            }
        }

        /// <summary>
        /// View model passed through the argument lists of the "NewProject", "OPEN" and
        /// "ActivateProject" commands. It is handed to the communication window when that window is
        /// first created.
        /// </summary>
        public static readonly DependencyProperty CommunicationViewModelProperty =
            DependencyProperty.Register("CommunicationViewModel", typeof(IAOTViewModel), typeof(RuntimeControl),
                new PropertyMetadata());

        public IAOTViewModel CommunicationViewModel
        {
            get { return (IAOTViewModel)GetValue(CommunicationViewModelProperty); }
            set { SetValue(CommunicationViewModelProperty, value); }
        }

        /// <summary>
        /// Expanding or collapsing the properties panel changes its width limits through
        /// OnIsPropertiesExpandedChange.
        /// </summary>
        public static readonly DependencyProperty IsPropertiesExpandedProperty =
            DependencyProperty.Register("IsPropertiesExpanded", typeof(bool), typeof(RuntimeControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnIsPropertiesExpandedChanged, null));

        public bool IsPropertiesExpanded
        {
            get { return (bool)GetValue(IsPropertiesExpandedProperty); }
            set { SetValue(IsPropertiesExpandedProperty, value); }
        }

        private static void OnIsPropertiesExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RuntimeControl)d).OnIsPropertiesExpandedChange(e);
        }

        /// <summary>
        /// Expanded allows 250 to 450 units of width. Collapsed removes the minimum (NaN) and caps
        /// the width at 30, the same as the registered defaults, so the panel starts collapsed.
        /// </summary>
        public void OnIsPropertiesExpandedChange(DependencyPropertyChangedEventArgs e)
        {
            if (IsPropertiesExpanded)
            {
                PropertiesPanelMinWidth = 250d;
                PropertiesPanelMaxWidth = 450d;
                return;
            }
            PropertiesPanelMinWidth = double.NaN;
            PropertiesPanelMaxWidth = 30d;
        }

        /// <summary>
        /// NaN means no explicit minimum width. OnIsPropertiesExpandedChange sets it to 250 while
        /// expanded.
        /// </summary>
        public static readonly DependencyProperty PropertiesPanelMinWidthProperty =
            DependencyProperty.Register("PropertiesPanelMinWidth", typeof(double), typeof(RuntimeControl),
                new UIPropertyMetadata(double.NaN));

        public double PropertiesPanelMinWidth
        {
            get { return (double)GetValue(PropertiesPanelMinWidthProperty); }
            set { SetValue(PropertiesPanelMinWidthProperty, value); }
        }

        /// <summary>
        /// The default of 30 matches the collapsed state set in OnIsPropertiesExpandedChange.
        /// </summary>
        public static readonly DependencyProperty PropertiesPanelMaxWidthProperty =
            DependencyProperty.Register("PropertiesPanelMaxWidth", typeof(double), typeof(RuntimeControl),
                new UIPropertyMetadata(30d));

        public double PropertiesPanelMaxWidth
        {
            get { return (double)GetValue(PropertiesPanelMaxWidthProperty); }
            set { SetValue(PropertiesPanelMaxWidthProperty, value); }
        }

        internal static readonly DependencyProperty CurrentSelectedControlProperty =
            DependencyProperty.Register("CurrentSelectedControl", typeof(IS.Controls.IISCanvasControl), typeof(RuntimeControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnCurrentSelectedControlChanged, null));

        /// <summary>
        /// Holds the last shape reported by the tab's ShapeSelectionChanged, with TabItem
        /// selections filtered out. The change callback does nothing in this control.
        /// </summary>
        public IS.Controls.IISCanvasControl CurrentSelectedControl
        {
            get { return (IS.Controls.IISCanvasControl)GetValue(CurrentSelectedControlProperty); }
            set { SetValue(CurrentSelectedControlProperty, value); }
        }

        private static void OnCurrentSelectedControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RuntimeControl)d).OnCurrentSelectedControlChange(e);
        }

        internal void OnCurrentSelectedControlChange(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The equality check only skips a redundant store. The setter has no other effect.
        /// </summary>
        private string LastFileOpened
        {
            get { return __LastFileOpened; }
            set
            {
                if (__LastFileOpened == value)
                {
                    return;
                }
                __LastFileOpened = value;
            }
        }

        /// <summary>
        /// Bound TwoWay to the view model in the constructor. It is set true after a session or
        /// sequence starts and false through HideSequencerToolbar.
        /// </summary>
        public static readonly DependencyProperty ShowSequencerToolbarProperty =
            DependencyProperty.Register("ShowSequencerToolbar", typeof(bool), typeof(RuntimeControl),
                new UIPropertyMetadata(false, OnShowSequencerToolbarChanged));

        public bool ShowSequencerToolbar
        {
            get { return (bool)GetValue(ShowSequencerToolbarProperty); }
            set { SetValue(ShowSequencerToolbarProperty, value); }
        }

        private static void OnShowSequencerToolbarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The callback fires only when the value actually changes. Each change sends
        /// "PauseOrResumeSequencer" to the view model with the new bool.
        /// </summary>
        public static readonly DependencyProperty PauseOrResumeSequencerProperty =
            DependencyProperty.Register("PauseOrResumeSequencer", typeof(bool), typeof(RuntimeControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnPauseOrResumeSequencerChanged, null));

        public bool PauseOrResumeSequencer
        {
            get { return (bool)GetValue(PauseOrResumeSequencerProperty); }
            set { SetValue(PauseOrResumeSequencerProperty, value); }
        }

        private static void OnPauseOrResumeSequencerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RuntimeControl)d).OnPauseOrResumeSequencerChange(e);
        }

        /// <summary>
        /// Start handlers reset this property to false, so starting a sequence sends the command
        /// only if the sequencer was left paused (true). ViewModel must be set when this runs.
        /// </summary>
        public void OnPauseOrResumeSequencerChange(DependencyPropertyChangedEventArgs e)
        {
            ViewModel.RunCommand("PauseOrResumeSequencer", PauseOrResumeSequencer);
        }

        /// <summary>
        /// One-shot trigger: setting it true stops the sequencer, and the callback sets it back to
        /// false.
        /// </summary>
        public static readonly DependencyProperty StopSequencerProperty =
            DependencyProperty.Register("StopSequencer", typeof(bool), typeof(RuntimeControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnStopSequencerChanged, null));

        public bool StopSequencer
        {
            get { return (bool)GetValue(StopSequencerProperty); }
            set { SetValue(StopSequencerProperty, value); }
        }

        private static void OnStopSequencerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RuntimeControl)d).OnStopSequencerChange(e);
        }

        /// <summary>
        /// Destroys the sequence, hides the toolbar, then resets the flag. The reset re-enters this
        /// callback with false, which does nothing, and it lets the next true register as a change.
        /// </summary>
        public void OnStopSequencerChange(DependencyPropertyChangedEventArgs e)
        {
            if (StopSequencer)
            {
                ViewModel.RunCommand("DestroySequence", null);
                HideSequencerToolbar();
                StopSequencer = false;
            }
        }

        /// <summary>
        /// Injected by Unity when this control is built up, and null until then. Command creation,
        /// closing and the historical data command use it.
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Used to build up each new tab, the property grid and the performance window so their own
        /// dependencies are injected.
        /// </summary>
        [Dependency]
        public IUnityContainer UnityContainer { get; set; }

        #endregion

        /// <summary>
        /// Translation runs after the template is applied, so template parts exist when the
        /// language descriptor walks the control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Localisation.LanguageDescriptor.Translate(this);
        }

        /// <summary>
        /// Public entry for opening by path. Paths containing "temp" are not recorded in history at
        /// this step. The call then continues to the two-parameter Open, which calls NewProject
        /// with needAddHistory true.
        /// </summary>
        public void Open(string file)
        {
            if (!file.Contains("temp"))
            {
                ApplicationSessionInformation.History.AddFile(new HistoryObj(file, HistoryObj.HistoryType.Runtime));
            }
            Open(file, false);
        }

        /// <summary>
        /// Opens without simulation and stores start in startintegrator after the tab has been
        /// built.
        /// </summary>
        public void Open2(string file, bool start = false)
        {
            Open(file, false);
            startintegrator = start;
        }

        /// <summary>
        /// Passes simulate through to NewProject and always asks it to record the file in history.
        /// </summary>
        public void Open(string file, bool simulate = false)
        {
            NewProject(file, simulate, true);
        }

        /// <summary>
        /// Returns silently when the file does not exist. Otherwise it replaces the displayed tab
        /// with a new ISRuntimeTab that shares this control's view model and is initialised from
        /// the ProjectRuntime the view model returns for an empty key. Any exception is only
        /// written through Injection.WriteLine, which can leave the container empty.
        /// </summary>
        private void NewProject(string file, bool simulate = false, bool needAddHistory = false)
        {
            try
            {
                if (!File.Exists(file))
                {
                    return;
                }

                LastFileOpened = file;
                // The old tab is removed before the new one is built, so a failure further down
                // leaves no tab displayed.
                PART_Runtime_Container.Content = null;

                if (needAddHistory)
                {
                    ApplicationSessionInformation.History.AddFile(new HistoryObj(file, HistoryObj.HistoryType.Runtime));
                }

                Tab = new ISRuntimeTab();
                // BuildUp injects the tab's Unity dependencies before any of its methods are
                // called.
                UnityContainer.BuildUp(Tab);
                Tab.ViewModel = ViewModel;
                Tab.Initialise(ViewModel.GetDataObject(string.Empty) as ProjectRuntime);
                // All three handlers are attached before Tab.Open, so the loading and enabling
                // events raised while opening reach this control.
                Tab.CommunicationHasFinishedLoading += Tab_CommunicationHasFinishedLoading;
                Tab.RunAndStopButtonEnabledChecking += Tab_RunAndStopButtonEnabledChecking;
                Tab.ShapeSelectionChanged += ISRuntimeTab_ShapeSelectionChanged;
                Tab.Open(LastFileOpened);

                // The tab is shown only after Open returns without throwing.
                PART_Runtime_Container.Content = Tab;

                Logs.CurrentLog.AddNew(string.Format("Opening Runtime file {0} ...", file), LogType.Info);
                // Marks the session as having done work, through the shared
                // ApplicationSessionInformation flag.
                ApplicationSessionInformation.AnyJobMade = true;
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// Returns true, meaning the caller may proceed, when there is no tab, view model or
        /// communication, or when the integrator is not running. Only the two types tested here
        /// expose IsIntegratorRunning, so any other communication type always proceeds. While
        /// running, it shows a message and returns false, and the caller aborts.
        /// </summary>
        private bool RequestStopIntegrator()
        {
            if (Tab == null || Tab.ViewModel == null)
            {
                return true;
            }

            object communication = Tab.ViewModel.GetDataObject("Communication");
            if (communication == null)
            {
                return true;
            }

            if ((communication is CommunicationHysys && (communication as CommunicationHysys).IsIntegratorRunning)
                || (communication is CommunicationAPDynamics && (communication as CommunicationAPDynamics).IsIntegratorRunning))
            {
                MessageBox.Show("Please stop integrator first.", AOTResource.PROGRAM_NAME, MessageBoxButton.OK);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called when the tab finishes loading its communication. The property grid gets the
        /// master project even when the view model is missing. Then the communication is set, the
        /// status text is updated, the checked-state properties are re-announced,
        /// SimulationTimeVariable is bound, and the OPC server is started automatically if the
        /// project asks for it.
        /// </summary>
        private void Tab_CommunicationHasFinishedLoading(object sender, EventArgs e)
        {
            PART_PropertyGrid.Project = Tab.GetMaster();

            if (Tab.ViewModel == null)
            {
                return;
            }

            object communication = Tab.ViewModel.GetDataObject("Communication");
            if (communication == null)
            {
                return;
            }

            // The grid receives null here when the communication is not a CommunicationBase,
            // because of the as cast.
            PART_PropertyGrid.Communication = communication as CommunicationBase;
            Tab.ViewModel.RunCommand("UpdateStatusText", new CommandGeneralParameter { Parameter = true });

            // The visibility and snapshot states and the "CommunicationPropertyChanged" command
            // apply only to these two communication types.
            if (communication is CommunicationHysys || communication is CommunicationAPDynamics)
            {
                NotifyPropertyChanged("IsHysysVisibleChecked");
                NotifyPropertyChanged("SnapshotsChecked");
                Tab.ViewModel.RunCommand("CommunicationPropertyChanged", null);
            }

            NotifyPropertyChanged("EnableWatchdogChecked");
            NotifyPropertyChanged("HistorifyChecked");
            NotifyPropertyChanged("IsEnableAlarmChecked");

            // A OneWay binding, so the grid follows the communication's SimulationTimeVariable
            // without writing back to it.
            PART_PropertyGrid.SetBinding(ISRuntimePropertyGrid.SimulationTimeVariableProperty,
                new Binding
                {
                    Path = new PropertyPath("SimulationTimeVariable"),
                    Source = Tab.ViewModel.GetDataObject("Communication"),
                    Mode = BindingMode.OneWay
                });

            // Passing true lets the OPC server window start on its own instead of waiting for the
            // user.
            if (Tab.Project.Globals.StartOpcServerAutomatically)
            {
                StartOpcServer(true);
            }
        }

        /// <summary>
        /// The tab's signal that ribbon actions may be enabled. It sets IsLoadFinished and
        /// re-queries every command. Each command backing field has to appear in this list, or that
        /// command keeps its earlier disabled state.
        /// </summary>
        private void Tab_RunAndStopButtonEnabledChecking(object sender, EventArgs e)
        {
            IsLoadFinished = true;
            // A command the ribbon has not created yet through its getter is skipped.
            _RunIntegratorCommand?.RaiseCanExecuteChanged();
            _StopIntegratorCommand?.RaiseCanExecuteChanged();
            _OpenCommunicationCommand?.RaiseCanExecuteChanged();
            _MakeHysysVisibleCommand?.RaiseCanExecuteChanged();
            _EnableWatchdogCommand?.RaiseCanExecuteChanged();
            _PlaySessionCommand?.RaiseCanExecuteChanged();
            _HistorifyCommand?.RaiseCanExecuteChanged();
            _SnapshotsCommand?.RaiseCanExecuteChanged();
            _SaveSnapshotCommand?.RaiseCanExecuteChanged();
            _LoadSnapshotCommand?.RaiseCanExecuteChanged();
            _StartSequenceCommand?.RaiseCanExecuteChanged();
            _StartOpcServerCommand?.RaiseCanExecuteChanged();
            _UpdateProjectCommand?.RaiseCanExecuteChanged();
            _PerformanceIndexCommand?.RaiseCanExecuteChanged();
            _EnableAlarmCommand?.RaiseCanExecuteChanged();
            _AcknowledgeAllCommand?.RaiseCanExecuteChanged();
            _AcknowledgeSelectedCommand?.RaiseCanExecuteChanged();
            _SetSpeedCommand?.RaiseCanExecuteChanged();
            _ShowHistoricalDataCommand?.RaiseCanExecuteChanged();
            _FindTagCommand?.RaiseCanExecuteChanged();
            _ActionLogEnableCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the change on the UI thread that owns the dependency property, so
        /// callers from other threads, such as a sequencer finish callback, can use it. On the UI
        /// thread the delegate runs synchronously.
        /// </summary>
        private void HideSequencerToolbar()
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                ShowSequencerToolbar = false;
            }));
        }

        /// <summary>
        /// Creates the OPC server window once and reuses it afterwards. It loads the Synchro
        /// manager when present, otherwise the single communication, and passes startAutomatically
        /// on to the window. Without a tab nothing happens. Without a view model the window is not
        /// created, but an existing one is still shown.
        /// </summary>
        private void StartOpcServer(bool startAutomatically)
        {
            if (Tab != null)
            {
                if (_opcServerWindow == null)
                {
                    if (Tab.ViewModel == null)
                    {
                        return;
                    }

                    object synchro = Tab.ViewModel.GetDataObject("Synchro");
                    object communication = Tab.ViewModel.GetDataObject("Communication");

                    _opcServerWindow = new IS.OpcServer.MainWindow();
                    _opcServerWindow.SetValue(AOTHelpProvider.HelpIdProperty, "25");
                    // Synchro takes precedence over the single communication. Both are cast to
                    // ICommunication.
                    _opcServerWindow.LoadCommunication(synchro != null ? (ICommunication)synchro : (ICommunication)communication, startAutomatically);
                    _opcServerWindow.Closed += _opcServerWindow_Closed;
                }
                _opcServerWindow.Show();
                _opcServerWindow.Activate();
            }
        }

        /// <summary>
        /// Opens a tab from data already in memory, flagged IsFromCustomFacePlate, instead of from
        /// a file. Only ShapeSelectionChanged is wired, so the loading and enabling handlers here
        /// do not run for this tab and IsLoadFinished is not set by this path.
        /// </summary>
        public void QuickOpen(ProjectRuntime project, CommunicationBase communication, string data)
        {
            PART_Runtime_Container.Content = null;

            Tab = new ISRuntimeTab();
            UnityContainer.BuildUp(Tab);
            Tab.IsFromCustomFacePlate = true;
            Tab.ViewModel = ViewModel;
            Tab.ShapeSelectionChanged += ISRuntimeTab_ShapeSelectionChanged;
            Tab.QuickOpen(project, communication, data);

            PART_Runtime_Container.Content = Tab;
        }

        /// <summary>
        /// Shared by the event subscription and by both integrator execute methods. The event
        /// argument is ignored, and null is passed when called directly.
        /// </summary>
        private void CheckRunAndStopIntegratorStatus(AOTStartIntegratorEventArgs obj)
        {
            if (_RunIntegratorCommand != null)
            {
                _RunIntegratorCommand.RaiseCanExecuteChanged();
            }
            if (_StopIntegratorCommand != null)
            {
                _StopIntegratorCommand.RaiseCanExecuteChanged();
            }
        }

        #region Ribbon handlers

        /// <summary>
        /// OPEN route from RunCommand: goes through Open(string), which can record history.
        /// </summary>
        private void PART_Ribbon_Open_Click(string filename)
        {
            Open(filename);
        }

        /// <summary>
        /// Publishes a close request naming this screen's pane, derived from the view model's
        /// DataId by MakeLegalPaneName. The host that handles AOTCloseScreensEvent does the actual
        /// closing.
        /// </summary>
        private void PART_Ribbon_Close_Click(object sender, RoutedEventArgs e)
        {
            AOTCloseScreensEventArgs closeArgs = new AOTCloseScreensEventArgs();
            closeArgs.PaneNames.Add(AOTBasicViewModel.MakeLegalPaneName(ViewModel.DataId.ToString()));
            EventAggregator.GetEvent<AOTCloseScreensEvent>().Publish(closeArgs);
        }

        /// <summary>
        /// Tab page selections are ignored, so choosing a page keeps the previously selected shape.
        /// </summary>
        private void ISRuntimeTab_ShapeSelectionChanged(object sender, IS.Controls.SelectionChangedEventArgs e)
        {
            if (!(e.Shape is TabItem))
            {
                CurrentSelectedControl = e.Shape;
            }
        }

        /// <summary>
        /// Forwards "ChangeThreadsState" to the tab's view model, with no argument, when a tab is
        /// open.
        /// </summary>
        private void PART_Ribbon_Thread_Click(object sender, RoutedEventArgs e)
        {
            if (Tab != null && Tab.ViewModel != null)
            {
                Tab.ViewModel.RunCommand("ChangeThreadsState", null);
            }
        }

        /// <summary>
        /// Creates the communication window once and then only shows and activates it. The window
        /// gets CommunicationViewModel, a title with the view model's name, and the Synchro manager
        /// in preference to the single communication.
        /// </summary>
        private void PART_Ribbon_Communication_Click(object sender, RoutedEventArgs e)
        {
            if (Tab != null)
            {
                if (_communicationWindow == null)
                {
                    if (Tab.ViewModel == null)
                    {
                        return;
                    }

                    object synchro = Tab.ViewModel.GetDataObject("Synchro");
                    object communication = Tab.ViewModel.GetDataObject("Communication");

                    _communicationWindow = new ISRuntimeCommunicationWindow(CommunicationViewModel)
                    {
                        Title = string.Format("{0} '{1}'", AOTResource.RUNTIME_COMMUNICATION_WINDOW_TITLE, ViewModel.Name),
                        Communication = synchro != null ? (ICommunication)synchro : (ICommunication)communication
                    };
                    _communicationWindow.Closed += window_Closed;
                }
                _communicationWindow.Show();
                _communicationWindow.Activate();
            }
        }

        /// <summary>
        /// Clears the reference so the next click builds a new window.
        /// </summary>
        private void window_Closed(object sender, EventArgs e)
        {
            _communicationWindow = null;
        }

        /// <summary>
        /// Checks in order that there is an open tab, a CommunicationBase and a stopped integrator,
        /// then asks for a .txt session file from the session folder. A file missing after the
        /// dialog ends silently. The sequence is created, pause is reset and the toolbar shown,
        /// with the wait cursor restored in finally.
        /// </summary>
        private void PART_Ribbon_PlaySession_Click(object sender, RoutedEventArgs e)
        {
            if (Tab == null || Tab.ViewModel == null)
            {
                MessageBox.Show(AOTResource.MESSAGE_OPEN_PROJECT_FIRST, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (!(Tab.ViewModel.GetDataObject("Communication") is CommunicationBase))
            {
                MessageBox.Show(AOTResource.MESSAGE_OPEN_PROJECT_FIRST, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (!RequestStopIntegrator())
            {
                return;
            }

            OpenFileDialog dialog = new OpenFileDialog
            {
                InitialDirectory = ApplicationSessionInformation.SessionInformationFolderPath,
                Filter = "TXT Files (*.txt) | *.txt"
            };

            if (dialog.ShowDialog() == true)
            {
                if (!File.Exists(dialog.FileName))
                {
                    return;
                }

                try
                {
                    Mouse.OverrideCursor = Cursors.AppStarting;
                    ViewModel.RunCommand("CreateNewSequence", dialog.FileName);
                    PauseOrResumeSequencer = false;
                    // Showing the toolbar writes back to the view model through the TwoWay binding
                    // set up in the constructor.
                    ShowSequencerToolbar = true;
                }
                catch (Exception ex)
                {
                    Injection.WriteLine(ex);
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Flips ActionLogEnabled on the single communication. Without a CommunicationBase the
        /// click does nothing.
        /// </summary>
        private void PART_Ribbon_ActionLogEnable_Click(object sender, RoutedEventArgs e)
        {
            if (Tab != null && Tab.ViewModel != null)
            {
                CommunicationBase communication = Tab.ViewModel.GetDataObject("Communication") as CommunicationBase;
                if (communication != null)
                {
                    communication.ActionLogEnabled = !communication.ActionLogEnabled;
                }
            }
        }

        /// <summary>
        /// Flips Historify on the single communication, the value HistorifyChecked reports.
        /// </summary>
        private void PART_Ribbon_Historify_Click(object sender, RoutedEventArgs e)
        {
            if (Tab != null && Tab.ViewModel != null)
            {
                CommunicationBase communication = Tab.ViewModel.GetDataObject("Communication") as CommunicationBase;
                if (communication != null)
                {
                    communication.Historify = !communication.Historify;
                }
            }
        }

        /// <summary>
        /// Snapshot taking itself is delegated to the view model's "StartSnapShot" command.
        /// </summary>
        private void PART_Ribbon_Snapshots_Click(object sender, RoutedEventArgs e)
        {
            if (Tab != null && Tab.ViewModel != null)
            {
                Tab.ViewModel.RunCommand("StartSnapShot", null);
            }
        }

        /// <summary>
        /// Finds the first free default name of the form SnapShot_N, with N starting at 1. A
        /// missing directory gives SnapShot_1. The file list is re-read for each candidate and
        /// compared by substring. For example, files SnapShot_1.x and SnapShot_2.x give SnapShot_3.
        /// A folder holding only SnapShot_10.x gives SnapShot_2, because "SnapShot_10" contains
        /// "SnapShot_1".
        /// </summary>
        private string SearchForDefaultSnapshotName(string directoryPath)
        {
            string prefix = "SnapShot_";
            if (!Directory.Exists(directoryPath))
            {
                return prefix + "1";
            }

            int index = 1;
            string candidate = string.Concat(prefix, index);
            while (true)
            {
                string[] files = Directory.GetFiles(directoryPath);
                bool found = false;
                foreach (string fileName in files)
                {
                    // Contains matches anywhere in the full path returned by GetFiles, not only at
                    // the start of the file name.
                    if (fileName.Contains(candidate))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return candidate;
                }
                index++;
                candidate = string.Concat(prefix, index);
            }
        }

        /// <summary>
        /// Opens wUpdateProject in snapshot mode, prefilled with the manual snapshot folder and the
        /// next free default name, taken from the Synchro manager if there is one, otherwise from
        /// the single communication. For CommunicationABB sources the window offers the extra ABB
        /// option, which starts false. After OK, the path, name and snapshot ID are sent to
        /// "SaveSnapShot".
        /// </summary>
        private void PART_Ribbon_SaveSnapshots_Click(object sender, RoutedEventArgs e)
        {
            if (Tab != null)
            {
                wUpdateProject snapshotWindow = new wUpdateProject();
                snapshotWindow.SaveSnapshot = true;

                CommunicationManager manager = Tab.ViewModel.GetDataObject("Synchro") as CommunicationManager;
                CommunicationBase communication = Tab.ViewModel.GetDataObject("Communication") as CommunicationBase;

                if (manager != null)
                {
                    snapshotWindow.ProjectPath = manager.SnapshotPath_Manual;
                    snapshotWindow.ProjectPathName = SearchForDefaultSnapshotName(manager.SnapshotPath_Manual);
                    if (manager.ContainCommunicationABB())
                    {
                        snapshotWindow.SaveSnapshotForABB = true;
                        snapshotWindow.SaveABBIC = false;
                    }
                }
                else
                {
                    snapshotWindow.ProjectPath = communication.SnapshotPath_Manual;
                    snapshotWindow.ProjectPathName = SearchForDefaultSnapshotName(communication.SnapshotPath_Manual);
                    if (communication is CommunicationABB)
                    {
                        snapshotWindow.SaveSnapshotForABB = true;
                        snapshotWindow.SaveABBIC = false;
                    }
                }

                snapshotWindow.ShowDialog();

                // Nothing is saved when the dialog is cancelled or the view model has gone away in
                // the meantime.
                if (snapshotWindow.OK_return && Tab.ViewModel != null)
                {
                    CommandComplexParameter parameter = new CommandComplexParameter();
                    try
                    {
                        Mouse.OverrideCursor = Cursors.AppStarting;
                        parameter.Parameters.Add(snapshotWindow.ProjectPath);
                        parameter.Parameters.Add(snapshotWindow.ProjectPathName);
                        parameter.Parameters.Add(snapshotWindow.SnapshotID);

                        // The chosen SaveABBIC value is pushed onto every CommunicationABB before
                        // the save command, so the save uses the user's choice.
                        if (manager != null)
                        {
                            foreach (CommunicationBase child in manager)
                            {
                                if (child is CommunicationABB)
                                {
                                    ((CommunicationABB)child).SaveIC = snapshotWindow.SaveABBIC;
                                }
                            }
                        }
                        else if (communication is CommunicationABB)
                        {
                            ((CommunicationABB)communication).SaveIC = snapshotWindow.SaveABBIC;
                        }

                        ViewModel.RunCommand("SaveSnapShot", parameter);
                    }
                    catch (Exception ex)
                    {
                        Injection.WriteLine(ex);
                    }
                    finally
                    {
                        Mouse.OverrideCursor = null;
                        // Checked in finally, so the confirmation appears only when the view model
                        // put true in Results[0], whether or not a later step threw.
                        if (parameter.Results != null && parameter.Results.Count > 0 && (bool)parameter.Results[0])
                        {
                            MessageBox.Show("Snapshot saved.", Localisation.LanguageDictionary.Translate("PROGRAM_NAME"), MessageBoxButton.OK);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refuses to run while the integrator is running. The dialog filter follows the source
        /// type: .syn for a Synchro manager, a simulator case extension for the two simulator
        /// types, and all files otherwise. A CommunicationAPDynamics with any other connection type
        /// leaves the filter empty.
        /// </summary>
        private void PART_Ribbon_LoadSnapshots_Click(object sender, RoutedEventArgs e)
        {
            string filter = "";

            if (!RequestStopIntegrator())
            {
                return;
            }

            if (Tab != null && Tab.ViewModel != null)
            {
                CommunicationManager manager = Tab.ViewModel.GetDataObject("Synchro") as CommunicationManager;
                if (manager != null)
                {
                    filter = "Synchronization files (*.syn)|*.syn";
                }
                else
                {
                    CommunicationBase communication = Tab.ViewModel.GetDataObject("Communication") as CommunicationBase;
                    if (communication is CommunicationHysys)
                    {
                        filter = "Hysys files (*.hsc)|*.hsc";
                    }
                    else if (communication is CommunicationAPDynamics)
                    {
                        // The extension depends on Globals.ConnectionType, so the same
                        // communication type can require different case files.
                        if (Tab.Project.Globals.ConnectionType == ConnectionTypes.ACM)
                        {
                            filter = "ACM files (*.acmf)|*.acmf";
                        }
                        else if (Tab.Project.Globals.ConnectionType == ConnectionTypes.AspenDynamics)
                        {
                            filter = "Aspen Plus Dynamics (*.dynf)|*.dynf";
                        }
                    }
                    else
                    {
                        filter = "All files (*.*)|*.*";
                    }
                }

                OpenFileDialog dialog = new OpenFileDialog
                {
                    CheckFileExists = false,
                    InitialDirectory = ApplicationSessionInformation.ProjectsPath
                };
                dialog.Filter = filter;

                // CheckFileExists is off in the dialog, so the File.Exists check below is what
                // rejects a missing file.
                if (dialog.ShowDialog() == true)
                {
                    if (!File.Exists(dialog.FileName))
                    {
                        return;
                    }

                    try
                    {
                        Mouse.OverrideCursor = Cursors.AppStarting;
                        // The token comes from a local source that nothing here cancels. It is
                        // passed to Reader after the snapshot is loaded.
                        CancellationTokenSource cancellationSource = new CancellationTokenSource();
                        CancellationToken token = cancellationSource.Token;

                        // The manager is fetched again here because the earlier local was only
                        // used to choose the filter.
                        manager = Tab.ViewModel.GetDataObject("Synchro") as CommunicationManager;
                        if (manager != null)
                        {
                            manager.LoadSnapshot(dialog.FileName);
                        }
                        else
                        {
                            CommunicationBase communication = Tab.ViewModel.GetDataObject("Communication") as CommunicationBase;
                            communication.LoadSnapshot(dialog.FileName);
                            communication.Reader(null, token);
                        }
                    }
                    catch (Exception ex)
                    {
                        Injection.WriteLine(ex);
                    }
                    finally
                    {
                        Mouse.OverrideCursor = null;
                    }
                }
            }
        }

        /// <summary>
        /// Deleting a snapshot is supported only for CommunicationJSSim. Under a Synchro manager
        /// every CommunicationJSSim child is handled and the others are skipped without a message.
        /// A single communication of another type shows "Function not available."
        /// </summary>
        private void PART_Ribbon_DeleteSnapshot_Click(object sender, RoutedEventArgs e)
        {
            if (!RequestStopIntegrator())
            {
                return;
            }

            if (Tab != null)
            {
                CommunicationManager manager = Tab.ViewModel.GetDataObject("Synchro") as CommunicationManager;
                CommunicationBase communication = Tab.ViewModel.GetDataObject("Communication") as CommunicationBase;

                if (manager != null)
                {
                    foreach (CommunicationBase child in manager)
                    {
                        if (child is CommunicationJSSim)
                        {
                            child.DeleteSnapshot();
                        }
                    }
                }
                else
                {
                    if (communication is CommunicationJSSim)
                    {
                        communication.DeleteSnapshot();
                        return;
                    }
                    MessageBox.Show("Function not available.");
                }
            }
        }

        /// <summary>
        /// Reset follows the same rules as delete: only CommunicationJSSim sources are reset, and a
        /// single unsupported communication gets "Function not available."
        /// </summary>
        private void PART_Ribbon_Reset_Click(object sender, RoutedEventArgs e)
        {
            if (!RequestStopIntegrator())
            {
                return;
            }

            if (Tab != null)
            {
                CommunicationManager manager = Tab.ViewModel.GetDataObject("Synchro") as CommunicationManager;
                CommunicationBase communication = Tab.ViewModel.GetDataObject("Communication") as CommunicationBase;

                if (manager != null)
                {
                    foreach (CommunicationBase child in manager)
                    {
                        if (child is CommunicationJSSim)
                        {
                            child.Reset();
                        }
                    }
                }
                else
                {
                    if (communication is CommunicationJSSim)
                    {
                        communication.Reset();
                        return;
                    }
                    MessageBox.Show("Function not available.");
                }
            }
        }

        /// <summary>
        /// With a Synchro manager it sends "StartIntegrator". Otherwise it sends
        /// "CommunicationStartIntegrator" when a communication exists, and does nothing when
        /// neither exists.
        /// </summary>
        private void PART_Ribbon_Integrator_Start(object sender, RoutedEventArgs e)
        {
            if (Tab != null && Tab.ViewModel != null)
            {
                if (Tab.ViewModel.GetDataObject("Synchro") is CommunicationManager)
                {
                    Tab.ViewModel.RunCommand("StartIntegrator", null);
                    return;
                }
                if (Tab.ViewModel.GetDataObject("Communication") != null)
                {
                    Tab.ViewModel.RunCommand("CommunicationStartIntegrator", null);
                }
            }
        }

        /// <summary>
        /// Same routing as the start handler, using the stop commands.
        /// </summary>
        private void PART_Ribbon_Integrator_Stop(object sender, RoutedEventArgs e)
        {
            if (Tab != null && Tab.ViewModel != null)
            {
                if (Tab.ViewModel.GetDataObject("Synchro") is CommunicationManager)
                {
                    Tab.ViewModel.RunCommand("StopIntegrator", null);
                    return;
                }
                if (Tab.ViewModel.GetDataObject("Communication") != null)
                {
                    Tab.ViewModel.RunCommand("CommunicationStopIntegrator", null);
                }
            }
        }

        /// <summary>
        /// Toggles the project-wide watchdog flag and logs the new state. Tab must exist, because
        /// it is dereferenced without a check.
        /// </summary>
        private void PART_Ribbon_Watchdog_Click(object sender, RoutedEventArgs e)
        {
            Tab.Project.Globals.Watchdog = !Tab.Project.Globals.Watchdog;
            if (Tab.Project.Globals.Watchdog)
            {
                Logs.CurrentLog.AddNew("Watchdog enabled.", LogType.Info);
                return;
            }
            Logs.CurrentLog.AddNew("Watchdog disabled.", LogType.Info);
        }

        /// <summary>
        /// Toggle variant: sends the Synchro or single-communication state-change command, chosen
        /// the same way as start and stop.
        /// </summary>
        private void PART_Ribbon_Integrator_Click(object sender, RoutedEventArgs e)
        {
            if (Tab != null && Tab.ViewModel != null)
            {
                if (Tab.ViewModel.GetDataObject("Synchro") is CommunicationManager)
                {
                    Tab.ViewModel.RunCommand("SynchroChangeIntegratorState", null);
                    return;
                }
                if (Tab.ViewModel.GetDataObject("Communication") != null)
                {
                    Tab.ViewModel.RunCommand("ChangeIntegratorState", null);
                }
            }
        }

        /// <summary>
        /// Flips DisableAlarmSound, the value IsEnableAlarmChecked reports.
        /// </summary>
        private void PART_Ribbon_Alarms_Click(object sender, RoutedEventArgs e)
        {
            if (Tab != null)
            {
                Tab.Project.Globals.DisableAlarmSound = !Tab.Project.Globals.DisableAlarmSound;
            }
        }

        /// <summary>
        /// Pre-fills the dialog with the manager's SynSpeedMultipler or the communication's
        /// SimulationSpeedMultipler, defaulting to 1, and leaves it blank when the speed is 0 or
        /// negative. Empty input aborts. Otherwise the number is parsed with the current culture.
        /// For example, entering 2.5 sends "SetSpeed" 2.5 and relabels the button "Set speed
        /// (x2.5)". Non-numeric input throws inside the try and is logged.
        /// </summary>
        private void PART_Ribbon_Speed_Click(object sender, RoutedEventArgs e)
        {
            if (Tab == null || Tab.ViewModel == null)
            {
                return;
            }

            double speed = 1d;
            RibbonButton button = sender as RibbonButton;
            CommunicationManager manager = Tab.ViewModel.GetDataObject("Synchro") as CommunicationManager;
            CommunicationBase communication = Tab.ViewModel.GetDataObject("Communication") as CommunicationBase;

            if (manager != null)
            {
                speed = manager.SynSpeedMultipler;
            }
            else if (communication != null)
            {
                speed = communication.SimulationSpeedMultipler;
            }

            string currentSpeed = "";
            if (speed > 0d)
            {
                currentSpeed = speed.ToString();
            }

            try
            {
                IS.Controls.AOTInputDialog dialog = new IS.Controls.AOTInputDialog
                {
                    Title = "Speed",
                    InputText = currentSpeed,
                    Description = "Real Time Factor"
                };
                dialog.SetValue(AOTHelpProvider.HelpIdProperty, "38");
                dialog.ShowDialog();

                string input = dialog.InputText;
                if (input == null || input == "")
                {
                    return;
                }

                speed = Convert.ToDouble(input);

                if (manager != null)
                {
                    Tab.ViewModel.RunCommand("SynchroSetSpeed", speed);
                }
                else if (Tab.ViewModel.GetDataObject("Communication") != null)
                {
                    Tab.ViewModel.RunCommand("SetSpeed", speed);
                }

                // The button is null when the handler is called from SetSpeedCommand, so only
                // direct ribbon clicks update the label.
                if (button != null)
                {
                    button.Label = string.Format("Set speed (x{0})", speed);
                }
            }
            catch (Exception ex)
            {
                Logs.CurrentLog.AddNew("Trying to change speed.", LogType.Error);
                Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// Marks every alarm of the single communication as acknowledged.
        /// </summary>
        private void PART_Ribbon_Alarms_Acknowledge_All_Click(object sender, RoutedEventArgs e)
        {
            if (Tab != null && Tab.ViewModel != null)
            {
                CommunicationBase communication = Tab.ViewModel.GetDataObject("Communication") as CommunicationBase;
                if (communication == null)
                {
                    return;
                }
                foreach (AlarmVariable alarm in communication.Alarms)
                {
                    alarm.Status = AlarmStatuses.Acknowledged;
                }
            }
        }

        /// <summary>
        /// Acknowledges only the alarms whose IsSelected flag is set. The others keep their status.
        /// </summary>
        private void PART_Ribbon_Alarms_Acknowledge_Selected_Click(object sender, RoutedEventArgs e)
        {
            if (Tab != null && Tab.ViewModel != null)
            {
                CommunicationBase communication = Tab.ViewModel.GetDataObject("Communication") as CommunicationBase;
                if (communication == null)
                {
                    return;
                }
                foreach (AlarmVariable alarm in communication.Alarms.Where(x => x.IsSelected))
                {
                    alarm.Status = AlarmStatuses.Acknowledged;
                }
            }
        }

        /// <summary>
        /// A Synchro manager takes precedence and makes its own sources visible. Otherwise the
        /// single communication is made visible. With neither, nothing happens.
        /// </summary>
        private void PART_Ribbon_MakeHysysVisible_Click(object sender, RoutedEventArgs e)
        {
            if (Tab == null || Tab.ViewModel == null)
            {
                return;
            }

            object synchro = Tab.ViewModel.GetDataObject("Synchro");
            if (synchro != null)
            {
                (synchro as CommunicationManager).MakeVisible();
                return;
            }

            object communication = Tab.ViewModel.GetDataObject("Communication");
            if (communication == null)
            {
                return;
            }
            (communication as CommunicationBase).MakeVisible();
        }

        /// <summary>
        /// Builds a new performance window on every click, unlike the communication and OPC
        /// windows, and keeps no reference to it. BuildUp runs before SubscribeEvents and Show.
        /// </summary>
        private void PART_Ribbon_PerformanceIndex_Click(object sender, RoutedEventArgs e)
        {
            if (Tab == null || Tab.ViewModel == null)
            {
                return;
            }

            ISPerformanceIndexWindow window = new ISPerformanceIndexWindow(Tab.ViewModel.GetDataObject("Communication") as CommunicationBase);
            UnityContainer.BuildUp(window);
            window.SubscribeEvents();
            window.Show();
        }

        /// <summary>
        /// Validates that the source matches the project type: a CommunicationManager for Synchro
        /// projects, a CommunicationBase otherwise. Then it destroys any running sequence and hides
        /// the toolbar before the file dialog, so cancelling the dialog still leaves no sequence
        /// running. A chosen XML file is started through "StartSequence".
        /// </summary>
        private void PART_Ribbon_ExecuteSequence_Click(object sender, RoutedEventArgs e)
        {
            if (Tab == null || Tab.ViewModel == null)
            {
                MessageBox.Show(AOTResource.MESSAGE_OPEN_PROJECT_FIRST, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (Tab.Project.ProjectType == ProjectTypes.Synchro)
            {
                if (!(Tab.ViewModel.GetDataObject("Synchro") is CommunicationManager))
                {
                    MessageBox.Show(AOTResource.MESSAGE_OPEN_PROJECT_FIRST, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
            else if (!(Tab.ViewModel.GetDataObject("Communication") is CommunicationBase))
            {
                MessageBox.Show(AOTResource.MESSAGE_OPEN_PROJECT_FIRST, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            ViewModel.RunCommand("DestroySequence", null);
            HideSequencerToolbar();

            OpenFileDialog dialog = new OpenFileDialog
            {
                CheckFileExists = false,
                Filter = "XML files (*.xml)|*.xml",
                InitialDirectory = ApplicationSessionInformation.ProjectsPath
            };

            if (dialog.ShowDialog() == true)
            {
                if (!File.Exists(dialog.FileName))
                {
                    return;
                }

                try
                {
                    Mouse.OverrideCursor = Cursors.AppStarting;
                    ViewModel.RunCommand("StartSequence", dialog.FileName);
                    PauseOrResumeSequencer = false;
                    ShowSequencerToolbar = true;
                }
                catch (Exception ex)
                {
                    Injection.WriteLine(ex);
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Works from LastFileOpened, so it needs a project opened or activated earlier whose file
        /// still exists on disk.
        /// </summary>
        private void PART_Ribbon_UpdateProject_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(LastFileOpened) || !File.Exists(LastFileOpened))
            {
                MessageBox.Show("Please open a project first.", AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            new wUpdateProject { CasePath = LastFileOpened }.ShowDialog();
        }

        private void PART_Ribbon_StartOpcServer_Click(object sender, RoutedEventArgs e)
        {
            StartOpcServer(false);
        }

        /// <summary>
        /// Disposes the window before clearing the field, so the next StartOpcServer builds a new
        /// one.
        /// </summary>
        private void _opcServerWindow_Closed(object sender, EventArgs e)
        {
            _opcServerWindow.Dispose();
            _opcServerWindow = null;
        }

        /// <summary>
        /// Hides the sequencer toolbar through the dispatcher when a sequence reports that it has
        /// finished.
        /// </summary>
        private void _Sequencer_Finished(object sender, EventArgs e)
        {
            HideSequencerToolbar();
        }

        #endregion

        #region IAOTCommonControl

        /// <summary>
        /// Members below implement IAOTCommonControl. Most return fixed metadata the host reads to
        /// place and describe this module.
        /// </summary>
        public ICommand Command { get; set; }

        public Guid ID
        {
            // A fixed identifier parsed from the same literal on every read.
            get { return new Guid("5B71E470-3B78-4030-918A-2A4460A0F567"); }
        }

        public string NameID
        {
            get { return "PLUGIN_RUNTIME_NAME"; }
        }

        public string GroupID
        {
            get { return "MENU_MODULES"; }
        }

        public int GroupOrder
        {
            get { return 100; }
        }

        public string SubGroupID
        {
            get { return "MENU_MODULES_RUNTIME"; }
        }

        public int SubGroupOrder
        {
            get { return 100; }
        }

        public int Order
        {
            get { return 0; }
        }

        public string DescriptionID
        {
            get { return "PLUGIN_RUNTIME_DESCRIPTION"; }
        }

        public string Author
        {
            get { return "Example Software Ltd."; }
        }

        public string Version
        {
            get { return "2.1.3"; }
        }

        public bool AllowMultiple
        {
            // True lets the host open more than one runtime screen. Each instance keeps its own
            // tab and windows.
            get { return true; }
        }

        public ImageSource Icon
        {
            // A new BitmapImage is created on every read from the RuntimeIcon pack URI.
            get { return new BitmapImage(new Uri(RuntimeIcon)); }
        }

        public bool ForceLoad
        {
            get { return false; }
        }

        public object RuntimeControlResources
        {
            get { return null; }
        }

        public void Initialize()
        {
        }

        public IConfiguration Configuration
        {
            // Returns a new Configuration instance on every read.
            get { return new Configuration(); }
        }

        public void ApplySecurity()
        {
        }

        /// <summary>
        /// Closes the three secondary windows. The communication and OPC windows clear their own
        /// fields through their Closed handlers, and the OPC window is also disposed there. Then
        /// the displayed tab and the property grid are disposed, "Close" is sent to the view model,
        /// and Memory.DoCleanUp runs last.
        /// </summary>
        public void Dispose()
        {
            if (_communicationWindow != null)
            {
                _communicationWindow.Close();
            }
            if (_opcServerWindow != null)
            {
                _opcServerWindow.Close();
            }
            if (findTagWindow != null)
            {
                findTagWindow.Close();
                findTagWindow = null;
            }
            if (PART_Runtime_Container.Content is ISRuntimeTab)
            {
                (PART_Runtime_Container.Content as ISRuntimeTab).Dispose();
            }
            PART_PropertyGrid.Dispose();
            if (ViewModel != null)
            {
                ViewModel.RunCommand("Close", null);
            }
            Memory.DoCleanUp();
        }

        public void Initialize(IAOTViewModel vm)
        {
        }

        /// <summary>
        /// Closing and Dispose run the same teardown.
        /// </summary>
        public void Closing()
        {
            Dispose();
        }

        /// <summary>
        /// Dispatches host commands by name. Unknown names are ignored. "NewProject" takes a list
        /// of [file, optional bool simulate, optional communication view model] and does not record
        /// history. For example, ["a.zip", true, vm] opens a.zip with simulate true and stores vm.
        /// "OPEN" needs exactly [file, view model] and goes through Open(string). "ActivateProject"
        /// needs two items and uses only the second.
        /// </summary>
        public void RunCommand(string commandname, object args)
        {
            switch (commandname)
            {
                case "NewProject":
                {
                    List<object> arguments = args as List<object>;
                    if (arguments == null || arguments.Count < 1)
                    {
                        return;
                    }
                    if (arguments.First() == null)
                    {
                        return;
                    }

                    // ToString lets a non-string first argument, such as a path object, still
                    // supply the file name.
                    string file = arguments.First().ToString();
                    bool simulate = false;
                    if (arguments.Count > 1)
                    {
                        // A non-bool second argument leaves simulate false rather than failing.
                        bool? simulateArgument = arguments[1] as bool?;
                        if (simulateArgument.HasValue)
                        {
                            simulate = simulateArgument.Value;
                        }
                        if (arguments.Count > 2)
                        {
                            CommunicationViewModel = arguments[2] as IAOTViewModel;
                        }
                    }
                    NewProject(file, simulate, false);
                    break;
                }
                // The argument count must be exactly two. Other counts, or args that are not a
                // List<object>, are ignored.
                case "OPEN":
                {
                    if (args != null)
                    {
                        List<object> arguments = args as List<object>;
                        if (arguments != null && arguments.Count == 2)
                        {
                            string file = arguments[0] as string;
                            CommunicationViewModel = arguments[1] as IAOTViewModel;
                            PART_Ribbon_Open_Click(file);
                        }
                    }
                    break;
                }
                case "CLOSE":
                    PART_Ribbon_Close_Click(null, null);
                    break;
                // The first list item is not used. The file path comes from the view model's
                // project in ActivateProject.
                case "ActivateProject":
                {
                    if (args != null)
                    {
                        List<object> arguments = args as List<object>;
                        if (arguments != null && arguments.Count == 2)
                        {
                            CommunicationViewModel = arguments[1] as IAOTViewModel;
                            ActivateProject();
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Re-opens the project the view model already holds, taken from
        /// AOTRuntimeViewModel.Project.OriginalZipPath. It returns silently when the view model is
        /// not that type, has no project, or the file is gone. It differs from NewProject in
        /// skipping history in test-project mode, calling Tab.Activate instead of Tab.Open, and not
        /// wiring RunAndStopButtonEnabledChecking.
        /// </summary>
        private void ActivateProject()
        {
            try
            {
                if (ViewModel == null)
                {
                    return;
                }

                AOTRuntimeViewModel runtimeViewModel = ViewModel as AOTRuntimeViewModel;
                if (runtimeViewModel == null || runtimeViewModel.Project == null)
                {
                    return;
                }

                if (!File.Exists(runtimeViewModel.Project.OriginalZipPath))
                {
                    return;
                }

                LastFileOpened = runtimeViewModel.Project.OriginalZipPath;
                PART_Runtime_Container.Content = null;

                // Test-project sessions are kept out of the recent-file history.
                if (!runtimeViewModel.IsTestProjectMode)
                {
                    ApplicationSessionInformation.History.AddFile(new HistoryObj(runtimeViewModel.Project.OriginalZipPath, HistoryObj.HistoryType.Runtime));
                }

                Tab = new ISRuntimeTab();
                UnityContainer.BuildUp(Tab);
                Tab.ViewModel = ViewModel;
                Tab.Initialise(ViewModel.GetDataObject(string.Empty) as ProjectRuntime);
                Tab.CommunicationHasFinishedLoading += Tab_CommunicationHasFinishedLoading;
                Tab.ShapeSelectionChanged += ISRuntimeTab_ShapeSelectionChanged;
                Tab.Activate(LastFileOpened);

                PART_Runtime_Container.Content = Tab;

                Logs.CurrentLog.AddNew(string.Format("Activating Runtime file {0} ...", LastFileOpened), LogType.Info);
                ApplicationSessionInformation.AnyJobMade = true;
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }

        public void SelectTab(object TabItemTag)
        {
        }

        public void UpdateViews()
        {
        }

        public void AddTabItem(object ItemControl)
        {
        }

        public void RemoveTabItem(object TabItemTag)
        {
        }

        /// <summary>
        /// A new vertical gradient brush is built on every read. Two close stops, at 0.456 and
        /// 0.465, share one color, leaving a flat band before the last stop.
        /// </summary>
        public Brush TabBrush
        {
            get
            {
                return new LinearGradientBrush
                {
                    StartPoint = new Point(0.5, 0d),
                    EndPoint = new Point(0.5, 1d),
                    GradientStops =
                    {
                        new GradientStop((Color)ColorConverter.ConvertFromString("#FFFFFFFF"), 0d),
                        new GradientStop((Color)ColorConverter.ConvertFromString("#FFF7ECEA"), 0.152),
                        new GradientStop((Color)ColorConverter.ConvertFromString("#FFF0DBD7"), 0.456),
                        new GradientStop((Color)ColorConverter.ConvertFromString("#FFF0DBD7"), 0.465),
                        new GradientStop((Color)ColorConverter.ConvertFromString("#FFDBA9A0"), 1d)
                    }
                };
            }
        }

        public MenusContainer MenuItems
        {
            get { return null; }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        private void NotifyPropertyChanged(string propName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion
    }
}
