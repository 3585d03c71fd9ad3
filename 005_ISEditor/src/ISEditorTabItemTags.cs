/*
 * Builds the editor tab for a project's tags: a toolbar with add, delete-all and data-table import
 * buttons above an Infragistics data grid bound one-way to Project.Tags. Handlers on the tag
 * collection mark the view model dirty and flag new unnamed tags, while grid handlers commit check
 * box edits at once and add export and import entries to the grid's context menu the first time it
 * opens. Those menu entries raise static routed commands that class command bindings send to
 * static handlers, which call ExportToCSV (a UTF-16 file of header text plus record text) or
 * ImportFromCSV (reads such a file, drops header lines, hands the rest to the grid helper, then
 * validates). ToCSV writes tags as comma-separated lines, and FromCSV reads tab- or
 * comma-separated rows back into tags inside one BeginUpdate/EndUpdate batch, matching rows to
 * tags by ID or by name and variable.
 */
using Infragistics.Windows.DataPresenter.Events;
using IS.Controls;
using Images = IS.Controls.Images;
using IS.Core;
using IS.Helper;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using System.IO;
using System.ComponentModel;
using Infragistics.Windows.Controls;
using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.AspenOperatorTraining.Infrastructure;

namespace IS.Editor
{
    public class ISEditorTabItemTags : ISEditorTabItemBase, INotifyPropertyChanged 
    {
        /// <summary>
        /// The one grid that Init creates. The command handlers and OnApplyTemplate read it through
        /// the instance, so Init must have set it before they run.
        /// </summary>
        private ISXamDataGrid xdg;

