// Stand-in for the vendor data grid (Infragistics.Windows.DataPresenter): a WPF DataGrid showing the DataSource rows
// with the columns of its first FieldLayout, keeping records, cell/record/field selection and the grid commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;

namespace Infragistics.Windows.DataPresenter
{
    public class DataPresenterBase : DataGrid
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(IEnumerable), typeof(DataPresenterBase),
            new FrameworkPropertyMetadata(null, (d, e) => ((DataPresenterBase)d).ItemsSource = (IEnumerable)e.NewValue));

        private readonly HashSet<FieldLayout> _InitializedLayouts = new HashSet<FieldLayout>();
        private Dictionary<object, DataRecord> _RecordsByItem = new Dictionary<object, DataRecord>();
        private bool _Syncing;

        public DataPresenterBase()
        {
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            SelectionUnit = DataGridSelectionUnit.CellOrRowHeader;
            SelectedItems = new SelectedItemHolder(this);
            FieldLayouts.CollectionChanged += FieldLayouts_CollectionChanged;
            ((INotifyCollectionChanged)Items).CollectionChanged += Items_CollectionChanged;
            SelectedCellsChanged += (s, e) => PullSelection();
            BeginningEdit += OnBeginningEdit;
            CellEditEnding += OnCellEditEnding;
            CurrentCellChanged += OnCurrentCellChanged;
            Sorting += OnSorting;
            // Any number type other than None numbers rows from 1 by position in this stub, while
            // the vendor types choose between different indexes such as visible or data item
            // index.
            LoadingRow += (s, e) => e.Row.Header = FieldLayoutSettings.RecordSelectorNumberType == RecordSelectorNumberType.None ? null : (object)(e.Row.GetIndex() + 1);
            Loaded += (s, e) => RefreshLayout();
        }

        public event EventHandler<CellChangedEventArgs> CellChanged;
        public event EventHandler<EditModeEndedEventArgs> EditModeEnded;
        public event EventHandler<EditModeStartingEventArgs> EditModeStarting;
        public event EventHandler<FieldLayoutInitializingEventArgs> FieldLayoutInitializing;
        public event EventHandler<InitializeRecordEventArgs> InitializeRecord;
#pragma warning disable 67
        /// <summary>
        /// Never raised in this stub, unlike the vendor grid, which raises it when the user changes
        /// a record filter.
        /// </summary>
        public event EventHandler<RecordFilterChangingEventArgs> RecordFilterChanging;
