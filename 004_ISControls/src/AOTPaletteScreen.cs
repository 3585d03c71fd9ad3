/*
 * Hosts a GraphicLibraryControl as the content of a shell screen. InitializeScreen runs the base
 * setup and creates the control. It lets the Unity container fill the control's dependencies. When
 * the subject is an AOTPaletteScreenSubject, it also points the control at the subject's canvas
 * and loads the palette from the subject's plugin assembly. On closing, the control is shut down
 * first, then a closing event naming this pane is published, and finally the control is detached
 * from Content.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Infrastructure.Event;
using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.Visualisation.CommonShell;
using AspenTech.Visualisation.CommonShell.Infrastructure.Wpf;
using Infragistics.Windows.Controls;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;
using Unity.Resolution;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
namespace IS.Controls
{
    /// <summary> 
    /// WPF Loader for the palette control. 
    /// </summary> 
    public class AOTPaletteScreen : AOTBasicScreen
    {
        // == fields (init) ==
        public static string FactoryKey { get { return "AOTPaletteScreenFactory"; } }
        // == members ==
        public AOTPaletteScreen()
        {

        }
        public override void InitializeScreen(
          IUnityContainer container,
          ScreenSubject screenSubject,
          ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubject, screenState);
            // The as-cast gives null for any other subject type; the control is still shown, but
            // without a canvas or loaded palette.
            AOTPaletteScreenSubject palettesubject = screenSubject as AOTPaletteScreenSubject;
            GraphicLibraryControl paletteControl = new GraphicLibraryControl();
            this.Content = paletteControl;
            // Injects the control's dependencies from the container before the palette is
            // initialised and events are subscribed.
            UnityContainerExtensions.BuildUp<GraphicLibraryControl>(base.UnityContainer, paletteControl, new ResolverOverride[0]);
            if (palettesubject != null)
            {
                // A Parameter that is not an ISCanvas leaves CurrentCanvas null while the palette
                // still loads.
                ISCanvas isCanvas = palettesubject.Parameter as ISCanvas;
                paletteControl.CurrentCanvas=isCanvas;
                paletteControl.PART_Palette.Initialise(palettesubject.PluginAssembly);

            }
            this.Header = AOTResource.MODULE_EDITOR_PALETTE_EXPANDER_HEADER;
            // Subscribes only after Content, canvas and palette are set, so handlers see a fully
            // prepared control.
            paletteControl.SubscribeEvents();
            // A new handler is attached on every InitializeScreen call on the same instance.
            this.Closing += new EventHandler<CancelEventArgs>(this.AOTPaletteScreen_Closing);
        }
        private void AOTPaletteScreen_Closing(object sender, CancelEventArgs e)
        {
            GraphicLibraryControl paletteControl = this.Content as GraphicLibraryControl;
            if (paletteControl != null)
            {
                paletteControl.Closing();
            }
            (this.EventAggregator.GetEvent<AOTScreenClosingEvent>() as CompositePresentationEvent<AOTScreenClosingEventArgs>).Publish(new AOTScreenClosingEventArgs
            {
                PaneName = "AOTPaletteScreen"
            });
            this.Content = null;
        }

    }
}
