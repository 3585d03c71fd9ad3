/*
 * Provides an ellipse shape for the project canvas, with position, name and type stored in
 * dependency properties. Setting X or Y passes the value through a change callback to
 * ISCanvas.SetLeft or SetTop, and the drawn geometry always starts at the shape's own origin.
 * Deserialize reads optional attributes from an XmlNode into size, position, name and brushes.
 * Serialize and GetScreen throw until a subclass overrides them. The Clone overloads build the
 * copy through the virtual CreateInstance, so a subclass that overrides it gets clones of its own
 * type.
 */
using IS.Core;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml;

namespace IS.Controls
{
    [Order(11)]
    [ToolTipAttribute("Ellipse")]
    [ImageSourceAttribute("pack://application:,,,/IS.Controls;Component/ISProjectCanvas/Controls/Images/AOT_Canvas_Ellipse.png")]
    public class ISCanvasEllipse : System.Windows.Shapes.Shape, IISSerializable, IISCanvasControl, IISCanvasShape, IDisposable, IISCanvasDataItem
    {
        /// <summary>
        /// Created with the shape, so UpdateDataItem has an item to write to unless DataItem is
        /// later set to null.
        /// </summary>
        private CanvasDataItem _dataItem = new CanvasDataItem();
        #region Ctor
        public ISCanvasEllipse()
        {
            // X and Y are registered with a default of 0, so setting them to 100 is a real change:
            // the callbacks fire and place a new ellipse at Left 100, Top 100 on its canvas.
            X = 100;
            Y = 100;
            Width = 100;
            Height = 100;
            Fill = Brushes.Transparent;
            Stroke = Brushes.Black;
        }
        public CanvasDataItem DataItem { get => _dataItem; set => _dataItem = value; }

        #endregion
        #region Proyeccto
        /// <summary>
        ///Current Project
        /// </summary> 
        public Project Proyecto { get; set; }
        #endregion
        #region X
        // Using a DependencyProperty as the backing store for X.  This enables animation, styling, binding, etc...
        internal static readonly DependencyProperty XProperty =
            DependencyProperty.Register("X", typeof(double), typeof(ISCanvasEllipse), new FrameworkPropertyMetadata((double)0, new PropertyChangedCallback(OnXChanged)));

        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }


