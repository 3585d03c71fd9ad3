/*
 * A WPF button that sits on a project canvas and shows its Text through a Viewbox-wrapped
 * TextBlock. Its X and Y dependency properties are mirrored into the canvas left and top offsets.
 * It also carries tag, curve, screen and action settings. Deserialize reads optional XML
 * attributes in a fixed order and resolves tag and curve names through the project of Canvas, so
 * Canvas must be assigned before it runs. Clone copies a subset of properties onto an object from
 * CreateInstance, and Serialize and GetScreen throw until a subclass overrides them.
 */
using IS.Core;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;

namespace IS.Controls
{
	[ToolTip("ActionButton")]
	[ImageSource("pack://application:,,,/IS.Controls;Component/ISProjectCanvas/Controls/Images/AOT_Canvas_Button.png")]
	[Order(23)]
	public class ISCanvasActionButton : Button, IISSerializable, IISCanvasControl, IISCanvasShape, IDisposable, IISCanvasDataItem
	{
		#region Fields

		/// <summary>
		/// Starts as a fresh instance, so UpdateDataItem works without first assigning DataItem; if
		/// the setter stores null, UpdateDataItem returns without doing anything.
		/// </summary>
		private CanvasDataItem _dataItem = new CanvasDataItem();

		#endregion

		#region Constructors

		public ISCanvasActionButton()
			: base()
		{
			// The X and Y defaults are 0, so assigning 100 is a real change that fires OnXChanged
			// and OnYChanged and places the button at left 100, top 100 at once.
			X = 100;
			Y = 100;
			Width = 100;
			Height = 25;
			HysysTag = null;
			Text = "Action Button";

			// The TextBlock sits inside a Viewbox so the label can scale with the button;
			// FontAutoSize switches the Viewbox Stretch between Uniform and None.
			this._Viewbox = new Viewbox();
			var txt = new TextBlock();
			this._Viewbox.Child = txt;
			// The one-way bindings use the button itself as Source, so later changes to Text or
			// FontSize reach the TextBlock, and nothing flows back.
			txt.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Text"), Source = this, Mode = BindingMode.OneWay });
			txt.SetBinding(TextBlock.FontSizeProperty, new Binding() { Path = new PropertyPath("FontSize"), Source = this, Mode = BindingMode.OneWay });

			this.Content = _Viewbox;
		}

		private Viewbox _Viewbox { get; set; }

		#endregion

		public Project Proyecto { get; set; }

		#region X & Y

		/// <summary>
		/// Only a change of value fires OnXChanged, so assigning the same X again does not re-sync
		/// the canvas left offset if it was changed elsewhere.
		/// </summary>
		internal static readonly DependencyProperty XProperty = DependencyProperty.Register(
			"X", typeof(double), typeof(ISCanvasActionButton),
			new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.None, OnXChanged));

		public double X
		{
			get { return (double)GetValue(XProperty); }
			set { SetValue(XProperty, value); }
		}

