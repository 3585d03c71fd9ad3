/*
 * Registers the OPC server module with the host shell and opens its screens. There are two ways to
 * open a screen. The Command adds a fresh view model to the session manager, when one resolves,
 * and calls ShowScreen. OnOpenPlugInScreen is reached from the event subscription made in
 * Initialize or from the New and Open menu items; it first asks the session manager whether the
 * view model may be opened, then publishes a ShowScreenEvent. Both paths resolve view models by
 * name from UnityContainer. Dispose forwards a DISPOSE command to the shell's active OPC server
 * screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.Visualisation.CommonShell;
using IS.Core;
using IS.Helper;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using Microsoft.Win32;

// ReSharper disable once CheckNamespace
namespace IS.OpcServer
{
    public class AOTOpcServerPlugIn : AOTBasicPlugIn
    {
        /// <summary>
        /// Built by the MenuItems getter on first read and reused on every later read.
        /// </summary>
        private MenusContainer _MenuItems;

        /// <summary>
        /// Leaves UnityContainer, EventAggregator and Command unassigned here, while the command
        /// and screen-opening methods below read them.
        /// </summary>
        public AOTOpcServerPlugIn()
        {
        }

        public AOTOpcServerPlugIn(IUnityContainer container, IEventAggregator eventAggregator)
        {
            UnityContainer = container;
            EventAggregator = eventAggregator;
            InitializeCommand();
        }

        private void InitializeCommand()
        {
            // The can-execute callback always returns true, so the command is enabled whenever it
            // is bound.
            Command = new DelegateCommand<object>(ExecuteCreateBlankOpcServerCommand, CanExecuteCreateBlankOpcServerCommand);
        }

        private bool CanExecuteCreateBlankOpcServerCommand(object arg)
        {
            return true;
        }

        /// <summary>
        /// Opens a new OPC server tab without the IsExistingVM check done in OnOpenPlugInScreen,
        /// and leaves CommandParameter and Parameter unset on the subject, so the screen's control
        /// receives them unset.
        /// </summary>
        private void ExecuteCreateBlankOpcServerCommand(object obj)
        {
            ShowScreenOptions options = new ShowScreenOptions();
            // Both view models are resolved by name; when sessionManager is null the AddDocument
            // registration is skipped but the screen still opens.
            IAOTViewModel viewModel = UnityContainer.Resolve<IAOTViewModel>("AOTOpcServerViewModel");
            IAOTViewModel sessionManager = UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");

            if (sessionManager != null)
            {
                CommandComplexParameter parameter = new CommandComplexParameter();
                parameter.Parameters.Add(viewModel);
                sessionManager.RunCommand("AddDocument", parameter);
            }

            options.CreateNewTab = true;
            options.ReuseExisting = default(ShowScreenReuseOptions);
            // The pane name is derived from the new view model's DataId, passed through
            // MakeLegalPaneName.
            options.PaneName = AOTBasicViewModel.MakeLegalPaneName(viewModel.DataId.ToString());
            options.InitialLocation = default(ScreenLocation);

            AOTPlugInScreenSubject subject = new AOTPlugInScreenSubject
            {
                PlugIn = this,
                ViewModel = viewModel
            };
            // Uses a string factory key here, while OnOpenPlugInScreen sends
            // AOTScreenType.AOTOpcServerScreenFactoryKey through the ShowScreenEvent.
            ShowScreen("AOTOpcServerScreenFactory", subject, options);
        }

        public override IPluginHost Host { get; set; }

        public override Guid ID
        {
            // Returns the same fixed GUID on every read.
            get { return new Guid("7889726d-99a0-43b9-ba53-731e6563b899"); }
        }

        public override string NameID
        {
            get { return "PLUGIN_OPCSERVER_NAME"; }
        }

        public override string GroupID
        {
            get { return "MENU_MODULES"; }
        }

        public override int GroupOrder
        {
            get { return 110; }
        }

        public override string SubGroupID
        {
            get { return "MENU_MODULES_COMMUNICATION"; }
        }

        public override int SubGroupOrder
        {
            get { return 50; }
        }

        public override int Order
        {
            get { return 0; }
        }

        public override string DescriptionID
        {
            get { return "PLUGIN_OPCSERVER_DESCRIPTION"; }
        }

        public override string Author
        {
            get { return "Example Software, Inc."; }
        }

        public override string Version
        {
            get { return "2.1.3"; }
        }

        public override bool AllowMultiple
        {
            get { return true; }
        }

        public override ImageSource Icon
        {
            get
            {
                // A new BitmapImage is created on every read, including each of the two reads made
                // by LoadMenuItems.
                return new BitmapImage(new Uri("pack://application:,,,/AspenTech.AspenOperatorTraining.Localization;component/Resources/AOT_OPCIcon.png"));
            }
        }

        public override bool ForceLoad
        {
            get { return false; }
        }

        public override IConfiguration Configuration
        {
            // Wraps ConfigurationData.CurrentConfiguration in a new Configuration object on each
            // read.
            get { return new Configuration { Data = ConfigurationData.CurrentConfiguration }; }
        }

        public override void ApplySecurity()
        {
        }

        public override void Initialize()
        {
            // Event-driven opens reach OnOpenPlugInScreen only after this subscription; the menu
            // items call it directly and do not depend on it.
            EventAggregator.GetEvent<AOTOpenPlugInScreenEvent>().Subscribe(OnOpenPlugInScreen);
        }

        /// <summary>
        /// Receives every AOTOpenPlugInScreenEvent but acts only when ScreenType equals
        /// AOTOpcServerScreen, compared with string.Equals, which is ordinal and case-sensitive.
        /// </summary>
        private void OnOpenPlugInScreen(AOTOpenPlugInScreenEventArgs args)
        {
            if (!string.Equals(args.ScreenType, "AOTOpcServerScreen"))
            {
                return;
            }

            ShowScreenOptions options = new ShowScreenOptions();
            IAOTViewModel viewModel = UnityContainer.Resolve<IAOTViewModel>("AOTOpcServerViewModel");
            IAOTViewModel sessionManager = UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");

            if (sessionManager != null)
            {
                CommandComplexParameter parameter = new CommandComplexParameter();
                // IsExistingVM receives the view model's Type. Only an explicit false as the first
                // result stops the open; no results, a non-bool result or true all continue. For
                // example, Results [false] returns here with nothing added, while Results [] goes
                // on to AddDocument.
                parameter.Parameters.Add(viewModel.Type);
                sessionManager.RunCommand("IsExistingVM", parameter);
                if (parameter.Results.Count > 0)
                {
                    bool? result = parameter.Results[0] as bool?;
                    if (result.HasValue && !result.Value)
                    {
                        return;
                    }
                }

                // A fresh parameter object keeps the IsExistingVM arguments and results out of the
                // AddDocument call.
                parameter = new CommandComplexParameter();
                parameter.Parameters.Add(viewModel);
                sessionManager.RunCommand("AddDocument", parameter);
            }

            options.CreateNewTab = true;
            options.ReuseExisting = default(ShowScreenReuseOptions);
            options.PaneName = AOTBasicViewModel.MakeLegalPaneName(viewModel.DataId.ToString());
            options.InitialLocation = default(ScreenLocation);

            // The screen receives a two-item list. Index 0 is args.Parameter: a file path from
            // Open or an empty string from New. Index 1 is the communication view model.
            IAOTViewModel communicationViewModel = UnityContainer.Resolve<IAOTViewModel>("AOTCommunicationViewModel");
            List<object> parameters = new List<object>();
            parameters.Add(args.Parameter);
            parameters.Add(communicationViewModel);

            AOTPlugInScreenSubject subject = new AOTPlugInScreenSubject
            {
                PlugIn = this,
                ViewModel = viewModel,
                CommandParameter = args.CommandParameter,
                Parameter = parameters
            };
            ShowScreenEventArgs showScreenArgs = new ShowScreenEventArgs
            {
                ScreenFactoryKey = AOTScreenType.AOTOpcServerScreenFactoryKey,
                ScreenSubject = subject
            };
            // The options are applied to the event arguments before Publish so they travel with
            // the event instead of going through ShowScreen.
            showScreenArgs.ApplyShowScreenOptions(options);
            EventAggregator.GetEvent<ShowScreenEvent>().Publish(showScreenArgs);
        }

        /// <summary>
        /// Walks from Host to its DataContext shell window to that window's active screen. DISPOSE
        /// is sent only when the active screen is an OPC server screen whose content is an
        /// IAOTCommonControl; any other shape returns quietly, and inactive OPC server tabs receive
        /// nothing here.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                Control hostControl = Host as Control;
                if (hostControl == null)
                {
                    return;
                }

                CommonShellWindow shellWindow = hostControl.DataContext as CommonShellWindow;
                if (shellWindow == null)
                {
                    return;
                }

                AOTOpcServerScreen screen = shellWindow.ActiveScreen as AOTOpcServerScreen;
                if (screen != null && screen.Content is IAOTCommonControl)
                {
                    (screen.Content as IAOTCommonControl).RunCommand("DISPOSE", null);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the walk or the DISPOSE command is passed to
                // Injection.WriteLine and not rethrown.
                Injection.WriteLine(ex);
            }
        }

        public override Brush TabBrush
        {
            get { return Brushes.White; }
        }

        public override MenusContainer MenuItems
        {
            get
            {
                // The first read builds both entries; later reads return the same container.
                if (_MenuItems == null)
                {
                    LoadMenuItems();
                }
                return _MenuItems;
            }
        }

        private void LoadMenuItems()
        {
            // The two entries differ only in Click handler and group IDs. Both share orders 30, 30
            // and 50, the same header and tooltip IDs, and a null Plugin.
            _MenuItems = new MenusContainer();

            string newGroupId = "MENU_NEW";
            string newSubGroupId = "MENU_NEW";
            _MenuItems.Add(new MenuContainer
            {
                Click = PART_Ribbon_New_Click,
                GroupID = newGroupId,
                GroupOrder = 30,
                SubGroupID = newSubGroupId,
                SubGroupOrder = 30,
                HeaderID = "MENU_OPCSERVER",
                Order = 50,
                Image = Icon,
                ToolTipID = "MENU_OPCSERVER_DESCRIPTION",
                Plugin = null
            });

            string openGroupId = "MENU_OPEN";
            string openSubGroupId = "MENU_OPEN";
            _MenuItems.Add(new MenuContainer
            {
                Click = PART_Ribbon_Open_Click,
                GroupID = openGroupId,
                GroupOrder = 30,
                SubGroupID = openSubGroupId,
                SubGroupOrder = 30,
                HeaderID = "MENU_OPCSERVER",
                Order = 50,
                Image = Icon,
                ToolTipID = "MENU_OPCSERVER_DESCRIPTION",
                Plugin = null
            });
        }

        /// <summary>
        /// Routes a NEW command with an empty Parameter through OnOpenPlugInScreen, so the
        /// IsExistingVM check applies here too.
        /// </summary>
        private void PART_Ribbon_New_Click(object sender, RoutedEventArgs e)
        {
            OnOpenPlugInScreen(new AOTOpenPlugInScreenEventArgs
            {
                ScreenType = "AOTOpcServerScreen",
                CommandParameter = "NEW",
                Parameter = ""
            });
        }

        private void PART_Ribbon_Open_Click(object sender, RoutedEventArgs e)
        {
            // CheckFileExists is false, so the dialog accepts typed names of missing files; the
            // File.Exists check below discards them without a message.
            OpenFileDialog dialog = new OpenFileDialog
            {
                CheckFileExists = false,
                Filter = "Operator Training files (*.aot)|*.aot|Bravoto files (*.iis)|*.iis|All files (*.*)|*.*",
                InitialDirectory = ApplicationSessionInformation.ProjectsPath
            };

            // ShowDialog returns a nullable bool; only true continues, and false or null do
            // nothing.
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                if (!File.Exists(dialog.FileName))
                {
                    return;
                }

                // The chosen path goes out as Parameter with OPEN and becomes the first item of
                // the list the screen's control receives.
                OnOpenPlugInScreen(new AOTOpenPlugInScreenEventArgs
                {
                    ScreenType = "AOTOpcServerScreen",
                    CommandParameter = "OPEN",
                    Parameter = dialog.FileName
                });
            }
        }
    }
}