        #region export _import
        /// <summary>
        /// Static, so every tab instance shares the same two commands. The class bindings
        /// registered in Init connect them to the static handlers below.
        /// </summary>
        public static RoutedCommand ExportCommand = new RoutedCommand();
        public static RoutedCommand ImportCommand = new RoutedCommand();
        /// <summary>
        /// The sender is the tab instance the class binding fired on, because the menu items target
        /// the grid and the command bubbles up to this tab. The file is written only if the user
        /// confirms the dialog. Mode 0 is passed through to the grid helper unchanged.
        /// </summary>
        protected static void ExportCommand_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            ISEditorTabItemTags tc = sender as ISEditorTabItemTags;
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.CheckFileExists = false;
            dialog.FileName = "TAGS";
            dialog.Filter = "CSV files (*.csv) | *.csv";
            dialog.InitialDirectory = ApplicationSessionInformation.ProjectsPath;
            if (dialog.ShowDialog()==true)
            {
                if (tc.ExportToCSV(dialog.FileName,0))
                {
                    MessageBox.Show(AOTResource.MODULE_EDITOR_MESSAGES_EXPORT_TAGS_SUCCESS, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
        /// <summary>
        /// Export is enabled only while the grid reports IsReady.
        /// </summary>
        protected static void ExportCommand_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            ISEditorTabItemTags tc = sender as ISEditorTabItemTags;
            e.CanExecute = tc.xdg.IsReady;
        }

        protected static void ImportCommand_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            ISEditorTabItemTags tc = sender as ISEditorTabItemTags;
            tc.ImportFromCSV();
        }
        /// <summary>
        /// Import is always enabled. The file dialog and the existence check run later, inside
        /// ImportFromCSV.
        /// </summary>
        protected static void ImportCommand_CanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChange(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        /// <summary>
        /// Set once the export and import items have been added to the grid's default context menu,
        /// so later openings do not add them again.
        /// </summary>
        private bool _HasAddCSVMneu=false;

        /// <summary>
        /// The base constructor runs first and stores the project. Init depends on that, because it
        /// reads Project.Tags directly.
        /// </summary>
        public ISEditorTabItemTags(Project project) : base(project)
        {
            Init();
            this.SetValue(AOTHelpProvider.HelpIdProperty, "1");
        }
        /// <summary>
        /// Builds all UI in code. Any exception is caught and written out, so a failure partway
        /// through leaves a partly built tab and does not stop construction.
        /// </summary>
        private void Init()
        {
            try
            {
                this.Header =AOTResource.MODULE_EDITOR_TAGS_TITLE;
                IsCloseButtonVisible = false;
                this.CanRename = false;
                Grid grid = new Grid();
                // Three rows: an auto-sized toolbar row, a fixed 5-pixel spacer, and a final row
                // whose default star height gives the grid all the remaining space.
                RowDefinition rd = new RowDefinition();
                rd.Height = GridLength.Auto;
                grid.RowDefinitions.Add(rd);
                rd = new RowDefinition();
                rd.Height = new GridLength(5);
                grid.RowDefinitions.Add(rd);
                rd = new RowDefinition();
                grid.RowDefinitions.Add(rd);

                ColumnDefinition cd = new ColumnDefinition();
                grid.ColumnDefinitions.Add(cd);

                StackPanel stackPanel = new StackPanel();
                stackPanel.Orientation = Orientation.Horizontal;
                grid.Children.Add(stackPanel);
                Grid.SetRow(stackPanel, 0);

                //Add new tag
                {
                    StackPanel sp = new StackPanel() { Orientation = Orientation.Horizontal };
                    sp.Children.Add(new Images.Add() { Height = 15 });
                    sp.Children.Add(new Label() { Content = AOTResource.MODULE_EDITOR_TAGS_ADD_NEW_TAG, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center });
                    Button btnAddtag = new Button()
                    {
                        Name = "btnAddTag",
                        Content = sp,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        MinHeight = 24,
                    };
                    btnAddtag.Click += btnAddTag_Click;
                    stackPanel.Children.Add(btnAddtag);
                }

                //Delete all tag
                {
                    StackPanel sp = new StackPanel() { Orientation = Orientation.Horizontal };
                    sp.Children.Add(new Images.Delete() { Height = 15 });
                    sp.Children.Add(new Label() { Content = AOTResource.MODULE_EDITOR_TAGS_DELETE_ALL_TAGS, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center });
                    Button btnDeleteAllTags = new Button()
                    {
                        Name = "btnDeleteAllTags",
                        Content = sp,
                        Margin = new Thickness(10, 0, 0, 0),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        MinHeight = 24,
                    };
                    btnDeleteAllTags.Click += btnDeleteAllTags_Click;
                    stackPanel.Children.Add(btnDeleteAllTags);
                }

                //Import Data Table
                {
                    StackPanel sp = new StackPanel() { Orientation = Orientation.Horizontal };
                    sp.Children.Add(new Label() { Content = AOTResource.MODULE_EDITOR_TAGS_IMPORT_DATATABLES, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center });
                    Button btnImportDatatables = new Button()
                    {
                        Name = "btnImportDatatables",
                        Content = sp,
                        Margin = new Thickness(10, 0, 0, 0),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                        MinHeight = 24,
                    };

                    //Binding converter
                    {
                        // The button's visibility follows Project.Globals.ConnectionType through
                        // the converter. The binding source is this tab, so the path starts at its
                        // Project property.
                        Binding binding = new Binding();
                        binding.Path = new PropertyPath("Project.Globals.ConnectionType");
                        binding.Source = this;
                        binding.Converter = new ImportDTVisibilityConverter();

                        BindingOperations.SetBinding(btnImportDatatables, Button.VisibilityProperty, binding);
                    }

                    btnImportDatatables.Click += btnImportDatatables_Click;
                    stackPanel.Children.Add(btnImportDatatables);
                }

                // The grid is created with no columns of its own. The layout from
                // CreateFieldLayout supplies every field, and a new-record row is shown at the
                // bottom.
                this.xdg = new IS.Controls.ISXamDataGrid(ISXamDataGrid.ItemType.Tag, typeof(TagEditor).ToString(), null);
                var fl = CreateFieldLayout();
                this.xdg.FieldLayouts.Add(fl);
                this.xdg.FieldLayoutSettings.AllowAddNew = true;
                this.xdg.FieldLayoutSettings.AddNewRecordLocation = AddNewRecordLocation.OnBottom;
                // One-way binding: the grid shows and edits the items of Project.Tags, but this
                // binding never assigns the property back.
                this.xdg.SetBinding(XamDataGrid.DataSourceProperty, new Binding() { Path = new PropertyPath("Project.Tags"), Source = this, Mode = BindingMode.OneWay });
                // These subscriptions use the Project.Tags instance that exists at Init. A Tags
                // collection replaced later would not be hooked by this code.
                Project.Tags.CollectionChanged += Tags_CollectionChanged;
                Project.Tags.PropertyChanged += Tags_PropertyChanged;
                this.xdg.ContextMenuOpening += Xdg_ContextMenuOpening;
                this.xdg.CellChanged += Xdg_CellChanged;
                grid.Children.Add(xdg);
                Grid.SetRow(xdg, 2);

                Content = grid;

                // Class bindings apply to every ISEditorTabItemTags instance, and each handler
                // receives the instance as sender. Init repeats this registration for each new
                // tab.
                CommandManager.RegisterClassCommandBinding(typeof(ISEditorTabItemTags), new CommandBinding(ExportCommand, new ExecutedRoutedEventHandler(ExportCommand_Executed), new CanExecuteRoutedEventHandler(ExportCommand_CanExecute)));
                CommandManager.RegisterClassCommandBinding(typeof(ISEditorTabItemTags), new CommandBinding(ImportCommand, new ExecutedRoutedEventHandler(ImportCommand_Executed), new CanExecuteRoutedEventHandler(ImportCommand_CanExecute)));
            }
            catch (Exception e)
            {
                Injection.WriteLine(e);
            }
        }

        /// <summary>
        /// Any property change reported by the tag collection marks the view model dirty. Nothing
        /// happens when the DataContext is not an IAOTViewModel.
        /// </summary>
        private void Tags_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IAOTViewModel vm = DataContext as IAOTViewModel;
            if (vm != null)
            {
                vm.IsDirty = true;
            }
        }

        private void Xdg_CellChanged(object sender, CellChangedEventArgs e)
        {
            //Finish checkbox cell edit immediately
            if(e.Cell.Field is CheckBoxField)
            {
                // Ending edit mode commits the toggled value to the bound tag right away, instead
                // of waiting for focus to leave the cell.
                xdg.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            }
        }

        /// <summary>
        /// Only Add notifications hook per-tag change events. Every action, including the Reset
        /// that Clear raises from "delete all", marks the view model dirty.
        /// </summary>
        private void Tags_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                    {
                        var tag = item as Tag;
                        if (tag != null)
                        {
                            // Tags that arrive through an Add notification after Init are hooked
                            // here, so their edits reach Tag_PropertyChanged.
                            tag.PropertyChanged += Tag_PropertyChanged;

                            // A new tag with an empty or null name is flagged as an error at once,
                            // such as the blank row added by the Add button.
                            if(string.IsNullOrEmpty(tag.Name))
                            {
                                tag.HasError = true;
                            }
                        }
                    }
                }
            }

