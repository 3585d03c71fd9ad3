/*
 * Shows a text string as a label on a project canvas and keeps its position in X and Y dependency
 * properties, whose change callbacks copy each value into the canvas left and top positions. The
 * constructor places a TextBlock inside a Viewbox and binds the TextBlock's text and font size one
 * way to this control's Text and FontSize. FontAutoSize then switches the Viewbox between scaling
 * the text to the label's box and showing it at its natural size. Deserialize reads position,
 * size, brushes, tag, format, text and font settings from XML attributes, and it needs Canvas set
 * first because tag lookup and the image folder come from the canvas's project. Clone builds
 * copies through the overridable CreateInstance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using IS.Core;
using System.Xml;
using IS.Helper;

namespace IS.Controls
{
    [Order(21)]
    [ToolTip("LabelText")]
    [ImageSource("pack://application:,,,/IS.Controls;Component/ISProjectCanvas/Controls/Images/AOT_Canvas_Label.png")]
    public class ISCanvasLabelText : Label, IISSerializable, IISCanvasControl, IISCanvasShape, IDisposable, IISCanvasDataItem
    {


        /// <summary>
        /// Each label starts with its own CanvasDataItem. The DataItem setter can replace it, even
        /// with null, and UpdateDataItem then does nothing.
        /// </summary>
        Core.CanvasDataItem _dataItem = new Core.CanvasDataItem();

        #region Constructor
        /// <summary>
        /// Assigning X and Y here runs their change callbacks, so a new label already sits at
        /// canvas position 100,100. The registered default values alone would not trigger those
        /// callbacks.
        /// </summary>
        public ISCanvasLabelText()
            : base()
        {
            this.X = 100;
            this.Y = 100;
            this.Width = 100;
            this.Height = 25;
            this.HysysTag = null;
            // Text gets its value before the TextBlock exists. This works because the one-way
            // binding set up below reads the current value "Label" when it is attached.
            this.Text = "Label";
            _Viewbox = new Viewbox();
            _TextBlock = new TextBlock();

            // The Viewbox keeps its default Uniform stretch, which matches FontAutoSize's default
            // of true. The FontAutoSize callback runs only when the value actually changes, so
            // nothing else sets Stretch during construction.
            _Viewbox.Child = _TextBlock;

            // With Source set to this control and Mode OneWay, the TextBlock follows every change
            // to Text, but nothing written to the TextBlock flows back.
            _TextBlock.SetBinding(TextBlock.TextProperty, new Binding()
                                             {
                                                 Path = new PropertyPath("Text"),
                                                 Source = this,
                                                 Mode = BindingMode.OneWay
                                             });

            // Under Stretch None, the text renders at this label's FontSize. Under Uniform, the
            // Viewbox rescales whatever size the TextBlock measures at, so the size on screen
            // follows the label's box.
            _TextBlock.SetBinding(TextBlock.FontSizeProperty, new Binding()
            {
                Path = new PropertyPath("FontSize"),
                Source = this,
                Mode = BindingMode.OneWay
            });

            // The Viewbox is the Label's content, so the Label's HorizontalContentAlignment places
            // it, and TextAlign drives that alignment.
            this.Content = _Viewbox;
        }
        #endregion Constructor

        /// <summary>
        /// Tag and curve lookups in this class go through Canvas, not through this property.
        /// </summary>
        public IS.Core.Project Proyecto
        {
            get;
            set;
        }
        /// <summary>
        /// Content and the FontAutoSize callback both work on whatever Viewbox is assigned here.
        /// After the constructor, replacing it does not change Content, but OnFontAutoSizeChange
        /// would set Stretch on the new instance.
        /// </summary>
        public Viewbox _Viewbox
        {
            get;
            set;
        }
        protected TextBlock _TextBlock
        {
            get;
            set;
        }



        #region TextAlign
        internal static readonly DependencyProperty TextAlignProperty =
            DependencyProperty.Register("TextAlign", typeof(HorizontalAlignment), typeof(ISCanvasLabelText),
                new PropertyMetadata(
                    HorizontalAlignment.Left,
                    OnTextAlignChanged
                )
            );

        public HorizontalAlignment TextAlign
        {
            get { return (HorizontalAlignment)GetValue(TextAlignProperty); }
            set { SetValue(TextAlignProperty, value); }
        }

        private static void OnTextAlignChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasLabelText)d).OnTextAlignChanged(e);
        }
        /// <summary>
        /// Copies TextAlign into HorizontalContentAlignment. For example, Right pushes the Viewbox
        /// to the right edge when it is narrower than the label. The event args are not read.
        /// </summary>
        internal void OnTextAlignChanged(DependencyPropertyChangedEventArgs e)
        {
            this.HorizontalContentAlignment = TextAlign;
        }
        #endregion TextAlign

        #region X
        /// <summary>
        /// The registered default is 0.0, but the constructor assigns 100, so new instances start
        /// at 100.
        /// </summary>
        internal static readonly DependencyProperty XProperty =
            DependencyProperty.Register(
                name: "X",
                propertyType: typeof(double),
                ownerType: typeof(ISCanvasLabelText),
                typeMetadata: new FrameworkPropertyMetadata
                    (
                        defaultValue: 0.0,
                        flags: FrameworkPropertyMetadataOptions.None,
                        propertyChangedCallback: OnXChanged
                    )
            );
        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasLabelText)d).OnXChange(e);
        }
        /// <summary>
        /// Reads the property rather than e.NewValue; both hold the same value once the callback
        /// runs. Because of this, moving the label only takes an assignment to X.
        /// </summary>
        internal void OnXChange(DependencyPropertyChangedEventArgs e)
        {
            ISCanvas.SetLeft(this, this.X);
        }
        #endregion X

        #region Y
        internal static readonly DependencyProperty YProperty =
            DependencyProperty.Register(
                name: "Y",
                propertyType: typeof(double),
                ownerType: typeof(ISCanvasLabelText),
                typeMetadata: new FrameworkPropertyMetadata
                    (
                        defaultValue: 0.0,
                        flags: FrameworkPropertyMetadataOptions.None,
                        propertyChangedCallback: OnYChanged
                    )
            );
        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasLabelText)d).OnYChange(e);
        }
        /// <summary>
        /// Same mirroring as for X, here into the top position. Any assignment to Y, including one
        /// from Deserialize or Clone, moves the label at once.
        /// </summary>
        internal void OnYChange(DependencyPropertyChangedEventArgs e)
        {
            ISCanvas.SetTop(this, this.Y);
        }
        #endregion Y

        #region HysysTag
        /// <summary>
        /// Deserialize fills this from the XML attribute "Tag" through GetTag. It therefore stays
        /// null when Canvas is not an ISProjectCanvas.
        /// </summary>
        public static readonly DependencyProperty HysysTagProperty =
                    DependencyProperty.Register("HysysTag", typeof(Core.Tag), typeof(ISCanvasLabelText),
                        new UIPropertyMetadata(
                            null)
            );
        public Core.Tag HysysTag
        {
            get { return (Core.Tag)GetValue(HysysTagProperty); }
            set { SetValue(HysysTagProperty, value); }
        }
        #endregion HysysTag

        #region Format
        /// <summary>
        /// Read from XML and copied by Clone. No code in this class applies it to Text.
        /// </summary>
        public static readonly DependencyProperty FormatProperty =
                    DependencyProperty.Register("Format", typeof(string), typeof(ISCanvasLabelText),
                        new UIPropertyMetadata(
                            null)
            );
        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }
        #endregion Format

        #region Text
        /// <summary>
        /// The registered default is null, but the constructor sets "Label". Deserialize fills it
        /// from the attribute "Content", not from one named "Text".
        /// </summary>
        public static readonly DependencyProperty TextProperty =
                    DependencyProperty.Register("Text", typeof(string), typeof(ISCanvasLabelText),
                        new UIPropertyMetadata(
                            null)
            );
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        #endregion Text

        #region FontAutoSize
        internal static readonly DependencyProperty FontAutoSizeProperty =
                    DependencyProperty.Register(
                        name: "FontAutoSize",
                        propertyType: typeof(bool),
                        ownerType: typeof(ISCanvasLabelText),
                        typeMetadata: new FrameworkPropertyMetadata
                            (
                                defaultValue: true,
                                flags: FrameworkPropertyMetadataOptions.None,
                                propertyChangedCallback: OnFontAutoSizeChanged
                            )
                    );
        public bool FontAutoSize
        {
            get { return (bool)GetValue(FontAutoSizeProperty); }
            set { SetValue(FontAutoSizeProperty, value); }
        }

        private static void OnFontAutoSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasLabelText)d).OnFontAutoSizeChange(e);
        }
        /// <summary>
        /// True gives Stretch.Uniform, which scales the text to fit the label's content box while
        /// keeping its aspect ratio. False gives Stretch.None, which shows the text at the size set
        /// by FontSize, regardless of the box.
        /// </summary>
        internal void OnFontAutoSizeChange(DependencyPropertyChangedEventArgs e)
        {
            if (FontAutoSize)
                _Viewbox.Stretch = Stretch.Uniform;
            else
                _Viewbox.Stretch = Stretch.None;
        }
        #endregion FontAutoSize

        #region Canvas
        /// <summary>
        /// Must be set before Deserialize runs. Tag lookup and the temporary image folder are both
        /// taken from this canvas when it is an ISProjectCanvas.
        /// </summary>
        public static readonly DependencyProperty CanvasProperty = DependencyProperty.Register("Canvas", typeof(ISCanvas), typeof(ISCanvasLabelText), new UIPropertyMetadata(null));
        public ISCanvas Canvas
        {
            set { SetValue(CanvasProperty, value); }
            get { return (ISCanvas)GetValue(CanvasProperty); }
        }
        #endregion Canvas

        #region ShapeName
        internal static readonly DependencyProperty ShapeNameProperty = DependencyProperty.Register(
            name: "ShapeName",
            propertyType: typeof(string),
            ownerType: typeof(ISCanvasLabelText), typeMetadata: new FrameworkPropertyMetadata(
                defaultValue: null,
                flags: FrameworkPropertyMetadataOptions.None,
                propertyChangedCallback: OnShapeNameChanged));
        public string ShapeName
        {
            get { return (string)GetValue(ShapeNameProperty); }
            set { SetValue(ShapeNameProperty, value); }
        }

        private static void OnShapeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasLabelText)d).OnShapeNameChange(e);
        }
        internal void OnShapeNameChange(DependencyPropertyChangedEventArgs e)
        {

        }


        /// <summary>
        /// A fixed value for this type: "lb".
        /// </summary>
        public string PrefixShapeName
        {
            get
            {
                return "lb";
            }
        }

        #endregion ShapeName

        #region ControlType
        /// <summary>
        /// Defaults to "LabelText". Clone does not copy it, so a copy keeps the default of whatever
        /// type CreateInstance returns.
        /// </summary>
        internal static readonly DependencyProperty ControlTypeProperty = DependencyProperty.Register("ControlType", typeof(string), typeof(ISCanvasLabelText), new UIPropertyMetadata("LabelText"));
        public string ControlType
        {
            set { SetValue(ControlTypeProperty, value); }
            get { return (string)GetValue(ControlTypeProperty); }
        }
        #endregion ControlType

        #region Clone
        /// <summary>
        /// A derived class overrides this so that Clone returns its own type, while the base Clone
        /// still copies the shared properties.
        /// </summary>
        protected virtual ISCanvasLabelText CreateInstance()
        {
            return new ISCanvasLabelText();
        }
        /// <summary>
        /// Clone keeps the same canvas. ShapeName, FontFamily and TextAlign are not copied.
        /// Brushes are assigned by reference rather than duplicated.
        /// </summary>
        public UIElement Clone()
        {
            // The copy starts with constructor defaults, such as Text "Label" and a 100 by 25
            // size, and each assignment below overwrites one of them. Anything not listed keeps
            // its default.
            ISCanvasLabelText ctrl = CreateInstance();
            // These assignments run the X and Y callbacks, so the copy is placed at the same left
            // and top straight away.
            ctrl.X = X;
            ctrl.Y = Y;
            ctrl.Canvas = Canvas;
            ctrl.Width = Width;
            ctrl.Height = Height;

            ctrl.Foreground = Foreground;
            ctrl.Background = Background;
            ctrl.Tag = this.Tag;
            ctrl.HysysTag = this.HysysTag;

            ctrl.Format = Format;
            ctrl.Text = Text;
            ctrl.FontAutoSize = FontAutoSize;            
            ctrl.FontSize = this.FontSize;

            return ctrl;
        }
        /// <summary>
        /// A null canvas falls back to this control's own Canvas, so Clone(null) gives the same
        /// result as Clone(). Otherwise the copy belongs to the given canvas, and any later tag
        /// lookups use that canvas.
        /// </summary>
        public UIElement Clone(ISCanvas canvas)
        {
            ISCanvasLabelText ctrl = CreateInstance();
            ctrl.X = X;
            ctrl.Y = Y;
            if (canvas != null)
            {
                ctrl.Canvas = canvas;
            }
            else
            {
                ctrl.Canvas = Canvas;
            }

            ctrl.Width = Width;
            ctrl.Height = Height;

            ctrl.Foreground = Foreground;
            ctrl.Background = Background;
            ctrl.Tag = this.Tag;
            ctrl.HysysTag = this.HysysTag;

            ctrl.Format = Format;
            ctrl.Text = Text;
            ctrl.FontAutoSize = FontAutoSize;
            ctrl.FontSize = this.FontSize;

            return ctrl;
        }
        #endregion Clone

        #region Tag
        /// <summary>
        /// A null or empty name returns null without touching the canvas. The type test is also
        /// false when Canvas is null, so a label without a canvas resolves no tags.
        /// </summary>
        private Core.Tag GetTag(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            if (!(this.Canvas is ISProjectCanvas)) return null;

            return ((ISProjectCanvas)this.Canvas).Project.GetTag(name);
        }
        /// <summary>
        /// Follows the same rules as GetTag: an empty name or a canvas that is not a project canvas
        /// gives null.
        /// </summary>
        private Core.Curve GetCurve(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            if (!(this.Canvas is ISProjectCanvas)) return null;

            return ((ISProjectCanvas)this.Canvas).Project.GetCurve(name);
        }
        #endregion Tag

        #region Navigation
        /// <summary>
        /// The base version throws, so a derived class must override it before anything calls it.
        /// </summary>
        protected virtual ISScreen GetScreen(string name)
        {
            throw new Exception("Override me!");
        }
        #endregion Navigation

        #region Serialize & Deserialize
        /// <summary>
        /// The base version throws, so a derived class must override it before this control is
        /// written out.
        /// </summary>
        public virtual void Serialize(StringBuilder sb)
        {
            throw new Exception("Override me!");
        }
        /// <summary>
        /// Every attribute is optional, and a missing one leaves the current value in place.
        /// TextAlign is the exception: it is reset to Left when absent.
        /// </summary>
        public virtual void Deserialize(XmlNode node)
        {

            // Stays null when Canvas is not an ISProjectCanvas. That null is then passed on to the
            // image helper and to each brush deserializer.
            string _tempFolderImagesPath = null;
            if (this.Canvas is ISProjectCanvas)
                _tempFolderImagesPath = ((ISProjectCanvas)this.Canvas).Project.TempFolderImagesPath;



            XmlNode attribute;
            // Numbers are parsed with the invariant culture, so "12.5" reads as 12.5 whatever the
            // system locale is. Text that is not numeric throws FormatException and stops the
            // remaining attributes from being read.
            attribute = node.Attributes.GetNamedItem("Width");
            if (attribute != null)
                this.Width = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
            attribute = node.Attributes.GetNamedItem("Height");
            if (attribute != null)
                this.Height = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
            attribute = node.Attributes.GetNamedItem("X");
            if (attribute != null)
                this.X = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
            attribute = node.Attributes.GetNamedItem("Y");
            if (attribute != null)
                this.Y = double.Parse(attribute.Value, CultureInfo.InvariantCulture);

            attribute = node.Attributes.GetNamedItem("ShapeName");
            if (attribute != null)
                ShapeName = attribute.Value.ChangeSpecialCharacters(false);


            // The helper runs on the node before the attribute is read, so Background comes from
            // whatever the node holds once the helper returns.
            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Background", _tempFolderImagesPath);
            attribute = node.Attributes.GetNamedItem("Background");
            // The Deserialize extension is called on the current brush along with the image
            // folder, and its result replaces that brush.
            if (attribute != null)
                this.Background = this.Background.Deserialize(attribute.Value, _tempFolderImagesPath);

            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Foreground", _tempFolderImagesPath);
            attribute = node.Attributes.GetNamedItem("Foreground");
            if (attribute != null)
                this.Foreground = this.Foreground.Deserialize(attribute.Value, _tempFolderImagesPath);

            // The XML name is "Tag", but the result goes to HysysTag, not to FrameworkElement.Tag.
            attribute = node.Attributes.GetNamedItem("Tag");
            if (attribute != null)
                HysysTag = GetTag(attribute.Value);

            attribute = node.Attributes.GetNamedItem("Format");
            if (attribute != null)
                Format = attribute.Value;


            // Setting Text updates the displayed TextBlock through the binding made in the
            // constructor.
            attribute = node.Attributes.GetNamedItem("Content");
            if (attribute != null)
                Text = attribute.Value.ChangeSpecialCharacters(false);

            // bool.Parse accepts "true" or "false" in any letter case and throws on anything else,
            // such as "1". Setting the value switches the Viewbox stretch through the FontAutoSize
            // callback.
            attribute = node.Attributes.GetNamedItem("FontAutoSize");
            if (attribute != null)
                FontAutoSize = bool.Parse(attribute.Value);
            attribute = node.Attributes.GetNamedItem("FontSize");
            if (attribute != null)
                this.FontSize = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
            attribute = node.Attributes.GetNamedItem("FontFamily");
            if (attribute != null)
                this.FontFamily = new FontFamily(attribute.Value);

            // Enum.Parse is case-sensitive here: "Center" works, while "center" throws
            // ArgumentException. Resetting to Left when the attribute is absent means a node
            // without it clears any earlier alignment.
            attribute = node.Attributes.GetNamedItem("TextAlign");
            if (attribute != null)
                TextAlign = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), attribute.Value);
            else
                TextAlign = HorizontalAlignment.Left;


        }
        #endregion Serialize & Deserialize

        /// <summary>
        /// Returns a new list of 15 names on each call, so callers can change it freely. These are
        /// property names: HysysTag and Text are read from the XML attributes "Tag" and "Content".
        /// </summary>
        public List<string> Properties
        {
            get
            {
                return new List<string>
                {
                    "ControlType","ShapeName","X","Y","Width","Height","Text","HysysTag","Format",
                    "FontFamily","FontAutoSize","FontSize",
                    "Background","Foreground","TextAlign"
                };
            }
        }
        /// <summary>
        /// A read-only alias that returns Canvas.
        /// </summary>
        public ISCanvas __Canvas
        {
            get { return Canvas; }
        }
        #region Dispose
        /// <summary>
        /// public void Dispose().
        /// </summary>
        public virtual void Dispose()
        {

        }
        #endregion Dispose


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
        /// Null or empty data keeps the previous Data, so passing "" does not clear it.
        /// </summary>
        public void UpdateDataItem(string data)
        {
            if (DataItem == null) return;

            if (!string.IsNullOrEmpty(data))
                DataItem.Data = data;
        }

    }
}
