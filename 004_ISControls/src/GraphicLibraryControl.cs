/*
 * Links a palette part and a browser part to whichever ISCanvas is current, so picking a palette
 * item or a browsed shape updates that canvas. The host calls SubscribeEvents after the Unity
 * properties are injected. AOTUpdatePaletteEvent then pushes the canvas, assembly and selected
 * control in, and AOTUpdatePaletteSelCtrlEvent mirrors a canvas selection back into the browser
 * and the palette. Changing CurrentAssembly reloads the palette through a property callback.
 * Closing undoes the constructor's palette subscription and the event subscriptions, so it pairs
 * with one earlier SubscribeEvents call.
 */
using System;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Reflection;
using System.Windows.Input;
using Microsoft.Practices.Composite.Events;
using Unity;
using IS.Core;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;

namespace IS.Controls
{
    /// <summary>
    /// Interaction logic for GraphicLibraryControl.xaml
    /// </summary>
    public partial class GraphicLibraryControl : UserControl
    {
        #region Unity Framework Dependency
        /// <summary>
        /// Filled in by Unity only when the control is resolved or built up through the container;
        /// it stays null if the control is created directly.
        /// </summary>
        [Dependency]
        public IUnityContainer UnityContainer { get; set; }
        /// <summary>
        /// SubscribeEvents does nothing while this is null.
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }
        #endregion

        #region Current Canvas

        /// <summary>
        /// Canvas that palette and browser selections are written to. UpdatePalette sets it, and it
        /// is null until the first update event arrives.
        /// </summary>
        public static readonly DependencyProperty CurrentCanvasProperty =
            DependencyProperty.Register("CurrentCanvas", typeof(ISCanvas), typeof(GraphicLibraryControl), new UIPropertyMetadata(null));
        public ISCanvas CurrentCanvas
        {
            get { return (ISCanvas)GetValue(CurrentCanvasProperty); }
            set { SetValue(CurrentCanvasProperty, value); }
        }
        #endregion

        #region Current Selected Control

        /// <summary>
        /// UpdateCurrentSelCtrl compares against this value to skip events that report the control
        /// already shown.
        /// </summary>
        internal static readonly DependencyProperty CurrentSelectedControlProperty =
            DependencyProperty.Register("CurrentSelectedControl", typeof(UIElement),
            typeof(GraphicLibraryControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        public UIElement CurrentSelectedControl
        {
            get { return (UIElement)GetValue(CurrentSelectedControlProperty); }
            set { SetValue(CurrentSelectedControlProperty, value); }
        }
        #endregion

        #region Current Assembly

        /// <summary>
        /// Setting this runs OnCurrentAssemblyChanged, which reloads the palette's items from the
        /// new assembly.
        /// </summary>
        internal static readonly DependencyProperty CurrentAssemblyProperty =
            DependencyProperty.Register("CurrentAssembly", typeof(Assembly), typeof(GraphicLibraryControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnCurrentAssemblyChanged)));
        public Assembly CurrentAssembly
        {
            get { return (Assembly)GetValue(CurrentAssemblyProperty); }
            set { SetValue(CurrentAssemblyProperty, value); }
        }

        private static void OnCurrentAssemblyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicLibraryControl ctrl = (GraphicLibraryControl)d;
            ctrl.OnCurrentAssemblyChange(e);
        }

