/*
 * Text box placed on a project canvas that can be linked to a tag, moved by X and Y, cloned and
 * restored from XML. X and Y are dependency properties whose change callbacks write the canvas
 * Left and Top attached properties, so setting them is how the control moves. Deserialize reads
 * attributes from an XmlNode. It resolves image brushes against the project's temporary image
 * folder and looks up tag names through the project of the owning canvas, so Canvas must be
 * assigned first for those lookups to succeed. Serialize and GetScreen throw until a derived class
 * overrides them, and CreateInstance lets such a class make Clone return its own type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using IS.Core;
using IS.Helper;
using System.Xml;
using System.Windows.Media;

namespace IS.Controls
{
    [Order(22)]
    [ToolTip("InputText")]
    [ImageSource("pack://application:,,,/IS.Controls;Component/ISProjectCanvas/Controls/Images/AOT_Canvas_TextBox.png")]
    public class ISCanvasInputText : TextBox, IISSerializable, IISCanvasControl, IISCanvasShape, IDisposable,IISCanvasDataItem
    {
        /// <summary>
        /// Starts the box at 100,100 with a 100 by 25 size and no tag. Setting X and Y here moves
        /// them off their default of 0, so their change callbacks run and the canvas Left and Top
        /// are set from the start.
        /// </summary>
        public ISCanvasInputText()
        {
            X = 100;
            Y = 100;
            Width = 100;
            Height = 25;
            HysysTag = null;

            Border border = new Border();
            border.BorderThickness = new Thickness(2);
            border.BorderBrush = Brushes.Black;
            border.CornerRadius = new CornerRadius(10);
            border.HorizontalAlignment = HorizontalAlignment.Right;
            border.VerticalAlignment = VerticalAlignment.Center;
            border.Child = __Canvas;
        }

        public Project Proyecto { get; set; }

        /// <summary>
        /// TextAlign
        /// </summary>
        public TextAlignment TextAlign
        {
            get { return (TextAlignment)GetValue(TextAlignProperty); }
            set { SetValue(TextAlignProperty, value); }
        }
        /// <summary>
        /// TextAlign is a separate dependency property that its change callback copies into the
        /// TextBox's own TextAlignment, so values set here, including values from XML, show in the
        /// editor. The callback runs only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty TextAlignProperty =
            DependencyProperty.Register("TextAlign", typeof(TextAlignment), typeof(ISCanvasInputText),
            new PropertyMetadata(TextAlignment.Left, OnTextAlignmentChanged, null));

        /// <summary>
        /// Static callback required by the dependency property system; it casts the owner and
        /// forwards to the instance handler.
        /// </summary>
        private static void OnTextAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasInputText)d).OnTextAlignmentChanged(e);
        }

        internal void OnTextAlignmentChanged(DependencyPropertyChangedEventArgs e)
        {
            this.TextAlignment = this.TextAlign;
        }

        /// <summary>
        /// X
        /// </summary>
        internal static readonly DependencyProperty XProperty =
           DependencyProperty.Register("X", typeof(double), typeof(ISCanvasInputText),
           new FrameworkPropertyMetadata((double)0,
           FrameworkPropertyMetadataOptions.None, OnXChanged, null));

        /// <summary>
        /// Horizontal position on the canvas. Changing it runs OnXChanged, which writes the value
        /// to the Left attached property; for example, X = 250 puts the left edge 250 units from
        /// the canvas left. Assigning the same value again raises no callback.
        /// </summary>
        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasInputText)d).OnXChange(e);
        }

        internal void OnXChange(DependencyPropertyChangedEventArgs e)
        {
            ISCanvas.SetLeft(this, X);
        }

        /// <summary>
        /// Y
        /// </summary>
        internal static readonly DependencyProperty YProperty =
           DependencyProperty.Register("Y", typeof(double), typeof(ISCanvasInputText),
           new FrameworkPropertyMetadata((double)0,
           FrameworkPropertyMetadataOptions.None, OnYChanged, null));

        /// <summary>
        /// Vertical position; a change runs OnYChanged, which writes the value to the canvas Top
        /// attached property.
        /// </summary>
        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasInputText)d).OnYChange(e);
        }

        internal void OnYChange(DependencyPropertyChangedEventArgs e)
        {
            ISCanvas.SetTop(this, Y);
        }

        /// <summary>
        /// HysysTag
        /// </summary>
        public static readonly DependencyProperty HysysTagProperty =
            DependencyProperty.Register("HysysTag", typeof(Tag), typeof(ISCanvasInputText),
            new UIPropertyMetadata(null));

        /// <summary>
        /// HysysTag
        /// </summary>
        [IsCompulsory]
        public Tag HysysTag
        {
            // Links the box to project data. Deserialize fills it from the XML attribute named
            // Tag, and it stays null when that name is empty or the canvas is not a project
            // canvas.
            get { return (Tag)GetValue(HysysTagProperty); }
            set { SetValue(HysysTagProperty, value); }
        }
        /// <summary>
        /// Format
        /// </summary>
        public static readonly DependencyProperty FormatProperty =
          DependencyProperty.Register("Format", typeof(string), typeof(ISCanvasInputText),
          new UIPropertyMetadata(null));

        /// <summary>
        /// Format
        /// </summary>
        public string Format
        {
            // Format text is stored, cloned and read from XML as given; nothing in this class
            // applies it to the displayed Text.
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        /// <summary>
        /// Canvas
        /// </summary>
        public static readonly DependencyProperty CanvasProperty =
            DependencyProperty.Register("Canvas", typeof(ISCanvas), typeof(ISCanvasInputText),
            new UIPropertyMetadata(null));
        /// <summary>
        /// Owning canvas. GetTag and Deserialize reach the project only when this is an
        /// ISProjectCanvas, so it has to be set before they run.
        /// </summary>
        public ISCanvas Canvas
        {
            get { return (ISCanvas)GetValue(CanvasProperty); }
            set { SetValue(CanvasProperty, value); }
        }

        /// <summary>
        /// ShapeName
        /// </summary>
        internal static readonly DependencyProperty ShapeNameProperty =
           DependencyProperty.Register("ShapeName", typeof(string), typeof(ISCanvasInputText),
           new FrameworkPropertyMetadata(null,
           FrameworkPropertyMetadataOptions.None, OnShapeNameChanged, null));

        /// <summary>
        /// Name read from XML after ChangeSpecialCharacters processing; its change handler is
        /// empty, so setting it has no side effect here.
        /// </summary>
        public string ShapeName
        {
            get { return (string)GetValue(ShapeNameProperty); }
            set { SetValue(ShapeNameProperty, value); }
        }

        private static void OnShapeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasInputText)d).OnShapeNameChange(e);
        }

        internal void OnShapeNameChange(DependencyPropertyChangedEventArgs e)
        {
        }

        public string PrefixShapeName { get { return "tx"; } }

        /// <summary>
        /// Control Type
        /// </summary>
        internal static readonly DependencyProperty ControlTypeProperty =
           DependencyProperty.Register("ControlType", typeof(string), typeof(ISCanvasInputText),
           new UIPropertyMetadata("InputText"));

        /// <summary>
        /// Defaults to InputText and is the first entry in the Properties list.
        /// </summary>
        public string ControlType
        {
            get { return (string)GetValue(ControlTypeProperty); }
            set { SetValue(ControlTypeProperty, value); }
        }


        #region IISCanvasControl Members

        /// <summary>
        /// Factory used by both Clone overloads; a subclass overrides it so its clones keep the
        /// subclass type.
        /// </summary>
        protected virtual ISCanvasInputText CreateInstance()
        {
            return new ISCanvasInputText();
        }

        /// <summary>
        /// Copy that shares the same Canvas, tags and brush objects by reference. X and Y go
        /// through their setters, so the copy's Left and Top follow. The copy gets a fresh DataItem
        /// from its own initializer.
        /// </summary>
        public UIElement Clone()
        {
            ISCanvasInputText t = CreateInstance();
            t.X = this.X;
            t.Y = this.Y;
            t.Canvas = this.Canvas;
            t.Width = Width;
            t.Height = Height;
            t.Foreground = this.Foreground;
            t.Background = Background;
            t.Tag = Tag;
            t.HysysTag = HysysTag;
            t.Format = Format;
            t.FontSize = FontSize;
            t.IsReadOnly = IsReadOnly;
            return t;
        }

        /// <summary>
        /// Same copy, but placed on the given canvas when one is passed; null falls back to this
        /// control's canvas, so Clone(null) behaves like Clone().
        /// </summary>
        public UIElement Clone(ISCanvas canvas)
        {
            ISCanvasInputText t = CreateInstance();
            t.X = this.X;
            t.Y = this.Y;
            if (canvas != null)
            {
                t.Canvas = canvas;
            }
            else
            {
                t.Canvas = Canvas;
            }
            t.Width = Width;
            t.Height = Height;
            t.Foreground = this.Foreground;
            t.Background = Background;
            t.Tag = Tag;
            t.HysysTag = HysysTag;
            t.Format = Format;
            t.FontSize = FontSize;
            t.IsReadOnly = IsReadOnly;
            return t;
        }

        /// <summary>
        /// Resolves a tag name through the project of the owning canvas. It returns null for a null
        /// or empty name, and also when Canvas is null, because the is test fails on null.
        /// </summary>
        private Tag GetTag(string name)
        {
            if (string.IsNullOrEmpty(name) || !(Canvas is ISProjectCanvas))
            {
                return null;
            }

            return (Canvas as ISProjectCanvas).Project.GetTag(name);
        }

        private Curve GetCurve(string name)
        {
            if (string.IsNullOrEmpty(name) || !(Canvas is ISProjectCanvas))
            {
                return null;
            }

            return (Canvas as ISProjectCanvas).Project.GetCurve(name);
        }

        /// <summary>
        /// Throws unless a derived class overrides it.
        /// </summary>
        protected virtual ISScreen GetScreen(string name)
        {
            throw new Exception("Override me!");
        }

        /// <summary>
        /// Throws, so a derived class must override it before this control can be written out.
        /// </summary>
        public virtual void Serialize(StringBuilder sb)
        {
            throw new Exception("Override me!");
        }

        /// <summary>
        /// Applies only the attributes present in the node and leaves the rest unchanged, except
        /// TextAlign, which resets to Left when absent. Numbers parse with the invariant culture,
        /// so 12.5 must use a dot. Text that fails to parse throws at that attribute and leaves the
        /// earlier ones applied.
        /// </summary>
        public virtual void Deserialize(XmlNode node)
        {
            // The image folder is known only through a project canvas; otherwise it stays null and
            // is passed on as null.
            string pathCanves = null;
            if (Canvas is ISProjectCanvas)
            {
                pathCanves = ((ISProjectCanvas)Canvas).Project.TempFolderImagesPath;
            }
   
            XmlNode attr = node.Attributes.GetNamedItem("Width");
            if (attr != null)
            {
                Width = double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }
            attr = node.Attributes.GetNamedItem("Height");
            if (attr != null)
            {
                Height = double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }
            attr = node.Attributes.GetNamedItem("X");
            if (attr != null)
            {
                this.X = double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }
            attr = node.Attributes.GetNamedItem("Y");
            if (attr != null)
            {
                this.Y = double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }
            attr = node.Attributes.GetNamedItem("ShapeName");
            if (attr != null)
            {
                ShapeName = Injection.ChangeSpecialCharacters(attr.Value, false);
            }
         
            // Each image helper call comes before its matching attribute is read and receives the
            // same folder that Injection.Deserialize is given.
            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Background", pathCanves);
            attr = node.Attributes.GetNamedItem("Background");
            if (attr != null)
            {
                Background = Injection.Deserialize(Background, attr.Value, pathCanves);
            }

            CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Foreground", pathCanves);
            attr = node.Attributes.GetNamedItem("Foreground");
            if (attr != null)
            {
                Foreground = Injection.Deserialize(Foreground, attr.Value, pathCanves);
            }

            attr = node.Attributes.GetNamedItem("Tag");
            if (attr != null)
            {
                HysysTag = GetTag(attr.Value);
            }

            attr = node.Attributes.GetNamedItem("Format");
            if (attr != null)
            {
                Format = attr.Value;
            }

            attr = node.Attributes.GetNamedItem("FontSize");
            if (attr != null)
            {
                FontSize = double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }

            attr = node.Attributes.GetNamedItem("FontFamily");
            if (attr != null)
            {
                // The font family is built from the attribute text exactly as written.
                FontFamily = new System.Windows.Media.FontFamily(attr.Value);
            }

            attr = node.Attributes.GetNamedItem("IsReadOnly");
            if (attr != null)
            {
                // bool.Parse accepts True or False in any letter case and throws on other text
                // such as 1.
                IsReadOnly = bool.Parse(attr.Value);
            }

            attr = node.Attributes.GetNamedItem("TextAlign");
            if (attr != null)
            {
                // Enum.Parse is case sensitive here, so Center works and center throws; numeric
                // text such as 2 also parses.
                TextAlign = (TextAlignment)Enum.Parse(typeof(TextAlignment), attr.Value);
            }
            else
            {
                TextAlign = TextAlignment.Left;
            }
        }

        /// <summary>
        /// Returns a new list on every read. HysysTag in this list corresponds to the Tag attribute
        /// in XML.
        /// </summary>
        public List<string> Properties
        {
            get
            {
                return new List<string>()
                {
                    "ControlType",
                    "ShapeName",
                    "X",
                    "Y",
                    "Width",
                    "Height",
                    "HysysTag",
                    "Format",
                    "FontFamily",
                    "FontSize",
                    "Background",
                    "Foreground",
                    "IsReadOnly",
                    "TextAlign"
                };
            }
        }

        /// <summary>
        /// Returns the same object as Canvas.
        /// </summary>
        public ISCanvas __Canvas { get { return this.Canvas; } }
        #endregion

        #region IISCanvasDataItem Members
        public CanvasDataItem DataItem { get; set; } = new CanvasDataItem();

        /// <summary>
        /// Stores data only when DataItem exists and data is non-empty. A null or empty string
        /// keeps the previous Data, so this method cannot clear it.
        /// </summary>
        public void UpdateDataItem(string data)
        {
            if (DataItem == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(data))
            {
                DataItem.Data = data;
            }
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Holds nothing to release; it is virtual so a subclass can add cleanup.
        /// </summary>
        public virtual void Dispose()
        {
        }
        #endregion

    }
}
