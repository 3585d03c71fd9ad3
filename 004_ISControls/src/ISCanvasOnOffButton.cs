/*
 * Implements an on/off button for a canvas, with its settings held as dependency properties:
 * position, size, an action tag, two status tags, on and off values, colours and texts. Changes to
 * X and Y are written to the ISCanvas Left and Top values. FontAutoSize switches the stretch of an
 * inner Viewbox, which shows Text through a one-way binding. Clone copies the settings into a new
 * instance made by CreateInstance, and Deserialize reads them from the attributes of an XML node.
 * Tag names and the image folder resolve only when Canvas is an ISProjectCanvas, so Canvas has to
 * be set before Deserialize runs. Serialize and GetScreen throw unless a subclass overrides them.
 */
using IS.Core;
using IS.Helper;
using System;
using System.Collections.Generic;


using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml;

namespace IS.Controls
{
    [Order(24)]
    [ToolTip("On/Off Button"), ImageSource("pack://application:,,,/IS.Controls;Component/ISProjectCanvas/Controls/Images/AOT_Canvas_Button_ONOFF.png")]
    public class ISCanvasOnOffButton : Button, IISSerializable, IISCanvasControl, IISCanvasShape, IDisposable, IISCanvasDataItem
    {
        /// <summary>
        /// Starts as a new CanvasDataItem, so DataItem is non-null until a caller assigns null
        /// through its setter, which is the case UpdateDataItem checks for.
        /// </summary>
        private CanvasDataItem _dataItem = new CanvasDataItem();

        public ISCanvasOnOffButton()
            : base()
        {
            // Both X and Y have a default of 0, so setting them to 100 here runs their change
            // callbacks and writes the canvas Left and Top during construction.
            this.X = 100.0;
            this.Y = 100.0; //to avoid issues with the On Visibility Tags
            this.Width = 100.0;
            this.Height = 25.0;

            this.ActionTag = null;
            this.StatusTag = null;

            // Text has no change callback, so it can be set before _Viewbox exists; the TextBlock
            // picks up the value through the binding set below.
            this.Text = "On/Off button";
            // The FontAutoSize callback does not run at construction because the property keeps
            // its default of true, so the Viewbox's own default Stretch of Uniform is what matches
            // that default.
            this._Viewbox = new Viewbox();
            TextBlock txt = new TextBlock();
            this._Viewbox.Child = txt;
            // The one-way bindings take the button as their source, so changes to the button's
            // Text and its inherited FontSize flow into the TextBlock and nothing flows back.
            txt.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Text"), Source = this, Mode = BindingMode.OneWay });
            txt.SetBinding(TextBlock.FontSizeProperty, new Binding() { Path = new PropertyPath("FontSize"), Source = this, Mode = BindingMode.OneWay });
            
            // Content holds the Viewbox rather than a string, which is why Deserialize reads the
            // "Content" attribute into Text and not into Content.
            this.Content = this._Viewbox;
        }

        public Project Proyecto { get; set; }


        /// <summary>
        /// OnFontAutoSizeChange acts on whatever Viewbox this refers to when it runs, not
        /// necessarily the one the constructor built.
        /// </summary>
        public Viewbox _Viewbox { get; set; }

        #region Properties

