/*
 * A WPF user control hosts a communication plugin and hands almost all of its real work to an
 * injected view model through named string commands. A binding ties the Communication property to
 * the view model's Communication, so IsCommunicationLoaded follows whatever the view model loads.
 * Ribbon handlers, the ICommand properties and the plugin RunCommand entry point all end in
 * ViewModel.RunCommand or in a published close event. The opened path is kept in LastFileOpened,
 * so that ActivateProject can reload it and Dispose can log it.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;
using IS.Core;
using System.IO.Compression;
using System.IO;
using Microsoft.Win32;
using System.Windows.Threading;
using Microsoft.Practices.Composite.Presentation.Commands;
using System.Windows.Input;
using System.Windows.Data;
using AspenTech.AspenOperatorTraining.Infrastructure;
using IS.Helper;

namespace IS.Communication
{
    /// <summary>
    /// Interaction logic for CommunicationControl.xaml
    /// </summary>
    public partial class CommunicationControl : UserControl, IAOTCommonControl
    {
        public event OpenPluginEventHandler OpenPlugin;

        /// <summary>
        /// Re-raises OpenPlugin with this control as sender, wrapping the plugin in event args;
        /// nothing is raised when there are no subscribers.
        /// </summary>
        private void OnOpenPlugin(IPlugin plugin)
        {
            if (OpenPlugin != null)
                OpenPlugin(this, new OpenPluginEventsArgs(plugin));
        }
        #region Constructor
        /// <summary>
        /// InitializeCommand runs before the binding is set, so the command properties exist once
        /// the view model arrives. The binding path goes through ViewModel, so Communication
        /// changes whenever the view model or its Communication changes, and each change recomputes
        /// IsCommunicationLoaded.
        /// </summary>
        public CommunicationControl()
        {
            this.InitializeComponent();
            this.InitializeCommand();
            BindingOperations.SetBinding(this, CommunicationProperty, new Binding() { Source = this, Path = new PropertyPath("ViewModel.Communication") });
            SetValue(AOTHelpProvider.HelpIdProperty, "40");
        }

        
        /// <summary>
        /// Forwards the view model's CommunicationFinishedLoading event to this control's own
        /// subscribers, with this control as the sender.
        /// </summary>
        private void CommunicationControl_CommunicationFinishedLoading(object sender, EventArgs e)
        {
            if (CommunicationFinishedLoading != null)
                CommunicationFinishedLoading(this, new EventArgs());
        }

        #endregion
        #region Dependency Properties
        public static readonly DependencyProperty CommunicationProperty = DependencyProperty.Register("Communication", typeof(ICommunication), typeof(CommunicationControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnCommunicationChanged));

        public ICommunication Communication
        {
            get { return (ICommunication)GetValue(CommunicationProperty); }
            set { SetValue(CommunicationProperty, value); }
        }

        private static void OnCommunicationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CommunicationControl)d).OnCommunicationChange(e);
        }
        public void OnCommunicationChange(DependencyPropertyChangedEventArgs e)
        {
            // The loaded flag means only that Communication is non-null; setting Communication
            // back to null clears it again.
            IsCommunicationLoaded = this.Communication != null;
        }

        public static readonly DependencyProperty IsCommunicationLoadedProperty = DependencyProperty.Register("IsCommunicationLoaded", typeof(bool), typeof(CommunicationControl), new UIPropertyMetadata(false));

        public bool IsCommunicationLoaded
        {
            get { return (bool)GetValue(IsCommunicationLoadedProperty); }
            set
            {
                SetValue(IsCommunicationLoadedProperty, value);
            }
        }
        private  string __LastFileOpened;
        /// <summary>
        /// The setter ignores an assignment equal to the current value. The stored path is the one
        /// ActivateProject reloads and Dispose writes to the log.
        /// </summary>
        private string LastFileOpened
        {
            get { return __LastFileOpened; }
            set
            {
                if (__LastFileOpened == value)
                    return;
                __LastFileOpened = value;
            }
        }
        /// <summary>
        /// Filled by Unity when the container builds the control. The Close handler uses it without
        /// a null check, so closing needs a resolved instance.
        /// </summary>
        [Unity.Dependency]
        public IEventAggregator EventAggregator { get; set; }

        #endregion

        #region IAOTCommonControl

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IAOTViewModel),
                typeof(CommunicationControl),
                new PropertyMetadata(null, OnViewModelChanged));

        public IAOTViewModel ViewModel
        {
            get { return (IAOTViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CommunicationControl).OnViewModelChanged(e.OldValue as IAOTViewModel, e.NewValue as IAOTViewModel);
        }

        /// <summary>
        /// Only a non-null new view model is subscribed. It must be an AOTCommunicationViewModel:
        /// with any other type the as-cast gives null and the += throws.
        /// </summary>
        public void OnViewModelChanged(IAOTViewModel oldValue, IAOTViewModel newValue)
        {
            if (newValue != null)
            {
                (ViewModel as AOTCommunicationViewModel).CommunicationFinishedLoading += CommunicationControl_CommunicationFinishedLoading;
            }
        }

        #endregion


        #region Command
        private void InitializeCommand()
        {
            // Both commands can always execute and route to the ribbon click handlers with null
            // sender and args, which those handlers never read.
            ThreadCommand = new DelegateCommand<object>(ExecuteThreadCommand, CanExecuteThreadCommand);
            IntegratorCommand = new DelegateCommand<object>(ExecuteIntegratorCommand, CanExecuteIntegratorCommand);
        }
        public ICommand ThreadCommand { get; set; }
        private void ExecuteThreadCommand(object args)
        {
            PART_Ribbon_Thread_Click(null, null);
        }
        private bool CanExecuteThreadCommand(object args)
        {
            return true;
        }
        
        public ICommand IntegratorCommand { get; set; }
        private void ExecuteIntegratorCommand(object args)
        {
            PART_Ribbon_Integrator_Click(null, null);
        }
        private bool CanExecuteIntegratorCommand(object args)
        {
            return true;
        }
        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Translation runs after the base template is applied, so the template's elements
            // already exist when they are localised.
            Helper.Localisation.LanguageDescriptor.Translate(this);
        }
        delegate void LoadFileFinishedDelegate(ICommunication communication);

        /// <summary>
        /// The AppStarting cursor stays on only while the view model handles the load command. The
        /// finally block clears the override even if that command throws.
        /// </summary>
        public void LoadCommunicationFile(string file)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.AppStarting;
                if (ViewModel != null)
                    ViewModel.RunCommand("LoadCommunicationFile", file);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #region IPlugin
        public void RunCommand(string commandname, object args)
        {
            // The match is exact and case-sensitive; any other command name is ignored without
            // error.
            switch (commandname)
            {
                case "OPEN":
                    {
                        // A null argument makes OPEN do nothing; any other argument is turned into
                        // a file path through ToString.
                        if (args != null)
                            PART_Ribbon_Open_Click(args.ToString());
                        break;
                    }
                case "CLOSE":
                    {
                        PART_Ribbon_Close_Click(null, null);
                        break;
                    }
                case "ActivateProject":
                    {
                        ActivateProject(args);
                        break;
                    }
            }
        }

        /// <summary>
        /// Reloads the path stored on the view model's current Project and records it in the
        /// history. It returns quietly when there is no view model, the view model is another type,
        /// or it has no project. Any exception is logged and swallowed.
        /// </summary>
        private void ActivateProject(object args)
        {
            try
            {
                if (ViewModel == null)
                    return;
                var vm = ViewModel as AOTCommunicationViewModel;

                if (vm == null || vm.Project == null)
                    return;
                LastFileOpened = vm.Project.OriginalZipPath;
                ApplicationSessionInformation.History.AddFile(new HistoryObj(LastFileOpened, HistoryObj.HistoryType.Communication));
                LoadCommunicationFile(LastFileOpened);
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }

        public event EventHandler CommunicationFinishedLoading;

        #endregion

        #region Ribbon

        #region TAB - MAIN
        private void PART_Ribbon_Open_Click(string filename)
        {
            LastFileOpened = filename;
            ApplicationSessionInformation.History.AddFile(new HistoryObj(filename, HistoryObj.HistoryType.Communication));
            // A Project carrying the path is stored only when the view model's default data object
            // is not already a Project, so an existing project object is not replaced.
            if (ViewModel != null && !(ViewModel.GetDataObject(string.Empty) is Core.Project))
            {
                ViewModel.SetDataObject("", new Core.Project() { OriginalZipPath = filename });
            }
            LoadCommunicationFile(LastFileOpened);
        }
        /// <summary>
        /// Closes this control's pane by publishing a close event whose single pane name is built
        /// from the view model's DataId. It assumes both ViewModel and EventAggregator are set.
        /// </summary>
        private void PART_Ribbon_Close_Click(object sender, RoutedEventArgs e)
        {
            AOTCloseScreensEventArgs args = new AOTCloseScreensEventArgs();
            args.PaneNames.Add(AOTBasicViewModel.MakeLegalPaneName(ViewModel.DataId.ToString()));
            EventAggregator.GetEvent<AOTCloseScreensEvent>().Publish(args);
        }
        private void PART_Ribbon_Thread_Click(object sender, RoutedEventArgs e)
        {
            // The view model decides the new state; this handler only asks it to switch.
            if (ViewModel != null)
                ViewModel.RunCommand("ChangeThreadsState", null);
        }
        private void PART_Ribbon_Integrator_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
                ViewModel.RunCommand("ChangeIntegratorState", null);
        }

        #endregion

        #endregion

        #region IAOTPlugin Membres
        /// <summary>
        /// The plugin members below return fixed values: names are resource keys, and the group and
        /// order numbers control where the plugin appears in the modules menu.
        /// </summary>
        public bool ForceLoad { get { return false; } }
        public void Initialize()
        {

        }

        public IConfiguration Configuration
        {
            // Each read builds a new Configuration instance.
            get { return new Configuration(); }
        }

        public void ApplySecurity()
        {

        }

        public ICommand Command { get; set; }
        #endregion
        #region IPlugin Members

        public IPluginHost Host { get; set; }
        /// <summary>
        /// Each call parses the same constant, so every read returns an equal Guid.
        /// </summary>
        public Guid ID { get { return new Guid("7BF9A539-C35E-4B26-99E1-AAFB2FBBE391"); } }

        public string NameID
        {
            get { return "PLUGIN_COMMUNICATION_NAME"; }
        }

        public string GroupID
        {
            get { return "MENU_MODULES"; }
        }

        public int GroupOrder { get { return 100; } }

        public string SubGroupID
        {
            get { return "MENU_MODULES_COMMUNICATION"; }
        }

        public int SubGroupOrder { get { return 50; } }

        public int Order { get { return 0; } }

        public string DescriptionID
        {
            get { return "PLUGIN_COMMUNICATION_DESCRIPTION"; }
        }

        public string Author { get { return "Example Software Ltd"; } }

        public string Version { get { return "2.1.3"; } }

        public bool AllowMultiple
        {
            // True lets several instances of this control be open at once.
            get { return true; }
        }

        public ImageSource Icon
        {
            // Each read loads a new BitmapImage from the localisation assembly's resources.
            get { return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/AspenTech.AspenOperatorTraining.Localization;component/Resources/AOT_communication.png")); }
        }


        /// <summary>
        /// Disposes the communication first, then asks the view model to close, and only then logs
        /// the last path and runs the memory clean-up. Closing also comes through here.
        /// </summary>
        public void Dispose()
        {
            if (Communication != null)
                Communication.Dispose();
            if (ViewModel != null)
                ViewModel.RunCommand("Close", null);
            Logs.CurrentLog.AddNew(string.Format("Communication file closed: {0}", LastFileOpened), LogType.Info);
            Memory.DoCleanUp();
        }

        #endregion
        #region IAOTCommonControl

        public void Initialize(IAOTViewModel vm)
        {
        }

        public void Closing()
        {
            Dispose();
        }

        #endregion

        #region IIBNSWindow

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

        public System.Windows.Media.Brush TabBrush
        {
            get
            {
                // A vertical gradient from top to bottom, white through green. The stops at 0.456
                // and 0.465 lie close together, which gives a sharp change of tone just below the
                // middle. A new brush is built on each read.
                return new LinearGradientBrush()
                {
                    StartPoint = new System.Windows.Point(0.5, 0),
                    EndPoint = new System.Windows.Point(0.5, 1),
                    GradientStops =
                    {
                        new GradientStop((Color)ColorConverter.ConvertFromString("#FFFFFFFF"), 0.0),//(white)
                        new GradientStop((Color)ColorConverter.ConvertFromString("#FFD7F0DC"), 0.152),
                        new GradientStop((Color)ColorConverter.ConvertFromString("#FFB2E2BB"), 0.456),
                        new GradientStop((Color)ColorConverter.ConvertFromString("#FFA0DBAA"), 0.465),
                        new GradientStop((Color)ColorConverter.ConvertFromString("#FF68C677"), 1.0),//(green)
                    }
                };
            }
        }

        #endregion

        #region IAOTPlugin2 Members


        public MenusContainer MenuItems
        {
            // Returns null, so this plugin supplies no menu items of its own.
            get { return null; }
        }

        #endregion
    }
}
