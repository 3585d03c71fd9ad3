/*
 * Shows the project's simulation streams in an editable data grid, with buttons above it to add a
 * stream, delete all streams or import streams from the simulator. The constructor gives every
 * existing stream the tab's screens collection, then Init builds the layout, binds the grid
 * one-way to Project.SimStreams and hooks change events so edits mark the view model dirty. The
 * CSV export and import commands are bound at class level, and their context-menu entries are
 * added the first time the grid's menu opens. Export and import both go through GridCommandHelper
 * and read or write files as UTF-16 text.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using Infragistics.Collections;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Unity;

using IS.Controls;
using Images = IS.Controls.Images;
using IS.Core;
using IS.Helper;

using AspenTech.AspenOperatorTraining.Localization;

using AspenTech.AspenOperatorTraining.Infrastructure;

namespace IS.Editor
{
	public class ISEditorTabItemStreams : ISEditorTabItemBase, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Copies the handler to a local first, so an unsubscribe between the null check and the
		/// call cannot cause a null invocation.
		/// </summary>
		private void OnChange(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		#region ---Private Variables---

		/// <summary>
		/// Created in Init, which the constructor calls, so it is set before any command, event or
		/// template handler uses it.
		/// </summary>
		private ISXamDataGrid xdg;
		/// <summary>
		/// Set once the separator and the CSV menu items have been added, so later openings of the
		/// context menu do not add them again.
		/// </summary>
		private bool _HasAddCSVMneu = false;

		#region ---Commands---

		#region ---Export---

		public static RoutedCommand ExportCommand = new RoutedCommand();

		/// <summary>
		/// The class-level binding makes sender the tab itself. The save dialog suggests
		/// "SimulationStreams" in the projects folder and exports in mode 0. The success box
		/// appears whenever ExportToCSV returns true.
		/// </summary>
		protected static void ExportCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ISEditorTabItemStreams tabItemStreams = sender as ISEditorTabItemStreams;

			Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
			saveFileDialog.CheckFileExists = false;
			saveFileDialog.FileName = "SimulationStreams";
			saveFileDialog.Filter = "CSV files (*.csv) | *.csv";
			saveFileDialog.InitialDirectory = ApplicationSessionInformation.ProjectsPath;

			bool? result = saveFileDialog.ShowDialog();
			if (result == true)
			{
				if (tabItemStreams.ExportToCSV(saveFileDialog.FileName, 0) == true)
				{
					System.Windows.MessageBox.Show(AOTResource.MODULE_EDITOR_MESSAGES_EXPORT_STREAMS_SUCCESS, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
		}


		/// <summary>
		/// Export is enabled only while the grid reports IsReady.
		/// </summary>
		protected static void ExportCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{

			ISEditorTabItemStreams tabItemStreams = sender as ISEditorTabItemStreams;

			e.CanExecute = tabItemStreams.xdg.IsReady;
		}
		#endregion

		#region ---Import---

		public static RoutedCommand ImportCommand = new RoutedCommand();
		protected static void ImportCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ISEditorTabItemStreams tabItemStreams = sender as ISEditorTabItemStreams;
			tabItemStreams.ImportFromCSV();
		}

		protected static void ImportCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		#endregion

		#endregion

		#endregion

		#region ---Public Properties---
		
		/// <summary>
		/// Defaults to null until the constructor assigns the collection it is given.
		/// </summary>
		public static readonly DependencyProperty ScreensProperty =
			DependencyProperty.Register("Screens", typeof(ObservableCollection<ISScreen>),
			typeof(ISEditorTabItemStreams), new UIPropertyMetadata(null));

		public ObservableCollection<ISScreen> Screens
		{
			get { return (ObservableCollection<ISScreen>)base.GetValue(ScreensProperty); }
			set { base.SetValue(ScreensProperty, value); }
		}

		#endregion

		#region --- Constructors ---

		public ISEditorTabItemStreams(Project project, ObservableCollection<ISScreen> screens)
			: base(project)
		{
			Screens = screens;
			// Every stream already in the project gets the same screens collection as the tab.
			foreach (EditorStream stream in project.SimStreams)
			{	// Setta lo screens en el editorStream
				stream.Screens = screens;
			}
			Init();
			//set the HelpId
			SetValue(IS.Core.AOTHelpProvider.HelpIdProperty, "41");
		}

		#endregion

		#region ---Private Methods---

		/// <summary>
		/// Builds a three-row grid: an auto-height toolbar row, a 5-pixel spacer, and a star-sized
		/// row that takes the remaining height for the data grid. Content is assigned last, so if
		/// any step throws, the exception is only logged and the tab is left without content.
		/// </summary>
		private void Init()
		{
			try
			{
				Header = AOTResource.MODULE_EDITOR_STREAMS_TITLE;

				IsCloseButtonVisible = false;
				//No permite Renombrar tab
				CanRename = false;

				Grid gridSimulationStreams = new Grid();
				RowDefinition rowAdd = new RowDefinition();
				rowAdd.Height = GridLength.Auto;
				gridSimulationStreams.RowDefinitions.Add(rowAdd);

				rowAdd = new RowDefinition();
				rowAdd.Height = new GridLength(5);
				gridSimulationStreams.RowDefinitions.Add(rowAdd);

				rowAdd = new RowDefinition();
				gridSimulationStreams.RowDefinitions.Add(rowAdd);

				ColumnDefinition colAdd = new ColumnDefinition();
				gridSimulationStreams.ColumnDefinitions.Add(colAdd);

				StackPanel streamsButtonsPanel = new StackPanel();
				streamsButtonsPanel.Orientation = Orientation.Horizontal;


				#region --- Botón para agregar ---

				StackPanel streamAddButtonPanel = new StackPanel() { Orientation = Orientation.Horizontal };
				streamAddButtonPanel.Children.Add(new Images.Add() { Height = 15 });
				streamAddButtonPanel.Children.Add(new Label() { Content = AOTResource.MODULE_EDITOR_STREAMS_ADD_NEW_STREAM, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center });

				Button btnAddStream = new Button()
				{
					Name = "btnAddStream",
					Content = streamAddButtonPanel,
					
                    HorizontalAlignment = HorizontalAlignment.Left,
					MinHeight = 24
				};
				btnAddStream.Click += new RoutedEventHandler(btnAddStream_Click);
				streamsButtonsPanel.Children.Add(btnAddStream);

				#endregion --- Botón para agregar ---

				#region --- Botón para borrar todos ---

				StackPanel streamDeleteAllButtonPanel = new StackPanel() { Orientation = Orientation.Horizontal };
				streamDeleteAllButtonPanel.Children.Add(new Images.Delete() { Height = 15 });
                streamDeleteAllButtonPanel.Children.Add(new Label() { Content = AOTResource.MODULE_EDITOR_STREAMS_DELETE_ALL_STREAMS, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center });

				Button btnDeleteAllStreams = new Button()
				{
					Name = "btnDeleteAllStreams",
					Content = streamDeleteAllButtonPanel,
					Margin = new Thickness(10, 0, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Left,
					MinHeight = 24
				};
				btnDeleteAllStreams.Click += new RoutedEventHandler(btnDeleteAllStreams_Click);
				streamsButtonsPanel.Children.Add(btnDeleteAllStreams);

				#endregion --- Botón para borrar todos ---

				#region --- Botón para importar simulators streams ---

				StackPanel streamImportAllButtonPanel = new StackPanel() { Orientation = Orientation.Horizontal };
				streamImportAllButtonPanel.Children.Add(new Label() { Content = AOTResource.MODULE_EDITOR_STREAMS_IMPORT_SIMULATORSTREAM, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center });

				Button btnImportStreams = new Button()
				{
					Name = "btnImportStreams",
					Content = streamImportAllButtonPanel,
					Margin = new Thickness(10, 0, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Left,
					MinHeight = 24
				};
				btnImportStreams.Click += new RoutedEventHandler(btnImportStreams_Click);
				// The simulator-import button's visibility follows Project.Globals.ConnectionType
				// through ImportDTVisibilityConverter.
				btnImportStreams.SetBinding(VisibilityProperty, new Binding() { Path = new PropertyPath("Project.Globals.ConnectionType"), Source = this, Converter = new ImportDTVisibilityConverter() });
				streamsButtonsPanel.Children.Add(btnImportStreams);

				#endregion --- Botón para importar simulators streams ---

				gridSimulationStreams.Children.Add(streamsButtonsPanel);
				Grid.SetRow(streamsButtonsPanel, 0);
                // Desde acá comienza el datagrid de streams
                string streamsType = typeof(EditorStream).ToString();
				xdg = new ISXamDataGrid(ISXamDataGrid.ItemType.Stream, streamsType, null);
				FieldLayout lo = CreateFieldLayout();
				xdg.FieldLayouts.Add(lo);

				// Users can also add streams through the grid's own add-new row, which appears
				// below the last record.
				xdg.FieldLayoutSettings.AllowAddNew = true;
				xdg.FieldLayoutSettings.AddNewRecordLocation = AddNewRecordLocation.OnBottom;

				// The binding is one-way. Buttons and imports change Project.SimStreams directly,
				// and the grid reflects those changes.
				xdg.SetBinding(DataPresenterBase.DataSourceProperty, new Binding() { Path = new PropertyPath("Project.SimStreams"), Source = this, Mode = BindingMode.OneWay });
				Project.SimStreams.CollectionChanged += new NotifyCollectionChangedEventHandler(Streams_CollectionChanged);

				// Identificar cuando cambiaron los streams (para grabar el proyecto)
				Project.SimStreams.PropertyChanged += new PropertyChangedEventHandler(Streams_PropertyChanged);
				xdg.ContextMenuOpening += Xdg_ContextMenuOpening;
				// Commits combo-box and checkbox edits as soon as they change.
				xdg.CellChanged += Xdg_CellChanged;

				gridSimulationStreams.Children.Add(xdg);
				Grid.SetRow(xdg, 2);

				#region ---Commands---

				#region ---Export---
				// Binding at class level routes these commands to this handler for any instance
				// reached by the routed event, including from the grid via CommandTarget.
				CommandManager.RegisterClassCommandBinding(typeof(ISEditorTabItemStreams), new CommandBinding(ExportCommand, ExportCommand_Executed, ExportCommand_CanExecute));
				#endregion

				#region ---Import---
				CommandManager.RegisterClassCommandBinding(typeof(ISEditorTabItemStreams), new CommandBinding(ImportCommand, ImportCommand_Executed, ImportCommand_CanExecute));
				#endregion

				#endregion
				Content = gridSimulationStreams;
			}
			catch (Exception ex)
			{
				Injection.WriteLine(ex);
			}
		}

		/// <summary>
		/// Runs when the collection raises PropertyChanged and flags unsaved changes. It does
		/// nothing if DataContext is not an IAOTViewModel.
		/// </summary>
		private void Streams_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (DataContext is IAOTViewModel)
				((IAOTViewModel)DataContext).IsDirty = true;
		}

		/// <summary>
		/// Ending edit mode right away pushes the new combo or checkbox value into the record,
		/// instead of waiting for the cell to lose focus.
		/// </summary>
		private void Xdg_CellChanged(object sender, CellChangedEventArgs e)
		{
			if (e.Cell.Field is ComboBoxField)
			{
				xdg.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
			}
			if (e.Cell.Field is CheckBoxField)
				xdg.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
		}

		/// <summary>
		/// On Add, each new SimStream gets Stream_PropertyChanged attached and is flagged HasError
		/// if its name is null or empty. The dirty flag is set afterwards for every action,
		/// including Remove and Reset.
		/// </summary>
		private void Streams_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				if (e.NewItems != null)
				{
					foreach (var item in e.NewItems)
					{
						if (item is SimStream)
						{
							SimStream editoStream = (SimStream)item;

							editoStream.PropertyChanged += new PropertyChangedEventHandler(Stream_PropertyChanged);

							if (string.IsNullOrEmpty(editoStream.Name))
							{
								editoStream.HasError = true;
							}
						}
					}
				}
			}
				if (DataContext is IAOTViewModel)
					((IAOTViewModel)DataContext).IsDirty = true;
		}

		/// <summary>
		/// Passes the changed stream and the property name on to the collection's
		/// PropertyHasChanged. Senders that are not SimStream are ignored.
		/// </summary>
		private void Stream_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			SimStream stream = sender as SimStream;
			if (stream == null)
				return;

			Project.SimStreams.PropertyHasChanged(stream, e.PropertyName);
		}

		/// <summary>
		/// Defines the grid columns: a hidden, zero-width, collapsed ID; an unbound 25-wide Delete
		/// column with filtering and resizing off, styled later in OnApplyTemplate; and Name,
		/// StreamTableName and StreamType. Those three widths are twice the configured value, so a
		/// HysysVar width of 60 gives Name and StreamType 120 each.
		/// </summary>
		private FieldLayout CreateFieldLayout()
		{
			FieldLayout lo = new FieldLayout();
			Field field;
			#region ---Columnas---

			#region ---HiddenColumns---

			#region ---ID---
			field = new Field();
			field.Name = "ID";
			field.Width = new FieldLength(0);
			field.Label = "ID";
			field.Tag = "ID";
			field.Visibility = Visibility.Collapsed;
			lo.Fields.Add(field);

			#endregion

			#endregion

			#region ---Delete---
			field = new Field();
			field.BindingType = BindingType.UseAlternateBinding;
			field.Width = new FieldLength(25);
			field.Name = "Delete";
			field.Label = "";
			field.AllowRecordFiltering = false;
			field.AllowResize = false;
			lo.Fields.Add(field);
			#endregion

            #region --- Name ---
            field = new Field();
            field.Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.HysysVar * 2);
            field.Label = AOTResource.MODULE_EDITOR_STREAMS_LABELS_HYSYSVAR;
            field.Tag = "Name";
            field.Name = "Name";
            lo.Fields.Add(field);
            #endregion

            #region ---StreamTableName---
            field = new Field();
            field.Width = new FieldLength(ConfigurationData.CurrentConfiguration.StreamWidths.StreamTableName * 2);
            field.Label = AOTResource.MODULE_EDITOR_STREAMS_LABELS_STREAMTABLENAME;
            field.Tag = "StreamTableName";
            field.Name = "StreamTableName";
            lo.Fields.Add(field);
			#endregion

            #region ---StreamType---
            field = new Field();
            field.Width = new FieldLength(ConfigurationData.CurrentConfiguration.TagWidths.HysysVar * 2);
            field.Label = AOTResource.MODULE_EDITOR_STREAMS_LABELS_STREAMTYPE;
            field.Tag = "StreamType";
            field.Name = "StreamType";
            lo.Fields.Add(field);
            #endregion

            FieldSettings settings = new FieldSettings();
			settings.CellClickAction = CellClickAction.SelectRecord;

			#endregion ---Columnas---
			return lo;
		}

		#endregion

		#region ---Public Methods---

		/// <summary>
		/// Takes the header and record text from the grid. If the records text equals the "no
		/// selected streams" message, that message is shown as a warning and the method returns
		/// false. Otherwise it writes the header, CRLF and the records, and logs the path. It also
		/// returns true, without writing anything, when the path or the header is empty. Any
		/// exception is shown, logged and returns false.
		/// </summary>
		public bool ExportToCSV(string path, int exportMode = 0)
		{
			try
			{
				if (string.IsNullOrEmpty(path) == false)
				{
					string header = GridCommandHelper.GetAllHeadersText(xdg);
					string records = GridCommandHelper.GetExportRecordsText(xdg, exportMode);

					if (records.Equals(AOTResource.MESSAGE_EDITOR_NO_SELECTED_STREAMS_EXPORT, StringComparison.InvariantCultureIgnoreCase) == true)
					{
						MessageBox.Show(records, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
						return false;
					}
					else
					{
						if (string.IsNullOrEmpty(header) == false)
						{
							string content = header + "\r\n" + records;
							// Overwrites any existing file and uses Encoding.Unicode (UTF-16), the
							// same encoding ImportFromCSV reads with.
							using (StreamWriter outfile = new StreamWriter(path, false, Encoding.Unicode))
							{
								outfile.Write(content);
							}
							string message = string.Format("Export file saved as: {0}", path);
							Logs.CurrentLog.AddNew(message, LogType.INF);
						}
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
				Logs.CurrentLog.AddNew(ex.Message, LogType.ERR);
				Injection.WriteLine(ex);
				return false;
			}
		}

		/// <summary>
		/// Reads the chosen file line by line and keeps every line that does not match the grid's
		/// header text. Nothing happens if the file is missing or nothing remains. If a record is
		/// selected, the records are imported with isInsert true, otherwise with false. Any
		/// exception shows the import-failure message and is logged.
		/// </summary>
		public void ImportFromCSV()
		{
			try
			{
				Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
				openFileDialog.CheckFileExists = false;
				openFileDialog.Filter = "CSV files (*.csv) | *.csv";
				openFileDialog.InitialDirectory = ApplicationSessionInformation.ProjectsPath;

				bool? result = openFileDialog.ShowDialog();
				if (result == true)
				{
					// The dialog does not check that the file exists, so this check stops a typed
					// name that points to no file.
					if (File.Exists(openFileDialog.FileName) == false)
					{
						return;
					}

					StringBuilder sb = new StringBuilder();
					string headerFields = GridCommandHelper.GetAllHeadersText(xdg);

					using (var reader = new StreamReader(openFileDialog.FileName, Encoding.Unicode))
					{
						string line = null;
						while ((line = reader.ReadLine()) != null)
						{
							// The header is dropped wherever it appears, case-insensitively, not
							// only on the first line. A file written by ExportToCSV therefore
							// passes only its records to the helper.
							if (line.Equals(headerFields, System.StringComparison.InvariantCultureIgnoreCase) == false)
							{
								sb.AppendLine(line.ToString());
							}
						}
					}
					string recordText = sb.ToString();

					if (string.IsNullOrEmpty(recordText) == true)
					{
						return;
					}
					else
					{
						bool flag = false;

						if (xdg.IsRecordSelected)
						{
							flag = GridCommandHelper.ImportToRecords(xdg, recordText, isInsert: true);
						}
						else
						{
							flag = GridCommandHelper.ImportToRecords(xdg, recordText, isInsert: false);
						}

						if (flag == true)
						{
							MessageBox.Show(AOTResource.MODULE_EDITOR_MESSAGES_IMPORT_STREAMS_SUCCESS, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Asterisk);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(AOTResource.MODULE_EDITOR_MESSAGES_IMPORT_STREAMS_FAIL, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
				Logs.CurrentLog.AddNew(ex.Message, LogType.ERR);
				Injection.WriteLine(ex);
			}
		}

		#endregion

		/// <summary>
		/// If DefaultContextMenu is still null, the flag stays false and the items are added on a
		/// later opening. With CommandTarget set to the grid, routing starts there and bubbles up
		/// to this tab's class binding.
		/// </summary>
		private void Xdg_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			if (_HasAddCSVMneu == false)
			{
				if (xdg.DefaultContextMenu != null)
				{
					xdg.DefaultContextMenu.Items.Add(new Separator());
					xdg.DefaultContextMenu.Items.Add(new MenuItem() { Header = AOTResource.MENU_EDITOR_STREAMS_EXPORT, ToolTip = AOTResource.MENU_EDITOR_STREAMS_EXPORT_DESCRIPTION, Command = ExportCommand, CommandTarget = xdg });
					xdg.DefaultContextMenu.Items.Add(new MenuItem() { Header = AOTResource.MENU_EDITOR_STREAMS_IMPORT, ToolTip = AOTResource.MENU_EDITOR_STREAMS_IMPORT_DESCRIPTION, Command = ImportCommand, CommandTarget = xdg });

					_HasAddCSVMneu = true;
				}
			}
		}

		/// <summary>
		/// Matches fields by name and applies styles or templates looked up with FindResource. The
		/// casts require CurrentScreenString to be a ComboBoxField and Tag to be a TemplateField.
		/// Styling happens before the base call.
		/// </summary>
		public override void OnApplyTemplate()
		{
			if (xdg.FieldLayouts != null && xdg.FieldLayouts.Count > 0 && xdg.FieldLayouts[0] != null)
			{
				foreach (Field field in xdg.FieldLayouts[0].Fields)
				{
					if (field.Name == "CurrentScreenString")
					{
						((field as ComboBoxField)).EditorStyle = (Style)FindResource("screensStyle");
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
		/// Clears every stream at once. The collection's change event then marks the project dirty.
		/// </summary>
		private void btnDeleteAllStreams_Click(object sender, RoutedEventArgs e)
		{
            Project.SimStreams.Clear();
        }

		/// <summary>
		/// Needs a non-empty temp folder path and case name, and the case file must exist in that
		/// folder. Otherwise a warning is shown and no import window is created.
		/// </summary>
		private void btnImportStreams_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (string.IsNullOrEmpty(Project.TempFolderPath) == true || string.IsNullOrEmpty(Project.Globals.CaseName) == true ||
					File.Exists(Path.Combine(Project.TempFolderPath, Project.Globals.CaseName)) == false)
				{
					MessageBox.Show(AOTResource.MODULE_EDITOR_MESSAGES_IMPORT_TAGS_NO_HYSYS, AOTResource.MODULE_EDITOR_STREAMS_IMPORT_SIMULATORSTREAM, MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				ISStreamImportWindow window = new ISStreamImportWindow();
				window.EstablishCommunication(this.Project);
			}
			catch (Exception)
			{

			}
		}


		/// <summary>
		/// Nothing happens when there is no selection. The record of each selected cell is selected
		/// too, so a selection of cells alone still deletes the rows that hold them.
		/// </summary>
		private void btnDeleteSelStreams_Click(object sender, RoutedEventArgs e)
		{
			if (xdg.SelectedItems.Count() == 0)
			{
				return;
			}

			if (xdg.SelectedItems.Cells != null && xdg.SelectedItems.Cells.Count > 0)
			{
				foreach (Cell cell in xdg.SelectedItems.Cells)
				{
					cell.Record.IsSelected = true;
				}
			}

			xdg.ExecuteCommand(DataPresenterCommands.DeleteSelectedDataRecords);
		}

		/// <summary>
		/// Adds a stream to the collection, then moves to the last record so the new row comes into
		/// view.
		/// </summary>
		private void btnAddStream_Click(object sender, RoutedEventArgs e)
		{
            Project.SimStreams.AddNew(true);
			xdg.ExecuteCommand(DataPresenterCommands.RecordLastOverall);
		}
	}
}
