/*
 * Hosts an EditorControl as a shell screen tab. InitializeScreen takes an AOTPlugInScreenSubject,
 * builds the control through the Unity container, wires the view model, header and ribbon, and
 * runs the subject's start command on the control. F4 and F7 toggle the palette and property side
 * panes by publishing show or close events and flipping flags on the editor control.
 * CurrentTabItemType is bound to the editor control so that tab switches change the screen's help
 * id. On closing, a dirty case can be saved or the close cancelled; the case is then closed and
 * the content, data context and subject are released.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.Visualisation.CommonShell;
using AspenTech.Visualisation.CommonShell.Infrastructure;
using IS.Core;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace IS.Editor
{
    /// <summary>
    /// Shell screen for the editor. ViewModel, Plugin and Ribbon stay unset until InitializeScreen
    /// or SetContextRibbon runs, and the handlers below check for missing content or view model
    /// before using them.
    /// </summary>
    public class AOTEditScreen : AOTBasicScreen
    {
        /// <summary>
        /// Ribbon instance created by SetContextRibbon on the dispatcher and dropped when the
        /// screen closes.
        /// </summary>
        private AOTEditorRibbon ribbon = null;
        protected AOTEditorRibbon Ribbon
        {
            get { return ribbon; }
            set { ribbon = value; }
        }

        /// <summary>
        /// Plug-in taken from the screen subject, assigned only when the subject carries one;
        /// GetApplicationMenus returns its menu items.
        /// </summary>
        public IPlugin Plugin { get; set; }

        /// <summary>
        /// Backs the overridden ViewModel with a dependency property whose default is null, so the
        /// header binding on the path ViewModel.Name can follow it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(
            "ViewModel",
            typeof(IAOTViewModel),
            typeof(AOTEditScreen),
            new PropertyMetadata(null));

        public override IAOTViewModel ViewModel
        {
            get
            {
                return (IAOTViewModel)GetValue(ViewModelProperty);
            }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        /// <summary>
        /// Registered with a change callback and no default, so the value starts as null;
        /// InitializeScreen binds it to the editor control's CurrentTabItemType.
        /// </summary>
        public static readonly DependencyProperty CurrentTabItemTypeProperty =
            DependencyProperty.Register(
            "CurrentTabItemType",
            typeof(TabItemType),
            typeof(AOTEditScreen),
            new UIPropertyMetadata(new PropertyChangedCallback(OnCurrentTabItemChanged)));

        public TabItemType CurrentTabItemType
        {
            get
            {
                return (TabItemType)GetValue(CurrentTabItemTypeProperty);
            }
            set
            {
                SetValue(CurrentTabItemTypeProperty, value);
            }
        }

        /// <summary>
        /// Maps the tab type string to a help id on the screen. A null value, an empty Type string
        /// or an unlisted name leaves the previous help id in place. TabItemType does not override
        /// Equals, so the callback runs for any new instance, and a new instance with the same Type
        /// string re-applies the same id.
        /// </summary>
        static void OnCurrentTabItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is TabItemType && !string.IsNullOrEmpty((e.NewValue as TabItemType).Type))
            {
                var type = (e.NewValue as TabItemType).Type;

                switch (type)
                {
                    case "ISEditorTabItemTags":
                        (d as AOTEditScreen).SetValue(AOTHelpProvider.HelpIdProperty, "1");
                        break;
                    case "ISEditorTabItemAlarms":
                        (d as AOTEditScreen).SetValue(AOTHelpProvider.HelpIdProperty, "3");
                        break;
                    case "ISEditorTabItemCanvas":
                        (d as AOTEditScreen).SetValue(AOTHelpProvider.HelpIdProperty, "5");
                        break;
                    case "ISEditorTabItemCurves":
                        (d as AOTEditScreen).SetValue(AOTHelpProvider.HelpIdProperty, "4");
                        break;
                    case "ISEditorTabItemGlobals":
                        (d as AOTEditScreen).SetValue(AOTHelpProvider.HelpIdProperty, "2");
                        break;
                    case "ISEditorTabItemSynchros":
                        (d as AOTEditScreen).SetValue(AOTHelpProvider.HelpIdProperty, "10");
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Closing and PreviewKeyUp are hooked here, before InitializeScreen, so they are active
        /// for the screen's whole life.
        /// </summary>
        public AOTEditScreen()
        {
            this.Closing += new EventHandler<CancelEventArgs>(AOTEditScreen_Closing);
            this.PreviewKeyUp += new KeyEventHandler(AOTEditScreen_PreviewKeyUp);
        }
        /// <summary>
        /// Function keys toggle side panes for the hosted editor: F4 the palette, F7 the property
        /// pane. This is the tunnelling preview event and Handled is never set, so child controls
        /// still receive the same key. Nothing happens when the content is not an EditorControl, no
        /// project is loaded, or the project is a Synchro project.
        /// </summary>
        void AOTEditScreen_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F4)
            {
                var editControl = this.Content as EditorControl;
                if (editControl == null)
                {
                    return;
                }

                if (editControl.Project == null || editControl.Project.ProjectType == ProjectTypes.Synchro)
                {
                    return;
                }

                // IsPaletteShow is the only pane state consulted here: true publishes a close for
                // the AOTPaletteScreen pane, false opens a new one, and the flag is flipped after
                // publishing.
                if (editControl.IsPaletteShow)
                {
                    var closeScreenEventArgs = new AOTCloseScreensEventArgs();
                    closeScreenEventArgs.PaneNames.Add("AOTPaletteScreen");
                    EventAggregator.GetEvent<AOTCloseScreensEvent>().Publish(closeScreenEventArgs);

                    editControl.IsPaletteShow = false;
                }
                else
                {
                    var showScreenOptions = new ShowScreenOptions();
                    showScreenOptions.CreateNewTab = true;
                    showScreenOptions.ReuseExisting = ShowScreenReuseOptions.NewScreen;
                    showScreenOptions.PaneName = "AOTPaletteScreen";
                    showScreenOptions.InitialLocation = ScreenLocation.RightTop;

                    // The palette subject carries the editor's current canvas and the executing
                    // assembly.
                    var screenSubject = new AOTPaletteScreenSubject()
                    {
                        Parameter = editControl.CurrentCanvas,
                        PluginAssembly = Assembly.GetExecutingAssembly()
                    };

                    // Both panes open at 290 by 650 in the right-top location, as a new screen in
                    // a new tab rather than reusing an existing one.
                    var eventArgs = new ShowScreenEventArgs()
                    {
                        ScreenFactoryKey = "AOTPaletteScreenFactory",
                        ScreenSubject = screenSubject,
                        InitialSize = new Size(290, 650)
                    };

                    eventArgs.ApplyShowScreenOptions(showScreenOptions);

                    EventAggregator.GetEvent<ShowScreenEvent>().Publish(eventArgs);
                    editControl.IsPaletteShow = true;
                }

            }
            else if (e.Key == Key.F7)
            {
                var editControl = this.Content as EditorControl;
                if (editControl == null)
                {
                    return;
                }

                if (editControl.Project == null || editControl.Project.ProjectType == ProjectTypes.Synchro)
                {
                    return;
                }

                // Same toggle as F4, driven by IsPropertyShow and the AOTPropertyScreen pane.
                if (editControl.IsPropertyShow)
                {
                    var closeScreenEventArgs = new AOTCloseScreensEventArgs();
                    closeScreenEventArgs.PaneNames.Add("AOTPropertyScreen");
                    EventAggregator.GetEvent<AOTCloseScreensEvent>().Publish(closeScreenEventArgs);

                    editControl.IsPropertyShow = false;
                }
                else
                {
                    var showScreenOptions = new ShowScreenOptions();
                    showScreenOptions.CreateNewTab = true;
                    showScreenOptions.ReuseExisting = ShowScreenReuseOptions.NewScreen;
                    showScreenOptions.PaneName = "AOTPropertyScreen";
                    showScreenOptions.InitialLocation = ScreenLocation.RightTop;

                    // Positional parameter list for the property screen: project, screen list,
                    // selected control, then the view model's DataId, or Guid.Empty when there is
                    // no view model, so the list always has four entries.
                    var screenParameters = new List<object>();
                    screenParameters.Add(editControl.Project);
                    screenParameters.Add(editControl.Screens);
                    screenParameters.Add(editControl.CurrentSelectedControl);
                    screenParameters.Add(ViewModel != null ? ViewModel.DataId : Guid.Empty);

                    var screenSubject = new AOTPropertyScreenSubject()
                    {
                        Parameter = screenParameters
                    };

                    var eventArgs = new ShowScreenEventArgs()
                    {
                        ScreenFactoryKey = "AOTPropertyScreenFactory",
                        ScreenSubject = screenSubject,
                        InitialSize = new Size(290, 650)
                    };

                    eventArgs.ApplyShowScreenOptions(showScreenOptions);

                    EventAggregator.GetEvent<ShowScreenEvent>().Publish(eventArgs);
                    editControl.IsPropertyShow = true;
                }
            }
        }

        /// <summary>
        /// Tears down only when the content implements IAOTCommonControl. A dirty view model
        /// triggers a Yes/No/Cancel prompt: Cancel stops the close before anything is released, Yes
        /// saves first, and No goes on without saving.
        /// </summary>
        void AOTEditScreen_Closing(object sender, CancelEventArgs e)
        {
            var commonControl = this.Content as IAOTCommonControl;
            if (commonControl != null)
            {
                if (ViewModel != null)
                {
                    if (ViewModel.IsDirty)
                    {
                        var result = MessageBox.Show(
                            string.Format(AOTResource.MESSAGE_SAVE_CASE, ViewModel.Name),
                            AOTResource.PROGRAM_NAME,
                            MessageBoxButton.YesNoCancel,
                            MessageBoxImage.Question);

                        if (result == MessageBoxResult.Cancel)
                        {
                            e.Cancel = true;
                            return;
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            ViewModel.RunCommand("Save", null);
                        }
                    }

                    // Reached whether or not the user saved, so every close that is not cancelled
                    // also closes the case.
                    ViewModel.RunCommand("CloseHYSYSCase", null);

                    var control = this.Content as EditorControl;
                    if (control != null)
                    {
                        if (control.Project != null)
                        {
                            if (control.Project.ProjectType == ProjectTypes.Synchro)
                            {
                                ViewModel.RunCommand("CloseChildrenProjects", null);
                            }
                        }

                    }
                }

                // The control is told to close before Content, DataContext and ScreenSubject are
                // set to null, which drops the screen's references to it and to the view model.
                commonControl.Closing();
                this.Content = null;
                this.DataContext = null;
                this.ScreenSubject = null;
            }

            if (Ribbon != null)
                this.Ribbon = null;
        }

        /// <summary>
        /// Builds the screen from an AOTPlugInScreenSubject; any other subject type leaves the
        /// screen empty after the base initialisation. The EditorControl is passed through Unity
        /// BuildUp so its dependencies are injected before it is used.
        /// </summary>
        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubjectOpaque, screenState);

            var screenSubject = screenSubjectOpaque as AOTPlugInScreenSubject;
            if (screenSubject == null)
            {
                return;
            }

            EditorControl editorControl = new EditorControl();
            UnityContainer.BuildUp(editorControl);

            // Header, colours and Content are set only when a plug-in is given. Without one, the
            // editor control still gets the view model and the start command but is not shown as
            // Content.
            if (screenSubject.PlugIn != null)
            {
                    this.Header = screenSubject.PlugIn.TabTitle;
                    this.Background = screenSubject.PlugIn.TabBrush;
                    this.Content = editorControl;

                    this.Plugin = screenSubject.PlugIn;

                    // Fixed 2-pixel border whose colour is parsed from a hex colour string.
                    BrushConverter cvt = new BrushConverter();
                    this.BorderBrush = (Brush)cvt.ConvertFromString("#FFF3B218");
                    this.BorderThickness = new Thickness() { Left = 2, Right = 2, Top = 2, Bottom = 2 };
            }

            ViewModel = screenSubject.ViewModel;
            editorControl.ViewModel = screenSubject.ViewModel;
            this.DataContext = this.ViewModel;

            // Replaces the header set from TabTitle above with a binding, so the tab follows later
            // renames of the view model.
            SetBinding(ScreenContentControl.HeaderProperty, new Binding() { Source = this, Path = new System.Windows.PropertyPath("ViewModel.Name") });

            // The subject's command and parameter run on the editor control only after its view
            // model has been assigned.
            editorControl.RunCommand(screenSubject.CommandParameter, screenSubject.Parameter);

            // Queued at idle priority, so the ribbon change happens after this method returns.
            SetContextRibbon();

            this.Activate();

            // Bound last. Attaching the binding pushes the editor control's current tab type,
            // which fires OnCurrentTabItemChanged for the initial tab when that value is not null.
            Binding _binding = new Binding();
            _binding.Source = editorControl;
            _binding.Path = new PropertyPath("CurrentTabItemType");
            BindingOperations.SetBinding(this, CurrentTabItemTypeProperty, _binding);
        }

        /// <summary>
        /// Asks the view model for the file location of its own Type through the GetFileLocation
        /// command. The first result is returned when it is a non-empty string; otherwise the
        /// method returns an empty string.
        /// </summary>
        private string GetFileLocation(IAOTViewModel vm)
        {
            var p = new CommandComplexParameter();
            p.Parameters.Add(vm.Type);
            vm.RunCommand("GetFileLocation", p);
            if (p.Results.Count > 0)
            {
                var file = p.Results[0] as string;
                if (!string.IsNullOrEmpty(file))
                {
                    return file;
                }
            }
            return "";
        }

        /// <summary>
        /// 设置应用程序菜单
        /// </summary>
        public void SetContextRibbon()
        {

            // Deferred to ApplicationIdle. If AOTEditorRibbonAddIn is already required, the tab
            // list is left as it is; otherwise the list is cleared first, so that tab becomes the
            // only contextual tab. Each call replaces the previous AOTEditorRibbon with a new one.
            Dispatcher.BeginInvoke((System.Action)(() =>
                {
                    this.Ribbon = new AOTEditorRibbon();
                    if (!this.RequiredContextualTabs.Contains("AOTEditorRibbonAddIn"))
                    {
                        this.RequiredContextualTabs.Clear();
                        this.RequiredContextualTabs.Add("AOTEditorRibbonAddIn");
                    }
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }


        /// <summary>
        /// Menus come from the plug-in; the result is null when the screen was initialised without
        /// one.
        /// </summary>
        public override MenusContainer GetApplicationMenus()
        {
            if (Plugin != null)
            {
                return Plugin.MenuItems;
            }
            return null;
        }

        /// <summary>
        /// Removes the tab-type binding after the base closing logic, so the screen stops tracking
        /// the editor control.
        /// </summary>
        protected override void OnClosing(CancelEventArgs args)
        {
            base.OnClosing(args);

            BindingOperations.ClearBinding(this, CurrentTabItemTypeProperty);
        }
    }

    /// <summary>
    /// Value holder whose Type string selects the help id in OnCurrentTabItemChanged.
    /// </summary>
    public class TabItemType
    {
        private string _type;

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
