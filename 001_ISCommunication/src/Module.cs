/*
 * Registers the communication screen, view model, plug-in and ribbon add-in with the application
 * shell when the module is initialized. The constructor stores the Unity container and the screen
 * factory catalog, and Initialize uses both of them to make every registration.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using IS.Core;

namespace IS.Communication
{
    [Module(ModuleName = "CommunicationModule")]
    public class Module : IModule
    {
        IUnityContainer _container;
        IScreenFactoryCatalog _screenFactoryCatalog;

        public Module(IUnityContainer container, IScreenFactoryCatalog screenFactoryCatalog)
        {
            _container = container;
            _screenFactoryCatalog = screenFactoryCatalog;
        }

        public void Initialize()
        {
            _screenFactoryCatalog.RegisterScreenFactory(AOTScreenType.AOTCommunicationScreenFactoryKey, typeof(AOTCommunicationScreen));
            // Each mapping is named, so resolving IAOTViewModel, IPlugin or IShellRibbonAddIn by
            // that name gives these concrete types.
            _container.RegisterType<IAOTViewModel, AOTCommunicationViewModel>("AOTCommunicationViewModel");
            _container.RegisterType<IPlugin, AOTCommunicationPlugIn>("AOTCommunicationPlugIn");
            _container.RegisterType<IShellRibbonAddIn, AOTCommunicationRibbonGroupAddIn>("AOTCommunicationRibbonGroupAddIn");
        }
    }
}
