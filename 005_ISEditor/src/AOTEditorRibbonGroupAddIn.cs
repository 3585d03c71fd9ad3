using System;
using System.Windows.Controls;

using Infragistics.Windows.Controls;
using Infragistics.Windows.Ribbon;
using IS.Core;
using Unity;
using AspenTech.Visualisation.CommonShell;

namespace IS.Editor
{
    /// <summary>
    /// Defines a ribbon add-in that manages adding content to the ribbon for a Software project.
    /// </summary>
    public class AOTEditorRibbonGroupAddIn : IShellRibbonAddIn
    {
        /// <summary>
        /// Key for the add-in to be used when registering it with the main window.
        /// Using this value, the add-in can be resolved out of the Unity container.
        /// </summary>
        public const string Key = "AOTEditorRibbonAddIn";        

        /// <summary>
        /// Container used to resolve the editor ribbon each time content is added.
        /// </summary>
        private readonly IUnityContainer _unityContainer;

        /// <summary>
        /// Constructs the content manager instance.
        /// </summary>       
        /// <param name="unityContainer">Container where members of this class and related classes will be registered.
        /// (Injected by unity since this is resolved from the unity container in the Initialize method.)</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="unityContainer"/> is null.</exception>
        public AOTEditorRibbonGroupAddIn(IUnityContainer unityContainer)
        {        

            if (unityContainer == null)
            {
                throw new ArgumentNullException("unityContainer");
            }
          
            _unityContainer = unityContainer;
            
        }

        #region IShellRibbonAddIn Members

        /// <summary>
        ///  Resolves the Editor plugin's main ribbon tab and adds it to the ribbon.
        /// </summary>
        /// <param name="window">window of the ribbon</param>
        /// <param name="ribbon">ribbon to add content to</param>
        public void AddContentToRibbon(IShellMainWindow window, XamRibbon ribbon)
        {     
            //Resolve Editor Plugin's main ribbon tab out of unity container
            AOTEditorRibbon editorRibbon = _unityContainer.Resolve<AOTEditorRibbon>();

            // Tags the resolved ribbon with the add-in key, so the shell can find this contextual
            // tab group by that value.
            editorRibbon.Key = Key;

            //Add ribbon to window's context tab groups window
            ribbon.ContextualTabGroups.Add(editorRibbon);
        }
      
        #endregion
    }
}
