/*
 * Defines a WPF button placed on an ISCanvas. Its label, position, tag links and on/off appearance
 * are all kept as dependency properties. The constructor builds a Viewbox holding a TextBlock
 * bound one-way to Text and FontSize, so the label follows those properties, and FontAutoSize
 * switches the Viewbox between scaling and fixed size. The X and Y change callbacks push the
 * position into the canvas left and top. Deserialize fills the properties from XML attributes and
 * resolves tag names through the project of the current Canvas, so Canvas must be set first. Clone
 * copies the settings onto a fresh instance obtained from CreateInstance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using IS.Core;
using IS.Helper;
using System.Xml;

namespace IS.Controls
{
    /// <summary>
    /// Serialize and GetScreen throw in this class, so anything that saves the button or looks up a
    /// screen depends on a derived type overriding them.
    /// </summary>
    [Order(25)]
    [ToolTip("Pulse Button")]
    [ImageSource("pack://application:,,,/IS.Controls;Component/ISProjectCanvas/Controls/Images/AOT_Canvas_PulseButton.png")]
    public class ISCanvasPulseButton : System.Windows.Controls.Button, IISSerializable, IISCanvasControl, IISCanvasShape, IDisposable, IISCanvasDataItem
    {
        /// <summary>
        /// Created once in the constructor and read by OnFontAutoSizeChange, which changes its
        /// Stretch. FontAutoSize can only change after construction, so the Viewbox already exists
        /// when that callback runs.
        /// </summary>
        private Viewbox _Viewbox
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as an empty CanvasDataItem so UpdateDataItem can store Data right away. The
        /// DataItem setter may later replace it, including with null.
        /// </summary>
        private CanvasDataItem _dataItem = new CanvasDataItem();
        /// <summary>
        /// X and Y are set to 100, not their registered default of 0, so their change callbacks run
        /// and the canvas left and top are set at creation. WPF does not raise the callback when a
        /// property is assigned its current value.
        /// </summary>
        public ISCanvasPulseButton()
            : base()
        {
            X = 100;
            Y = 100;
            Width = 100;
            Height = 25;
            ActionTag = null;
            StatusTag = null;
            // Text is assigned before the TextBlock exists. The binding created below reads the
            // current value when it is attached, so the label shows this text at once.
            Text = "Pulse button";
            _Viewbox = new Viewbox();
            TextBlock tb = new TextBlock();
            _Viewbox.Child = tb;
            // Both bindings are one-way with this button as Source: changes to Text or FontSize
            // flow into the TextBlock, and nothing flows back.
            tb.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Text"), Source = this, Mode = BindingMode.OneWay });
            tb.SetBinding(TextBlock.FontSizeProperty, new Binding() { Path = new PropertyPath("FontSize"), Source = this, Mode = BindingMode.OneWay });
            // The Viewbox keeps its default Stretch of Uniform, which matches FontAutoSize's
            // registered default of true. The FontAutoSize callback only runs once that value
            // actually changes.
            Content = _Viewbox;
        }

        #region X
        /// <summary>
        /// The change callback turns every new X value into the element's left offset on the
        /// canvas.
        /// </summary>
        internal static readonly DependencyProperty XProperty =
            DependencyProperty.Register("X",
            typeof(double),
            typeof(ISCanvasPulseButton),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnXChanged), null));
        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }
        private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasPulseButton)d).OnXChange(e);
        }
        internal void OnXChange(DependencyPropertyChangedEventArgs e)
        {
            // Example: setting X to 250 calls ISCanvas.SetLeft(this, 250), placing the button 250
            // units from the canvas left edge.
            ISCanvas.SetLeft(this, X);
        }
        #endregion

        #region Y
        internal static readonly DependencyProperty YProperty =
            DependencyProperty.Register("Y",
            typeof(double),
            typeof(ISCanvasPulseButton),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnYChanged), null));
        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }
        private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasPulseButton)d).OnYChange(e);
        }
        internal void OnYChange(DependencyPropertyChangedEventArgs e)
        {
            // Mirrors OnXChange for the vertical axis: each new Y becomes the top offset through
            // ISCanvas.SetTop.
            ISCanvas.SetTop(this, Y);
        }
        #endregion


        /// <summary>
        /// ActionTag, StatusTag and StatusTag2 hold Tag objects found by name in Deserialize
        /// through GetTag. Their dependency properties are registered near the end of the class
        /// with null defaults.
        /// </summary>
        public Tag ActionTag
        {
            get { return (Tag)GetValue(ActionTagProperty); }
            set { SetValue(ActionTagProperty, value); }
        }

        public Tag StatusTag
        {
            get { return (Tag)GetValue(StatusTagProperty); }
            set { SetValue(StatusTagProperty, value); }
        }

        public Tag StatusTag2
        {
            get { return (Tag)GetValue(StatusTag2Property); }
            set { SetValue(StatusTag2Property, value); }
        }

        /// <summary>
        /// The On values default to 1.0, a green brush and "On". The Off values default to 0.0, a
        /// red brush and "Off".
        /// </summary>
        public double OnActionValue
        {
            get { return (double)GetValue(OnActionValueProperty); }
            set { SetValue(OnActionValueProperty, value); }
        }

        public Brush OnFillColour
        {
            get { return (Brush)GetValue(OnFillColourProperty); }
            set { SetValue(OnFillColourProperty, value); }
        }

        public string OnText
        {
            get { return (string)GetValue(OnTextProperty); }
            set { SetValue(OnTextProperty, value); }
        }

        public double OffActionValue
        {
            get { return (double)GetValue(OffActionValueProperty); }
            set { SetValue(OffActionValueProperty, value); }
        }

        public Brush OffFillColour
        {
            get { return (Brush)GetValue(OffFillColourProperty); }
            set { SetValue(OffFillColourProperty, value); }
        }

        public string OffText
        {
            get { return (string)GetValue(OffTextProperty); }
            set { SetValue(OffTextProperty, value); }
        }

        /// <summary>
        /// The owning canvas, used by GetTag and Deserialize. Only an ISProjectCanvas gives access
        /// to a project; with any other canvas, or none, tag lookups return null and no image
        /// folder is known.
        /// </summary>
        public ISCanvas Canvas
        {
            get { return (ISCanvas)GetValue(CanvasProperty); }
            set { SetValue(CanvasProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Defaults to 0.0 and is read from the Period attribute with invariant-culture parsing.
        /// </summary>
        public double Period
        {
            get { return (double)GetValue(PeriodProperty); }
            set { SetValue(PeriodProperty, value); }
        }

        public Tag TriggerTag
        {
            get { return (Tag)GetValue(TriggerTagProperty); }
            set { SetValue(TriggerTagProperty, value); }
        }

        #region FontAutoSize

        /// <summary>
        /// Registered with a default of true and a callback, so only an actual change of value
        /// updates the Viewbox stretch.
        /// </summary>
        internal static readonly DependencyProperty FontAutoSizeProperty =
            DependencyProperty.Register("FontAutoSize", typeof(bool), typeof(ISCanvasPulseButton),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnFontAutoSizeChanged), null));

        public bool FontAutoSize
        {
            get { return (bool)GetValue(FontAutoSizeProperty); }
            set { SetValue(FontAutoSizeProperty, value); }
        }

        private static void OnFontAutoSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasPulseButton)d).OnFontAutoSizeChange(e);
        }
        internal void OnFontAutoSizeChange(DependencyPropertyChangedEventArgs e)
        {
            // With Uniform, the Viewbox scales the TextBlock to fit the button, so FontSize sets
            // only the size before scaling. With None, the text keeps FontSize whatever the button
            // size; for example, FontSize 12 in a 100 by 25 button draws 12-unit text.
            if (FontAutoSize)
            {
                _Viewbox.Stretch = System.Windows.Media.Stretch.Uniform;
            }
            else
            {
                _Viewbox.Stretch = System.Windows.Media.Stretch.None;
            }

        }
        #endregion


        #region ShapeName

        internal static readonly DependencyProperty ShapeNameProperty =
            DependencyProperty.Register("ShapeName",
            typeof(string),
            typeof(ISCanvasPulseButton),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShapeNameChanged), null));

        public string ShapeName
        {
            get { return (string)GetValue(ShapeNameProperty); }
            set { SetValue(ShapeNameProperty, value); }
        }

        private static void OnShapeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasPulseButton)d).OnShapeNameChange(e);
        }
        internal void OnShapeNameChange(DependencyPropertyChangedEventArgs e)
        {

        }

        #endregion

        public string PrefixShapeName { get { return "btP"; } }

        #region ControlType

        /// <summary>
        /// The default "Pulse Button" comes from the metadata; the constructor never assigns it.
        /// </summary>
        internal static readonly DependencyProperty ControlTypeProperty =
            DependencyProperty.Register("ControlType",
            typeof(System.String),
            typeof(ISCanvasPulseButton),
            new UIPropertyMetadata("Pulse Button"));
        public string ControlType
        {
            get { return (string)GetValue(ControlTypeProperty); }
            set { SetValue(ControlTypeProperty, value); }
        }
        #endregion

        /// <summary>
        /// Virtual factory used by both Clone overloads, so a subclass that overrides it gets
        /// clones of its own type carrying the same settings.
        /// </summary>
        protected virtual ISCanvasPulseButton CreateInstance()
        {
            return new ISCanvasPulseButton();
        }

        /// <summary>
        /// Sets position, size, brushes, tag references, on/off settings, text, font size,
        /// FontAutoSize, Period and TriggerTag on the new instance. ShapeName, FontFamily,
        /// ControlType and DataItem keep the new instance's own values.
        /// </summary>
        public UIElement Clone()
        {
            ISCanvasPulseButton button = CreateInstance();
            button.X = X;
            button.Y = Y;
            // The clone refers to the same Canvas object, so its tag lookups and image folder
            // resolve against the same project.
            button.Canvas = Canvas;
            button.Width = Width;
            button.Height = Height;
            button.Foreground = Foreground;
            button.Background = Background;
            button.ActionTag = ActionTag;
            button.StatusTag = StatusTag;
            button.StatusTag2 = StatusTag2;
            button.OnActionValue = OnActionValue;
            button.OnFillColour = OnFillColour;
            button.OnText = OnText;
            button.OffActionValue = OffActionValue;
            button.OffFillColour = OffFillColour;
            button.OffText = OffText;
            button.Text = Text;
            button.FontAutoSize = FontAutoSize;
            button.FontSize = FontSize;
            button.Period = Period;
            button.TriggerTag = TriggerTag;
            return button;
        }
        /// <summary>
        /// Performs the same copy as Clone(), except the caller may choose the target canvas. A
        /// null argument falls back to this button's Canvas.
        /// </summary>
        public UIElement Clone(ISCanvas canvas)
        {
            ISCanvasPulseButton button = CreateInstance();
            button.X = X;
            button.Y = Y;
            if (canvas != null)
            {
                button.Canvas = canvas;
            }
            else
            {
                button.Canvas = Canvas;
            }
            button.Width = Width;
            button.Height = Height;
            button.Foreground = Foreground;
            button.Background = Background;
            button.ActionTag = ActionTag;
            button.StatusTag = StatusTag;
            button.StatusTag2 = StatusTag2;
            button.OnActionValue = OnActionValue;
            button.OnFillColour = OnFillColour;
            button.OnText = OnText;
            button.OffActionValue = OffActionValue;
            button.OffFillColour = OffFillColour;
            button.OffText = OffText;
            button.Text = Text;
            button.FontAutoSize = FontAutoSize;
            button.FontSize = FontSize;
            button.Period = Period;
            button.TriggerTag = TriggerTag;
            return button;
        }

        /// <summary>
        /// Returns null for a null or empty name, and when Canvas is not an ISProjectCanvas; a null
        /// Canvas also fails the is test. Otherwise the project's GetTag decides the result.
        /// Example: TriggerTag="" in the XML gives a null TriggerTag.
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

        /// <summary>
        /// Throws unless a derived type overrides it.
        /// </summary>
        protected virtual ISScreen GetScreen(string name)
        {
            throw new Exception("Override me!");
        }

        /// <summary>
        /// Throws unless a derived type overrides it, so saving a plain ISCanvasPulseButton raises
        /// an exception.
        /// </summary>
        public virtual void Serialize(StringBuilder sb)
        {
            throw new Exception("Override me!");
        }

        /// <summary>
        /// Every attribute is optional, and a missing one leaves the current value. Numbers use the
        /// invariant culture, so "12.5" parses but "12,5" throws FormatException. Properties
        /// assigned earlier in the method stay changed when that happens.
        /// </summary>
        public virtual void Deserialize(XmlNode node)
        {
            // Get folder Images full path
            string FolderImagesPath = null;
            // FolderImagesPath stays null unless the canvas is a project canvas. That null is
            // passed on to the image helper and to Injection.Deserialize.
            if (this.Canvas is ISProjectCanvas)
            {
                FolderImagesPath = (this.Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
            }

            XmlNode attr = node.Attributes.GetNamedItem("Width");
            if (attr != null)
            {
                Width = Double.Parse(attr.Value, System.Globalization.CultureInfo.InvariantCulture);
            }

            attr = node.Attributes.GetNamedItem("Height");
            if (attr != null)
            {
                Height = Double.Parse(attr.Value, System.Globalization.CultureInfo.InvariantCulture);
            }

            attr = node.Attributes.GetNamedItem("X");
            if (attr != null)
            {
                X = Double.Parse(attr.Value, System.Globalization.CultureInfo.InvariantCulture);
            }

            attr = node.Attributes.GetNamedItem("Y");
            if (attr != null)
            {
                Y = Double.Parse(attr.Value, System.Globalization.CultureInfo.InvariantCulture);
            }

            attr = node.Attributes.GetNamedItem("ShapeName");
            if (attr != null)
            {
                // ShapeName and the text attributes OnText, OffText and Content all pass through
                // Injection.ChangeSpecialCharacters with false before being stored.
                ShapeName = Injection.ChangeSpecialCharacters(attr.Value, false);
            }

            // For each brush attribute, the image helper receives the node and the attribute name
            // before that attribute is read. The same pair of steps repeats for Foreground,
            // OnFillColour and OffFillColour.
            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Background", FolderImagesPath);
            attr = node.Attributes.GetNamedItem("Background");
            if (attr != null)
            {
                // Injection.Deserialize receives the current Background as well as the attribute
                // text and the image folder.
                Background = Injection.Deserialize(Background, attr.Value, FolderImagesPath);
            }

            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Foreground", FolderImagesPath);
            attr = node.Attributes.GetNamedItem("Foreground");
            if (attr != null)
            {
                Foreground = Injection.Deserialize(Foreground, attr.Value, FolderImagesPath);
            }

            attr = node.Attributes.GetNamedItem("ActionTag");
            if (attr != null)
            {
                // Tag names resolve through GetTag. An empty name, or a canvas that is not a
                // project canvas, sets the property to null instead of leaving it unchanged.
                ActionTag = GetTag(attr.Value);
            }

            attr = node.Attributes.GetNamedItem("StatusTag");
            if (attr != null)
            {
                StatusTag = GetTag(attr.Value);
            }
            attr = node.Attributes.GetNamedItem("StatusTag2");
            if (attr != null)
            {
                StatusTag2 = GetTag(attr.Value);
            }

            attr = node.Attributes.GetNamedItem("OnActionValue");
            if (attr != null)
            {
                OnActionValue = Double.Parse(attr.Value, System.Globalization.CultureInfo.InvariantCulture);
            }

            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "OnFillColour", FolderImagesPath);
            attr = node.Attributes.GetNamedItem("OnFillColour");
            if (attr != null)
            {
                OnFillColour = Injection.Deserialize(OnFillColour, attr.Value, FolderImagesPath);
            }

            attr = node.Attributes.GetNamedItem("OnText");
            if (attr != null)
            {
                OnText = Injection.ChangeSpecialCharacters(attr.Value, false);
            }

            attr = node.Attributes.GetNamedItem("OffActionValue");
            if (attr != null)
            {
                OffActionValue = Double.Parse(attr.Value, System.Globalization.CultureInfo.InvariantCulture);
            }

            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "OffFillColour", FolderImagesPath);
            attr = node.Attributes.GetNamedItem("OffFillColour");
            if (attr != null)
            {
                OffFillColour = Injection.Deserialize(OffFillColour, attr.Value, FolderImagesPath);
            }

            attr = node.Attributes.GetNamedItem("OffText");
            if (attr != null)
            {
                OffText = Injection.ChangeSpecialCharacters(attr.Value, false);
            }

            // The Content attribute, not a Text attribute, supplies Text, which the TextBlock then
            // shows through its binding.
            attr = node.Attributes.GetNamedItem("Content");
            if (attr != null)
            {
                Text = Injection.ChangeSpecialCharacters(attr.Value, false);
            }

            attr = node.Attributes.GetNamedItem("FontAutoSize");
            if (attr != null)
            {
                // bool.Parse accepts True or False in any letter case and throws FormatException
                // on other text such as "1".
                FontAutoSize = bool.Parse(attr.Value);
            }

            attr = node.Attributes.GetNamedItem("FontSize");
            if (attr != null)
            {
                FontSize = Double.Parse(attr.Value, System.Globalization.CultureInfo.InvariantCulture);
            }

            attr = node.Attributes.GetNamedItem("FontFamily");
            if (attr != null)
            {
                // The attribute text is used as the family name for a new FontFamily.
                FontFamily = new FontFamily(attr.Value);
            }

            attr = node.Attributes.GetNamedItem("Period");
            if (attr != null)
            {
                Period = Double.Parse(attr.Value, System.Globalization.CultureInfo.InvariantCulture);
            }

            attr = node.Attributes.GetNamedItem("TriggerTag");
            if (attr != null)
            {
                TriggerTag = GetTag(attr.Value);
            }
        }

        /// <summary>
        /// Builds a new list on every call, so a caller may change the returned list without
        /// affecting later calls.
        /// </summary>
        public List<string> Properties
        {
            get
            {
                return new List<string>() { "ControlType", "ShapeName", "X", "Y", "Width", "Height", "ActionTag", "StatusTag", "StatusTag2", "OnActionValue", "OnFillColour", "OnText", "OffActionValue", "OffFillColour", "OffText", "Text", "FontFamily", "FontAutoSize", "FontSize", "Background", "Foreground", "Curve", "Period", "TriggerTag" };
            }
        }

        /// <summary>
        /// Returns the same object as Canvas.
        /// </summary>
        public ISCanvas __Canvas { get { return Canvas; } }

        #region IDisposable Members

        public virtual void Dispose()
        {
        }

        #endregion

        #region IISCanvasDataItem Members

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
        /// Does nothing when DataItem is null. Null or empty data is ignored, so an existing Data
        /// value is kept rather than cleared.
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

        #region Registrar Dependency Properties
        /// <summary>
        /// All static initializers finish before the first instance is built, so the constructor
        /// and the wrappers above can use these fields even though they are declared last.
        /// </summary>
        public static readonly DependencyProperty ActionTagProperty =
           DependencyProperty.Register("ActionTag",
           typeof(IS.Core.Tag),
           typeof(ISCanvasPulseButton),
           new UIPropertyMetadata(null));
        public static readonly DependencyProperty StatusTagProperty =
           DependencyProperty.Register("StatusTag",
           typeof(IS.Core.Tag),
           typeof(ISCanvasPulseButton),
           new UIPropertyMetadata(null));
        public static readonly DependencyProperty StatusTag2Property =
           DependencyProperty.Register("StatusTag2",
           typeof(IS.Core.Tag),
           typeof(ISCanvasPulseButton),
           new UIPropertyMetadata(null));
        /// <summary>
        /// The default of 1.0 here, and 0.0 for OffActionValue, apply until a value is set or read
        /// from XML.
        /// </summary>
        public static readonly DependencyProperty OnActionValueProperty =
           DependencyProperty.Register("OnActionValue",
           typeof(double),
           typeof(ISCanvasPulseButton),
           new UIPropertyMetadata(1.0));
        /// <summary>
        /// Brushes.Green and Brushes.Red are shared predefined brushes used as metadata defaults
        /// for every instance.
        /// </summary>
        public static readonly DependencyProperty OnFillColourProperty =
           DependencyProperty.Register("OnFillColour",
           typeof(Brush),
           typeof(ISCanvasPulseButton),
           new UIPropertyMetadata(Brushes.Green));
        public static readonly DependencyProperty OnTextProperty =
           DependencyProperty.Register("OnText",
           typeof(string),
           typeof(ISCanvasPulseButton),
           new UIPropertyMetadata("On"));
        public static readonly DependencyProperty OffActionValueProperty =
           DependencyProperty.Register("OffActionValue",
           typeof(double),
           typeof(ISCanvasPulseButton),
           new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty OffFillColourProperty =
           DependencyProperty.Register("OffFillColour",
           typeof(Brush),
           typeof(ISCanvasPulseButton),
           new UIPropertyMetadata(Brushes.Red));
        public static readonly DependencyProperty OffTextProperty =
           DependencyProperty.Register("OffText",
           typeof(string),
           typeof(ISCanvasPulseButton),
           new UIPropertyMetadata("Off"));
        public static readonly DependencyProperty CanvasProperty =
           DependencyProperty.Register("Canvas",
           typeof(ISCanvas),
           typeof(ISCanvasPulseButton),
           new UIPropertyMetadata(null));
        public static readonly DependencyProperty TextProperty =
           DependencyProperty.Register("Text",
           typeof(string),
           typeof(ISCanvasPulseButton),
           new UIPropertyMetadata(null));
        /// <summary>
        /// Period starts at 0.0 for a new button.
        /// </summary>
        public static readonly DependencyProperty PeriodProperty =
           DependencyProperty.Register("Period",
           typeof(double),
           typeof(ISCanvasPulseButton),
           new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty TriggerTagProperty =
           DependencyProperty.Register("TriggerTag",
           typeof(IS.Core.Tag),
           typeof(ISCanvasPulseButton),
           new UIPropertyMetadata(null));
        #endregion
    }
}
