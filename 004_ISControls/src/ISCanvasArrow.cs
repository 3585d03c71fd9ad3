/*
 * Shows an arrow-shaped vector path on a project canvas as a selectable shape, by wrapping a
 * System.Windows.Shapes.Path in a Viewbox that stretches it to the control's Width and Height. The
 * Path's fill, stroke and rotation follow the control's own dependency properties through bindings
 * set up in the constructor, so callers only set those properties. X and Y property callbacks push
 * the position onto the canvas. Clone copies the visual and action state into a new instance, and
 * Deserialize reads the same state back from XML attributes, finding images, screens and project
 * data through the owning Canvas.
 */
using IS.Core;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;

namespace IS.Controls
{
	[Order(12)]
	[ToolTipAttribute("Arrow"), ImageSourceAttribute("pack://application:,,,/IS.Controls;Component/ISProjectCanvas/Controls/Images/AOT_Canvas_Arrow.png")]
	public class ISCanvasArrow : Viewbox, IISSerializable, IISCanvasControl, IISCanvasShape, IDisposable, IISCanvasDataItem
	{
		/// <summary>
		/// Starts as an empty CanvasDataItem, so DataItem is not null unless a caller assigns null.
		/// </summary>
		private CanvasDataItem _dataItem = new CanvasDataItem();
		#region Constructor
		public ISCanvasArrow()
		{
			// Setting 100 instead of the default 0 fires OnXChanged and OnYChanged, so the new
			// arrow is placed at 100,100 on the canvas straight away.
			X = 100;
			Y = 100;

			// The geometry below spans 0..55 horizontally and 0..36 vertically, so 27.5 and 18 are
			// the middle of its bounding box and the arrow turns about its own center.
			CenterX = 27.5;
			CenterY = 18;

			// With Stretch.Fill the 55x36 geometry is scaled on each axis separately to fill
			// 50x20, so the default arrow is squashed vertically and does not keep its aspect
			// ratio.
			Width = 50;
			Height = 20;

			// Overrides the Fill metadata default of Black, so a new arrow is drawn as an outline
			// with the default Black stroke.
			Fill = Brushes.Transparent;

			Stretch = Stretch.Fill;

			_Path = new System.Windows.Shapes.Path();
			// Origin 0,0 leaves the rotation center set only by CenterX and CenterY, given in the
			// Path's own 55x36 coordinate space rather than as fractions of its size.
			_Path.RenderTransformOrigin = new Point(0, 0);

			_Path.Data = Geometry.Parse("M 0,10L 0,26L 25,26L 25,36L 55,18L 25,0L 25,10 Z");

			// TwoWay bindings keep the Path's brushes and the control's Fill and Stroke in step,
			// so Clone and Deserialize only need to set the control's properties.
			_Path.SetBinding(System.Windows.Shapes.Path.FillProperty, new Binding()
			{
				Path = new PropertyPath("Fill"),
				Source = this,
				Mode = BindingMode.TwoWay
			});

			_Path.SetBinding(System.Windows.Shapes.Path.StrokeProperty, new Binding()
			{
				Path = new PropertyPath("Stroke"),
				Source = this,
				Mode = BindingMode.TwoWay
			});

			// The rotation goes on the Path's RenderTransform, which WPF does not include in
			// layout, so the Viewbox sizes and scales the unrotated arrow and a rotated arrow can
			// be drawn outside the control's bounds.
			RotateTransform rt = new RotateTransform();

			BindingOperations.SetBinding(rt, RotateTransform.AngleProperty, new Binding()
			{
				Path = new PropertyPath("Angle"),
				Source = this,
				Mode = BindingMode.OneWay
			});
			BindingOperations.SetBinding(rt, RotateTransform.CenterXProperty, new Binding()
			{
				Path = new PropertyPath("CenterX"),
				Source = this,
				Mode = BindingMode.OneWay
			});
			BindingOperations.SetBinding(rt, RotateTransform.CenterYProperty, new Binding()
			{
				Path = new PropertyPath("CenterY"),
				Source = this,
				Mode = BindingMode.OneWay
			});

			_Path.RenderTransform = rt;
			Child = _Path;
		}
		#endregion
		#region Proyecto
		public Project Proyecto { get; set; }
		#endregion
		#region Path
		private System.Windows.Shapes.Path _Path { get; set; }
		#endregion
		#region Propiedades
		#region X
		internal static readonly DependencyProperty XProperty =
			DependencyProperty.Register("X", typeof(double), typeof(ISCanvasArrow), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(ISCanvasArrow.OnXChanged)));

