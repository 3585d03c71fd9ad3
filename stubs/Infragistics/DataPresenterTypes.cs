// Stand-in for the vendor data presenter's layout, record, cell and settings types (Infragistics.Windows.DataPresenter).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Infragistics.Windows.Controls;

namespace Infragistics.Windows.DataPresenter
{
    public enum BindingType { Default, Unbound, UseAlternateBinding, Text }
    public enum CellClickAction { Default, EditCell, SelectCell, SelectRecord }
    public enum FieldLengthUnitType { Pixel, Star }
    public enum RecordSelectorNumberType { Default, None, DataItemIndex }
    public enum AddNewRecordLocation { Default, OnBottom }
    public enum FilterUIType { Default, FilterRecord, LabelIcons }
    public enum AllowClipboardOperations { All, None }
    public enum LabelClickAction { Default, SelectField, SortByMultipleFieldsTriState }
    public enum FixedFieldLocation { Scrollable, FixedToNearEdge }
    public enum AllowFieldFixing { No, NearOrFar }
    public enum FixedFieldUIType { Default, Button }
    public enum ExpandableFieldRecordHeaderDisplayMode { Default, NeverDisplayHeader }
    public enum LabelLocation { Default, SeparateHeader }
    public enum GroupByAreaLocation { Default, None }

    public struct FieldLength
    {
        public FieldLength(double value) : this(value, FieldLengthUnitType.Pixel)
        {
        }

        public FieldLength(double value, FieldLengthUnitType unitType)
        {
            Value = value;
            UnitType = unitType;
        }

        public double Value { get; }

        public FieldLengthUnitType UnitType { get; }
    }

    public class FieldSettings
    {
        public bool? AllowEdit { get; set; }
        public AllowFieldFixing AllowFixing { get; set; }
        public bool? AllowRecordFiltering { get; set; }
        public bool? AllowSummaries { get; set; }
        public CellClickAction CellClickAction { get; set; }
        public Style CellValuePresenterStyle { get; set; }
        public ExpandableFieldRecordHeaderDisplayMode ExpandableFieldRecordHeaderDisplayMode { get; set; }
        public ComparisonOperator FilterOperatorDefaultValue { get; set; }
        public bool? IsAutoEditModeEnabled { get; set; }
        public LabelClickAction LabelClickAction { get; set; }
        public TextWrapping? LabelTextWrapping { get; set; }
    }

    public class FieldLayoutSettings
    {
        public AddNewRecordLocation AddNewRecordLocation { get; set; }
        public bool? AllowAddNew { get; set; }
        public AllowClipboardOperations AllowClipboardOperations { get; set; }
        public bool? AllowDelete { get; set; }
        public bool? AutoGenerateFields { get; set; }
        public bool? CopyFieldLabelsToClipboard { get; set; }
        public Style DataRecordCellAreaStyle { get; set; }
        public Style DataRecordPresenterStyle { get; set; }
        public FilterUIType FilterUIType { get; set; }
        public FixedFieldUIType FixedFieldUIType { get; set; }
        public Style HeaderPrefixAreaStyle { get; set; }
        public bool? HighlightAlternateRecords { get; set; }
        public RecordSelectorNumberType RecordSelectorNumberType { get; set; }
        public LabelLocation LabelLocation { get; set; }
    }

    public class Field
    {
        private FieldSettings _Settings;

        public string Name { get; set; }
        public object Label { get; set; }
        public object Tag { get; set; }
        public FieldLength? Width { get; set; }
        public Visibility Visibility { get; set; } = Visibility.Visible;
        public bool? AllowEdit { get; set; }
        public bool? AllowRecordFiltering { get; set; }
        public bool? AllowResize { get; set; }
        public BindingType BindingType { get; set; }
        public Binding AlternateBinding { get; set; }
        public Style CellValuePresenterStyle { get; set; }
        public FixedFieldLocation FixedLocation { get; set; }
        public string Format { get; set; }
        public FieldLayout Owner { get; internal set; }

        public FieldSettings Settings
        {
            get { return _Settings ?? (_Settings = new FieldSettings()); }
            set { _Settings = value; }
        }

