/*
 * Plugs an editor module into the shell. It supplies the module's registration values and ribbon
 * menu entries, and turns new, open, edit and activate requests into editor screens. Requests
 * arrive in two ways: from the aggregator's AOTOpenPlugInScreenEvent, subscribed in Initialize, or
 * from the menu handlers, which build the same event arguments and call OnOpenPlugInScreen
 * directly, so both paths reach the same permission check and dispatch. The open, edit and
 * activate methods resolve named view models from the Unity container and consult the session
 * manager through string-named RunCommand calls, whose answers come back in the parameter object's
 * Results list. They then publish a ShowScreenEvent for the edit-screen factory. The remaining
 * menu handlers forward a command name to the content of the shell's active AOTEditScreen.
 */
using System;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using Unity;
using Microsoft.Practices.Composite.Events;

using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.Visualisation.CommonShell;

using IS.Core;
using IS.Helper;
using IS.Controls;

namespace IS.Editor
{
    /// <summary>
    /// Shell plug-in for the editor: fixed registration values, a lazily built menu, and handlers
    /// that either open editor screens or forward commands to the active one.
    /// </summary>
    public class AOTEditorPlugIn : AOTBasicPlugIn
    {
        /// <summary>
        /// Menu of plugin
        /// </summary>
        private MenusContainer _MenuItems;

        /// <summary>
        /// This class sets none of UnityContainer, EventAggregator or Command here; only the
        /// two-argument constructor below assigns them.
        /// </summary>
        public AOTEditorPlugIn()
        { }

        /// <summary>
        /// Constructor with UnityContainer and EventAggregator
        /// </summary>
        /// <param name="container"></param>
        /// <param name="eventAggregator"></param>
        public AOTEditorPlugIn(IUnityContainer container, IEventAggregator eventAggregator)
        {
            this.UnityContainer = container;
            this.EventAggregator = eventAggregator;
            // Only builds the command object. Its execute handler reads UnityContainer when it
            // runs, so the container must be set by then.
            this.InitializeCommand();
        }

        private void InitializeCommand()
        {
            // Prism DelegateCommand: executing it creates a blank editor; its can-execute handler
            // never disables it.
            this.Command = new Microsoft.Practices.Composite.Presentation.Commands.DelegateCommand<object>(this.ExecuteCreateBlankEditorCommand, this.CanExecuteCreateBlankEditorCommand);
        }

        private bool CanExecuteCreateBlankEditorCommand(object arg)
        {
            // Always true, so the command is enabled in every state.
            return true;
        }

        /// <summary>
        /// Creates an empty editor document. Unlike OnOpenPlugInScreen, it makes no permission or
        /// CanOpenFile check, and it shows the screen through the base ShowScreen with the factory
        /// key string rather than by publishing a ShowScreenEvent.
        /// </summary>
        private void ExecuteCreateBlankEditorCommand(object obj)
        {
            var showScreenOptions = new ShowScreenOptions();

            //Create editor view model
            var editorViewModel = this.UnityContainer.Resolve<IAOTViewModel>("AOTEditorViewModel");

            //Get session manage.
            var sessionManage = this.UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");

            //Add editor view model to session manage.
            if (sessionManage != null)
            {
                var cmdParaer = new CommandComplexParameter();
                cmdParaer.Parameters.Add(editorViewModel);
                // "AddDocument" takes the new view model as its only parameter, which registers it
                // with the session manager before its screen is shown.
                sessionManage.RunCommand("AddDocument", cmdParaer);
            }

            //Set the options for showing screen.
            showScreenOptions.CreateNewTab = true;
            // NeverReuse together with CreateNewTab gives every call its own tab, even when
            // another editor is already open.
            showScreenOptions.ReuseExisting = ShowScreenReuseOptions.NeverReuse;
            // The pane name comes from the view model's DataId, passed through MakeLegalPaneName,
            // so each document's pane is named after its own identity.
            showScreenOptions.PaneName = AOTBasicViewModel.MakeLegalPaneName(editorViewModel.DataId.ToString());
            // The new pane is placed before the currently active screen.
            showScreenOptions.InitialLocation = ScreenLocation.BeforeActiveScreen;

            //Show screen
            AOTPlugInScreenSubject screenSubject = new AOTPlugInScreenSubject()
            {
                PlugIn = this,
                ViewModel = editorViewModel
            };

            // The factory key string here must match the edit-screen factory's registration for
            // the screen to appear.
            base.ShowScreen("AOTEditScreenFactory", screenSubject, showScreenOptions);
        }

