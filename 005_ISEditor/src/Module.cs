/*
 * A composite-application module named EditorModule. When the host calls Initialize, it registers
 * the edit screen type under the editor screen factory key, and it registers the editor view
 * model, plug-in and ribbon add-in in the Unity container under named registrations.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using IS.Core;
using AspenTech.Visualisation.CommonShell.Infrastructure;
using AspenTech.Visualisation.CommonShell;
using IS.Editor;

namespace IS.Editor
{
    [Module(ModuleName = "EditorModule")]
    public class Module : IModule
    {
        private IUnityContainer _container;

        private IScreenFactoryCatalog _screenFactoryCatalog;
       
        /// <summary>
        /// Both dependencies are supplied by the container when the module is created and are kept
        /// for Initialize.
        /// </summary>
        public Module(IUnityContainer container, IScreenFactoryCatalog screenFactoryCatalog)
        {
            _container = container;
            _screenFactoryCatalog = screenFactoryCatalog;
        }

        public void Initialize()
        {
            _screenFactoryCatalog.RegisterScreenFactory(AOTScreenType.AOTEditScreenFactoryKey, typeof(AOTEditScreen));
          
	        // Named registrations let these sit beside other implementations of the same
	        // interfaces, and resolving them by name needs these exact strings.
	        _container.RegisterType<IAOTViewModel, AOTEditorViewModel>("AOTEditorViewModel");
            _container.RegisterType<IPlugin, AOTEditorPlugIn>("AOTEditorPlugIn");
            _container.RegisterType<IShellRibbonAddIn, AOTEditorRibbonGroupAddIn>("AOTEditorRibbonGroupAddIn");
     	}
    }
}
