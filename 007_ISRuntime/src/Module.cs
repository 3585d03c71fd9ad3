/*
 * Plugs the runtime features into the modular shell. Initialize registers the runtime screen type
 * with the screen factory catalog under its key, then registers the view model, plug-in and ribbon
 * add-in types in Unity under named keys.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.Visualisation.CommonShell;
using IS.Controls;
using IS.Core;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Unity;

namespace IS.Runtime
{
    [Module(ModuleName = "RuntimeModule")]
    public class Module : IModule
    {
        private readonly IUnityContainer _container;
        private IScreenFactoryCatalog _screenFactoryCatalog;

        public Module(IUnityContainer container, IScreenFactoryCatalog screenFactoryCatalog)
        {
            _container = container;
            _screenFactoryCatalog = screenFactoryCatalog;
        }

        public void Initialize()
        {
            // register the runtime screen with the shell
            _screenFactoryCatalog.RegisterScreenFactory(AOTScreenType.AOTRuntimeScreenFactoryKey, typeof(AOTRuntimeScreen));

            // The registrations are named, so they must be resolved with these exact names.
            _container.RegisterType<IAOTViewModel, AOTRuntimeViewModel>("AOTRuntimeViewModel");
            _container.RegisterType<IPlugin, AOTRuntimePlugIn>("AOTRuntimePlugIn");
            _container.RegisterType<IShellRibbonAddIn, AOTRuntimeRibbonGroupAddIn>("AOTRuntimeRibbonGroupAddIn");
        }
    }
}
