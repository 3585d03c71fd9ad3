/*
 * Supplies the OPC server contextual ribbon to the shell. AddContentToRibbon resolves a new
 * AOTOpcServerRibbon from the container, tags it with Key and adds it to the ribbon's contextual
 * tab groups. Screens that list the same Key in RequiredContextualTabs can then show it.
 */
using AspenTech.Visualisation.CommonShell;
using Infragistics.Windows.Ribbon;
using Unity;

// ReSharper disable once CheckNamespace
namespace IS.OpcServer
{
    public class AOTOpcServerRibbonGroupAddIn : IShellRibbonAddIn
    {
        /// <summary>
        /// Also read by AOTOpcServerScreen.SetContextRibbon; both sides must use this same value.
        /// </summary>
        public const string Key = "AOTOpcServerRibbonAddIn";
        private readonly IUnityContainer _unityContainer;

        public AOTOpcServerRibbonGroupAddIn(IUnityContainer unityContainer)
        {
            if (unityContainer == null) throw new System.ArgumentNullException("unityContainer");
            _unityContainer = unityContainer;
        }

        public void AddContentToRibbon(IShellMainWindow window, XamRibbon ribbon)
        {
            var ribbonGroup = _unityContainer.Resolve<AOTOpcServerRibbon>();
            ribbonGroup.Key = AOTOpcServerRibbonGroupAddIn.Key;
            ribbon.ContextualTabGroups.Add(ribbonGroup);
        }
    }
}
