/*
 * Plugs the OPC server feature into the composite application when the module is initialized. It
 * registers a screen type under a factory key and adds named Unity registrations for a view model,
 * a plugin and a ribbon add-in. The container and the screen catalog come in through the
 * constructor.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.Visualisation.CommonShell;
using IS.Core;
using Microsoft.Practices.Composite.Modularity;
using Unity;

namespace IS.OpcServer
{
    [Module(ModuleName = "OpcServerModule")]
    public class Module : IModule
    {
        private readonly IUnityContainer _container;
        private readonly IScreenFactoryCatalog _screenFactoryCatalog;

        public Module(IUnityContainer container, IScreenFactoryCatalog screenFactoryCatalog)
        {
            this._container = container;
            this._screenFactoryCatalog = screenFactoryCatalog;
        }

        public void Initialize()
        {            
            _screenFactoryCatalog.RegisterScreenFactory(AOTScreenType.AOTOpcServerScreenFactoryKey, typeof(AOTOpcServerScreen));
            
            // Each registration is named, so several implementations of the same interface can
            // coexist in the container and be resolved by these names.
            _container.RegisterType<IAOTViewModel, AOTOpcServerViewModel>("AOTOpcServerViewModel");
            _container.RegisterType<IPlugin, AOTOpcServerPlugIn>("AOTOpcServerPlugIn");
            _container.RegisterType<IShellRibbonAddIn, AOTOpcServerRibbonGroupAddIn>("AOTOpcServerRibbonGroupAddIn");
        }
    }
}
