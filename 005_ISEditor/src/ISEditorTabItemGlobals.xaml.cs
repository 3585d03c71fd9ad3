/*
 * Builds the project editor's globals settings page entirely in code and keeps it in step with
 * Project.Globals. Init works out a set of boolean dependency properties from
 * Globals.ConnectionType and OPCServerType, then creates labels and editors. Their values bind
 * two-way to Globals, and their Visibility binds to those flags. Selection and click handlers
 * write the user's choices into Globals, fill default OPC settings and open or close the simulator
 * case, the open running on a BackgroundWorker. Globals_PropertyChanged recomputes the flags,
 * reselects the combos, adds or removes the parent's stream tab and sets the view model's IsDirty
 * flag.
 */
namespace IS.Editor
{
    using AspenTech.AspenOperatorTraining.Infrastructure;
    using AspenTech.AspenOperatorTraining.Localization;
    using IS.Controls;
    using IS.Core;
    using IS.Helper;
    using Infragistics.Windows.Editors;
    using Infragistics.Windows.Editors.Events;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Tab page over one Project, derived from ISEditorTabItemBase. Its whole visual tree is
    /// created by Init and assigned to Content, and Project.Globals is the source of nearly every
    /// value binding on it.
    /// </summary>
    public class ISEditorTabItemGlobals : ISEditorTabItemBase
    {
        /// <summary>
        /// Group box for the OPC and host settings, created by SetGroupOPC.
        /// PART_ConnectionTypes_SelectedItemChanged collapses or shows it, so SetGroupOPC has to
        /// have run before that handler does its visibility step.
        /// </summary>
        private GroupBox OPCGroup;
        #region Dependency properties
        /// <summary>
        /// Items for the OPC server type combo, one EnumDisplayHelper per OPCServerTypes value.
        /// Init fills it before SetGroupOPC reads it as the combo's ItemsSource and looks up the
        /// stored type in it.
        /// </summary>
        public static readonly DependencyProperty OPCServerTypesListProperty =
                 DependencyProperty.Register("OPCServerTypesList", typeof(ObservableCollection<EnumDisplayHelper>), typeof(ISEditorTabItemGlobals), new UIPropertyMetadata(null));
        public ObservableCollection<EnumDisplayHelper> OPCServerTypesList
        {
            get { return (ObservableCollection<EnumDisplayHelper>)GetValue(OPCServerTypesListProperty); }
            set { SetValue(OPCServerTypesListProperty, value); }
        }

        /// <summary>
        /// Items for the connection type combo: the fixed order from MoveAspenPruductstoTop, then
        /// the driver entries from GetExtCommunicationList. Several driver entries can share
        /// ConnectionTypes.External and differ only in Display, so a lookup by type alone picks the
        /// first of them.
        /// </summary>
        public static readonly DependencyProperty ConnectionTypesListProperty =
            DependencyProperty.Register("ConnectionTypesList", typeof(ObservableCollection<EnumDisplayHelper>), typeof(ISEditorTabItemGlobals), new UIPropertyMetadata(null));
        public ObservableCollection<EnumDisplayHelper> ConnectionTypesList
        {
            get { return (ObservableCollection<EnumDisplayHelper>)GetValue(ConnectionTypesListProperty); }
            set { SetValue(ConnectionTypesListProperty, value); }
        }

        /// <summary>
        /// True only for ConnectionTypes.Hysys. It drives the visibility of the runtime option row,
        /// and Globals_PropertyChanged uses it to decide whether the parent tab shows its stream
        /// tab.
        /// </summary>
        public static readonly DependencyProperty IsHysysConnectionProperty =
            DependencyProperty.Register("IsHysysConnection", typeof(bool), typeof(ISEditorTabItemGlobals), new UIPropertyMetadata(false));
        public bool IsHysysConnection
        {
            get { return (bool)GetValue(IsHysysConnectionProperty); }
            set { SetValue(IsHysysConnectionProperty, value); }
        }

        /// <summary>
        /// Set from a list of connection types in Init and in Globals_PropertyChanged, but no
        /// control on this page binds to it. It acts as a gate: IsOPCDAConnection and
        /// IsOPCUAConnection are recomputed only while it is true, so after a switch to a type
        /// outside the list they keep their previous values.
        /// </summary>
        public static readonly DependencyProperty IsOPCConnectionProperty =
            DependencyProperty.Register("IsOPCConnection", typeof(bool), typeof(ISEditorTabItemGlobals), new UIPropertyMetadata(false));
        public bool IsOPCConnection
        {
            get { return (bool)GetValue(IsOPCConnectionProperty); }
            set { SetValue(IsOPCConnectionProperty, value); }
        }

        /// <summary>
        /// Drives visibility of the OPC DA rows: server name, IP address, group, group rate and
        /// snapshot ID. It is derived from Globals.OPCServerType == OPCDA in Init, in the OPC type
        /// handler and in Globals_PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsOPCDAConnectionProperty =
            DependencyProperty.Register("IsOPCDAConnection", typeof(bool), typeof(ISEditorTabItemGlobals), new UIPropertyMetadata(false));
        public bool IsOPCDAConnection
        {
            get { return (bool)GetValue(IsOPCDAConnectionProperty); }
            set { SetValue(IsOPCDAConnectionProperty, value); }
        }

        /// <summary>
        /// Drives the OPC UA server address row. That row shares row 4 of the OPC grid with the DA
        /// server name row, and both flags come from the same OPCServerType, so at most one of the
        /// two rows is normally shown.
        /// </summary>
        public static readonly DependencyProperty IsOPCUAConnectionProperty =
           DependencyProperty.Register("IsOPCUAConnection", typeof(bool), typeof(ISEditorTabItemGlobals), new UIPropertyMetadata(false));
        public bool IsOPCUAConnection
        {
            get { return (bool)GetValue(IsOPCUAConnectionProperty); }
            set { SetValue(IsOPCUAConnectionProperty, value); }
        }

        /// <summary>
        /// Shows the first host name and port pair in the OPC box. Those editors bind to
        /// Globals.HostName and HostPort, the same properties as the pair shown by
        /// IsExternalConnection.
        /// </summary>
        public static readonly DependencyProperty IsABBConnectionProperty =
            DependencyProperty.Register("IsABBConnection", typeof(bool), typeof(ISEditorTabItemGlobals), new UIPropertyMetadata(false));
        public bool IsABBConnection
        {
            get { return (bool)GetValue(IsABBConnectionProperty); }
            set { SetValue(IsABBConnectionProperty, value); }
        }

        /// <summary>
        /// Shows the workstation name row bound to Globals.DeltaV_Workstation; true only for
        /// ConnectionTypes.DeltaV.
        /// </summary>
        public static readonly DependencyProperty IsDeltaVConnectionProperty =
            DependencyProperty.Register("IsDeltaVConnection", typeof(bool), typeof(ISEditorTabItemGlobals), new UIPropertyMetadata(false));
        public bool IsDeltaVConnection
        {
            get { return (bool)GetValue(IsDeltaVConnectionProperty); }
            set { SetValue(IsDeltaVConnectionProperty, value); }
        }

        /// <summary>
        /// Recomputed from the same four connection types in Init and in Globals_PropertyChanged.
        /// It is bound to the visibility of the case name, leave-opened, visible, kill-case and
        /// simulator version rows.
        /// </summary>
        public static readonly DependencyProperty IsAspenConnectionProperty =
                            DependencyProperty.Register("IsAspenConnection", typeof(bool), typeof(ISEditorTabItemGlobals), new UIPropertyMetadata(false));
        public bool IsAspenConnection
        {
            get { return (bool)GetValue(IsAspenConnectionProperty); }
            set { SetValue(IsAspenConnectionProperty, value); }
        }

        /// <summary>
        /// Shows the second host name and port pair. It is true for ConnectionTypes.External, the
        /// type that every entry from the additional drivers folder carries.
        /// </summary>
        public static readonly DependencyProperty IsExternalConnectionProperty =
                            DependencyProperty.Register("IsExternalConnection", typeof(bool), typeof(ISEditorTabItemGlobals), new UIPropertyMetadata(false));
        public bool IsExternalConnection
        {
            get { return (bool)GetValue(IsExternalConnectionProperty); }
            set { SetValue(IsExternalConnectionProperty, value); }
        }

        /// <summary>
        /// Shows the file name row (Globals.Simi_File) and the close-project check box
        /// (Globals.CloseSimitProject); true only for ConnectionTypes.Simit.
        /// </summary>
        public static readonly DependencyProperty IsSimitConnectionProperty =
                    DependencyProperty.Register("IsSimitConnection", typeof(bool), typeof(ISEditorTabItemGlobals), new UIPropertyMetadata(false));
        public bool IsSimitConnection
        {
            get { return (bool)GetValue(IsSimitConnectionProperty); }
            set { SetValue(IsSimitConnectionProperty, value); }
        }

        /// <summary>
        /// Bound two-way to the real-time radio button. Its default of true means a project with no
        /// stored SimulationTimeTag starts with that button checked. The change callback only acts
        /// when the value becomes true.
        /// </summary>
        public static readonly DependencyProperty IsSimulationTimeRealProperty =
            DependencyProperty.Register("IsSimulationTimeReal", typeof(bool), typeof(ISEditorTabItemGlobals), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, OnIsSimulationTimeRealChanged));
        public bool IsSimulationTimeReal
        {
            get { return (bool)GetValue(IsSimulationTimeRealProperty); }
            set { SetValue(IsSimulationTimeRealProperty, value); }
        }

