/*
 * Prism module that registers the palette and property screen types with the shell's screen
 * factory catalog under their factory keys. The constructor only stores the injected services, and
 * Initialize performs the registration. A screen can be created by key only after Initialize has
 * run.
 */
using AspenTech.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using System.Windows;
using System.Windows.Controls;


namespace IS.Controls
{
    [Module(ModuleName = "ControlsModule")]
    public class Module : IModule
    {
        // == variables ==
        private readonly IUnityContainer _container;
        private readonly IScreenFactoryCatalog _screenFactoryCatalog;
        private readonly ICommonShellViewRegistry _viewRegistry;

        public Module(
          IUnityContainer container,
          IScreenFactoryCatalog screenFactoryCatalog,
          ICommonShellViewRegistry viewRegistry)
        {
            _container = container;
            _screenFactoryCatalog = screenFactoryCatalog;
            _viewRegistry = viewRegistry;
        }
        public void Initialize()
        {

            // The key string is what the shell uses to look up the screen type, so it must match
            // the key used when the screen is requested.
            _screenFactoryCatalog.RegisterScreenFactory(AOTPaletteScreen.FactoryKey, typeof(AOTPaletteScreen));
            _screenFactoryCatalog.RegisterScreenFactory(AOTPropertyScreen.FactoryKey, typeof(AOTPropertyScreen));


        }

    }
}
