using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Communication;
using IS.Core;

namespace IS.OpcServer
{
    /// <summary>
    /// The OPC server tab: the communication whose variables are served, and buttons that start
    /// and stop the DA or UA server through the view model.
    /// </summary>
    public partial class OpcServerControl : UserControl, IAOTCommonControl
    {
        private readonly ServerConfig _Config = new ServerConfig();
        private bool _Started;

        public OpcServerControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(IAOTViewModel), typeof(OpcServerControl), new PropertyMetadata(null));

        public IAOTViewModel ViewModel
        {
            get { return (IAOTViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public static readonly DependencyProperty TabTitleProperty = DependencyProperty.Register("TabTitle", typeof(string), typeof(OpcServerControl), new UIPropertyMetadata(AOTResource.TAB_DEFAULT_OPCSERVER_NAME));

        public string TabTitle
        {
            get { return (string)GetValue(TabTitleProperty); }
            set { SetValue(TabTitleProperty, value); }
        }

        private ICommunication Communication
        {
            get { return PART_Communication.Communication; }
        }

        /// <summary>
        /// "NEW" and "OPEN" take [file or "", communication view model]; "OPEN" loads the file's
        /// communication.
        /// </summary>
        public void RunCommand(string commandname, object args)
        {
            switch (commandname)
            {
                case "NEW":
                case "OPEN":
                    List<object> parameters = args as List<object>;
                    if (parameters == null || parameters.Count < 2) return;

                    PART_Communication.ViewModel = parameters[1] as IAOTViewModel;
                    string file = parameters[0] as string;
                    if (commandname == "OPEN" && !string.IsNullOrEmpty(file))
                    {
                        TabTitle = Path.GetFileNameWithoutExtension(file);
                        PART_Communication.RunCommand("OPEN", file);
                    }
                    break;
                case "DISPOSE":
                    Dispose();
                    break;
            }
        }

        /// <summary>
        /// Serves a communication that is already open (the runtime's), starting the server kind
        /// its project names when asked to.
        /// </summary>
        public void LoadCommunication(ICommunication communication, bool startAutomatically)
        {
            PART_Communication.ViewModel.SetDataObject("Communication", communication);
            if (startAutomatically && communication != null)
                Start();
        }

        /// <summary>
        /// Starts the server kind the project names, the kind "StopServer" stops: DA for OPCDA, UA
        /// for OPCUA, none for any other kind. With no communication the view model asks for one.
        /// </summary>
        private void Start()
        {
            CommunicationManager manager = Communication as CommunicationManager;
            string kind = manager != null ? manager.InternalOPCServerName()
                                          : Communication != null ? ((CommunicationBase)Communication)._Project.Globals.OPCServerType.ToString() : null;
            if (kind == "OPCUA")
                StartUA();
            else if (kind == "OPCDA" || kind == null)
                StartDA();
        }

        private void StartDA()
        {
            CommandComplexParameter parameter = new CommandComplexParameter();
            parameter.Parameters.Add(Communication);
            parameter.Parameters.Add(_Config.PrgidServer);
            parameter.Parameters.Add(_Config.PrgidCurrServer);
            parameter.Parameters.Add(_Config.NameServer);
            parameter.Parameters.Add(_Config.NameCurrServer);
            parameter.Parameters.Add(PART_ExportTagsByName.IsChecked == true);
            ViewModel.RunCommand("StartDAserver", parameter);
            ShowResult(parameter, "OPC DA");
        }

        private void StartUA()
        {
            CommandComplexParameter parameter = new CommandComplexParameter();
            parameter.Parameters.Add(Communication);
            parameter.Parameters.Add(PART_ExportTagsByName.IsChecked == true);
            ViewModel.RunCommand("StartUAserver", parameter);
            ShowResult(parameter, "OPC UA");
        }

        private void ShowResult(CommandComplexParameter parameter, string kind)
        {
            bool started = parameter.Results.Count > 0 && (bool)parameter.Results[0];
            _Started |= started;
            PART_Status.Text = string.Format(started ? "{0} server started." : "{0} server could not be started (see log).", kind);
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            Start();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            if (_Started)
                PART_Status.Text = "Server stopped.";
            Dispose();
        }

        /// <summary>
        /// The tab also closes the communication it opened.
        /// </summary>
        public void Closing()
        {
            Dispose();
            PART_Communication.Closing();
        }

        /// <summary>
        /// Stops the server started here (StopServer kills every server process of a synchronised
        /// project); the communication itself is left open.
        /// </summary>
        public void Dispose()
        {
            if (_Started && ViewModel != null && Communication != null)
                ViewModel.RunCommand("StopServer", Communication);
            _Started = false;
        }
    }
}