        /// <summary>
        /// Dependency property callbacks are static, so this casts the sender back to the ellipse
        /// and forwards to the instance handler.
        /// </summary>
        private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasEllipse)d).OnXChange(e);
        }

        internal void OnXChange(DependencyPropertyChangedEventArgs e)
        {
            // Position is kept in X and pushed one way into the canvas Left value. Calling
            // ISCanvas.SetLeft directly would move the shape without updating X.
            ISCanvas.SetLeft(this, X);
        }
        #endregion
        #region Y
        // Using a DependencyProperty as the backing store for Y.  This enables animation, styling, binding, etc...
        internal static readonly DependencyProperty YProperty =
            DependencyProperty.Register("Y", typeof(double), typeof(ISCanvasEllipse), new FrameworkPropertyMetadata((double)0, new PropertyChangedCallback(OnYChanged)));

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }



        private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasEllipse)d).OnYChange(e);
        }

        internal void OnYChange(DependencyPropertyChangedEventArgs e)
        {
            ISCanvas.SetTop(this, Y);
        }
        #endregion
        #region Canvas
        // Using a DependencyProperty as the backing store for Canvas.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CanvasProperty =
            DependencyProperty.Register("Canvas", typeof(ISCanvas), typeof(ISCanvasEllipse), new UIPropertyMetadata(null));
        public ISCanvas Canvas
        {
            get { return (ISCanvas)GetValue(CanvasProperty); }
            set { SetValue(CanvasProperty, value); }
        }
        #endregion
        #region ShapeName
        // Using a DependencyProperty as the backing store for Name.  This enables animation, styling, binding, etc...
        internal static readonly DependencyProperty ShapeNameProperty =
            DependencyProperty.Register("ShapeName", typeof(string), typeof(ISCanvasEllipse), new FrameworkPropertyMetadata((string)null, new PropertyChangedCallback(OnShapeNameChanged)));
        public string ShapeName
        {
            get { return (string)GetValue(ShapeNameProperty); }
            set { SetValue(ShapeNameProperty, value); }
        }

        private static void OnShapeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasEllipse)d).OnShapeNameChange(e);
        }

        internal void OnShapeNameChange(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Fixed prefix "el", the same for every instance.
        /// </summary>
        public string PrefixShapeName
        {
            get { return "el"; }
        }
        #endregion
        #region ControlType
        // Using a DependencyProperty as the backing store for ControlType.  This enables animation, styling, binding, etc...
        internal static readonly DependencyProperty ControlTypeProperty =
            DependencyProperty.Register("ControlType", typeof(string), typeof(ISCanvasEllipse), new UIPropertyMetadata("Ellipse", null));


        /// <summary>
        /// Reads "Ellipse" from the registration metadata until something sets it.
        /// </summary>
        public string ControlType
        {
            get { return (string)GetValue(ControlTypeProperty); }
            set { SetValue(ControlTypeProperty, value); }
        }
        #endregion
        #region Protected Methods

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <returns></returns>
        protected virtual ISCanvasEllipse CreateInstance()
        {
            return new ISCanvasEllipse();
        }
        #endregion
        #region DefiningGeometry
        protected override Geometry DefiningGeometry
        {
            get
            {
                // The rectangle starts at (0,0) because placement comes from Left/Top. A new
                // geometry is built from the current size on each read. For example, Width 100 and
                // Height 50 give an ellipse centred at (50,25) with radii 50 and 25.
                return new EllipseGeometry(new Rect(0, 0, Width, Height));
            }
        }
        #endregion
        #region Clone

        /// <summary>
        /// Copies position, canvas, size and brushes only. ShapeName, ControlType, DataItem and
        /// Proyecto keep the new instance's defaults, and the copy is assigned the same Brush
        /// objects as this shape.
        /// </summary>
        public UIElement Clone()
        {
            ISCanvasEllipse c = CreateInstance();
            c.X = X;
            c.Y = Y;
            c.Canvas = Canvas;
            c.Width = Width;
            c.Height = Height;
            c.Stroke = Stroke;
            c.Fill = Fill;
            return c;
        }
        public UIElement Clone(ISCanvas canvas)
        {
            ISCanvasEllipse c = CreateInstance();
            c.X = X;
            c.Y = Y;
            // A null canvas falls back to this shape's own canvas, so the copy is never left
            // without one unless the original has none.
            if (canvas != null)
                c.Canvas = canvas;
            else
                c.Canvas = Canvas;
            c.Width = Width;
            c.Height = Height;
            c.Stroke = Stroke;
            c.Fill = Fill;
            return c;
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private Tag GetTag(string name)
        {
            // Returns null for an empty name or when the canvas is not an ISProjectCanvas, so
            // callers must handle a null tag.
            if (string.IsNullOrEmpty(name) || !(Canvas is ISProjectCanvas)) return null;

            return (Canvas as ISProjectCanvas).Project.GetTag(name);
        }

        /// <summary>
        /// Gets the curve.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private Curve GetCurve(string name)
        {
            // Uses the same guard as GetTag, but looks the name up in the project's curves.
            if (string.IsNullOrEmpty(name) || !(Canvas is ISProjectCanvas)) return null;

            return (Canvas as ISProjectCanvas).Project.GetCurve(name);
        }
        #endregion
        #region Protected Virtual Methods

        /// <summary>
        /// Gets the screen.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        /// <exception cref="Exception">Override me!</exception>
        protected virtual ISScreen GetScreen(string name)
        {
            // Each subclass that needs screen lookup must supply its own version.
            throw new Exception("Override me!");
        }
        #endregion
        #region IISSerialiceble    (funciones a implementar de la interface)
        /// <summary>
        /// Serializes the specified sb.
        /// </summary>
        /// <param name="sb">The sb.</param>
        /// <exception cref="Exception">Override me!</exception>
        public virtual void Serialize(StringBuilder sb)
        {
            // The base class writes nothing and throws, so every serializable subclass must
            // override this method.
            throw new Exception("Override me!");
        }


        /// <summary>
        /// Deserializes the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        public virtual void Deserialize(XmlNode node)
        {
            // The temporary image folder is known only on a project canvas. On any other canvas,
            // null is passed to the image helper and to Injection.Deserialize.
            string pathTemporalImg = null;
            if (Canvas is ISProjectCanvas)
            {
                pathTemporalImg = (Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
            }
            XmlNode att;
            // Each attribute is optional, and a missing one leaves the current value (the
            // constructor defaults on a fresh shape). Values are parsed with the invariant
            // culture, so "12.5" reads the same under any locale, and malformed text makes
            // double.Parse throw.
            att = node.Attributes.GetNamedItem("Width");
            if (att != null)
                Width = double.Parse(att.Value, CultureInfo.InvariantCulture);

            att = node.Attributes.GetNamedItem("Height");
            if (att != null)
                Height = double.Parse(att.Value, CultureInfo.InvariantCulture);

            att = node.Attributes.GetNamedItem("X");
            if (att != null)
            {
                // Setting X and Y here runs the callbacks, so the shape is repositioned on the
                // canvas during loading.
                X = double.Parse(att.Value, CultureInfo.InvariantCulture);
            }
            att = node.Attributes.GetNamedItem("Y");
            if (att != null)
            {
                Y = double.Parse(att.Value, CultureInfo.InvariantCulture);
            }
            att = node.Attributes.GetNamedItem("ShapeName");
            if (att != null)
            {
                ShapeName = Injection.ChangeSpecialCharacters(att.Value, false);
            }
            // The image helper runs on the node before the Fill attribute is read and gets the
            // same temporary path, so keep this order for both Fill and Stroke.
            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Fill", pathTemporalImg);
            att = node.Attributes.GetNamedItem("Fill");
            if (att != null)
            {

                // The current Fill is passed in along with the attribute text, and the result
                // replaces it.
                Fill = Injection.Deserialize(Fill, att.Value, pathTemporalImg);
            }

            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Stroke", pathTemporalImg);
            att = node.Attributes.GetNamedItem("Stroke");
            if (att != null)
            {
                Stroke = Injection.Deserialize(Stroke, att.Value, pathTemporalImg);
            }
 
        }


        #endregion
        #region Properties
        public List<string> Properties
        {
            get
            {
                // A new list is built on each call, naming the dependency and shape properties in
                // a fixed order.
                return new List<string>() { "ControlType", "ShapeName", "X", "Y", "Width", "Height", "Fill", "Stroke" };

            }
        }
        #endregion

        /// <summary>
        /// Read-only alias that returns the same value as Canvas.
        /// </summary>
        public ISCanvas __Canvas { get => Canvas; }
        

        public virtual void Dispose()
        {

        }

        public void UpdateDataItem(string data)
        {
            // A null DataItem is ignored, and null or empty data leaves the existing Data
            // unchanged.
            if (DataItem == null)
                return;
            if (!string.IsNullOrEmpty(data))
                DataItem.Data = data;
        }
    }
}
