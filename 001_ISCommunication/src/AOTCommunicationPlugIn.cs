/*
 * Registers the communication module with the shell and opens communication screens for it.
 * Screens come from three paths: the bound Command makes a blank document, the ribbon open-menu
 * item picks a file, and AOTOpenPlugInScreenEvent messages open or reactivate one. Each path
 * resolves a communication view model from the Unity container and hands it to the session manager
 * through RunCommand. It then builds a screen subject with this plugin and that view model and
 * asks the shell to show it. The two-argument constructor must have set the container and event
 * aggregator before Command runs or Initialize subscribes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using AspenTech.AspenOperatorTraining.Infrastructure;
using IS.Core;
using IS.Helper;
using Unity;
using Microsoft.Practices.Composite.Presentation.Commands;
using AspenTech.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite;

namespace IS.Communication
{
    public class AOTCommunicationPlugIn : AOTBasicPlugIn
    {
        /// <summary>
        /// Backing store for the Host property, set and read only through it.
        /// </summary>
        private IPluginHost _Host = null;
        /// <summary>
        /// Menu cache built on the first read of MenuItems and kept afterwards; null means it has
        /// not been built yet.
        /// </summary>
        private MenusContainer _MenuItems;

        public AOTCommunicationPlugIn()
        {
        }

        /// <summary>
        /// Stores the injected container and event aggregator before building Command, because the
        /// command handler resolves view models from UnityContainer.
        /// </summary>
        public AOTCommunicationPlugIn(IUnityContainer container, IEventAggregator eventAggregator)
        {
            UnityContainer = container;
            EventAggregator = eventAggregator;
            InitializeCommand();
        }

        private void InitializeCommand()
        {
            // Command delegates to the blank-document handler; its can-execute check returns true,
            // so the command is always enabled.
            Command = new DelegateCommand<object>(ExecuteCreateBlankCommunicationCommand, CanExecuteCreateBlankCommunicationCommand);
        }

        private bool CanExecuteCreateBlankCommunicationCommand(object arg)
        {
            return true;
        }

        /// <summary>
        /// Creates an empty communication document. Unlike OpenAOTCommunicationScreen, it sets no
        /// name or file name, and it calls ShowScreen with the factory key string directly instead
        /// of publishing ShowScreenEvent.
        /// </summary>
        private void ExecuteCreateBlankCommunicationCommand(object obj)
        {
            // Create the screen options
            ShowScreenOptions options = new ShowScreenOptions();

            // Evaluate a new data model
            IAOTViewModel viewModel = UnityContainer.Resolve<IAOTViewModel>("AOTCommunicationViewModel");
            // Add a new data model to the data manager
            IAOTViewModel manager = UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");
            // The session manager is optional here; without it the document is still shown but is
            // never registered through AddDocument.
            if (manager != null)
            {
                CommandComplexParameter parameter = new CommandComplexParameter();
                parameter.Parameters.Add(viewModel);
                manager.RunCommand("AddDocument", parameter);
            }

            options.CreateNewTab = true;
            options.ReuseExisting = ShowScreenReuseOptions.ReuseTabAndContent;
            // The pane is named after this document's DataId, passed through MakeLegalPaneName.
            options.PaneName = AOTBasicViewModel.MakeLegalPaneName(viewModel.DataId.ToString());
            options.InitialLocation = ScreenLocation.Default;

            // Create screen subject
            AOTPlugInScreenSubject screenSubject = new AOTPlugInScreenSubject()
            {
                PlugIn = this,
                ViewModel = viewModel
            };
            // AOTCommunicationScreen.InitializeScreen later reads PlugIn and ViewModel from this
            // subject to set its header, brush, content and view model.
            ShowScreen("AOTCommunicationScreenFactory", screenSubject, options);
        }

        #region IPlugin interface implementation

        public override IPluginHost Host
        {
            get
            {
                return _Host;
            }
            set
            {
                _Host = value;
            }
        }

        /// <summary>
        /// A new Guid is parsed on every read, but the text is constant, so every read yields the
        /// same identifier.
        /// </summary>
        public override Guid ID
        {
            get
            {
                return new Guid("7BF9A539-C35E-4B26-99E1-AAFB2FBBE391");
            }
        }

        public override string NameID
        {
            get { return "PLUGIN_COMMUNICATION_NAME"; }
        }

        public override string GroupID
        {
            get { return "MENU_MODULES"; }
        }

        public override int GroupOrder
        {
            get { return 100; }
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
            get { return "PLUGIN_COMMUNICATION_DESCRIPTION"; }
        }

        public override string Author
        {
            get { return "Sample Vendor Ltd"; }
        }

        public override string Version
        {
            get { return "2.1.3"; }
        }

        public override bool AllowMultiple
        {
            get { return true; }
        }

        /// <summary>
        /// Each read builds a new BitmapImage from a pack URI in the localization assembly;
        /// LoadMenuItems reads it for the menu image.
        /// </summary>
        public override ImageSource Icon
        {
            get { return new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/AspenTech.AspenOperatorTraining.Localization;component/Resources/AOT_communication.png")); }
        }

        public override bool ForceLoad
        {
            get { return false; }
        }

        public override IConfiguration Configuration
        {
            get 
            {
                // Each read returns a new Configuration instance, so changes made to one are not
                // seen by the next read.
                return new Configuration();
            }
        }

        public override void ApplySecurity()
        {
        }

        public override void Dispose()
        {
        }

        public override System.Windows.Media.Brush TabBrush
        {
            get
            {
                return Brushes.White;
            }
        }

        #endregion End of IPlugin interface implementation

        #region IAOTPlugIn interface implementation

        /// <summary>
        /// Until this runs, open and activate requests on the event bus do not reach this plugin;
        /// the subscription goes through EventAggregator, so the two-argument constructor must have
        /// set it first.
        /// </summary>
        public override void Initialize()
        {
            // Register event
            EventAggregator.GetEvent<AOTOpenPlugInScreenEvent>().Subscribe(this.OnOpenPlugInScreen);
        }

        /// <summary>
        /// Event handler for AOTOpenPlugInScreenEvent
        /// </summary>
        /// <param name="args">Event aggregation arguments. This argument contains the view model of the opening screen.</param>
        private void OnOpenPlugInScreen(AOTOpenPlugInScreenEventArgs args)
        {
            // The event is shared with other plugins, so only these two screen types are handled;
            // the comparison is ordinal and case-sensitive, and any other ScreenType is ignored.
            if (string.Equals(args.ScreenType, "AOTCommunicationScreen")) OpenAOTCommunicationScreen(args);
            else if (string.Equals(args.ScreenType, "ActivateAOTCommunicationScreen")) ActivateAOTCommunicationScreen(args);
        }

        /// <summary>
        /// Opens a communication document for args.Parameter. If the parameter is a string naming
        /// an existing file, Name and FileNameWithExtension come from it: C:\p\plant.aot gives Name
        /// plant and FileNameWithExtension plant.aot. A null, empty, non-string or missing path
        /// leaves both untouched and still opens a document.
        /// </summary>
        private void OpenAOTCommunicationScreen(AOTOpenPlugInScreenEventArgs args)
        {
            try
            {
                // Create a new opening screen subject
                ShowScreenOptions options = new ShowScreenOptions();

                // Evaluate a new data model
                IAOTViewModel viewModel = UnityContainer.Resolve<IAOTViewModel>("AOTCommunicationViewModel");
                // A null view model ends the request silently, before anything is added to the
                // session manager.
                if (viewModel == null) return;

                // Set initial name and file name with extension
                string fileName = args.Parameter as string;
                if ((!string.IsNullOrEmpty(fileName)) && System.IO.File.Exists(fileName))
                {
                    viewModel.Name = System.IO.Path.GetFileNameWithoutExtension(fileName);
                    viewModel.FileNameWithExtension = System.IO.Path.GetFileName(fileName);
                }

                // Add a new data model to the data manager
                IAOTViewModel manager = UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");
                if (manager != null)
                {
                    CommandComplexParameter parameter = new CommandComplexParameter();
                    parameter.Parameters.Add(viewModel);
                    manager.RunCommand("AddDocument", parameter);
                }

                options.CreateNewTab = true;
                options.ReuseExisting = ShowScreenReuseOptions.ReuseTabAndContent;
                options.PaneName = AOTBasicViewModel.MakeLegalPaneName(viewModel.DataId.ToString());
                options.InitialLocation = ScreenLocation.Default;

                // Create screen subject
                AOTPlugInScreenSubject screenSubject = new AOTPlugInScreenSubject()
                {
                    PlugIn = this,
                    ViewModel = viewModel,
                    Parameter = args.Parameter,
                    CommandParameter = args.CommandParameter
                };

                // Create event arguments
                ShowScreenEventArgs eventArgs = new ShowScreenEventArgs();
                // This route publishes ShowScreenEvent with the key from AOTScreenType and
                // forwards Parameter and CommandParameter; the screen later passes them to the
                // control's RunCommand.
                eventArgs.ScreenFactoryKey = AOTScreenType.AOTCommunicationScreenFactoryKey;
                eventArgs.ScreenSubject = screenSubject;
                eventArgs.ApplyShowScreenOptions(options);

                // Send event
                EventAggregator.GetEvent<ShowScreenEvent>().Publish(eventArgs);
            }
            catch (Exception e)
            {
                // Any failure, including one from resolving or from the session manager, goes to
                // the WriteLine extension and is swallowed, so the event publisher sees no
                // exception.
                e.WriteLine();
            }
        }

        /// <summary>
        /// Reactivates an existing document. args.Parameter is passed to the session manager's
        /// GetViewModelByID, and only the first result is used. With no manager, no results, or a
        /// first result that is not an IAOTViewModel, nothing is shown.
        /// </summary>
        private void ActivateAOTCommunicationScreen(AOTOpenPlugInScreenEventArgs args)
        {
            try
            {
                // Create a new opening screen subject
                ShowScreenOptions options = new ShowScreenOptions();

                // Resolve a data model from document list
                IAOTViewModel manager = UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");
                if (manager != null)
                {
                    CommandComplexParameter parameter = new CommandComplexParameter();
                    parameter.Parameters.Add(args.Parameter);
                    manager.RunCommand("GetViewModelByID", parameter);
                    if (parameter.Results.Count > 0)
                    {
                        IAOTViewModel viewModel = parameter.Results[0] as IAOTViewModel;
                        if (viewModel != null)
                        {
                            options.CreateNewTab = true;
                            options.ReuseExisting = ShowScreenReuseOptions.ReuseTabAndContent;
                            options.PaneName = AOTBasicViewModel.MakeLegalPaneName(viewModel.DataId.ToString());
                            options.InitialLocation = ScreenLocation.Default;

                            // Create screen subject
                            AOTPlugInScreenSubject screenSubject = new AOTPlugInScreenSubject()
                            {
                                PlugIn = this,
                                ViewModel = viewModel,
                                Parameter = args.Parameter,
                                CommandParameter = args.CommandParameter
                            };

                            // Create event arguments
                            ShowScreenEventArgs eventArgs = new ShowScreenEventArgs();
                            eventArgs.ScreenFactoryKey = AOTScreenType.AOTCommunicationScreenFactoryKey;
                            eventArgs.ScreenSubject = screenSubject;
                            eventArgs.ApplyShowScreenOptions(options);

                            // Send event
                            EventAggregator.GetEvent<ShowScreenEvent>().Publish(eventArgs);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                e.WriteLine();
            }
        }
        #endregion

        #region Menu & Tab-Item

        public override MenusContainer MenuItems
        {
            get
            {
                // Built lazily on the first read; later reads return the same container.
                if (_MenuItems == null) LoadMenuItems();
                return _MenuItems;
            }
        }

        private void LoadMenuItems()
        {
            _MenuItems = new MenusContainer();
            string ribbonOpenGroup = "MENU_OPEN";
            string ribbonOpenSubGroup = "MENU_OPEN";
            // Adds one entry to the open group, whose click runs PART_Ribbon_Open_Click and whose
            // image is read from Icon.
            _MenuItems.Add(new MenuContainer()
            {
                Click = new RoutedEventHandler(PART_Ribbon_Open_Click), // Enables the event
                // Group definition
                GroupID = ribbonOpenGroup,           // Known (ID) string that refers to a group inside the taskBars Groups collection   
                GroupOrder = 30,            // Defines the order inside the taskBars Groups collection   
                // Sub-Group definition   
                SubGroupID = ribbonOpenSubGroup,
                SubGroupOrder = 30,
                // Tool definition              
                HeaderID = "MENU_MODULES_COMMUNICATION", // L"The label that will be displayed in the view
                Order = 30,                      // Defines the order inside the subgroup
                Image = this.Icon,
                ToolTipID = "MENU_FILE_COMMUNICATION_BASIC_OPEN_DESCRIPTION",
                Plugin = null
            });
        }

        /// <summary>
        /// Lets the user pick a file and opens it as a communication document with the OPEN
        /// command. The dialog itself accepts names of files that do not exist, so the explicit
        /// File.Exists check drops them. A cancelled dialog does nothing.
        /// </summary>
        private void PART_Ribbon_Open_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.CheckFileExists = false;
            dialog.Filter = "Aspen Operator Training files (*.aot)|*.aot|Bravoto files (*.iis)|*.iis|All files (*.*)|*.*";
            // Browsing starts in the session's projects folder.
            dialog.InitialDirectory = ApplicationSessionInformation.ProjectsPath;
            if (dialog.ShowDialog() == true)
            {
                if (!System.IO.File.Exists(dialog.FileName)) return;
                SendCommandToControl(sender, "OPEN", dialog.FileName);
            }
        }

        /// <summary>
        /// Routes CLOSE through the same path as the open click, with an empty file name.
        /// </summary>
        private void PART_Ribbon_Close_Click(object sender, RoutedEventArgs e)
        {
            SendCommandToControl(sender, "CLOSE");
        }

        /// <summary>
        /// Turns a ribbon click into an AOTCommunicationScreen request handled by this instance,
        /// without the event aggregator. The sender's DataContext must be the shell window;
        /// otherwise the request is dropped. A sender that is not a Control makes the DataContext
        /// read throw, and the catch block takes it.
        /// </summary>
        private void SendCommandToControl(object sender, string methodname, string filename = "")
        {
            try
            {
                // if the DataContext wasn't provided the communication instance can't be identified 
                CommonShellWindow csp = (sender as System.Windows.Controls.Control).DataContext as CommonShellWindow;
                if (csp == null) return;
                AOTOpenPlugInScreenEventArgs look = new AOTOpenPlugInScreenEventArgs()
                {
                    ScreenType = "AOTCommunicationScreen",
                    CommandParameter = methodname,
                    Parameter = filename
                };
                // Called directly rather than published, so only this plugin instance handles the
                // request.
                OnOpenPlugInScreen(look);
            }
            catch (Exception ex)
            {
                ex.WriteLine();
            }
        }

        #endregion
    }
}
