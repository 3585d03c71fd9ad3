/*
 * Holds a project and a communication object as bindable properties, and answers string-keyed data
 * requests and commands from a host. The "LoadCommunicationFile" command queues LoadFile on the
 * thread pool. LoadFile reads a project from a zip file and picks a communication implementation
 * from the project type, the connection type and the OPC server type. It then passes the result,
 * which may be null, through the dispatcher to LoadFileFinished, which sets Communication and
 * raises CommunicationFinishedLoading. Other commands create a fresh ProjectCommunication, detach
 * the view model from its parent, report the zip path, or forward state toggles to the current
 * communication.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Threading;

using Microsoft.Practices.Composite.Events;
using Unity;

using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.AspenOperatorTraining.Infrastructure;

using IS.Core;
using IS.Helper;


namespace IS.Communication
{
    public class AOTCommunicationViewModel : AOTBasicViewModel, INotifyPropertyChanged
    {
        #region VARIABLES

        private MenuContainer _menuIntegrator;
        private Project _project;
        private ICommunication _communication;

        #endregion


        #region PROPERTIES

        /// <summary>
        /// Raised after every load attempt, including a missing file or a failed load, on the
        /// dispatcher's thread. Handlers should therefore check Communication for null.
        /// </summary>
        public event EventHandler CommunicationFinishedLoading;
        public Project Project
        {
            get { return _project; }
            set
            {
                _project = value;
                OnPropertyChanged("Project");
            }
        }
        public ICommunication Communication
        {
            get { return _communication; }
            set
            {
                _communication = value;
                OnPropertyChanged("Communication");
            }
        }

        #endregion


        #region DELAGATES

        private delegate void LoadFileFinishedDelegate(ICommunication communication);

        #endregion


        #region INITIALISATORS

        public AOTCommunicationViewModel(IUnityContainer container, IEventAggregator eventAggregator)
            : base()
        {
            EventAggregator = eventAggregator;
            UnityContainer = container;

            Type = "AOTCommunicationViewModel";

            Name = AOTResource.TAB_DEFAULT_COMMUNICATION_NAME;
        }
        public AOTCommunicationViewModel()
            : base()
        {
            EventAggregator = null;
            UnityContainer = null;

            Type = "AOTCommunicationViewModel";

            Name = AOTResource.TAB_DEFAULT_OPCSERVER_NAME;
        }

        #endregion


        #region INTERFACE INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion


        #region INTERFACE IAOTViewModel


        /// <summary>
        /// Unknown names fall back to Project. "HistoryType" always returns the OPC history
        /// constant, whatever the current state.
        /// </summary>
        public override object GetDataObject(string name)
        {
            switch (name)
            {
                case "Project": return Project;
                case "Communication": return Communication;
                case "HistoryType": return HistoryObj.HistoryType.OPC_HISTORY;
                default: return Project;
            }
        }
        /// <summary>
        /// The "as" casts give null for data of the wrong type rather than throwing, so the target
        /// property is cleared instead of the call failing.
        /// </summary>
        public override void SetDataObject(string name, Object data)
        {
            switch (name)
            {
                case "Project": Project = data as Project; break;
                case "Communication":
                    // CommunicationManager is tested first. Data that is neither a
                    // CommunicationManager nor a CommunicationBase leaves Communication null.
                    if (data is CommunicationManager)
                        Communication = data as CommunicationManager;
                    else
                        Communication = data as CommunicationBase;
                    break;
                default: Project = data as Project; break;
            }
        }
        public override void RunCommand(string commandname, object args)
        {
            switch (commandname)
            {
                case "InitializeProject":

                    // Args that are not a bool, including null, mean simulation is off.
                    bool? simulate = args as bool?;
                    if (simulate == null)
                        simulate = false;

                    Project project = new ProjectCommunication();
                    Project = project;
                    Project.Globals.Simulate = simulate.Value;

                    break;
                case "Close":

                    // The view model is removed from the parent's Children before Parent is
                    // cleared, because the removal needs the reference.
                    if (Parent != null && Parent.Children != null)
                        Parent.Children.Remove(this);

                    Parent = null;

                    break;

                case "GetFileLocation":

                    CommandComplexParameter data = args as CommandComplexParameter;
                    // Nothing is added unless both the parameter object and a project exist.
                    if (data != null && Project != null)
                        data.Results.Add(Project.OriginalZipPath);

                    break;

                case "ChangeThreadsState":

                    if (Communication != null)
                        Communication.ChangeThreadsState();

                    break;

                case "ChangeIntegratorState":

                    if (Communication != null)
                        Communication.ChangeIntegratorState();

                    break;

                case "LoadCommunicationFile":

                    string filepath = args as string;
                    // A null or empty path is ignored. The load runs on a pool thread, so the
                    // caller gets no result here and must wait for CommunicationFinishedLoading.
                    if (!String.IsNullOrEmpty(filepath))
                        ThreadPool.QueueUserWorkItem(new WaitCallback(LoadFile), filepath);

                    break;
            }
        }

        private void LoadFile(object status)
        {
            ICommunication communication = null;

            try
            {
                string filepath = (string)status;

                // Returning here still runs the finally block below, so Communication is set to
                // null and the event still fires.
                if (!File.Exists(filepath))
                    return;

                // communication persistency
                Project project = Project.LoadFromZip(filepath);

                // For example, Normal with OPC and OPCUA creates a CommunicationOpcUA, and Normal
                // with OPCServer and OPCDA creates a CommunicationOPCServer. If the OPC server
                // type matches neither branch, communication stays null and no exception is
                // thrown.
                switch (project.ProjectType)
                {
                    case ProjectTypes.Normal:

                        switch (project.Globals.ConnectionType)
                        {
                            case ConnectionTypes.OPC:
                                if (project.Globals.OPCServerType == OPCServerTypes.OPCDA)
                                    communication = new CommunicationOpc(project, true);
                                else if (project.Globals.OPCServerType == OPCServerTypes.OPCUA)
                                    communication = new CommunicationOpcUA(project, true);
                                break;

                            case ConnectionTypes.OPCServer:
                                if (project.Globals.OPCServerType == OPCServerTypes.OPCDA)
                                    communication = new CommunicationOPCServer(project, true);
                                else if (project.Globals.OPCServerType == OPCServerTypes.OPCUA)
                                    communication = new CommunicationOPCUAServer(project, true);
                                break;

                            case ConnectionTypes.Hysys:

                                communication = new CommunicationHysys(project, true);
                                // The menu toggle is synced with the integrator state only when a
                                // menu container is present.
                                if(_menuIntegrator!=null)
                                    _menuIntegrator.CurrentToggleValue = ((communication as CommunicationHysys).IsIntegratorRunning);

                                break;

                            case ConnectionTypes.ACM:
                            case ConnectionTypes.AspenDynamics:

                                // When a container is available, the new object is passed through
                                // BuildUp so the container can inject its dependencies. Otherwise
                                // it is used as constructed.
                                communication = UnityContainer == null ? new CommunicationAPDynamics(project, true) : UnityContainer.BuildUp(new CommunicationAPDynamics(project, true));
                                if (_menuIntegrator != null)
                                    _menuIntegrator.CurrentToggleValue = ((communication as CommunicationAPDynamics).IsIntegratorRunning);

                                break;

                            default:
                                // Like every exception in the try block, this is caught below, so
                                // the finally block passes null on.
                                throw new NotSupportedException();
                        }

                        break;

                    case ProjectTypes.Synchro:

                        communication = new CommunicationManager(project, true);
                        // The order is construct, then BuildUp, then Initialise with the same
                        // project, so Initialise runs after the container has injected
                        // dependencies.
                        UnityContainer.BuildUp((CommunicationManager)communication);
                        (communication as CommunicationManager).Initialise(project, true);

                        break;

                    default:
                        throw new NotSupportedException();
                }

                Logs.CurrentLog.AddNew(String.Format("Communication file opened: {0}", filepath), LogType.INFO);

            }
            catch (Exception e)
            {
                // The exception is logged here and goes no further, so nothing escapes the pool
                // thread.
                Injection.WriteLine(e);
            }
            finally
            {
                // Invoke blocks this worker until LoadFileFinished has run on the dispatcher's
                // thread at Background priority. Because this is in the finally block, it happens
                // on success, on an early return and on failure.
                LoadFileFinishedDelegate method = LoadFileFinished;
                Base.Dispatcher.Invoke(method, DispatcherPriority.Background, communication);
            }

        }
        private void LoadFileFinished(ICommunication communication)
        {
            // The previous Communication is replaced even when the load produced null.
            // PropertyChanged fires first, then CommunicationFinishedLoading.
            Communication = communication;
            OnCommunicationFinishedLoading();
        }
        private void OnCommunicationFinishedLoading()
        {
            if (CommunicationFinishedLoading != null)
                CommunicationFinishedLoading(this, new EventArgs());
        }

        #endregion
    }
}
