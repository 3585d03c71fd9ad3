/*
 * Adds the runtime contextual tab group to the shell ribbon. The group is resolved from the Unity
 * container and tagged with Key, the same key runtime screens list in their required contextual
 * tabs.
 */
using System;
using AspenTech.Visualisation.CommonShell;
using Infragistics.Windows.Ribbon;
using Unity;

namespace IS.Runtime
{
    public class AOTRuntimeRibbonGroupAddIn : IShellRibbonAddIn
    {
        public const string Key = "AOTRuntimeRibbonAddIn";
        private readonly IUnityContainer _unityContainer;

        public AOTRuntimeRibbonGroupAddIn(IUnityContainer unityContainer)
        {
            // A null container is rejected at construction, so AddContentToRibbon can resolve
            // without checking it.
            if (unityContainer == null)
            {
                throw new ArgumentNullException("unityContainer");
            }

            this._unityContainer = unityContainer;
        }

        public void AddContentToRibbon(IShellMainWindow window, XamRibbon ribbon)
        {
            var contextualTab = _unityContainer.Resolve<AOTRuntimeRibbon>();
            // Screens ask for this group by the same Key constant, so the two must stay equal.
            contextualTab.Key = AOTRuntimeRibbonGroupAddIn.Key;

            ribbon.ContextualTabGroups.Add(contextualTab);
        }
    }
}
