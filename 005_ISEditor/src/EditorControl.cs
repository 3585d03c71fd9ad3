/*
 * Hosts a graphics editor tab inside PART_Editor_Container and presents it to a host shell through
 * IAOTCommonControl, where RunCommand maps string command names to creating, opening, closing,
 * validating, runtime-testing and tag or alarm import and export. Each way of loading a project
 * builds a fresh ISEditorTab, binds Project and Screens one-way from it and attaches its selection
 * events. Those events feed CurrentCanvas and CurrentSelectedControl, whose change callbacks
 * publish palette update events through the injected EventAggregator. In normal mode the palette
 * and property panels open as separate screens, and IsPaletteShow and IsPropertyShow track them,
 * also kept current by the screen events subscribed in OnApplyTemplate and removed in Dispose. In
 * custom faceplate mode the palette and property table are built in code and placed inline in the
 * two expanders instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using IS.Core;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using AspenTech.AspenOperatorTraining.Infrastructure;
using IS.Controls;
using Microsoft.Win32;
using IS.Helper;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;
using AspenTech.AspenOperatorTraining.Infrastructure.Event;
using System.IO;
using System.Xml;
using AspenTech.AspenOperatorTraining.Localization;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using IS.Helper.Localisation;
using System.Runtime.InteropServices;
using AspenTech.Visualisation.CommonShell;
using AspenTech.Visualisation.Controls.Support.Commands;
using System.Security.Cryptography;

namespace IS.Editor
{
    /// <summary>
    /// Interaction logic for EditorControl.xaml
    /// </summary>
    public partial class EditorControl : System.Windows.Controls.UserControl, IAOTCommonControl
    {
        #region Local properties

        /// <summary>
        /// Define the use of FacePlate Custom
        /// </summary>
        public bool IsCustomFacePlate
        {
            get { return (bool)GetValue(IsCustomFacePlateProperty); }
            set { SetValue(IsCustomFacePlateProperty, value); }
        }
        /// <summary>
        /// Defaults to false, and only a change to true runs the setup in
        /// OnIsCustomFacePlateChange, so setting it back to false leaves the inline palette and
        /// property table where they are.
        /// </summary>
        public static readonly DependencyProperty IsCustomFacePlateProperty = DependencyProperty.Register(
            "IsCustomFacePlate", typeof(bool), typeof(EditorControl), new UIPropertyMetadata(false, OnIsCustomFacePlateChanged));
        /// <summary>
        /// Despite the PART_ prefix, this is built in code in OnIsCustomFacePlateChange, not taken
        /// from the template; it stays null in normal mode and is cleared again in Dispose.
        /// </summary>
        private IS.Controls.GraphicLibraryControl PART_GraphicLibraryControl = null;
        private IS.Controls.PropertyTableControl PART_PropertyTableControl = null;
        private static void OnIsCustomFacePlateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EditorControl).OnIsCustomFacePlateChange(e);
        }
        /// <summary>
        /// Builds the inline panels when custom faceplate mode turns on. A new faceplate ID is made
        /// first, so the palette, the property table and every later AOTUpdatePaletteSelCtrlEvent
        /// from OnCurrentSelectedControlChange carry that same ID. Each control gets its inputs,
        /// then UnityContainer.BuildUp, then SubscribeEvents, so the container has injected it
        /// before it subscribes.
        /// </summary>
        public void OnIsCustomFacePlateChange(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null && e.NewValue != e.OldValue)
            {
                bool isv = false;
                // The new value is turned into text and parsed back: a boxed true gives "True",
                // which parses to true and enters the setup; false, or text that is not a boolean,
                // skips it.
                if (bool.TryParse(e.NewValue.ToString(), out isv) && isv)
                {
                    if (IsCustomFacePlate)
                    {
                        // A fresh ID is made on every switch to true, so a second switch gives the
                        // new controls a different ID from any earlier ones.
                        CustomFacePlateID = Guid.NewGuid();
                        //add palette
                        PART_GraphicLibraryControl = new IS.Controls.GraphicLibraryControl();
                        PART_GraphicLibraryControl.CurrentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                        PART_GraphicLibraryControl.CustomFacePlateID = this.CustomFacePlateID;
                        // The palette gets whatever canvas is current right now, which is null if
                        // no canvas tab has been selected yet; OnCurrentCanvasChange returns early
                        // in this mode and publishes nothing for later canvases.
                        PART_GraphicLibraryControl.CurrentCanvas = this.CurrentCanvas;
                        UnityContainer.BuildUp(PART_GraphicLibraryControl);
                        PART_GraphicLibraryControl.SubscribeEvents();
                        this.PART_PaletteExpander.Content = this.PART_GraphicLibraryControl;
                        this.PART_PaletteExpander.IsExpanded = true;
                        //add property
                        PART_PropertyTableControl = new IS.Controls.PropertyTableControl();
                        PART_PropertyTableControl.Project = this.Project;
                        PART_PropertyTableControl.Screens = this.Screens;
                        PART_PropertyTableControl.CustomFacePlateID = this.CustomFacePlateID;
                        // The as cast yields null when the selected control is not a UIElement, so
                        // the table starts with no selection in that case.
                        PART_PropertyTableControl.CurrentSelectedControl = this.CurrentSelectedControl as UIElement;
                        PART_PropertyTableControl.IsSequencer = false;
                        // Without a view model the table receives Guid.Empty in place of a data
                        // ID, the same fallback ShowPropertyScreen uses.
                        PART_PropertyTableControl.VMDataID = ViewModel != null ? ViewModel.DataId : Guid.Empty;
                        UnityContainer.BuildUp(PART_PropertyTableControl);
                        PART_PropertyTableControl.SubscribeEvents();
                        // Runs after BuildUp and SubscribeEvents, so the grid is set up on a
                        // control that already has its dependencies and subscriptions.
                        PART_PropertyTableControl.IniPropertyGridControl();
                        this.PART_PropertyExpander.Content = this.PART_PropertyTableControl;
                        PART_PaletteExpander.Visibility = Visibility.Visible;
                        // Setting the expanded flags fires their callbacks, which set each panel
                        // to 250 minimum and 450 maximum width.
                        IsPaletteExpanded = true;
                        PART_PropertyExpander.Visibility = Visibility.Visible;
                        IsPropertiesExpanded = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only for CustomFacePlate / the Custom FacePlate ID
        /// </summary>
        public System.Guid CustomFacePlateID
        {
            get { return (System.Guid)GetValue(CustomFacePlateIDProperty); }
            set { SetValue(CustomFacePlateIDProperty, value); }
        }
        /// <summary>
        /// No default is given here; the value that matters is the one assigned when custom
        /// faceplate mode is switched on.
        /// </summary>
        public static readonly DependencyProperty CustomFacePlateIDProperty = DependencyProperty.Register(
            "CustomFacePlateID", typeof(System.Guid), typeof(EditorControl), new UIPropertyMetadata());

        /// <summary>
        /// To turn on/off Pallet
        /// </summary>
        public bool IsPaletteEnabled
        {
            get { return (bool)GetValue(IsPaletteEnabledProperty); }
            set { SetValue(IsPaletteEnabledProperty, value); }
        }
        /// <summary>
        /// Defaults to true; OnProjectChange turns it off for a Synchro project in custom faceplate
        /// mode and back on for any other project in that mode.
        /// </summary>
        public static readonly DependencyProperty IsPaletteEnabledProperty = DependencyProperty.Register(
            "IsPaletteEnabled", typeof(bool), typeof(EditorControl), new UIPropertyMetadata(true));

        public IAOTViewModel ViewModel
        {
            get { return (IAOTViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
        public static readonly DependencyProperty ViewModelProperty =
              DependencyProperty.Register("ViewModel", typeof(IAOTViewModel), typeof(EditorControl),
              new PropertyMetadata(null, OnViewModelChanged));

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EditorControl).OnViewModelChanged(e.OldValue as IAOTViewModel, e.NewValue as IAOTViewModel);
        }
        /// <summary>
        /// Asks the new view model for its data object under an empty key and keeps it as Project
        /// only if it is a Project; anything else makes Project null. A local assignment like this
        /// replaces a one-way binding on Project, such as the one set in the constructor. A null
        /// new view model leaves Project untouched.
        /// </summary>
        public void OnViewModelChanged(IAOTViewModel oldValue, IAOTViewModel newValue)
        {
            if (newValue != null)
            {
                IAOTViewModel vm = newValue as IAOTViewModel;
                Project = vm.GetDataObject(string.Empty) as Project;
            }
        }

        public bool IsPaletteExpanded
        {
            get { return (bool)GetValue(IsPaletteExpandedProperty); }
            set { SetValue(IsPaletteExpandedProperty, value); }
        }
        public static readonly DependencyProperty IsPaletteExpandedProperty = DependencyProperty.Register(
            "IsPaletteExpanded", typeof(bool), typeof(EditorControl), new FrameworkPropertyMetadata(false,
            FrameworkPropertyMetadataOptions.None, OnIsPaletteExpandedChanged));

        private static void OnIsPaletteExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EditorControl).OnIsPaletteExpandedChange(e);
        }
        /// <summary>
        /// Turns the flag into panel width limits for the palette column. Expanded gives 250
        /// minimum and 450 maximum; collapsed gives NaN minimum and 30 maximum, so the panel can
        /// shrink to a 30-wide strip.
        /// </summary>
        public void OnIsPaletteExpandedChange(DependencyPropertyChangedEventArgs e)
        {
            if (IsPaletteExpanded)
            {
                PalettePanelMinWidth = 250;
                PalettePanelMaxWidth = 450;
            }
            else
            {
                PalettePanelMinWidth = double.NaN;
                PalettePanelMaxWidth = 30;
            }
        }
        public double PalettePanelMinWidth
        {
            get { return (double)GetValue(PalettePanelMinWidthProperty); }
            set { SetValue(PalettePanelMinWidthProperty, value); }
        }
        /// <summary>
        /// Starts at NaN and pairs with the 30.0 default maximum, matching the collapsed state that
        /// IsPaletteExpanded starts in.
        /// </summary>
        public static readonly DependencyProperty PalettePanelMinWidthProperty = DependencyProperty.Register(
             "PalettePanelMinWidth", typeof(double), typeof(EditorControl), new UIPropertyMetadata(double.NaN));

        public double PalettePanelMaxWidth
        {
            get { return (double)GetValue(PalettePanelMaxWidthProperty); }
            set { SetValue(PalettePanelMaxWidthProperty, value); }
        }
        public static readonly DependencyProperty PalettePanelMaxWidthProperty = DependencyProperty.Register(
            "PalettePanelMaxWidth", typeof(double), typeof(EditorControl), new UIPropertyMetadata(30.0));

        /// <summary>
        /// Built on first read and reused afterwards. Only a boxed bool shows or hides the palette
        /// screen; any other parameter hides it. For example a CommandParameter of the string
        /// "True" is not a bool, so obj as bool? is null and the palette is closed.
        /// </summary>
        public ICommand ShowPaletteWindowCommand
        {
            get
            {
                if (_showPaletteWindowCommand == null)
                {
                    _showPaletteWindowCommand = new RelayActionCommand<object>((obj) =>
                    {
                        bool? visibility = obj as bool?;
                        if (visibility != null)
                        {
                            this.ShowPaletteScreen((bool)visibility);
                        }
                        else
                        {
                            this.ShowPaletteScreen(false);
                        }
                    });
                }
                return _showPaletteWindowCommand;
            }
        }
        private ICommand _showPaletteWindowCommand = null;

        /// <summary>
        /// Works like ShowPaletteWindowCommand but for the property screen: a boxed true opens it,
        /// and false, null or a non-bool parameter such as a string closes it.
        /// </summary>
        public ICommand ShowPropertyWindowCommand
        {
            get
            {
                if (_showPropertyWindowCommand == null)
                {
                    _showPropertyWindowCommand = new RelayActionCommand<object>((obj) =>
                    {
                        bool? visibility = obj as bool?;
                        if (visibility != null)
                        {
                            this.ShowPropertyScreen((bool)visibility);
                        }
                        else
                        {
                            this.ShowPropertyScreen(false);
                        }
                    });
                }
                return _showPropertyWindowCommand;
            }
        }
        private ICommand _showPropertyWindowCommand = null;

        public bool IsPropertiesEnabled
        {
            get { return (bool)GetValue(IsPropertiesEnabledProperty); }
            set { SetValue(IsPropertiesEnabledProperty, value); }
        }
        /// <summary>
        /// Defaults to true; like IsPaletteEnabled it is cleared for a Synchro project in custom
        /// faceplate mode.
        /// </summary>
        public static readonly DependencyProperty IsPropertiesEnabledProperty = DependencyProperty.Register(
            "IsPropertiesEnabled", typeof(bool), typeof(EditorControl), new UIPropertyMetadata(true));

        public bool IsPropertiesExpanded
        {
            get { return (bool)GetValue(IsPropertiesExpandedProperty); }
            set { SetValue(IsPropertiesExpandedProperty, value); }
        }
        public static readonly DependencyProperty IsPropertiesExpandedProperty = DependencyProperty.Register(
            "IsPropertiesExpanded", typeof(bool), typeof(EditorControl), new FrameworkPropertyMetadata(false,
            FrameworkPropertyMetadataOptions.None, OnIsPropertiesExpandedChanged));

        private static void OnIsPropertiesExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EditorControl).OnIsPropertiesExpandedChange(e);
        }
        /// <summary>
        /// Same width rules as the palette: expanded gives 250 to 450, collapsed gives NaN minimum
        /// and 30 maximum, so the property column narrows to a strip.
        /// </summary>
        public void OnIsPropertiesExpandedChange(DependencyPropertyChangedEventArgs e)
        {
            if (IsPropertiesExpanded)
            {
                PropertiesPanelMinWidth = 250;
                PropertiesPanelMaxWidth = 450;
            }
            else
            {
                PropertiesPanelMinWidth = double.NaN;
                PropertiesPanelMaxWidth = 30;
            }
        }
        public double PropertiesPanelMinWidth
        {
            get { return (double)GetValue(PropertiesPanelMinWidthProperty); }
            set { SetValue(PropertiesPanelMinWidthProperty, value); }
        }
        public static readonly DependencyProperty PropertiesPanelMinWidthProperty = DependencyProperty.Register(
             "PropertiesPanelMinWidth", typeof(double), typeof(EditorControl), new UIPropertyMetadata(double.NaN));

        public double PropertiesPanelMaxWidth
        {
            get { return (double)GetValue(PropertiesPanelMaxWidthProperty); }
            set { SetValue(PropertiesPanelMaxWidthProperty, value); }
        }
        public static readonly DependencyProperty PropertiesPanelMaxWidthProperty = DependencyProperty.Register(
            "PropertiesPanelMaxWidth", typeof(double), typeof(EditorControl), new UIPropertyMetadata(30.0));

        /// <summary>
        /// Set from the tab's ShapeSelectionChanged handler; a change publishes the selection to
        /// palette listeners through OnCurrentSelectedControlChange.
        /// </summary>
        public IISCanvasControl CurrentSelectedControl
        {
            get { return (IISCanvasControl)GetValue(CurrentSelectedControlProperty); }
            set { SetValue(CurrentSelectedControlProperty, value); }
        }
        internal static readonly DependencyProperty CurrentSelectedControlProperty = DependencyProperty.Register(
            "CurrentSelectedControl", typeof(IISCanvasControl), typeof(EditorControl), new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.None, OnCurrentSelectedControlChanged));

        private static void OnCurrentSelectedControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EditorControl).OnCurrentSelectedControlChange(e);
        }
        /// <summary>
        /// Skips the event when the same reference is set again. Otherwise it publishes the
        /// faceplate ID, the selection as a UIElement (null if it is not one) and the current
        /// canvas's selected palette, or null when there is no canvas, so palette listeners follow
        /// the new selection.
        /// </summary>
        internal void OnCurrentSelectedControlChange(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == e.NewValue)
            {
                return;
            }

            EventAggregator.GetEvent<AOTUpdatePaletteSelCtrlEvent>().Publish(
                new AOTUpdatePaletteSelCtrlEventArgs
                {
                    CustomFacePlateID = CustomFacePlateID,
                    CurrentSelectedControl = this.CurrentSelectedControl as UIElement,
                    SelectedPalette = this.CurrentCanvas == null ? null : this.CurrentCanvas.SelectedPalette
                });
        }

        public ISPaletteItem PaletteShape
        {
            get { return (ISPaletteItem)GetValue(PaletteShapeProperty); }
            set { SetValue(PaletteShapeProperty, value); }
        }
        public static readonly DependencyProperty PaletteShapeProperty = DependencyProperty.Register(
            "PaletteShape", typeof(ISPaletteItem), typeof(EditorControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Filled three ways: the constructor's binding to ViewModel.Project, the assignment in
        /// OnViewModelChanged, and the one-way binding to the loaded ISEditorTab's Project made by
        /// each load path; each new binding replaces the previous one.
        /// </summary>
        public Project Project
        {
            get { return (Project) GetValue(ProjectProperty); }
            set { SetValue(ProjectProperty, value); }
        }
        public static readonly DependencyProperty ProjectProperty =
            DependencyProperty.Register("Project", typeof(Project), typeof(EditorControl), new FrameworkPropertyMetadata(
            null, FrameworkPropertyMetadataOptions.None,
           OnProjectChanged));
        private static void OnProjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EditorControl).OnProjectChange(e);
        }
        /// <summary>
        /// Sets panel state from the project type. For a Synchro project IsSynchro becomes true;
        /// outside custom faceplate mode both expanders are hidden and collapsed and a palette
        /// update with all nulls is published, while in custom faceplate mode the panels stay
        /// visible but disabled. A null or non-Synchro project sets IsSynchro false, then either
        /// enables the palette and expands properties in custom faceplate mode or hides both
        /// expanders in normal mode, where palette and properties open as separate screens.
        /// </summary>
        public void OnProjectChange(DependencyPropertyChangedEventArgs e)
        {
            if (Project != null)
            {
                if (Project.ProjectType == ProjectTypes.Synchro)
                {
                    this.IsSynchro = true;
                    if (!this.IsCustomFacePlate)
                    {
                        PART_PaletteExpander.Visibility = Visibility.Collapsed;
                        PART_PropertyExpander.Visibility = Visibility.Collapsed;
                        IsPaletteExpanded = false;
                        IsPropertiesExpanded = false;
                        // All three values are null, so palette listeners drop any canvas and
                        // selection from an earlier project.
                        this.EventAggregator.GetEvent<AOTUpdatePaletteEvent>().Publish(new AOTUpdatePaletteEventArgs()
                        {
                            CurrentCanvas = null,
                            CurrentAssembly = null,
                            CurrentSelectedControl = null
                        });
                    }
                    else
                    {
                        IsPaletteEnabled = false;
                        IsPropertiesEnabled = false;
                    }
                    // Stops here so the non-Synchro branch below does not reset IsSynchro or the
                    // panel state just set.
                    return;
                }
            }
            IsSynchro = false;
            if (IsCustomFacePlate)
            {
                IsPaletteEnabled = true;
                IsPropertiesExpanded = true;
            }
            else
            {
                PART_PaletteExpander.Visibility = Visibility.Collapsed;
                IsPaletteExpanded = false;
                PART_PropertyExpander.Visibility = Visibility.Collapsed;
                IsPropertiesExpanded = false;
            }
        }

        /// <summary>
        /// Special Function for the Synchro Project
        /// </summary>
        public bool IsSynchro
        {
            get { return (bool)GetValue(IsSynchroProperty); }
            set { SetValue(IsSynchroProperty, value); }
        }
        /// <summary>
        /// Written only by OnProjectChange; true exactly while a Synchro project is loaded.
        /// </summary>
        public static readonly DependencyProperty IsSynchroProperty = DependencyProperty.Register(
         "IsSynchro", typeof(bool), typeof(EditorControl), new UIPropertyMetadata(false));

        /// <summary>
        /// Bound one-way to the loaded tab's Screens and passed on to the inline property table,
        /// the property screen and the IsSequencer command results.
        /// </summary>
        public ObservableCollection<ISScreen> Screens
        {
            get { return (ObservableCollection<ISScreen>)GetValue(ScreensProperty); }
            set { SetValue(ScreensProperty, value); }
        }
        public static readonly DependencyProperty ScreensProperty = DependencyProperty.Register(
         "Screens", typeof(ObservableCollection<ISScreen>), typeof(EditorControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Set from the tab's SelectionChanged handler when a canvas tab is chosen and cleared for
        /// other tabs; the arrow, delete, copy and paste keys act on it.
        /// </summary>
        public ISCanvas CurrentCanvas
        {
            get { return (ISCanvas)GetValue(CurrentCanvasProperty); }
            set { SetValue(CurrentCanvasProperty, value); }
        }
        public static readonly DependencyProperty CurrentCanvasProperty = DependencyProperty.Register(
            "CurrentCanvas", typeof(ISCanvas), typeof(EditorControl), new UIPropertyMetadata(
            null, OnCurrentCanvasChanged));

        private static void OnCurrentCanvasChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EditorControl).OnCurrentCanvasChange(e);
        }
        /// <summary>
        /// Publishes the palette update for normal mode. It returns without publishing in custom
        /// faceplate mode, when the same canvas is set again, or when no EventAggregator has been
        /// injected yet. A Synchro project gets an all-null update so the palette shows nothing;
        /// otherwise the new canvas, this assembly and the current selection are sent.
        /// </summary>
        internal void OnCurrentCanvasChange(DependencyPropertyChangedEventArgs e)
        {
            if (IsCustomFacePlate)
            {
                return;
            }
            if (e.OldValue == e.NewValue)
            {
                return;
            }
            if (EventAggregator == null)
            {
                return;
            }
            if (Project != null && Project.ProjectType == ProjectTypes.Synchro)
            {
                EventAggregator.GetEvent<AOTUpdatePaletteEvent>().Publish(new AOTUpdatePaletteEventArgs()
                {
                    CurrentCanvas = null,
                    CurrentAssembly = null,
                    CurrentSelectedControl = null
                });
            }
            else
            {
                EventAggregator.GetEvent<AOTUpdatePaletteEvent>().Publish(new AOTUpdatePaletteEventArgs()
                {
                    CurrentCanvas = e.NewValue as ISCanvas,
                    CurrentAssembly = System.Reflection.Assembly.GetExecutingAssembly(),
                    CurrentSelectedControl = this.CurrentSelectedControl as UIElement
                });
            }

        }

        #region Filenames

        /// <summary>
        /// Path of the last file opened through NewProject(object) or EditProjectFromSync.
        /// </summary>
        private string _LastFileOpened = null;
        private string LastFileOpened
        {
            get
            {
                return _LastFileOpened;
            }
            // Setting the same path again does nothing, and a path that does not exist is stored
            // without touching the view model. For an existing file such as Plant.aot the view
            // model gets Name "Plant" and FileNameWithExtension "Plant.aot". EditProjectFromSync
            // sets this before adding its suffix to Name, because this setter overwrites Name.
            set
            {
                if (_LastFileOpened == value)
                {
                    return;
                }
                _LastFileOpened = value;
                if (File.Exists(value))
                {
                    ViewModel.Name = Path.GetFileNameWithoutExtension(value);
                    ViewModel.FileNameWithExtension = Path.GetFileName(value);
                }
            }
        }
        #endregion

        #region Current Tab Item Type
        /// <summary>
        /// Written by the tab's SelectionChanged handler with the type name of the first added
        /// item, for example "ISEditorTabItemCanvas" when a canvas tab is selected.
        /// </summary>
        public TabItemType CurrentTabItemType
        {
            get { return (TabItemType)GetValue(CurrentTabItemTypeProperty); }
            set { SetValue(CurrentTabItemTypeProperty, value); }
        }
        public static readonly DependencyProperty CurrentTabItemTypeProperty = DependencyProperty.Register(
            "CurrentTabItemType", typeof(TabItemType), typeof(EditorControl), new PropertyMetadata(null));
        #endregion Current Tab Item Type

        /// <summary>
        /// True while the separate palette screen is believed open; set by ShowPaletteScreen and
        /// kept current by ShowingScreen and ClosingScreen.
        /// </summary>
        public bool IsPaletteShow
        {
            get { return (bool)GetValue(IsPaletteShowProperty); }
            set { SetValue(IsPaletteShowProperty, value); }
        }
        public static readonly DependencyProperty IsPaletteShowProperty =
            DependencyProperty.Register("IsPaletteShow", typeof(bool), typeof(EditorControl), new PropertyMetadata(false));

        /// <summary>
        /// True while the separate property screen is believed open; OnCanvasDoubleClicked reads it
        /// to avoid opening a second property screen.
        /// </summary>
        public bool IsPropertyShow
        {
            get { return (bool)GetValue(IsPropertyShowProperty); }
            set { SetValue(IsPropertyShowProperty, value); }
        }
        public static readonly DependencyProperty IsPropertyShowProperty =
            DependencyProperty.Register("IsPropertyShow", typeof(bool), typeof(EditorControl), new PropertyMetadata(false));


        #endregion


        #region IAOTCommonControl Implementation
        /// <summary>
        /// A new Guid is parsed from the same fixed text on each read, so every instance reports
        /// the same ID even though AllowMultiple is true.
        /// </summary>
        public Guid ID
        {
            get { return new Guid("2AFA537D-A907-4290-A236-A4E5145B9F07"); }
        }
        /// <summary>
        /// These identifiers and ordering values are constants returned to whatever queries the
        /// IAOTCommonControl interface; nothing in this control reads them.
        /// </summary>
        public string NameID
        {
            get { return "PLUGIN_EDITOR_NAME"; }
        }
        public string GroupID
        {
            get { return "MENU_MODULES"; }
        }
        public int GroupOrder
        {
            get { return 100; }
        }
        public string SubGroupID
        {
            get { return "MENU_MODULES_EDITOR"; }
        }
        public int SubGroupOrder
        {
            get { return 50; }
        }
        public int Order
        {
            get { return 0; }
        }
        public string DescriptionID
        {
            get { return "PLUGIN_EDITOR_DESCRIPTION"; }
        }
        public string Author
        {
            get { return "Example Software Ltd."; }
        }
        public string Version
        {
            get { return "2.1.3"; }
        }
        public bool AllowMultiple
        {
            get { return true; }
        }
        /// <summary>
        /// Pack URI of an image resource in the localisation assembly.
        /// </summary>
        private const string EditorIcon = "pack://application:,,,/AspenTech.AspenOperatorTraining.Localization;component/Resources/AOT_Editor.png";
        public ImageSource Icon
        {
            // Creates a new BitmapImage on every read, so callers that compare instances will not
            // find the same object twice.
            get { return new BitmapImage(new Uri(EditorIcon)); }
        }
        public bool ForceLoad
        {
            get { return false; }
        }
        /// <summary>
        /// Does nothing; setup happens in the constructor, InitializeCommand and OnApplyTemplate.
        /// </summary>
        public void Initialize()
        {

        }
        public IConfiguration Configuration
        {
            get
            {
                // Each read wraps the current ConfigurationData in a new Configuration object.
                return new Configuration() { Data = ConfigurationData.CurrentConfiguration };
            }
        }
        public void ApplySecurity()
        {
        }

        /// <summary>
        /// Tears down in a set order: drops the inline panel controls, closes the find-tag window,
        /// removes the three subscriptions made in OnApplyTemplate and detaches the tab's selection
        /// handlers. With no tab content it stops there, so the project is not disposed, the view
        /// model gets no "Close" and no memory cleanup runs. Any exception is logged and swallowed,
        /// so a failure partway skips the remaining steps.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (PART_GraphicLibraryControl != null)
                {
                    PART_GraphicLibraryControl = null;
                }

                if (PART_PropertyTableControl != null)
                {
                    PART_PropertyTableControl = null;
                }

                if(findTagWindow != null)
                {
                    findTagWindow.Close();
                    findTagWindow = null;
                }

                if (EventAggregator != null)
                {
                    EventAggregator.GetEvent<AOTShowCustomFacePlateEvent>().Unsubscribe(ShowCustomFacePlate);
                    EventAggregator.GetEvent<AOTScreenClosingEvent>().Unsubscribe(ClosingScreen);
                    EventAggregator.GetEvent<ShowScreenEvent>().Unsubscribe(ShowingScreen);
                }
                if (PART_Editor_Container.Content != null)
                {
                    (PART_Editor_Container.Content as ISEditorTab).ShapeSelectionChanged -= ISEditorTab_ShapeSelectionChanged;
                }
                if (PART_Editor_Container.Content != null)
                {
                    (PART_Editor_Container.Content as ISEditorTab).SelectionChanged -= ISEditorTab_SelectionChanged;
                }

                if (PART_Editor_Container.Content == null)
                    return;
                // Only an ISEditorTab is disposed; other content types are left as they are.
                if (PART_Editor_Container.Content is ISEditorTab)
                {
                    (PART_Editor_Container.Content as ISEditorTab).Dispose();
                }
                if (Project != null)
                {
                    Project.Dispose();
                }

                if (ViewModel != null)
                {
                    // Sends "Close" through the view model's command channel after the tab and
                    // project are gone.
                    ViewModel.RunCommand("Close");
                }
                Memory.DoCleanUp();
            }
            catch (Exception err)
            {
                Injection.WriteLine(err);
            }
        }
        /// <summary>
        /// Initializing with a view model is not supported; the view model arrives through the
        /// ViewModel dependency property.
        /// </summary>
        public void Initialize(IAOTViewModel vm)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Closing and Dispose share the same teardown, so closing twice runs it twice.
        /// </summary>
        public void Closing()
        {
            Dispose();
        }
        /// <summary>
        /// Dispatches host commands by name; unknown names are ignored. "NewProject" and the ribbon
        /// open command share one path that opens a file when args is a non-empty path string and
        /// creates a new project otherwise, while "OpenProject" asks the user for a file first. The
        /// query commands fill positional Results lists, so the order of the added items is the
        /// contract.
        /// </summary>
        public void RunCommand(string commandname, object args)
        {
            switch (commandname)
            {
                case "PART_Ribbon_New_Click":
                    NewProject();
                    break;
                case "NewProject":
                case "PART_Ribbon_Open_Click":
                    NewProject(args);
                    break;
                case "PART_Ribbon_Close_Click":
                    CloseScreen();
                    break;
                case "PART_Ribbon_New_Synchro_Click":
                    NewSynchro();
                    break;
                case "OpenProject":
                    OpenProject();
                    break;
                case "PART_Ribbon_AddCanvasTab_Click":
                    this.PART_Ribbon_AddCanvasTab_Click(null, null);
                    break;
                case "PART_Ribbon_ValidateScreens_Click":
                    this.PART_Ribbon_ValidateScreens(null, null);
                    break;
                case "PART_Ribbon_ImportTags_Click":
                    this.PART_Ribbon_ImportTags_Click(null, null);
                    break;
                case "PART_Ribbon_ExportTags_Click":
                    this.PART_Ribbon_ExportTags_Click(null, null);
                    break;
                case "PART_Ribbon_ValidateInputs_Click":
                    this.PART_Ribbon_ValidateInputs_Click(null, null);
                    break;
                case "PART_Ribbon_Runtime_Test_Click":
                    this.PART_Ribbon_Runtime_Test_Click(null, null);
                    break;
                case "GetPaletteRelateInfo":
                    // Fills Results with canvas, selected control and this assembly, in that
                    // order, but only for a loaded non-Synchro project; otherwise Results is left
                    // unchanged.
                    CommandComplexParameter cmd = args as CommandComplexParameter;
                    if (cmd != null && Project != null && Project.ProjectType != ProjectTypes.Synchro)
                    {
                        cmd.Results.Add(this.CurrentCanvas);
                        cmd.Results.Add(this.CurrentSelectedControl);
                        cmd.Results.Add(System.Reflection.Assembly.GetExecutingAssembly());
                    }
                    break;
                case "IsSequencer":
                    // Always adds five entries in this order: false, the project, the selected
                    // control, the screens and null; moving one shifts every index after it.
                    CommandComplexParameter cmd2 = args as CommandComplexParameter;
                    if (cmd2 != null)
                    {
                        cmd2.Results.Add(false);
                        cmd2.Results.Add(Project);
                        cmd2.Results.Add(this.CurrentSelectedControl);
                        cmd2.Results.Add(this.Screens);
                        cmd2.Results.Add(null);
                    }
                    break;
                case "CanPaletteAndPropertyDisplay":
                    // Result is true only when a project is loaded and it is not Synchro; no
                    // project gives false.
                    CommandGeneralParameter cmdResult = args as CommandGeneralParameter;
                    if (cmdResult != null)
                    {
                        if (Project != null && Project.ProjectType != ProjectTypes.Synchro)
                        {
                            cmdResult.Result = true;
                        }
                        else
                        {
                            cmdResult.Result = false;
                        }
                    }
                    break;
                case "EditProjectFromSync":
                    this.EditProjectFromSync(args); 
                    break;
                case "Save":
                case "SaveAs":
                    // Save and SaveAs are passed through to the view model with their arguments
                    // unchanged.
                    ViewModel.RunCommand(commandname, args);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Opens a project file on behalf of a Synchro parent. args must be a List&lt;string&gt; of
        /// exactly three entries: file path, Synchro project name and parent view model ID;
        /// anything else returns silently. A path that does not exist shows a warning and stops.
        /// Then it runs the same load sequence as NewProject(object), with the Name suffixed:
        /// opening Boiler.aot for Synchro project "Site" gives Name "Boiler@Site".
        /// </summary>
        private void EditProjectFromSync(object args)
        {
            try
            {
                List<string> arguments = args as List<string>;
                if (arguments == null || arguments.Count != 3)
                {
                    return;
                }
                string path = arguments[0];
                string syncProjectName = arguments[1];
                string pressentVmId = arguments[2];
                if (!File.Exists(path))
                {
                    MessageBox.Show(string.Format("Invalid File Path: {0}", path), AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Must come before the suffix is added, since the LastFileOpened setter overwrites
                // Name with the bare file name.
                LastFileOpened = path;
                ViewModel.Name = $"{ViewModel.Name}@{syncProjectName}"; //we should have complex name here, the file name + sync project name.
                ViewModel.SetDataObject("SyncProjectName", syncProjectName);//store sync project name so that if it is found in the future, we would take this name
                ViewModel.SetDataObject("ParentSyncVMID", pressentVmId);//take down the parent sync VM's ID
                // The old tab is removed before the new one is built so nothing still shows the
                // old project while loading.
                PART_Editor_Container.Content = null;

                //Open aot file and take down project content
                CommandGeneralParameter cmd = new CommandGeneralParameter();
                cmd.Parameter = path;
                // The view model opens the file and hands back its XML content in cmd.Result; if
                // that is not an XmlNode, Load receives null.
                ViewModel.RunCommand("OpenProject", cmd);

                ISEditorTab ISEditorTab = new ISEditorTab();
                UnityContainer.BuildUp(ISEditorTab);
                ISEditorTab.Load(ViewModel, cmd.Result as XmlNode);
                // These bindings replace any earlier Project and Screens bindings, so both follow
                // the new tab from here on and OnProjectChange reruns for its project.
                this.SetBinding(ProjectProperty, new Binding() { Path = new PropertyPath("Project"), Source = ISEditorTab, Mode = BindingMode.OneWay });
                this.SetBinding(ScreensProperty, new Binding() { Path = new PropertyPath("Screens"), Source = ISEditorTab, Mode = BindingMode.OneWay });
                ISEditorTab.SelectionChanged += ISEditorTab_SelectionChanged;
                ISEditorTab.ShapeSelectionChanged += ISEditorTab_ShapeSelectionChanged;
                // Handlers are attached before the tab becomes content, so its first selection
                // already reaches CurrentCanvas and CurrentSelectedControl.
                PART_Editor_Container.Content = ISEditorTab;
                Logs.CurrentLog.AddNew(string.Format("Editor file opened: {0}", LastFileOpened), LogType.Information);
                // Sent last, after the tab is loaded and shown.
                ViewModel.RunCommand("SetProjectInitialized");
            }
            catch (Exception err)
            {
                Injection.WriteLine(err);
            }
        }

        /// <summary>
        /// Chooses between new and open: a null, empty or non-string args creates a new project
        /// through NewProject(); a string is taken as a file path, checked for existence and loaded
        /// through the view model's "OpenProject" command, the same way EditProjectFromSync does it
        /// without the name suffix.
        /// </summary>
        private void NewProject(object args)
        {
            try
            {
                string arg = args as string;
                if (string.IsNullOrEmpty(arg))
                {
                    this.NewProject();
                }
                else
                {
                    string path = arg;

                    if (!File.Exists(path))
                    {
                        MessageBox.Show(string.Format("Invalid File Path: {0}", path), AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    LastFileOpened = path;
                    PART_Editor_Container.Content = null;

                    //Open aot file and take down project content
                    CommandGeneralParameter cmd = new CommandGeneralParameter();
                    cmd.Parameter = path;
                    ViewModel.RunCommand("OpenProject", cmd);

                    ISEditorTab ISEditorTab = new ISEditorTab();
                    UnityContainer.BuildUp(ISEditorTab);
                    ISEditorTab.Load(ViewModel, cmd.Result as XmlNode);
                    this.SetBinding(ProjectProperty, new Binding() { Path = new PropertyPath("Project"), Source = ISEditorTab, Mode = BindingMode.OneWay });
                    this.SetBinding(ScreensProperty, new Binding() { Path = new PropertyPath("Screens"), Source = ISEditorTab, Mode = BindingMode.OneWay });
                    ISEditorTab.SelectionChanged += ISEditorTab_SelectionChanged;
                    ISEditorTab.ShapeSelectionChanged += ISEditorTab_ShapeSelectionChanged;
                    PART_Editor_Container.Content = ISEditorTab;
                    Logs.CurrentLog.AddNew(string.Format("Editor file opened: {0}", LastFileOpened), LogType.Information);
                    ViewModel.RunCommand("SetProjectInitialized");
                }
            }
            catch (Exception err)
            {
                Injection.WriteLine(err);
            }
        }

        /// <summary>
        /// Creates an empty normal project: the view model initializes it, the tab is set up from
        /// the view model's ProjectEditor, then Project and Screens are bound, handlers attached,
        /// the tab shown and "SetProjectInitialized" sent.
        /// </summary>
        private void NewProject()
        {
            try
            {
                PART_Editor_Container.Content = null;

                ISEditorTab ISEditorTab = new ISEditorTab();
                ViewModel.RunCommand("InitializeProject", ProjectTypes.Normal);
                ISEditorTab.Initialise(ViewModel, ViewModel.GetDataObject(string.Empty) as ProjectEditor);
                this.SetBinding(ProjectProperty, new Binding() { Path = new PropertyPath("Project"), Source = ISEditorTab, Mode = BindingMode.OneWay });
                this.SetBinding(ScreensProperty, new Binding() { Path = new PropertyPath("Screens"), Source = ISEditorTab, Mode = BindingMode.OneWay });
                ISEditorTab.SelectionChanged += ISEditorTab_SelectionChanged;
                ISEditorTab.ShapeSelectionChanged += ISEditorTab_ShapeSelectionChanged;
                PART_Editor_Container.Content = ISEditorTab;
                Logs.CurrentLog.AddNew("New editor file created", LogType.Information);
                ViewModel.RunCommand("SetProjectInitialized");
            }
            catch (Exception err)
            {
                Injection.WriteLine(err);
            }
        }

        /// <summary>
        /// Creates an empty Synchro project. The bound Project then has the Synchro type, so
        /// OnProjectChange hides or disables the panels. Only SelectionChanged is attached here, so
        /// shape clicks in this tab do not update CurrentSelectedControl.
        /// </summary>
        private void NewSynchro()
        {
            try
            {
                PART_Editor_Container.Content = null;

                ISEditorTab ISEditorTab = new ISEditorTab();
                UnityContainer.BuildUp(ISEditorTab);

                ViewModel.RunCommand("InitializeProject", ProjectTypes.Synchro);
                ISEditorTab.Initialise(ViewModel, ViewModel.GetDataObject(string.Empty) as ProjectEditor);

                this.SetBinding(ProjectProperty, new Binding() { Path = new PropertyPath("Project"), Source = ISEditorTab, Mode = BindingMode.OneWay });
                this.SetBinding(ScreensProperty, new Binding() { Path = new PropertyPath("Screens"), Source = ISEditorTab, Mode = BindingMode.OneWay });
                PART_Editor_Container.Content = ISEditorTab;
                ISEditorTab.SelectionChanged += ISEditorTab_SelectionChanged;
                Logs.CurrentLog.AddNew("New synchro editor file created.", LogType.Information);
            }
            catch (Exception err)
            {
                Injection.WriteLine(err);
            }
        }

        /// <summary>
        /// Lets the user pick a file. CheckFileExists is false, so the existence check happens
        /// after the dialog; a cancelled dialog or a missing file closes this editor's screen
        /// instead of leaving it empty. A chosen file goes through NewProject(object) as a path
        /// string.
        /// </summary>
        private void OpenProject()
        {
            try
            {
                OpenFileDialog openFile = new OpenFileDialog();
                openFile.CheckFileExists = false;
                openFile.Filter = "Aspen Operator Training files (*.aot)|*.aot|Inprocess files (*.iis)|*.iis|All files (*.*)|*.*";
                openFile.InitialDirectory = ApplicationSessionInformation.ProjectsPath;
                if (openFile.ShowDialog() == false || (!File.Exists(openFile.FileName)))
                {
                    this.CloseScreen();
                    return;
                }
                NewProject(openFile.FileName);
            }
            catch (Exception err)
            {
                Injection.WriteLine(err);
            }
        }

        /// <summary>
        /// Called once from the constructor. Every command except FindTagCommand reports it can
        /// always run; FindTagCommand needs a loaded non-Synchro project.
        /// </summary>
        private void InitializeCommand()
        {
            AddCanvasTabCommand = new DelegateCommand<object>(ExecuteAddCanvasTabCommand, CanExecuteAddCanvasTabCommand);
            ExportTagCommand = new DelegateCommand<object>(ExecuteExportTagCommand, CanExecuteExportTagCommand);
            ExportAllTagCommand = new DelegateCommand<object>(ExecuteExportAllTagCommand, CanExecuteExportAllTagCommand);

            ExportSelectedTagCommand = new DelegateCommand<object>(ExecuteExportSelectedTagCommand, CanExecuteExportSelectedTagCommand);
            ImportTagCommand = new DelegateCommand<object>(ExecuteImportTagCommand, CanExecuteImportTagCommand);
            FindTagCommand = new DelegateCommand<object>(ExecuteFindTagCommand, CanFindTagCommand);          
            ExportAlarmCommand = new DelegateCommand<object>(ExecuteExportAlarmCommand, CanExecuteExportAlarmCommand);
            ExportAllAlarmCommand = new DelegateCommand<object>(ExecuteExportAllAlarmCommand, CanExecuteExportAllAlarmCommand);
            ExportSelectedAlarmCommand = new DelegateCommand<object>(ExecuteExportSelectedAlarmCommand, CanExecuteExportSelectedAlarmCommand);
            ImportAlarmCommand = new DelegateCommand<object>(ExecuteImportAlarmCommand, CanExecuteImportAlarmCommandCommand);
            ValidateInputCommand = new DelegateCommand<object>(ExecuteValidateInputCommandCommand, CanExecuteValidateInputCommandCommand);
            ValidateScreenCommand = new DelegateCommand<object>(ExecuteValidateScreenCommandCommand, CanExecuteValidateScreenCommandCommand);
            RuntimeTestCommand = new DelegateCommand<object>(ExecuteRuntimeTestCommandCommand, CanExecuteRuntimeTestCommandCommand);
            ShowHistoricalDataCommand = new DelegateCommand<object>(ExecuteShowHistoricalDataCommand, CanExecuteShowHistoricalDataCommand);

        }
        #region Command Properties
        /// <summary>
        /// The ribbon-style commands below each forward to a click handler or export method, which
        /// check for a loaded tab themselves.
        /// </summary>
        public ICommand AddCanvasTabCommand { get; set; }
        private void ExecuteAddCanvasTabCommand(object args)
        {
            PART_Ribbon_AddCanvasTab_Click(null, null);
        }
        private bool CanExecuteAddCanvasTabCommand(object args)
        {
            return true;
        }

        public ICommand ExportTagCommand { get; set; }
        private void ExecuteExportTagCommand(object args)
        {
            PART_Ribbon_ExportTags_Click(null, null);
        }
        private bool CanExecuteExportTagCommand(object args)
        {
            return true;
        }
        public ICommand ExportAllTagCommand { get; set; }
        private void ExecuteExportAllTagCommand(object args)
        {
        // Runs the export with the tab's second mode value, see ExportAllTags.
        ExportAllTags();
        }
        private bool CanExecuteExportAllTagCommand(object args)
        {
            return true;
        }
        public ICommand ExportSelectedTagCommand { get; set; }
        private void ExecuteExportSelectedTagCommand(object args)
        {
            ExportSelectedTags();
        }
        private bool CanExecuteExportSelectedTagCommand(object args)
        {
            return true;
        }
        public ICommand ImportTagCommand { get; set; }
        private void ExecuteImportTagCommand(object args)
        {
            PART_Ribbon_ImportTags_Click(null, null);
        }
        private bool CanExecuteImportTagCommand(object args)
        {
            return true;
        }

        public ICommand FindTagCommand { get; set; }

        /// <summary>
        /// Keeps at most one find-tag window per editor: an open one is brought forward and
        /// focused, otherwise a new one is built for the current project and tab. The content is
        /// cast directly, so it must be an ISTabControl when a new window is created.
        /// </summary>
        private void ExecuteFindTagCommand(object args)
        {
            if (findTagWindow != null)
            {
                findTagWindow.Activate();
                findTagWindow.Focus();
            }
            else
            {
                IS.Controls.ISTabControl ISEditorTab = (IS.Controls.ISTabControl)PART_Editor_Container.Content;

                findTagWindow = new IS.Controls.AOTFindTagWindow(Project, ISEditorTab);
                findTagWindow.Title = String.Format(AOTResource.FIND_TAG_WINDOW_TITLE, ViewModel.Name);
                findTagWindow.Closed += FindTagWindow_Closed;
                findTagWindow.Show();
            }
        }
        /// <summary>
        /// Clearing the field lets the next find command build a fresh window after the user closes
        /// this one.
        /// </summary>
        private void FindTagWindow_Closed(object sender, EventArgs e)
        {
            findTagWindow = null;
        }
        /// <summary>
        /// Disabled with no project loaded and for Synchro projects.
        /// </summary>
        private bool CanFindTagCommand(object args)
        {
            if (Project == null || Project.ProjectType == ProjectTypes.Synchro)
            {
                return false;
            }
            return true;
        }
        public ICommand ExportAlarmCommand { get; set; }
        private void ExecuteExportAlarmCommand(object args)
        {
            PART_Ribbon_ExportAlarms_Click(null, null);
        }
        private bool CanExecuteExportAlarmCommand(object args)
        {
            return true;
        }

        public ICommand ExportAllAlarmCommand { get; set; }
        private void ExecuteExportAllAlarmCommand(object args)
        {
            ExportAllAlarms();
        }
        private bool CanExecuteExportAllAlarmCommand(object args)
        {
            return true;
        }

        public ICommand ExportSelectedAlarmCommand { get; set; }
        private void ExecuteExportSelectedAlarmCommand(object args)
        {
            ExportSelectedAlarms();
        }
        private bool CanExecuteExportSelectedAlarmCommand(object args)
        {
            return true;
        }
        
        public ICommand ImportAlarmCommand { get; set; }
        private void ExecuteImportAlarmCommand(object args)
        {
            PART_Ribbon_ImportAlarms_Click(null, null);
        }
        private bool CanExecuteImportAlarmCommandCommand(object args)
        {
            return true;
        }

        public ICommand ValidateInputCommand { get; set; }
        private void ExecuteValidateInputCommandCommand(object args)
        {
            PART_Ribbon_ValidateInputs_Click(null, null);
        }
        private bool CanExecuteValidateInputCommandCommand(object args)
        {
            return true;
        }

        public ICommand ValidateScreenCommand { get; set; }
        private void ExecuteValidateScreenCommandCommand(object args)
        {
            PART_Ribbon_ValidateScreens(null, null);
        }
        private bool CanExecuteValidateScreenCommandCommand(object args)
        {
            return true;
        }

        public ICommand RuntimeTestCommand { get; set; }
        private void ExecuteRuntimeTestCommandCommand(object args)
        {
            PART_Ribbon_Runtime_Test_Click(null, null);
        }
        private bool CanExecuteRuntimeTestCommandCommand(object args)
        {
            return true;
        }

        public ICommand ShowHistoricalDataCommand { get; set; }
        private void ExecuteShowHistoricalDataCommand(object args)
        {
            // Opens the historical data screen through the plug-in screen event with an empty
            // parameter; nothing from this editor's project is passed along.
            EventAggregator.GetEvent<AOTOpenPlugInScreenEvent>().Publish(
                new AOTOpenPlugInScreenEventArgs()
                {
                    ScreenType = "AOTHistoricalDataScreen",
                    Parameter = "",
                });
        }
        private bool CanExecuteShowHistoricalDataCommand(object args)
        {
            return true;
        }


        /// <summary>
        /// Closes this editor's own pane, whose name is built from the view model's DataId through
        /// MakeLegalPaneName; the view model must be set when this runs.
        /// </summary>
        private void CloseScreen()
        {
            AOTCloseScreensEventArgs closePlugInEventArgs = new AOTCloseScreensEventArgs();
            closePlugInEventArgs.PaneNames.Add(AOTBasicViewModel.MakeLegalPaneName(ViewModel.DataId.ToString()));
            EventAggregator.GetEvent<AOTCloseScreensEvent>().Publish(closePlugInEventArgs);
        }
        #endregion
        /// <summary>
        /// These four tab-handling members of the interface are not supported by this control and
        /// throw when called.
        /// </summary>
        public void SelectTab(object TabItemTag)
        {
            throw new NotSupportedException();
        }
        public void UpdateViews()
        {
            throw new NotSupportedException();
        }
        public void AddTabItem(object ItemControl)
        {
            throw new NotSupportedException();
        }
        public void RemoveTabItem(object TabItemTag)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region IPlugIn Implementation

        /// <summary>
        /// Filled by the Unity container when it builds up this control, and used to build up every
        /// child control and window created here; it stays null if the control is never built up.
        /// </summary>
        [Dependency]
        public IUnityContainer UnityContainer { get; set; }

        /// <summary>
        /// Also injected; OnApplyTemplate only subscribes if it is already set, and
        /// OnCurrentCanvasChange publishes nothing while it is null.
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        public System.Windows.Media.Brush TabBrush
        {
            get
            {
                // A new vertical gradient on every read; the start and end points run from the top
                // centre to the bottom centre.
                return new LinearGradientBrush()
                {
                    StartPoint = new Point(0.5, 0),
                    EndPoint = new Point(0.5, 1),
                    GradientStops =
                    {
                        new GradientStop((Color)ColorConverter.ConvertFromString("#FFFFFFFF"), 0),
                        new GradientStop((Color)ColorConverter.ConvertFromString("#FFEAF5F7"), 0.152),
                        new GradientStop((Color)ColorConverter.ConvertFromString("#FFD8ECF0"), 0.456),
                        new GradientStop((Color)ColorConverter.ConvertFromString("#FFC6E3E9"), 0.465),
                        new GradientStop((Color)ColorConverter.ConvertFromString("#FFB4DAE2"), 1)
                    }
                };
            }
        }
        #endregion

        #region Copied from IS Editor App

        /// <summary>
        /// Open Callback event handler
        /// </summary>
        public event OpenPluginEventHandler OpenPlugin;

        /// <summary>
        /// On Open Plugin
        /// </summary>
        /// <param name="plugin"></param>
        private void OnOpenPlugin(IPlugin plugin)
        {
            // The handler is tested before the call so raising with no subscribers does nothing.
            if (OpenPlugin != null)
            {
                OpenPlugin(this, new OpenPluginEventsArgs(plugin));
            }
        }

        /// <summary>
        /// InitializeComponent runs first so the PART_ elements exist before they are changed
        /// below. Project is bound to this control's ViewModel.Project path, and the inline palette
        /// and property areas start empty and hidden; custom faceplate mode fills them later.
        /// </summary>
        public EditorControl()
        {
            InitializeComponent();
            InitializeCommand();
            
            Binding b = new Binding() { Source = this, Path = new PropertyPath("ViewModel.Project") };
            BindingOperations.SetBinding(this, ProjectProperty, b);
            PART_PaletteExpander.Content = null;
            PART_PaletteTab.Visibility = Visibility.Collapsed;
            PART_PropertyExpander.Content = null;
            this.PART_ISEditorPropertyGrid.Visibility = Visibility.Collapsed;

            // Registered on this instance, so only a double-click on a canvas inside this
            // EditorControl reaches it.
            this.AddHandler(ISEditorCanvas.CanvasDoubleClickedEvent, 
                new EventHandler<CanvasDoubleClickedEventArgs>(OnCanvasDoubleClicked));
        }
        #region Internal Event handler（pvt）

        /// <summary>
        /// Change to the Editor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, for example when the control is moved in the tree;
            // each time it removes every binding on the property grid element.
            if (this.PART_ISEditorPropertyGrid != null)
            {
                BindingOperations.ClearAllBindings(this.PART_ISEditorPropertyGrid);
            }

        }

        /// <summary>
        /// On apply template
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Translates the language dictionary items, then subscribes to the faceplate request,
            // screen closing and screen showing events; Dispose removes the same three.
            base.OnApplyTemplate();
            // Set up all the language dictionary items
            LanguageDescriptor.Translate(this);

            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<AOTShowCustomFacePlateEvent>().Subscribe(ShowCustomFacePlate);
                EventAggregator.GetEvent<AOTScreenClosingEvent>().Subscribe(ClosingScreen);
                EventAggregator.GetEvent<ShowScreenEvent>().Subscribe(ShowingScreen);
            }
        }

        /// <summary>
        /// Handles faceplate edit requests. Requests whose value is not a FacePlate_Custom are
        /// ignored, and one for a different project ID is ignored too, so with several editors open
        /// only the one holding that project answers. The editor dialog is modal; after it closes,
        /// the edited value is published back with the request's ID.
        /// </summary>
        public void ShowCustomFacePlate(AOTShowCustomFacePlateEventArgs args)
        {
            FacePlate_Custom facePlateCustomValue = args.FacePlateCustomValue as FacePlate_Custom;
            if (facePlateCustomValue != null)
            {
                // A faceplate request before any project is loaded is ignored.
                if (this.Project == null || !this.Project.ProjectID.Equals(args.ProjectID))
                {
                    return;
                }
                W_ISFacePlateCustomEditor FacePlateCustomEditor = new W_ISFacePlateCustomEditor
                {
                    Project = this.Project,
                    FacePlate = facePlateCustomValue
                };

                UnityContainer.BuildUp(FacePlateCustomEditor);
                FacePlateCustomEditor.ShowDialog();
                EventAggregator.GetEvent<AOTReturnCustomFacePlateEvent>().Publish(
                    new AOTReturnCustomFacePlateEventArgs()
                {
                    FacePlateCustomValue = facePlateCustomValue,
                    ID = args.ID
                    });
            }
        }

        #endregion

        #region Public API

        /// <summary>
        /// Create new file and load content
        /// </summary>
        public void LoadContent(string content, Project project)
        {
            // Builds a canvas-only tab and copies the given project's tags and temporary folder
            // paths into it; project must not be null. Non-empty content is parsed as XML and its
            // first child is deserialized into the first tab item if that item is a canvas. Parse
            // errors, or a tab with no items, are logged and the tab is still shown empty. Unlike
            // the load paths, Project and Screens are not bound here.
            PART_Editor_Container.Content = null;

            ISEditorTab ISEditorTab = new ISEditorTab();
            ISEditorTab.Initialise(ViewModel, ProjectTypes.OnlyCanvasEditor);
            ISEditorTab.Project.Tags = project.Tags;
            ISEditorTab.Project.TempFolderPath = project.TempFolderPath;
            ISEditorTab.Project.TempFolderImagesPath = project.TempFolderImagesPath;
            ISEditorTab.Project.TempFolderAlarmsPath = project.TempFolderAlarmsPath;
            ISEditorTab.SelectionChanged += ISEditorTab_SelectionChanged;
            ISEditorTab.ShapeSelectionChanged += ISEditorTab_ShapeSelectionChanged;

            if (!string.IsNullOrEmpty(content))
            {
                try
                {
                    XmlDocument Doc = new XmlDocument();
                    Doc.LoadXml(content);
                    ISEditorTabItemCanvas newCanvas = ISEditorTab.Items[0] as ISEditorTabItemCanvas;
                    if (newCanvas != null)
                    {
                        newCanvas.Deserialize(Doc.FirstChild);
                    }
                }
                catch (Exception error)
                {
                    Injection.WriteLine(error);
                }
            }
            PART_Editor_Container.Content = ISEditorTab;

            if (IsCustomFacePlate)
            {
                IsPaletteExpanded = true;
                IsPropertiesExpanded = true;
            }
        }

        #endregion

        #region Ribbon UI Controls Methods
        private void PART_Ribbon_Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing works through the nearest ISTabItem ancestor; outside such a tab the click
            // does nothing.
            var parent = VisualTree.FindParent<ISTabItem>(this);
            if (parent == null)
            {
                return;
            }
            parent.OnClosedWindow();
        }

        // Export current active editor's Tags
        private void PART_Ribbon_ExportTags_Click(object sender, RoutedEventArgs e)
        {
            ISEditorTab ISEditorTab = PART_Editor_Container.Content as ISEditorTab;
            if (ISEditorTab == null)
            {
                return;
            }

            // An empty returned message means nothing to report; otherwise it is translated and
            // shown. This method passes 0, ExportAllTags passes 1 and ExportSelectedTags passes 2,
            // and the tab decides what each mode exports.
            string errorMsg = ISEditorTab.ExportTags(0);

            if (string.IsNullOrEmpty(errorMsg))
            {
                return;
            }
            MessageBox.Show(LanguageDictionary.Translate(errorMsg), AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        // Export all editors open in Graphic Builder. Note that this does not include any face plates.
        private void ExportAllTags()
        {
            // Same flow as PART_Ribbon_ExportTags_Click, with mode 1 passed to the tab.
            ISEditorTab ISEditorTab = PART_Editor_Container.Content as ISEditorTab;
            if (ISEditorTab == null)
            {
                return;
            }

            string errorMsg = ISEditorTab.ExportTags(1);
            if (string.IsNullOrEmpty(errorMsg))
            {
                return;
            }

            MessageBox.Show(LanguageDictionary.Translate(errorMsg), AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        //Export currently selected editors Tags
        private void ExportSelectedTags()
        {
            // Same flow again, with mode 2.
            ISEditorTab ISEditorTab = PART_Editor_Container.Content as ISEditorTab;
            if (ISEditorTab == null)
            {
                return;
            }

            string errorMsg = ISEditorTab.ExportTags(2);
            if (string.IsNullOrEmpty(errorMsg))
            {
                return;
            }

            MessageBox.Show(LanguageDictionary.Translate(errorMsg), AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void PART_Ribbon_ImportTags_Click(object sender, RoutedEventArgs e)
        {
            // Import is left to the tab; with no tab loaded the click does nothing.
            ISEditorTab ISEditorTab = PART_Editor_Container.Content as ISEditorTab;
            if (ISEditorTab == null)
            {
                return;
            }
            ISEditorTab.ImportTags();
        }
        private void PART_Ribbon_ExportAlarms_Click(object sender, RoutedEventArgs e)
        {
            ISEditorTab ISEditorTab = PART_Editor_Container.Content as ISEditorTab;
            if (ISEditorTab == null)
            {
                return;
            }
            // Alarm export follows the tag export pattern: mode 0 here, 1 in ExportAllAlarms and 2
            // in ExportSelectedAlarms, with any returned message translated and shown.
            string errorMsg = ISEditorTab.ExportAlarms(0);
            if (string.IsNullOrEmpty(errorMsg))
            {
                return;
            }
            MessageBox.Show(LanguageDictionary.Translate(errorMsg), AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        // Export all editors open in Graphic Builder. Note that this does not include any face plates.
        private void ExportAllAlarms()
        {
            ISEditorTab ISEditorTab = PART_Editor_Container.Content as ISEditorTab;
            if (ISEditorTab == null)
            {
                return;
            }

            string errorMsg = ISEditorTab.ExportAlarms(1);
            if (string.IsNullOrEmpty(errorMsg))
            {
                return;
            }

            MessageBox.Show(LanguageDictionary.Translate(errorMsg), AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        //Export currently selected editors Alarms
        private void ExportSelectedAlarms()
        {
            ISEditorTab ISEditorTab = PART_Editor_Container.Content as ISEditorTab;
            if (ISEditorTab == null)
            {
                return;
            }

            string errorMsg = ISEditorTab.ExportAlarms(2);
            if (string.IsNullOrEmpty(errorMsg))
            {
                return;
            }

            MessageBox.Show(LanguageDictionary.Translate(errorMsg), AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void PART_Ribbon_ImportAlarms_Click(object sender, RoutedEventArgs e)
        {
            ISEditorTab ISEditorTab = PART_Editor_Container.Content as ISEditorTab;
            if (ISEditorTab == null)
            {
                return;
            }
            ISEditorTab.ImportAlarms();
        }

        /// <summary>
        /// Adds a new canvas window to the loaded tab; with no tab loaded nothing happens.
        /// </summary>
        private void PART_Ribbon_AddCanvasTab_Click(object sender, RoutedEventArgs e)
        {
            ISEditorTab ISEditorTab = PART_Editor_Container.Content as ISEditorTab;
            if (ISEditorTab != null)
            {
                ISEditorTab.AddNewWindow();
            }
        }
        /// <summary>
        /// Saves the project to a new temporary file and opens it in a runtime screen with a true
        /// flag. It only runs for the four connection types checked below. The case name is cleared
        /// and Simulate set before saving, so the saved copy carries those values, and both are
        /// restored after the runtime screen is requested. The finally block resets the wait cursor
        /// on every exit, early returns included.
        /// </summary>
        private void PART_Ribbon_ValidateScreens(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

            // Generate a temporary file for validation
            // Do not use projectname.aot to prevent the case that user save over these temporary file
            // This may overwrite user's own aot file
            string FileName = null;
            // Finds the first free name by counting up from 1 with two digits: for Name "Plant" it
            // tries "Plant ValidateScreens01.aot", then 02, and so on; after 99 the number simply
            // grows to three digits.
            int index = 1;
            while (true)
            {
                FileName = System.IO.Path.Combine(ApplicationSessionInformation.TemporalProjectsFolderPath, string.Format("{0} ValidateScreens{1:00}.aot", ViewModel.Name, index));

                if (!File.Exists(FileName))
                    break;
                else
                    index++;
            }


                ISEditorTab ISEditorTab = PART_Editor_Container.Content as ISEditorTab;
                if (ISEditorTab.Project.Globals.ConnectionType != ConnectionTypes.Hysys
                && ISEditorTab.Project.Globals.ConnectionType != ConnectionTypes.ACM
                && ISEditorTab.Project.Globals.ConnectionType != ConnectionTypes.AspenDynamics
                    && ISEditorTab.Project.Globals.ConnectionType != ConnectionTypes.OPC)
                {
                    MessageBox.Show("Only works with HYSYS/ACM/AspenDynamics/OPC.", AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The original case name is kept here so it can be put back once the runtime
                // screen has been requested.
                string tempCaseName = ISEditorTab.Project.Globals.CaseName;
                ISEditorTab.Project.Globals.CaseName = "";
		        ISEditorTab.Project.Globals.Simulate = true;
			
                if (ViewModel != null)
                {
                    CommandGeneralParameter fileName = new CommandGeneralParameter();
                    fileName.Parameter = FileName;
                    ViewModel.RunCommand("SaveToFile", fileName);
                }
                else
                {
                    Logs.CurrentLog.AddNew("View Model is empty!", LogType.Error);
                    return;
                }

                // Parameter is positional: the file name first, then a flag that is true here and
                // false in PART_Ribbon_Runtime_Test_Click.
                EventAggregator.GetEvent<AOTOpenPlugInScreenEvent>().Publish(new AOTOpenPlugInScreenEventArgs() { ScreenType = "AOTRuntimeScreen", Parameter = new List<object>() { FileName, true }, CommandParameter = "NewProject" });

                ISEditorTab.Project.Globals.Simulate = false;
                ISEditorTab.Project.Globals.CaseName = tempCaseName;
            }
            catch (Exception err)
            {
                Injection.WriteLine(err);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #region Validation Window - Validate Inputs

        /// <summary>
        /// Collects three validation lists from the tab, orphan tags, orphan controls and tags with
        /// low/high limit issues, and shows them in a new window. Without a project it returns at
        /// once. The window is created inside the try block but shown after finally has cleared the
        /// wait cursor; with no tab or after an exception nothing is shown.
        /// </summary>
        private void PART_Ribbon_ValidateInputs_Click(object sender, RoutedEventArgs e)
        {
            if (Project == null)
            {
                return;
            }

            ISEditorValidationWindow validationWindow = null;
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                ISEditorTab ISEditorTab = PART_Editor_Container.Content as ISEditorTab;
                if (ISEditorTab != null)
                {
                    List<Tag> orphanTags = ISEditorTab.ValidateOrphanTags();
                    List<IISCanvasShape> orphanControls = ISEditorTab.ValidateOrphanControls();
                    List<Tag> lowHighLimitTags = ISEditorTab.ValidateLowHighLimitTags();

                    validationWindow = new ISEditorValidationWindow()
                    {
                        Title = string.Format("Editor Validation for {0}", ViewModel.Name),
                        OrphanTags = orphanTags,
                        OrphanControls = orphanControls,
                        LowHighLimitTags = lowHighLimitTags,
                    };
                }
            }
            catch (Exception err)
            {
                Injection.WriteLine(err);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

            if (validationWindow != null)
                validationWindow.Show();
        }

        #endregion

  
        
        /// <summary>
        /// Saves the project to a fresh temporary file and asks for a runtime screen on it with a
        /// false flag. Names are made like in PART_Ribbon_ValidateScreens but with "Temp", so for
        /// Name "Plant" the first free of "Plant Temp01.aot", "Plant Temp02.aot" and so on is used.
        /// Unlike screen validation, it leaves the case name and Simulate as they are.
        /// </summary>
        private void PART_Ribbon_Runtime_Test_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel == null)
                {
                    Logs.CurrentLog.AddNew("View model is empty!", LogType.Error);
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                // Generate a temporary file for iis test case
                // Do not use projectname.aot to prevent the case that user save over these temporary file
                // This may overwrite user's own aot file
                string FileName = null;
                int index = 1;
                while (true)
                {
                    FileName = System.IO.Path.Combine(ApplicationSessionInformation.TemporalProjectsFolderPath, string.Format("{0} Temp{1:00}.aot", ViewModel.Name, index));

                    if (!File.Exists(FileName))
                        break;
                    else
                        index++;
                }

                ISEditorTab ISEditorTab = PART_Editor_Container.Content as ISEditorTab;
                if (ISEditorTab == null)
                {
                    return;
                }
                CommandGeneralParameter fileName = new CommandGeneralParameter();
                fileName.Parameter = FileName;
                ViewModel.RunCommand("SaveToFile", fileName);

                EventAggregator.GetEvent<AOTOpenPlugInScreenEvent>().Publish(new AOTOpenPlugInScreenEventArgs() { ScreenType = "AOTRuntimeScreen", Parameter = new List<object>() { FileName, false }, CommandParameter = "NewProject" });

            }
            catch (Exception err)
            {
                Injection.WriteLine(err);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        #endregion

        #region Private Event Handler
        /// <summary>
        /// Setting the property fires OnCurrentSelectedControlChange, which publishes the new shape
        /// to palette listeners.
        /// </summary>
        private void ISEditorTab_ShapeSelectionChanged(object sender, IS.Controls.SelectionChangedEventArgs e)
        {
            this.CurrentSelectedControl = e.Shape;
        }
        /// <summary>
        /// Tracks the active tab. A canvas tab becomes CurrentCanvas and, in custom faceplate mode,
        /// opens both inline panels; any other item clears CurrentCanvas and closes them.
        /// SelectionChanged bubbles, so combo boxes inside a tab raise it as well, and the ComboBox
        /// check keeps their selections from clearing the canvas.
        /// </summary>
        private void ISEditorTab_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] is ISEditorTabItemCanvas)
                {
                    if (this.IsCustomFacePlate)
                    {
                        this.IsPaletteExpanded = true;
                        this.IsPropertiesExpanded = true;
                    }
                    this.CurrentCanvas = (e.AddedItems[0] as ISEditorTabItemCanvas)._Canvas;
                }
                else if (!(e.OriginalSource is ComboBox))
                {
                    if (this.IsCustomFacePlate)
                    {
                        this.IsPaletteExpanded = false;
                        this.IsPropertiesExpanded = false;
                    }
                    this.CurrentCanvas = null;
                }
            }

            if (e.AddedItems.Count >= 1)
            {
                // Records the runtime type name of the first added item, such as
                // "ISEditorTabItemCanvas"; this runs for any added item, including those from
                // nested selectors.
                this.CurrentTabItemType = new TabItemType() { Type = e.AddedItems[0].GetType().Name };
            }
        }

        #endregion

        #region [Linked to Editor Property Grid] private void ISBrowser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        /// <summary>
        /// In custom faceplate mode, selecting a browser entry selects its control on the current
        /// canvas. Events before the browser finishes loading are ignored, as are items that are
        /// not ISBrowserItem, whose control is not an IISCanvasControl, or that arrive with no
        /// current canvas.
        /// </summary>
        private void ISBrowser_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (IsCustomFacePlate)
            {
                if ((sender as ISBrowser).HasFinishedLoading)
                {
                    if (e.AddedItems.Count > 0)
                    {
                        ISBrowserItem item = e.AddedItems[0] as ISBrowserItem;
                        if (item == null || !(item.Control is IISCanvasControl) || CurrentCanvas == null)
                        {
                            return;
                        }
                        CurrentCanvas.CurrentSelectedShape = item.Control;
                    }
                }
            }
        }
        #endregion
        #region Preview KeyDown
        /// <summary>
        /// On Preview KeyDown
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Editing shortcuts for the current canvas, handled on the preview pass so marking
            // them handled stops the key from reaching inner controls. Shift with an arrow nudges
            // the selection one unit: the first MoveShape argument is the horizontal step and the
            // second the vertical, null on the other axis, and Down gives +1 because y grows
            // downward. Ctrl with Delete or Backspace deletes, Ctrl+C copies and Ctrl+V pastes.
            // With no canvas every key passes through.
            base.OnKeyDown(e);

            if (e.Key == Key.Down & KeyboardEx.IsShiftKeyDown)
            {
                if (this.CurrentCanvas != null)
                {
                    CurrentCanvas.MoveShape(null, 1.0);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Up & KeyboardEx.IsShiftKeyDown)
            {
                if (this.CurrentCanvas != null)
                {
                    CurrentCanvas.MoveShape(null, -1.0);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Left & KeyboardEx.IsShiftKeyDown)
            {
                if (this.CurrentCanvas != null)
                {
                    CurrentCanvas.MoveShape(-1.0, null);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Right && KeyboardEx.IsShiftKeyDown)
            {
                if (this.CurrentCanvas != null)
                {
                    CurrentCanvas.MoveShape(1.0, null);
                    e.Handled = true;
                }
            }
            else if ((e.Key == Key.Delete || e.Key == Key.Back) && KeyboardEx.IsCtrlKeyDown)
            {
                if (this.CurrentCanvas != null)
                {
                    // Handled follows DeleteSelection's result, so when it reports false the key
                    // keeps travelling to other handlers.
                    e.Handled = CurrentCanvas.DeleteSelection();
                }
            }
            else if (e.Key == Key.C && KeyboardEx.IsCtrlKeyDown)
            {
                if (this.CurrentCanvas != null)
                {
                    CurrentCanvas.CopySelection();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.V && KeyboardEx.IsCtrlKeyDown)
            {
                if (this.CurrentCanvas != null)
                {
                    CurrentCanvas.PasteSelection();
                    e.Handled = true;
                }
            }
        }
        #endregion

        #region Show ,Close Pallet Screen
        /// <summary>
        /// Opens or closes the palette as a separate screen. Showing asks for a new tab on the
        /// right, 290 by 650, built by the palette screen factory from the current canvas and this
        /// assembly, with ReuseExisting set to AlwaysNew. Hiding publishes a close request for the
        /// pane name. IsPaletteShow is updated right after publishing either event.
        /// </summary>
        private void ShowPaletteScreen(bool isShow = true)
        {
            if (isShow)
            {
                ShowScreenOptions showScreenOptions = new ShowScreenOptions();
                showScreenOptions.CreateNewTab = true;
                showScreenOptions.ReuseExisting = ShowScreenReuseOptions.AlwaysNew;
                showScreenOptions.PaneName = "AOTPaletteScreen";
                showScreenOptions.InitialLocation = ScreenLocation.Right;
                AOTPaletteScreenSubject subject = new AOTPaletteScreenSubject()
                {
                    Parameter = this.CurrentCanvas,
                    PluginAssembly = System.Reflection.Assembly.GetExecutingAssembly()
                };
                ShowScreenEventArgs showPlugInEvent = new ShowScreenEventArgs
                {
                    ScreenFactoryKey = "AOTPaletteScreenFactory",
                    ScreenSubject = subject,
                    InitialSize = new Size(290, 650),
                };
                showPlugInEvent.ApplyShowScreenOptions(showScreenOptions);
                this.EventAggregator.GetEvent<ShowScreenEvent>().Publish(showPlugInEvent);
                IsPaletteShow = true;
            }
            else
            {
                AOTCloseScreensEventArgs closePlugInEventArgs = new AOTCloseScreensEventArgs();
                closePlugInEventArgs.PaneNames.Add("AOTPaletteScreen");
                EventAggregator.GetEvent<AOTCloseScreensEvent>().Publish(closePlugInEventArgs);
                IsPaletteShow = false;
            }
        }
        #endregion

        #region Show ,Close Property Screen
        /// <summary>
        /// Opens or closes the property screen the same way as the palette. The subject's Parameter
        /// list is positional: project, screens, selected control, then the view model's DataId or
        /// Guid.Empty; the receiving screen relies on that order.
        /// </summary>
        private void ShowPropertyScreen(bool isShow = true)
        {
            if (isShow)
            {
                ShowScreenOptions showScreenOptions = new ShowScreenOptions();
                showScreenOptions.CreateNewTab = true;
                showScreenOptions.ReuseExisting = ShowScreenReuseOptions.AlwaysNew;
                showScreenOptions.PaneName = "AOTPropertyScreen";
                showScreenOptions.InitialLocation = ScreenLocation.Right;
                List<object> Parameter = new List<object>();
                Parameter.Add(this.Project);
                Parameter.Add(this.Screens);
                Parameter.Add(this.CurrentSelectedControl);
                Parameter.Add(ViewModel != null ? ViewModel.DataId : Guid.Empty);
                AOTPropertyScreenSubject subject = new AOTPropertyScreenSubject()
                {
                    Parameter = Parameter
                };
                ShowScreenEventArgs showScreenEvent = new ShowScreenEventArgs
                {
                    ScreenFactoryKey = "AOTPropertyScreenFactory",
                    ScreenSubject = subject,
                    InitialSize = new Size(290, 650)
                };
                showScreenEvent.ApplyShowScreenOptions(showScreenOptions);
                this.EventAggregator.GetEvent<ShowScreenEvent>().Publish(showScreenEvent);
                IsPropertyShow = true;
            }
            else
            {
                AOTCloseScreensEventArgs closePlugInEventArgs = new AOTCloseScreensEventArgs();
                closePlugInEventArgs.PaneNames.Add("AOTPropertyScreen");
                EventAggregator.GetEvent<AOTCloseScreensEvent>().Publish(closePlugInEventArgs);
                IsPropertyShow = false;
            }
        }
        #endregion
        #region Internal Event

        /// <summary>
        /// Event handler on Canvas Double Clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnCanvasDoubleClicked(object sender, CanvasDoubleClickedEventArgs args)
        {
            // A double-click on a canvas opens the property screen only in normal mode and only
            // when it is not already shown; custom faceplate mode has its property table inline.
            if (!IsPropertyShow && !IsCustomFacePlate)
            {
                this.ShowPropertyScreen();
            }

        }

        #endregion

        #region Event  ClosingScreen, ShowingScreen
        /// <summary>
        /// Event handler on Closing Screen
        /// </summary>
        /// <param name="args"></param>
        void ClosingScreen(AOTScreenClosingEventArgs args)
        {
            // Keeps the show flags in step when a pane is closed elsewhere, for example by the
            // user, so the next canvas double-click reopens the property screen.
            if (string.Equals(args.PaneName, "AOTPaletteScreen"))
            {
                IsPaletteShow = false;
            }
            else if (string.Equals(args.PaneName, "AOTPropertyScreen"))
            {
                IsPropertyShow = false;
            }
        }
        /// <summary>
        /// Event handler on Showing Screen
        /// </summary>
        /// <param name="args"></param>
        void ShowingScreen(ShowScreenEventArgs args)
        {
            // Sets the show flags for screen requests carrying the palette or property pane name,
            // whoever published them.
            if (string.Equals(args.PaneName, "AOTPaletteScreen"))
            {
                IsPaletteShow = true;
            }
            else if (string.Equals(args.PaneName, "AOTPropertyScreen"))
            {
                IsPropertyShow = true;
            }
        }
        #endregion

        /// <summary>
        /// The one find-tag window of this editor, or null; ExecuteFindTagCommand creates it, its
        /// Closed handler clears it and Dispose closes it.
        /// </summary>
        IS.Controls.AOTFindTagWindow findTagWindow = null;

        #endregion
   
    }
}
