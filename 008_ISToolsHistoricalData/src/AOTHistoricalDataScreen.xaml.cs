/*
 * Hosts the historical data control inside a shell screen. InitializeScreen builds the control,
 * injects its dependencies and calls Init, then hands it the subject's view model. It sets the tab
 * header, background and content from the plugin in the subject. Closing the screen forwards to
 * the content's own Closing.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.Visualisation.CommonShell;
using IS.Core;
using IS.Helper;
using IS.Tools.HistoricalData;
using Unity;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IS.Tools.HistoricalData
{
    public class AOTHistoricalDataScreen : AOTBasicScreen
    {
        public IPlugin Plugin { get; set; }
        public override IAOTViewModel ViewModel
        {
            get { return (IAOTViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }


        public static readonly DependencyProperty ViewModelProperty =
                DependencyProperty.Register("ViewModel", typeof(IAOTViewModel), typeof(AOTHistoricalDataScreen), new PropertyMetadata(null));


        public AOTHistoricalDataScreen()
        {
            // Subscribed in the constructor so that every instance forwards its close, even one
            // that was never initialized.
            Closing += new EventHandler<CancelEventArgs>(AOTHistoricalDataScreen_Closing);
        }


        private void AOTHistoricalDataScreen_Closing(object sender, CancelEventArgs e)
        {
            if (Content is IAOTCommonControl)
            {
                (Content as IAOTCommonControl).Closing();
            }
        }


        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubjectOpaque, screenState);

            AOTPlugInScreenSubject subject = screenSubjectOpaque as AOTPlugInScreenSubject;
            // Any other subject type leaves the screen with only the base initialization.
            if (subject == null) { return; }

            HistoricalDataControl plugincontrol = new HistoricalDataControl();
            // BuildUp fills the control's dependencies before Init runs, so Init can use them.
            UnityContainer.BuildUp<HistoricalDataControl>(plugincontrol);
            plugincontrol.Init();

            if (subject.PlugIn != null)
            {
                Header = subject.PlugIn.TabTitle;
                Background = subject.PlugIn.TabBrush;
                // The content is set only when the subject has a plugin; without one the control
                // is built but not shown.
                Content = plugincontrol;
                this.Plugin = subject.PlugIn;
            }

            plugincontrol.ViewModel = subject.ViewModel;
            ViewModel = subject.ViewModel;


            // This binding replaces the header set from the plugin, so the tab title then follows
            // the control's TabTitle.
            BindingOperations.SetBinding(this, HeaderProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath("Content.TabTitle")
            });

            SetValue(AOTHelpProvider.HelpIdProperty, "31");
        }

        /// <summary>
        /// For this plugin MenuItems is null, so the result is null either way.
        /// </summary>
        public override MenusContainer GetApplicationMenus()
        {
            if (this.Plugin != null)
            {
                return this.Plugin.MenuItems;
            }
            return null;
        }

    }
}
