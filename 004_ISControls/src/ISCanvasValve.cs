/*
 * Draws a valve symbol on a drawing canvas as a WPF Viewbox holding a grid with a bow-tie polygon,
 * a small circle and a text label, all bound back to the control's own dependency properties.
 * Position lives in X and Y, whose change callbacks push the values to the canvas's Left and Top.
 * The constructor creates two face plates, binds their content into FacePlateData and
 * CustomFacePlateData, and then builds the visuals; a change of Orientation rebuilds them. Clone
 * copies settings into a new instance from the overridable factory. Deserialize reads XML
 * attributes and two child nodes, and resolves tags through the project when the canvas is a
 * project canvas.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using IS.Core;
using System.Globalization;
using IS.Helper;
using System.ComponentModel;
using System.Xml;

namespace IS.Controls
{
	/// <summary>
	/// CreateInstance and the two face plate factories are virtual so a subclass can supply its own
	/// types, and Clone goes through CreateInstance so copies keep the subclass type.
	/// </summary>
	[Order(31)]
    [ToolTip("Valve")]
	[ImageSource("pack://application:,,,/IS.Controls;Component/ISProjectCanvas/Controls/Images/AOT_Canvas_Valve.png")]
    public class ISCanvasValve : Viewbox, IISSerializable, IISCanvasControl, IISCanvasShape, IDisposable, IISCanvasDataItem
    {
        /// <summary>
        /// Default label text; OnStatusTagChange treats a header equal to this, ignoring case, as
        /// unset and replaces it with the tag name.
        /// </summary>
        private const string _defaultHeader = "V-1";

	    /// <summary>
	    /// The order matters. X and Y differ from their default of 0, so their callbacks place the
	    /// control at 100,100. The face plates must exist before the bindings that read through
	    /// them. RedoValve runs last so the new shapes bind to properties that are already set.
	    /// </summary>
	    public ISCanvasValve()
		{
			// Every instance, clones included, gets its own identifier here.
			ID = Guid.NewGuid();

			X = 100;
			Y = 100;
			Width = 100;
			Height = 100;

			// This replaces the Black metadata default, so the polygon and circle show only
			// outlines until Fill is set.
			Fill = System.Windows.Media.Brushes.Transparent;
            Header = _defaultHeader;

            FacePlate = CreateFacePlateInstance();
            CustomFacePlate = CreateCustomFacePlateInstance();

            // One-way binding with this control as source, so FacePlateData follows the face
            // plate's controller content; assigning FacePlateData directly would replace the
            // binding with a local value.
            BindingOperations.SetBinding(this, ISCanvasValve.FacePlateDataProperty,
                          new Binding
                          {
                              Source = this,
                              Path = new PropertyPath("FacePlate.FacePlateControllerContent"),
                              Mode = BindingMode.OneWay
                          });

            BindingOperations.SetBinding(this, ISCanvasValve.CustomFacePlateDataProperty,
                          new Binding
                          {
                              Source = this,
                              Path = new PropertyPath("CustomFacePlate.FacePlateContent"),
                              Mode = BindingMode.OneWay
                          });
          
            // Fill stretch scales the 200 by 200 drawing on each axis separately: the default 100
            // by 100 gives a factor of 0.5 on both, while a 200 by 100 valve would be squashed to
            // half height.
            this.Stretch = Stretch.Fill;

			RedoValve();
		}

        public Project Proyecto { get; set; }

        /// <summary>
        /// _Polygon, _Ellipse and _Label are replaced on every RedoValve call, so references taken
        /// before a rebuild point at shapes no longer shown.
        /// </summary>
        public Polygon _Polygon { get; set; }
        private Ellipse _Ellipse { get; set; }
        private Label _Label { get; set; }

        public static readonly DependencyProperty IDProperty = DependencyProperty.Register("ID", typeof(Guid), typeof(ISCanvasValve), new UIPropertyMetadata(Guid.Empty));
		public Guid ID
		{
			get { return (Guid)GetValue(IDProperty); }
			set { SetValue(IDProperty, value); }
		}

		/// <summary>
		/// The change callback fires only when the value actually changes, so assigning the same X
		/// again does not call ISCanvas.SetLeft.
		/// </summary>
		internal static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(ISCanvasValve), new FrameworkPropertyMetadata(0.0D, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnXChanged), null));
		public double X
		{
			get { return (double)GetValue(XProperty); }
			set { SetValue(XProperty, value); }
		}
		private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ISCanvasValve)d).OnXChange(e);
		}
		internal void OnXChange(DependencyPropertyChangedEventArgs e)
		{
		    ISCanvas.SetLeft(this, X);
		}
        
        /// <summary>
        /// Same pattern as X, moving the control through ISCanvas.SetTop.
        /// </summary>
        internal static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(ISCanvasValve), new FrameworkPropertyMetadata(0.0D, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnYChanged), null));
		public double Y
		{
			get { return (double)GetValue(YProperty); }
			set { SetValue(YProperty, value); }
		}
		private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ISCanvasValve)d).OnYChange(e);
		}
        internal void OnYChange(DependencyPropertyChangedEventArgs e)
		{
		    ISCanvas.SetTop(this, Y);
		}
        
        /// <summary>
        /// When RedoValve runs without an explicit brush, both the polygon and the circle are bound
        /// two-way to this value.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(ISCanvasValve), new UIPropertyMetadata(Brushes.Black));
        public Brush Fill
		{
			get { return (Brush)GetValue(FillProperty); }
			set { SetValue(FillProperty, value); }
		}

        /// <summary>
        /// Drives the outline of the polygon and the circle and also the label's text colour.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(ISCanvasValve), new UIPropertyMetadata(Brushes.Black));
        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        /// <summary>
        /// Shown by the label through a two-way binding; ToString returns it, so that can be null
        /// only before the constructor sets the default.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(ISCanvasValve), new UIPropertyMetadata(null));
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public static readonly DependencyProperty FacePlateProperty = DependencyProperty.Register("FacePlate", typeof(FacePlate_Valve), typeof(ISCanvasValve), new UIPropertyMetadata(null));
        public FacePlate_Valve FacePlate
        {
            get { return (FacePlate_Valve)GetValue(FacePlateProperty); }
            set { SetValue(FacePlateProperty, value); }
        }

        /// <summary>
        /// Filled by the one-way binding to FacePlate.FacePlateControllerContent set in the
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty FacePlateDataProperty = DependencyProperty.Register("FacePlateData", typeof(string), typeof(ISCanvasValve),
                    new PropertyMetadata(null));
        public string FacePlateData
        {
            get { return (string)GetValue(FacePlateDataProperty); }
            set { SetValue(FacePlateDataProperty, value); }
        }

        public static readonly DependencyProperty CustomFacePlateProperty = DependencyProperty.Register("CustomFacePlate", typeof(FacePlate_Custom), typeof(ISCanvasValve), new UIPropertyMetadata(null));
        public FacePlate_Custom CustomFacePlate
        {
            get { return (FacePlate_Custom)GetValue(CustomFacePlateProperty); }
            set { SetValue(CustomFacePlateProperty, value); }
        }

        /// <summary>
        /// Filled by the one-way binding to CustomFacePlate.FacePlateContent set in the
        /// constructor.
        /// </summary>
        public static readonly DependencyProperty CustomFacePlateDataProperty = DependencyProperty.Register("CustomFacePlateData", typeof(string), typeof(ISCanvasValve),
                    new PropertyMetadata(null));
        public string CustomFacePlateData
        {
            get { return (string)GetValue(CustomFacePlateDataProperty); }
            set { SetValue(CustomFacePlateDataProperty, value); }
        }

        /// <summary>
        /// GetTag, GetCurve and Deserialize resolve names through this only when it is an
        /// ISProjectCanvas.
        /// </summary>
        public static readonly DependencyProperty CanvasProperty = DependencyProperty.Register("Canvas", typeof(ISCanvas), typeof(ISCanvasValve), new UIPropertyMetadata(null));
        public ISCanvas Canvas
        {
            get { return (ISCanvas)GetValue(CanvasProperty); }
            set { SetValue(CanvasProperty, value); }
        }

        internal static readonly DependencyProperty StatusTagProperty = DependencyProperty.Register("StatusTag", typeof(Tag), typeof(ISCanvasValve), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnStatusTagChanged), null));
        public Tag StatusTag
        {
            get { return (Tag)GetValue(StatusTagProperty); }
            set { SetValue(StatusTagProperty, value); }
        }
        private static void OnStatusTagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasValve)d).OnStatusTagChange(e);
        }
        /// <summary>
        /// A null tag leaves the header unchanged. Example: a header of "V-1" or "v-1" with a tag
        /// named "PV101" becomes "PV101", while a header of "Inlet" stays "Inlet".
        /// </summary>
        internal void OnStatusTagChange(DependencyPropertyChangedEventArgs e)
        {
            if (StatusTag != null)
            {
                // Update the header with the status tag name ONLY if it is not previously set
                if (string.IsNullOrEmpty(Header) || string.Equals(Header, _defaultHeader, StringComparison.InvariantCultureIgnoreCase))
                {
                    Header = StatusTag.Name;
                }
            }
        }

        public static readonly DependencyProperty StatusValueProperty = DependencyProperty.Register("StatusValue", typeof(double), typeof(ISCanvasValve), new UIPropertyMetadata(0.0));
        public double StatusValue
        {
            get { return (double)GetValue(StatusValueProperty); }
            set { SetValue(StatusValueProperty, value); }
        }

        /// <summary>
        /// Default open colour is green and closed colour red; Clone copies both and Deserialize
        /// reads both.
        /// </summary>
        public static readonly DependencyProperty OpenFillColourProperty = DependencyProperty.Register("OpenFillColour", typeof(Brush), typeof(ISCanvasValve), new UIPropertyMetadata(Brushes.Green));
        public Brush OpenFillColour
        {
            get { return (Brush)GetValue(OpenFillColourProperty); }
            set { SetValue(OpenFillColourProperty, value); }
        }

        public static readonly DependencyProperty CloseFillColourProperty = DependencyProperty.Register("CloseFillColour", typeof(Brush), typeof(ISCanvasValve), new UIPropertyMetadata(Brushes.Red));
        public Brush CloseFillColour
        {
            get { return (Brush)GetValue(CloseFillColourProperty); }
            set { SetValue(CloseFillColourProperty, value); }
        }
        
        
        /// <summary>
        /// A real change rebuilds every visual; Vertical rotates only the polygon, so the circle
        /// and label keep their place.
        /// </summary>
        internal static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ISCanvasValve),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnOrientationChanged)));
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasValve)d).OnOrientationChange(e);
        }
        internal void OnOrientationChange(DependencyPropertyChangedEventArgs e)
        {
            this.RedoValve();
        }

        internal static readonly DependencyProperty ShapeNameProperty = DependencyProperty.Register("ShapeName", typeof(string), typeof(ISCanvasValve),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShapeNameChanged)));
		public string ShapeName
		{
			get { return (string)GetValue(ShapeNameProperty); }
			set { SetValue(ShapeNameProperty, value); }
		}
		private static void OnShapeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ISCanvasValve)d).OnShapeNameChange(e);
		}
		internal void OnShapeNameChange(DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Fixed prefix for this control type, independent of any instance state.
		/// </summary>
		public string PrefixShapeName
		{
			get { return "vv"; }
        }

        public static readonly DependencyProperty FacePlateBackgroundProperty = DependencyProperty.Register("FacePlateBackground", typeof(Brush), typeof(ISCanvasValve), new UIPropertyMetadata(Brushes.Transparent));
        public Brush FacePlateBackground
        {
            get { return (Brush)GetValue(FacePlateBackgroundProperty); }
            set { SetValue(FacePlateBackgroundProperty, value); }
        }
        
		
        /// <summary>
        /// Defaults to "Valve"; it is also the first name in Properties.
        /// </summary>
        internal static readonly DependencyProperty ControlTypeProperty = DependencyProperty.Register("ControlType", typeof(string), typeof(ISCanvasValve), new UIPropertyMetadata("Valve"));
        public string ControlType
        {
            get { return (string)GetValue(ControlTypeProperty); }
            set { SetValue(ControlTypeProperty, value); }
        }

        /// <summary>
        /// The face plate factories run inside this base constructor, before a subclass's
        /// constructor body, so an override must not depend on work done in that body.
        /// </summary>
        protected virtual ISCanvasValve CreateInstance()
        {
            return new ISCanvasValve();
        }
        protected virtual FacePlate_Valve CreateFacePlateInstance()
        {
            return new FacePlate_Valve(this);
        }
        protected virtual FacePlate_Custom CreateCustomFacePlateInstance()
        {
            return new FacePlate_Custom(this);
        }

        /// <summary>
        /// Rebuilds with no fixed brush, so the fills follow the Fill property.
        /// </summary>
        private void RedoValve()
        {
            RedoValve(null);
        }

        /// <summary>
        /// Builds a fresh grid and makes it the Viewbox child, dropping the previous shapes with
        /// their bindings. A non-null fill is set directly on the polygon and circle instead of
        /// being bound, so later Fill changes do not recolour them. Any Orientation change rebuilds
        /// with null and returns to the Fill binding.
        /// </summary>
        protected void RedoValve(Brush fill)
        {
            // The points trace two triangles meeting at the centre 100,100 of a 200 by 200 square:
            // the left one is 0,0, 100,100 and 0,200, and the right one is 200,0, 200,200 and
            // 100,100.
            _Polygon = new Polygon
            {
                Points = new PointCollection
                {
                    new Point { X = 0, Y = 0 },
                    new Point { X = 100, Y = 100},
                    new Point { X = 200, Y = 0 },
                    new Point { X = 200, Y = 200},
                    new Point { X = 100, Y = 100 },
                    new Point { X = 0, Y = 200},
                    new Point { X = 0, Y = 0 },
                }
            };

            if (Orientation == System.Windows.Controls.Orientation.Vertical)
            {
                // Turning 90 degrees about the centre 100,100 puts the triangles above and below
                // the centre; as a render transform it leaves the layout size at the same 200
                // square.
                _Polygon.RenderTransform = new RotateTransform(90, 100, 100);
            }

            // The circle has a fixed size, so the grid centres it over the point where the
            // triangles meet.
            _Ellipse = new Ellipse { Width = 30, Height = 30 };
            _Label = new Label { Background = Brushes.Transparent, HorizontalAlignment = HorizontalAlignment.Center, FontSize = 30 };

            _Label.SetBinding(ContentControl.ContentProperty, new Binding { Path = new PropertyPath("Header"), Source = this, Mode = BindingMode.TwoWay });
            // The same fill choice is made once for the polygon and once for the circle, so both
            // always share the same brush source.
            if (fill == null)
            {
                _Polygon.SetBinding(Shape.FillProperty, new Binding { Path = new PropertyPath("Fill"), Source = this, Mode = BindingMode.TwoWay });
            }
            else
            {
                _Polygon.Fill = fill;
            }
            _Polygon.SetBinding(Shape.StrokeProperty, new Binding { Path = new PropertyPath("Stroke"), Source = this, Mode = BindingMode.TwoWay });

            if (fill == null)
            {
                _Ellipse.SetBinding(Shape.FillProperty, new Binding { Path = new PropertyPath("Fill"), Source = this, Mode = BindingMode.TwoWay });
            }
            else
            {
                _Ellipse.Fill = fill;
            }
            _Ellipse.SetBinding(Shape.StrokeProperty, new Binding { Path = new PropertyPath("Stroke"), Source = this, Mode = BindingMode.TwoWay });

            _Label.SetBinding(Control.ForegroundProperty, new Binding { Path = new PropertyPath("Stroke"), Source = this, Mode = BindingMode.TwoWay });

            // Later children draw on top, so the label sits over the circle and the circle over
            // the polygon.
            var _Grid = new Grid();
            _Grid.Children.Add(_Polygon);
            _Grid.Children.Add(_Ellipse);
            _Grid.Children.Add(_Label);

			this.Child = _Grid;
		}

		/// <summary>
		/// The copy already has a fresh ID from its constructor. Header is copied before StatusTag,
		/// so the tag callback sees the copied header: a custom header survives, while "V-1" is
		/// replaced by the tag's name.
		/// </summary>
		public UIElement Clone()
		{
            ISCanvasValve canvasValve = CreateInstance();

            canvasValve.X = this.X;
            canvasValve.Y = this.Y;
            canvasValve.Canvas = this.Canvas;
            canvasValve.Width = this.Width;
			canvasValve.Height = this.Height;
			canvasValve.Stroke = this.Stroke;
			canvasValve.Fill = this.Fill;
			canvasValve.Header = this.Header;
            canvasValve.StatusTag = this.StatusTag;
            canvasValve.StatusValue = this.StatusValue;
            canvasValve.OpenFillColour = this.OpenFillColour;
            canvasValve.CloseFillColour = this.CloseFillColour;         
            // The face plates are cloned with the new valve as owner rather than shared; this
            // relies on both being non-null, as the constructor leaves them.
            canvasValve.FacePlate = this.FacePlate.Clone(canvasValve);
            canvasValve.CustomFacePlate = this.CustomFacePlate.Clone(canvasValve);

			return canvasValve;
		}

        /// <summary>
        /// Same copy as the parameterless Clone, except the copy joins the given canvas; a null
        /// canvas falls back to this valve's own canvas.
        /// </summary>
        public UIElement Clone(ISCanvas canvas)
        {
            ISCanvasValve canvasValve = CreateInstance();

            canvasValve.X = this.X;
            canvasValve.Y = this.Y;
            if (canvas != null)
            {
                canvasValve.Canvas = canvas;
            }
            else
            {
                canvasValve.Canvas = this.Canvas;
            }

            canvasValve.Width = this.Width;
			canvasValve.Height = this.Height;
			canvasValve.Stroke = this.Stroke;
			canvasValve.Fill = this.Fill;
			canvasValve.Header = this.Header;
            canvasValve.StatusTag = this.StatusTag;
            canvasValve.StatusValue = this.StatusValue;
            canvasValve.OpenFillColour = this.OpenFillColour;
            canvasValve.CloseFillColour = this.CloseFillColour;
            canvasValve.FacePlate = this.FacePlate.Clone(canvasValve);
            canvasValve.CustomFacePlate = this.CustomFacePlate.Clone(canvasValve);

			return canvasValve;
		}

        /// <summary>
        /// Returns null for an empty name or when the canvas is not a project canvas, so tags
        /// resolve only after Canvas is set to an ISProjectCanvas.
        /// </summary>
        private Tag GetTag(string name)
        {
            if (string.IsNullOrEmpty(name) || !(this.Canvas is ISProjectCanvas))
            {
                return null;
            }

            return (this.Canvas as ISProjectCanvas).Project.GetTag(name);
        }

        /// <summary>
        /// Same guard as GetTag, looking the name up among the project's curves instead.
        /// </summary>
        private Curve GetCurve(string name)
        {
            if (string.IsNullOrEmpty(name) || !(this.Canvas is ISProjectCanvas))
            {
                return null;
            }

            return (this.Canvas as ISProjectCanvas).Project.GetCurve(name);
        }

        /// <summary>
        /// The base version throws, so screens can be obtained only through a subclass override.
        /// </summary>
        protected virtual ISScreen GetScreen(string name)
        {
            throw new Exception("Override me!");
        }

        public override string ToString()
        {
            return this.Header;
        }

        /// <summary>
        /// The base version throws, so writing this control is possible only through a subclass
        /// override.
        /// </summary>
        public virtual void Serialize(StringBuilder sb)
		{
			throw new Exception("Override me!");
        }
        
        /// <summary>
        /// Canvas must be set first: it supplies the temp image folder and resolves StatusTag.
        /// Without a project canvas the folder is null and any StatusTag attribute yields null.
        /// Missing attributes keep current values. Numbers use the invariant culture, so "12.5"
        /// parses the same under every locale, and a malformed number throws and skips the
        /// remaining reads.
        /// </summary>
        public virtual void Deserialize(XmlNode node)
        {
            string tempFolderPath = null;
            if (this.Canvas is ISProjectCanvas)
            {
                tempFolderPath = (this.Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
            }

            XmlNode _XmlNode = node.Attributes.GetNamedItem("Width");
			if (_XmlNode != null)
			{
				this.Width = double.Parse(_XmlNode.Value, CultureInfo.InvariantCulture);
			}

			_XmlNode = node.Attributes.GetNamedItem("Height");
			if (_XmlNode != null)
			{
				this.Height = double.Parse(_XmlNode.Value, CultureInfo.InvariantCulture);
			}
			_XmlNode = node.Attributes.GetNamedItem("X");
			if (_XmlNode != null)
			{
				// Setting X and Y here moves the control through their change callbacks.
				this.X = double.Parse(_XmlNode.Value, CultureInfo.InvariantCulture);
			}
			_XmlNode = node.Attributes.GetNamedItem("Y");
			if (_XmlNode != null)
			{
				this.Y = double.Parse(_XmlNode.Value, CultureInfo.InvariantCulture);
			}
			_XmlNode = node.Attributes.GetNamedItem("ShapeName");
			if (_XmlNode != null)
			{
				this.ShapeName = _XmlNode.Value.ChangeSpecialCharacters(false);
            }


            // The helper runs before the attribute is read, so the read sees the node as the
            // helper leaves it; the same order repeats for every brush attribute below.
            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Fill", tempFolderPath);
            _XmlNode = node.Attributes.GetNamedItem("Fill");
            if (_XmlNode != null)
            {
                // Deserialize is called on the current brush value and its result replaces that
                // value.
                Fill = Fill.Deserialize(_XmlNode.Value, tempFolderPath);
            }


            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Stroke", tempFolderPath);
            _XmlNode = node.Attributes.GetNamedItem("Stroke");
            if (_XmlNode != null)
            {
                Stroke = Stroke.Deserialize(_XmlNode.Value, tempFolderPath);
            }

            // Header is read before StatusTag, so a saved custom header is not overwritten by the
            // tag callback, while a saved "V-1" or empty header becomes the tag's name.
            _XmlNode = node.Attributes.GetNamedItem("Header");
            if (_XmlNode != null)
            {
                this.Header = _XmlNode.Value.ChangeSpecialCharacters(false);
            }
            _XmlNode = node.Attributes.GetNamedItem("StatusTag");
            if (_XmlNode != null)
            {
                // An unresolved name sets StatusTag to null, which leaves the header as it is.
                StatusTag = GetTag(_XmlNode.Value);
            }
            _XmlNode = node.Attributes.GetNamedItem("StatusValue");
            if (_XmlNode != null)
            {
                StatusValue = double.Parse(_XmlNode.Value, CultureInfo.InvariantCulture);
            }

            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "OpenFillColour", tempFolderPath);
            _XmlNode = node.Attributes.GetNamedItem("OpenFillColour");
            if (_XmlNode != null)
            {
                OpenFillColour = OpenFillColour.Deserialize(_XmlNode.Value, tempFolderPath);
            }

            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "CloseFillColour", tempFolderPath);
            _XmlNode = node.Attributes.GetNamedItem("CloseFillColour");
            if (_XmlNode != null)
            {
                CloseFillColour = CloseFillColour.Deserialize(_XmlNode.Value, tempFolderPath);
            }
            
            _XmlNode = node.Attributes.GetNamedItem("Orientation");
            // Only "vertical" in any letter case gives Vertical; any other non-empty value gives
            // Horizontal, and an empty value leaves Orientation unchanged. A real change triggers
            // RedoValve, which rebinds the fills to Fill.
            if (_XmlNode != null && !string.IsNullOrEmpty(_XmlNode.Value))
            {
                this.Orientation = _XmlNode.Value.ToLower() == "vertical" ? System.Windows.Controls.Orientation.Vertical : System.Windows.Controls.Orientation.Horizontal;
            }
            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "FacePlateBackground", tempFolderPath);
            _XmlNode = node.Attributes.GetNamedItem("FacePlateBackground");
            if (_XmlNode != null)
            {
                FacePlateBackground = FacePlateBackground.Deserialize(_XmlNode.Value, tempFolderPath);
            }

            // Child nodes are read by position: the first feeds the standard face plate and the
            // second the custom one. Any further children are ignored, and missing ones leave the
            // plates as constructed.
            if (node.ChildNodes.Count > 0)
			{
				this.FacePlate.Deserialize(node.ChildNodes[0]);
			}
			if (node.ChildNodes.Count > 1)
			{
				this.CustomFacePlate.Deserialize(node.ChildNodes[1]);
			}
        }

        /// <summary>
        /// Builds a new list on each read, so a caller that changes it does not affect later reads.
        /// </summary>
        public List<string> Properties
        {
            get
            {
                return
                     new List<string> {  "ControlType",
                                         "ShapeName",
                                         "X",
                                         "Y",
                                         "Width",
                                         "Height",
                                         "Orientation",
                                         "Header",
                                         "Stroke",
                                         "Fill",
                                         "FacePlate",
                                         "FacePlateBackground",
                                         "CustomFacePlate",
                                         "StatusTag",
                                         "StatusValue",
                                         "OpenFillColour",
                                         "CloseFillColour"
                    };
            }

        }

        #region IISCanvasControl Members

        /// <summary>
        /// Returns the same value as Canvas.
        /// </summary>
        public ISCanvas __Canvas
        {
            get
            {
                return Canvas;
            }
        }

		#endregion

        #region IDisposable Members

        public virtual void Dispose()
        {
            // Do nothing
        }

        #endregion

        #region IISCanvasDataItem Members

        /// <summary>
        /// Starts with a new data item; the setter also accepts null, which UpdateDataItem then
        /// treats as nothing to update.
        /// </summary>
        private CanvasDataItem _dataItem = new CanvasDataItem();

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
        /// Null or empty data keeps the previous Data, so this call cannot clear it; a null
        /// DataItem makes the call do nothing.
        /// </summary>
        public void UpdateDataItem(string data)
        {
            if (this.DataItem == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(data))
            {
                this.DataItem.Data = data;
            }
        }

        #endregion
    }

}
