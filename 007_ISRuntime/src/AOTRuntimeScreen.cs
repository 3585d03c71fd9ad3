/*
 * Hosts a runtime document as a shell screen. InitializeScreen takes the AOTPlugInScreenSubject
 * built by the plug-in and, when it carries a plug-in, places a RuntimeControl as content. It runs
 * the subject's command and parameters first on the view model and then on the control, binds the
 * tab header to the view model's Name, and queues a request for the runtime contextual ribbon tab.
 * On closing, the screen calls the content's Closing when the content implements
 * IAOTCommonControl.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.Visualisation.CommonShell;
using IS.Core;
using Action = System.Action;
using Unity;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;


namespace IS.Runtime
{
    public class AOTRuntimeScreen : AOTBasicScreen
    {
        private AOTRuntimeRibbon ribbon;

        protected AOTRuntimeRibbon Ribbon
        {
            get { return ribbon; }
            set { ribbon = value; }
        }
        public IPlugin Plugin { get; set; }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(IAOTViewModel), typeof(AOTRuntimeScreen));
        public override IAOTViewModel ViewModel
        {
            get { return (IAOTViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public AOTRuntimeScreen()
        {
            Closing += AOTRuntimeScreen_Closing;
        }

        /// <summary>
        /// Lets the runtime control handle closing before the tab goes away; content of any other
        /// type is left alone.
        /// </summary>
        private void AOTRuntimeScreen_Closing(object sender, CancelEventArgs e)
        {
            var viewModel = Content as IAOTCommonControl;
            if (viewModel != null)
            {
                viewModel.Closing();
            }
        }

        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubjectOpaque, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubjectOpaque, screenState);

            var state = screenSubjectOpaque as AOTPlugInScreenSubject;

            RuntimeControl runtimeControl = new RuntimeControl();

            // Dependencies are injected before the subject is checked, so the control is built up
            // even when it ends up unused.
            UnityContainer.BuildUp(runtimeControl);


            // Without an AOTPlugInScreenSubject the screen stays empty. A subject with a null
            // PlugIn still runs its command on the view model and the control, but the control is
            // not set as content.
            if (state == null) return;
            if (state.PlugIn != null)
            {
                // This header from TabTitle is replaced once the ViewModel.Name binding below is
                // set.
                this.Header = state.PlugIn.TabTitle;
                this.Background = state.PlugIn.TabBrush;

                this.Content = runtimeControl;
                this.Plugin = state.PlugIn;

                var converter = new BrushConverter();
                this.BorderBrush = (Brush)converter.ConvertFromString("#FFB88EB6");
                this.BorderThickness = new Thickness(2);
            }

            ViewModel = state.ViewModel;
            // The view model runs the command first, then the control gets that view model and
            // runs the same command and parameters.
            ViewModel.RunCommand(state.CommandParameter, state.Parameter);

            runtimeControl.ViewModel = ViewModel;
            runtimeControl.RunCommand(state.CommandParameter, state.Parameter);

            BindingOperations.SetBinding(this, HeaderProperty,new Binding
            {
                Source = this,
                Path = new PropertyPath("ViewModel.Name")
            });


            SetContextRibbon();

            // Setting the help file.
            SetValue(AOTHelpProvider.HelpIdProperty, "34");
        }

        public void SetContextRibbon()
        {
            // Deferred to ApplicationIdle so it runs after pending dispatcher work. The required
            // contextual tabs are replaced by the runtime key only when that key is missing, so an
            // existing list that holds it is kept.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Ribbon = new AOTRuntimeRibbon();

                if (!RequiredContextualTabs.Contains(AOTRuntimeRibbonGroupAddIn.Key))
                {
                    RequiredContextualTabs.Clear();
                    RequiredContextualTabs.Add(AOTRuntimeRibbonGroupAddIn.Key);
                }

            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, null);

        }

        /// <summary>
        /// The shell's top menu comes from the owning plug-in; with no plug-in it gets null.
        /// </summary>
        public override MenusContainer GetApplicationMenus()
        {
            //top application menu
            if (Plugin != null)
                return Plugin.MenuItems;
            else
                return null;

        }
    }
}
