/*
 * Plugs a historical data tool into the shell and opens its screen in a new tab on the left.
 * Screens open from two paths: the command set up by the two-argument constructor, and the
 * AOTOpenPlugInScreenEvent subscription made in Initialize. Both paths resolve the view model and
 * the session manager from the container by name and register the view model with the session
 * manager through "AddDocument". They then show a screen whose subject carries this plugin and
 * that view model. The container and the event aggregator must be set before Initialize or the
 * command runs, and the parameterless constructor sets neither.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.Visualisation.CommonShell;
using IS.Core;
using IS.Helper;
using IS.Tools.HistoricalData;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IS.Tools.HistoricalData
{
    public class AOTHistoricalDataPlugIn : AOTBasicPlugIn
    {
        IPluginHost _Host;

        public AOTHistoricalDataPlugIn()
        {
        }

        /// <summary>
        /// Stores the container and aggregator before building the command, because the command
        /// handler resolves from UnityContainer; only this constructor creates Command.
        /// </summary>
        public AOTHistoricalDataPlugIn(IUnityContainer container, IEventAggregator eventAggregator)
        {
            UnityContainer = container;
            EventAggregator = eventAggregator;
            InitializeCommand();
        }

        private void InitializeCommand()
        {
            this.Command = new DelegateCommand<object>(ExecuteCreateBlankHistoricalCommand, CanExecuteCreateBlankHistoricalDataCommand);
        }

        /// <summary>
        /// Always true, so the command is enabled at all times.
        /// </summary>
        private bool CanExecuteCreateBlankHistoricalDataCommand(object arg)
        {
            return true;
        }

        private void ExecuteCreateBlankHistoricalCommand(object obj)
        {
            ShowScreenOptions options = new ShowScreenOptions();
            IAOTViewModel viewmodel = this.UnityContainer.Resolve<IAOTViewModel>("AOTHistoricalDataViewModel");
            IAOTViewModel sessionmanager = this.UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");
            // The view model goes to the session manager as the only entry of a
            // CommandComplexParameter; the screen is shown whether or not this block runs.
            if (sessionmanager != null)
            {
                CommandComplexParameter parameter = new CommandComplexParameter();
                parameter.Parameters.Add(viewmodel);
                sessionmanager.RunCommand("AddDocument", parameter);
            }
            options.CreateNewTab = true;
            options.ReuseExisting = ShowScreenReuseOptions.AddTaskParameters;
            // The pane name comes from the view model's DataId, so separate view models get
            // separate panes.
            options.PaneName = AOTBasicViewModel.MakeLegalPaneName(viewmodel.DataId.ToString());
            options.InitialLocation = ScreenLocation.Left;
            AOTPlugInScreenSubject subject = new AOTPlugInScreenSubject()
            {
                PlugIn = this,
                ViewModel = viewmodel
            };

            // Shows through the base class with the factory key as a literal string, while the
            // event path below publishes AOTScreenType.AOTHistoricalDataScreenFactoryKey.
            base.ShowScreen("AOTHistoricalDataScreenFactory", subject, options);
        }

        /// <summary>
        /// Any screen-open request published on the aggregator reaches OnOpenPlugInScreen once this
        /// has run.
        /// </summary>
        public override void Initialize()
        {
            EventAggregator.GetEvent<AOTOpenPlugInScreenEvent>().Subscribe(OnOpenPlugInScreen);
        }

        private void OnOpenPlugInScreen(AOTOpenPlugInScreenEventArgs args)
        {
            // The check is an exact, case-sensitive match, so every other screen type is ignored
            // and left to other listeners.
            if (string.Equals(args.ScreenType, "AOTHistoricalDataScreen"))
            {
                ShowScreenOptions options = new ShowScreenOptions();
                IAOTViewModel viewmodel = this.UnityContainer.Resolve<IAOTViewModel>("AOTHistoricalDataViewModel");
                IAOTViewModel sessionmanager = this.UnityContainer.Resolve<IAOTViewModel>("AOTSessionManager");
                if (sessionmanager != null)
                {
                    CommandComplexParameter parameter = new CommandComplexParameter();
                    parameter.Parameters.Add(viewmodel);
                    sessionmanager.RunCommand("AddDocument", parameter);
                }
                options.CreateNewTab = true;
                options.ReuseExisting = ShowScreenReuseOptions.AddTaskParameters;
                options.PaneName = AOTBasicViewModel.MakeLegalPaneName(viewmodel.DataId.ToString());
                options.InitialLocation = ScreenLocation.Left;
                // A non-string or empty parameter becomes null, so the screen sees a non-empty
                // string or null; for example "" and 5 both give null.
                AOTPlugInScreenSubject subject = new AOTPlugInScreenSubject()
                {
                    PlugIn = this,
                    ViewModel = viewmodel,
                    Parameter = string.IsNullOrEmpty(args.Parameter as string) ? null : args.Parameter as string
                };
                var showEvent = new ShowScreenEventArgs
                {
                    ScreenFactoryKey = AOTScreenType.AOTHistoricalDataScreenFactoryKey,
                    ScreenSubject = subject,
                };
                // The options are copied onto the event args here, so they must be complete before
                // this call.
                showEvent.ApplyShowScreenOptions(options);
                // Show the screen.
                EventAggregator.GetEvent<ShowScreenEvent>().Publish(showEvent);
            }
        }

        public override IPluginHost Host { get { return _Host; } set { _Host = value; } }
        public override Guid ID { get { return new Guid("BAB6DA0D-61AD-4DDE-A424-D78E965ACABF"); } }
        public override string NameID { get { return "PLUGIN_HISTORICAL_DATA_NAME"; } }
        public override string GroupID { get { return "MENU_MODULES"; } }
        public override int GroupOrder { get { return 100; } }
        public override string SubGroupID { get { return "MENU_MODULES_TOOLS"; } }
        public override int SubGroupOrder { get { return 200; } }
        public override int Order { get { return 0; } }
        public override string DescriptionID { get { return "PLUGIN_HISTORICAL_DATA_DESCRIPTION"; } }
        public override string Author { get { return "Aspentech"; } }
        public override string Version { get { return "2.1.3"; } }
        /// <summary>
        /// Multiple instances are allowed, which fits each open creating a new tab.
        /// </summary>
        public override bool AllowMultiple { get { return true; } }
        public override ImageSource Icon { get { return new BitmapImage(new Uri(@"pack://application:,,,/AspenTech.AspenOperatorTraining.Localization;component/Resources/AOT_HistoricalIcon.png")); } }
        public override bool ForceLoad { get { return false; } }

        /// <summary>
        /// Each read creates a new Configuration, whose constructor reloads the settings file.
        /// </summary>
        public override IConfiguration Configuration
        {
            get
            {
                return new Configuration();
            }
        }

        public override void ApplySecurity()
        {
        }

        public override void Dispose()
        {
        }
        public override Brush TabBrush { get { return Brushes.White; } }

        /// <summary>
        /// No menu items; the screen's GetApplicationMenus passes this null on.
        /// </summary>
        public override MenusContainer MenuItems
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the shell window through the sender's DataContext and sends "CLOSE" to the active
        /// screen's content when that screen is a historical data screen. A sender that is not a
        /// Control throws inside the try and ends up in the log.
        /// </summary>
        private void PART_Ribbon_Close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonShellWindow ribbonWindow = (sender as Control).DataContext as CommonShellWindow;
                if (ribbonWindow == null)
                {
                    return;
                }
                AOTHistoricalDataScreen layerscreen = ribbonWindow.ActiveScreen as AOTHistoricalDataScreen;
                if (layerscreen != null)
                {
                    if (layerscreen.Content is IAOTCommonControl)
                    {
                        (layerscreen.Content as IAOTCommonControl).RunCommand("CLOSE", null);
                    }
                }
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }
    }
}
