/*
 * Shows a property table for one selected element inside a screen of the shell. InitializeScreen
 * creates a PropertyTableControl, has the Unity container fill its dependencies, and then loads it
 * from the subject's Parameter list. The list is read in one of two layouts, told apart only by
 * how many items it has. The control then subscribes to its events, builds its grid and becomes
 * the screen's Content. When the screen closes, the control is told to close, an
 * AOTScreenClosingEvent naming this pane is published, and Content is cleared.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Infrastructure.Event;
using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.Visualisation.CommonShell;
using IS.Core;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;

namespace IS.Controls
{
    /// <summary>
    /// This is a property screen that showing some property of an object in AOT.
    /// </summary>
    public class AOTPropertyScreen : AOTBasicScreen
    {
        #region Properties
        /// <summary>
        /// Factory key
        /// </summary>
        public static string FactoryKey
        {
            get { return "AOTPropertyScreenFactory"; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        public AOTPropertyScreen()
        {
        }

        /// <summary>
        /// Initialize screen.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="screenSubject"></param>
        /// <param name="screenState"></param>
        public override void InitializeScreen(IUnityContainer container, ScreenSubject screenSubject, ScreenState screenState)
        {
            base.InitializeScreen(container, screenSubject, screenState);
            AOTPropertyScreenSubject subject = screenSubject as AOTPropertyScreenSubject;
            PropertyTableControl control = new PropertyTableControl();
            // BuildUp injects dependencies into the already created control, before any of its
            // properties are set.
            UnityContainer.BuildUp(control);
            if (subject != null)
            {
                List<object> list = subject.Parameter as List<object>;
                // A four-item list is the project layout: Project, screen collection, selected
                // element and a Guid. The last item is unboxed, so it must hold a Guid, or the
                // cast throws.
                if (list != null && list.Count == 4)
                {
                    //List<T> can contains different object.
                    control.Project = list[0] as Project;
                    control.Screens = list[1] as ObservableCollection<ISScreen>;
                    control.CurrentSelectedControl = list[2] as UIElement;
                    control.IsSequencer = false;
                    control.VMDataID = (System.Guid) list[3];
                }
                // A three-item list is the sequencer layout: selected element, Tags and a Guid.
                // Any other count, or a Parameter that is not a List<object>, leaves the control
                // with its default values.
                if (list != null && list.Count == 3)
                {
                    //List<T> can contains different object.
                    control.CurrentSelectedControl = list[0] as UIElement;
                    control.Tags = list[1] as Tags;
                    control.IsSequencer = true;
                    control.VMDataID = (System.Guid) list[2];
                }
            }
            // These two calls run even when no layout matched, and they run only after the
            // properties above have been assigned.
            control.SubscribeEvents();
            control.IniPropertyGridControl();
            Content = control;
            Header = AOTResource.MODULE_EDITOR_PROPERTIES_EXPANDER_HEADER;
            Closing += AOTPropertyScreen_Closing;
        }

        /// <summary>
        /// Handle close event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void AOTPropertyScreen_Closing(object sender, CancelEventArgs e)
        {
            PropertyTableControl ptc = Content as PropertyTableControl;
            if (ptc != null) ptc.Closing();

            // Listeners tell which pane closed by the PaneName string, so that literal must match
            // what the subscribers compare against.
            var eventAggregator = EventAggregator.GetEvent<AOTScreenClosingEvent>();
            eventAggregator.Publish(new AOTScreenClosingEventArgs { PaneName = "AOTPropertyScreen" });
            // Clearing Content detaches the control after it has been closed, so the closed
            // control is no longer shown.
            Content = null;
        }
        #endregion
    }
}