#pragma warning restore 67
        public event EventHandler<SelectedItemsChangingEventArgs> SelectedItemsChanging;

        public IEnumerable DataSource
        {
            get { return (IEnumerable)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        public FieldLayoutCollection FieldLayouts { get; } = new FieldLayoutCollection();

        public FieldLayout DefaultFieldLayout
        {
            get { return FieldLayouts.Count > 0 ? FieldLayouts[0] : null; }
        }

        public FieldLayoutSettings FieldLayoutSettings { get; set; } = new FieldLayoutSettings();

        public FieldSettings FieldSettings { get; set; } = new FieldSettings();

        public RecordCollection Records { get; } = new RecordCollection();

        public new SelectedItemHolder SelectedItems { get; }

        /// <summary>
        /// Stored but never read, so no group-by area is shown in this stub, unlike the vendor
        /// grid.
        /// </summary>
        public GroupByAreaLocation GroupByAreaLocation { get; set; }

        public Record ActiveRecord
        {
            get { return RecordFor(CurrentItem); }
            set
            {
                var item = (value as DataRecord)?.DataItem;
                CurrentItem = item;
                if (item != null)
                {
                    ScrollIntoView(item);
                }
            }
        }

        public object ActiveDataItem
        {
            get { return CurrentItem; }
            set { ActiveRecord = RecordFor(value); }
        }

        /// <summary>
        /// Only six commands do anything here and any other returns false, unlike the vendor grid,
        /// which handles the whole DataPresenterCommands set.
        /// </summary>
        public bool ExecuteCommand(RoutedCommand command)
        {
            if (command == DataPresenterCommands.EndEditModeAndAcceptChanges)
            {
                return CommitEdit(DataGridEditingUnit.Cell, true);
            }
            if (command == DataPresenterCommands.CellNextByTab)
            {
                return MoveToNextCell();
            }
            if (command == DataPresenterCommands.RecordLastOverall)
            {
                ActiveRecord = Records.LastOrDefault();
                return Records.Count > 0;
            }
            if (command == DataPresenterCommands.DeleteSelectedDataRecords)
            {
                return DeleteSelectedRecords();
            }
            if (command == DataPresenterCommands.ClearCellContents)
            {
                var cells = SelectedItems.Cells.Concat(SelectedItems.Records.OfType<DataRecord>().SelectMany(r => r.Cells)).Where(c => c.Field.CanEdit).ToList();
                foreach (var cell in cells)
                {
                    cell.Value = null;
                }
                return cells.Count > 0;
            }
            if (command == DataPresenterCommands.Paste)
            {
                return PasteFromClipboard();
            }
            return false;
        }

        internal DataRecord RecordFor(object item)
        {
            DataRecord record;
            return item != null && _RecordsByItem.TryGetValue(item, out record) ? record : null;
        }

        internal Cell CellFor(object item, DataGridColumn column)
        {
            var field = (column as FieldColumn)?.Field;
            return field == null ? null : RecordFor(item)?.Cells[field];
        }

        internal void RaiseCellChanged(Cell cell)
        {
            CellChanged?.Invoke(this, new CellChangedEventArgs(cell));
        }

        internal void RefreshLayout()
        {
            if (!IsLoaded)
            {
                return;
            }
            var layout = DefaultFieldLayout;
            if (layout == null && FieldLayoutSettings.AutoGenerateFields != false && Records.Count > 0)
            {
                layout = new FieldLayout();
                foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(((DataRecord)Records[0]).DataItem))
                {
                    layout.Fields.Add(new Field { Name = prop.Name, Label = prop.Name });
                }
                FieldLayouts.Add(layout);
                return;
            }
            Columns.Clear();
            if (layout == null)
            {
                return;
            }
            if (_InitializedLayouts.Add(layout))
            {
                FieldLayoutInitializing?.Invoke(this, new FieldLayoutInitializingEventArgs(layout));
            }
            var settings = FieldLayoutSettings;
            CanUserAddRows = settings.AllowAddNew == true;
            AlternationCount = settings.HighlightAlternateRecords == true ? 2 : 0;
            // Alternate rows get a fixed AliceBlue background in this stub rather than a brush
            // from the grid's theme.
            AlternatingRowBackground = settings.HighlightAlternateRecords == true ? Brushes.AliceBlue : null;
            RowStyle = settings.DataRecordPresenterStyle ?? RowStyle;
            HeadersVisibility = settings.RecordSelectorNumberType == RecordSelectorNumberType.None ? DataGridHeadersVisibility.Column : DataGridHeadersVisibility.All;
            // Any value other than None turns on copying and pasting alike in this stub, where the
            // vendor flags grant copy, cut, paste and clearing separately.
            ClipboardCopyMode = settings.AllowClipboardOperations == AllowClipboardOperations.None ? DataGridClipboardCopyMode.None
                : settings.CopyFieldLabelsToClipboard == true ? DataGridClipboardCopyMode.IncludeHeader : DataGridClipboardCopyMode.ExcludeHeader;
            foreach (var field in layout.Fields)
            {
                Columns.Add(new FieldColumn(field));
            }
            foreach (var record in Records)
            {
                InitializeRecord?.Invoke(this, new InitializeRecordEventArgs(record));
            }
            ApplyFilters();
        }

        internal void ApplyFilters()
        {
            var filters = DefaultFieldLayout?.RecordFilters.Where(f => f.Conditions.Count > 0).ToList();
            if (Items.CanFilter)
            {
                Items.Filter = filters == null || filters.Count == 0 ? null : (Predicate<object>)(item => filters.All(f => f.Matches(item)));
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataRecordPresenter();
        }

        private void FieldLayouts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var layout in FieldLayouts)
            {
                layout.Owner = this;
            }
            RefreshLayout();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex == Records.Count && !e.NewItems.Contains(CollectionView.NewItemPlaceholder))
            {
                foreach (var item in e.NewItems)
                {
                    var record = RecordFor(item) ?? new DataRecord(this, item);
                    _RecordsByItem[item] = record;
                    Records.Add(record);
                    if (DefaultFieldLayout != null)
                    {
                        InitializeRecord?.Invoke(this, new InitializeRecordEventArgs(record));
                    }
                }
                if (DefaultFieldLayout == null)
                {
                    RefreshLayout();
                }
                return;
            }
            var old = _RecordsByItem;
            _RecordsByItem = new Dictionary<object, DataRecord>();
            var records = new List<Record>();
            var added = new List<Record>();
            foreach (var item in Items)
            {
                if (item == CollectionView.NewItemPlaceholder)
                {
                    continue;
                }
                DataRecord record;
                if (!old.TryGetValue(item, out record) && !_RecordsByItem.TryGetValue(item, out record))
                {
                    record = new DataRecord(this, item);
                    added.Add(record);
                }
                _RecordsByItem[item] = record;
                records.Add(record);
            }
            Records.ReplaceAll(records);
            _Syncing = true;
            try
            {
                SelectedItems.Records.ReplaceAll(SelectedItems.Records.Where(r => _RecordsByItem.ContainsKey(((DataRecord)r).DataItem)).ToList());
                SelectedItems.Cells.ReplaceAll(SelectedItems.Cells.Where(c => _RecordsByItem.ContainsKey(c.Record.DataItem)).ToList());
            }
            finally
            {
                _Syncing = false;
            }
            if (DefaultFieldLayout != null)
            {
                foreach (var record in added)
                {
                    InitializeRecord?.Invoke(this, new InitializeRecordEventArgs(record));
                }
            }
            else if (records.Count > 0)
            {
                RefreshLayout();
            }
        }

        private void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            var cell = CellFor(e.Row.Item, e.Column);
            if (cell == null || !cell.Field.CanEdit)
            {
                e.Cancel = true;
                return;
            }
            var args = new EditModeStartingEventArgs(cell);
            EditModeStarting?.Invoke(this, args);
            e.Cancel = args.Cancel;
        }

        private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var cell = CellFor(e.Row.Item, e.Column);
            if (cell != null)
            {
                Dispatcher.BeginInvoke(new Action(() => EditModeEnded?.Invoke(this, new EditModeEndedEventArgs(cell))));
            }
        }

        private void OnCurrentCellChanged(object sender, EventArgs e)
        {
            if (FieldSettings.CellClickAction == CellClickAction.EditCell && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                Dispatcher.BeginInvoke(new Action(() => BeginEdit()));
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None)
            {
                CommitEdit(DataGridEditingUnit.Cell, true);
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        private void OnSorting(object sender, DataGridSortingEventArgs e)
        {
            var field = (e.Column as FieldColumn)?.Field;
            if (field == null || FieldSettings.LabelClickAction != LabelClickAction.SelectField)
            {
                return;
            }
            e.Handled = true;
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                SelectedItems.Records.Clear();
                SelectedItems.Cells.Clear();
                SelectedItems.Fields.Clear();
            }
            if (!SelectedItems.Fields.Contains(field))
            {
                SelectedItems.Fields.Add(field);
            }
        }

        internal void PushSelection()
        {
            if (_Syncing)
            {
                return;
            }
            _Syncing = true;
            try
            {
                UnselectAllCells();
                foreach (var record in SelectedItems.Records.OfType<DataRecord>())
                {
                    base.SelectedItems.Add(record.DataItem);
                }
                var cells = SelectedItems.Cells.Concat(SelectedItems.Fields.SelectMany(f => Records.OfType<DataRecord>().Select(r => r.Cells[f])));
                foreach (var cell in cells)
                {
                    var column = Columns.OfType<FieldColumn>().FirstOrDefault(c => c.Field == cell.Field);
                    var info = new DataGridCellInfo(cell.Record.DataItem, column);
                    if (column != null && !SelectedCells.Contains(info))
                    {
                        SelectedCells.Add(info);
                    }
                }
            }
            finally
            {
                _Syncing = false;
            }
        }

        private void PullSelection()
        {
            if (_Syncing)
            {
                return;
            }
            var selection = new SelectedItemHolder(null);
            foreach (var item in base.SelectedItems)
            {
                var record = RecordFor(item);
                if (record != null)
                {
                    selection.Records.Add(record);
                }
            }
            var rows = new HashSet<Record>(selection.Records);
            foreach (var info in SelectedCells)
            {
                var cell = CellFor(info.Item, info.Column);
                if (cell != null && !rows.Contains(cell.Record) && !SelectedItems.Fields.Contains(cell.Field))
                {
                    selection.Cells.Add(cell);
                }
            }
            var args = new SelectedItemsChangingEventArgs(selection);
            SelectedItemsChanging?.Invoke(this, args);
            if (args.Cancel)
            {
                PushSelection();
                return;
            }
            _Syncing = true;
            try
            {
                SelectedItems.Records.ReplaceAll(selection.Records);
                SelectedItems.Cells.ReplaceAll(selection.Cells);
                if (SelectedCells.Count == 0)
                {
                    SelectedItems.Fields.Clear();
                }
            }
            finally
            {
                _Syncing = false;
            }
        }

        private bool MoveToNextCell()
        {
            CommitEdit(DataGridEditingUnit.Cell, true);
            var columns = Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList();
            if (columns.Count == 0 || Records.Count == 0)
            {
                return false;
            }
            int row = Math.Max(0, Records.IndexOf(RecordFor(CurrentItem)));
            int col = columns.IndexOf(CurrentColumn) + 1;
            if (col >= columns.Count)
            {
                if (row + 1 >= Records.Count)
                {
                    return false;
                }
                col = 0;
                row++;
            }
            var item = ((DataRecord)Records[row]).DataItem;
            CurrentCell = new DataGridCellInfo(item, columns[col]);
            ScrollIntoView(item, columns[col]);
            SelectedItems.Records.Clear();
            SelectedItems.Cells.ReplaceAll(new[] { CellFor(item, columns[col]) }.Where(c => c != null).ToList());
            return true;
        }

        private bool DeleteSelectedRecords()
        {
            var view = (IEditableCollectionView)Items;
            var items = SelectedItems.Records.OfType<DataRecord>().Select(r => r.DataItem).ToList();
            if (FieldLayoutSettings.AllowDelete == false || items.Count == 0 || !view.CanRemove)
            {
                return false;
            }
            CommitEdit(DataGridEditingUnit.Row, true);
            foreach (var item in items)
            {
                view.Remove(item);
            }
            return true;
        }

        private bool PasteFromClipboard()
        {
            if (FieldLayoutSettings.AllowClipboardOperations == AllowClipboardOperations.None || !Clipboard.ContainsText())
            {
                return false;
            }
            var fields = Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).OfType<FieldColumn>().Select(c => c.Field).ToList();
            var first = SelectedItems.Cells.OrderBy(c => c.Record.Index).ThenBy(c => fields.IndexOf(c.Field)).FirstOrDefault();
            int row = first?.Record.Index ?? SelectedItems.Records.Select(r => r.Index).DefaultIfEmpty(-1).Min();
            int col = first == null ? 0 : fields.IndexOf(first.Field);
            if (row < 0 || col < 0)
            {
                return false;
            }
            var lines = Clipboard.GetText().Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
            for (int i = 0; i < lines.Length && row + i < Records.Count; i++)
            {
                var values = lines[i].Split('\t');
                for (int j = 0; j < values.Length && col + j < fields.Count; j++)
                {
                    var cell = ((DataRecord)Records[row + i]).Cells[fields[col + j]];
                    if (cell.Field.CanEdit)
                    {
                        cell.Value = values[j];
                    }
                }
            }
            return true;
        }

        public class SelectedItemHolder : IEnumerable<object>
        {
            internal SelectedItemHolder(DataPresenterBase owner)
            {
                if (owner != null)
                {
                    Records.CollectionChanged += (s, e) => owner.PushSelection();
                    Cells.CollectionChanged += (s, e) => owner.PushSelection();
                    Fields.CollectionChanged += (s, e) => owner.PushSelection();
                }
            }

            public SelectedRecordCollection Records { get; } = new SelectedRecordCollection();
            public SelectedCellCollection Cells { get; } = new SelectedCellCollection();
            public SelectedFieldCollection Fields { get; } = new SelectedFieldCollection();

            public IEnumerator<object> GetEnumerator()
            {
                return Records.Cast<object>().Concat(Cells).Concat(Fields).GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }

    public class XamDataGrid : DataPresenterBase
    {
    }

    public class SelectedRecordCollection : RecordCollection
    {
    }

    public class SelectedCellCollection : SelectionCollection<Cell>
    {
    }

    public class SelectedFieldCollection : SelectionCollection<Field>
    {
    }

    public class SelectionCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        public void AddRange(T[] items)
        {
            foreach (var item in items)
            {
                if (!Contains(item))
                {
                    Items.Add(item);
                }
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        internal void ReplaceAll(IEnumerable<T> items)
        {
            var list = items.ToList();
            Items.Clear();
            foreach (var item in list)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    public class CellValuePresenter : ContentControl
    {
        internal CellValuePresenter(Cell cell)
        {
            Cell = cell;
        }

        public Cell Cell { get; }
        public Field Field => Cell?.Field;
        public DataRecord Record => Cell?.Record;
        public ValueEditor Editor { get; internal set; }

        public bool IsSelected
        {
            get { return Cell != null && Record.Owner.SelectedItems.Cells.Contains(Cell); }
            set
            {
                if (Cell == null || value == IsSelected)
                {
                    return;
                }
                if (value)
                {
                    Record.Owner.SelectedItems.Cells.Add(Cell);
                }
                else
                {
                    Record.Owner.SelectedItems.Cells.Remove(Cell);
                }
            }
        }

        public bool IsFieldSelected
        {
            get { return Cell != null && Record.Owner.SelectedItems.Fields.Contains(Field); }
        }

        public bool IsActive
        {
            get { return Cell != null && Record.Owner.CurrentCell.Item == Record.DataItem && (Record.Owner.CurrentColumn as FieldColumn)?.Field == Field; }
            set
            {
                var grid = Record?.Owner;
                var column = grid?.Columns.OfType<FieldColumn>().FirstOrDefault(c => c.Field == Field);
                if (value && column != null)
                {
                    grid.CurrentCell = new DataGridCellInfo(Record.DataItem, column);
                }
            }
        }
    }

    public class DataRecordPresenter : DataGridRow
    {
        public Record Record
        {
            get { return (ItemsControl.ItemsControlFromItemContainer(this) as DataPresenterBase)?.RecordFor(Item); }
        }

        public bool IsActive
        {
            get { return Record != null && Record.IsActive; }
            set
            {
                if (Record != null)
                {
                    Record.IsActive = value;
                }
            }
        }

        public bool IsFilterRecord
        {
            // RecordFor only yields DataRecord objects, so this is false for every row in this
            // stub, unlike the vendor grid, whose filter record row reports true.
            get { return Record is FilterRecord; }
        }

        public bool IsHeaderRecord
        {
            // Fixed to false in this stub; in the vendor grid it is true for header records.
            get { return false; }
        }
    }

    /// <summary>
    /// Only six of the vendor's data presenter commands exist in this stub.
    /// </summary>
    public static class DataPresenterCommands
    {
        public static readonly RoutedCommand CellNextByTab = new RoutedCommand("CellNextByTab", typeof(DataPresenterCommands));
        public static readonly RoutedCommand ClearCellContents = new RoutedCommand("ClearCellContents", typeof(DataPresenterCommands));
        public static readonly RoutedCommand DeleteSelectedDataRecords = new RoutedCommand("DeleteSelectedDataRecords", typeof(DataPresenterCommands));
        public static readonly RoutedCommand EndEditModeAndAcceptChanges = new RoutedCommand("EndEditModeAndAcceptChanges", typeof(DataPresenterCommands));
        public static readonly RoutedCommand Paste = new RoutedCommand("Paste", typeof(DataPresenterCommands));
        public static readonly RoutedCommand RecordLastOverall = new RoutedCommand("RecordLastOverall", typeof(DataPresenterCommands));
    }

    /// <summary>Column showing one Field: a CellValuePresenter in display mode, an editor fitting the field in edit mode.</summary>
    internal class FieldColumn : DataGridColumn
    {
        public FieldColumn(Field field)
        {
            Field = field;
            Header = field.Label ?? field.Name;
            Visibility = field.Visibility;
            IsReadOnly = !field.CanEdit;
            CanUserResize = field.AllowResize ?? true;
            CanUserSort = !field.IsUnbound;
            SortMemberPath = field.IsUnbound ? null : field.Name;
            if (field.Width.HasValue)
            {
                Width = new DataGridLength(field.Width.Value.Value, field.Width.Value.UnitType == FieldLengthUnitType.Star ? DataGridLengthUnitType.Star : DataGridLengthUnitType.Pixel);
            }
        }

        public Field Field { get; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var record = ((DataPresenterBase)DataGridOwner).RecordFor(dataItem);
            var presenter = new CellValuePresenter(record?.Cells[Field]);
            if (record == null)
            {
                return presenter;
            }
            if (Field.ResolvedCellStyle != null)
            {
                presenter.Style = Field.ResolvedCellStyle;
            }
            var binding = Field.CreateBinding(record);
            binding.Mode = BindingMode.OneWay;
            if (Field is TemplateField)
            {
                presenter.Content = dataItem;
                presenter.ContentTemplate = ((TemplateField)Field).DisplayTemplate;
            }
            else if (Field is CheckBoxField)
            {
                var box = new CheckBox { IsHitTestVisible = false, Focusable = false, HorizontalAlignment = HorizontalAlignment.Center };
                box.SetBinding(ToggleButton.IsCheckedProperty, binding);
                presenter.Content = box;
            }
            else
            {
                var text = new TextBlock();
                text.SetBinding(TextBlock.TextProperty, binding);
                presenter.Content = text;
            }
            return presenter;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var grid = (DataPresenterBase)DataGridOwner;
            var record = grid.RecordFor(dataItem);
            if (record == null || Field is TemplateField)
            {
                return GenerateElement(cell, dataItem);
            }
            var target = record.Cells[Field];
            var binding = Field.CreateBinding(record);
            FrameworkElement editor;
            if (Field is ComboBoxField)
            {
                var comboField = (ComboBoxField)Field;
                var combo = new XamComboEditor();
                if (comboField.ItemsSource != null)
                {
                    combo.ItemsSource = comboField.ItemsSource;
                }
                if (comboField.EditorStyle != null && comboField.EditorStyle.TargetType.IsInstanceOfType(combo))
                {
                    combo.Style = comboField.EditorStyle;
                }
                combo.SetBinding(Selector.SelectedItemProperty, binding);
                combo.SelectionChanged += (s, e) => grid.RaiseCellChanged(target);
                editor = combo;
            }
            else if (Field is CheckBoxField)
            {
                var box = new CheckBox { HorizontalAlignment = HorizontalAlignment.Center };
                box.SetBinding(ToggleButton.IsCheckedProperty, binding);
                box.Click += (s, e) => grid.RaiseCellChanged(target);
                editor = box;
            }
            else
            {
                var text = new XamTextEditor();
                text.SetBinding(TextBox.TextProperty, binding);
                text.TextChanged += (s, e) => grid.RaiseCellChanged(target);
                editor = text;
            }
            return new CellValuePresenter(target) { Content = editor, Editor = editor as ValueEditor };
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            var editor = (editingElement as ContentControl)?.Content as UIElement;
            editor?.Focus();
            (editor as TextBox)?.SelectAll();
            var box = editor as CheckBox;
            var cell = (editingElement as CellValuePresenter)?.Cell;
            if (box != null && cell != null && editingEventArgs is MouseButtonEventArgs)
            {
                box.IsChecked = box.IsChecked != true;
                ((DataPresenterBase)DataGridOwner).RaiseCellChanged(cell);
            }
            return null;
        }

        protected override bool CommitCellEdit(FrameworkElement editingElement)
        {
            var editor = (editingElement as ContentControl)?.Content as DependencyObject;
            if (editor != null)
            {
                foreach (var property in new[] { TextBox.TextProperty, Selector.SelectedItemProperty, ToggleButton.IsCheckedProperty })
                {
                    BindingOperations.GetBindingExpression(editor, property)?.UpdateSource();
                }
            }
            return true;
        }
    }
}