        /// <summary>True when the field's values are lists (child rows) rather than single values.</summary>
        public bool IsExpandableResolved
        {
            get
            {
                var item = Owner?.Owner?.Records.OfType<DataRecord>().Select(r => r.DataItem).FirstOrDefault();
                var prop = item == null || Name == null ? null : TypeDescriptor.GetProperties(item)[Name];
                return prop != null && prop.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(prop.PropertyType);
            }
        }

        internal bool IsUnbound
        {
            get { return BindingType == BindingType.Unbound; }
        }

        internal bool CanEdit
        {
            get
            {
                var grid = Owner?.Owner;
                return AllowEdit ?? _Settings?.AllowEdit ?? Owner?.FieldSettings.AllowEdit ?? grid?.FieldSettings.AllowEdit ?? true;
            }
        }

        /// <summary>True when the field's cells cannot be edited.</summary>
        public bool? IsReadOnly
        {
            get { return !CanEdit; }
        }

        internal Style ResolvedCellStyle
        {
            get
            {
                return CellValuePresenterStyle ?? _Settings?.CellValuePresenterStyle ?? Owner?.FieldSettings.CellValuePresenterStyle
                    ?? Owner?.Owner?.FieldSettings.CellValuePresenterStyle;
            }
        }

        internal Binding CreateBinding(DataRecord record)
        {
            if (IsUnbound)
            {
                return new Binding("Value") { Source = record.Cells[this], Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.Explicit };
            }
            var source = BindingType == BindingType.UseAlternateBinding && AlternateBinding != null ? AlternateBinding : null;
            var binding = new Binding(source?.Path?.Path ?? Name)
            {
                Source = record.DataItem,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                StringFormat = Format
            };
            if (source != null)
            {
                binding.Converter = source.Converter;
                binding.ConverterParameter = source.ConverterParameter;
                binding.Mode = source.Mode == BindingMode.Default ? BindingMode.TwoWay : source.Mode;
                binding.StringFormat = source.StringFormat ?? Format;
            }
            if (binding.Mode == BindingMode.TwoWay && (string.IsNullOrEmpty(binding.Path.Path) || binding.Path.Path == "."))
            {
                binding.Mode = BindingMode.OneWay;
            }
            return binding;
        }
    }

    public class ComboBoxField : Field
    {
        public Style EditorStyle { get; set; }
        public IEnumerable ItemsSource { get; set; }
    }

    public class CheckBoxField : Field
    {
    }

    public class DateTimeField : Field
    {
        public string Mask { get; set; }
    }

    public class TemplateField : Field
    {
        public DataTemplate DisplayTemplate { get; set; }
    }

    public class FieldCollection : ObservableCollection<Field>
    {
        private readonly FieldLayout _Owner;

        internal FieldCollection(FieldLayout owner)
        {
            _Owner = owner;
        }

        public Field this[string name]
        {
            get { return this.FirstOrDefault(f => f.Name == name); }
        }

        protected override void InsertItem(int index, Field item)
        {
            item.Owner = _Owner;
            base.InsertItem(index, item);
        }
    }

    [ContentProperty("Fields")]
    public class FieldLayout
    {
        public FieldLayout()
        {
            Fields = new FieldCollection(this);
            Fields.CollectionChanged += (s, e) => Owner?.RefreshLayout();
            RecordFilters.CollectionChanged += (s, e) => Owner?.ApplyFilters();
        }

        public FieldCollection Fields { get; }
        public FieldSettings FieldSettings { get; } = new FieldSettings();
        public FieldLayoutSettings Settings { get; } = new FieldLayoutSettings();
        public ObservableCollection<RecordFilter> RecordFilters { get; } = new ObservableCollection<RecordFilter>();
        public DataPresenterBase Owner { get; internal set; }
    }

    public class FieldLayoutCollection : ObservableCollection<FieldLayout>
    {
    }

    public class RecordFilter
    {
        public string FieldName { get; set; }
        public ObservableCollection<ComparisonCondition> Conditions { get; } = new ObservableCollection<ComparisonCondition>();

        internal bool Matches(object item)
        {
            var value = TypeDescriptor.GetProperties(item)[FieldName ?? string.Empty]?.GetValue(item);
            return Conditions.All(c => c.IsMatch(value));
        }
    }

    public abstract class Record
    {
        internal Record(DataPresenterBase owner)
        {
            Owner = owner;
        }

