/*
 * Registers a runtime plug-in with the shell and opens runtime document tabs. Requests come
 * through AOTOpenPlugInScreenEvent, which Initialize subscribes to, through the ribbon Open item,
 * or through Command. The paths that open a document resolve a view model named
 * AOTRuntimeViewModel from the Unity container, register it with the AOTSessionManager through an
 * AddDocument command, and ask the shell for a new tab named after the view model's DataId.
 * Activation instead fetches an existing view model by id from the session manager. The
 * parameterless constructor sets none of UnityContainer, EventAggregator or Command, which these
 * paths use.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.Visualisation.CommonShell;
using IS.Core;
using IS.Helper;
using Microsoft.Practices.Composite.Events;
using Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace IS.Runtime
{
    public class AOTRuntimePlugIn : AOTBasicPlugIn
    {
        /// <summary>
        /// Cached menu set that stays null until MenuItems is first read; LoadMenuItems then builds
        /// it once and later reads return the same container.
        /// </summary>
        private MenusContainer _MenuItems;
        private const string RuntimeIcon = "pack://application:,,,/AspenTech.AspenOperatorTraining.Localization;component/Resources/AOT_RuntimeIcon.png";
        /// <summary>
        /// A new id is made for each plug-in instance, so two instances give their Open menu
        /// entries different ids, unlike the fixed plug-in ID.
        /// </summary>
        private Guid _MenuID_Open = Guid.NewGuid();

        #region Constructors and Initializarion

        public AOTRuntimePlugIn()
        {
            
        }

        /// <summary>
        /// Stores the container and aggregator that the command handler and the screen-opening
        /// methods resolve and publish through, then builds Command.
        /// </summary>
        public AOTRuntimePlugIn(IUnityContainer container, IEventAggregator eventAggregator)
        {
            UnityContainer = container;
            EventAggregator = eventAggregator;
            InitializeCommand();
        }
        private void InitializeCommand()
        {
            // Command creates a blank runtime document, and its can-execute check returns true, so
            // it is never disabled.
            Command = new DelegateCommand<object>(ExecuteCreateBlankRuntimeCommand, CanExecuteCreateBlankRuntimeCommand);
        }

        private bool CanExecuteCreateBlankRuntimeCommand(object arg)
        {
            return true;
        }

        /// <summary>
        /// Creates and registers a runtime view model and shows it with no file, command parameter
        /// or communication view model. It goes through the base ShowScreen with a literal factory
        /// key rather than publishing ShowScreenEvent as the event-driven paths do.
        /// </summary>
        private void ExecuteCreateBlankRuntimeCommand(object obj)
        {
            ShowScreenOptions op = new ShowScreenOptions();

            //Create viewmodel
            var vm = UnityContainer.Resolve<IAOTViewModel>("AOTRuntimeViewModel");

            //Register the viewmodel to session manager
            var sessionManager = UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");
            // When no session manager resolves, registration is skipped but the tab is still
            // shown.
            if (sessionManager != null)
            {
                CommandComplexParameter param = new CommandComplexParameter();
                param.Parameters.Add(vm);
                sessionManager.RunCommand("AddDocument", param);
            }

            op.CreateNewTab = true;
            // NeverUseExisting with a new tab means each run opens another tab; the pane is named
            // after the view model's DataId, passed through MakeLegalPaneName.
            op.ReuseExisting = ShowScreenReuseOptions.NeverUseExisting;
            op.PaneName = AOTBasicViewModel.MakeLegalPaneName(vm.DataId.ToString());
            op.InitialLocation = ScreenLocation.AfterInitiator;

            var arg = new AOTPlugInScreenSubject {PlugIn = this, ViewModel = vm};

            ShowScreen("AOTRuntimeScreenFactory", arg, op);
        }
        #endregion

        #region IPlugIn members

        public override MenusContainer MenuItems
        {
            get
            {
                // Lazy build on first access; after that the cached container is returned.
                if (_MenuItems == null)
                    LoadMenuItems();
                return _MenuItems;
            }
        }

        private void LoadMenuItems()
        {
            _MenuItems = new MenusContainer();

            //Open          

            string groupID = "MENU_OPEN";
            string subGroupID = "MENU_OPEN";

            // The single Open entry sends its Click to PART_Ribbon_Open_Click, and its header
            // reuses the plug-in's name resource id.
            _MenuItems.Add(new MenuContainer()
            {
                ID = _MenuID_Open,
                Click = PART_Ribbon_Open_Click,
                GroupID = groupID,
                GroupOrder = 20,
                SubGroupID = subGroupID,
                SubGroupOrder = 20,
                HeaderID = "PLUGIN_RUNTIME_NAME",
                Order = 20,
                Image = this.Icon,
                ToolTipID = "MENU_FILE_RUNTIME_BASIC_OPEN_DESCRIPTION",
                Plugin = null
            });

        }
        public override System.Guid ID
        {
            // Fixed id, so every instance reports the same plug-in identity even though each one
            // has its own menu id.
            get { return new Guid("5B71E470-3B78-4030-918A-2A4460A0F567"); }
        }

        public override string NameID
        {
            get { return "PLUGIN_RUNTIME_NAME"; }
        }

        public override string Name
        {
            get { return AOTResource.PLUGIN_RUNTIME_NAME; }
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
            get { return "MENU_MODULES_RUNTIME"; }
        }

        public override int SubGroupOrder
        {
            get { return 100; }
        }

        public override int Order
        {
            get { return 0; }
        }


        public override string DescriptionID
        {
            get { return "PLUGIN_RUNTIME_DESCRIPTION"; }
        }

        public override string Author
        {
            get { return "Contoso Ltd."; }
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
            // A new BitmapImage is built from the pack resource on every read; LoadMenuItems reads
            // it once per menu build.
            get { return new BitmapImage(new Uri(RuntimeIcon)); }
        }

        public override bool ForceLoad
        {
            get { return false; }
        }

        public object Resources
        {
            get { return null; }
        }

        public override IConfiguration Configuration
        {
            // Each read returns a new Configuration instance.
            get { return new Configuration(); }
        }

        public override Brush TabBrush
        {
            get { return Brushes.White; }
        }

        #endregion

        #region Methods Implementation

        public override void Initialize()
        {
            // Hooks the shared open-screen event; without this call none of the event-driven paths
            // below run.
            EventAggregator.GetEvent<AOTOpenPlugInScreenEvent>().Subscribe(OnOpenPlugInScreen);
        }

        /// <summary>
        /// Dispatches on ScreenType. AOTRuntimeScreen opens a new tab, and ActivateAOTRuntimeScreen
        /// shows an existing view model. A null or empty ScreenType with CommandParameter
        /// CreateViewModel only creates and registers a view model and hands it back in args.Result
        /// for the publisher to read. Any other combination is ignored by this plug-in.
        /// </summary>
        private void OnOpenPlugInScreen(AOTOpenPlugInScreenEventArgs args)
        {
            if (String.Equals(args.ScreenType, "AOTRuntimeScreen"))
            {
                this.OpenAOTRuntimeScreen(args);
            }
            else if (String.Equals(args.ScreenType, "ActivateAOTRuntimeScreen"))
            {
                this.ActivateAOTRuntimeScreen(args);
            }
            else if (String.IsNullOrEmpty(args.ScreenType) && String.Equals(args.CommandParameter, "CreateViewModel"))
            {
                var runtimeVm = this.CreateViewModel();
                args.Result = runtimeVm;
            }
        }

        /// <summary>
        /// Builds the subject for a new runtime tab and publishes ShowScreenEvent. args.Parameter
        /// may be a list whose first item is a file path, or a single path. When that path names an
        /// existing file, the view model takes its names from it; for example, a path ending in
        /// unit.aot gives Name unit and FileNameWithExtension unit.aot.
        /// </summary>
        private void OpenAOTRuntimeScreen(AOTOpenPlugInScreenEventArgs args)
        {
            try
            {
                IAOTViewModel vm = this.CreateViewModel();
                // Stops quietly when CreateViewModel yields null, so no tab is requested.
                if (vm == null)
                    return;

                // Resolve the communication View Model
                var communicationVM = UnityContainer.Resolve<IAOTViewModel>("AOTCommunicationViewModel");

                List<object> param = new List<object>();

                List<object> aotParam = args.Parameter as List<object>;
                // A non-empty list is forwarded item by item. An empty list falls to the else
                // branch, where the string cast yields null and the list object itself is added as
                // the single parameter.
                if (aotParam != null && aotParam.Count > 0)
                {
                    string name = aotParam[0] as string;
                    if (!string.IsNullOrEmpty(name) && File.Exists(name))
                    {
                        vm.Name = Path.GetFileNameWithoutExtension(name);
                        vm.FileNameWithExtension = Path.GetFileName(name);
                    }
                    // The whole list is forwarded even when its first item is not an existing
                    // file; only the name fields are skipped in that case.
                    param.AddRange(aotParam);
                }
                else
                {
                    //save the file name to the view model
                    string file = args.Parameter as string;
                    if (!string.IsNullOrEmpty(file) && File.Exists(file))
                    {
                        vm.Name = Path.GetFileNameWithoutExtension(file);
                        vm.FileNameWithExtension = Path.GetFileName(file);
                    }

                    // Added even when null or not an existing file, so the screen always receives
                    // the original parameter first and the communication view model last.
                    param.Add(args.Parameter);
                }

                //Add the communication view model to the list.
                param.Add(communicationVM);

                var opts = new ShowScreenOptions();
                opts.CreateNewTab = true;
                opts.ReuseExisting = ShowScreenReuseOptions.NeverUseExisting;
                opts.PaneName = AOTBasicViewModel.MakeLegalPaneName(vm.DataId.ToString());
                opts.InitialLocation = ScreenLocation.AfterInitiator;
                // CommandParameter, for example OPEN from the ribbon, is forwarded so the screen
                // can run it against both the view model and its control with the parameter list.
                var arg = new AOTPlugInScreenSubject { PlugIn = this, ViewModel = vm, Parameter = param, CommandParameter = args.CommandParameter };

                var screenEventArgs = new ShowScreenEventArgs();
                // Unlike the blank-document command, the factory key comes from AOTScreenType and
                // the request goes out as a ShowScreenEvent.
                screenEventArgs.ScreenFactoryKey = AOTScreenType.AOTRuntimeScreenFactoryKey;
                screenEventArgs.ScreenSubject = arg;
                screenEventArgs.ApplyShowScreenOptions(opts);

                EventAggregator.GetEvent<ShowScreenEvent>().Publish(screenEventArgs);
            }
            catch (Exception x)
            {
                // Any failure while building or publishing is caught and passed to
                // Injection.WriteLine, so the event handler does not throw to the publisher.
                Injection.WriteLine(x);
            }

        }

        /// <summary>
        /// Create a Run-Time View Model.
        /// Return Run-Time View Model.
        /// </summary>
        private IAOTViewModel CreateViewModel()
        {
            // Resolve the Run-Time View Model
            var vm = this.UnityContainer.Resolve<IAOTViewModel>("AOTRuntimeViewModel");
            // OpenAOTRuntimeScreen stops on this null, while the CreateViewModel event branch
            // passes the null back in args.Result.
            if (vm == null)
                return null;

            // Register the Run-Time View Model to session manager
            var sessionManager = this.UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");
            if (sessionManager != null)
            {
                CommandComplexParameter param = new CommandComplexParameter();
                param.Parameters.Add(vm);
                sessionManager.RunCommand("AddDocument", param);
            }

            return vm;
        }

        /// <summary>
        /// Asks the session manager for the view model whose id is in args.Parameter and shows it
        /// in a new tab, passing the id and a communication view model as parameters. Nothing is
        /// shown when the session manager, a result, or an IAOTViewModel result is missing.
        /// Failures are caught as in OpenAOTRuntimeScreen.
        /// </summary>
        private void ActivateAOTRuntimeScreen(AOTOpenPlugInScreenEventArgs args)
        {
            try
            {
                ShowScreenOptions opts = new ShowScreenOptions();

                IAOTViewModel sessionManager = this.UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");
                if (sessionManager != null)
                {
                    CommandComplexParameter param = new CommandComplexParameter();
                    param.Parameters.Add(args.Parameter);
                    // The session manager reports its answer through param.Results; only the first
                    // entry is used.
                    sessionManager.RunCommand("GetViewModelByID", param);

                    if (param.Results.Count > 0)
                    {
                        IAOTViewModel vm = param.Results[0] as IAOTViewModel;
                        if (vm != null)
                        {
                            opts.CreateNewTab = true;
                            opts.ReuseExisting = ShowScreenReuseOptions.NeverUseExisting;
                            opts.PaneName = AOTBasicViewModel.MakeLegalPaneName(vm.DataId.ToString());
                            opts.InitialLocation = ScreenLocation.AfterInitiator;

                            var communicationVM = UnityContainer.Resolve<IAOTViewModel>("AOTCommunicationViewModel");

                            List<object> parameter = new List<object>();
                            parameter.Add(args.Parameter);
                            parameter.Add(communicationVM);

                            var arg = new AOTPlugInScreenSubject { PlugIn = this, ViewModel = vm, Parameter = parameter, CommandParameter = args.CommandParameter };

                            var screenEventArgs = new ShowScreenEventArgs();
                            screenEventArgs.ScreenFactoryKey = AOTScreenType.AOTRuntimeScreenFactoryKey;
                            screenEventArgs.ScreenSubject = arg;
                            screenEventArgs.ApplyShowScreenOptions(opts);

                            EventAggregator.GetEvent<ShowScreenEvent>().Publish(screenEventArgs);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Exceptions are passed to Injection.WriteLine rather than thrown to the event
                // publisher.
                Injection.WriteLine(x);
            }
        }

        public override void ApplySecurity()
        {
        }

        public override void Dispose()
        {

        }


        /// <summary>
        /// Lets the user pick a file, starting in the projects folder. The dialog does not check
        /// that the file exists, so the File.Exists test after it drops names of missing files. An
        /// existing path is sent on with the OPEN command.
        /// </summary>
        private void PART_Ribbon_Open_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();


            dlg.CheckFileExists = false;
            dlg.Filter = "GalvaLia files (*.aot)|*.aot|Bravoto files (*.iis)|*.iis|All files (*.*)|*.*";
            dlg.InitialDirectory = ApplicationSessionInformation.ProjectsPath;
            
            var result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool; only true counts as an accepted choice.
            if (result == true)
            {
                if (!File.Exists(dlg.FileName)) return;

                SendCommandToControl(sender, "OPEN", dlg.FileName);
                
            }
        }

        private void PART_Ribbon_Close_Click(object sender, RoutedEventArgs e)
        {
            SendCommandToControl(sender, "CLOSE");
        }

        /// <summary>
        /// Goes on only when sender is a Control whose DataContext is a CommonShellWindow;
        /// otherwise it returns without opening anything. Exceptions are caught and passed to
        /// Injection.WriteLine.
        /// </summary>
        private void SendCommandToControl(object sender, string methodname, string filename = "")
        {
            try
            {
                var control = sender as Control;

                var sboard = control.DataContext as CommonShellWindow;
                if (sboard == null)
                    return;

                // Calls the event handler directly instead of publishing, so only this instance
                // acts on it. methodname becomes CommandParameter and filename becomes Parameter,
                // which OpenAOTRuntimeScreen treats as a single path.
                OnOpenPlugInScreen(new AOTOpenPlugInScreenEventArgs() { ScreenType = "AOTRuntimeScreen", CommandParameter = methodname, Parameter = filename });
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }

        }
        #endregion
    }
}