        #region IPlugin
        /// <summary>
        /// Builds a new Guid on each read, but Guids compare by value. OnOpenPlugInScreen looks for
        /// this value in the user's licensed modules.
        /// </summary>
        public override Guid ID => new Guid("2AFA537D-A907-4290-A236-A4E5145B9F07");
        /// <summary>
        /// Resource key of the plug-in's name. The Name property further down returns the resolved
        /// text of the same key.
        /// </summary>
        public override string NameID => "PLUGIN_EDITOR_NAME";
        public override string GroupID => "MENU_MODULES";
        /// <summary>
        /// Position of the plug-in's group among the shell's module groups.
        /// </summary>
        public override int GroupOrder => 100;
        public override string SubGroupID => "MENU_MODULES_EDITOR";
        /// <summary>
        /// Position within the editor subgroup; Order on the next line ranks the plug-in inside it.
        /// </summary>
        public override int SubGroupOrder => 50;
        public override int Order => 0;
        public override string DescriptionID => "PLUGIN_EDITOR_DESCRIPTION";
        public override string Author => "Example Corp";
        public override string Version => "2.1.3";
        /// <summary>
        /// More than one editor may be open at once, which matches the NeverReuse option used for
        /// every editor screen.
        /// </summary>
        public override bool AllowMultiple => true;
        /// <summary>
        /// Creates a new BitmapImage from a pack resource on each read. LoadMenuItems reads it
        /// twice, once for the New entry and once for the Open entry.
        /// </summary>
        public override ImageSource Icon => new BitmapImage(new Uri("pack://application:,,,/AspenTech.AspenOperatorTraining.Localization;component/Resources/AOT_Editor.png", UriKind.Absolute));
        public override bool ForceLoad => false;

        #endregion


        /// <summary>
        /// The main logic of the plugin should be put in initialize function.
        /// </summary>
        public override void Initialize()
        {          
            //Subscribe to the OpenScreen event.
            this.EventAggregator.GetEvent<AOTOpenPlugInScreenEvent>().Subscribe(this.OnOpenPlugInScreen);
        }