        public DataPresenterBase Owner { get; }

        public int Index
        {
            get { return Owner.Records.IndexOf(this); }
        }

        public bool IsSelected
        {
            get { return Owner.SelectedItems.Records.Contains(this); }
            set
            {
                if (value && !IsSelected)
                {
                    Owner.SelectedItems.Records.Add(this);
                }
                else if (!value)
                {
                    Owner.SelectedItems.Records.Remove(this);
                }
            }
        }

        public bool IsActive
        {
            get { return Owner.ActiveRecord == this; }
            set
            {
                if (value)
                {
                    Owner.ActiveRecord = this;
                }
            }
        }
    }

    public class DataRecord : Record
    {
        internal DataRecord(DataPresenterBase owner, object dataItem) : base(owner)
        {
            DataItem = dataItem;
            Cells = new CellCollection(this);
        }

        public object DataItem { get; }
        public CellCollection Cells { get; }
    }

    public class FilterRecord : Record
    {
        internal FilterRecord(DataPresenterBase owner) : base(owner)
        {
        }
    }

    public class RecordCollection : SelectionCollection<Record>
    {
    }

    public class CellCollection : IEnumerable<Cell>
    {
        private readonly DataRecord _Record;
        private readonly Dictionary<Field, Cell> _Cells = new Dictionary<Field, Cell>();

        internal CellCollection(DataRecord record)
        {
            _Record = record;
        }

        public Cell this[Field field]
        {
            get
            {
                Cell cell;
                if (!_Cells.TryGetValue(field, out cell))
                {
                    cell = new Cell(_Record, field);
                    _Cells[field] = cell;
                }
                return cell;
            }
        }

        public Cell this[string name]
        {
            get
            {
                var field = _Record.Owner.DefaultFieldLayout?.Fields[name];
                if (field == null)
                {
                    throw new ArgumentException("No field named " + name, "name");
                }
                return this[field];
            }
        }

        public IEnumerator<Cell> GetEnumerator()
        {
            // This stub takes cells only from the grid's DefaultFieldLayout and yields none when
            // that is null, unlike the library, where a record's cells follow that record's own
            // field layout.
            var layout = _Record.Owner.DefaultFieldLayout;
            return (layout == null ? Enumerable.Empty<Cell>() : layout.Fields.Select(f => this[f])).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Cell : INotifyPropertyChanged
    {
        private object _UnboundValue;

        internal Cell(DataRecord record, Field field)
        {
            Record = record;
            Field = field;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DataRecord Record { get; }
        public Field Field { get; }

        public bool IsUnbound
        {
            get { return Field.IsUnbound; }
        }

        public object Value
        {
            get
            {
                if (IsUnbound)
                {
                    return _UnboundValue;
                }
                var prop = Property;
                return prop == null ? null : prop.GetValue(Target);
            }
            set
            {
                if (IsUnbound)
                {
                    _UnboundValue = value;
                }
                else
                {
                    var prop = Property;
                    if (prop == null || prop.IsReadOnly)
                    {
                        return;
                    }
                    if (value == null && prop.PropertyType.IsValueType)
                    {
                        value = Activator.CreateInstance(prop.PropertyType);
                    }
                    else if (value != null && !prop.PropertyType.IsInstanceOfType(value))
                    {
                        value = prop.Converter.ConvertFrom(null, System.Globalization.CultureInfo.CurrentCulture, value);
                    }
                    prop.SetValue(Target, value);
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }

        private string Path
        {
            get
            {
                return Field.BindingType == BindingType.UseAlternateBinding && Field.AlternateBinding?.Path != null
                    ? Field.AlternateBinding.Path.Path : Field.Name;
            }
        }

        private object Target
        {
            get
            {
                var target = Record.DataItem;
                var parts = (Path ?? string.Empty).Split('.');
                for (int i = 0; i < parts.Length - 1 && target != null; i++)
                {
                    target = TypeDescriptor.GetProperties(target)[parts[i]]?.GetValue(target);
                }
                return target;
            }
        }

        private PropertyDescriptor Property
        {
            get
            {
                var target = Target;
                return target == null ? null : TypeDescriptor.GetProperties(target)[(Path ?? string.Empty).Split('.').Last()];
            }
        }
    }
}
