/*
 * Builds the Alarms editor tab. It shows a grid of the project's alarms, bound one-way to
 * Project.Alarms, with buttons to add alarms from a tag picker and to clear them all. CSV export
 * and import are reached from the grid's context menu through two routed commands. The constructor
 * gives the shared screen collection to every existing alarm, then Init builds the layout, the
 * columns and the event hooks. OnApplyTemplate later attaches styles and templates to the Tag,
 * Delete and screen columns by resource key. Changes to the alarm collection mark the view model
 * dirty, and alarms added later get the tab's screens and the project's tags when they have none.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ribbon;
using System.Windows.Input;

using IS.Helper;
using IS.Core;
using IS.Controls;
using IS.Controls.Images;

using Infragistics;
using Infragistics.Windows.Ribbon;
using Infragistics.Windows.DataPresenter;

using AspenTech.AspenOperatorTraining.Infrastructure;

using AspenTech.AspenOperatorTraining.Localization;

using Microsoft.Win32;

namespace IS.Editor
{
  public class ISEditorTabItemAlarms : ISEditorTabItemBase, INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Raises PropertyChanged for the given name and does nothing when there are no subscribers.
    /// </summary>
    private void OnChange(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }

    /// <summary>
    /// Both commands are bound at class level in Init, so their static handlers receive the tab as
    /// sender and cast it back to reach its grid.
    /// </summary>
    public static RoutedCommand ExportCommand = new RoutedCommand();
    public static RoutedCommand ImportCommand = new RoutedCommand();

    /// <summary>
    /// Opens a save dialog that defaults to the file name ALARMS in the projects folder, then calls
    /// ExportToCSV with the default export mode. The success box appears only when ExportToCSV
    /// returns true; its failure paths show their own messages.
    /// </summary>
    protected static void ExportCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      ISEditorTabItemAlarms target = sender as ISEditorTabItemAlarms;
      SaveFileDialog saveFileDialog = new SaveFileDialog()
      {
        CheckFileExists = false,
        FileName = "ALARMS",
        Filter = "CSV files (*.csv) | *.csv",
        InitialDirectory = ApplicationSessionInformation.ProjectsPath
      };

      if (saveFileDialog.ShowDialog() == true)
      {
        if (target.ExportToCSV(saveFileDialog.FileName))
        {
          MessageBox.Show(AOTResource.MODULE_EDITOR_MESSAGES_EXPORT_ALARMS_SUCCESS, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Information);
        }
      }
    }
    /// <summary>
    /// Export is offered only while the tab's grid reports IsReady.
    /// </summary>
    protected static void ExportCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      ISEditorTabItemAlarms target = sender as ISEditorTabItemAlarms;
      e.CanExecute = target.xdg.IsReady;
    }

    /// <summary>
    /// Import has no precondition, since CanExecute is always true; ImportFromCSV opens its own
    /// file dialog.
    /// </summary>
    protected static void ImportCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      ISEditorTabItemAlarms target = sender as ISEditorTabItemAlarms;
      target.ImportFromCSV();
    }
    protected static void ImportCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    /// <summary>
    /// Screen collection shared with the alarms: the constructor and Xdg_RecordCollectionChanged
    /// assign it to AlarmEditor items, and InitDataTable passes it to every tag row in the picker.
    /// </summary>
    public ObservableCollection<ISScreen> Screens
    {
      get { return (ObservableCollection<ISScreen>)GetValue(ScreensProperty); }
      set { SetValue(ScreensProperty, value); }
    }
    public static readonly DependencyProperty ScreensProperty =
      DependencyProperty.Register("Screens", typeof(ObservableCollection<ISScreen>), typeof(ISEditorTabItemAlarms), new UIPropertyMetadata(null));

    /// <summary>
    /// Created in Init; export, import, deletion, the context menu and OnApplyTemplate all read it,
    /// so Init must run first.
    /// </summary>
    private ISXamDataGrid xdg;
    /// <summary>
    /// Set after the CSV items are added to the grid's default context menu, so later openings
    /// don't add them again.
    /// </summary>
    private bool _HasAddCSVMneu = false;

    /// <summary>
    /// The loop casts every existing alarm to AlarmEditor, so project.Alarms is expected to hold
    /// only AlarmEditor items when the tab is built.
    /// </summary>
    public ISEditorTabItemAlarms(Project project, ObservableCollection<ISScreen> screens)
      : base(project)
    {
      Screens = screens;
      foreach (var item in project.Alarms)
      {
        (item as AlarmEditor).Screens = screens;
      }
      Init();

      // Help id for this tab, read through AOTHelpProvider.
      SetValue(AOTHelpProvider.HelpIdProperty, "3");
    }

    /// <summary>
    /// Builds a three-row grid: the button bar sits in auto-height row 0, row 1 is a fixed 5-unit
    /// spacer, and the data grid fills row 2. Content is assigned only at the end, so an exception
    /// part-way is logged and the partly built grid is never shown.
    /// </summary>
    private void Init()
    {
      try
      {
        Header = AOTResource.MODULE_EDITOR_ALARMS_TITLE;
        IsCloseButtonVisible = false;
        CanRename = false;

        Grid win = new Grid();

        RowDefinition rd = new RowDefinition();
        rd.Height = GridLength.Auto;
        win.RowDefinitions.Add(rd);

        rd = new RowDefinition();
        rd.Height = new GridLength(5);
        win.RowDefinitions.Add(rd);

        rd = new RowDefinition();
        win.RowDefinitions.Add(rd);

        ColumnDefinition mcd = new ColumnDefinition();
        win.ColumnDefinitions.Add(mcd);

        StackPanel panel1 = new StackPanel();
        panel1.Orientation = Orientation.Horizontal;
        // add new alarm button
        StackPanel sp4 = new StackPanel();
        sp4.Orientation = Orientation.Horizontal;
        sp4.Children.Add(new Add() { Height = 15 });
        sp4.Children.Add(new Label() { Content = AOTResource.MODULE_EDITOR_ALARMS_ADD_NEW_ALARM, Margin = new Thickness(2), VerticalAlignment = System.Windows.VerticalAlignment.Center });

        Button btnAddAlarm = new Button() { Name = "btnAddAlarm", Content = sp4, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, MinHeight = 24 };
        btnAddAlarm.Click += btnAddAlarm_Click;
        panel1.Children.Add(btnAddAlarm);
        
        // delete all alarm button
        sp4 = new StackPanel();
        sp4.Orientation = Orientation.Horizontal;
        sp4.Children.Add(new Delete() { Height = 15 });
        sp4.Children.Add(new Label() { Content = AOTResource.MODULE_EDITOR_ALARMS_DELETE_ALL_ALARMS, Margin = new Thickness(2), VerticalAlignment = System.Windows.VerticalAlignment.Center });

        // The btnAddAlarm variable is reused here for the delete-all button, which gets its own
        // Name and Click handler.
        btnAddAlarm = new Button() { Name = "btnDeleteAllAlarms", Content = sp4, Margin = new Thickness(10, 0, 0, 0), HorizontalAlignment = System.Windows.HorizontalAlignment.Left, MinHeight = 24 };
        btnAddAlarm.Click += btnDeleteAllAlarms_Click;
        panel1.Children.Add(btnAddAlarm);

        // add all them
        win.Children.Add(panel1);
        Grid.SetRow(panel1, 0);

        // The full type name of AlarmEditor is passed to the grid together with the Alarm item
        // type.
        string NameSpace = typeof(AlarmEditor).ToString();
        xdg = new ISXamDataGrid(ISXamDataGrid.ItemType.Alarm, NameSpace, Project);
        FieldLayout fl = CreateFieldLayout();
        xdg.FieldLayouts.Add(fl);
        xdg.FieldLayoutSettings.AllowAddNew = true;
        xdg.FieldLayoutSettings.AddNewRecordLocation = AddNewRecordLocation.OnBottom;
        // Only the tab-to-grid direction is bound: the grid reads Project.Alarms from this tab as
        // its data source.
        xdg.SetBinding(DataPresenterBase.DataSourceProperty, new Binding() { Path = new PropertyPath("Project.Alarms"), Source = this, Mode = BindingMode.OneWay });
        // These handlers are attached to the collection itself, so changes made outside the grid,
        // such as Clear or AddNew, also reach them.
        Project.Alarms.CollectionChanged += Xdg_RecordCollectionChanged;
        Project.Alarms.PropertyChanged += Alarms_PropertyChanged;
        xdg.ContextMenuOpening += Xdg_ContextMenuOpening;

        xdg.CellChanged += Xdg_CellChanged;

        win.Children.Add(xdg);
        Grid.SetRow(xdg, 2);

        // Class-level bindings let the static handlers run for whichever tab instance a routed
        // Export or Import command reaches.
        CommandManager.RegisterClassCommandBinding(typeof(ISEditorTabItemAlarms), new CommandBinding(ExportCommand, ExportCommand_Executed, ExportCommand_CanExecute));
        CommandManager.RegisterClassCommandBinding(typeof(ISEditorTabItemAlarms), new CommandBinding(ImportCommand, ImportCommand_Executed, ImportCommand_CanExecute));

        Content = win;
      }
      catch (Exception ex)
      {
        Injection.WriteLine(ex);
      }
    }

    /// <summary>
    /// A combo-box cell commits as soon as its value changes, ending edit mode so the new choice
    /// reaches the alarm without the user leaving the cell.
    /// </summary>
    private void Xdg_CellChanged(object sender, Infragistics.Windows.DataPresenter.Events.CellChangedEventArgs e)
    {
      if (e.Cell.Field is ComboBoxField)
      {
        xdg.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
      }
    }

    /// <summary>
    /// Marks the view model dirty only while this tab is selected; property changes raised while
    /// another tab is active are ignored here.
    /// </summary>
    private void Alarms_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (this.IsSelected)
      {
        var AOTViewModel = this.DataContext as IAOTViewModel;
        if (AOTViewModel != null)
        {
          AOTViewModel.IsDirty = true;
        }
      }
    }

    /// <summary>
    /// Columns are created in display order: a hidden ID column, an unbound 25-wide Delete column,
    /// then Name, Area, Tag, Threshold, EngineeringUnits, Condition, Type, Priority, Description
    /// and the screen column. Widths come from the current configuration's AlarmWidths.
    /// OnApplyTemplate finds columns by Name, so renaming one detaches its style.
    /// </summary>
    private FieldLayout CreateFieldLayout()
    {
      FieldLayout fl = new FieldLayout();

      Field field1 = new Field();
      field1.Name = "ID";
      field1.Width = new FieldLength(0);
      field1.Label = "ID";
      field1.Tag = "ID";
      field1.Visibility = Visibility.Collapsed;
      fl.Fields.Add(field1);

      field1 = new Field();
      field1.BindingType = Infragistics.Windows.DataPresenter.BindingType.Unbound;
      field1.Width = new FieldLength(25);
      field1.Name = "Delete";
      field1.Label = "";
      field1.AllowRecordFiltering = false;
      field1.AllowResize = false;
      fl.Fields.Add(field1);

      field1 = new Field();
      field1.Name = "Name";
      field1.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Name);
      field1.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_NAME;
      field1.Tag = "Name";
      fl.Fields.Add(field1);

      field1 = new Field();
      field1.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Area);
      field1.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_AREA;
      field1.Tag = "Area";
      field1.Name = "Area";
      fl.Fields.Add(field1);

      // Tag must be a TemplateField because OnApplyTemplate casts it to one to set its display
      // template.
      TemplateField field2 = new TemplateField();
      field2.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Tag);
      field2.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_TAG;
      field2.Tag = "Tag";
      field2.Name = "Tag";
      fl.Fields.Add(field2);

      field1 = new Field();
      field1.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Threshold);
      field1.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_THRESHOLD;
      field1.Tag = "Threshold";
      field1.Name = "Threshold";
      fl.Fields.Add(field1);

      field1 = new Field();
      field1.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.EngineeringUnits);
      field1.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_ENGINEERINGUNITS;
      field1.Tag = "EngineeringUnits";
      field1.Name = "EngineeringUnits";
      fl.Fields.Add(field1);

      // The editor choices are the enum member names, given as strings.
      ComboBoxField field3 = new ComboBoxField();
      field3.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Condition);
      field3.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_CONDITION;
      field3.Tag = "Condition";
      field3.Name = "Condition";
      field3.ItemsSource = Enum.GetNames(typeof(AlarmConditions));
      fl.Fields.Add(field3);

      field1 = new Field();
      field1.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Type);
      field1.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_TYPE;
      field1.Tag = "Type";
      field1.Name = "Type";
      fl.Fields.Add(field1);

      field3 = new ComboBoxField();
      field3.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Priority);
      field3.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_PRIORITY;
      field3.Tag = "Priority";
      field3.Name = "Priority";
      field3.ItemsSource = Enum.GetNames(typeof(AlarmPriorities));
      fl.Fields.Add(field3);

      field1 = new Field();
      field1.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Description);
      field1.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_DESCRIPTION;
      // This column's Tag value (State) differs from its Name (Description); code in this class
      // matches columns by Name.
      field1.Tag = "State";
      field1.Name = "Description";
      fl.Fields.Add(field1);

      // No ItemsSource is set here; the screensStyle editor style applied in OnApplyTemplate is
      // what supplies this column's editor.
      field3 = new ComboBoxField();
      field3.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Screen);
      field3.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_SCREEN;
      field3.Tag = "CurrentScreenString";
      field3.Name = "CurrentScreenString";
      fl.Fields.Add(field3);

      return fl;
    }
    /// <summary>
    /// Builds a smaller layout for the tag picker window. It has a hidden TagID, the tag name and
    /// area, plus Condition, Priority and screen choices for each row built by InitDataTable.
    /// </summary>
    private FieldLayout CreateSelectTagWindowFieldLayout()
    {
      FieldLayout fl = new FieldLayout();

      Field field1 = new Field();
      field1.Name = "TagID";
      field1.Width = new FieldLength(0);
      field1.Label = "ID";
      field1.Tag = "ID";
      field1.Visibility = Visibility.Collapsed;
      fl.Fields.Add(field1);

      field1 = new Field();
      field1.Name = "TagName";
      field1.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_TAG;
      field1.Tag = "Tag";
      fl.Fields.Add(field1);

      field1 = new Field();
      field1.Name = "Area";
      field1.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_AREA;
      field1.Tag = "Area";
      fl.Fields.Add(field1);

      ComboBoxField field3 = new ComboBoxField();
      field3.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_CONDITION;
      field3.Tag = "Condition";
      field3.Name = "Condition";
      field3.ItemsSource = Enum.GetNames(typeof(AlarmConditions));
      fl.Fields.Add(field3);

      field3 = new ComboBoxField();
      field3.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_PRIORITY;
      field3.Tag = "Priority";
      field3.Name = "Priority";
      field3.ItemsSource = Enum.GetNames(typeof(AlarmPriorities));
      fl.Fields.Add(field3);

      field3 = new ComboBoxField();
      field3.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_SCREEN;
      field3.Tag = "CurrentScreenString";
      field3.Name = "CurrentScreenString";
      fl.Fields.Add(field3);

      return fl;
    }

    /// <summary>
    /// Wraps each project tag in a SelectTagForAlarmClass that also carries the tab's screens. A
    /// null or empty tag set gives an empty list, and an exception part-way is logged and returns
    /// the rows built so far.
    /// </summary>
    private List<SelectTagForAlarmClass> InitDataTable(Tags tags)
    {
      List<SelectTagForAlarmClass> DataTable = new List<SelectTagForAlarmClass>();
      try
      {
        if (tags == null || tags.Count == 0)
        {
          return DataTable;
        }

        foreach (var tag in tags)
        {
          DataTable.Add(new SelectTagForAlarmClass(tag, this.Screens));
        }

        return DataTable;
      }
      catch (Exception ex)
      {
        Injection.WriteLine(ex);
        return DataTable;
      }
    }

    /// <summary>
    /// Writes the header line, a CRLF, then the record text from GetExportRecordsText, which
    /// receives exportMode. Returns false when the helper reports nothing to export or on any
    /// exception. Returns true otherwise, including when the path or the header text is empty and
    /// nothing is written.
    /// </summary>
    public bool ExportToCSV(string path, int exportMode = 0)
    {
      try
      {
        if (!string.IsNullOrEmpty(path))
        {
          string HeadersText = GridCommandHelper.GetAllHeadersText(xdg);

          string ExportText = GridCommandHelper.GetExportRecordsText(xdg, exportMode);

          // The helper reports that no alarms are selected by returning this resource message
          // instead of record text, so matching the message is how that case is detected.
          if (ExportText.Equals(AOTResource.MESSAGE_EDITOR_NO_SELECTED_ALARMS_EXPORT, StringComparison.InvariantCultureIgnoreCase))
          {
            MessageBox.Show(ExportText, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
          }

          if (!string.IsNullOrEmpty(HeadersText))
          {
            string AllText = HeadersText + "\r\n" + ExportText;

            // Passing false overwrites any existing file, and Encoding.Unicode writes UTF-16;
            // ImportFromCSV reads with the same encoding.
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.Unicode))
            {
              sw.Write(AllText);
            }

            Logs.CurrentLog.AddNew(string.Format("Export file saved as: {0}", path), LogType.Information);
          }
        }
        return true;
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
        Logs.CurrentLog.AddNew(ex.Message, LogType.Error);
        Injection.WriteLine(ex);
        return false;
      }
    }

    /// <summary>
    /// Reads the chosen file as UTF-16 and drops every line that equals the grid's current header
    /// line, ignoring case. The remaining lines go to ImportToRecords, so a file written by
    /// ExportToCSV imports back. Any exception shows the import-failure warning and is logged.
    /// </summary>
    public void ImportFromCSV()
    {
      try
      {
        OpenFileDialog csvFileDialog = new OpenFileDialog()
        {
          CheckFileExists = false,
          Filter = "CSV files (*.csv) | *.csv",
          InitialDirectory = ApplicationSessionInformation.ProjectsPath
        };

        if (csvFileDialog.ShowDialog() == true)
        {
          // Because CheckFileExists is false, the dialog can return a name that doesn't exist, and
          // this check ends the import quietly in that case.
          if (!File.Exists(csvFileDialog.FileName))
          {
            return;
          }
          StringBuilder Data = new StringBuilder();

          string HeadersText = GridCommandHelper.GetAllHeadersText(xdg);
          using (StreamReader sr = new StreamReader(csvFileDialog.FileName, Encoding.Unicode))
          {
            string OneText = null;
            while ((OneText = sr.ReadLine()) != null)
            {
              // ReadLine strips line endings and AppendLine adds one back, so a file holding a
              // header plus two records produces two lines of import text.
              if (!OneText.Equals(HeadersText, StringComparison.InvariantCultureIgnoreCase))
              {
                Data.AppendLine(OneText.ToString());
              }
            }
          }
          string ImportText = Data.ToString();
          // A file holding only the header, or nothing, ends here without any message.
          if (string.IsNullOrEmpty(ImportText))
          {
            return;
          }

          // Set to bool to indicate whether the records are user selected.
          bool IsSuccess = false;
          // The third argument tells ImportToRecords whether the grid has selected records; how
          // each case places the rows is decided inside the helper.
          if (xdg.IsRecordSelected)
          {
            IsSuccess = GridCommandHelper.ImportToRecords(xdg, ImportText, true);
          }
          else
          {
            IsSuccess = GridCommandHelper.ImportToRecords(xdg, ImportText, false);
          }
          // When ImportToRecords returns false, no message is shown here.
          if (IsSuccess)
          {
            MessageBox.Show(AOTResource.MODULE_EDITOR_MESSAGES_IMPORT_ALARMS_SUCCESS, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Information);
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(AOTResource.MODULE_EDITOR_MESSAGES_IMPORT_ALARMS_FAIL, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
        Logs.CurrentLog.AddNew(ex.Message, LogType.Error);
        Injection.WriteLine(ex);
      }
    }

    /// <summary>
    /// The separator and the Export and Import items are added the first time the menu opens with a
    /// DefaultContextMenu present. CommandTarget is the grid, so each command routes from the grid
    /// up to this tab's class bindings.
    /// </summary>
    private void Xdg_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      if (!_HasAddCSVMneu && xdg.DefaultContextMenu != null)
      {
        xdg.DefaultContextMenu.Items.Add(new Separator());
        xdg.DefaultContextMenu.Items.Add(new MenuItem() { Header = AOTResource.MENU_EDITOR_ALARMS_EXPORT, ToolTip = AOTResource.MENU_EDITOR_ALARMS_EXPORT_DESCRIPTION, Command = ExportCommand, CommandTarget = xdg });
        xdg.DefaultContextMenu.Items.Add(new MenuItem() { Header = AOTResource.MENU_EDITOR_ALARMS_IMPORT, ToolTip = AOTResource.MENU_EDITOR_ALARMS_IMPORT_DESCRIPTION, Command = ImportCommand, CommandTarget = xdg });
        _HasAddCSVMneu = true;
      }
    }

    /// <summary>
    /// Only the first field layout is styled. FindResource throws when a key can't be found, so the
    /// screensStyle, TagsTemplate, TagsCellStyle and DelButtonStyle resources must be in scope when
    /// the template applies.
    /// </summary>
    public override void OnApplyTemplate()
    {
      if (xdg.FieldLayouts != null && xdg.FieldLayouts.Count > 0 && xdg.FieldLayouts[0] != null)
      {
        foreach (Field field in xdg.FieldLayouts[0].Fields)
        {
          if (field.Name == "CurrentScreenString")
          {
            (field as ComboBoxField).EditorStyle = (Style)FindResource("screensStyle");
          }
          else if (field.Name == "Tag")
          {
            (field as TemplateField).DisplayTemplate = (DataTemplate)FindResource("TagsTemplate");
            field.CellValuePresenterStyle = (Style)FindResource("TagsCellStyle");
          }
          else if (field.Name == "Delete")
          {
            field.CellValuePresenterStyle = (Style)FindResource("DelButtonStyle");
          }
        }
      }
      base.OnApplyTemplate();
    }

    /// <summary>
    /// For added items, an AlarmEditor gets the tab's screens and the project's tags only where
    /// they are still null. Any other Alarm gets Alarm_PropertyChanged, so its edits are relayed to
    /// the collection. Every action, including removals and a Clear, marks the view model dirty
    /// whether or not the tab is selected.
    /// </summary>
    private void Xdg_RecordCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
      {
        foreach (var item in e.NewItems)
        {
          AlarmEditor alarm = item as AlarmEditor;
          if (alarm != null)
          {
            if (alarm.Screens == null)
            {
              alarm.Screens = Screens;
            }
            if (alarm.Tags == null)
            {
              alarm.Tags = Project.Tags;
            }
          }
          else if (item is Alarm)
          {
            (item as Alarm).PropertyChanged += Alarm_PropertyChanged;
          }
        }
      }

      var AOTViewModel = this.DataContext as IAOTViewModel;
      if (AOTViewModel != null)
      {
        AOTViewModel.IsDirty = true;
      }
    }

    /// <summary>
    /// Relays a plain Alarm's property change to Project.Alarms through PropertyHasChanged, naming
    /// the changed property.
    /// </summary>
    private void Alarm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      Alarm i = sender as Alarm;
      if (i == null)
      {
        return;
      }
      Project.Alarms.PropertyHasChanged(i, e.PropertyName);
    }

    /// <summary>
    /// Clears every alarm without asking; Xdg_RecordCollectionChanged then marks the view model
    /// dirty.
    /// </summary>
    private void btnDeleteAllAlarms_Click(object sender, RoutedEventArgs e)
    {
      Project.Alarms.Clear();
    }

    private void btnDeleteSelAlarms_Click(object sender, RoutedEventArgs e)
    {
      DeleteSelAlarms();
    }

    /// <summary>
    /// Returns at once when nothing is selected. Selected cells don't select their records, so each
    /// cell's record is selected first; DeleteSelectedDataRecords then removes every selected
    /// record, whether it was picked as a row or through a cell.
    /// </summary>
    private void DeleteSelAlarms()
    {
      if (xdg.SelectedItems.Count() == 0)
      {
        return;
      }
      
      if (xdg.SelectedItems.Cells != null && (xdg.SelectedItems.Cells).Count > 0)
      {
        foreach (var recCell in xdg.SelectedItems.Cells)
        {
          recCell.Record.IsSelected = true;
        }
      }

      xdg.ExecuteCommand(DataPresenterCommands.DeleteSelectedDataRecords);
    }

    /// <summary>
    /// Opens the tag picker modally with one row per project tag; the rows the user checks come
    /// back through CreateSelectedTagEvent.
    /// </summary>
    private void btnAddAlarm_Click(object sender, RoutedEventArgs e)
    {
      var selectTagWin = new ISTagsSelectWindow(CreateSelectTagWindowFieldLayout());
      selectTagWin.DataTables = InitDataTable(base.Project.Tags);
      selectTagWin.CreateSelectedTagEvent += Window_CreateSelectedTagEvent;
      selectTagWin.ShowDialog();
    }

    /// <summary>
    /// Creates one alarm for each checked SelectTagForAlarmClass row, copying its name, area,
    /// condition, priority, screens, tag and screen choice. Nothing happens when the list is null
    /// or Project.Alarms isn't an AlarmsEditor. Unchecked rows and rows of other types are skipped.
    /// </summary>
    void Window_CreateSelectedTagEvent(List<SelectTagClassBase> selectItemList)
    {
      if (selectItemList == null)
      {
        return;
      }

      var newAlarms = Project.Alarms as AlarmsEditor;
      if (newAlarms == null)
      {
        return;
      }

      foreach (SelectTagClassBase item in selectItemList)
      {
        var tagItem = item as SelectTagForAlarmClass;
        if (tagItem != null && tagItem.IsChecked)
        {
          // The flag passed to AddNew is whether the tag name is empty; AddNew's result is cast to
          // AlarmEditor, and a null result skips the row.
          var alarm = newAlarms.AddNew(string.IsNullOrEmpty(tagItem.TagName)) as AlarmEditor;
          if (alarm != null)
          {
            alarm.Name = tagItem.TagName;
            alarm.Area = tagItem.Area;
            alarm.Condition = tagItem.Condition;
            alarm.Priority = tagItem.Priority;
            alarm.Screens = tagItem.Screens;
            alarm.Tag = tagItem.Tag;
            // The screen ID is copied only when a screen was picked; otherwise alarm.Screen keeps
            // the value AddNew gave it.
            if (tagItem.CurrentScreen != null)
            {
              alarm.Screen = tagItem.CurrentScreen.ID;
            }
            alarm.CurrentScreenString = tagItem.CurrentScreenString;
          }
        }
      }
    }
  }
}
