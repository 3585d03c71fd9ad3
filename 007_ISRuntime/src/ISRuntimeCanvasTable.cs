/*
 * Runtime table shape that shows a two-column grid of labelled rows, each with a text box bound to
 * that row's variable. It keeps its stored XML, including the Columns and Rows subnodes, in step
 * with edits. The constructor wraps an inner Grid in a Border bound to the shape's own border and
 * background, and subscribes to the column and row collections. SetVariables passes the shape and
 * each row to ISCanvasShapeSetter and then builds the grid, so the grid is filled only after that
 * call. Changes to shape properties, collection membership, or a single column or row each
 * reserialize the whole table and update the data item when the relevant attribute or subnode
 * differs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using IS.Communication;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;
using IS.Controls;
using IS.Core;
using IS.Helper;

namespace IS.Runtime
{
    public class ISRuntimeCanvasTable : ISCanvasTable, IISCanvasShapeSetter
    {
        #region Properties
        /// <summary>
        /// Inner grid that BuildControl clears and refills; it sits inside the border with a 5-unit
        /// margin.
        /// </summary>
        private Grid _grid;
        /// <summary>
        /// Properties compared attribute by attribute in OnPropertyChanged; ColumnsData and
        /// RowsData are handled separately by comparing subnodes.
        /// </summary>
        public List<string> PropertyNames = new List<string> { "Width", "Height", "Y", "X", "Background", "BorderBrush", "ShapeName", "ShowColumnHeaders" };
        #endregion
        #region Constructors
        public ISRuntimeCanvasTable(Project p)
        {
            var b = new Border();
            // One-way bindings let the border follow the shape's own BorderThickness, BorderBrush
            // and Background.
            b.SetBinding(Border.BorderThicknessProperty, new Binding { Path = new PropertyPath("BorderThickness"), Source = this, Mode = BindingMode.OneWay });
            b.SetBinding(Border.BorderBrushProperty, new Binding { Path = new PropertyPath("BorderBrush"), Source = this, Mode = BindingMode.OneWay });
            b.SetBinding(Border.BackgroundProperty, new Binding { Path = new PropertyPath("Background"), Source = this, Mode = BindingMode.OneWay });
            // Both collections share one handler, which tells them apart by the sender's type.
            Columns.CollectionChanged += CollectionChanged;
            Rows.CollectionChanged += CollectionChanged;

            _grid = new Grid { Margin = new Thickness(5)};

            b.Child = _grid;
            Content = b;
        }
        #endregion

        #region Functions
        protected override ISScreen GetScreen(string name)
        {
            return null;
        }
        /// <summary>
        /// Rebuilds the grid from scratch with three columns: column 0 holds names, column 1 is a
        /// 2-unit gap, and column 2 holds values. The first and second table columns set a fixed
        /// width when it is positive; otherwise that side takes half of the star space. Only the
        /// first two table columns are read.
        /// </summary>
        void BuildControl()
        {
            _grid.Children.Clear();
            _grid.RowDefinitions.Clear();
            _grid.ColumnDefinitions.Clear();
            if (Columns.Count > 0 && Columns[0].Width > 0)
            {
                _grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Columns[0].Width) });
            }
            else
            {
                _grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.5, GridUnitType.Star) });
            }
            _grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2) });
            if (Columns.Count > 1 && Columns[1].Width > 0)
            {
                _grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Columns[1].Width) });
            }
            else
            {
                _grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.5, GridUnitType.Star) });
            }
            // A header row and a 2-unit spacer are added only when there are at least two columns.
            // The header labels collapse when ShowColumnHeaders is false, so the auto row shrinks,
            // but the spacer remains.
            if (Columns.Count > 1)
            {
                _grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
                _grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2) });

                var l = new Label() { Content = Columns[0].Name, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
                l.SetBinding(VisibilityProperty, new Binding { Path = new PropertyPath("ShowColumnHeaders"), Source = this, Mode = BindingMode.OneWay, Converter = new BooleanToVisibilityConverter() });
                _grid.Children.Add(l);
                Grid.SetColumn(l, 0);
                Grid.SetRow(l, 0);
                l = new Label() { Content = Columns[1].Name, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center };
                l.SetBinding(VisibilityProperty, new Binding { Path = new PropertyPath("ShowColumnHeaders"), Source = this, Mode = BindingMode.OneWay, Converter = new BooleanToVisibilityConverter() });
                _grid.Children.Add(l);
                Grid.SetColumn(l, 2);
                Grid.SetRow(l, 0);
            }

            // Each table row takes two grid rows, content and then a 2-unit spacer. Row i lands on
            // grid row 2*i, or 2*(i+1) when the header pair holds rows 0 and 1; for example, with
            // a header, row 0 goes to grid row 2 and row 1 to grid row 4.
            for (var i = 0; i < Rows.Count; i++)
            {
                _grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) });
                _grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2) });

                ISTableRow tableRow = Rows[i];
                var l = new Label() { Content = tableRow.Name, FontWeight = FontWeights.Normal, VerticalAlignment = VerticalAlignment.Center };

                _grid.Children.Add(l);
                Grid.SetColumn(l, 0);
                Grid.SetRow(l, (Columns.Count > 1 ? i + 1 : i) * 2);

                // The row's Tag object is stored in the box's Tag so the focus and key handlers
                // can find the variable from the sender.
                var ui = new TextBox { Tag = tableRow.Tag, FontWeight = FontWeights.Normal,
                  Style = TryFindResource("TextBoxChangeNotificationStyleTemplate") as Style
                };
                // Text is bound two-way to the variable's DisplayValue, and read-only state
                // follows its Status through the converter, as in the input text shape.
                ui.SetBinding(TextBox.TextProperty, new Binding { Path = new PropertyPath("DisplayValue"), Source = tableRow.Tag, Mode = BindingMode.TwoWay, NotifyOnTargetUpdated = true });
                ui.SetBinding(TextBoxBase.IsReadOnlyProperty, new Binding { Path = new PropertyPath("Status"), Source = tableRow.Tag, Mode = BindingMode.OneWay, Converter = new VariableStatusConveter() });
                ui.LostFocus += tb_LostFocus;
                ui.KeyDown += TableInputText_KeyDown;

                // Tooltips need a canvas whose project enables them; before the shape is on such a
                // canvas, none are set.
                if (Canvas != null && Canvas._project != null && Canvas._project.Globals.Tooltip)
                {
                    if (tableRow.Tag is Variable)
                    {
                        var t = tableRow.Tag.Tooltip;
                        if (!string.IsNullOrWhiteSpace(t)) ui.ToolTip = t;
                    }
                }

                _grid.Children.Add(ui);
                Grid.SetColumn(ui, 2);
                Grid.SetRow(ui, (Columns.Count > 1 ? i + 1 : i) * 2);
            }
        }

        /// <summary>
        /// Writes the box text to the row's variable when focus leaves; boxes whose Tag is not a
        /// Variable are ignored.
        /// </summary>
        private void tb_LostFocus(object sender, RoutedEventArgs e)
        {
            var t = sender as TextBox;
            if (t == null) return;


            var v = t.Tag as Variable;
            if (v == null) return;

            v.SetValue(t.Text);
        }

        /// <summary>
        /// Return writes the text to the variable in the same way and marks the key as handled;
        /// other keys pass through untouched.
        /// </summary>
        private void TableInputText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var t = sender as TextBox;
                if (t == null) return;


                var v = t.Tag as Variable;
                if (v == null) return;

                v.SetValue(t.Text);
                e.Handled = true;
            }
        }

        /// <summary>
        /// On Add, subscribes to each new item's PropertyChanged so later edits to a column or row
        /// also reserialize. Every action then reserializes the table and compares only the subnode
        /// belonging to the collection that raised the event.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    item.PropertyChanged += PropertyChanged;
                }
            }

            var sb = new StringBuilder();
            Serialize(sb);
            string newData = sb.ToString();

            AOTXmlDataHelper _AOTXmlDataHelper = new AOTXmlDataHelper();
            string nodeName = string.Empty;
            // Any sender other than these two collection types leaves the name empty, and no
            // update happens.
            if (sender is ISTableColumns) nodeName = "Columns";
            else if (sender is ISTableRows) nodeName = "Rows";

            if (!string.IsNullOrEmpty(nodeName))
            {
                bool ret = _AOTXmlDataHelper.IsDifferentSubNodeValue(nodeName, DataItem.Data, newData);
                if (ret)
                {
                    UpdateDataItem(newData);
                }
            }
        }

        /// <summary>
        /// A change to one column or row compares the whole Columns or Rows subnode, not just that
        /// item.
        /// </summary>
        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var sb = new StringBuilder();
            Serialize(sb);
            string newData = sb.ToString();

            AOTXmlDataHelper _AOTXmlDataHelper = new AOTXmlDataHelper();
            string nodeName = string.Empty;
            if (sender is ISTableColumn) nodeName = "Columns";
            else if (sender is ISTableRow) nodeName = "Rows";

            if (!string.IsNullOrEmpty(nodeName))
            {
                bool ret = _AOTXmlDataHelper.IsDifferentSubNodeValue(nodeName, DataItem.Data, newData);
                if (ret)
                {
                    UpdateDataItem(newData);
                }
            }
        }

        /// <summary>
        /// Listed properties use attribute comparison. ColumnsData and RowsData instead compare the
        /// outer XML of the Columns or Rows node in the fresh serialization against the stored
        /// data, as plain strings.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase)) return;

            if (PropertyNames.Contains(e.Property.Name))
            {
                var sb = new StringBuilder();
                Serialize(sb);
                string newData = sb.ToString();

                AOTXmlDataHelper _AOTXmlDataHelper = new AOTXmlDataHelper();
                string oldData = DataItem.Data;

                bool ret = _AOTXmlDataHelper.IsDifferentPropertyValue(e.Property.Name, oldData, newData);
                if (ret)
                {
                    UpdateDataItem(newData);
                    return;
                }
            }

            else if (string.Equals(e.Property.Name, "ColumnsData"))
            {
                var sb = new StringBuilder();
                Serialize(sb);
                string newData = sb.ToString();

                AOTXmlDataHelper _AOTXmlDataHelper = new AOTXmlDataHelper();
                string nodeName = "Columns";
                string oldData = DataItem.Data;
                // Outer XML covers every Column child, so any change in width, name, order or
                // count counts as a difference.
                var newValue = _AOTXmlDataHelper.GetNodeOuterXml(newData, nodeName);
                var oldValue = _AOTXmlDataHelper.GetNodeOuterXml(oldData, nodeName);

                if (!string.Equals(newValue, oldValue))
                {
                    UpdateDataItem(newData);
                    return;
                }
            }
            else if (string.Equals(e.Property.Name, "RowsData"))
            {
                var sb = new StringBuilder();
                Serialize(sb);
                string newData = sb.ToString();

                AOTXmlDataHelper _AOTXmlDataHelper = new AOTXmlDataHelper();
                string nodeName = "Rows";
                string oldData = DataItem.Data;
                var newValue = _AOTXmlDataHelper.GetNodeOuterXml(newData, nodeName);
                var oldValue = _AOTXmlDataHelper.GetNodeOuterXml(oldData, nodeName);

                if (!string.Equals(newValue, oldValue))
                {
                    UpdateDataItem(newData);
                }
            }
        }

        /// <summary>
        /// Writes a Table element with fractional size and position as in the other shapes, then
        /// the Columns and Rows subnodes, then the closing tag. If either collection is null,
        /// nothing is written, so the caller gets an empty string.
        /// </summary>
        public override void Serialize(StringBuilder sb)
        {
            double cw = Canvas == null ? 1 : Canvas.ActualWidth;
            double ch = Canvas == null ? 1 : Canvas.ActualHeight;
            if (cw == 0) cw = 1;
            if (ch == 0) ch = 1;
            string temppath = null;
            if (Canvas is ISProjectCanvas)
            {
                var p = (Canvas as ISProjectCanvas).Project;
                if (p != null) temppath = p.TempFolderImagesPath;
            }
            if (Columns == null || Rows == null) return;
            // Index {7} is ShapeName, {5} and {6} are the brushes, and {8} is ShowColumnHeaders;
            // this element also carries ID and writes Height before Width.
            sb.AppendLine(string.Format("<Table ID=\"{0}\" Height=\"{1}\" Width=\"{2}\" X=\"{3}\" Y=\"{4}\" ShapeName=\"{7}\" Background=\"{5}\" BorderBrush=\"{6}\" ShowColumnHeaders=\"{8}\" >",
                                ID.ToString(),
                                (Height / ch).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                (Width / cw).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                (X / cw).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                (Y / ch).ToString(System.Globalization.CultureInfo.InvariantCulture),
                                Injection.Serialize(Background, temppath), Injection.Serialize(BorderBrush, temppath),
                                Injection.ChangeSpecialCharacters(ShapeName, true), ShowColumnHeaders
                                            ));
            ColumnsSerialize(sb, Columns);
            RowsSerialize(sb, Rows);
            sb.AppendLine("</Table>");
        }

        /// <summary>
        /// Writes a Columns wrapper with one Column element per column, in collection order; the
        /// parameter hides the Columns property inside this method.
        /// </summary>
        public void ColumnsSerialize(StringBuilder sb, ISTableColumns Columns)
        {
            sb.AppendLine("<Columns>");
            foreach (var col in Columns)
            {
                this.ColumnSerialize(sb, col);
            }
            sb.AppendLine("</Columns>");
        }

        public void ColumnSerialize(StringBuilder sb, ISTableColumn col)
        {
            // Width uses the invariant culture, and the name goes through
            // Injection.ChangeSpecialCharacters like other names.
            sb.AppendLine(string.Format("<Column Width=\"{0}\" Name=\"{1}\" />", col.Width.ToString(System.Globalization.CultureInfo.InvariantCulture),
              Injection.ChangeSpecialCharacters(col.Name, true)));
        }

        public void RowsSerialize(StringBuilder sb, ISTableRows Rows)
        {
            sb.AppendLine("<Rows>");
            foreach (var row in Rows)
            {
                this.RowSerialize(sb, row);
            }
            sb.AppendLine("</Rows>");
        }

        public void RowSerialize(StringBuilder sb, ISTableRow Row)
        {
            // Tag is the variable ID, or empty when there is none; only Name goes through
            // ChangeSpecialCharacters, while Units and ReadOnly are written in their default
            // string forms.
            sb.AppendLine(string.Format("<Row Tag=\"{0}\" Units=\"{1}\" Name=\"{2}\" ReadOnly=\"{3}\" />", Row.Tag == null ? "" : Row.Tag.ID.ToString(),
              Row.Units, Injection.ChangeSpecialCharacters(Row.Name, true), Row.ReadOnly));
        }

        public void SetVariables(Variables variables)
        {
            // The rows go through ISCanvasShapeSetter before BuildControl runs, because
            // BuildControl reads each row's Tag to create its bindings.
            ISCanvasShapeSetter.SetVariables(this, variables);
            foreach (var row in Rows)
            {
                ISCanvasShapeSetter.SetVariables(row, variables);
            }
            BuildControl();
        }

        public void SetAlarms(AlarmVariables alarms)
        {
        }

        #endregion
    }

    /// <summary>
    /// Thread-safe collection of table items with no members of its own.
    /// </summary>
    public class ISRuntimeCanvasTableItems : ThreadSafeCollection<ISRuntimeCanvasTableItem>
    {
        
    }

    /// <summary>
    /// Header and variable pair. Each setter returns early when the new value equals the current
    /// one and otherwise raises OnChange with the property name.
    /// </summary>
    public class ISRuntimeCanvasTableItem : Base
    {
        #region Properties
        private string _Header;
        public string Header
        {
            get { return _Header; }
            set
            {
                if (_Header == value) return;
                _Header = value;
                OnChange("Header");
            }
        }
        private Variable _Variable;
        public Variable Variable
        {
            get { return _Variable; }
            set
            {
                if (_Variable == value) return;
                _Variable = value;
                OnChange("Variable");
            }
        }
        #endregion
    }
}