		public double X
		{
			get { return (double)GetValue(XProperty); }
			set { SetValue(XProperty, value); }
		}
		private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ISCanvasArrow)d).OnXChange(e);
		}
		/// <summary>
		/// Runs whenever X changes, including the constructor's first assignment, and copies X into
		/// the element's left offset through ISCanvas.SetLeft.
		/// </summary>
		internal void OnXChange(DependencyPropertyChangedEventArgs e)
		{
			ISCanvas.SetLeft(this, X);
		}
		#endregion

		#region Y
		internal static readonly DependencyProperty YProperty =
			DependencyProperty.Register("Y", typeof(double), typeof(ISCanvasArrow), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(ISCanvasArrow.OnYChanged)));

		public double Y
		{
			get { return (double)GetValue(YProperty); }
			set { SetValue(YProperty, value); }
		}
		private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ISCanvasArrow)d).OnYChange(e);
		}
		/// <summary>
		/// Mirrors OnXChange for the vertical axis, copying Y into the top offset through
		/// ISCanvas.SetTop.
		/// </summary>
		internal void OnYChange(DependencyPropertyChangedEventArgs e)
		{
			ISCanvas.SetTop(this, Y);
		}


		#endregion

		#region Fill
		public static readonly DependencyProperty FillProperty =
			DependencyProperty.Register("Fill", typeof(Brush), typeof(ISCanvasArrow), new UIPropertyMetadata(Brushes.Black));
		public Brush Fill
		{
			get { return (Brush)GetValue(FillProperty); }
			set { SetValue(FillProperty, value); }
		}
		#endregion

		#region Stroke
		public static readonly DependencyProperty StrokeProperty =
			DependencyProperty.Register("Stroke", typeof(Brush), typeof(ISCanvasArrow), new UIPropertyMetadata(Brushes.Black));
		public Brush Stroke
		{
			get { return (Brush)GetValue(StrokeProperty); }
			set { SetValue(StrokeProperty, value); }
		}
		#endregion

		#region ActionType
		public static readonly DependencyProperty ActionTypeProperty =
			DependencyProperty.Register("ActionType", typeof(ActionArrowTypes), typeof(ISCanvasArrow), new UIPropertyMetadata(ActionArrowTypes.None));
		public ActionArrowTypes ActionType
		{
			get { return (ActionArrowTypes)GetValue(ActionTypeProperty); }
			set { SetValue(ActionTypeProperty, value); }
		}
		#endregion

		#region ActionParameters ACC OP SP WP
		public static readonly DependencyProperty ActionParametersProperty =
			DependencyProperty.Register("ActionParameters", typeof(string), typeof(ISCanvasArrow), new UIPropertyMetadata(null));
		public string ActionParameters
		{
			get { return (string)GetValue(ActionParametersProperty); }
			set { SetValue(ActionParametersProperty, value); }
		}

		#endregion

		#region ISCanvas
		public static readonly DependencyProperty CanvasProperty =
			DependencyProperty.Register("Canvas", typeof(ISCanvas), typeof(ISCanvasArrow), new UIPropertyMetadata(null));
		public ISCanvas Canvas
		{
			get { return (ISCanvas)GetValue(CanvasProperty); }
			set { SetValue(CanvasProperty, value); }
		}
		#endregion

		#region CenterX
		public static readonly DependencyProperty CenterXProperty =
			DependencyProperty.Register("CenterX", typeof(double), typeof(ISCanvasArrow), new UIPropertyMetadata((double)0));
		public double CenterX
		{
			get { return (double)GetValue(CenterXProperty); }
			set { SetValue(CenterXProperty, value); }
		}
		#endregion
		#region CenterY
		public static readonly DependencyProperty CenterYProperty =
			DependencyProperty.Register("CenterY", typeof(double), typeof(ISCanvasArrow), new UIPropertyMetadata((double)0));
		public double CenterY
		{
			get { return (double)GetValue(CenterYProperty); }
			set { SetValue(CenterYProperty, value); }
		}
		#endregion
		#region Angle
		public static readonly DependencyProperty AngleProperty =
			DependencyProperty.Register("Angle", typeof(double), typeof(ISCanvasArrow), new UIPropertyMetadata((double)0));
		public double Angle
		{
			get { return (double)GetValue(AngleProperty); }
			set { SetValue(AngleProperty, value); }
		}
		#endregion

		#region Screen
		public static readonly DependencyProperty ScreenProperty =
			DependencyProperty.Register("Screen", typeof(ISScreen), typeof(ISCanvasArrow), new UIPropertyMetadata(null));
		public ISScreen Screen
		{
			get { return (ISScreen)GetValue(ScreenProperty); }
			set { SetValue(ScreenProperty, value); }
		}
		#endregion
		#region ShapeName - Nombre de referencioa para la exportacion a SymbolFualt
		internal static readonly DependencyProperty ShapeNameProperty =
			DependencyProperty.Register("ShapeName", typeof(string), typeof(ISCanvasArrow), new FrameworkPropertyMetadata((string)null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(ISCanvasArrow.OnShapeNameChanged)));
		public string ShapeName
		{
			get { return (string)GetValue(ShapeNameProperty); }
			set { SetValue(ShapeNameProperty, value); }
		}
		private static void OnShapeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ISCanvasArrow)d).OnShapeNameChange(e);
		}
		internal void OnShapeNameChange(DependencyPropertyChangedEventArgs e)
		{
		}
		/// <summary>
		/// Fixed two-letter prefix that marks this shape type.
		/// </summary>
		public string PrefixShapeName
		{
			get { return "ar"; }
		}
		#endregion
		#region Panel.Name - Nombre del tipo de control
		internal static readonly DependencyProperty ControlTypeProperty =
			DependencyProperty.Register("ControlType", typeof(string), typeof(ISCanvasArrow), new UIPropertyMetadata("Arrow"));
		public string ControlType
		{
			get { return (string)GetValue(ControlTypeProperty); }
			set { SetValue(ControlTypeProperty, value); }
		}
		#endregion
		#endregion
		#region Clone
		/// <summary>
		/// Virtual so a subclass can make Clone return its own type while the property copying
		/// below stays shared.
		/// </summary>
		protected virtual ISCanvasArrow CreateInstance()
		{
			return new ISCanvasArrow();
		}
		/// <summary>
		/// ShapeName, ControlType, Proyecto and DataItem are not copied, so the clone has a null
		/// ShapeName and its own new CanvasDataItem. Brushes and Screen are assigned by reference.
		/// </summary>
		public UIElement Clone()
		{
			ISCanvasArrow clon = CreateInstance();
			clon.X = X;
			clon.Y = Y;
			clon.Canvas = Canvas;
			clon.Width = Width;
			clon.Height = Height;
			clon.Stroke = Stroke;
			clon.Fill = Fill;
			clon.ActionType = ActionType;
			clon.ActionParameters = ActionParameters;
			clon.CenterX = CenterX;
			clon.CenterY = CenterY;
			clon.Angle = Angle;
			clon.Screen = Screen;
			return clon;
		}
		/// <summary>
		/// A null canvas falls back to this arrow's own Canvas, so Clone(null) gives the same
		/// result as Clone().
		/// </summary>
		public UIElement Clone(ISCanvas canvas)
		{
			ISCanvasArrow clon = CreateInstance();
			clon.X = X;
			clon.Y = Y;
			if (canvas != null)
				clon.Canvas = canvas;
			else
				clon.Canvas = Canvas;
			clon.Width = Width;
			clon.Height = Height;
			clon.Stroke = Stroke;
			clon.Fill = Fill;
			clon.ActionType = ActionType;
			clon.ActionParameters = ActionParameters;
			clon.CenterX = CenterX;
			clon.CenterY = CenterY;
			clon.Angle = Angle;
			clon.Screen = Screen;
			return clon;
		}
		#endregion
		#region Serializar
		private Tag GetTag(string name)
		{
			// Returns null for a null or empty name, or when the arrow is not on an
			// ISProjectCanvas, because the tag is looked up in that canvas's Project.
			if (string.IsNullOrEmpty(name) || !(Canvas is ISProjectCanvas))
				return null;
			return (Canvas as ISProjectCanvas).Project.GetTag(name);
		}
		private Curve GetCurve(string name)
		{
			// Uses the same rules as GetTag, but looks up a curve in the project.
			if (string.IsNullOrEmpty(name) || !(Canvas is ISProjectCanvas))
				return null;
			return (Canvas as ISProjectCanvas).Project.GetCurve(name);
		}
		/// <summary>
		/// The base version throws, so Deserialize fails on a Screen attribute unless a subclass
		/// overrides this.
		/// </summary>
		protected virtual ISScreen GetScreen(string name)
		{
			throw new Exception("Override me!");
		}

		/// <summary>
		/// The base version throws, so writing an arrow only works through a subclass that
		/// overrides this.
		/// </summary>
		public virtual void Serialize(StringBuilder sb)
		{
			throw new Exception("Override me!");
		}
		public virtual void Deserialize(XmlNode node)
		{
			// The image folder is only known when the arrow sits on an ISProjectCanvas, so Canvas
			// must be set before Deserialize or the path stays null.
			string path = null;
			if (Canvas is ISProjectCanvas)
				path = (Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
			XmlNode aux;
			// Each attribute is optional: a missing attribute leaves the current value, so
			// constructor defaults such as X=100 remain in place. Numbers are parsed with the
			// invariant culture, so "12.5" reads the same on any system locale, and a malformed
			// value throws.
			aux = node.Attributes.GetNamedItem("Width");
			if (aux != null)
				Width = double.Parse(aux.Value, System.Globalization.CultureInfo.InvariantCulture);
			aux = node.Attributes.GetNamedItem("Height");
			if (aux != null)
				Height = double.Parse(aux.Value, System.Globalization.CultureInfo.InvariantCulture);
			aux = node.Attributes.GetNamedItem("X");
			if (aux != null)
				X = double.Parse(aux.Value, System.Globalization.CultureInfo.InvariantCulture);
			aux = node.Attributes.GetNamedItem("Y");
			if (aux != null)
				Y = double.Parse(aux.Value, System.Globalization.CultureInfo.InvariantCulture);
			aux = node.Attributes.GetNamedItem("ShapeName");
			if (aux != null)
				ShapeName = Injection.ChangeSpecialCharacters(aux.Value, false);
			// Runs before the Fill attribute is read, so the brush that Injection.Deserialize then
			// builds from that attribute and the same path comes after the image step for the
			// node.
			CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Fill", path);
			aux = node.Attributes.GetNamedItem("Fill");
			if (aux != null)
				Fill = Injection.Deserialize(Fill, aux.Value, path);
			CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Stroke", path);
			aux = node.Attributes.GetNamedItem("Stroke");
			if (aux != null)
				Stroke = Injection.Deserialize(Stroke, aux.Value, path);
			aux = node.Attributes.GetNamedItem("ActionType");
			// Parsed as an integer and cast, and C# does not check the cast, so a number with no
			// matching ActionArrowTypes member is still stored.
			if (aux != null)
				ActionType = (ActionArrowTypes)int.Parse(aux.Value);
			aux = node.Attributes.GetNamedItem("ActionParameters");
			if (aux != null)
				ActionParameters = aux.Value;
			aux = node.Attributes.GetNamedItem("Angle");
			if (aux != null)
				Angle = double.Parse(aux.Value, System.Globalization.CultureInfo.InvariantCulture);
			aux = node.Attributes.GetNamedItem("Screen");
			// Skipped when Canvas is null, so the screen stays unset instead of going to
			// GetScreen.
			if (aux != null && Canvas != null)
				Screen = GetScreen(aux.Value);
		}
		/// <summary>
		/// Builds a new list on every read. It names the twelve properties of this control,
		/// including ControlType and ShapeName, which Clone does not copy.
		/// </summary>
		public List<string> Properties
		{
			get
			{
				return new List<string> { "ControlType", "ShapeName", "X", "Y", "Width", "Height", "Fill", "Stroke", "ActionType", "ActionParameters", "Angle", "Screen" };
			}
		}
		#endregion
		#region ISCanvasControl Members
		/// <summary>
		/// Exposes the Canvas dependency property under the name used by the canvas-control
		/// contract.
		/// </summary>
		public ISCanvas __Canvas
		{
			get { return Canvas; }
		}
		#endregion
		#region Dispose
		/// <summary>
		/// Virtual and empty here, so a subclass that holds resources releases them in its
		/// override.
		/// </summary>
		public virtual void Dispose()
		{
		}
		#endregion		
		#region IISCanvasDataItem implements
		public CanvasDataItem DataItem
		{
			get
			{
				return _dataItem;
			}
			set
			{
				_dataItem = value;
			}
		}
		/// <summary>
		/// Does nothing when DataItem has been set to null, and ignores null or empty data so that
		/// existing data is not erased. Any other string replaces DataItem.Data.
		/// </summary>
		public void UpdateDataItem(string data)
		{
			if (DataItem == null) return;
			if (!String.IsNullOrEmpty(data))
				DataItem.Data = data;
		}
		#endregion
	}
}