        /// <summary>
        /// The callback fires only when the value actually changes, so assigning the current X
        /// again does not rewrite the canvas Left.
        /// </summary>
        internal static readonly DependencyProperty XProperty = DependencyProperty.Register("X",
                typeof(double), typeof(ISCanvasOnOffButton),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnXChanged));
        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasOnOffButton)d).OnXChange(e);
        }

        internal void OnXChange(DependencyPropertyChangedEventArgs e)
        {
            // The link runs one way only: X drives the Left value, and writing Left directly
            // leaves X unchanged.
            ISCanvas.SetLeft(this, this.X);
        }


        internal static readonly DependencyProperty YProperty = DependencyProperty.Register("Y",
                typeof(double), typeof(ISCanvasOnOffButton),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnYChanged));
        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasOnOffButton)d).OnYChange(e);
        }

        internal void OnYChange(DependencyPropertyChangedEventArgs e)
        {
            // Works like OnXChange, with Y driving the canvas Top value.
            ISCanvas.SetTop(this, this.Y);
        }

        /// <summary>
        /// Deserialize fills this by name through GetTag, so it becomes null when the name is empty
        /// or the canvas is not an ISProjectCanvas.
        /// </summary>
        public static readonly DependencyProperty ActionTagProperty = DependencyProperty.Register("ActionTag",
                typeof(Tag), typeof(ISCanvasOnOffButton),
                new UIPropertyMetadata(null));
        public Tag ActionTag
        {
            get { return (Tag)GetValue(ActionTagProperty); }
            set { SetValue(ActionTagProperty, value); }
        }

        public static readonly DependencyProperty StatusTagProperty = DependencyProperty.Register("StatusTag",
                typeof(Tag), typeof(ISCanvasOnOffButton),
                new UIPropertyMetadata(null));
        public Tag StatusTag
        {
            get { return (Tag)GetValue(StatusTagProperty); }
            set { SetValue(StatusTagProperty, value); }
        }

        public static readonly DependencyProperty StatusTag2Property = DependencyProperty.Register("StatusTag2",
                typeof(Tag), typeof(ISCanvasOnOffButton),
                new UIPropertyMetadata(null));
        public Tag StatusTag2
        {
            get { return (Tag)GetValue(StatusTag2Property); }
            set { SetValue(StatusTag2Property, value); }
        }

        /// <summary>
        /// Defaults to 1.0, paired with OffActionValue's default of 0.0; this class only stores the
        /// value, copies it in Clone and sets it in Deserialize.
        /// </summary>
        public static readonly DependencyProperty OnActionValueProperty = DependencyProperty.Register("OnActionValue",
                typeof(double), typeof(ISCanvasOnOffButton),
                new UIPropertyMetadata(1.0));
        public double OnActionValue
        {
            get { return (double)GetValue(OnActionValueProperty); }
            set { SetValue(OnActionValueProperty, value); }
        }

        /// <summary>
        /// The default is the shared, frozen Brushes.Green, so every instance starts with the same
        /// brush object; assign a new brush rather than trying to modify it.
        /// </summary>
        public static readonly DependencyProperty OnFillColourProperty = DependencyProperty.Register("OnFillColour",
                typeof(System.Windows.Media.Brush), typeof(ISCanvasOnOffButton),
                new UIPropertyMetadata(System.Windows.Media.Brushes.Green));
        public Brush OnFillColour
        {
            get { return (Brush)GetValue(OnFillColourProperty); }
            set { SetValue(OnFillColourProperty, value); }
        }

        public static readonly DependencyProperty OnTextProperty = DependencyProperty.Register("OnText",
                typeof(string), typeof(ISCanvasOnOffButton),
                new UIPropertyMetadata("On"));
        public string OnText
        {
            get { return (string)GetValue(OnTextProperty); }
            set { SetValue(OnTextProperty, value); }
        }

        public static readonly DependencyProperty OffActionValueProperty = DependencyProperty.Register("OffActionValue",
                typeof(double), typeof(ISCanvasOnOffButton),
                new UIPropertyMetadata(0.0));
        public double OffActionValue
        {
            get { return (double)GetValue(OffActionValueProperty); }
            set { SetValue(OffActionValueProperty, value); }
        }

        public static readonly DependencyProperty OffFillColourProperty = DependencyProperty.Register("OffFillColour",
                typeof(System.Windows.Media.Brush), typeof(ISCanvasOnOffButton),
                new UIPropertyMetadata(System.Windows.Media.Brushes.Red));
        public System.Windows.Media.Brush OffFillColour
        {
            get { return (Brush)GetValue(OffFillColourProperty); }
            set { SetValue(OffFillColourProperty, value); }
        }

        public static readonly DependencyProperty OffTextProperty = DependencyProperty.Register("OffText",
                typeof(string), typeof(ISCanvasOnOffButton),
                new UIPropertyMetadata("Off"));
        public string OffText
        {
            get { return (string)GetValue(OffTextProperty); }
            set { SetValue(OffTextProperty, value); }
        }

        /// <summary>
        /// Holds the owning canvas. GetTag, GetCurve and the image path in Deserialize resolve only
        /// when this is an ISProjectCanvas, and Clone(ISCanvas) can replace it.
        /// </summary>
        public static readonly DependencyProperty CanvasProperty = DependencyProperty.Register("Canvas",
                typeof(ISCanvas), typeof(ISCanvasOnOffButton),
                new UIPropertyMetadata(null));
        public ISCanvas Canvas
        {
            get { return (ISCanvas)GetValue(CanvasProperty); }
            set { SetValue(CanvasProperty, value); }
        }

        /// <summary>
        /// The metadata default is null, but the constructor sets "On/Off button".
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
                typeof(string), typeof(ISCanvasOnOffButton),
                new UIPropertyMetadata(null));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }


        /// <summary>
        /// The default of true matches a Uniform Viewbox; the callback runs only on an actual
        /// change.
        /// </summary>
        internal static readonly DependencyProperty FontAutoSizeProperty = DependencyProperty.Register("FontAutoSize",
                typeof(bool), typeof(ISCanvasOnOffButton),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, OnFontAutoSizeChanged));
        public bool FontAutoSize
        {
            get { return (bool)GetValue(FontAutoSizeProperty); }
            set { SetValue(FontAutoSizeProperty, value); }
        }

        private static void OnFontAutoSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasOnOffButton)d).OnFontAutoSizeChange(e);
        }

        internal void OnFontAutoSizeChange(DependencyPropertyChangedEventArgs e)
        {
            // With Uniform, the text is scaled to fit the button while keeping its aspect ratio,
            // so FontSize has little visible effect. With None, the text is drawn at FontSize and
            // may be clipped or leave empty space.
            if (this.FontAutoSize)
            {
                this._Viewbox.Stretch = System.Windows.Media.Stretch.Uniform;
            }
            else
            {
                this._Viewbox.Stretch = System.Windows.Media.Stretch.None;
            }
        }

        /// <summary>
        /// Deserialize sets this after passing it through Injection.ChangeSpecialCharacters;
        /// neither Clone overload copies it, so a clone starts with a null name.
        /// </summary>
        internal static readonly DependencyProperty ShapeNameProperty = DependencyProperty.Register("ShapeName",
                typeof(string), typeof(ISCanvasOnOffButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnShapeNameChanged));
        public string ShapeName
        {
            get { return (string)GetValue(ShapeNameProperty); }
            set { SetValue(ShapeNameProperty, value); }
        }

        private static void OnShapeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasOnOffButton)d).OnShapeNameChange(e);
        }

        internal void OnShapeNameChange(DependencyPropertyChangedEventArgs e)
        { 
        }

        public string PrefixShapeName
        {
            get { return "btO"; }
        }

        /// <summary>
        /// Defaults to "On/Off Button" and is the first name in Properties; Clone does not copy it
        /// and Deserialize does not read it.
        /// </summary>
        internal static readonly DependencyProperty ControlTypeProperty = DependencyProperty.Register("ControlType",
                typeof(string), typeof(ISCanvasOnOffButton),
                new UIPropertyMetadata("On/Off Button"));
        public string ControlType
        {
            get { return (string)GetValue(ControlTypeProperty); }
            set { SetValue(ControlTypeProperty, value); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Both Clone overloads go through this method, so a subclass that overrides it gets clones
        /// of its own type, while one that does not gets base-class clones.
        /// </summary>
        protected virtual ISCanvasOnOffButton CreateInstance()
        {
            return new ISCanvasOnOffButton();
        }

        /// <summary>
        /// Copies position, size, brushes, tags, the on/off settings, Text, FontAutoSize and
        /// FontSize into a fresh instance that keeps the same Canvas. ShapeName, ControlType,
        /// FontFamily and DataItem are not copied, so the clone keeps its constructor values for
        /// these, including a new CanvasDataItem.
        /// </summary>
        public UIElement Clone()
        {
            ISCanvasOnOffButton temp = this.CreateInstance();
            temp.X = this.X;
            temp.Y = this.Y;
            temp.Canvas = this.Canvas;
            temp.Width = this.Width;
            temp.Height = this.Height;
            temp.Foreground = this.Foreground;
            temp.Background = this.Background; 
            temp.ActionTag = this.ActionTag;
            temp.StatusTag = this.StatusTag;
            temp.StatusTag2 = this.StatusTag2;
            temp.OnActionValue = this.OnActionValue;
            temp.OnFillColour = this.OnFillColour;
            temp.OnText = this.OnText;
            temp.OffActionValue = this.OffActionValue;
            temp.OffFillColour = this.OffFillColour;
            temp.OffText = this.OffText;

            temp.Text = this.Text;

            // The clone's constructor has already built its Viewbox, so if FontAutoSize differs
            // from true the callback can switch that Viewbox's stretch safely.
            temp.FontAutoSize = this.FontAutoSize;
            temp.FontSize = this.FontSize;
            return temp;
        }


        /// <summary>
        /// Matches Clone() except for the owner: a non-null canvas becomes the clone's Canvas,
        /// while null keeps the source's Canvas, so Clone(null) gives the same result as Clone().
        /// </summary>
        public UIElement Clone(ISCanvas canvas)
        {
            ISCanvasOnOffButton temp = this.CreateInstance();
            temp.X = this.X;
            temp.Y = this.Y;
            if (canvas != null)
            {
                temp.Canvas = canvas;
            }
            else
            {
                temp.Canvas = this.Canvas;
            }
            temp.Width = this.Width;
            temp.Height = this.Height;
            temp.Foreground = this.Foreground;
            temp.Background = this.Background;
            temp.ActionTag = this.ActionTag;
            temp.StatusTag = this.StatusTag;
            temp.StatusTag2 = this.StatusTag2;
            temp.OnActionValue = this.OnActionValue;
            temp.OnFillColour = this.OnFillColour;
            temp.OnText = this.OnText;
            temp.OffActionValue = this.OffActionValue;
            temp.OffFillColour = this.OffFillColour;
            temp.OffText = this.OffText;
            temp.Text = this.Text;

            temp.FontAutoSize = this.FontAutoSize;
            temp.FontSize = this.FontSize;
            return temp;
        }

        /// <summary>
        /// Returns null for a null or empty name, or when Canvas is not an ISProjectCanvas (a null
        /// Canvas included); otherwise the lookup is delegated to that canvas's Project.GetTag.
        /// </summary>
        private Tag GetTag(string name)
        {
            if (string.IsNullOrEmpty(name) || !(this.Canvas is ISProjectCanvas))
            {
                return null;
            }
            else
            {
                return (this.Canvas as ISProjectCanvas).Project.GetTag(name);
            }
        }      

        /// <summary>
        /// Uses the same guard as GetTag but looks up a curve by name; nothing else in this class
        /// calls it.
        /// </summary>
        private Curve GetCurve(string name)
        {
            if (string.IsNullOrEmpty(name) || !(this.Canvas is ISProjectCanvas))
            {
                return null;
            }
            else
            {
                return (this.Canvas as ISProjectCanvas).Project.GetCurve(name);
            }
        }

        /// <summary>
        /// Throws in this class and nothing here calls it, so only subclasses that override it can
        /// supply screens.
        /// </summary>
        protected virtual ISScreen GetScreen(string name)
        {
            throw new System.Exception("Override me!");
        }

        /// <summary>
        /// Throws in this class, so saving an instance needs a subclass that overrides this method.
        /// </summary>
        public virtual void Serialize(System.Text.StringBuilder sb)
        {
            throw new System.Exception("Override me!");
        }

        /// <summary>
        /// Every attribute is optional, and a missing one leaves the current value in place.
        /// Numbers are parsed with InvariantCulture, so "12.5" reads the same under any UI culture.
        /// A malformed number, or a FontAutoSize value other than true or false in any letter case,
        /// throws FormatException and stops the remaining assignments.
        /// </summary>
        public virtual void Deserialize(System.Xml.XmlNode node)
        {
            // Stays null unless Canvas is an ISProjectCanvas; the same value goes to every image
            // helper call and brush deserialisation below.
            string imagespath = null;
            if (this.Canvas is ISProjectCanvas)
            {
                imagespath = (this.Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
            }

            XmlNode xnWidth = node.Attributes.GetNamedItem("Width");
            if (xnWidth != null) { Width = double.Parse(xnWidth.Value, System.Globalization.CultureInfo.InvariantCulture); }

            XmlNode xnHeight = node.Attributes.GetNamedItem("Height");
            if (xnHeight != null) { Height = double.Parse(xnHeight.Value, System.Globalization.CultureInfo.InvariantCulture); }

            XmlNode xn_X = node.Attributes.GetNamedItem("X");
            if (xn_X != null) { this.X = double.Parse(xn_X.Value, System.Globalization.CultureInfo.InvariantCulture); }

            XmlNode xn_Y = node.Attributes.GetNamedItem("Y");
            if (xn_Y != null) { this.Y = double.Parse(xn_Y.Value, System.Globalization.CultureInfo.InvariantCulture); }

            XmlNode xnShapeName = node.Attributes.GetNamedItem("ShapeName");
            // ShapeName, OnText, OffText and Content all pass through
            // Injection.ChangeSpecialCharacters with false before they are assigned.
            if (xnShapeName != null) { this.ShapeName = Injection.ChangeSpecialCharacters(xnShapeName.Value, false); }

            // Runs on the node for each brush attribute (Background, Foreground, OnFillColour,
            // OffFillColour) before that attribute is read, using the same imagespath that
            // Injection.Deserialize receives afterwards.
            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Background", imagespath);
            XmlNode xnBackground = node.Attributes.GetNamedItem("Background");
            // Injection.Deserialize also receives the current brush as its first argument, along
            // with the attribute text and the images path.
            if (xnBackground != null) { this.Background = Injection.Deserialize(this.Background, xnBackground.Value, imagespath); }

            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Foreground", imagespath);
            XmlNode xnForeground = node.Attributes.GetNamedItem("Foreground");
            if (xnForeground != null) { this.Foreground = Injection.Deserialize(this.Foreground, xnForeground.Value, imagespath); }

            XmlNode xnActionTag = node.Attributes.GetNamedItem("ActionTag");
            // If the attribute is present but GetTag finds nothing, for example because the name
            // is empty or there is no project canvas, the existing ActionTag is replaced with
            // null; only a missing attribute leaves it as it was.
            if (xnActionTag != null) { this.ActionTag = GetTag(xnActionTag.Value); }

            XmlNode xnStatusTag = node.Attributes.GetNamedItem("StatusTag");
            if (xnStatusTag != null) { this.StatusTag = GetTag(xnStatusTag.Value); }

            XmlNode xnStatusTag2 = node.Attributes.GetNamedItem("StatusTag2");
            if (xnStatusTag2 != null) { this.StatusTag2 = GetTag(xnStatusTag2.Value); }

            XmlNode xnOnActionValue= node.Attributes.GetNamedItem("OnActionValue");
            if (xnOnActionValue != null) { this.OnActionValue = double.Parse(xnOnActionValue.Value, System.Globalization.CultureInfo.InvariantCulture); }

            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "OnFillColour", imagespath);
            XmlNode xnOnFillColour = node.Attributes.GetNamedItem("OnFillColour");
            if(xnOnFillColour != null) { this.OnFillColour = Injection.Deserialize(this.OnFillColour, xnOnFillColour.Value, imagespath); }

            XmlNode xnOnText = node.Attributes.GetNamedItem("OnText");
            if (xnOnText != null) { this.OnText = Injection.ChangeSpecialCharacters(xnOnText.Value, false); }

            XmlNode xnOffActionValue= node.Attributes.GetNamedItem("OffActionValue");
            if (xnOffActionValue != null) { this.OffActionValue = double.Parse(xnOffActionValue.Value, System.Globalization.CultureInfo.InvariantCulture); }

            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "OffFillColour", imagespath);
            XmlNode xnOffFillColour = node.Attributes.GetNamedItem("OffFillColour");
            if (xnOffFillColour != null) { this.OffFillColour = Injection.Deserialize(this.OffFillColour, xnOffFillColour.Value, imagespath); }

            XmlNode xnOffText = node.Attributes.GetNamedItem("OffText");
            if (xnOffText != null) { this.OffText = Injection.ChangeSpecialCharacters(xnOffText.Value, false); }

            XmlNode xnContent = node.Attributes.GetNamedItem("Content");
            // The attribute named Content fills Text, since the button's actual Content is the
            // Viewbox.
            if (xnContent != null) { this.Text = Injection.ChangeSpecialCharacters(xnContent.Value, false); }

            XmlNode xnFontAutoSize = node.Attributes.GetNamedItem("FontAutoSize");
            if (xnFontAutoSize != null) { this.FontAutoSize = bool.Parse(xnFontAutoSize.Value); }

            XmlNode xnFontSize = node.Attributes.GetNamedItem("FontSize");
            if (xnFontSize != null) { this.FontSize = double.Parse(xnFontSize.Value, System.Globalization.CultureInfo.InvariantCulture); }

            XmlNode xnFontFamily = node.Attributes.GetNamedItem("FontFamily");
            // FontFamily is read here but Clone does not copy it.
            if (xnFontFamily != null) { this.FontFamily = new System.Windows.Media.FontFamily(xnFontFamily.Value); }
        }

        #endregion

        #region IISCanvasControl

        /// <summary>
        /// Builds a new list on every get, so callers can change the returned list without
        /// affecting later calls. ControlType comes first and ShapeName second.
        /// </summary>
        public List<string> Properties
        {
            get
            {
                return new List<string>()
                {
                "ControlType",
                "ShapeName", //this must be the second property
                "X",
                "Y",
                "Width",
                "Height",
                "ActionTag",
                "StatusTag",
                "StatusTag2",
                "OnActionValue",
                "OnFillColour",
                "OnText",
                "OffActionValue",
                "OffFillColour",
                "OffText",
                "Text",
                "FontFamily",
                "FontAutoSize",
                "FontSize",
                "Background",
                "Foreground",
                "Curve",
                };
            }
        }

        /// <summary>
        /// A read-only alias that returns the same object as Canvas.
        /// </summary>
        public ISCanvas __Canvas {
            get { return this.Canvas; }
        }

        #endregion
      

        /// <summary>
        /// Releases nothing in this class; it is virtual so that subclasses can add their own
        /// cleanup.
        /// </summary>
        public virtual void Dispose()
        {
        }

        #region IISCanvasDataItem

        public CanvasDataItem DataItem
        {
            get { return this._dataItem; }
            set { this._dataItem = value; }
        }

        /// <summary>
        /// Returns early when DataItem has been set to null. A null or empty data string leaves the
        /// existing Data unchanged, so UpdateDataItem("") cannot clear it.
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