		private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ISCanvasActionButton)d).OnXChange(e);
		}

		internal void OnXChange(DependencyPropertyChangedEventArgs e)
		{
			// For example, X = 250 sets the attached left offset to 250; the value is passed
			// through as is, with no clamping.
			ISCanvas.SetLeft(this, X);
		}

		internal static readonly DependencyProperty YProperty = DependencyProperty.Register(
			"Y", typeof(double), typeof(ISCanvasActionButton),
			new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.None, OnYChanged));

		public double Y
		{
			get { return (double)GetValue(YProperty); }
			set { SetValue(YProperty, value); }
		}

		private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ISCanvasActionButton)d).OnYChange(e);
		}

		internal void OnYChange(DependencyPropertyChangedEventArgs e)
		{
			// Same as for X: the new Y is copied into the attached top offset, for example Y = 40
			// gives top 40.
			ISCanvas.SetTop(this, Y);
		}
		#endregion

		#region HysysTag

		/// <summary>
		/// Filled by Deserialize from the "Tag" attribute through GetTag; it is separate from
		/// FrameworkElement.Tag, which Clone also copies.
		/// </summary>
		public static readonly DependencyProperty HysysTagProperty =
			DependencyProperty.Register("HysysTag", typeof(Tag), typeof(ISCanvasActionButton), new UIPropertyMetadata(null));
		public Tag HysysTag
		{
			get { return (Tag)GetValue(HysysTagProperty); }
			set { SetValue(HysysTagProperty, value); }
		}
		#endregion

		#region HysysTag2

		public static readonly DependencyProperty HysysTag2Property =
			DependencyProperty.Register("HysysTag2", typeof(Tag), typeof(ISCanvasActionButton), new UIPropertyMetadata(null));
		public Tag HysysTag2
		{
			get { return (Tag)GetValue(HysysTag2Property); }
			set { SetValue(HysysTag2Property, value); }
		}

		/// <summary>
		/// Defaults to Command; the change callback keeps Curve consistent with the chosen type.
		/// </summary>
		internal static readonly DependencyProperty ActionTypeProperty =
			DependencyProperty.Register("ActionType", typeof(ActionButtonTypes), typeof(ISCanvasActionButton),
			new FrameworkPropertyMetadata((ActionButtonTypes)ActionButtonTypes.Command, FrameworkPropertyMetadataOptions.None, OnActionTypeChanged));

		private static void OnActionTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ISCanvasActionButton)d).OnActionTypeChange(e);
		}

		internal void OnActionTypeChange(DependencyPropertyChangedEventArgs e)
		{
			// Any type other than Graphic clears Curve, so a non-graphic button never keeps a
			// curve reference after its type changes.
			if (ActionType != ActionButtonTypes.Graphic)
			{
				Curve = null;
			}
		}

		public ActionButtonTypes ActionType
		{
			get { return (ActionButtonTypes)GetValue(ActionTypeProperty); }
			set { SetValue(ActionTypeProperty, value); }
		}
		#endregion

		#region ActionParameters

		public static readonly DependencyProperty ActionParametersProperty =
			DependencyProperty.Register("ActionParameters", typeof(string), typeof(ISCanvasActionButton), new UIPropertyMetadata(null));
		public string ActionParameters
		{
			get { return (string)GetValue(ActionParametersProperty); }
			set { SetValue(ActionParametersProperty, value); }
		}
		#endregion

		#region Canvas

		public static readonly DependencyProperty CanvasProperty =
			DependencyProperty.Register("Canvas", typeof(ISCanvas), typeof(ISCanvasActionButton), new UIPropertyMetadata(null));
		public ISCanvas Canvas
		{
			get { return (ISCanvas)GetValue(CanvasProperty); }
			set { SetValue(CanvasProperty, value); }
		}
		#endregion

		#region Curve
		public static readonly DependencyProperty CurveProperty =
			DependencyProperty.Register("Curve", typeof(Curve), typeof(ISCanvasActionButton), new UIPropertyMetadata(null));

		public Curve Curve
		{
			get { return (Curve)GetValue(CurveProperty); }
			set { SetValue(CurveProperty, value); }
		}
		#endregion

		#region WindowUndock

		internal static readonly DependencyProperty WindowUndockProperty =
			DependencyProperty.Register("WindowUndock", typeof(bool), typeof(ISCanvasActionButton), new UIPropertyMetadata(false));
		public bool WindowUndock
		{
			get { return (bool)GetValue(WindowUndockProperty); }
			set { SetValue(WindowUndockProperty, value); }
		}
		#endregion

		#region Screen

		public static readonly DependencyProperty ScreenProperty =
			DependencyProperty.Register("Screen", typeof(ISScreen), typeof(ISCanvasActionButton), new UIPropertyMetadata(null));
		public ISScreen Screen
		{
			get { return (ISScreen)GetValue(ScreenProperty); }
			set { SetValue(ScreenProperty, value); }
		}
		#endregion

		#region Text

		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(ISCanvasActionButton), new UIPropertyMetadata(null));
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
		#endregion

		#region FontAutoSize

		/// <summary>
		/// Defaults to true; because a WPF Viewbox already defaults to Stretch.Uniform, the initial
		/// state matches even though the callback has not run.
		/// </summary>
		internal static readonly DependencyProperty FontAutoSizeProperty =
			DependencyProperty.Register("FontAutoSize", typeof(bool), typeof(ISCanvasActionButton),
			new FrameworkPropertyMetadata((bool)true, FrameworkPropertyMetadataOptions.None, OnFontAutoSizeChanged));

		private static void OnFontAutoSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ISCanvasActionButton)d).OnFontAutoSizeChange(e);
		}

		internal void OnFontAutoSizeChange(DependencyPropertyChangedEventArgs e)
		{
			// Uniform scales the text to fill the button whatever FontSize is; None keeps the text
			// at its bound FontSize.
			if (FontAutoSize)
			{
				_Viewbox.Stretch = Stretch.Uniform;
			}
			else
			{
				_Viewbox.Stretch = Stretch.None;
			}
		}

		public bool FontAutoSize
		{
			get { return (bool)GetValue(FontAutoSizeProperty); }
			set { SetValue(FontAutoSizeProperty, value); }
		}
		#endregion

		#region ShapeName

		internal static readonly DependencyProperty ShapeNameProperty =
			DependencyProperty.Register("ShapeName", typeof(string), typeof(ISCanvasActionButton),
			new FrameworkPropertyMetadata((string)null, FrameworkPropertyMetadataOptions.None, OnShapeNameChanged));

		private static void OnShapeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ISCanvasActionButton)d).OnShapeNameChange(e);
		}

		internal void OnShapeNameChange(DependencyPropertyChangedEventArgs e)
		{
		}

		public string ShapeName
		{
			get { return (string)GetValue(ShapeNameProperty); }
			set { SetValue(ShapeNameProperty, value); }
		}
		#endregion

		#region PrefixShapeName

		/// <summary>
		/// A fixed prefix; nothing here sets it.
		/// </summary>
		public string PrefixShapeName
		{
			get { return "bt"; }
		}

		#endregion

		#region ControlType

		/// <summary>
		/// Defaults to "ActionButton", and the value is also the first entry in Properties.
		/// </summary>
		internal static readonly DependencyProperty ControlTypeProperty =
			DependencyProperty.Register("ControlType", typeof(string), typeof(ISCanvasActionButton),
			new UIPropertyMetadata("ActionButton"));

		public string ControlType
		{
			get { return (string)GetValue(ControlTypeProperty); }
			set { SetValue(ControlTypeProperty, value); }
		}
		#endregion

		/// <summary>
		/// Both Clone overloads create their copy here, so a subclass that overrides this gets
		/// clones of its own type.
		/// </summary>
		protected virtual ISCanvasActionButton CreateInstance()
		{
			return new ISCanvasActionButton();
		}

		/// <summary>
		/// Copies the properties below onto a fresh instance. ShapeName, WindowUndock,
		/// FontFamily and DataItem are not copied; the copy keeps the constructor
		/// defaults for these. Curve and Screen are shared references, not duplicated.
		/// </summary>
		public UIElement Clone()
		{
			var CloneObj = CreateInstance();

			CloneObj.X = X;
			CloneObj.Y = Y;
			CloneObj.Canvas = Canvas;
			CloneObj.Width = Width;
			CloneObj.Height = Height;
			CloneObj.Foreground = Foreground;
			CloneObj.Background = Background;

			CloneObj.Tag = Tag;
			CloneObj.HysysTag = HysysTag;
			CloneObj.HysysTag2 = HysysTag2;
			CloneObj.ActionType = ActionType;
			CloneObj.ActionParameters = ActionParameters;
			CloneObj.Curve = Curve;
			CloneObj.Screen = Screen;

			CloneObj.Text = Text;
			CloneObj.FontAutoSize = FontAutoSize;
			CloneObj.FontSize = FontSize;

			return CloneObj;
		}

		/// <summary>
		/// Works like Clone() except for the target canvas: a non-null canvas argument is used, and
		/// null falls back to this button's Canvas.
		/// </summary>
		public UIElement Clone(ISCanvas canvas)
		{
			var CloneObj = CreateInstance();

			CloneObj.X = X;
			CloneObj.Y = Y;
			CloneObj.Canvas = canvas != null ? canvas : Canvas;
			CloneObj.Width = Width;
			CloneObj.Height = Height;
			CloneObj.Foreground = Foreground;
			CloneObj.Background = Background;

			CloneObj.Tag = Tag;
			CloneObj.HysysTag = HysysTag;
			CloneObj.HysysTag2 = HysysTag2;
			CloneObj.ActionType = ActionType;
			CloneObj.ActionParameters = ActionParameters;
			CloneObj.Curve = Curve;
			CloneObj.Screen = Screen;

			CloneObj.Text = Text;
			CloneObj.FontAutoSize = FontAutoSize;
			CloneObj.FontSize = FontSize;

			return CloneObj;
		}

		/// <summary>
		/// Returns null for an empty name or when Canvas is not an ISProjectCanvas, so in those
		/// cases a "Tag" or "Tag2" attribute still leaves the property null.
		/// </summary>
		private Tag GetTag(string name)
		{
			if (string.IsNullOrEmpty(name)) { return null; }
			if (!(Canvas is ISProjectCanvas)) { return null; }
			return (Canvas as ISProjectCanvas).Project.GetTag(name);
		}

		/// <summary>
		/// Same rules as GetTag, but the name is looked up among the project's curves.
		/// </summary>
		private Curve GetCurve(string name)
		{
			if (string.IsNullOrEmpty(name)) { return null; }
			if (!(Canvas is ISProjectCanvas)) { return null; }
			return (Canvas as ISProjectCanvas).Project.GetCurve(name);
		}

		/// <summary>
		/// The base version throws, and Deserialize calls it whenever a "Screen" attribute is
		/// present, so a subclass must override it to load such nodes.
		/// </summary>
		protected virtual ISScreen GetScreen(string name)
		{
			throw new Exception("Override me!");
		}

		/// <summary>
		/// The base version throws; writing the XML that Deserialize reads is left to subclasses.
		/// </summary>
		public virtual void Serialize(StringBuilder sb)
		{
			throw new Exception("Override me!");
		}

		/// <summary>
		/// Every attribute is optional, and a missing one leaves the current value. Numbers are
		/// parsed with the invariant culture, so "12.5" reads the same on any locale. A malformed
		/// value throws from Parse, and properties set before that point keep their new values.
		/// </summary>
		public virtual void Deserialize(XmlNode node)
		{
			string tempFolderImagesPath = null;//The folder in which images are saved.
			if (Canvas is ISProjectCanvas)
				tempFolderImagesPath = (Canvas as ISProjectCanvas).Project.TempFolderImagesPath;

			XmlNode attribute = node.Attributes.GetNamedItem("Width");
			if (attribute != null)
			{
				Width = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
			}

			attribute = node.Attributes.GetNamedItem("Height");
			if (attribute != null)
			{
				Height = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
			}

			attribute = node.Attributes.GetNamedItem("X");
			if (attribute != null)
			{
				X = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
			}

			attribute = node.Attributes.GetNamedItem("Y");
			if (attribute != null)
			{
				Y = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
			}

			attribute = node.Attributes.GetNamedItem("ShapeName");
			if (attribute != null)
			{
				ShapeName = attribute.Value.ChangeSpecialCharacters(false);
			}

			// Called before the Background attribute is read, using the image folder, which is
			// null when Canvas is not a project canvas.
			CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Background", tempFolderImagesPath);
			attribute = node.Attributes.GetNamedItem("Background");
			if (attribute != null)
			{
				// The current brush and the image folder are passed along with the attribute text.
				Background = Injection.Deserialize(Background, attribute.Value, tempFolderImagesPath);
			}

			CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Foreground", tempFolderImagesPath);
			attribute = node.Attributes.GetNamedItem("Foreground");
			if (attribute != null)
			{
				Foreground = Injection.Deserialize(Foreground, attribute.Value, tempFolderImagesPath);
			}

			attribute = node.Attributes.GetNamedItem("Tag");
			if (attribute != null)
			{
				// The "Tag" attribute goes to HysysTag, not to FrameworkElement.Tag.
				HysysTag = GetTag(attribute.Value);
			}

			attribute = node.Attributes.GetNamedItem("Tag2");
			if (attribute != null)
			{
				HysysTag2 = GetTag(attribute.Value);
			}

			attribute = node.Attributes.GetNamedItem("ActionType");
			if (attribute != null)
			{
				// The value is stored as an integer; the cast does not check it against the
				// defined members, so an unknown number is kept as is.
				ActionType = (ActionButtonTypes)int.Parse(attribute.Value);
			}

			attribute = node.Attributes.GetNamedItem("ActionParameters");
			if (attribute != null)
			{
				ActionParameters = attribute.Value;
			}

			attribute = node.Attributes.GetNamedItem("Curve");
			// ActionType was read above, so the order matters: the curve is loaded only when the
			// node (or the current state) makes the button Graphic and the name is not empty.
			if (attribute != null && ActionType == ActionButtonTypes.Graphic && !string.IsNullOrEmpty(attribute.Value))
			{
				Curve = GetCurve(attribute.Value);
			}

			attribute = node.Attributes.GetNamedItem("Content");
			if (attribute != null)
			{
				// The "Content" attribute feeds Text rather than Button.Content, because Content
				// must stay the Viewbox built in the constructor.
				Text = attribute.Value.ChangeSpecialCharacters(false);
			}

			attribute = node.Attributes.GetNamedItem("Screen");
			if (attribute != null)
			{
				Screen = GetScreen(attribute.Value);
			}

			attribute = node.Attributes.GetNamedItem("FontAutoSize");
			if (attribute != null)
			{
				FontAutoSize = bool.Parse(attribute.Value);
			}

			attribute = node.Attributes.GetNamedItem("FontSize");
			if (attribute != null)
			{
				// FontSize reaches the TextBlock through the binding; with FontAutoSize true the
				// Viewbox still rescales the result.
				FontSize = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
			}

			attribute = node.Attributes.GetNamedItem("FontFamily");
			if (attribute != null)
			{
				FontFamily = new FontFamily(attribute.Value);
			}

			attribute = node.Attributes.GetNamedItem("WindowUndock");
			if (attribute != null)
			{
				WindowUndock = bool.Parse(attribute.Value);
			}
		}

		/// <summary>
		/// A new list is built on each call, naming the 19 properties of this control.
		/// </summary>
		public List<string> Properties
		{
			get
			{
				return new List<string>() { "ControlType", "ShapeName", "X", "Y", "Width", "Height", "HysysTag"
				, "HysysTag2", "Screen", "ActionParameters", "ActionType", "Text", "FontFamily", "FontAutoSize"
				, "FontSize", "Background", "Foreground", "Curve", "WindowUndock" };
			}
		}

		/// <summary>
		/// Returns the same object as Canvas.
		/// </summary>
		public ISCanvas __Canvas
		{
			get
			{
				return Canvas;
			}
		}

		/// <summary>
		/// Does nothing here; it is virtual so subclasses can release their own resources.
		/// </summary>
		public virtual void Dispose()
		{
		}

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
		/// Null or empty data leaves the existing Data unchanged, and a null DataItem makes the
		/// call a no-op.
		/// </summary>
		public void UpdateDataItem(string data)
		{
			if (DataItem == null) { return; }
			if (!String.IsNullOrEmpty(data))
				DataItem.Data = data;
		}
	}
}
