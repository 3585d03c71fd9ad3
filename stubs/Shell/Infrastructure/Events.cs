// Stand-in for the host shell's events (AspenTech.AspenOperatorTraining.Infrastructure): each a
// CompositePresentationEvent carrying its arguments class.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using IS.Core;
using Microsoft.Practices.Composite.Presentation.Events;
using Newtonsoft.Json.Linq;

namespace AspenTech.AspenOperatorTraining.Infrastructure
{
    public class AOTOpenPlugInScreenEvent : CompositePresentationEvent<AOTOpenPlugInScreenEventArgs>
    {
    }

    public class AOTOpenPlugInScreenEventArgs
    {
        public string ScreenType { get; set; }

        public string CommandParameter { get; set; }

        public object Parameter { get; set; }

        public object Result { get; set; }
    }

    public class AOTCloseScreensEvent : CompositePresentationEvent<AOTCloseScreensEventArgs>
    {
    }

    public class AOTCloseScreensEventArgs
    {
        private List<string> _PaneNames = new List<string>();

        public List<string> PaneNames
        {
            get { return _PaneNames; }
            set { _PaneNames = value; }
        }
    }

    public class AOTUpdatePaletteEvent : CompositePresentationEvent<AOTUpdatePaletteEventArgs>
    {
    }

    public class AOTUpdatePaletteEventArgs
    {
        public Assembly CurrentAssembly { get; set; }

        public object CurrentCanvas { get; set; }

        public UIElement CurrentSelectedControl { get; set; }
    }

    public class AOTUpdatePaletteSelCtrlEvent : CompositePresentationEvent<AOTUpdatePaletteSelCtrlEventArgs>
    {
    }

    public class AOTUpdatePaletteSelCtrlEventArgs
    {
        public UIElement CurrentSelectedControl { get; set; }

        public Guid CustomFacePlateID { get; set; }

        public object SelectedPalette { get; set; }
    }

    public class AOTChangePropertyControlEvent : CompositePresentationEvent<AOTChangePropertyControlEventArgs>
    {
    }

    public class AOTChangePropertyControlEventArgs
    {
        public UIElement CurrentSelectedControl { get; set; }

        public Guid DataID { get; set; }

        public bool IsSequencer { get; set; }

        public Project Project { get; set; }

        public object Screens { get; set; }

        public Tags Tags { get; set; }
    }

    public class AOTUpdateStatusTextEvent : CompositePresentationEvent<AOTUpdateStatusTextEventArgs>
    {
    }

    public class AOTUpdateStatusTextEventArgs
    {
        public string Text { get; set; }
    }

    public class AOTShowCustomFacePlateEvent : CompositePresentationEvent<AOTShowCustomFacePlateEventArgs>
    {
    }

    public class AOTShowCustomFacePlateEventArgs
    {
        public object FacePlateCustomValue { get; set; }

        public Guid ID { get; set; }

        public Guid ProjectID { get; set; }
    }

    public class AOTReturnCustomFacePlateEvent : CompositePresentationEvent<AOTReturnCustomFacePlateEventArgs>
    {
    }

    public class AOTReturnCustomFacePlateEventArgs
    {
        public object FacePlateCustomValue { get; set; }

        public Guid ID { get; set; }
    }

    public class AOTStartIntegratorEvent : CompositePresentationEvent<AOTStartIntegratorEventArgs>
    {
    }

    public class AOTStartIntegratorEventArgs
    {
    }

    public class AOTHistoricalFolderChangeEvent : CompositePresentationEvent<AOTHistoricalFolderChangeEventArgs>
    {
    }

    public class AOTHistoricalFolderChangeEventArgs
    {
    }

    public class AOTUpdateVariablesEvent : CompositePresentationEvent<AOTUpdateVariablesEventArgs>
    {
    }

    public class AOTUpdateVariablesEventArgs
    {
        public JArray UpdateVariables { get; set; }

        public Guid ViewModelID { get; set; }
    }
}

namespace AspenTech.AspenOperatorTraining.Infrastructure.Event
{
    public class AOTScreenClosingEvent : CompositePresentationEvent<AOTScreenClosingEventArgs>
    {
    }

    public class AOTScreenClosingEventArgs
    {
        public string PaneName { get; set; }
    }
}
