/*
 * Provides a table shape for the project canvas: a bordered content control with a position, a
 * size, a column collection and a row collection. The X and Y dependency properties push their
 * values to ISCanvas.SetLeft and SetTop whenever they change, so setting them moves the shape.
 * ColumnsData and RowsData are one-way bound to the ColumnsContent and RowsContent text of the
 * collections. Deserialize reads attributes from an XML node and then hands the first two child
 * nodes to the column and row collections. Serialize and GetScreen throw in this class, so
 * subclasses must override them; CreateInstance lets Clone build the subclass type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Windows;
using System.Xml;
using System.Text;
using System.Windows.Media;
using IS.Core;
using IS.Helper;
using Injection = IS.Helper.Injection;
using System.Windows.Data;

namespace IS.Controls
{
    [Order(50)]
    [ToolTip("Table")]
    [ImageSource("pack://application:,,,/IS.Controls;Component/ISProjectCanvas/Controls/Images/AOT_Canvas_Table.png")]
    public class ISCanvasTable : ContentControl, IISSerializable, IISCanvasControl, IISCanvasShape, IDisposable, IISCanvasDataItem
    {
        #region Properties

        public Project Proyecto { get; set; }

        /// <summary>
        /// ID de la tabla
        /// </summary>
        public Guid ID { get; set; }

        #region CONTROL_PROPS

        /// <summary>
        /// Registers X with a change callback, so that every new value reaches the canvas layout
        /// through OnXChange.
        /// </summary>
        internal static readonly DependencyProperty XProperty =
           DependencyProperty.Register("X", typeof(double), typeof(ISCanvasTable)
           , new FrameworkPropertyMetadata(default(double), FrameworkPropertyMetadataOptions.None, OnXChanged));

        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { ((ISCanvasTable)d).OnXChange(e); }

        internal void OnXChange(DependencyPropertyChangedEventArgs e)
        {
            // Copies X into the canvas Left attached property. For example, the constructor's X =
            // 100 places the table 100 units from the left edge.
            ISCanvas.SetLeft(this, this.X);
        }

        internal static readonly DependencyProperty YProperty =
           DependencyProperty.Register("Y", typeof(double), typeof(ISCanvasTable)
           , new FrameworkPropertyMetadata(default(double), FrameworkPropertyMetadataOptions.None, OnYChanged));

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { ((ISCanvasTable)d).OnYChange(e); }

        internal void OnYChange(DependencyPropertyChangedEventArgs e)
        {
            // Copies Y into the canvas Top attached property, in the same way as OnXChange does
            // for Left.
            ISCanvas.SetTop(this, this.Y);
        }
        #endregion

        /// <summary>
        /// Propiedad de dependencia que representa el canvas en el que está la tabla
        /// </summary>
        public static readonly DependencyProperty CanvasProperty =
           DependencyProperty.Register("Canvas", typeof(ISCanvas), typeof(ISCanvasTable), new UIPropertyMetadata(null));

        /// <summary>
        /// Propiedad de dependencia que representa el canvas en el que está la tabla
        /// </summary>
        public ISCanvas Canvas
        {
            get { return (ISCanvas)GetValue(CanvasProperty); }
            set { SetValue(CanvasProperty, value); }
        }

        #region COLUMNS

        public static readonly DependencyProperty ColumnsProperty =
           DependencyProperty.Register("Columns", typeof(ISTableColumns), typeof(ISCanvasTable), new UIPropertyMetadata(null));

        public ISTableColumns Columns
        {
            get { return (ISTableColumns)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public static readonly DependencyProperty ColumnsDataProperty =
           DependencyProperty.Register("ColumnsData", typeof(string), typeof(ISCanvasTable), new PropertyMetadata(null));

        public string ColumnsData
        {
            get { return (string)GetValue(ColumnsDataProperty); }
            set { SetValue(ColumnsDataProperty, value); }
        }
        #endregion

        #region ROWS

        public static readonly DependencyProperty RowsProperty =
           DependencyProperty.Register("Rows", typeof(ISTableRows), typeof(ISCanvasTable), new UIPropertyMetadata(null));

        public ISTableRows Rows
        {
            get { return (ISTableRows)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        public static readonly DependencyProperty RowsDataProperty =
           DependencyProperty.Register("RowsData", typeof(string), typeof(ISCanvasTable), new PropertyMetadata(null));

        public string RowsData
        {
            get { return (string)GetValue(RowsDataProperty); }
            set { SetValue(RowsDataProperty, value); }
        }
        #endregion

        #region ShapeName: string

        internal static readonly DependencyProperty ShapeNameProperty =
           DependencyProperty.Register("ShapeName", typeof(string), typeof(ISCanvasTable)
           , new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnShapeNameChanged));

        public string ShapeName
        {
            get { return (string)GetValue(ShapeNameProperty); }
            set { SetValue(ShapeNameProperty, value); }
        }

        static void OnShapeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { ((ISCanvasTable)d).OnShapeNameChange(e); }

        /// <summary>
        /// Has an empty body, so a ShapeName change has no side effect here.
        /// </summary>
        internal void OnShapeNameChange(DependencyPropertyChangedEventArgs e)
        {
        }

        public string PrefixShapeName
        {
            // Returns the fixed prefix "tb" on every call.
            get { return "tb"; }
        }

        #endregion

        #region ShowColumnHeaders: bool

        public static readonly DependencyProperty ShowColumnHeadersProperty =
           DependencyProperty.Register("ShowColumnHeaders", typeof(bool), typeof(ISCanvasTable), new UIPropertyMetadata(true));

        public bool ShowColumnHeaders
        {
            get { return (bool)GetValue(ShowColumnHeadersProperty); }
            set { SetValue(ShowColumnHeadersProperty, value); }
        }
        #endregion

        #endregion

        /// <summary>
        /// Starts with an empty CanvasDataItem, so DataItem is not null unless a caller assigns
        /// null.
        /// </summary>
        private CanvasDataItem _dataItem = new CanvasDataItem();

        /// <summary>
        /// Gives each new table a fresh Guid and sets defaults: position (100, 100), size 200 by
        /// 100, a whitesmoke background, a black one-unit border and centered bold "Table" text.
        /// </summary>
        public ISCanvasTable()
        {
            ID = Guid.NewGuid();
            X = 100;
            Y = 100;
            Width = 200;
            Height = 100;
            Background = Brushes.WhiteSmoke;
            BorderBrush = Brushes.Black;
            BorderThickness = new Thickness(1d);
            FontWeight = FontWeights.Bold;
            Content = "Table";
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;

            // The new column collection already holds two default columns, while the new row
            // collection starts empty.
            Columns = new ISTableColumns(this);
            Rows = new ISTableRows(this);

            // The two bindings are one-way, so ColumnsData and RowsData only follow the
            // collections' content strings and writing them never changes the collections. They
            // are set after Columns and Rows are assigned, but the property path goes through the
            // table, so replacing a collection later also updates the data.
            BindingOperations.SetBinding(this, ColumnsDataProperty, new Binding() { Source = this, Path = new PropertyPath("Columns.ColumnsContent"), Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(this, RowsDataProperty, new Binding() { Source = this, Path = new PropertyPath("Rows.RowsContent"), Mode = BindingMode.OneWay });
        }

        /// <summary>
        /// Clone calls this factory, so a subclass that overrides it gets clones of its own type.
        /// </summary>
        protected virtual ISCanvasTable CreateInstance()
        {
            return new ISCanvasTable();
        }

        /// <summary>
        /// Clona el objeto
        /// </summary>
        /// <returns></returns>
        public UIElement Clone()
        {
            // The clone keeps the constructor's new ID and its default ShapeName, background,
            // border and ShowColumnHeaders. Only the position, canvas, size, rows and columns come
            // from the source.
            var c = CreateInstance();
            c.X = X;
            c.Y = Y;
            c.Canvas = Canvas;
            c.Width = Width;
            c.Height = Height;

            // Rows and columns are cloned with the new table as their parent, so the clone's
            // collections never point back to the source table.
            c.Rows = Rows.Clone(c);
            c.Columns = Columns.Clone(c);
            return c;
        }

        /// <summary>
        /// Clona el objeto
        /// </summary>
        /// <returns></returns>
        public UIElement Clone(ISCanvas canvas)
        {
            var c = CreateInstance();
            c.X = X;
            c.Y = Y;
            // A null canvas argument makes the clone use the source's canvas, which gives the same
            // result as the parameterless Clone.
            if (canvas != null)
            {
                c.Canvas = canvas;
            }
            else
            {
                c.Canvas = Canvas;
            }
            c.Width = Width;
            c.Height = Height;

            c.Rows = Rows.Clone(c);
            c.Columns = Columns.Clone(c);

            return c;
        }

        /// <summary>
        /// Returns null when the name is null or empty, or when the table does not sit on an
        /// ISProjectCanvas. Otherwise it looks the name up in that canvas's project.
        /// </summary>
        private Tag GetTag(string name)
        {
            if (String.IsNullOrEmpty(name) || !(Canvas is ISProjectCanvas))
            {
                return null;
            }
            return ((Canvas as ISProjectCanvas).Project.GetTag(name));
        }

        /// <summary>
        /// Follows the same rules as GetTag but looks up a curve in the project.
        /// </summary>
        private Curve GetCurve(string name)
        {
            if (String.IsNullOrEmpty(name) || !(Canvas is ISProjectCanvas))
            {
                return null;
            }
            return ((Canvas as ISProjectCanvas).Project.GetCurve(name));
        }


        protected virtual ISScreen GetScreen(String name)
        {
            throw new Exception("Override me!");
        }

        /// <summary>
        /// Implementación del método de serialización de IISSerialize
        /// </summary>
        /// <param name="sb"></param>
        public virtual void Serialize(StringBuilder sb)
        {
            throw new Exception("Override me!");
        }

        /// <summary>
        /// Implementación del método de deserialización de IISSerialize
        /// </summary>
        /// <param name="node"></param>
        public void Deserialize(XmlNode node)
        {
            // imagesPath stays null unless Canvas is an ISProjectCanvas, so Canvas has to be set
            // before this call for the project's temporary images folder to be used.
            String imagesPath = null;
            if (Canvas is ISProjectCanvas)
            {
                imagesPath = (Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
            }

            #region size
            // Every attribute is optional, and a missing one keeps the current value, such as the
            // constructor's defaults. Numbers are parsed with the invariant culture, so "12.5"
            // reads as twelve and a half whatever the machine's locale is. A malformed number
            // throws FormatException.
            XmlNode attr = node.Attributes.GetNamedItem("Width");
            if (attr != null)
            {
                this.Width = double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }
            attr = node.Attributes.GetNamedItem("Height");
            if (attr != null)
            {
                this.Height = double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }
            #endregion

            #region position

            attr = node.Attributes.GetNamedItem("X");
            if (attr != null)
            {
                X = double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }

            attr = node.Attributes.GetNamedItem("Y");
            if (attr != null)
            {
                Y = double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }
            #endregion

            #region ShapeName

            attr = node.Attributes.GetNamedItem("ShapeName");
            if (attr != null)
            {
                ShapeName = attr.Value;
            }
            #endregion

            attr = node.Attributes.GetNamedItem("ID");
            if (attr != null)
            {
                // new Guid throws on a value that is not in a Guid format.
                ID = new Guid(attr.Value);
            }

            #region background-color

            // The image helper gets the node before the Background attribute is read, so the read
            // below sees the node as that helper leaves it. The same order is used for
            // BorderBrush.
            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Background", imagesPath);
            attr = node.Attributes.GetNamedItem("Background");
            if (attr != null)
            {
                Background = Injection.Deserialize(Background, attr.Value, imagesPath);
            }
            #endregion

            #region border-color

            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "BorderBrush", imagesPath);
            attr = node.Attributes.GetNamedItem("BorderBrush");
            if (attr != null)
            {
                BorderBrush = Injection.Deserialize(BorderBrush, attr.Value, imagesPath);
            }
            #endregion

            #region column headers

            attr = node.Attributes.GetNamedItem("ShowColumnHeaders");
            if (attr != null)
            {
                // bool.Parse accepts "True" or "False" in any letter case and throws on anything
                // else.
                ShowColumnHeaders = bool.Parse(attr.Value);
            }
            #endregion

            #region content 
            // Content is read only when there are at least two child nodes: the first holds the
            // columns and the second holds the rows. With fewer, both collections stay as they
            // are, so a new table keeps its two default columns.
            if (node.ChildNodes.Count > 1)
            {
                Columns.Deserialize(node.ChildNodes[0]);
                Rows.Deserialize(node.ChildNodes[1]);
            }
            #endregion
        }

        public List<string> Properties
        {
            get
            {
                // Builds a new list on every call. It names the properties exposed for this shape.
                return new List<string>()
                {
                    "ShapeName",
                    "X",
                    "Y",
                    "Width",
                    "Height",
                    "Columns",
                    "Rows",
                    "Background",
                    "BorderBrush",
                    "ShowColumnHeaders"
                };
            }
        }

        public ISCanvas __Canvas
        {
            get
            {
                return (ISCanvas)Canvas;
            }
        }

        /// <summary>
        /// Has an empty body, so disposing a base table releases nothing.
        /// </summary>
        public virtual void Dispose()
        {

        }

        public CanvasDataItem DataItem
        {
            get
            {
                return this._dataItem;
            }
            set
            {
                this._dataItem = value;
            }
        }

        /// <summary>
        /// Does nothing when DataItem is null. A null or empty string also leaves the existing Data
        /// unchanged, so this method cannot clear the data.
        /// </summary>
        public void UpdateDataItem(String data)
        {
            if (DataItem == null)
                return;

            if (!String.IsNullOrEmpty(data))
            {
                this.DataItem.Data = data;
            }
        }
    }
}
