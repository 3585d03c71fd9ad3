using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IS.Core;
using Unity;
using AspenTech.Visualisation.CommonShell;
using System.Windows.Data;
using AspenTech.AspenOperatorTraining.Infrastructure;
using System.ComponentModel;
using IS.Helper;

namespace IS.Communication
{
    /// <summary>
    /// This class provides the communication screen.
    /// The ribbon containing the communication specific actions is provided 
    /// as ribbon contextual tab group.
    /// </summary>
    public class AOTCommunicationScreen : AOTBasicScreen
    {
        #region Members

        private AOTCommunicationRibbon ribbon;

        #endregion

        #region Interface to AOTRibonDocGroup

        /// <summary>
        /// Gets or sets the current ribbon.
        /// </summary>
        /// <value>
        /// The ribbon.
        /// </value>
        protected AOTCommunicationRibbon Ribbon
        {
            get { return ribbon; }
            set { ribbon = value; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(AspenTech.AspenOperatorTraining.Infrastructure.IAOTViewModel), typeof(AOTCommunicationScreen), new PropertyMetadata(null));

        /// <summary>
        /// the <see cref="Plugin"/> that is used to open the screen by the users
        /// </summary>
        public IPlugin Plugin { get; set; }

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        public override IAOTViewModel ViewModel
        {
            get
            {
                return (IAOTViewModel)GetValue(ViewModelProperty);
            }
            set
            {
                SetValue(AOTCommunicationScreen.ViewModelProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Lets the hosted control react first, then tells the view model to close, in that order.
        /// </summary>
        private void AOTCommunicationScreen_Closing(object sender, CancelEventArgs e)
        {
            IAOTCommonControl aotc = Content as IAOTCommonControl;
            if (aotc != null) aotc.Closing();
            if (ViewModel != null)
            {
                ViewModel.RunCommand("Close", null);
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="AOTCommunicationScreen"/> class.
        /// </summary>
        public AOTCommunicationScreen()
        {
            Closing += AOTCommunicationScreen_Closing;
        }

        /// <summary>
        /// Builds the control for a subject; with no AOTPlugInScreenSubject it returns after
        /// BuildUp and the screen stays empty.
        /// </summary>
        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubjectOpaque, screenState);

            AOTPlugInScreenSubject subject = screenSubjectOpaque as AOTPlugInScreenSubject;

            CommunicationControl view = new CommunicationControl();
            // Call dependency injection to resolve dependencies to plugin views
            // If another constructor is entered, make sure to duplicate this call
            UnityContainer.BuildUp<CommunicationControl>(view);

            if (subject == null)
            {
                return;
            }

            if (subject.PlugIn != null)
            {
                // Set title and background
                Header = subject.PlugIn.TabTitle;
                Background = subject.PlugIn.TabBrush;
                // The control is shown only when the subject has a plug-in; without one it is
                // built and bound but never set as Content.
                Content = view;
                // Set plugin
                Plugin = subject.PlugIn;
                BrushConverter bc = new BrushConverter();
                BorderBrush = (Brush)bc.ConvertFromString("#FF6BB854");
                BorderThickness = new Thickness(2);
            }

            view.ViewModel = subject.ViewModel;
            ViewModel = subject.ViewModel;

            // Binding to ViewModel.Name keeps the tab caption in step with renames and replaces
            // the Header set from TabTitle above.
            Binding headerBinding = new Binding();
            headerBinding.Source = this;
            headerBinding.Path = new PropertyPath("ViewModel.Name");
            BindingOperations.SetBinding(this, ScreenContentControl.HeaderProperty, headerBinding);  // Sets tab caption

            // Runs the forwarded command, such as "OPEN" with a path, only after the view model is
            // attached, so the control has data to act on.
            view.RunCommand(subject.CommandParameter, subject.Parameter);

            this.SetValue(AOTHelpProvider.HelpIdProperty, "40");

            // Set the context ribbon
            SetContextRibbon();
        }

        public void SetContextRibbon()
        {
            // Deferred to ApplicationIdle so the contextual tab is requested after the screen is
            // shown and active.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Set the ribbon contents
                Ribbon = new AOTCommunicationRibbon();
                // Clearing replaces any other required contextual tabs, so this screen shows only
                // the communication tab.
                if (!RequiredContextualTabs.Contains("AOTCommunicationRibbonAddIn"))
                {
                    RequiredContextualTabs.Clear();
                    RequiredContextualTabs.Add("AOTCommunicationRibbonAddIn");
                }
            }),
            System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        public override MenusContainer GetApplicationMenus()
        {
            if (Plugin != null) return Plugin.MenuItems;
            return null;
        }
    }
}
