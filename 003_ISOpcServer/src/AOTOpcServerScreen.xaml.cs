/*
 * Hosts the OPC server control as a shell screen tab. InitializeScreen builds an OpcServerControl
 * and injects dependencies into it through UnityContainer.BuildUp. It then hands the control the
 * subject's view model, replays the subject's command and parameter on it, and schedules
 * SetContextRibbon to request the OPC server contextual ribbon. On closing, the control is told
 * first and the view model receives Close afterwards.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.Visualisation.CommonShell;
using IS.Core;
using Unity;
using Action = System.Action;

// ReSharper disable once CheckNamespace
namespace IS.OpcServer
{
    public class AOTOpcServerScreen : AOTBasicScreen
    {
        protected AOTOpcServerRibbon Ribbon { get; set; }

        public IPlugin Plugin { get; set; }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IAOTViewModel), typeof(AOTOpcServerScreen), new PropertyMetadata(null));

        public override IAOTViewModel ViewModel
        {
            get { return (IAOTViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        private void AOTOpcServerScreen_Closing(object sender, CancelEventArgs e)
        {
            {
                IAOTCommonControl cc = Content as IAOTCommonControl;
                if (cc != null)
                {
                    cc.Closing();
                }
            }
            if (ViewModel != null)
            {
                ViewModel.RunCommand("Close", null);
            }
        }

        public AOTOpcServerScreen()
        {
            Closing += AOTOpcServerScreen_Closing;
            SetValue(AOTHelpProvider.HelpIdProperty, "30");
        }

        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubject, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubject, screenState);

            var subject = screenSubject as AOTPlugInScreenSubject;

            OpcServerControl control = new OpcServerControl();
            UnityContainer.BuildUp(control);

            // Without a subject carrying a PlugIn, the control is created but never set as
            // Content, and only the contextual ribbon is requested.
            if (subject != null && subject.PlugIn != null)
            {
                // The header set here from TabTitle is replaced by the binding below.
                Header = subject.PlugIn.TabTitle;
                Background = subject.PlugIn.TabBrush;
                Content = control;

                Plugin = subject.PlugIn;

                System.Windows.Media.BrushConverter converter = new System.Windows.Media.BrushConverter();
                BorderBrush = (System.Windows.Media.Brush)converter.ConvertFromString("#FFFCE41D");
                BorderThickness = new Thickness(2);

                control.ViewModel = subject.ViewModel;
                ViewModel = subject.ViewModel;

                {
                    // Binds Header to this screen's Content.TabTitle, which is the
                    // OpcServerControl's TabTitle, so the tab header follows later title changes
                    // on the control.
                    Binding b = new Binding
                    {
                        Source = this,
                        Path = new PropertyPath("Content.TabTitle")
                    };
                    BindingOperations.SetBinding(this, ScreenContentControl.HeaderProperty, b);
                }

                // Replays the opening request on the control. A New menu click arrives as
                // RunCommand with NEW and the list of an empty string and the communication view
                // model. An Open click arrives as OPEN with the list of the file path and that
                // view model.
                control.RunCommand(subject.CommandParameter, subject.Parameter);
            }

            SetContextRibbon();
        }

        public void SetContextRibbon()
        {
            // Runs at ApplicationIdle priority, after pending work at higher priorities. If the
            // key is already required, the list is left as is; otherwise every other contextual
            // tab is removed so only the OPC server tab group is requested.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    Ribbon = new AOTOpcServerRibbon();

                    if (!RequiredContextualTabs.Contains(AOTOpcServerRibbonGroupAddIn.Key))
                    {
                        RequiredContextualTabs.Clear();
                        RequiredContextualTabs.Add(AOTOpcServerRibbonGroupAddIn.Key);
                    }
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        public override MenusContainer GetApplicationMenus()
        {
            // Returns null when no plug-in was attached during InitializeScreen.
            return Plugin != null ? Plugin.MenuItems : null;
        }


    }
}
