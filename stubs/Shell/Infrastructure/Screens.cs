// Stand-in for the host shell's base screen and screen subjects (AspenTech.AspenOperatorTraining.Infrastructure):
// AOTBasicScreen, the plug-in, palette and property subjects, and the screen factory keys.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;
using AspenTech.Visualisation.CommonShell;
using IS.Core;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace AspenTech.AspenOperatorTraining.Infrastructure
{
    public class AOTBasicScreen : ScreenContentControl
    {
        private readonly ObservableCollection<string> _RequiredContextualTabs = new ObservableCollection<string>();

        public IUnityContainer UnityContainer { get; private set; }

        public IEventAggregator EventAggregator { get; private set; }

        public ScreenSubject ScreenSubject { get; set; }

        public virtual IAOTViewModel ViewModel { get; set; }

        /// <summary>
        /// Keys of the ribbon's contextual tab groups the shell shows while this screen is active.
        /// </summary>
        public ObservableCollection<string> RequiredContextualTabs
        {
            get { return _RequiredContextualTabs; }
        }

        public event EventHandler<CancelEventArgs> Closing;

        public virtual void InitializeScreen(IUnityContainer container, ScreenSubject subject, ScreenState state)
        {
            UnityContainer = container;
            EventAggregator = container.Resolve<IEventAggregator>();
            ScreenSubject = subject;
        }

        public virtual MenusContainer GetApplicationMenus()
        {
            return null;
        }

        /// <summary>
        /// Selects the shell tab that holds this screen.
        /// </summary>
        public void Activate()
        {
            var tab = Parent as TabItem;
            if (tab != null)
            {
                tab.IsSelected = true;
            }
        }

        /// <summary>
        /// Called by the shell before it closes the screen; false when a Closing handler cancelled.
        /// </summary>
        public bool Close()
        {
            var args = new CancelEventArgs();
            OnClosing(args);
            return !args.Cancel;
        }

        protected virtual void OnClosing(CancelEventArgs args)
        {
            Closing?.Invoke(this, args);
        }
    }

    public class AOTPlugInScreenSubject : ScreenSubject
    {
        public IPlugin PlugIn { get; set; }

        public IAOTViewModel ViewModel { get; set; }

        public string CommandParameter { get; set; }

        public object Parameter { get; set; }
    }

    public class AOTPaletteScreenSubject : ScreenSubject
    {
        public object Parameter { get; set; }

        public Assembly PluginAssembly { get; set; }
    }

    public class AOTPropertyScreenSubject : ScreenSubject
    {
        public object Parameter { get; set; }
    }

    public static class AOTScreenType
    {
        public const string AOTCommunicationScreenFactoryKey = "AOTCommunicationScreenFactory";
        public const string AOTEditScreenFactoryKey = "AOTEditScreenFactory";
        public const string AOTHistoricalDataScreenFactoryKey = "AOTHistoricalDataScreenFactory";
        public const string AOTOpcServerScreenFactoryKey = "AOTOpcServerScreenFactory";
        public const string AOTRuntimeScreenFactoryKey = "AOTRuntimeScreenFactory";
    }
}
