/*
 * Draws a rectangle with optional rounded corners as a WPF Shape placed on an ISCanvas.
 * DefiningGeometry builds the outline from Width, Height, RadiusX and RadiusY, while the X and Y
 * change callbacks set the canvas left and top. Deserialize reads size, position, name, brushes
 * and stroke thickness from XML attributes, and uses the project of an ISProjectCanvas to find the
 * temporary image folder. Clone copies the geometry, position, canvas and brushes onto a fresh
 * instance from CreateInstance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using IS.Helper;
using IS.Core;
using System.Xml;

namespace IS.Controls
{
    /// <summary>
    /// Serialize and GetScreen throw in this class, so saving the rectangle or looking up a screen
    /// depends on a derived type overriding them.
    /// </summary>
    [Order(10)]
    [ToolTip("Rectangle")]
    [ImageSource("pack://application:,,,/IS.Controls;Component/ISProjectCanvas/Controls/Images/AOT_Canvas_Rectangle.png")]
    public class ISCanvasRectangle : System.Windows.Shapes.Shape, IISSerializable, IISCanvasControl, IISCanvasShape, IDisposable, IISCanvasDataItem
    {

        /// <summary>
        /// Starts as an empty CanvasDataItem so UpdateDataItem can store Data immediately. The
        /// public setter may replace it with null.
        /// </summary>
        private CanvasDataItem _dataItem = new CanvasDataItem();

        /// <summary>
        /// X and Y start at 100 rather than their default 0, so their callbacks run and place the
        /// shape at creation. A transparent Fill, unlike a null one, lets the interior take mouse
        /// hits while looking empty.
        /// </summary>
        public ISCanvasRectangle()
            : base()
        {
            X = 100;
            Y = 100;
            Width = 100;
            Height = 100;
            this.Fill = Brushes.Transparent;
            this.Stroke = Brushes.Black;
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

        public Project Proyecto { get; set; }

        #region RadiusX
        /// <summary>
        /// The default of 0 gives square corners. Both radii feed DefiningGeometry.
        /// </summary>
        public static readonly DependencyProperty RadiusXProperty =
              DependencyProperty.Register("RadiusX",
              typeof(double),
              typeof(ISCanvasRectangle),
              new UIPropertyMetadata(0.0));
        public double RadiusX
        {
            get { return (double)GetValue(RadiusXProperty); }
            set { SetValue(RadiusXProperty, value); }
        }
        #endregion

        #region RadiusY
        public static readonly DependencyProperty RadiusYProperty =
              DependencyProperty.Register("RadiusY",
              typeof(double),
              typeof(ISCanvasRectangle),
              new UIPropertyMetadata(0.0));
        public double RadiusY
        {
            get { return (double)GetValue(RadiusYProperty); }
            set { SetValue(RadiusYProperty, value); }
        }
        #endregion

        #region X
        /// <summary>
        /// The change callback turns each new X into the shape's left offset on the canvas.
        /// </summary>
        internal static readonly DependencyProperty XProperty =
            DependencyProperty.Register("X",
            typeof(double),
            typeof(ISCanvasRectangle),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnXChanged), null));
        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }
        private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasRectangle)d).OnXChange(e);
        }
        internal void OnXChange(DependencyPropertyChangedEventArgs e)
        {
            // Example: X = 40 calls ISCanvas.SetLeft(this, 40).
            ISCanvas.SetLeft(this, X);
        }
        #endregion

        #region Y
        internal static readonly DependencyProperty YProperty =
            DependencyProperty.Register("Y",
            typeof(double),
            typeof(ISCanvasRectangle),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnYChanged), null));
        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }
        private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasRectangle)d).OnYChange(e);
        }
        internal void OnYChange(DependencyPropertyChangedEventArgs e)
        {
            // Each new Y becomes the top offset through ISCanvas.SetTop.
            ISCanvas.SetTop(this, Y);
        }
        #endregion

        /// <summary>
        /// The owner used by GetTag, GetCurve and Deserialize. Only an ISProjectCanvas supplies a
        /// project and an image folder.
        /// </summary>
        public ISCanvas Canvas
        {
            get { return (ISCanvas)GetValue(CanvasProperty); }
            set { SetValue(CanvasProperty, value); }
        }
        public static readonly DependencyProperty CanvasProperty =
           DependencyProperty.Register("Canvas",
           typeof(ISCanvas),
           typeof(ISCanvasRectangle),
           new UIPropertyMetadata(null));

        #region ShapeName

        internal static readonly DependencyProperty ShapeNameProperty =
            DependencyProperty.Register("ShapeName",
            typeof(string),
            typeof(ISCanvasRectangle),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShapeNameChanged), null));

        public string ShapeName
        {
            get { return (string)GetValue(ShapeNameProperty); }
            set { SetValue(ShapeNameProperty, value); }
        }

        private static void OnShapeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasRectangle)d).OnShapeNameChange(e);
        }
        internal void OnShapeNameChange(DependencyPropertyChangedEventArgs e)
        {

        }

        #endregion

        public string PrefixShapeName { get { return "re"; } }

        #region ControlType

        internal static readonly DependencyProperty ControlTypeProperty =
            DependencyProperty.Register("ControlType",
            typeof(System.String),
            typeof(ISCanvasRectangle),
            new UIPropertyMetadata("Rectangle"));
        public string ControlType
        {
            get { return (string)GetValue(ControlTypeProperty); }
            set { SetValue(ControlTypeProperty, value); }
        }
        #endregion

        /// <summary>
        /// Both Clone overloads go through this virtual factory, so subclasses get clones of their
        /// own type.
        /// </summary>
        protected virtual ISCanvasRectangle CreateInstance()
        {
            return new ISCanvasRectangle();
        }

        #region Shape members

        protected override System.Windows.Media.Geometry DefiningGeometry
        {
            get
            {
                // The geometry is in the shape's own coordinates starting at (0,0), and the canvas
                // left and top supply the position. Example: Width 100, Height 50 and both radii
                // 10 give a 100 by 50 outline with corners rounded by 10 units.
                return new System.Windows.Media.RectangleGeometry(new Rect(0, 0, Width, Height), RadiusX, RadiusY);
            }
        }

        #endregion

        /// <summary>
        /// Sets the radii, position, canvas, size, Stroke and Fill on the new instance.
        /// </summary>
        public UIElement Clone()
        {
            ISCanvasRectangle shape = CreateInstance();
            shape.RadiusX = RadiusX;
            shape.RadiusY = RadiusY;
            shape.X = X;
            shape.Y = Y;
            shape.Canvas = Canvas;
            shape.Width = Width;
            shape.Height = Height;
            shape.Stroke = Stroke;
            shape.Fill = Fill;
            return shape;
        }
        public UIElement Clone(ISCanvas canvas)
        {
            ISCanvasRectangle shape = CreateInstance();
            shape.RadiusX = RadiusX;
            shape.RadiusY = RadiusY;
            shape.X = X;
            shape.Y = Y;
            // A null canvas argument falls back to this shape's own Canvas.
            if (canvas != null)
            {
                shape.Canvas = canvas;
            }
            else
            {
                shape.Canvas = Canvas;
            }
            shape.Width = Width;
            shape.Height = Height;
            shape.Stroke = Stroke;
            shape.Fill = Fill;
            return shape;
        }

        /// <summary>
        /// Returns null for a null or empty name, or when Canvas is not an ISProjectCanvas;
        /// otherwise the project's GetTag decides.
        /// </summary>
        private Tag GetTag(string name)
        {
            if (String.IsNullOrEmpty(name) || !(Canvas is ISProjectCanvas))
            {
                return null;
            }
            return (Canvas as ISProjectCanvas).Project.GetTag(name);
        }

        private Curve GetCurve(string name)
        {
            if (String.IsNullOrEmpty(name) || !(Canvas is ISProjectCanvas))
            {
                return null;
            }
            return (Canvas as ISProjectCanvas).Project.GetCurve(name);
        }

        protected virtual ISScreen GetScreen(string name)
        {
            throw new Exception("Override me!");
        }

        /// <summary>
        /// Throws unless a derived type overrides it.
        /// </summary>
        public virtual void Serialize(StringBuilder sb)
        {
            throw new Exception("Override me!");
        }

        /// <summary>
        /// Each attribute is optional, and a missing one leaves the current value. Numbers use the
        /// invariant culture, so a comma decimal such as "2,5" throws FormatException after earlier
        /// properties were already set.
        /// </summary>
        public virtual void Deserialize(XmlNode node)
        {
            // Get folder Images full path
            string FolderImagesPath = null;
            if (this.Canvas is ISProjectCanvas)
            {
                // FolderImagesPath stays null for a canvas that is not a project canvas, and that
                // null is passed to the image helper and Injection.Deserialize.
                FolderImagesPath = (this.Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
            }
            XmlNode attr = node.Attributes.GetNamedItem("Width");
            if (attr != null)
            {
                Width = Double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }

            attr = node.Attributes.GetNamedItem("Height");
            if (attr != null)
            {
                Height = Double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }

            attr = node.Attributes.GetNamedItem("X");
            if (attr != null)
            {
                X = Double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }

            attr = node.Attributes.GetNamedItem("Y");
            if (attr != null)
            {
                Y = Double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }

            attr = node.Attributes.GetNamedItem("ShapeName");
            if (attr != null)
            {
                ShapeName = Injection.ChangeSpecialCharacters(attr.Value, false);
            }

            // For Fill and Stroke, the image helper receives the node and the attribute name
            // before that attribute is read. Injection.Deserialize then gets the current brush,
            // the attribute text and the folder.
            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Fill", FolderImagesPath);
            attr = node.Attributes.GetNamedItem("Fill");
            if (attr != null)
            {
                Fill = Injection.Deserialize(Fill, attr.Value, FolderImagesPath);
            }

            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Stroke", FolderImagesPath);
            attr = node.Attributes.GetNamedItem("Stroke");
            if (attr != null)
            {
                Stroke = Injection.Deserialize(Stroke, attr.Value, FolderImagesPath);
            }

            attr = node.Attributes.GetNamedItem("StrokeThickness");
            if (attr != null)
            {
                // StrokeThickness is a plain number and does not go through the image helper.
                StrokeThickness = Double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }
        }
        public List<string> Properties
        {
            get
            {
                // Builds a new list on every call, so callers may change it freely.
                return new List<string>() { "ControlType", "ShapeName", "X", "Y", "Width", "Height", "Fill", "Stroke", "StrokeThickness" };
            }
        }

        public ISCanvas __Canvas { get { return Canvas; } }

        #region IDisposable Members

        public virtual void Dispose()
        {
        }

        #endregion

        #region IISCanvasDataItem Members

        /// <summary>
        /// Does nothing when DataItem is null. Null or empty data leaves the existing Data in
        /// place.
        /// </summary>
        public void UpdateDataItem(string data)
        {
            if (this.DataItem == null)
            {
                return;
            }
            if (!String.IsNullOrEmpty(data))
                this.DataItem.Data = data;
        }

        #endregion

    }

}
