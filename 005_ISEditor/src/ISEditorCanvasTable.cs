/*
 * Editor-side table shape: a bordered two-column grid that shows each row's name beside a
 * read-only box with its tag's name, under optional bold column headers. Columns and Rows are
 * editor collections created with this table as owner. Adding items, changing an item, or changing
 * ColumnsData or RowsData rebuilds the grid from scratch and reserializes. UpdateDataItem runs
 * only when the affected Columns or Rows subnode, or the changed attribute, differs from
 * DataItem.Data. Serialize writes one Table element wrapping the Columns and Rows nodes that those
 * collections append themselves.
 */
using IS.Core;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IS.Editor
{
    public class ISEditorCanvasTable : IS.Controls.ISCanvasTable
    {
        /// <summary>
        /// Layout grid inside the border; RebuildGrid clears and refills it on every change, so
        /// children added to it elsewhere are lost on the next rebuild.
        /// </summary>
        private Grid _grid;

        /// <summary>
        /// Table attributes compared after a change; the contents of Columns and Rows are compared
        /// separately through their subnodes.
        /// </summary>
        public List<string> PropertyNames = new List<string>
        {
            "Width",
            "Height",
            "Y",
            "X",
            "Background",
            "BorderBrush",
            "ShapeName",
            "ShowColumnHeaders"
        };

        public ISEditorCanvasTable()
        {
            // Both collections are hooked before the visual tree exists; RebuildGrid's null check
            // covers any call made before _grid is assigned below.
            Columns = new ISEditorTableColumns(this);
            Rows = new ISEditorTableRows(this);

            Columns.CollectionChanged += CollectionChanged;

            Rows.CollectionChanged += CollectionChanged;
            // The border takes thickness, brush and background from the table itself one way, so
            // changing those table properties restyles the frame without a rebuild.
            Border b = new Border();
            b.SetBinding(Border.BorderThicknessProperty, new Binding()
            {
                Path = new PropertyPath("BorderThickness"),
                Source = this,
                Mode = BindingMode.OneWay,
            });
            b.SetBinding(Border.BorderBrushProperty, new Binding()
            {
                Path = new PropertyPath("BorderBrush"),
                Source = this,
                Mode = BindingMode.OneWay,
            });
            b.SetBinding(Border.BackgroundProperty, new Binding()
            {
                Path = new PropertyPath("Background"),
                Source = this,
                Mode = BindingMode.OneWay,
            });
            
             // The 5-pixel margin keeps cells off the border, and the border becomes the control's
             // only content.
             _grid = new Grid()
            {
                 Margin = new Thickness(5),
            };
            b.Child = _grid;
            Content = b;
        }

        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only added items get a PropertyChanged handler, so later edits to a column or row
            // reach PropertyChanged below; each item must implement INotifyPropertyChanged or the
            // cast throws.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems) ((INotifyPropertyChanged)item).PropertyChanged += PropertyChanged;
            }

            // The grid is rebuilt on every collection change, but the data item is written only
            // when the sender is one of the editor collections and its subnode differs.
            RebuildGrid();

            StringBuilder sb = new StringBuilder();

            Serialize(sb);

            string newData = sb.ToString();

            var helper = new AOTXmlDataHelper();

            // The sender's type picks which subnode is compared; a sender of any other type leaves
            // name empty and nothing is written.
            string name = string.Empty;
            if (sender is ISEditorTableColumns)
                name = "Columns";
            else if (sender is ISEditorTableRows)
                name = "Rows";

            //need make decision to update.
            //because when first create table, will create with ColumnDefinitionsData and RowDefinitionsData.
            //then here will execute update with CollectionChanged, the UpdateDataItem will execute twice.
            if (!string.IsNullOrEmpty(name) && 
                helper.IsDifferentSubNodeValue(name,
                base.DataItem.Data,
                newData))
            {
                UpdateDataItem(sb.ToString());
            }
        }

        /// <summary>
        /// Handles a change on a single column or row item with the same flow as CollectionChanged,
        /// choosing the subnode from the item's type.
        /// </summary>
        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RebuildGrid();

            StringBuilder sb = new StringBuilder();

            Serialize(sb);

            string newData = sb.ToString();

            var helper = new AOTXmlDataHelper();

            string name = string.Empty;
            if (sender is ISEditorTableColumn)
                name = "Columns";
            else if (sender is ISEditorTableRow)
                name = "Rows";

            //need make decision to update.
            //because when first create table, will create with ColumnDefinitionsData and RowDefinitionsData.
            //then here will execute update with CollectionChanged, the UpdateDataItem will execute twice.
            if (!string.IsNullOrEmpty(name) &&
                helper.IsDifferentSubNodeValue(name,
                base.DataItem.Data,
                newData))
            {
                UpdateDataItem(sb.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the whole layout: three grid columns (name, 2-pixel spacer, value), an optional
        /// header row with its spacer, then a content row and a 2-pixel spacer row for each table
        /// row.
        /// </summary>
        private void RebuildGrid()
        {
            if (_grid == null) return;

            //reset
            _grid.Children.Clear();
            _grid.RowDefinitions.Clear();
            _grid.ColumnDefinitions.Clear();

            // A column width is used in pixels only when positive, otherwise the column gets 0.5
            // star. With widths 120 and 0 the grid is 120 px, 2 px, then the rest; with neither
            // set, both share the remaining space equally.
            if (Columns.Count > 0 && Columns[0].Width > 0)
                _grid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(Columns[0].Width),
                });
            else
                _grid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(0.5, GridUnitType.Star),
                });
            _grid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(2.0),
            });
            if (Columns.Count > 1 && Columns[1].Width > 0)
                _grid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(Columns[1].Width),
                });
            else
                _grid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(0.5, GridUnitType.Star),
                });

            // Headers are only built when at least two columns exist; with fewer, no header rows
            // are added and data rows start at grid row 0.
            if (Columns.Count > 1)
            {
                // The header row sizes to its labels and is followed by a 2-pixel spacer.
                _grid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(0, GridUnitType.Auto),
                });
                _grid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(2.0),
                });

                //header
                var name0 = new Label()
                {
                    Content = Columns[0].Name,
                    FontWeight = FontWeights.Bold,
                    VerticalAlignment = VerticalAlignment.Center,
                };

                // Through the converter, headers collapse when ShowColumnHeaders is false; the
                // Auto header row then has no height, while its 2-pixel spacer remains.
                name0.SetBinding(Border.VisibilityProperty, new Binding()
                {
                    Path = new PropertyPath("ShowColumnHeaders"),
                    Source = this,
                    Mode = BindingMode.OneWay,
                    Converter = new System.Windows.Controls.BooleanToVisibilityConverter(),
                });

                _grid.Children.Add(name0);
                Grid.SetColumn(name0, 0);
                Grid.SetRow(name0, 0);

                //header
                var name1 = new Label()
                {
                    Content = Columns[1].Name,
                    FontWeight = FontWeights.Bold,
                    VerticalAlignment = VerticalAlignment.Center,
                };

                name1.SetBinding(Border.VisibilityProperty, new Binding()
                {
                    Path = new PropertyPath("ShowColumnHeaders"),
                    Source = this,
                    Mode = BindingMode.OneWay,
                    Converter = new System.Windows.Controls.BooleanToVisibilityConverter(),
                });

                _grid.Children.Add(name1);
                // The second header goes in grid column 2, past the spacer column.
                Grid.SetColumn(name1, 2);
                Grid.SetRow(name1, 0);
            }

            // Data rows start after the header and its spacer: row n sits at grid row (n + 1) * 2,
            // so n = 0 goes to row 2 and n = 3 to row 8; without headers it sits at n * 2.
            for (int n = 0; n < Rows.Count; n++)
            {
                _grid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(0, GridUnitType.Auto),
                });
                _grid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(2.0),
                });

                var row = Rows[n];

                var rn = new Label()
                {
                    Content = row.Name,
                    FontWeight = FontWeights.Normal,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                _grid.Children.Add(rn);
                Grid.SetColumn(rn, 0);
                Grid.SetRow(rn, (Columns.Count > 1 ? n + 1 : n) * 2);

                // The value box is read-only and shows the row tag's name, or nothing when the row
                // has no tag.
                var rt = new TextBox()
                {
                    IsReadOnly = true,
                    Text = row.Tag != null ? row.Tag.Name : null,
                    FontWeight = FontWeights.Normal,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                _grid.Children.Add(rt);
                Grid.SetColumn(rt, 2);
                Grid.SetRow(rt, (Columns.Count > 1 ? n + 1 : n) * 2);
            }
        }

        /// <summary>
        /// Overriding the factory hook makes tables created through the base class be this editor
        /// type.
        /// </summary>
        protected override IS.Controls.ISCanvasTable CreateInstance()
        {
            return new ISEditorCanvasTable();
        }

        /// <summary>
        /// Matches a screen's ID string against name, ignoring case; returns null for an empty name
        /// or a canvas that is not an ISEditorCanvas.
        /// </summary>
        protected override IS.Controls.ISScreen GetScreen(string name)
        {
            if (string.IsNullOrEmpty(name) || !(Canvas is ISEditorCanvas)) return null;
            return (Canvas as ISEditorCanvas).Screens.FirstOrDefault((s) => s.ID.ToString().ToLower() == name.ToLower());
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
                return;

            // ShapeName follows the master tag as in the other editor shapes: a changed master tag
            // rewrites it, a ShapeName change uses the first master-tag property only, and an
            // empty generated name changes nothing.
            if (!string.IsNullOrEmpty(ShapeName))
            {
                //only master tag will cause the auto fill.
                if (typeof(Tag).IsAssignableFrom(e.Property.PropertyType))
                {
                    var info = GetType().GetProperty(e.Property.Name);

                    if (info != null && info.GetCustomAttributes(typeof(MasterTagAttribute), true).Length != 0)
                    {
                        var name = IS.Core.Tag.generateShapeName(ShapeName, info.GetValue(this, null) as Tag);
                        if (!string.IsNullOrEmpty(name))
                            ShapeName = name;
                    }
                }
                else if (e.Property.Name == "ShapeName")
                {
                    foreach (var info in GetType().GetProperties())
                    {
                        if (typeof(Tag).IsAssignableFrom(info.PropertyType) && info.GetCustomAttributes(typeof(MasterTagAttribute), true).Length != 0)
                        {
                            var name = IS.Core.Tag.generateShapeName(ShapeName, info.GetValue(this, null) as Tag);
                            if (string.IsNullOrEmpty(name))
                                break;
                            ShapeName = name;
                            break;
                        }
                    }
                }
            }

            if (PropertyNames.Contains(e.Property.Name))
            {
                //will always call the serialize to check the value.
                //except 'for set ref of controls'
                //that is impact serious performance when moving controls.
                StringBuilder sb = new StringBuilder();

                Serialize(sb);

                string newData = sb.ToString();

                var helper = new AOTXmlDataHelper();

                // The property name is passed unchanged, since each listed name is also a Table
                // attribute written by Serialize.
                if (helper.IsDifferentPropertyValue(e.Property.Name,
                    base.DataItem.Data,
                    newData))
                {
                    UpdateDataItem(sb.ToString());
                }
            }
            else if (string.Equals(e.Property.Name, "ColumnsData"))
            {
                StringBuilder sb = new StringBuilder();

                Serialize(sb);

                string newData = sb.ToString();

                var helper = new AOTXmlDataHelper();

                //name of node 'Columns' is the node name included in serialize of ISEditorTableColumns.
                string nodeName = "Columns";

                string newChildNodeOuterXml = helper.GetNodeOuterXml(newData, nodeName);

                string oldChildNodeOuterXml = helper.GetNodeOuterXml(base.DataItem.Data, nodeName);

                if (!string.Equals(newChildNodeOuterXml, oldChildNodeOuterXml))
                {
                    RebuildGrid();
                    UpdateDataItem(newData);
                }
            }
            else if (string.Equals(e.Property.Name, "RowsData"))
            {
                StringBuilder sb = new StringBuilder();

                Serialize(sb);

                string newData = sb.ToString();

                var helper = new AOTXmlDataHelper();

                //name of node 'Rows' is the node name included in serialize of ISEditorTableRows.
                string nodeName = "Rows";

                string newChildNodeOuterXml = helper.GetNodeOuterXml(newData, nodeName);

                string oldChildNodeOuterXml = helper.GetNodeOuterXml(base.DataItem.Data, nodeName);

                if (!string.Equals(newChildNodeOuterXml, oldChildNodeOuterXml))
                {
                    RebuildGrid();
                    UpdateDataItem(newData);
                }
            }
        }

        public override void Serialize(StringBuilder sb)
        {
            // Size and position become fractions of the canvas's actual size, divided by 1 when
            // there is no canvas or it has zero size; a 400-wide table on an 800-wide canvas is
            // written as 0.5.
            double scaleWidth = base.Canvas == null ? 1.0 : base.Canvas.ActualWidth;
            double scaleHeight = base.Canvas == null ? 1.0 : base.Canvas.ActualHeight;
            if (scaleWidth == 0) scaleWidth = 1.0;
            if (scaleHeight == 0) scaleHeight = 1.0;

            // Brush serialization gets the project's temporary images folder when the canvas is a
            // project canvas with a project, otherwise a null path.
            string path = null;
            if (Canvas is IS.Controls.ISProjectCanvas)
            {
                Project p = (Canvas as IS.Controls.ISProjectCanvas).Project;
                if (p != null) path = p.TempFolderImagesPath;
            }

            //can skip when no Columns/Rows
            if (Columns == null || Rows == null) return;

            //compatible when cast failed.
            if (!(Columns is ISEditorTableColumns) || !(Rows is ISEditorTableRows)) return;

            // Nothing at all is appended when Columns or Rows is missing or not an editor
            // collection. Otherwise the opening tag comes first, then each collection appends its
            // own node, and the closing tag must come last for the XML to stay well formed.
            sb.AppendLine(string.Format("<Table ID=\"{0}\" Height=\"{1}\" Width=\"{2}\" " +
                "X=\"{3}\" Y=\"{4}\" " +
                "ShapeName=\"{7}\" Background=\"{5}\" BorderBrush=\"{6}\" ShowColumnHeaders=\"{8}\" >",
                    ID.ToString(),
                    (this.Height / scaleHeight).ToString(CultureInfo.InvariantCulture),
                    (this.Width / scaleWidth).ToString(CultureInfo.InvariantCulture),
                    (X / scaleWidth).ToString(CultureInfo.InvariantCulture),
                    (Y / scaleHeight).ToString(CultureInfo.InvariantCulture),
                    Injection.Serialize(Background, path),
                    Injection.Serialize(BorderBrush, path),
                    Injection.ChangeSpecialCharacters(ShapeName, true),
                    ShowColumnHeaders
            ));

            Columns.Serialize(sb);

            Rows.Serialize(sb);

            sb.AppendLine("</Table>");
        }
    }
}