        /// <summary>
        /// Passes the new assembly, which may be null, to the palette's Initialise.
        /// </summary>
        internal void OnCurrentAssemblyChange(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                PART_Palette.Initialise((Assembly)e.NewValue);
            }
        }
        #endregion

        #region CustomFacePlateID

        /// <summary>
        /// Defaults to Guid.Empty. A non-empty ID lets palette and browser selections reach
        /// canvases whose DataContext is not an IAOTViewModel. UpdateCurrentSelCtrl only reacts to
        /// events that carry the same ID.
        /// </summary>
        public static readonly DependencyProperty CustomFacePlateIDProperty =
            DependencyProperty.Register("CustomFacePlateID", typeof(Guid), typeof(GraphicLibraryControl), new UIPropertyMetadata(Guid.Empty));
        public Guid CustomFacePlateID
        {
            get { return (Guid)GetValue(CustomFacePlateIDProperty); }
            set { SetValue(CustomFacePlateIDProperty, value); }
        }

        #endregion CustomFacePlateID

        #region EscCommand

        /// <summary>
        /// Command definition for the esc command to clear selection in the
        /// palette control.
        /// </summary>
        public static RoutedCommand EscCommand = new RoutedCommand();

        /// <summary>
        /// Handler for when the esc command is executed on this control.
        /// </summary>
        /// <param name="sender">The object on which this event was raised.</param>
        /// <param name="e">The arguments associated with the execution.</param>
        protected static void EscCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The binding is registered for the whole class, so sender is the
            // GraphicLibraryControl the command was routed to; any other sender is ignored.
            GraphicLibraryControl theControl = sender as GraphicLibraryControl;

            if (theControl != null)
            {
                theControl.ClearSelection();
            }
        }

        /// <summary>
        /// Handler for when the esc command is checked for execution on this control.
        /// </summary>
        /// <param name="sender">The object on which this event was raised.</param>
        /// <param name="e">The arguments associated with the query.</param>
        protected static void EscCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Escape is always allowed, so the key binding is never disabled.
            e.CanExecute = true;
        }
        #endregion

        #region Constructors
        public GraphicLibraryControl()
        {
            InitializeComponent();
            // Attaches the identifier the help provider uses for this control.
            this.SetValue(AOTHelpProvider.HelpIdProperty, "43");

            //Add the below statement to connect ISPaletteItemSelectionChangedEvent without Prism's EventAggregator
            PART_Palette.ISPaletteItemSelectionChangedEvent += new AOTPalette.ISPaletteItemSelectionChangedEventHander(PART_Palette_ISPaletteItemSelectionChangedEvent);
        }

        /// <summary>
        /// Must run after dependency injection, because it needs EventAggregator. Besides the two
        /// subscriptions, it registers the Esc command and the Escape key binding for the whole
        /// GraphicLibraryControl class, not just this instance.
        /// </summary>
        public void SubscribeEvents()
        {
            if (EventAggregator == null)
                return;
            // AOT Graphic already create in container so it can't register in xaml
            EventAggregator.GetEvent<AOTUpdatePaletteEvent>().Subscribe(UpdatePalette);
            EventAggregator.GetEvent<AOTUpdatePaletteSelCtrlEvent>().Subscribe(UpdateCurrentSelCtrl);
            CommandManager.RegisterClassCommandBinding(typeof(GraphicLibraryControl),
                     new CommandBinding(EscCommand,
                                        new ExecutedRoutedEventHandler(EscCommand_Executed),
                                        new CanExecuteRoutedEventHandler(EscCommand_CanExecute)));
            CommandManager.RegisterClassInputBinding(typeof(GraphicLibraryControl),
                 new InputBinding(EscCommand, new KeyGesture(System.Windows.Input.Key.Escape)));
        }

        public void Closing()
        {
            if (PART_Palette != null)
                PART_Palette.ISPaletteItemSelectionChangedEvent -= new AOTPalette.ISPaletteItemSelectionChangedEventHander(PART_Palette_ISPaletteItemSelectionChangedEvent);

            // We should only clean up the CurrentCanvas's SelectedPalette when the view(Graphic ribbon bar) has permission to remove to its visual tree
            // See Graphic.CleanUpSelectedPalette()
            // From v8.2 View has Lifecycle rule that permits view constructed in ViewModel constructor
            // So after moving "SubscribeEvents" to ViewModel constructor, GraphicLibraryControl.Closing will be called in Graphic.CleanUpSelectedPalette
            if (CurrentCanvas != null && CurrentCanvas.DataContext is IAOTViewModel)
                CurrentCanvas.SelectedPalette = null;
            // These calls pair with the subscriptions in SubscribeEvents and name the same handler
            // methods on this instance.
            EventAggregator.GetEvent<AOTUpdatePaletteEvent>().Unsubscribe(UpdatePalette);
            EventAggregator.GetEvent<AOTUpdatePaletteSelCtrlEvent>().Unsubscribe(UpdateCurrentSelCtrl);
        }
        #endregion

        #region Events

        private void PART_Palette_ISPaletteItemSelectionChangedEvent(object sender, ISPaletteItemSelectionChangedEventArgs e)
        {
            // With no canvas yet, the palette selection has nowhere to go.
            if (CurrentCanvas == null)
                return;
            // A canvas that is not backed by an IAOTViewModel accepts the palette item only when a
            // face plate ID is set. For example, with CustomFacePlateID at Guid.Empty the
            // selection is dropped.
            if (!(CurrentCanvas.DataContext is IAOTViewModel))
            {
                if (CustomFacePlateID.Equals(Guid.Empty))
                {
                    return;
                }
            }

            CurrentCanvas.SelectedPalette = e.AOTPaletteItem;
        }

        private void PART_Browser_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (CurrentCanvas == null)
                return;
            if (!(CurrentCanvas.DataContext is IAOTViewModel))
            {
                if (CustomFacePlateID.Equals(Guid.Empty))
                {
                    return;
                }
            }

            // Ignores selection changes raised while the browser is still loading. If several
            // items are added at once, only the first is used.
            if ((sender as ISBrowser).HasFinishedLoading == true && e.AddedItems.Count > 0)
            {
                ISBrowserItem browserItem = e.AddedItems[0] as ISBrowserItem;
                if (browserItem == null)
                    return;
                // Only items whose control implements IISCanvasControl can become the canvas's
                // selected shape.
                if (!(browserItem.Control is IISCanvasControl))
                    return;

                // Assigns only when the shape differs, so re-selecting the current shape does not
                // set the canvas property again.
                if ((UIElement)browserItem.Control != CurrentCanvas.CurrentSelectedShape)
                    CurrentCanvas.CurrentSelectedShape = (UIElement)browserItem.Control;
            }
        }

        public void UpdatePalette(AOTUpdatePaletteEventArgs args)
        {
            // A canvas that is not an ISCanvas becomes null here, and then both selection handlers
            // return early.
            CurrentCanvas = args.CurrentCanvas as ISCanvas;
            // Setting the assembly fires OnCurrentAssemblyChanged, which can reload the palette.
            CurrentAssembly = args.CurrentAssembly;
            CurrentSelectedControl = args.CurrentSelectedControl;

            // When a tab item is selected, the palette is given an empty class name instead of a
            // shape's class name.
            if (CurrentSelectedControl is ISTabItem)
                PART_Palette.HighlightShape("");
        }

        public void UpdateCurrentSelCtrl(AOTUpdatePaletteSelCtrlEventArgs args)
        {
            // Runs only when the reported control differs from the current one and the event's
            // face plate ID equals this control's. For example, two controls with different IDs
            // each ignore the other's events.
            if (CurrentSelectedControl != args.CurrentSelectedControl)
            {
                if (CustomFacePlateID.Equals(args.CustomFacePlateID))
                {
                    CurrentSelectedControl = args.CurrentSelectedControl;
                    // Moves the browser to the new control, then updates the palette to match. A
                    // null palette clears it, an ISPaletteItem highlights its class name, and any
                    // other type leaves it unchanged.
                    PART_Browser.SelectShape(CurrentSelectedControl);
                    if (args.SelectedPalette == null)
                        PART_Palette.ClearSelectedPalette();
                    else if (args.SelectedPalette is ISPaletteItem)
                        PART_Palette.HighlightShape((args.SelectedPalette as ISPaletteItem).ClassName);

                }
            }
        }
        #endregion Events

        /// <summary>
        /// Clear the selection of the currently selected control by calling
        /// the private member _paletteView.ClearSelection().
        /// </summary>
        public void ClearSelection()
        {
            PART_Palette.ClearSelection();
        }
    }
}