        /// <summary>
        /// It is used to open the screen.
        /// </summary>
        /// <param name="args">The screen arguments, it should be defined in a specific plugin.</param>
        private void OnOpenPlugInScreen(AOTOpenPlugInScreenEventArgs args)
        {

            //Check the screen type
            if (string.Equals(args.ScreenType, "AOTEditScreen"))
            {
                //check the Permission
                if ((!ApplicationSessionInformation.IsAdmin) && !ApplicationSessionInformation.CurrentUser_LicensedModules.Contains(this.ID))
                {
                    // For non-admin users whose licensed modules lack this plug-in's ID, only this
                    // warning is shown and no screen opens.
                    System.Windows.MessageBox.Show(AOTResource.MESSAGE_NOT_PERMISSION, AOTResource.PROGRAM_NAME, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    return;
                }

                // Only "EditProjectFromSync" takes the edit path, which expects a three-string
                // list. Every other CommandParameter, including "NewProject", the synchro value
                // and null, goes to OpenAOTEditScreen.
                if (string.Equals(args.CommandParameter, "EditProjectFromSync"))
                {
                    this.EditAOTEditScreen(args);
                }
                else
                {
                    OpenAOTEditScreen(args);
                }
            }
            else if (string.Equals(args.ScreenType, "ActivateAOTEditScreen"))
            {
                // Activation requests skip the permission check above. Any other ScreenType is
                // ignored.
                ActivateAOTEditScreen(args);
            }
        }

        /// <summary>
        /// Opens a new editor, either empty or for the file path in args.Parameter. The session
        /// manager can veto the file first, and the view model is registered before the screen is
        /// published.
        /// </summary>
        private void OpenAOTEditScreen(AOTOpenPlugInScreenEventArgs args)
        {
            // Any exception is written by Injection.WriteLine and swallowed, so a failure leaves
            // no screen and shows no message.
            try
            {           
                var showScreenOptions = new ShowScreenOptions();

                //Create editor view model
                var editorViewModel = this.UnityContainer.Resolve<IAOTViewModel>("AOTEditorViewModel");

                //Get session manage.
                var sessionManage = this.UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");
                // Without a session manager, both the CanOpenFile check and registration are
                // skipped, but the screen is still shown.
                if (sessionManage != null)
                {
                    //Check can open the file.
                    var cmdParaer = new CommandComplexParameter();
                    // CanOpenFile receives the raw Parameter, which is null for a new project,
                    // followed by the editor view model's Type.
                    cmdParaer.Parameters.Add(args.Parameter);
                    cmdParaer.Parameters.Add(editorViewModel.Type);
                    sessionManage.RunCommand("CanOpenFile", cmdParaer);
                    if (cmdParaer.Results.Count > 0)
                    {
                        // The "as bool?" cast yields null when the first result is missing or not
                        // a bool, and the next line treats that null as permission to open.
                        var result = cmdParaer.Results[0] as bool?;
                        if (result != null && result == false)
                        {
                            // A refusal is read from Results[2], so it must carry at least three
                            // results. With fewer, the index throws and the catch below only logs
                            // it.
                            MessageBox.Show(cmdParaer.Results[2].ToString(), AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }

                    //Add editor view model to session manage
                    cmdParaer = new CommandComplexParameter();
                    cmdParaer.Parameters.Add(editorViewModel);
                    sessionManage.RunCommand("AddDocument", cmdParaer);
                }

                //Set the options for showing screen.
                showScreenOptions.CreateNewTab = true;
                showScreenOptions.ReuseExisting = ShowScreenReuseOptions.NeverReuse;
                showScreenOptions.PaneName = AOTBasicViewModel.MakeLegalPaneName(editorViewModel.DataId.ToString());
                showScreenOptions.InitialLocation = ScreenLocation.BeforeActiveScreen;

                // Any Parameter that is not a string, or is an empty string, reaches the screen as
                // null. For example, the New menu entry sends no Parameter, so its screen gets
                // null, while Open passes the chosen path.
                AOTPlugInScreenSubject screenSubject = new AOTPlugInScreenSubject()
                    {
                        PlugIn = this,
                        ViewModel = editorViewModel,
                        Parameter = string.IsNullOrEmpty(args.Parameter as string)? null: args.Parameter as string,
                        CommandParameter = args.CommandParameter
                    };

                // Carries the factory key and subject; the options are applied on the next
                // numbered line before publishing.
                ShowScreenEventArgs showScreenEventArgs = new ShowScreenEventArgs()
                    {
                        ScreenFactoryKey = AOTScreenType.AOTEditScreenFactoryKey,
                        ScreenSubject = screenSubject
                    };

                // Without this call the published event would lack the new-tab, no-reuse, pane
                // name and location settings.
                showScreenEventArgs.ApplyShowScreenOptions(showScreenOptions);

                //Publish event
                EventAggregator.GetEvent<ShowScreenEvent>().Publish(showScreenEventArgs);
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// Same flow as OpenAOTEditScreen, but Parameter must be a list of exactly three strings.
        /// Only its first item is checked with CanOpenFile, and the whole list goes to the screen.
        /// </summary>
        private void EditAOTEditScreen(AOTOpenPlugInScreenEventArgs args)
        {
            try
            {
                var showScreenOptions = new ShowScreenOptions();

                //Create editor view model
                var editorViewModel = this.UnityContainer.Resolve<IAOTViewModel>("AOTEditorViewModel");

                //Get session manage.
                var sessionManage = this.UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");

                // The "as" cast gives null for any other type, which the next check rejects.
                List<string> parameters = args.Parameter as List<string>;

                if (parameters == null || parameters.Count != 3)
                {
                    // Returns silently with no message. Both view models have already been
                    // resolved, but nothing has been registered yet.
                    return;
                }

                // The first list item is treated as the file name. The other two items reach the
                // screen only through the subject's Parameter.
                string fileName = parameters[0];

                if (sessionManage != null)
                {
                    //Check can open the file.
                    var cmdParaer = new CommandComplexParameter();
                    // Unlike the open path, CanOpenFile here gets only the file name rather than
                    // the whole parameter.
                    cmdParaer.Parameters.Add(fileName);
                    cmdParaer.Parameters.Add(editorViewModel.Type);
                    sessionManage.RunCommand("CanOpenFile", cmdParaer);
                    if (cmdParaer.Results.Count > 0)
                    {
                        var result = cmdParaer.Results[0] as bool?;
                        if (result != null && result == false)
                        {
                            // As in the open path, a refusal is read from Results[2], so it must
                            // carry at least three results.
                            MessageBox.Show(cmdParaer.Results[2].ToString(), AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }

                    //Add editor view model to session manage
                    cmdParaer = new CommandComplexParameter();
                    cmdParaer.Parameters.Add(editorViewModel);
                    sessionManage.RunCommand("AddDocument", cmdParaer);
                }

                //Set the options for showing screen.
                showScreenOptions.CreateNewTab = true;
                showScreenOptions.ReuseExisting = ShowScreenReuseOptions.NeverReuse;
                showScreenOptions.PaneName = AOTBasicViewModel.MakeLegalPaneName(editorViewModel.DataId.ToString());
                showScreenOptions.InitialLocation = ScreenLocation.BeforeActiveScreen;

                // The subject gets the whole three-item list unchanged, not a string.
                AOTPlugInScreenSubject screenSubject = new AOTPlugInScreenSubject()
                {
                    PlugIn = this,
                    ViewModel = editorViewModel,
                    Parameter = parameters,
                    CommandParameter = args.CommandParameter
                };

                ShowScreenEventArgs showScreenEventArgs = new ShowScreenEventArgs()
                {
                    ScreenFactoryKey = AOTScreenType.AOTEditScreenFactoryKey,
                    ScreenSubject = screenSubject
                };

                showScreenEventArgs.ApplyShowScreenOptions(showScreenOptions);

                //Publish event
                EventAggregator.GetEvent<ShowScreenEvent>().Publish(showScreenEventArgs);
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// It is used to activate the screen.
        /// </summary>
        /// <param name="args">The screen arguments, it should be defined in a specific plugin.</param>
        private void ActivateAOTEditScreen(AOTOpenPlugInScreenEventArgs args)
        {
            try
            {
                //Create screen options
                var showScreenOptions = new ShowScreenOptions();

                //Get session manage.
                var sessionManage = this.UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");
                if (sessionManage != null)
                {
                    //Get editor view model with ID.
                    var cmdParaer = new CommandComplexParameter();
                    // The same Parameter serves as the lookup ID here and, if it is a non-empty
                    // string, as the subject's Parameter below.
                    cmdParaer.Parameters.Add(args.Parameter);
                    sessionManage.RunCommand("GetViewModelByID", cmdParaer);

                    if (cmdParaer.Results.Count > 0)
                    {
                        // Only the first result is used. A non-view-model result ends the method
                        // quietly.
                        var iaovm = cmdParaer.Results[0] as IAOTViewModel;
                        if (iaovm != null)
                        {
                            //Set the options for showing screen.
                            showScreenOptions.CreateNewTab = true;
                            // Even activation creates a new tab with no reuse; only the view model
                            // is an existing one.
                            showScreenOptions.ReuseExisting = ShowScreenReuseOptions.NeverReuse;
                            showScreenOptions.PaneName = AOTBasicViewModel.MakeLegalPaneName(iaovm.DataId.ToString());
                            showScreenOptions.InitialLocation = ScreenLocation.BeforeActiveScreen;

                            AOTPlugInScreenSubject screenSubject = new AOTPlugInScreenSubject()
                            {
                                PlugIn = this,
                                ViewModel = iaovm,
                                Parameter = string.IsNullOrEmpty(args.Parameter as string) ? null : args.Parameter as string,
                                CommandParameter = args.CommandParameter
                            };

                            ShowScreenEventArgs showScreenEventArgs = new ShowScreenEventArgs()
                            {
                                ScreenFactoryKey = AOTScreenType.AOTEditScreenFactoryKey,
                                ScreenSubject = screenSubject
                            };

                            showScreenEventArgs.ApplyShowScreenOptions(showScreenOptions);

                            //Publish event
                            EventAggregator.GetEvent<ShowScreenEvent>().Publish(showScreenEventArgs);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, like in the open and edit paths.
                Injection.WriteLine(ex);
            }
        }


        /// <summary>
        /// We can store the configurations of the plugin in the configuration.
        /// The PlugInConfiguration inherits from IPlugInConfiguration.
        /// The Data property saved the main data of the configuration.
        /// </summary>
        public override IConfiguration Configuration
        {
            // Each read creates a new Configuration wrapper around
            // ConfigurationData.CurrentConfiguration.
            get { return new Configuration() { Data = ConfigurationData.CurrentConfiguration }; }
        }

        /// <summary>
        /// Apply security to plugins
        /// </summary>
        public override void ApplySecurity()
        {

        }

        /// <summary>
        /// There should be managed resources which need to be disposed.
        /// </summary>
        public override void Dispose()
        {

        }


        /// <summary>
        /// The brush of the tab.
        /// The TabBrush defined the brush of the tab.
        /// </summary>
        public override System.Windows.Media.Brush TabBrush => Brushes.White;

        /// <summary>
        /// The Menu items of the pulgin, which will be showed in the Menu.
        /// </summary>
        public override MenusContainer MenuItems
        {
            get
            {
                // Built on first read only. Later reads return the same container, so entries are
                // not duplicated.
                if (_MenuItems == null)
                {
                    LoadMenuItems();
                }
                return _MenuItems;
            }
        }

        /// <summary>
        /// The name of the plugin
        /// </summary>
        public override string Name
        {
            // Resolved from the localized resources, so the text follows the current resource
            // culture.
            get { return AOTResource.PLUGIN_EDITOR_NAME; }
        }

        #region Private Functions, Event

        /// <summary>
        /// Load the items of menu.
        /// </summary>
        /// <remarks>
        /// include the submenus and icon of action.
        /// </remarks>
        void LoadMenuItems()
        {
            // Replaces any earlier container; it is called only while _MenuItems is null.
            this._MenuItems = new MenusContainer();
            string group = "MENU_NEW";
            string subgroup = "MENU_NEW";

            // New entry under the "MENU_NEW" group. It shares HeaderID "PLUGIN_EDITOR_NAME" with
            // the Open entry, so only their ToolTipIDs tell them apart when entries are looked up
            // by header.
            this._MenuItems.Add(new MenuContainer()
            {
                Click = new RoutedEventHandler(this.PART_Ribbon_New_Click),
                GroupID = group,
                GroupOrder = 10,
                SubGroupID = subgroup,
                SubGroupOrder = 0,
                HeaderID = "PLUGIN_EDITOR_NAME",
                Order = 10,
                Image = Icon,
                ToolTipID = "MENU_FILE_EDITOR_BASIC_NEW_DESCRIPTION",
                Plugin = null
            });

            // Second New entry at SubGroupOrder 10. Its handler sends the synchro
            // CommandParameter, which still takes the open path.
            this._MenuItems.Add(new MenuContainer()
            {
                Click = new RoutedEventHandler(this.PART_Ribbon_New_Synchro_Click),
                GroupID = group,
                GroupOrder = 10,
                SubGroupID = subgroup,
                SubGroupOrder = 10,
                HeaderID = "MENU_OPEN_SYNCHRO",
                Order = 30,
                Image = new BitmapImage(new System.Uri("pack://application:,,,/AspenTech.AspenOperatorTraining.Localization;component/Resources/AOT_New_Synchro.png")),
                ToolTipID = "MENU_FILE_EDITOR_BASIC_NEW_SYNCHRO_DESCRIPTION",
                Plugin = null
            });

            group = "MENU_OPEN";
            subgroup = "MENU_OPEN";
            // Open entry in its own "MENU_OPEN" group, with GroupOrder 20 after New's 10.
            this._MenuItems.Add(new MenuContainer()
            {
                Click = new RoutedEventHandler(this.PART_Ribbon_Open_Click),
                GroupID = group,
                GroupOrder = 20,
                SubGroupID = subgroup,
                SubGroupOrder = 20,
                HeaderID = "PLUGIN_EDITOR_NAME",
                Order = 10,
                Image = Icon,
                ToolTipID = "MENU_FILE_EDITOR_BASIC_OPEN_DESCRIPTION",
                Plugin = null
            });

            // The entries that act on the active editor screen.
            group = "MENU_MODULES_EDITOR";
            // Header keys paired with their handlers. The list's order fixes each entry's Order
            // value in the loop below.
            var editorEntries = new List<KeyValuePair<string, RoutedEventHandler>>()
            {
                new KeyValuePair<string, RoutedEventHandler>("MENU_EDITOR_SAVE", this.PART_Ribbon_Save_Click),
                new KeyValuePair<string, RoutedEventHandler>("MENU_EDITOR_SAVEAS", this.PART_Ribbon_SaveAs_Click),
                new KeyValuePair<string, RoutedEventHandler>("MENU_EDITOR_CLOSE", this.PART_Ribbon_Close_Click),
                new KeyValuePair<string, RoutedEventHandler>("MENU_EDITOR_ADD_CANVAS", this.PART_Ribbon_AddCanvasTab_Click),
                new KeyValuePair<string, RoutedEventHandler>("MENU_EDITOR_TAGS_EXPORT", this.PART_Ribbon_ExportTags_Click),
                new KeyValuePair<string, RoutedEventHandler>("MENU_EDITOR_TAGS_IMPORT", this.PART_Ribbon_ImportTags_Click),
                new KeyValuePair<string, RoutedEventHandler>("MENU_EDITOR_VALIDATE_INPUTS", this.PART_Ribbon_ValidateInputs_Click),
                new KeyValuePair<string, RoutedEventHandler>("MENU_EDITOR_VALIDATE_SCREENS", this.PART_Ribbon_ValidateScreens_Click),
                new KeyValuePair<string, RoutedEventHandler>("MENU_EDITOR_RUNTIME_TEST", this.PART_Ribbon_Runtime_Test_Click)
            };
            for (int i = 0; i < editorEntries.Count; i++)
            {
                // Order is (i + 1) * 10, so Save gets 10, SaveAs 20, Close 30 and so on up to
                // Runtime Test at 90. These entries have no Image and no ToolTipID, so they can
                // only be matched by HeaderID.
                this._MenuItems.Add(new MenuContainer() { Click = editorEntries[i].Value, GroupID = group, GroupOrder = 30, SubGroupID = group, SubGroupOrder = 30, HeaderID = editorEntries[i].Key, Order = (i + 1) * 10, Plugin = null });
            }
        }

        /// <summary>
        /// Lets the user pick an existing file and opens it through OnOpenPlugInScreen, so the
        /// permission check and CanOpenFile still apply.
        /// </summary>
        private void PART_Ribbon_Open_Click(object sender, RoutedEventArgs e)
        {
            // Expects sender to be a Control. This read sits before the try block, so the catch
            // below does not cover it.
            Control semender = sender as Control;
            var model = semender.DataContext;

            try
            {

                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                // The dialog accepts names of files that do not exist, but the File.Exists test
                // below then returns without a message.
                dialog.CheckFileExists = false;
                dialog.Filter = "Operator Training files (*.aot)|*.aot|Simulation files (*.iis)|*.iis|All files (*.*)|*.*";
                dialog.InitialDirectory = ApplicationSessionInformation.ProjectsPath;
                // ShowDialog returns bool?; a null result is treated the same as Cancel.
                if ((dialog.ShowDialog() ?? false))
                {
                    if (!System.IO.File.Exists(dialog.FileName))
                    {
                        return;
                    }

                    //create options for this plugin
                    AOTOpenPlugInScreenEventArgs args = new AOTOpenPlugInScreenEventArgs()
                    {
                        ScreenType = "AOTEditScreen",
                        CommandParameter = "NewProject",
                        Parameter = dialog.FileName
                    };

                    // "NewProject" with a path as Parameter takes the OpenAOTEditScreen branch,
                    // which passes the path to CanOpenFile and to the screen.
                    OnOpenPlugInScreen(args);
                }
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// Forwards Close to the active editor screen's content. It expects the sender's
        /// DataContext to be a CommonShellWindow; when its active screen is no AOTEditScreen,
        /// nothing happens.
        /// </summary>
        private void PART_Ribbon_Close_Click(object sender, RoutedEventArgs e)
        {
            Control semender = sender as Control;
            var model = semender.DataContext;

            CommonShellWindow window = model as CommonShellWindow;

            AOTEditScreen aotEditScreen = window.ActiveScreen as AOTEditScreen;

            // The command name is the handler's own name; the screen content decides what it does
            // with it.
            if(aotEditScreen?.Content is IAOTCommonControl)
            {
                (aotEditScreen.Content as IAOTCommonControl).RunCommand("PART_Ribbon_Close_Click", null);
            }    
        }

        /// <summary>
        /// Requests an empty editor. With no Parameter, CanOpenFile receives null and the screen
        /// subject's Parameter is null.
        /// </summary>
        private void PART_Ribbon_New_Click(object sender, RoutedEventArgs e)
        {
            Control semender = sender as Control;
            var model = semender.DataContext;

            //create options for this plugin
            AOTOpenPlugInScreenEventArgs args = new AOTOpenPlugInScreenEventArgs()
            {
                ScreenType = "AOTEditScreen",
                CommandParameter = "NewProject",
            };

            OnOpenPlugInScreen(args);
        }

        /// <summary>
        /// Opens a new editor through the open path; the screen receives
        /// "PART_Ribbon_New_Synchro_Click" as its CommandParameter.
        /// </summary>
        private void PART_Ribbon_New_Synchro_Click(object sender, RoutedEventArgs e)
        {
            Control semender = sender as Control;
            var model = semender.DataContext;

            //create options for this plugin
            AOTOpenPlugInScreenEventArgs args = new AOTOpenPlugInScreenEventArgs()
            {
                ScreenType = "AOTEditScreen",
                CommandParameter = "PART_Ribbon_New_Synchro_Click",
            };

            OnOpenPlugInScreen(args);
        }

        /// <summary>
        /// Sends "Save" to the active editor content. The sender's DataContext must be a
        /// CommonShellWindow, because only the active screen is null-checked.
        /// </summary>
        private void PART_Ribbon_Save_Click(object sender, RoutedEventArgs e)
        {
            Control semender = sender as Control;
            var model = semender.DataContext;

            CommonShellWindow window = model as CommonShellWindow;

            AOTEditScreen aotEditScreen = window.ActiveScreen as AOTEditScreen;

            if (aotEditScreen?.Content is IAOTCommonControl)
            {
                (aotEditScreen.Content as IAOTCommonControl).RunCommand("Save", null);
            }
        }

        /// <summary>
        /// Sends "SaveAs". Like "Save", it is a plain command word, unlike the handler-name strings
        /// that the other forwarders send.
        /// </summary>
        private void PART_Ribbon_SaveAs_Click(object sender, RoutedEventArgs e)
        {
            Control semender = sender as Control;
            var model = semender.DataContext;

            CommonShellWindow window = model as CommonShellWindow;

            AOTEditScreen aotEditScreen = window.ActiveScreen as AOTEditScreen;

            if (aotEditScreen?.Content is IAOTCommonControl)
            {
                (aotEditScreen.Content as IAOTCommonControl).RunCommand("SaveAs", null);
            }
        }

        /// <summary>
        /// Forwards "PART_Ribbon_AddCanvasTab_Click" to the active editor content, with the same
        /// window precondition as Save.
        /// </summary>
        private void PART_Ribbon_AddCanvasTab_Click(object sender, RoutedEventArgs e)
        {
            Control semender = sender as Control;
            var model = semender.DataContext;

            CommonShellWindow window = model as CommonShellWindow;

            AOTEditScreen aotEditScreen = window.ActiveScreen as AOTEditScreen;

            if (aotEditScreen?.Content is IAOTCommonControl)
            {
                (aotEditScreen.Content as IAOTCommonControl).RunCommand("PART_Ribbon_AddCanvasTab_Click", null);
            }
        }

        /// <summary>
        /// Forwards the tag export command name to the active editor content, if there is one.
        /// </summary>
        private void PART_Ribbon_ExportTags_Click(object sender, RoutedEventArgs e)
        {
            Control semender = sender as Control;
            var model = semender.DataContext;

            CommonShellWindow window = model as CommonShellWindow;

            AOTEditScreen aotEditScreen = window.ActiveScreen as AOTEditScreen;

            if (aotEditScreen?.Content is IAOTCommonControl)
            {
                (aotEditScreen.Content as IAOTCommonControl).RunCommand("PART_Ribbon_ExportTags_Click", null);
            }
        }

        /// <summary>
        /// Forwards the tag import command name to the active editor content, if there is one.
        /// </summary>
        private void PART_Ribbon_ImportTags_Click(object sender, RoutedEventArgs e)
        {
            Control semender = sender as Control;
            var model = semender.DataContext;

            CommonShellWindow window = model as CommonShellWindow;

            AOTEditScreen aotEditScreen = window.ActiveScreen as AOTEditScreen;

            if (aotEditScreen?.Content is IAOTCommonControl)
            {
                (aotEditScreen.Content as IAOTCommonControl).RunCommand("PART_Ribbon_ImportTags_Click", null);
            }
        }

        /// <summary>
        /// Forwards the input validation command name; nothing happens when the active screen is
        /// not an editor.
        /// </summary>
        private void PART_Ribbon_ValidateInputs_Click(object sender, RoutedEventArgs e)
        {
            Control semender = sender as Control;
            var model = semender.DataContext;

            CommonShellWindow window = model as CommonShellWindow;

            AOTEditScreen aotEditScreen = window.ActiveScreen as AOTEditScreen;

            if (aotEditScreen?.Content is IAOTCommonControl)
            {
                (aotEditScreen.Content as IAOTCommonControl).RunCommand("PART_Ribbon_ValidateInputs_Click", null);
            }
        }

        /// <summary>
        /// Forwards the screen validation command name to the active editor content.
        /// </summary>
        private void PART_Ribbon_ValidateScreens_Click(object sender, RoutedEventArgs e)
        {
            Control semender = sender as Control;
            var model = semender.DataContext;

            CommonShellWindow window = model as CommonShellWindow;

            AOTEditScreen aotEditScreen = window.ActiveScreen as AOTEditScreen;

            if (aotEditScreen?.Content is IAOTCommonControl)
            {
                (aotEditScreen.Content as IAOTCommonControl).RunCommand("PART_Ribbon_ValidateScreens_Click", null);
            }
        }

        /// <summary>
        /// Forwards the runtime test command name to the active editor content, with the same
        /// window precondition as the other forwarders.
        /// </summary>
        private void PART_Ribbon_Runtime_Test_Click(object sender, RoutedEventArgs e)
        {
            Control semender = sender as Control;
            var model = semender.DataContext;

            CommonShellWindow window = model as CommonShellWindow;

            AOTEditScreen aotEditScreen = window.ActiveScreen as AOTEditScreen;

            if (aotEditScreen?.Content is IAOTCommonControl)
            {
                (aotEditScreen.Content as IAOTCommonControl).RunCommand("PART_Ribbon_Runtime_Test_Click", null);
            }
        }

        #endregion Private Functions, Event
    }
}