        /// <summary>
        /// Dependency property metadata takes a static callback, so this forwards the change to the
        /// instance that owns the property.
        /// </summary>
        private static void OnIsSimulationTimeRealChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISEditorTabItemGlobals)d).OnIsSimulationTimeRealChange(e);
        }
        /// <summary>
        /// Runs on every change of IsSimulationTimeReal. Only a change to true has an effect: the
        /// stored tag ID is cleared, so the project goes back to real time. A change to false
        /// leaves Globals alone, and an ID is stored only when SimulationTimeTag itself changes.
        /// </summary>
        public void OnIsSimulationTimeRealChange(DependencyPropertyChangedEventArgs e)
        {
            if (this.IsSimulationTimeReal)
            {
                this.Project.Globals.SimulationTimeTag = null;
            }
        }

        /// <summary>
        /// Bound two-way to the tag radio button and one-way to the tag combo's IsEnabled. Both
        /// radio buttons sit in the same StackPanel with no GroupName, so WPF groups them: checking
        /// one unchecks the other, and both properties update.
        /// </summary>
        public static readonly DependencyProperty IsSimulationTimeTagProperty =
            DependencyProperty.Register("IsSimulationTimeTag", typeof(bool), typeof(ISEditorTabItemGlobals), new UIPropertyMetadata(false));
        public bool IsSimulationTimeTag
        {
            get { return (bool)GetValue(IsSimulationTimeTagProperty); }
            set { SetValue(IsSimulationTimeTagProperty, value); }
        }

        /// <summary>
        /// Tag picked in the simulation time combo, bound two-way to cboTagSimulationTimeTag. Its
        /// change callback copies the tag's ID into Globals.SimulationTimeTag.
        /// </summary>
        public static readonly DependencyProperty SimulationTimeTagProperty =
            DependencyProperty.Register("SimulationTimeTag", typeof(Tag),typeof(ISEditorTabItemGlobals), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnSimulationTimeTagChanged));
        public Tag SimulationTimeTag
        {
            get { return (Tag)GetValue(SimulationTimeTagProperty); }
            set { SetValue(SimulationTimeTagProperty, value); }
        }

        private static void OnSimulationTimeTagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISEditorTabItemGlobals)d).OnSimulationTimeTagChange(e);
        }
        /// <summary>
        /// Stores the ID only when the tag option is chosen and a tag is selected; every other case
        /// stores null. Because this runs only when the selected Tag changes, going back from real
        /// time to the tag option does not restore an ID. An ID is written again when a different
        /// tag is picked.
        /// </summary>
        public void OnSimulationTimeTagChange(DependencyPropertyChangedEventArgs e)
        {
            if (this.IsSimulationTimeTag && this.SimulationTimeTag != null)
            {
                this.Project.Globals.SimulationTimeTag = this.SimulationTimeTag.ID;
            }
            else
            {
                this.Project.Globals.SimulationTimeTag = null;
            }
        }

        /// <summary>
        /// Enables the '...' case file button; defaults to true. bthEditCase_Click clears it before
        /// the background open starts, and OpenCaseRunWorkerCompleted sets it again, so the case
        /// file can't be swapped while a case is being opened.
        /// </summary>
        public static readonly DependencyProperty IsEnabledSelCaseButtonProperty =
            DependencyProperty.Register("IsEnabledSelCaseButton", typeof(bool), typeof(ISEditorTabItemGlobals), new UIPropertyMetadata(true));
        public bool IsEnabledSelCaseButton
        {
            get { return (bool)GetValue(IsEnabledSelCaseButtonProperty); }
            set { SetValue(IsEnabledSelCaseButtonProperty, value); }
        }
        #endregion

        /// <summary>
        /// Project captured on the UI thread by OpenSimulatorCase. OpenCaseDoWork, which runs on a
        /// worker thread, passes it as the command parameter.
        /// </summary>
        private Project _tempProjectForNewThread;

        /// <summary>
        /// Init reads Project throughout, so it runs after the base constructor that receives the
        /// project. The help ID is attached to the finished tab.
        /// </summary>
        public ISEditorTabItemGlobals(Project project)
            : base(project)
        {
            Init();
            SetValue(AOTHelpProvider.HelpIdProperty, "2");
        }
        /// <summary>
        /// View model, looked up from DataContext by the handlers when first needed and kept once
        /// it is non-null. Init never reads it, so it is null until some handler runs with a
        /// DataContext in place.
        /// </summary>
        private IAOTViewModel vm;

        /// <summary>
        /// Kept as a field so Globals_PropertyChanged can reselect the matching item when
        /// ConnectionType changes from outside the combo.
        /// </summary>
        private XamComboEditor PART_ConnectionTypes;
        /// <summary>
        /// Kept as a field so Globals_PropertyChanged can reselect the item when OPCServerType
        /// changes from outside the combo.
        /// </summary>
        private XamComboEditor PART_OpcServerTypes;
        /// <summary>
        /// Kept as a field because PART_ConnectionTypes_SelectedItemChanged replaces its
        /// ItemsSource and resets its selection when the registry version list differs.
        /// </summary>
        private XamComboEditor PART_SimulatorVersion;

        /// <summary>
        /// Init
        /// </summary>
        private void Init()
        {
            // The flags are computed from the stored Globals before any control exists. The
            // controls built below bind to them, and Globals_PropertyChanged later recomputes them
            // with matching tests.
            this.IsHysysConnection = (Project.Globals.ConnectionType == ConnectionTypes.Hysys);
            // IsAspenConnection covers the simulator types with a case file and drives the case-file rows.
            // IsHysysConnection alone drives the runtime option.
            this.IsAspenConnection = (Project.Globals.ConnectionType == ConnectionTypes.Hysys || Project.Globals.ConnectionType == ConnectionTypes.AspenDynamics
                                                || Project.Globals.ConnectionType == ConnectionTypes.ACM || Project.Globals.ConnectionType == ConnectionTypes.VMGSim);

            // VMGSim appears both here and in the case-file types above, so a VMGSim project is
            // treated as both a case-file connection and an OPC connection.
            this.IsOPCConnection = (Project.Globals.ConnectionType == ConnectionTypes.OPC 
                                            || Project.Globals.ConnectionType == ConnectionTypes.OPCServer
                                            || Project.Globals.ConnectionType == ConnectionTypes.ABB
                                            || Project.Globals.ConnectionType == ConnectionTypes.JSSim
                                            || Project.Globals.ConnectionType == ConnectionTypes.Simit
                                            || Project.Globals.ConnectionType == ConnectionTypes.PCXSim
                                            || Project.Globals.ConnectionType == ConnectionTypes.VMGSim);

            // DA and UA flags are derived only for types in that list. For every other type both
            // keep their false defaults at start-up.
            if (this.IsOPCConnection)
            {
                this.IsOPCDAConnection = (Project.Globals.OPCServerType == OPCServerTypes.OPCDA);
                this.IsOPCUAConnection = (Project.Globals.OPCServerType == OPCServerTypes.OPCUA);
            }
            this.IsABBConnection = (Project.Globals.ConnectionType == ConnectionTypes.ABB);
            this.IsSimitConnection = Project.Globals.ConnectionType == ConnectionTypes.Simit;
            this.IsExternalConnection = Project.Globals.ConnectionType == ConnectionTypes.External;
            this.IsDeltaVConnection = Project.Globals.ConnectionType == ConnectionTypes.DeltaV;

            // Font family name used for every label and editor built in Init. Group box headers
            // set their own font family separately.
            string LucidaFaxFont = "Segoe UI";

            ((Base)Project.Globals).PropertyChanged += new PropertyChangedEventHandler(Globals_PropertyChanged);

            // Fixed header from resources; this tab can be neither closed nor renamed.
            Header = AOTResource.MODULE_EDITOR_GLOBALS_TITLE;
            IsCloseButtonVisible = false;
            CanRename = false;

            // A stored tag ID means simulation time comes from a tag. IsSimulationTimeTag is set
            // before SimulationTimeTag so OnSimulationTimeTagChange sees the tag option chosen and
            // writes the found tag's ID rather than null. If no tag has that ID, FirstOrDefault
            // gives null and the property stays at its null default. No callback runs, and the
            // stored ID is kept.
            if (Project.Globals.SimulationTimeTag.HasValue)
            {
                this.IsSimulationTimeReal = false;
                // Pre Load
                this.IsSimulationTimeTag = true; this.SimulationTimeTag = Project.Tags.FirstOrDefault(t => t.ID == Project.Globals.SimulationTimeTag.Value);
            }

            // Entries follow Enum.GetValues, sorted by underlying value. For example,
            // OPCServerTypes.OPCDA gives the key ENUM_OPC_SERVER_TYPES_OPTIONS_OPCDA; its
            // translation becomes Display, and the enum value is kept as Value.
            OPCServerTypesList = new ObservableCollection<EnumDisplayHelper>();
            foreach (OPCServerTypes opcServerType in Enum.GetValues(typeof(OPCServerTypes)))
            {
                OPCServerTypesList.Add(new EnumDisplayHelper(IS.Helper.Localisation.LanguageDictionary.Translate(
                    string.Format("ENUM_OPC_SERVER_TYPES_OPTIONS_{0}", opcServerType.ToString().ToUpper())), opcServerType));
            }

            // Connection types come from a fixed list rather than Enum.GetValues, so a
            // ConnectionTypes member that is not in that list gets no built-in entry.
            ObservableCollection<ConnectionTypes> ConnectionTypesOrder = MoveAspenPruductstoTop();

            // Display text is the translation of ENUM_CONNECTION_TYPES_OPTIONS_ plus the
            // upper-cased member name. For example, ConnectionTypes.ACM uses the key
            // ENUM_CONNECTION_TYPES_OPTIONS_ACM.
            ConnectionTypesList = new ObservableCollection<EnumDisplayHelper>();
            foreach (ConnectionTypes connectionType in ConnectionTypesOrder)
            {
                ConnectionTypesList.Add(new EnumDisplayHelper(IS.Helper.Localisation.LanguageDictionary.Translate(
                    string.Format("ENUM_CONNECTION_TYPES_OPTIONS_{0}", connectionType.ToString().ToUpper())), connectionType));
            }
            // Driver entries are appended after the fixed types. Each carries
            // ConnectionTypes.External and the name the driver itself returned, which is not
            // passed through the translation dictionary.
            ObservableCollection<EnumDisplayHelper> ExtCommList = new ObservableCollection<EnumDisplayHelper>();
            ExtCommList = GetExtCommunicationList();
            if(ExtCommList != null || ExtCommList.Count > 0)
            {
                foreach (EnumDisplayHelper item in ExtCommList)
                {
                    ConnectionTypesList.Add(item);
                }
            }

            // Outer layout with four rows: general settings in row 0, the OPC box from SetGroupOPC
            // in row 1, alarm settings in row 2 and other settings in row 3. Only the last row is
            // star-sized and takes the remaining height.
            Grid gb_grid = new Grid();
            RowDefinition gb_rowDefinition;

            gb_rowDefinition = new RowDefinition();
            gb_rowDefinition.Height = GridLength.Auto;
            gb_grid.RowDefinitions.Add(gb_rowDefinition);
            gb_rowDefinition = new RowDefinition();
            gb_rowDefinition.Height = GridLength.Auto;
            gb_grid.RowDefinitions.Add(gb_rowDefinition);
            gb_rowDefinition = new RowDefinition();
            gb_rowDefinition.Height = GridLength.Auto;
            gb_grid.RowDefinitions.Add(gb_rowDefinition);
            gb_rowDefinition = new RowDefinition();
            gb_rowDefinition.Height = new GridLength(1, GridUnitType.Star);
            gb_grid.RowDefinitions.Add(gb_rowDefinition);


            // General settings box; its header is bold white, and its grid is assigned as Content
            // once all rows are added.
            GroupBox gb = new GroupBox();
            gb.Header = AOTResource.MODULE_EDITOR_GLOBALS_SETTINGS_TITLE;
            gb.Foreground = new SolidColorBrush(Colors.White);
            gb.FontFamily = new FontFamily("Lucida Fax");
            gb.FontWeight = FontWeights.Bold;
            gb_grid.Children.Add(gb);
            Grid.SetRow(gb, 0);
            Grid.SetColumn(gb, 0);

            // Settings grid. Eighteen passes each add an Auto row and a 2-pixel spacer, then one
            // more Auto row follows: 37 rows. Content goes only on even rows 0 through 26 as
            // currentRow advances by 2, so odd rows act as spacers.
            Grid grid = new Grid();

            RowDefinition rowDefinition;
            for (int i = 0; i < 18; i++)
            {
                rowDefinition = new RowDefinition();
                rowDefinition.Height = GridLength.Auto;
                grid.RowDefinitions.Add(rowDefinition);
                rowDefinition = new RowDefinition();
                rowDefinition.Height = new GridLength(2);
                grid.RowDefinitions.Add(rowDefinition);
            }
            rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            grid.RowDefinitions.Add(rowDefinition);

            // Three columns: auto-sized labels at least 250 wide in column 0, a 2-pixel gap, and
            // editors in column 2.
            ColumnDefinition columnDefinition;

            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.5, GridUnitType.Auto);
            columnDefinition.MinWidth = 250;
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(2);
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.5, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(columnDefinition);


            int currentRow = 0;
            Label lbl;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_CONNECTION_TYPE;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            // The initial item is matched by type only, so with several External driver entries
            // the first one with that type is shown. The change handler is attached after this
            // assignment.
            PART_ConnectionTypes = new XamComboEditor();
            PART_ConnectionTypes.Name = "PART_ConnectionTypes";
            PART_ConnectionTypes.ItemsSource = ConnectionTypesList;
            PART_ConnectionTypes.DisplayMemberPath = "Display";
            PART_ConnectionTypes.Margin = new Thickness(2, 0, 0, 0);
            PART_ConnectionTypes.FontFamily = new FontFamily(LucidaFaxFont);
            PART_ConnectionTypes.FontWeight = FontWeights.Normal;
            PART_ConnectionTypes.SelectedItem = ConnectionTypesList.FirstOrDefault(i => (ConnectionTypes)i.Value == Project.Globals.ConnectionType);
            PART_ConnectionTypes.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(PART_ConnectionTypes_SelectedItemChanged);
            grid.Children.Add(PART_ConnectionTypes);
            Grid.SetRow(PART_ConnectionTypes, currentRow); Grid.SetColumn(PART_ConnectionTypes, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_CASE_NAME;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            // This and the other Visibility bindings use BooleanToVisibilityConverter, which maps
            // false to Collapsed. Hidden rows therefore take no height, while their 2-pixel spacer
            // rows remain.
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsAspenConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            // Inner grid for the case name row: the text in a star column, the '...' select button
            // in column 2 and the edit button in column 4, with 5-pixel gaps between them.
            Grid grid2 = new Grid();
            grid2.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid2.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5) });
            grid2.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
            grid2.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5) });
            grid2.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });

            // Read-only, so a case is chosen through the '...' dialog rather than typed; the
            // binding still follows Globals.CaseName.
            XamTextEditor txt = new XamTextEditor();
            txt.Name = "txtCaseName";
            txt.IsReadOnly = true;
            txt.FontFamily = new FontFamily(LucidaFaxFont);
            txt.FontWeight = FontWeights.Normal;
            txt.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("CaseName"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            txt.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsAspenConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid2.Children.Add(txt);
            Grid.SetRow(txt, 0); Grid.SetColumn(txt, 0);

            Button btn;
            btn = new Button();
            btn.Name = "btnCaseName";
            btn.FontFamily = new FontFamily(LucidaFaxFont);
            btn.FontWeight = FontWeights.Normal;
            btn.Content = AOTResource.MODULE_EDITOR_GLOBALS_BUTTON_EDIT_CASE;
            btn.ToolTip = AOTResource.MODULE_EDITOR_GLOBALS_BUTTON_EDIT_CASE_TIP;
            btn.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsAspenConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            // Enabled state comes from CaseName through EmptyToBooleanConverter. bthEditCase_Click
            // also checks for an empty name itself and shows a warning.
            btn.SetBinding(UIElement.IsEnabledProperty, new Binding { Path = new PropertyPath("CaseName"), Source = Project.Globals, Mode = BindingMode.OneWay, Converter = new EmptyToBooleanConverter() });
            btn.Click += new RoutedEventHandler(bthEditCase_Click);
            grid2.Children.Add(btn);
            Grid.SetRow(btn, 0); Grid.SetColumn(btn, 4);

            btn = new Button();
            btn.Name = "btnSelCase";
            btn.Content = "...";
            btn.FontFamily = new FontFamily(LucidaFaxFont);
            btn.FontWeight = FontWeights.Normal;
            btn.ToolTip = AOTResource.MODULE_EDITOR_GLOBALS_BUTTON_SELECT_CASE_TIP;
            btn.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsAspenConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            // Tied to IsEnabledSelCaseButton, which turns this button off while a case open runs
            // in the background.
            btn.SetBinding(UIElement.IsEnabledProperty, new Binding { Path = new PropertyPath("IsEnabledSelCaseButton"), Source = this, Mode = BindingMode.OneWay });
            btn.Click += new RoutedEventHandler(bthSelectCaseFile_Click);
            grid2.Children.Add(btn);
            Grid.SetRow(btn, 0); Grid.SetColumn(btn, 2);

            grid.Children.Add(grid2);
            Grid.SetRow(grid2, currentRow); Grid.SetColumn(grid2, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_CASE_LEAVE_OPENED;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsAspenConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            CheckBox chk;
            chk = new CheckBox();
            chk.Name = "chkLeaveHysysOpened";
            chk.VerticalAlignment = VerticalAlignment.Center;
            chk.HorizontalAlignment = HorizontalAlignment.Left;
            chk.Margin = new Thickness(0, 2, 0, 3);
            chk.FontFamily = new FontFamily(LucidaFaxFont);
            chk.FontWeight = FontWeights.Normal;
            // Each check box in this box binds IsChecked two-way to a Globals property, so a click
            // changes Globals at once; Globals_PropertyChanged then marks the project dirty.
            chk.SetBinding(CheckBox.IsCheckedProperty, new Binding { Path = new PropertyPath("LeaveHysysOpened"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            chk.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsAspenConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(chk);
            Grid.SetRow(chk, currentRow); Grid.SetColumn(chk, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_CASE_RUNTIME;
            // The runtime label and check box are the only rows bound to IsHysysConnection rather
            // than IsAspenConnection, so they show for ConnectionTypes.Hysys alone.
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsHysysConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            chk = new CheckBox();
            chk.Name = "chkIsHysysRuntime";
            chk.VerticalAlignment = VerticalAlignment.Center;
            chk.HorizontalAlignment = HorizontalAlignment.Left;
            chk.Margin = new Thickness(0, 2, 0, 3);
            chk.FontFamily = new FontFamily(LucidaFaxFont);
            chk.FontWeight = FontWeights.Normal;
            chk.SetBinding(CheckBox.IsCheckedProperty, new Binding { Path = new PropertyPath("IsHysysRuntime"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            chk.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsHysysConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(chk);
            Grid.SetRow(chk, currentRow); Grid.SetColumn(chk, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_CASE_VISIBLE;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsAspenConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            chk = new CheckBox();
            chk.Name = "chkHysysVisible";
            chk.VerticalAlignment = VerticalAlignment.Center;
            chk.HorizontalAlignment = HorizontalAlignment.Left;
            chk.Margin = new Thickness(0, 2, 0, 3);
            chk.FontFamily = new FontFamily(LucidaFaxFont);
            chk.FontWeight = FontWeights.Normal;
            chk.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsAspenConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            chk.SetBinding(CheckBox.IsCheckedProperty, new Binding { Path = new PropertyPath("HysysVisible"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            grid.Children.Add(chk);
            Grid.SetRow(chk, currentRow); Grid.SetColumn(chk, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_DESIRED_REAL_TIME_FACTOR;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            // Two-way text binding to Globals.Acceleration; WPF converts the typed text to the
            // property's type when it pushes the value back.
            txt = new XamTextEditor();
            txt.Name = "txtAcceleration";
            txt.FontFamily = new FontFamily(LucidaFaxFont);
            txt.FontWeight = FontWeights.Normal;
            txt.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("Acceleration"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            grid.Children.Add(txt);
            Grid.SetRow(txt, currentRow); Grid.SetColumn(txt, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_SIMULATION_TIME;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            // Simulation time row: two radio buttons and the tag combo in one horizontal panel.
            // The choice reaches Globals through the bindings to IsSimulationTimeReal,
            // IsSimulationTimeTag and SimulationTimeTag. The Click handlers only mark the project
            // dirty.
            StackPanel panel;
            panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;

            RadioButton rad;
            rad = new RadioButton();
            rad.Name = "rbtIsSimulationTimeReal";
            rad.Content = AOTResource.MODULE_EDITOR_GLOBALS_SIMULATION_TIME_REAL;
            rad.Margin = new Thickness(3);
            rad.FontFamily = new FontFamily(LucidaFaxFont);
            rad.FontWeight = FontWeights.Normal;
            rad.SetBinding(RadioButton.IsCheckedProperty, new Binding { Path = new PropertyPath("IsSimulationTimeReal"), Source = this, Mode = BindingMode.TwoWay });
            rad.Click += new RoutedEventHandler(RadioButton_Click);
            panel.Children.Add(rad);

            rad = new RadioButton();
            rad.Name = "rbtIsSimulationTimeTag";
            rad.Content = AOTResource.MODULE_EDITOR_GLOBALS_SIMULATION_TIME_TAG;
            rad.Margin = new Thickness(3);
            rad.FontFamily = new FontFamily(LucidaFaxFont);
            rad.FontWeight = FontWeights.Normal;
            rad.Click += new RoutedEventHandler(RadioButton_Click);
            rad.SetBinding(RadioButton.IsCheckedProperty, new Binding { Path = new PropertyPath("IsSimulationTimeTag"), Source = this, Mode = BindingMode.TwoWay });
            panel.Children.Add(rad);

            AOTComboBoxTag cbo;
            // Lists every project tag and is enabled only while the tag option is chosen. Picking
            // a tag sets SimulationTimeTag, whose callback stores that tag's ID in Globals.
            cbo = new AOTComboBoxTag();
            cbo.Name = "cboTagSimulationTimeTag";
            cbo.ItemsSource = Project.Tags;
            cbo.MinWidth = 150;
            cbo.FontFamily = new FontFamily(LucidaFaxFont);
            cbo.FontWeight = FontWeights.Normal;
            cbo.SetBinding(AOTComboBoxTag.SelectedItemProperty, new Binding { Path = new PropertyPath("SimulationTimeTag"), Source = this, Mode = BindingMode.TwoWay });
            cbo.SetBinding(UIElement.IsEnabledProperty, new Binding { Path = new PropertyPath("IsSimulationTimeTag"), Source = this, Mode = BindingMode.OneWay });
            
            panel.Children.Add(cbo);

            grid.Children.Add(panel);
            Grid.SetRow(panel, currentRow); Grid.SetColumn(panel, 2);


            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_KILL_CASE;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsAspenConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            // Shown for the same four case-file types as the other case rows; binds to
            // Globals.KillHysys.
            chk = new CheckBox();
            chk.VerticalAlignment = VerticalAlignment.Center;
            chk.Name = "chkKillHysys";
            chk.HorizontalAlignment = HorizontalAlignment.Left;
            chk.Margin = new Thickness(0, 2, 0, 3);
            chk.FontFamily = new FontFamily(LucidaFaxFont);
            chk.FontWeight = FontWeights.Normal;
            chk.SetBinding(CheckBox.IsCheckedProperty, new Binding { Path = new PropertyPath("KillHysys"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            chk.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsAspenConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(chk);
            Grid.SetRow(chk, currentRow); Grid.SetColumn(chk, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_EXECUTE_STEP_BY_STEP;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            chk = new CheckBox();
            chk.VerticalAlignment = VerticalAlignment.Center;
            chk.Name = "chkExecuteStepByStep";
            chk.HorizontalAlignment = HorizontalAlignment.Left;
            chk.Margin = new Thickness(0, 2, 0, 3);
            chk.FontFamily = new FontFamily(LucidaFaxFont);
            chk.FontWeight = FontWeights.Normal;
            chk.SetBinding(CheckBox.IsCheckedProperty, new Binding { Path = new PropertyPath("ExecuteStepByStep"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            grid.Children.Add(chk);
            Grid.SetRow(chk, currentRow); Grid.SetColumn(chk, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_EXECUTE_STEP_BY_STEP_STEPS;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            // Number of steps for step-by-step execution, bound as text to
            // Globals.ExecuteStepByStep_Steps; it is shown whatever the connection type.
            txt = new XamTextEditor();
            txt.Name = "txtExecuteStepByStep";
            txt.FontFamily = new FontFamily(LucidaFaxFont);
            txt.FontWeight = FontWeights.Normal;
            txt.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("ExecuteStepByStep_Steps"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            grid.Children.Add(txt);
            Grid.SetRow(txt, currentRow); Grid.SetColumn(txt, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_SIMULATION_VERSION;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsAspenConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            // Versions come from Globals.VersionNumberFromRegister. When no HysysVersion is
            // stored, selecting index 0 writes the first listed version into Globals through the
            // two-way binding. The handler is attached afterwards, and Globals_PropertyChanged
            // skips HysysVersion, so this initial pick does not mark the project dirty.
            PART_SimulatorVersion = new XamComboEditor();
            PART_SimulatorVersion.Name = "cboHysysVersion";
            PART_SimulatorVersion.ItemsSource = Project.Globals.VersionNumberFromRegister;
            PART_SimulatorVersion.Margin = new Thickness(2, 0, 0, 0);
            PART_SimulatorVersion.FontFamily = new FontFamily(LucidaFaxFont);
            PART_SimulatorVersion.FontWeight = FontWeights.Normal;
            PART_SimulatorVersion.SetBinding(XamComboEditor.SelectedItemProperty, new Binding { Path = new PropertyPath("HysysVersion"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            if (string.IsNullOrEmpty(Project.Globals.HysysVersion))
                PART_SimulatorVersion.SelectedIndex = 0;
            PART_SimulatorVersion.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsAspenConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            PART_SimulatorVersion.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(PART_SimulatorVersion_SelectedItemChanged);
            grid.Children.Add(PART_SimulatorVersion);
            Grid.SetRow(PART_SimulatorVersion, currentRow); Grid.SetColumn(PART_SimulatorVersion, 2);
            
            currentRow = currentRow + 2;

            // Workstation row, shown only while IsDeltaVConnection is true; binds to
            // Globals.DeltaV_Workstation.
            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_DELTAV_WORKSTATION_NAME;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsDeltaVConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            txt = new XamTextEditor();
            txt.Name = "txtDeltaV_Workstation";
            txt.FontFamily = new FontFamily(LucidaFaxFont);
            txt.FontWeight = FontWeights.Normal;
            txt.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("DeltaV_Workstation"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            txt.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsDeltaVConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(txt);
            Grid.SetRow(txt, currentRow); Grid.SetColumn(txt, 2);

            currentRow = currentRow + 2;

            // File name row for ConnectionTypes.Simit, bound two-way to Globals.Simi_File as free
            // text with no file dialog.
            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_SIMIT_FILE_NAME;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsSimitConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            txt = new XamTextEditor();
            txt.Name = "txtRemoteSimitFilePath";
            txt.FontFamily = new FontFamily(LucidaFaxFont);
            txt.FontWeight = FontWeights.Normal;
            txt.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("Simi_File"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            txt.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsSimitConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(txt);
            Grid.SetRow(txt, currentRow); Grid.SetColumn(txt, 2);
            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_CLOSE_SIMIT;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsSimitConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            chk = new CheckBox();
            chk.Name = "chkCloseSimit";
            chk.FontFamily = new FontFamily(LucidaFaxFont);
            chk.FontWeight = FontWeights.Normal;
            chk.SetBinding(CheckBox.IsCheckedProperty, new Binding { Path = new PropertyPath("CloseSimitProject"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            chk.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsSimitConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(chk);
            Grid.SetRow(chk, currentRow); Grid.SetColumn(chk, 2); Grid.SetColumnSpan(chk, 5);

            gb.Content = grid;

            // Adds the OPC box to row 1 of the outer grid. This has to happen in Init because the
            // connection type handler sets OPCGroup.Visibility.
            SetGroupOPC(gb_grid);

            // Alarm settings box in outer row 2, styled like the general settings box.
            gb = new GroupBox();
            gb.Header = AOTResource.MODULE_EDITOR_GLOBALS_ALARM_SETTINGS_TITLE;
            gb.FontFamily = new FontFamily("Lucida Fax");
            gb.FontWeight = FontWeights.Bold;
            gb.Foreground = new SolidColorBrush(Colors.White);
            gb_grid.Children.Add(gb);
            Grid.SetRow(gb, 2);
            Grid.SetColumn(gb, 0);

            // Alarm grid. Six passes each add an Auto row and a 2-pixel spacer, then one more Auto
            // row follows: 13 rows. Content uses rows 2, 4 and 6, since currentRow starts at 2.
            // The seven columns put labels in 0, text in 2 and the '...' buttons in 4.
            grid = new Grid();

            for (int i = 1; i <= 6; i++)
            {
                rowDefinition = new RowDefinition();
                rowDefinition.Height = GridLength.Auto;
                grid.RowDefinitions.Add(rowDefinition);
                rowDefinition = new RowDefinition();
                rowDefinition.Height = new GridLength(2);
                grid.RowDefinitions.Add(rowDefinition);
                rowDefinition = new RowDefinition();
                rowDefinition.Height = GridLength.Auto;
            }
            grid.RowDefinitions.Add(rowDefinition);

            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.5, GridUnitType.Auto);
            columnDefinition.MinWidth = 250;
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(2);
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.5, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(2);
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(1, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(2);
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(1, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(columnDefinition);

            currentRow = 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_ALARM_SOUND_FILE_CRITICAL;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            // Read-only and fixed at 215 wide. The file can only be set through the '...' button
            // next to it, which goes through ProjectEditor.
            txt = new XamTextEditor();
            txt.Name = "txtAlarmSoundFileCritical";
            txt.IsReadOnly = true;
            txt.FontFamily = new FontFamily(LucidaFaxFont);
            txt.FontWeight = FontWeights.Normal;
            txt.Width = 215;
            txt.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("AlarmSoundFileCritical"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            grid.Children.Add(txt);
            Grid.SetRow(txt, currentRow); Grid.SetColumn(txt, 2);

            btn = new Button();
            btn.Name = "btnSelectAlarmSoundCritical";
            btn.Content = "...";
            btn.FontFamily = new FontFamily(LucidaFaxFont);
            btn.FontWeight = FontWeights.Normal;
            btn.Click += new RoutedEventHandler(btnSelectAlarmSoundCritical_Click);
            grid.Children.Add(btn);
            Grid.SetRow(btn, currentRow); Grid.SetColumn(btn, 4);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_ALARM_SOUND_FILE_WARNING;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            txt = new XamTextEditor();
            txt.Name = "txtAlarmSoundFileWarning";
            txt.IsReadOnly = true;
            txt.FontFamily = new FontFamily(LucidaFaxFont);
            txt.FontWeight = FontWeights.Normal;
            txt.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("AlarmSoundFileWarning"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            grid.Children.Add(txt);
            Grid.SetRow(txt, currentRow); Grid.SetColumn(txt, 2);

            btn = new Button();
            btn.Name = "btnSelectAlarmSoundWarning";
            btn.Content = "...";
            btn.FontFamily = new FontFamily(LucidaFaxFont);
            btn.FontWeight = FontWeights.Normal;
            btn.Click += new RoutedEventHandler(btnSelectAlarmSoundWarning_Click);
            grid.Children.Add(btn);
            Grid.SetRow(btn, currentRow); Grid.SetColumn(btn, 4);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_DISABLE_ALARM_SOUND;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            // Spans from column 2 across the remaining columns; binds to
            // Globals.DisableAlarmSound.
            chk = new CheckBox();
            chk.Name = "chkDisableAlarmSound";
            chk.FontFamily = new FontFamily(LucidaFaxFont);
            chk.FontWeight = FontWeights.Normal;
            chk.SetBinding(CheckBox.IsCheckedProperty, new Binding { Path = new PropertyPath("DisableAlarmSound"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            grid.Children.Add(chk);
            Grid.SetRow(chk, currentRow); Grid.SetColumn(chk, 2);
            Grid.SetColumnSpan(chk, 5);

            gb.Content = grid;

            // Other settings box in outer row 3, the star-sized row. Its grid repeats the alarm
            // layout, except that column 2 is star-sized.
            gb = new GroupBox();
            gb.Header = AOTResource.MODULE_EDITOR_GLOBALS_OTHERS_SETTINGS_TITLE;
            gb.FontFamily = new FontFamily("Lucida Fax");
            gb.FontWeight = FontWeights.Bold;
            gb.Foreground = new SolidColorBrush(Colors.White);
            gb_grid.Children.Add(gb);
            Grid.SetRow(gb, 3);
            Grid.SetColumn(gb, 0);

            grid = new Grid();

            for (int i = 1; i <= 6; i++)
            {
                rowDefinition = new RowDefinition();
                rowDefinition.Height = GridLength.Auto;
                grid.RowDefinitions.Add(rowDefinition);
                rowDefinition = new RowDefinition();
                rowDefinition.Height = new GridLength(2);
                grid.RowDefinitions.Add(rowDefinition);
                rowDefinition = new RowDefinition();
                rowDefinition.Height = GridLength.Auto;
            }
            grid.RowDefinitions.Add(rowDefinition);

            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.5, GridUnitType.Auto);
            columnDefinition.MinWidth = 250;
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(2);
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.5, GridUnitType.Star);
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(2);
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(1, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(2);
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(1, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(columnDefinition);

            currentRow = 2;

            // The four rows in this box each bind one check box two-way to a Globals property:
            // HighlightMouseOver, Tooltip, EditWindow and OpenFacePlate.
            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_MOUSE_OVER;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            chk = new CheckBox();
            chk.Name = "chkHighlightMouseOver";
            chk.FontFamily = new FontFamily(LucidaFaxFont);
            chk.FontWeight = FontWeights.Normal;
            chk.SetBinding(CheckBox.IsCheckedProperty, new Binding { Path = new PropertyPath("HighlightMouseOver"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            grid.Children.Add(chk);
            Grid.SetRow(chk, currentRow); Grid.SetColumn(chk, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_TOOLTIP;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            chk = new CheckBox();
            chk.Name = "chkTooltip";
            chk.FontFamily = new FontFamily(LucidaFaxFont);
            chk.FontWeight = FontWeights.Normal;
            chk.SetBinding(CheckBox.IsCheckedProperty, new Binding { Path = new PropertyPath("Tooltip"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            grid.Children.Add(chk);
            Grid.SetRow(chk, currentRow); Grid.SetColumn(chk, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_EDITWINDOW;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            chk = new CheckBox();
            chk.Name = "chkEditWindow";
            chk.FontFamily = new FontFamily(LucidaFaxFont);
            chk.FontWeight = FontWeights.Normal;
            chk.SetBinding(CheckBox.IsCheckedProperty, new Binding { Path = new PropertyPath("EditWindow"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            grid.Children.Add(chk);
            Grid.SetRow(chk, currentRow); Grid.SetColumn(chk, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_FACEPLATE;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            chk = new CheckBox();
            chk.Name = "chkOpenFacePlate";
            chk.FontFamily = new FontFamily(LucidaFaxFont);
            chk.FontWeight = FontWeights.Normal;
            chk.SetBinding(CheckBox.IsCheckedProperty, new Binding { Path = new PropertyPath("OpenFacePlate"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            grid.Children.Add(chk);
            Grid.SetRow(chk, currentRow); Grid.SetColumn(chk, 2);

            gb.Content = grid;

            // The outer grid goes inside a vertical ScrollViewer so the tall form scrolls rather
            // than being cut off; the scroll viewer becomes the tab's content.
            ScrollViewer scrollviewer = new ScrollViewer();
            scrollviewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            scrollviewer.Content = gb_grid;
            this.Content = scrollviewer;
        }
        /// <summary>
        /// Marks the project dirty when the user picks another simulator version. A null old value
        /// means the first selection, which is ignored. The comparison is by reference between the
        /// selected objects.
        /// </summary>
        private void PART_SimulatorVersion_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if ((e.OldValue!=null) && (e.OldValue != e.NewValue))
            {
                if (vm == null)
                {
                    vm = base.DataContext as IAOTViewModel;
                }

                if (vm != null)
                {
                    if (!vm.IsDirty)
                    {
                        vm.IsDirty = true;
                    }
                }

            }
        }
        /// <summary>
        /// Applies a connection type chosen in the combo. It stores the entry's name and type in
        /// Globals, shows or hides the OPC box, and refreshes the version list for the three
        /// simulator types. It may also close the open case and clear the case file, and for
        /// OPCServer it fills OPC defaults.
        /// </summary>
        private void PART_ConnectionTypes_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

            if (e.NewValue != null)
            {
                // The display name is stored before ConnectionType. If that assignment raises
                // PropertyChanged, Globals_PropertyChanged then matches the combo item by both
                // type and Display. This keeps apart driver entries that share
                // ConnectionTypes.External.
                Project.Globals.External_Module_Name = ((EnumDisplayHelper)e.NewValue).Display;
                this.Project.Globals.ConnectionType = (ConnectionTypes)((EnumDisplayHelper)e.NewValue).Value;

                // Only Hysys, ACM and AspenDynamics hide the OPC box; VMGSim, the fourth case-file
                // type, leaves it visible.
                if ((Project.Globals.ConnectionType == ConnectionTypes.Hysys)
                                || (Project.Globals.ConnectionType == ConnectionTypes.ACM)
                                || (Project.Globals.ConnectionType == ConnectionTypes.AspenDynamics)
                )
                {
                    OPCGroup.Visibility = Visibility.Collapsed;

                    // Reference comparison of the two items. Both come from ConnectionTypesList,
                    // so choosing a different row always gives a different object.
                    if (e.NewValue != e.OldValue)
                    {
                        List<string> ListVersions = Project.Globals.VersionNumberFromRegister;
                        List<string> ComboListOrig = PART_SimulatorVersion.ItemsSource as List<string>;
                        // The combo gets the registry list when exactly one of the two lists is
                        // null, or when every registry version is already in the combo list but
                        // the counts differ. For example, registry [A,B] against combo [A,B,C] is
                        // replaced and index 0 is selected. Registry [A,D] against combo [A,B] is
                        // kept as it is.
                        if(ComboListOrig == null && ListVersions != null || (ComboListOrig != null && ListVersions == null) || (ListVersions != null && ComboListOrig != null && ListVersions.All(ComboListOrig.Contains) && ListVersions.Count != ComboListOrig.Count))
                        {
                            PART_SimulatorVersion.ItemsSource = ListVersions;
                            PART_SimulatorVersion.SelectedIndex = 0;
                        }
                    }
                }
                else
                {
                    OPCGroup.Visibility = Visibility.Visible;
                }

                // The case is closed and the case file cleared in two situations. The first is a
                // real change of selection, where the old value is non-null and differs from the
                // new one. The second is any selection outside Hysys, Acm, Aspen_Plus_Dynamics and
                // VMGSim, including the first selection made when the page is built. A first
                // selection within those four keeps the loaded case file.
                if ((e.OldValue!=null) && (e.NewValue != e.OldValue)    // changes from opc to hysys or vice versa
                    || (Project.Globals.ConnectionType != ConnectionTypes.Hysys) && (Project.Globals.ConnectionType != ConnectionTypes.ACM) && (Project.Globals.ConnectionType != ConnectionTypes.AspenDynamics)
                        && (Project.Globals.ConnectionType != ConnectionTypes.VMGSim))
                {                                     // or set to opc or set to another connection

                    if (vm == null)
                    {
                        vm = base.DataContext as IAOTViewModel;
                    }
                    if (vm != null)
                    {
                        // CloseSimulatorCase is sent only when a view model is known. The case
                        // file is cleared through ProjectEditor afterwards in either case.
                        vm.RunCommand("CloseSimulatorCase", null);
                    }

                    ((ProjectEditor)Project).SetNewCaseFile(null);
                }

                // For the built-in OPC server, DA always gets the fixed server name. A UA address
                // is replaced only when it is empty or lacks the AOT/OpcUAServer path, so an
                // edited address that still contains that path is kept.
                if (Project.Globals.ConnectionType == ConnectionTypes.OPCServer)
                {
                    if (Project.Globals.OPCServerType == OPCServerTypes.OPCDA)
                    {
                        Project.Globals.OPCServerName = "Aspen.AOT.OPCDA.11";
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(Project.Globals.OPCUAServerAddress) || !Project.Globals.OPCUAServerAddress.Contains("AOT/OpcUAServer"))
                        {
                            Project.Globals.OPCUAServerAddress = "http://localhost:3438/AOT/OpcUAServer";
                        }
                    }
                }

                Project.Globals.External_Module_Name = ((EnumDisplayHelper)e.NewValue).Display;
            }
        }

        /// <summary>
        /// Click is raised by user clicks, not by the binding-driven IsChecked changes. The
        /// selection itself travels through the bindings; this handler only marks the project
        /// dirty.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (vm == null)
            {
                vm = base.DataContext as IAOTViewModel;
            }

             if (vm != null)
            {
                vm.IsDirty = true;
            }
        }

        /// <summary>
        /// Builds the OPC box and its grid, stores the box in OPCGroup and adds it to row 1 of the
        /// outer grid. Its initial visibility uses the same three simulator types as the connection
        /// type handler.
        /// </summary>
        private void SetGroupOPC(Grid gb_grid)
        {
            string LucidaFaxFont = "Segoe UI";

            OPCGroup = new GroupBox();
            OPCGroup.Header = AOTResource.MODULE_EDITOR_GLOBALS_OPC_SETTINGS_TITLE;
            OPCGroup.Foreground = new SolidColorBrush(Colors.White);
            OPCGroup.FontFamily = new FontFamily("Lucida Fax");
            OPCGroup.FontWeight = FontWeights.Bold;
            if (Project.Globals.ConnectionType == ConnectionTypes.Hysys || (Project.Globals.ConnectionType == ConnectionTypes.AspenDynamics || Project.Globals.ConnectionType == ConnectionTypes.ACM))
            {
                OPCGroup.Visibility = Visibility.Collapsed;
            }
            else
            {
                OPCGroup.Visibility = Visibility.Visible;
            }

            gb_grid.Children.Add(OPCGroup);
            Grid.SetRow(OPCGroup,1);
            Grid.SetColumn(OPCGroup, 0);

            // One Auto row is created up front. Ten passes add the pending Auto row and a 2-pixel
            // spacer and create the next Auto row, and the last one is added after the loop: 21
            // rows. Content uses even rows 2 through 20.
            Grid grid = new Grid();

            RowDefinition rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            for (int i = 1; i <= 10; i++)
            {
                grid.RowDefinitions.Add(rowDefinition);
                rowDefinition = new RowDefinition();
                rowDefinition.Height = new GridLength(2);
                grid.RowDefinitions.Add(rowDefinition);
                rowDefinition = new RowDefinition();
                rowDefinition.Height = GridLength.Auto;
            }
            grid.RowDefinitions.Add(rowDefinition);

            ColumnDefinition columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.5, GridUnitType.Auto);
            columnDefinition.MinWidth = 250;
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(2);
            grid.ColumnDefinitions.Add(columnDefinition);
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.5, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(columnDefinition);

            // Shared minimum width for the combo and every text box in this box, so the editors
            // line up.
            double cboWith = 233;

            int currentRow = 2;
            Label lbl;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_OPC_SERVER_TYPE;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            // The initial item is matched to Globals.OPCServerType. The handler then keeps Globals
            // and the DA/UA flags in step with later picks.
            PART_OpcServerTypes = new XamComboEditor();
            PART_OpcServerTypes.Name = "cboOpcServerTypes";
            PART_OpcServerTypes.ItemsSource = OPCServerTypesList;
            PART_OpcServerTypes.DisplayMemberPath = "Display";
            PART_OpcServerTypes.FontFamily = new FontFamily(LucidaFaxFont);
            PART_OpcServerTypes.FontWeight = FontWeights.Normal;
            PART_OpcServerTypes.MinWidth = cboWith;
            PART_OpcServerTypes.SelectedItem = OPCServerTypesList.FirstOrDefault(i => (OPCServerTypes)i.Value == Project.Globals.OPCServerType);
            PART_OpcServerTypes.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(PART_OpcServerTypes_SelectedItemChanged);

            grid.Children.Add(PART_OpcServerTypes);
            Grid.SetRow(PART_OpcServerTypes, currentRow); Grid.SetColumn(PART_OpcServerTypes, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_OPC_UASERVER_ADDRESS;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsOPCUAConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            // The UA address and the DA server name both sit in row 4, column 2; their visibility
            // flags decide which one shows. Both use OPCServerName_EditModeEnded to mark the
            // project dirty.
            XamTextEditor txt2 = new XamTextEditor();
            txt2.Name = "txtOPCUAServerAddress";
            txt2.FontFamily = new FontFamily(LucidaFaxFont);
            txt2.FontWeight = FontWeights.Normal;
            txt2.MinWidth = cboWith;
            txt2.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsOPCUAConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            txt2.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("OPCUAServerAddress"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            txt2.EditModeEnded += new EventHandler<EditModeEndedEventArgs>(OPCServerName_EditModeEnded);
            txt2.IsReadOnly = false;
            grid.Children.Add(txt2);
            Grid.SetRow(txt2, currentRow); Grid.SetColumn(txt2, 2);

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_OPC_SERVER_NAME;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsOPCDAConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            txt2 = new XamTextEditor();
            txt2.Name = "txtOPCServerName";
            txt2.FontFamily = new FontFamily(LucidaFaxFont);
            txt2.FontWeight = FontWeights.Normal;
            txt2.MinWidth = cboWith;
            txt2.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsOPCDAConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            txt2.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("OPCServerName"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            txt2.EditModeEnded += new EventHandler<EditModeEndedEventArgs>(OPCServerName_EditModeEnded);
            txt2.IsReadOnly = false;
            grid.Children.Add(txt2);
            Grid.SetRow(txt2, currentRow); Grid.SetColumn(txt2, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_OPC_IP_ADDRESS;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsOPCDAConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            XamTextEditor txt = new XamTextEditor();
            txt.Name = "txtOPCIPAddress";
            txt.FontFamily = new FontFamily(LucidaFaxFont);
            txt.FontWeight = FontWeights.Normal;
            txt.MinWidth = cboWith;
            txt.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("OPCIPAddress"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            txt.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsOPCDAConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(txt);
            Grid.SetRow(txt, currentRow); Grid.SetColumn(txt, 2);

            currentRow = currentRow + 2;

            // Host name and port for ConnectionTypes.ABB, in rows 8 and 10. The External pair in
            // rows 12 and 14 binds to the same two Globals properties.
            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_HOST_NAME;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsABBConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            txt = new XamTextEditor();
            txt.Name = "txtHostName";
            txt.FontFamily = new FontFamily(LucidaFaxFont);
            txt.FontWeight = FontWeights.Normal;
            txt.MinWidth = cboWith;
            txt.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("HostName"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            txt.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsABBConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(txt);
            Grid.SetRow(txt, currentRow); Grid.SetColumn(txt, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_HOST_PORT;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsABBConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            txt = new XamTextEditor();
            txt.Name = "txtHostPort";
            txt.FontFamily = new FontFamily(LucidaFaxFont);
            txt.FontWeight = FontWeights.Normal;
            txt.MinWidth = cboWith;
            txt.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("HostPort"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            txt.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsABBConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(txt);
            Grid.SetRow(txt, currentRow); Grid.SetColumn(txt, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_HOST_NAME;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsExternalConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            txt = new XamTextEditor();
            txt.Name = "extHostName";
            txt.FontFamily = new FontFamily(LucidaFaxFont);
            txt.FontWeight = FontWeights.Normal;
            txt.MinWidth = cboWith;
            txt.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("HostName"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            txt.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsExternalConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(txt);
            Grid.SetRow(txt, currentRow); Grid.SetColumn(txt, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_HOST_PORT;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsExternalConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            txt = new XamTextEditor();
            txt.Name = "extHostPort";
            txt.FontFamily = new FontFamily(LucidaFaxFont);
            txt.FontWeight = FontWeights.Normal;
            txt.MinWidth = cboWith;
            txt.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("HostPort"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            txt.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsExternalConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(txt);
            Grid.SetRow(txt, currentRow); Grid.SetColumn(txt, 2);

            currentRow = currentRow + 2;

            // The group, group rate and snapshot ID rows are DA-only, shown while
            // IsOPCDAConnection is true.
            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_OPC_GROUP;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsOPCDAConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            txt = new XamTextEditor();
            txt.Name = "txtOPCGroup";
            txt.FontFamily = new FontFamily(LucidaFaxFont);
            txt.FontWeight = FontWeights.Normal;
            txt.MinWidth = cboWith;
            txt.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("OPCGroup"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            txt.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsOPCDAConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(txt);
            Grid.SetRow(txt, currentRow); Grid.SetColumn(txt, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_OPC_GROUP_RATE;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsOPCDAConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            txt = new XamTextEditor();
            txt.Name = "txtOPCGroupRate";
            txt.FontFamily = new FontFamily(LucidaFaxFont);
            txt.FontWeight = FontWeights.Normal;
            txt.MinWidth = cboWith;
            txt.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("OPCGroupRate"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            txt.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsOPCDAConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(txt);
            Grid.SetRow(txt, currentRow); Grid.SetColumn(txt, 2);

            currentRow = currentRow + 2;

            lbl = new Label();
            lbl.VerticalAlignment = VerticalAlignment.Center;
            lbl.Content = AOTResource.MODULE_EDITOR_GLOBALS_OPC_SNAPSHOT_ID;
            lbl.FontFamily = new FontFamily(LucidaFaxFont);
            lbl.FontWeight = FontWeights.Normal;
            lbl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsOPCDAConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(lbl);
            Grid.SetRow(lbl, currentRow); Grid.SetColumn(lbl, 0);

            txt = new XamTextEditor();
            txt.Name = "txtOPCSnapshotID";
            txt.FontFamily = new FontFamily(LucidaFaxFont);
            txt.FontWeight = FontWeights.Normal;
            txt.MinWidth = cboWith;
            txt.SetBinding(XamTextEditor.TextProperty, new Binding { Path = new PropertyPath("OPCSnapshotID"), Source = Project.Globals, Mode = BindingMode.TwoWay });
            txt.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsOPCDAConnection"), Source = this, Mode = BindingMode.OneWay, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            grid.Children.Add(txt);
            Grid.SetRow(txt, currentRow); Grid.SetColumn(txt, 2);

            currentRow = currentRow + 2;

            OPCGroup.Content = grid;
        }

        /// <summary>
        /// Marks the project dirty when editing of the DA server name or UA address ends.
        /// Globals_PropertyChanged skips both property names, so these edits reach IsDirty only
        /// through this handler. Nothing is marked when Value equals OriginalValue under the object
        /// == test.
        /// </summary>
        private void OPCServerName_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (vm == null)
            {
                vm = base.DataContext as IAOTViewModel;
            }
            
            ValueEditor txt = (ValueEditor)e.Source;
            if (txt.OriginalValue == txt.Value)
            {
                return;
            }

            if (vm != null)
            {
                vm.IsDirty = true;
            }
        }

        /// <summary>
        /// Stores the chosen server type and recomputes both flags. It then fills the newly
        /// relevant field if it is empty: the fixed server name for DA, or the local address for
        /// UA. Unlike the connection type handler, it never replaces a non-empty value. The default
        /// checks run even when the new value is null, using the existing flags.
        /// </summary>
        private void PART_OpcServerTypes_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue != null)
            {
                this.Project.Globals.OPCServerType = (OPCServerTypes)((EnumDisplayHelper)e.NewValue).Value;

                this.IsOPCDAConnection = (Project.Globals.OPCServerType == OPCServerTypes.OPCDA);
                this.IsOPCUAConnection = (Project.Globals.OPCServerType == OPCServerTypes.OPCUA);
            }

            if ((IsOPCDAConnection) && (string.IsNullOrEmpty(Project.Globals.OPCServerName)))
            {
                Project.Globals.OPCServerName = "Aspen.AOT.OPCDA.11";
            }
            if ((IsOPCUAConnection) && (string.IsNullOrEmpty(Project.Globals.OPCUAServerAddress)))
            {
                Project.Globals.OPCUAServerAddress = "http://localhost:3438/AOT/OpcUAServer";
            }
        }

        /// <summary>
        /// Only existing .wav files can be chosen, starting in the projects folder. ShowDialog
        /// returns a nullable bool, and only true (confirmed) passes the check, so a cancel leaves
        /// the setting as it was.
        /// </summary>
        private void btnSelectAlarmSoundCritical_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.CheckFileExists = true;
            dlg.InitialDirectory = ApplicationSessionInformation.ProjectsPath;
            dlg.Filter = "WAV files (*.wav)|*.wav";

            bool? result = dlg.ShowDialog();
            // The confirmed path goes to ProjectEditor.SetNewAlarmFileCritical rather than
            // straight into Globals.
            if (result.HasValue ? result.GetValueOrDefault() : false)
            {
                ((ProjectEditor)Project).SetNewAlarmFileCritical(dlg.FileName);
            }
        }
        /// <summary>
        /// Same dialog rules as the critical sound; a confirmed path goes to
        /// ProjectEditor.SetNewAlarmFileWarning.
        /// </summary>
        private void btnSelectAlarmSoundWarning_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.CheckFileExists = true;
            dlg.InitialDirectory = ApplicationSessionInformation.ProjectsPath;
            dlg.Filter = "WAV files (*.wav)|*.wav";

            bool? result = dlg.ShowDialog();
            if (result.HasValue ? result.GetValueOrDefault() : false)
            {
                ((ProjectEditor)Project).SetNewAlarmFileWarning(dlg.FileName);
            }
        }

        /// <summary>
        /// Opens the current case in the simulator. An empty CaseName shows a warning and stops.
        /// Otherwise the '...' button is disabled, the view model is looked up, and
        /// OpenSimulatorCase starts the background open. The project is marked dirty at once,
        /// before the open finishes.
        /// </summary>
        private void bthEditCase_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Project.Globals.CaseName))
            {
                MessageBox.Show(AOTResource.MESSAGE_MODULE_EDITOR_GLOBALS_SELECT_CASE_NAME, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (Project != null)
            {
                IsEnabledSelCaseButton = false;

                if (vm == null)
                {
                    vm = base.DataContext as IAOTViewModel;
                }

                OpenSimulatorCase();

                if (vm != null)
                {
                    vm.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Starts a BackgroundWorker from the UI thread. Because of that, RunWorkerCompleted is
        /// raised back on the UI thread, where the dependency property IsEnabledSelCaseButton can
        /// be set.
        /// </summary>
        void OpenSimulatorCase()
        {
            _tempProjectForNewThread = Project;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += OpenCaseDoWork;
            worker.RunWorkerCompleted += OpenCaseRunWorkerCompleted;
            worker.RunWorkerAsync();
        }


        /// <summary>
        /// Runs the OpenSimulatorCase command off the UI thread with the captured project as
        /// parameter. It relies on vm having been set by the click handler. The command reports
        /// success in gp.Result, and anything that is not a bool counts as failure: Result true
        /// gives e.Result true, while Result null gives false.
        /// </summary>
        private void OpenCaseDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                CommandGeneralParameter gp = new CommandGeneralParameter();
                gp.Parameter = _tempProjectForNewThread;
                vm.RunCommand("OpenSimulatorCase", gp);
                
                Nullable<bool> resultCommand = gp.Result as Nullable<bool>;
                if (resultCommand.HasValue)
                {
                    e.Result = resultCommand.Value;
                }
                else
                {
                    e.Result = false;
                }
            }
            catch
            {
                // When the command throws, e.Result is set to false. The completion handler then
                // skips the visibility step and its finally block re-enables the button.
                e.Result = false;
            }
        }

        /// <summary>
        /// Only a true result makes the simulator visible, through MakeSimulatorVisible with
        /// parameter true. The finally block turns the '...' button back on whether the command
        /// succeeded, returned false or threw.
        /// </summary>
        private void OpenCaseRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if ((e.Result is Boolean) && ((Boolean)e.Result == true))
                {
                    CommandGeneralParameter gp = new CommandGeneralParameter();
                    gp.Parameter = true;
                    vm.RunCommand("MakeSimulatorVisible", gp);
                }
            }
            finally
            {
                IsEnabledSelCaseButton = true;
            }
        }

        /// <summary>
        /// CheckFileExists is false, so a file name that does not exist yet is accepted. The filter
        /// follows the current connection type (.hsc, .dynf, .acmf or .vmg), with all files for any
        /// other type. A confirmed choice goes to ProjectEditor.SetNewCaseFile. The project is
        /// marked dirty here because Globals_PropertyChanged skips CaseName and CasePath.
        /// </summary>
        private void bthSelectCaseFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
     
            dlg.CheckFileExists = false;
            dlg.InitialDirectory = ApplicationSessionInformation.ProjectsPath;
            switch (Project.Globals.ConnectionType)
            {
                case ConnectionTypes.Hysys:
                    dlg.Filter = "Hysys files (*.hsc)|*.hsc";
                    break;
                case ConnectionTypes.AspenDynamics:
                    dlg.Filter = "Aspen Plus Dynamics (*.dynf)|*.dynf";
                    break;
                case ConnectionTypes.ACM:
                    dlg.Filter = "ACM files (*.acmf)|*.acmf";
                    break;
                case ConnectionTypes.VMGSim:
                    dlg.Filter = "VMGSim files (*.vmg)|*.vmg";
                    break;
                default:
                    dlg.Filter = "All files (*.*)|*.*";
                    break;
            }

            bool? result = dlg.ShowDialog();
            if (result.HasValue ? result.GetValueOrDefault() : false)
            {
                ((ProjectEditor)Project).SetNewCaseFile(dlg.FileName);
                
                if (vm == null)
                {
                    vm = base.DataContext as IAOTViewModel;
                }

                if (vm != null)
                {
                    vm.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Keeps the page in step with Globals. A ConnectionType change recomputes every flag,
        /// reselects the combo item and adds or removes the parent's stream tab. An OPCServerType
        /// change reselects the OPC type combo. Then, for any property, the view model is marked
        /// dirty unless it already is or the name is one of five skipped ones.
        /// </summary>
        private void Globals_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ConnectionType")
            {
                this.IsHysysConnection = (this.Project.Globals.ConnectionType == ConnectionTypes.Hysys);
                this.IsAspenConnection = (Project.Globals.ConnectionType == ConnectionTypes.Hysys || Project.Globals.ConnectionType == ConnectionTypes.AspenDynamics
                                                || Project.Globals.ConnectionType == ConnectionTypes.ACM || Project.Globals.ConnectionType == ConnectionTypes.VMGSim);

                // With no stored module name the item is found by type alone; otherwise by type
                // and Display, so the right driver entry is chosen among several External ones. If
                // nothing matches, FirstOrDefault gives null and SelectedItem is set to null.
                if (String.IsNullOrEmpty(Project.Globals.External_Module_Name))
                {
                    PART_ConnectionTypes.SelectedItem = ConnectionTypesList.FirstOrDefault(i => (ConnectionTypes)i.Value == Project.Globals.ConnectionType);
                }
                else
                {
                    PART_ConnectionTypes.SelectedItem = ConnectionTypesList.FirstOrDefault(i => (ConnectionTypes)i.Value == Project.Globals.ConnectionType && i.Display == Project.Globals.External_Module_Name);
                }

                // This list includes External, so driver connections also get their DA/UA flags
                // refreshed here.
                this.IsOPCConnection = (Project.Globals.ConnectionType == ConnectionTypes.OPC
                                            || Project.Globals.ConnectionType == ConnectionTypes.OPCServer
                                            || Project.Globals.ConnectionType == ConnectionTypes.ABB
                                            || Project.Globals.ConnectionType == ConnectionTypes.JSSim
                                            || Project.Globals.ConnectionType == ConnectionTypes.Simit
                                            || Project.Globals.ConnectionType == ConnectionTypes.PCXSim
                                            || Project.Globals.ConnectionType == ConnectionTypes.External
                                            || Project.Globals.ConnectionType == ConnectionTypes.VMGSim);

                if (this.IsOPCConnection)
                {
                    this.IsOPCDAConnection = (Project.Globals.OPCServerType == OPCServerTypes.OPCDA);
                    this.IsOPCUAConnection = (Project.Globals.OPCServerType == OPCServerTypes.OPCUA);
                }

                this.IsABBConnection = (Project.Globals.ConnectionType == ConnectionTypes.ABB);
                this.IsSimitConnection = Project.Globals.ConnectionType == ConnectionTypes.Simit;
                this.IsExternalConnection = Project.Globals.ConnectionType == ConnectionTypes.External;
                this.IsDeltaVConnection = Project.Globals.ConnectionType == ConnectionTypes.DeltaV;


                // The stream tab step is skipped when Parent is not an ISEditorTab. For any type
                // other than Hysys, the parent's NewStreamTab is removed if present. For Hysys it
                // is created on first need from the project and the parent's Screens, then
                // inserted at index 1, the second position.
                ISEditorTab parentTab = this.Parent as ISEditorTab;
                if (parentTab != null)
                {
                    if(!IsHysysConnection)
                    {
                        if (parentTab.Items.Contains(parentTab.NewStreamTab))
                        {
                            parentTab.Items.Remove(parentTab.NewStreamTab);
                        }
                    }
                    else
                    {
                        if (parentTab.NewStreamTab == null)
                        {
                            parentTab.NewStreamTab = new ISEditorTabItemStreams(this.Project, parentTab.Screens);
                        }

                        if (!parentTab.Items.Contains(parentTab.NewStreamTab))
                        {
                            parentTab.Items.Insert(1, parentTab.NewStreamTab);
                        }
                    }
                }
            }
            else if (e.PropertyName == "OPCServerType")
            {
                // Resyncs the OPC type combo when OPCServerType changes outside it, for example
                // from another view; this branch does not recompute the DA/UA flags.
                PART_OpcServerTypes.SelectedItem = OPCServerTypesList.FirstOrDefault(i => (OPCServerTypes)i.Value == Project.Globals.OPCServerType);
            }
            if (vm == null)
            {
                vm = base.DataContext as IAOTViewModel;
            }

            // Runs for every property name, including ConnectionType and OPCServerType, after the
            // branches above, and only when the project is not yet dirty.
            if (vm != null && !vm.IsDirty)
            {
                // These five names are skipped because the paths that set them mark dirty
                // themselves when the user acts: the case dialog, the version combo and the OPC
                // editors. Programmatic updates, such as the initial version pick or filled
                // defaults, therefore leave the project clean.
                if (e.PropertyName == "CaseName"
                    || e.PropertyName == "OPCServerName"
                    || e.PropertyName == "CasePath"
                    || e.PropertyName == "HysysVersion"
                    || e.PropertyName == "OPCUAServerAddress")
                {
                    return;
                }

                vm.IsDirty = true;
            }
        }

        /// <summary>
        /// Fixed display order for the connection combo: Hysys, ACM and AspenDynamics first, then
        /// the OPC and other simulator types, with VMGSim last. That makes eleven entries, and
        /// External is not among them.
        /// </summary>
        private ObservableCollection<ConnectionTypes> MoveAspenPruductstoTop()
        {
            ObservableCollection<ConnectionTypes> ConnectionTypesOrder = new ObservableCollection<ConnectionTypes>();


            ConnectionTypesOrder.Add(ConnectionTypes.Hysys);
            ConnectionTypesOrder.Add(ConnectionTypes.ACM);
            ConnectionTypesOrder.Add(ConnectionTypes.AspenDynamics);

            ConnectionTypesOrder.Add(ConnectionTypes.OPC);
            ConnectionTypesOrder.Add(ConnectionTypes.OPCServer);
            ConnectionTypesOrder.Add(ConnectionTypes.PCXSim);
            ConnectionTypesOrder.Add(ConnectionTypes.JSSim);
            ConnectionTypesOrder.Add(ConnectionTypes.Simit);
            ConnectionTypesOrder.Add(ConnectionTypes.ABB);
            ConnectionTypesOrder.Add(ConnectionTypes.DeltaV);
            ConnectionTypesOrder.Add(ConnectionTypes.VMGSim);

            return ConnectionTypesOrder;
        }
        /// <summary>
        /// Collects connection entries from driver assemblies in the additionaldrivers folder under
        /// MainAppPath. If the folder is missing, an empty collection is returned, so the caller
        /// always gets a list.
        /// </summary>
        private ObservableCollection<EnumDisplayHelper> GetExtCommunicationList()
        {
            ObservableCollection<EnumDisplayHelper> DisplayHelpers = new ObservableCollection<EnumDisplayHelper>();

            // The folder name is appended directly to MainAppPath; no separator is added here.
            string currDirectory = ApplicationSessionInformation.MainAppPath + "additionaldrivers";

            if (!System.IO.Directory.Exists(currDirectory))
            {
                return DisplayHelpers;
            }

            string[] baseFiles = System.IO.Directory.GetFiles(currDirectory);

            foreach (string file in baseFiles)
            {
                // The extension test is an exact, case-sensitive string match, so only files
                // ending in lowercase .dll are loaded.
                if (new FileInfo(file).Extension != ".dll")
                    continue;

                // Load the assembly file
                Assembly asm;
                Type[] exportedTypes;
                // A file that fails to load, or whose exported types can't be listed, is skipped
                // while the remaining files are still scanned.
                try
                {
                    asm = Assembly.LoadFile(file);
                    exportedTypes = asm.GetExportedTypes();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (var t in exportedTypes)
                {
                    try
                    {
                        // Each exported type is created through its parameterless constructor and
                        // asked for GetConnectionType through dynamic dispatch. A type that can't
                        // be created or lacks that method throws and is skipped, so one assembly
                        // can add several entries or none. For example, a DLL exporting a driver
                        // class and a helper class adds one entry if only the driver has
                        // GetConnectionType.
                        dynamic drvr = System.Activator.CreateInstance(t);

                        if (drvr == null)
                            continue;

                        string displayName = drvr.GetConnectionType();
                        // Every driver entry uses ConnectionTypes.External as its value, and
                        // Display is the only thing that tells driver entries apart.
                        DisplayHelpers.Add(new EnumDisplayHelper(displayName, ConnectionTypes.External));
                    }
                    catch(Exception e)
                    {
                        string m = e.Message;
                    }
                }
            }

            return DisplayHelpers;
        }
    }
}
