/*
 * Startup module for the historical data tool. When the module loader calls Initialize, the module
 * registers the screen type under its factory key in the screen catalog. It also registers the
 * view model and the plugin in the Unity container under fixed names, so both can later be
 * resolved by those names.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Commands;
using IS.Core;
using Unity;
using AspenTech.Visualisation.CommonShell;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;

namespace IS.Tools.HistoricalData
{
    [Module(ModuleName = "HistoricalDataModule")]
    public class Module : IModule
    {
        private IUnityContainer _container;
        private IScreenFactoryCatalog _screenFactoryCatalog;
        private ICommonShellViewRegistry _viewRegistry;

        /// <summary>
        /// The container and the screen catalog arrive through constructor injection, and
        /// Initialize needs both to be non-null.
        /// </summary>
        public Module(IUnityContainer container, IScreenFactoryCatalog screenFactoryCatalog)
        {
            this._container = container;
            this._screenFactoryCatalog = screenFactoryCatalog;
        }

        public void Initialize()
        {
            // The screen factory key must match the one other code uses to open this screen.
            _screenFactoryCatalog.RegisterScreenFactory(AOTScreenType.AOTHistoricalDataScreenFactoryKey, typeof(AOTHistoricalDataScreen));
            _container.RegisterType<IAOTViewModel, AOTHistoricalDataViewModel>("AOTHistoricalDataViewModel");
            _container.RegisterType<IPlugin, AOTHistoricalDataPlugIn>("AOTHistoricalDataPlugIn");
        }
    }
}
