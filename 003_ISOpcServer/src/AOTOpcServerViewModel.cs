/*
 * A tab view model that starts and stops external OPC server processes for a project, driven by
 * string commands sent to RunCommand. The start commands unpack a CommandComplexParameter and look
 * for the server executable under the application's main path. They then create a Server or
 * UAServer wrapper bound to the given communication and append a success flag to the parameter's
 * Results list. StopServer either kills every server process of one kind or disposes the wrapper
 * this instance holds. Project arrives through SetDataObject and is announced through
 * PropertyChanged.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Communication;
using IS.Core;
using IS.Helper;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;

namespace IS.OpcServer
{
    public class AOTOpcServerViewModel : AOTBasicViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// DA server wrapper, assigned only when StartDAserver gets past both checks; StopServer
        /// disposes and clears it when the project's server type is OPCDA.
        /// </summary>
        private Server _opc_server;
        /// <summary>
        /// UA counterpart of _opc_server, cleared by StopServer when the project's server type is
        /// OPCUA.
        /// </summary>
        private UAServer _opc_uaserver;

        #region Construction/Destruction
        public AOTOpcServerViewModel(IUnityContainer container, IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
            UnityContainer = container;
            Type = "AOTOpcServerViewModel";
            Name = AOTResource.TAB_DEFAULT_OPCSERVER_NAME;
        }

        /// <summary>
        /// Leaves EventAggregator null, so the "CloseScreen" command needs it to be set later
        /// before it runs.
        /// </summary>
        public AOTOpcServerViewModel()
        {
            EventAggregator = null;
            UnityContainer = null;
            Type = "AOTOpcServerViewModel";
            Name = AOTResource.TAB_DEFAULT_OPCSERVER_NAME;
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(property));}
        }
        #endregion

        private Project _project;
        public Project Project
        {
            get { return _project; }
            set {
                _project = value;
                OnPropertyChanged("Project");
            }
        }

        /// <summary>
        /// Unknown names fall through to the project; only "HistoryType" returns something else,
        /// the Opc history category.
        /// </summary>
        public override object GetDataObject(string name)
        {
            switch (name)
            {
                case "Project": return Project;
                case "HistoryType": return Helper.HistoryObj.HistoryType.Opc;
                default: return Project;
            }
        }

        public override void SetDataObject(string name, object data)
        {
            // Anything that is not a Project, null included, sets Project to null and still raises
            // PropertyChanged.
            Project = data as Project;
        }

        /// <summary>
        /// The method returns nothing, so commands that answer add a value to the Results list of
        /// their CommandComplexParameter; "InitializeProject" and unknown names do nothing.
        /// </summary>
        public override void RunCommand(string commandname, object args)
        {
            switch (commandname)
            {
                case "InitializeProject":
                    break;
                case "Close":
                    if (Parent != null && Parent.Children != null)
                        Parent.Children.Remove(this as IAOTViewModel);

                    Parent = null;
                    break;
                case "StartDAserver":
                    CommandComplexParameter sddas = args as CommandComplexParameter;
                    // Exactly six parameters are needed, in order: the communication, four strings
                    // and a bool; any other shape returns without adding a result, leaving Results
                    // empty for the caller.
                    if (sddas == null || sddas.Parameters == null || sddas.Parameters.Count != 6) return;

                    ICommunication communication_ = sddas.Parameters[0] as ICommunication;
                    string PrgidServer = sddas.Parameters[1] as string;
                    string PrgidCurrServer = sddas.Parameters[2] as string;
                    string NameServer = sddas.Parameters[3] as string;
                    string NameCurrServer = sddas.Parameters[4] as string;
                    // The direct cast throws if the sixth item is null or not a bool, and nothing
                    // here catches it.
                    bool VarName = (bool)sddas.Parameters[5];
                    bool ok_ = StartDAserver(communication_, PrgidServer, PrgidCurrServer, NameServer, NameCurrServer, VarName);
                    sddas.Results.Add(ok_);
                    break;
                case "StartUAserver":
                    CommandComplexParameter sslat = args as CommandComplexParameter;
                    // Needs exactly two parameters, the communication and a bool; otherwise no
                    // result is added.
                    if (sslat == null || sslat.Parameters == null || sslat.Parameters.Count != 2) return;

                    ICommunication communication = sslat.Parameters[0] as ICommunication;
                    bool Name = (bool)sslat.Parameters[1];
                    bool ok = StartUAserver(communication, Name);
                    sslat.Results.Add(ok);
                    break;
                case "StopServer":
                    // Unlike the start commands, args here is the communication itself, not a
                    // CommandComplexParameter.
                    ICommunication comm = args as ICommunication;
                    if (comm == null) return;

                    StopServer(comm);
                    break;
                case "IsExistingVM":
                    CommandComplexParameter iev = args as CommandComplexParameter;
                    if (iev == null) return;

                    // Yes adds true and No adds false to Results; closing the box counts as Yes,
                    // since only No is tested.
                    MessageBoxResult rs = MessageBox.Show(AOTResource.OPCServerIsAlreadyOpened, 
                                                          AOTResource.OPCServer_Is_Already_Open, MessageBoxButton.YesNo, 
                                                          MessageBoxImage.Exclamation);
                    if (rs == MessageBoxResult.No)
                    {
                        iev.Results.Add(false);
                    }
                    else { iev.Results.Add(true); }
                    break;
                case "CloseScreen":
                    AOTCloseScreensEventArgs e = new AOTCloseScreensEventArgs();
                    // The pane name comes from DataId through MakeLegalPaneName, so the published
                    // event names this model's pane.
                    e.PaneNames.Add(MakeLegalPaneName(DataId.ToString()));
                    EventAggregator.GetEvent<AOTCloseScreensEvent>().Publish(e);

                    // Same detachment from the parent as "Close", but done only after the close
                    // event is published.
                    if (Parent != null && Parent.Children != null)
                        Parent.Children.Remove(this as IAOTViewModel);

                    Parent = null;
                    break;
            }
        }

        /// <summary>
        /// Returns true once StartDAService returns. Returns false if the executable is missing, if
        /// communication is null, or if anything throws; after an exception, StopServer runs with
        /// the same communication.
        /// </summary>
        private bool StartDAserver(ICommunication communication, string PrgidServer, string PrgidCurrServer, string NameServer, 
                                   string NameCurrServer, bool VarName)
        {
            try
            {
                string opcservereFilename = string.Format("{0}{1}", "DAServer\\DANSrvNet4.exe", "");
                string opcserverPath = ApplicationSessionInformation.MainAppPath;
                if (Help.Is32BitProcess)
                {
                    opcservereFilename = string.Format("DAServer\\{0}", "DANSrvNet4.exe");
                }
                else if (Help.Is64BitProcess)
                {
                    opcservereFilename = string.Format("DAServer\\{0}", "DANSrvNet4.exe");
                }

                // For example, with MainAppPath "C:\App" the result is
                // "C:\App\DAServer\DANSrvNet4.exe".
                opcserverPath = Path.Combine(opcserverPath, opcservereFilename);
                // The file check runs before the communication check, so a missing executable is
                // reported even when no communication is open.
                if (!File.Exists(opcserverPath))
                {
                    Logs.CurrentLog.AddNew(string.Format("'{0}' opc server executable does not exist in installation folder.", opcservereFilename),
                                           LogType.Warning);
                    return false;
                }

                if (communication == null)
                {
                    Logs.CurrentLog.AddNew("Please open a communication first.", LogType.Warning);
                    return false;
                }

                // Only assigned once both checks pass, so a failed check leaves any earlier
                // wrapper in place.
                _opc_server = new Server(opcserverPath, communication, PrgidServer, PrgidCurrServer, NameServer, NameCurrServer, VarName);
                _opc_server.StartDAService();
                return true;
            }
            catch (Exception exception)
            {
                Logs.CurrentLog.AddNew(string.Format("OPC server could not be started. Error: {0}", exception.Message), LogType.Warning);
                StopServer(communication);
            }

            return false;
        }

        /// <summary>
        /// Same flow as StartDAserver, but for the UA executable and _opc_uaserver, passing one
        /// bool to UAServer.
        /// </summary>
        private bool StartUAserver(ICommunication communication, bool Name)
        {
            try
            {
                string opcservereFilename = string.Format("{0}{1}", "UAServer\\uaPLUS.Net4.exe", "");
                string opcserverPath = ApplicationSessionInformation.MainAppPath;

                opcserverPath = Path.Combine(opcserverPath, opcservereFilename);
                if (!File.Exists(opcserverPath))
                {
                    Logs.CurrentLog.AddNew(string.Format("'{0}' opc server executable does not exist in installation folder.", opcservereFilename),
                                           LogType.Warning);
                    return false;
                }

                if (communication == null)
                {
                    Logs.CurrentLog.AddNew("Please open a communication first.", LogType.Warning);
                    return false;
                }

                _opc_uaserver = new UAServer(opcserverPath, communication, Name);
                _opc_uaserver.StartUAService();
                return true;
            }
            catch (Exception exception)
            {
                Logs.CurrentLog.AddNew(string.Format("OPC server could not be started. Error: {0}", exception.Message), LogType.Warning);
                StopServer(communication);
            }

            return false;
        }

        /// <summary>
        /// A null communication is ignored, which also covers the catch blocks above when no
        /// communication was given.
        /// </summary>
        private void StopServer(ICommunication communication)
        {
            if (communication == null) return;
            // A CommunicationManager asks which internal server type it runs and kills every
            // process of that kind through the static KillAllServers. A null or empty answer kills
            // nothing, and any answer other than "OPCDA" goes to UAServer.
            if (communication is CommunicationManager)
            {
                string opcservertypes = ((CommunicationManager)communication).InternalOPCServerName();
                if(!string.IsNullOrEmpty(opcservertypes))
                {
                     if(opcservertypes == "OPCDA") Server.KillAllServers();
                     else UAServer.KillAllServers();
                }

                return;
            }

            // Any other communication is cast to CommunicationBase, so a type not derived from it
            // throws here. The project's OPCServerType picks which wrapper to dispose; any other
            // type leaves both in place.
            if (((CommunicationBase)communication)._Project.Globals.OPCServerType == OPCServerTypes.OPCDA)
            {
                if (_opc_server != null)
                    _opc_server.Dispose();
                _opc_server = null;
            }
            else if (((CommunicationBase)communication)._Project.Globals.OPCServerType == OPCServerTypes.OPCUA)
            {
                if (_opc_uaserver != null)
                    _opc_uaserver.Dispose();
                _opc_uaserver = null;
            }

        }
    }
}