            IAOTViewModel vm = DataContext as IAOTViewModel;
            if (vm != null)
            {
                vm.IsDirty = true;
            }
        }

        /// <summary>
        /// Passes the changed tag and the property name on to the collection's PropertyHasChanged.
        /// Senders that are not Tag objects are ignored.
        /// </summary>
        private void Tag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var tag = sender as Tag;

            if (tag == null)
            {
                return;
            }

            Project.Tags.PropertyHasChanged(tag, e.PropertyName);
        }

        /// <summary>
        /// Adds a separator, an export item and an import item to the grid's default menu on the
        /// first opening where that menu exists.
        /// </summary>
        private void Xdg_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (_HasAddCSVMneu == true)
            {
                return;
            }
            // The flag is set only inside this branch. If the default menu is still null, a later
            // opening tries again.
            if(xdg.DefaultContextMenu != null)
            {
                xdg.DefaultContextMenu.Items.Add(new Separator());

                {
                    MenuItem mi = new MenuItem();
                    mi.Header = AOTResource.MENU_EDITOR_TAGS_EXPORT;
                    mi.ToolTip = AOTResource.MENU_EDITOR_TAGS_EXPORT_DESCRIPTION;
                    mi.Command = ExportCommand;
                    // Targeting the grid makes the command route start at the grid and bubble up
                    // to this tab, where the class binding handles it.
                    mi.CommandTarget = xdg;
                    xdg.DefaultContextMenu.Items.Add(mi);
                }

                {
                    MenuItem mi = new MenuItem();
                    mi.Header = AOTResource.MENU_EDITOR_TAGS_IMPORT;
                    mi.ToolTip = AOTResource.MENU_EDITOR_TAGS_IMPORT_DESCRIPTION;
                    mi.Command = ImportCommand;
                    mi.CommandTarget = xdg;
                    xdg.DefaultContextMenu.Items.Add(mi);
                }

                _HasAddCSVMneu = true;
            }
        }

        /// <summary>
        /// Styles two cells of the first field layout by field name, before the base template is
        /// applied. These names must match the names set in CreateFieldLayout.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (xdg.FieldLayouts != null && xdg.FieldLayouts.Count > 0 &&
                xdg.FieldLayouts[0] != null)
            {
                foreach (Field field in xdg.FieldLayouts[0].Fields)
                {
                    if (field.Name == "PI_Definition")
                    {
                        // FindResource throws if no resource with this key can be found from this
                        // element, so both styles must be defined in scope.
                        field.CellValuePresenterStyle = (Style)FindResource("PIDefinitionStyle");
                    }
                    else if (field.Name == "Delete")
                    {
                        field.CellValuePresenterStyle = (Style)FindResource("DelButtonStyle");
                    }
                }
            }
            base.OnApplyTemplate();
        }

        void btnDeleteAllTags_Click(object sender, RoutedEventArgs e)
        {
            DeleteAllTags();
        }
        /// <summary>
        /// Checks for a simulation case before opening the data-table window. The check needs a
        /// temp folder path, a case name, and an existing file at their combined path. For example,
        /// folder "C:\tmp" with case "a.hsc" requires "C:\tmp\a.hsc" to exist. Errors are logged,
        /// not shown.
        /// </summary>
        void btnImportDatatables_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //HYSYS not connected
                if (string.IsNullOrEmpty(Project.TempFolderPath) ||
                    string.IsNullOrEmpty(Project.Globals.CaseName) ||
                    (!File.Exists(Path.Combine(Project.TempFolderPath, Project.Globals.CaseName))))
                {
                    MessageBox.Show(AOTResource.MODULE_EDITOR_MESSAGES_IMPORT_TAGS_NO_HYSYS, AOTResource.MODULE_EDITOR_TAGS_IMPORT_DATATABLES, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else //HYSYS is connected
                {
                    // Only reached when the case file exists. The window receives the whole
                    // project through EstablishCommunication.
                    ISDataTabelWindow dt = new ISDataTabelWindow();
                    dt.EstablishCommunication(Project);
                }
            }
            catch (Exception ex)
            {
                Logs.CurrentLog.AddNew(ex.ToString(), LogType.Error);
            }
        }
        /// <summary>
        /// Clearing raises one Reset notification, which marks the view model dirty in
        /// Tags_CollectionChanged.
        /// </summary>
        private void DeleteAllTags()
        {
            Project.Tags.Clear();
        }
        /// <summary>
        /// AddNew(true) appends a tag, which has an empty name and so gets flagged with an error.
        /// Moving to the last record then brings that new row into view.
        /// </summary>
        void btnAddTag_Click(object sender, RoutedEventArgs e)
        {
            this.Project.Tags.AddNew(true);
            this.xdg.ExecuteCommand(DataPresenterCommands.RecordLastOverall);
        }
        /// <summary>
        /// Builds the grid's single field layout. Each field Name is the tag property the column
        /// binds to, and most widths come from the current configuration.
        /// </summary>
        private FieldLayout CreateFieldLayout()
        {
            FieldLayout fl = new FieldLayout();
            Field field = new Field();
            field.Name = "ID";
            // The ID column stays in the layout at zero width and collapsed, so each record still
            // carries the ID without showing it.
            field.Width = new FieldLength(0);
            field.Label = "ID";
            field.Tag = "ID";
            field.Visibility = Visibility.Collapsed;
            fl.Fields.Add(field);
            // Unlabelled, fixed 25-wide column. OnApplyTemplate gives it the delete button style.
            field = new Field() { BindingType = BindingType.Text, Width = new FieldLength(25), Name = "Delete", Label = "", AllowRecordFiltering = false, AllowResize = false };
            fl.Fields.Add(field);
            field = new Field();
            field.Name = "Name";
            field.Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.Name);
            field.Label = AOTResource.MODULE_EDITOR_TAGS_LABELS_NAME;
            field.Tag = "Name";
            fl.Fields.Add(field);

            field = new Field();
            field.Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.PAR2);
            field.Label = AOTResource.MODULE_EDITOR_TAGS_LABELS_PAR2;
            field.Tag = "PAR2";
            field.Name = "PAR2";
            fl.Fields.Add(field);
            field = new Field();
            field.Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.HysysVar);
            field.Label = AOTResource.MODULE_EDITOR_TAGS_LABELS_HYSYSVAR;
            field.Tag = "HysysVar";
            field.Name = "HysysVar";
            fl.Fields.Add(field);

            FieldSettings fs = new FieldSettings();
            // This one settings object is shared by all four check box fields, so clicking any of
            // them selects the whole record.
            fs.CellClickAction = CellClickAction.SelectRecord;

            field = new Infragistics.Windows.DataPresenter.CheckBoxField()
            {
                Name = "IsMaster",
                Label = AOTResource.MODULE_EDITOR_TAGS_LABELS_IS_MASTER,
                Tag = "Master",
                Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.IsMaster),
                Settings = fs
            };
            fl.Fields.Add(field);

            field = new Field();
            field.Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.HysysVarType);
            field.Label = AOTResource.MODULE_EDITOR_TAGS_LABELS_HYSYSVARTYPE;
            field.Tag = "HysysVarType";
            field.Name = "HysysVarType";
            fl.Fields.Add(field);

            field = new Field();
            field.Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.HysysVarUnit);
            field.Label = AOTResource.MODULE_EDITOR_TAGS_LABELS_HYSYSVARUNIT;
            field.Tag = "HysysVarUnit";
            field.Name = "HysysVarUnit";
            fl.Fields.Add(field);
            field = new Field();
            field.Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.LowLimit);
            field.Label = AOTResource.MODULE_EDITOR_TAGS_LABELS_LOWLIMIT;
            field.Tag = "LowLimit";
            field.Name = "LowLimit";
            fl.Fields.Add(field);
            field = new Field();
            field.Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.HighLimit);
            field.Label = AOTResource.MODULE_EDITOR_TAGS_LABELS_HIGHLIMIT;
            field.Tag = "HighLimit";
            field.Name = "HighLimit";
            fl.Fields.Add(field);
            field = new Field();
            field.Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.DefaultValue);
            field.Label = AOTResource.MODULE_EDITOR_TAGS_LABELS_DEFAULTVALUE;
            field.Tag = "DefaultValue";
            field.Name = "DefaultValue";
            fl.Fields.Add(field);

            field = new Field();
            field.Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.NumDecimals);
            field.Label = AOTResource.MODULE_EDITOR_TAGS_LABELS_NUMDECIMALS;
            field.Tag = "NumDecimals";
            field.Name = "NumDecimals";
            fl.Fields.Add(field);

            field = new Infragistics.Windows.DataPresenter.CheckBoxField()
            {
                Name = "IsConstant",
                Label = AOTResource.MODULE_EDITOR_TAGS_LABELS_ISCONTANT,
                Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.IsConstant),
                Tag = "IsConstant",
                Settings = fs
            };
            fl.Fields.Add(field);
            field = new Infragistics.Windows.DataPresenter.CheckBoxField()
            {
                Name = "Historify",
                Label = AOTResource.MODULE_EDITOR_TAGS_LABELS_HISTORIFY,
                Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.Historify),
                Tag = "Historify",
                Settings = fs
            };
            fl.Fields.Add(field);
            field = new Infragistics.Windows.DataPresenter.CheckBoxField();
            field.Name = "PI_IsPartOf";
            field.Label = AOTResource.MODULE_EDITOR_TAGS_LABELS_PI_IS_PART_OF;
            field.Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.PI_IsPartOf);
            field.Tag = "PI_IsPartOf";
            field.Settings = fs;
            fl.Fields.Add(field);
            field = new Field();
            field.BindingType = BindingType.Text;
            field.Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.PI_Definition);
            field.Name = "PI_Definition";
            field.Label = AOTResource.MODULE_EDITOR_TAGS_LABELS_PI_DEFINITION;
            // Unlike the other fields, this Tag joins four localized sub-labels with tabs instead
            // of holding a single name.
            field.Tag = AOTResource.MODULE_EDITOR_TAGS_LABELS_PI_DEFINITION_TYPE + "\t" + AOTResource.MODULE_EDITOR_TAGS_LABELS_PI_DEFINITION_THRESHOLD_MIN + "\t" + AOTResource.MODULE_EDITOR_TAGS_LABELS_PI_DEFINITION_THRESHOLD_MAX + "\t" + AOTResource.MODULE_EDITOR_TAGS_LABELS_PI_DEFINITION_WEIGHTFACTOR;
            // Read-only and not filterable. OnApplyTemplate gives its cells their own presenter
            // style.
            field.AllowEdit = false;
            field.AllowRecordFiltering = false;
            fl.Fields.Add(field);

            field = new Field();
            field.Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.ToolTip);
            field.Label = AOTResource.MODULE_EDITOR_TAGS_LABELS_TOOLTIP;
            field.Tag = "Tooltip";
            field.Name = "Tooltip";
            fl.Fields.Add(field);

            return fl;
        }

        /// <summary>
        /// Writes the grid's header text, a CRLF, and the record text that the helper builds for
        /// exportMode. The file is overwritten as UTF-16, which is the encoding ImportFromCSV reads
        /// back. Any exception is logged and returns false.
        /// </summary>
        public bool ExportToCSV(string path, int exportMode = 0)
		{
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    string headers = GridCommandHelper.GetAllHeadersText(xdg);
                    string records = GridCommandHelper.GetExportRecordsText(xdg, exportMode);

                    // The helper returns this localized message in place of records when there is
                    // nothing to export. It is detected by a case-insensitive comparison and shown
                    // as a warning, with false returned so the caller shows no success message.
                    if (records.Equals(AOTResource.MESSAGE_EDITOR_NO_SELECTED_TAGS_EXPORT, StringComparison.InvariantCultureIgnoreCase))
                    {
                        MessageBox.Show(records, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(headers))
                        {
                            string text = headers + "\r\n" + records;

                            using (StreamWriter outfile = new StreamWriter(path, false, Encoding.Unicode))
                            {
                                outfile.Write(text);
                            }

                            Logs.CurrentLog.AddNew(string.Format("Export file saved as: {0}", path), LogType.Information);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logs.CurrentLog.AddNew(ex.Message, LogType.Error);
                Injection.WriteLine(ex);
                return false;
            }
		}

		/// <summary>
		/// Reads a chosen file line by line, leaves out every line equal to the grid header, and
		/// passes the rest to the grid helper. Validation runs only when some text remains.
		/// </summary>
		public void ImportFromCSV()
		{
			try
			{
                OpenFileDialog dialog = new OpenFileDialog();
                // With CheckFileExists off the dialog accepts any typed name. The File.Exists
                // check below then silently ignores names that do not exist.
                dialog.CheckFileExists = false;
                dialog.Filter = "CSV files (*.csv) | *.csv";
                dialog.InitialDirectory = ApplicationSessionInformation.ProjectsPath;
                if (dialog.ShowDialog() == true)
                {
                    if (File.Exists(dialog.FileName))
                    {
                        StringBuilder sb = new StringBuilder();
                        string header = GridCommandHelper.GetAllHeadersText(xdg);

                        // Read the file in one line at a time, and skip the header 
                        using (StreamReader sr = new StreamReader(dialog.FileName, Encoding.Unicode))
                        {
                            // Peek returns -1 at end of stream, so the loop reads every line
                            // including the last one without a newline.
                            while (sr.Peek() >= 0)
                            {
                                string line = sr.ReadLine();
                                // The header is matched case-insensitively and wherever it
                                // appears, so every line equal to it is dropped, not only the
                                // first.
                                if (!line.Equals(header, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    sb.AppendLine(line.ToString());
                                }
                            }
                        }
                        string text = sb.ToString();

                        if (!string.IsNullOrEmpty(text))
                        {
                            bool bImported = false;
                            // The helper gets true when a record is selected and false otherwise.
                            // Its handling of each case lives in GridCommandHelper.
                            if (xdg.IsRecordSelected == true)
                            {
                                bImported = GridCommandHelper.ImportToRecords(xdg, text, true);
                            }
                            else
                            {
                                bImported = GridCommandHelper.ImportToRecords(xdg, text, false);
                            }
                            if (bImported)
                            {
                                MessageBox.Show(AOTResource.MODULE_EDITOR_MESSAGES_IMPORT_TAGS_SUCCESS, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            // Validation runs even if the helper reported no import, but only when
                            // Tags is a TagsEditor.
                            if (Project != null && Project.Tags is TagsEditor)
                            {
                                (Project.Tags as TagsEditor).Validate();
                            }
                        }

                    }

                }
			}
			catch (Exception ex)
			{
				// Any exception during reading or importing shows the failure warning and is
				// logged. The tags keep whatever the helper had applied before the exception.
				MessageBox.Show(AOTResource.MODULE_EDITOR_MESSAGES_IMPORT_TAGS_FAIL, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                Logs.CurrentLog.AddNew(ex.Message, LogType.Error);
                Injection.WriteLine(ex);
            }
		}

		/// <summary>
		/// Writes one comma-separated line per tag in the supplied collection. After the ID the
		/// column order is the order FromCSV reads, so a Guid ID in its default 36-character form
		/// lets a line be matched back by ID.
		/// </summary>
		public string ToCSV(Tags tags)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (Tag tag in tags)
			{
                // Thirteen columns. Values are written with their default ToString, so booleans
                // come out as "True" or "False", which bool.TryParse in FromCSV accepts.
                stringBuilder.AppendLine(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12}", new object[]
                {
                tag.ID,
                tag.Name,
                tag.PAR1,
                tag.PAR2,
                tag.HysysVar,
                tag.HysysVarType,
                tag.HysysVarUnit,
                tag.LowLimit,
                tag.HighLimit,
                tag.DefaultValue,
                tag.NumDecimals,
                tag.IsMaster,
                tag.Tooltip,
                }));

            }
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Same thirteen-column format as ToCSV(Tags), applied to Project.Tags.
		/// </summary>
		public string ToCSV()
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (Tag tag in Project.Tags)
			{
                stringBuilder.AppendLine(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12}", new object[]
                {
                    tag.ID,
                    tag.Name,
                    tag.PAR1,
                    tag.PAR2,
                    tag.HysysVar,
                    tag.HysysVarType,
                    tag.HysysVarUnit,
                    tag.LowLimit,
                    tag.HighLimit,
                    tag.DefaultValue,
                    tag.NumDecimals,
                    tag.IsMaster,
                    tag.Tooltip,
                }));
            }
            return stringBuilder.ToString();
        }

		/// <summary>
		/// Parses tag rows from text and returns how many rows were applied. A row is split on
		/// tabs, or on commas when it has fewer than four tab parts. A row needs at least four
		/// parts after any leading ID to count. For example, "T1,a,b,V" is one row with four parts,
		/// so it returns 1. Tag updates are batched between BeginUpdate and EndUpdate, and the
		/// finally block runs EndUpdate even when parsing throws.
		/// </summary>
		public int FromCSV(string text)
		{
            // Assigned only when the try block completes. If an exception is thrown, the finally
            // block still ends the update and the exception propagates without a return value.
            int number2;
            try
			{
                // Minimum part count for a row: Name, PAR1, PAR2 and HysysVar.
                int number = 4;
                Project.Tags.BeginUpdate();
                int num = 0;
                // Only CRLF separates rows. A trailing CRLF produces a final empty element, which
                // splits into one part and is skipped without being counted.
                string[] strArray = text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                for (int i = 0; i < strArray.Length; i++)
                {
                    string str = strArray[i];
                    // Clipboard-style grid text is tab-separated. A row with fewer than four tab
                    // parts is re-split on commas.
                    string[] parts = str.Split(new[] { "\t" }, StringSplitOptions.None);
                    if (parts.Length < number)
                    {
                        parts = str.Split(new[] { "," }, StringSplitOptions.None);
                    }

                    // Worked example with an ID row: "<36-char
                    // id>\tT1\ta\tb\tV\tType\tUnit\t0\t100" splits into 9 parts. That gives Name
                    // T1, PAR1 a, PAR2 b, HysysVar V, type, unit, LowLimit 0 and HighLimit 100.
                    // DefaultValue and the later columns are left as they were, because 9 is not
                    // greater than 9.
                    if (parts.Length >= number)
                    {
                        Core.Tag tag = null;

                        Guid tagId = Guid.Empty;
                        bool bIsGuid = false;
                        // Offset of the Name column: 0 without a leading ID, 1 when the first part
                        // parsed as a Guid.
                        int nStartIndex = 0;

                        try
                        {
                            //Try to find the guid in first Part
                            if (!string.IsNullOrEmpty(parts[0]) 
                                && parts[0].Length == 36/*that's the length of the string representation of the guid*/)
                            {
                                // A 36-character first part that is not a valid Guid throws here.
                                // The catch leaves the offset at 0, so that text is taken as the
                                // Name.
                                tagId = new Guid(parts[0]);
                                bIsGuid = true;

                                nStartIndex = 1;
                            }
                        }
                        catch (Exception )
                        {
                            bIsGuid = false;
                        }
                        // With a leading ID a row needs five parts. A four-part row that starts
                        // with an ID is skipped and not counted.
                        if (parts.Length < nStartIndex + number)
                        {
                            continue;
                        }
                        // Counts each row that reaches matching, whether it updates an existing
                        // tag or creates a new one.
                        num++;
                        if (tagId == Guid.Empty)
                        {
                            bIsGuid = false;
                        }

                        //Find the part by its GUID if valid. If invalid find it based on its name
                        if (bIsGuid)
                        {
                            // Uses the first tag with this ID. When none exists a new tag takes
                            // the imported ID, so importing the same row again updates that tag
                            // instead of adding a second one.
                            tag = Project.Tags.Where(t => t.ID == tagId).FirstOrDefault();
                            if (tag == null)
                            {
                                tag = Project.Tags.AddNew(true);
                                tag.ID = tagId;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(parts[0]))
                            {
                                // Matching needs both Name and HysysVar to be equal, so a row with
                                // a known name but a different variable creates a new tag.
                                tag = Project.Tags.Where(c => ((string)c.Name == parts[0]) && ((string)c.HysysVar == parts[3])).FirstOrDefault();
                            }
                            if (tag == null)
                            {
                                tag = Project.Tags.AddNew(true);
                            }
                        }

                        // Marks the tag as touched by this import before its fields are
                        // overwritten.
                        tag.imported = true;
                        tag.Name = parts[nStartIndex];
                        tag.PAR1 = parts[nStartIndex + 1];
                        tag.PAR2 = parts[nStartIndex + 2];
                        tag.HysysVar = parts[nStartIndex + 3];
                        // Columns after HysysVar are optional. A missing type or unit becomes an
                        // empty string, while missing numeric, master or tooltip columns leave the
                        // tag's current values unchanged.
                        if (parts.Length > nStartIndex + 4)
                        {
                            tag.HysysVarType = parts[nStartIndex + 4];
                        }
                        else
                        {
                            tag.HysysVarType = "";
                        }
                        if (parts.Length > nStartIndex + 5)
                        {
                            tag.HysysVarUnit = parts[nStartIndex + 5];
                        }
                        else
                        {
                            tag.HysysVarUnit = "";
                        }
                        if (parts.Length > nStartIndex + 6)
                        {
                            double lowlimit = 0;
                            // TryParse sets the value to 0 when it fails, so unparseable text
                            // stores 0 here and in the next two limits. Parsing uses the current
                            // culture.
                            double.TryParse(parts[nStartIndex + 6], out lowlimit);
                            tag.LowLimit = lowlimit;
                        }
                        if (parts.Length > nStartIndex + 7)
                        {
                            double highlimit = 0;
                            double.TryParse(parts[nStartIndex + 7], out highlimit);
                            tag.HighLimit = highlimit;
                        }
                        if (parts.Length > nStartIndex + 8)
                        {
                            double defaultvalue = 0;
                            double.TryParse(parts[nStartIndex + 8], out defaultvalue);
                            tag.DefaultValue = defaultvalue;
                        }
                        if (parts.Length > nStartIndex + 9)
                        {
                            double numdecimals = 0;
                            double.TryParse(parts[nStartIndex + 9], out numdecimals);
                            // Parsed as a double and then truncated by the cast, so "2.9" stores 2
                            // and "-1.5" stores -1.
                            tag.NumDecimals = (int)numdecimals;
                        }
                        if (parts.Length > nStartIndex + 10)
                        {
                            bool ismaster = false;
                            // Only a successful parse changes IsMaster. Text such as "1" or "yes"
                            // leaves the current value in place.
                            if (bool.TryParse(parts[nStartIndex + 10], out ismaster))
                            {
                                tag.IsMaster = ismaster;
                            }
                        }
                        if (parts.Length > nStartIndex + 11)
                        {
                            // All double quotes are removed, so a quoted tooltip is stored without
                            // its quote marks.
                            tag.Tooltip = parts[nStartIndex + 11].Replace("\"", "");
                        }
                    }
                }
                (Project.Tags as TagsEditor).Validate();
                // Rows that were applied, which is also FromCSV's return value. Validation has
                // already run once for the whole batch before this point.
                number2 = num;
            }


			finally
			{
                // Always pairs the BeginUpdate above, including when parsing or validation throws.
                Project.Tags.EndUpdate();
            }
			return number2;
		}
	}
}
