/*
 * Adds the communication contextual ribbon tab group to the shell ribbon, keyed so that screens
 * can request it by name.
 */
using System;
using Infragistics.Windows.Ribbon;
using Unity;
using AspenTech.Visualisation.CommonShell;

namespace IS.Communication
{
    public class AOTCommunicationRibbonGroupAddIn : IShellRibbonAddIn
    {
        /// <summary>
        /// The communication screen adds this same string to RequiredContextualTabs.
        /// </summary>
        public const string Key = "AOTCommunicationRibbonAddIn";

        private readonly IUnityContainer _unityContainer;

        public AOTCommunicationRibbonGroupAddIn(IUnityContainer unityContainer)
        {
            if (unityContainer == null)
            {
                throw new ArgumentNullException("unityContainer");
            }

            this._unityContainer = unityContainer;
        }

        /// <summary>
        /// Resolves the ribbon through the container and tags it with Key before adding it.
        /// </summary>
        public void AddContentToRibbon(IShellMainWindow window, XamRibbon ribbon)
        {
            AOTCommunicationRibbon aotBasicRibbon = _unityContainer.Resolve<AOTCommunicationRibbon>();
            aotBasicRibbon.Key = Key;
            ribbon.ContextualTabGroups.Add(aotBasicRibbon);
        }
    }
}
