/*
 * Slider placed on a project canvas that snaps to tick steps and can be linked to a tag, moved by
 * X and Y, cloned and restored from XML. X and Y are dependency properties whose change callbacks
 * write the canvas Left and Top attached properties. Deserialize reads size, position, name, tag,
 * range, tick step and orientation from node attributes. It looks up the tag through the project
 * of the owning canvas, so Canvas should be set first. Serialize writes nothing and GetScreen
 * returns null unless a derived class overrides them, and CreateInstance lets such a class make
 * Clone produce its own type.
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
using System.Windows.Controls.Primitives;

namespace IS.Controls
{
    [Order(35)]
    [ToolTip("Trackbar")]
    [ImageSource("pack://application:,,,/IS.Controls;Component/ISProjectCanvas/Controls/Images/AOT_Canvas_Trackbar.png")]
    public class ISCanvasTrackbarButton : Slider, IISSerializable, IISCanvasControl, IISCanvasShape, IDisposable, IISCanvasDataItem
    {
        /// <summary>
        /// Each instance starts with its own data item, so clones get a new one instead of sharing
        /// it.
        /// </summary>
        public CanvasDataItem DataItem { get; set; } = new CanvasDataItem();
        /// <summary>
        /// Snapping with TickFrequency 1 makes the value land on ticks one unit apart from Minimum;
        /// for example, with Minimum 0 a drag to 3.4 settles on 3. Ticks are drawn below the
        /// horizontal track. Setting X and Y to 100 fires their callbacks, placing the control at
        /// 100,100.
        /// </summary>
        public ISCanvasTrackbarButton()
        {
            X = 100;
            Y = 100;
            Width = 100;
            Height = 25;
            HysysTag = null;

            this.IsSnapToTickEnabled = true;
            this.TickFrequency = 1;
            this.TickPlacement = TickPlacement.BottomRight;
            Orientation = System.Windows.Controls.Orientation.Horizontal;
        }

        public Project Proyecto { get; set; }

        /// <summary>
        /// X
        /// </summary>
        internal static readonly DependencyProperty XProperty =
           DependencyProperty.Register("X", typeof(double), typeof(ISCanvasTrackbarButton),
           new FrameworkPropertyMetadata((double)0,
           FrameworkPropertyMetadataOptions.None, OnXChanged, null));

        /// <summary>
        /// Changing X writes it to the canvas Left property; assigning an unchanged value raises no
        /// callback.
        /// </summary>
        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        private static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasTrackbarButton)d).OnXChange(e);
        }

        internal void OnXChange(DependencyPropertyChangedEventArgs e)
        {
            ISCanvas.SetLeft(this, X);
        }

        /// <summary>
        /// Y
        /// </summary>
        internal static readonly DependencyProperty YProperty =
           DependencyProperty.Register("Y", typeof(double), typeof(ISCanvasTrackbarButton),
           new FrameworkPropertyMetadata((double)0,
           FrameworkPropertyMetadataOptions.None, OnYChanged, null));

        /// <summary>
        /// Changing Y writes it to the canvas Top property.
        /// </summary>
        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        private static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasTrackbarButton)d).OnYChange(e);
        }

        internal void OnYChange(DependencyPropertyChangedEventArgs e)
        {
            ISCanvas.SetTop(this, Y);
        }

        /// <summary>
        /// HysysTag
        /// </summary>
        public static readonly DependencyProperty HysysTagProperty =
            DependencyProperty.Register("HysysTag", typeof(Tag), typeof(ISCanvasTrackbarButton),
            new UIPropertyMetadata(null));

        /// <summary>
        /// HysysTag
        /// </summary>
        [IsCompulsory]
        public Tag HysysTag
        {
            // Filled from the XML attribute Tag; it is null when the name is empty or the canvas
            // is not a project canvas.
            get { return (Tag)GetValue(HysysTagProperty); }
            set { SetValue(HysysTagProperty, value); }
        }

        /// <summary>
        /// Canvas
        /// </summary>
        public static readonly DependencyProperty CanvasProperty =
            DependencyProperty.Register("Canvas", typeof(ISCanvas), typeof(ISCanvasTrackbarButton),
            new UIPropertyMetadata(null));
        /// <summary>
        /// Owning canvas; tag lookups reach the project only when this is an ISProjectCanvas.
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
           DependencyProperty.Register("ShapeName", typeof(string), typeof(ISCanvasTrackbarButton),
           new FrameworkPropertyMetadata(null,
           FrameworkPropertyMetadataOptions.None, OnShapeNameChanged, null));

        /// <summary>
        /// Its change handler is empty, so setting it has no side effect here.
        /// </summary>
        public string ShapeName
        {
            get { return (string)GetValue(ShapeNameProperty); }
            set { SetValue(ShapeNameProperty, value); }
        }

        private static void OnShapeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISCanvasTrackbarButton)d).OnShapeNameChange(e);
        }

        internal void OnShapeNameChange(DependencyPropertyChangedEventArgs e)
        {
        }

        public string PrefixShapeName { get { return "tr"; } }

        /// <summary>
        /// Control Type
        /// </summary>
        internal static readonly DependencyProperty ControlTypeProperty =
           DependencyProperty.Register("ControlType", typeof(string), typeof(ISCanvasTrackbarButton),
           new UIPropertyMetadata("Trackbar"));

        /// <summary>
        /// Defaults to Trackbar and is the first entry in the Properties list.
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
        protected virtual ISCanvasTrackbarButton CreateInstance()
        {
            return new ISCanvasTrackbarButton();
        }

        /// <summary>
        /// Copies position, canvas, size, range and tags. Minimum is set before Maximum; the Slider
        /// coerces Maximum up to Minimum until Maximum is assigned, so both end up as in the
        /// source. Tick step, orientation and Value come from the new instance's constructor and
        /// defaults.
        /// </summary>
        public UIElement Clone()
        {
            ISCanvasTrackbarButton t = CreateInstance();
            t.X = this.X;
            t.Y = this.Y;
            t.Canvas = this.Canvas;
            t.Width = Width;
            t.Height = Height;
            t.Minimum = Minimum;
            t.Maximum = Maximum;
            t.Tag = Tag;
            t.HysysTag = HysysTag;
            return t;
        }

        /// <summary>
        /// Same copy, but placed on the given canvas when one is passed; null falls back to this
        /// control's canvas.
        /// </summary>
        public UIElement Clone(ISCanvas canvas)
        {
            ISCanvasTrackbarButton t = CreateInstance();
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
            t.Minimum = Minimum;
            t.Maximum = Maximum;
            t.Tag = Tag;
            t.HysysTag = HysysTag;
            return t;
        }

        /// <summary>
        /// Resolves a tag name through the owning canvas's project. It returns null for a null or
        /// empty name, or when Canvas is null or not an ISProjectCanvas.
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
        /// Returns null unless overridden.
        /// </summary>
        protected virtual ISScreen GetScreen(string name)
        {
            return null;
        }

        /// <summary>
        /// Writes nothing to the builder unless a derived class overrides it.
        /// </summary>
        public virtual void Serialize(StringBuilder sb)
        {
        }

        /// <summary>
        /// Applies only the attributes present; missing ones keep their current values. Numbers use
        /// the invariant culture and throw on bad text, leaving the earlier attributes applied.
        /// </summary>
        public virtual void Deserialize(XmlNode node)
        {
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

            attr = node.Attributes.GetNamedItem("Tag");
            if (attr != null)
            {
                HysysTag = GetTag(attr.Value);
            }

            // Minimum is read before Maximum. If the new Minimum exceeds the current Maximum, the
            // slider coerces Maximum up until the Maximum attribute is applied; for example,
            // Minimum 20 with the default Maximum 10 gives an effective range of 20 to 20 until
            // Maximum 50 arrives.
            attr = node.Attributes.GetNamedItem("Minimum");
            if (attr != null)
            {
                Minimum = double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }

            attr = node.Attributes.GetNamedItem("Maximum");
            if (attr != null)
            {
                Maximum = double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }

            attr = node.Attributes.GetNamedItem("TickFrequency");
            if (attr != null)
            {
                // With snapping on, the tick step is also the snapping step; for example, 0.5 lets
                // the value stop at 2.5.
                TickFrequency = double.Parse(attr.Value, CultureInfo.InvariantCulture);
            }

            attr = node.Attributes.GetNamedItem("Orientation");
            if (attr != null)
            {
                // Only horizontal, in any letter case, gives Horizontal; every other value,
                // including an empty or misspelled one, gives Vertical.
                if (attr.Value.Equals("horizontal", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.Orientation = System.Windows.Controls.Orientation.Horizontal;
                }
                else
                {
                    this.Orientation = System.Windows.Controls.Orientation.Vertical;
                }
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
                    "Minimum",
                    "Maximum",
                    "TickFrequency",
                    "Orientation",
                };
            }
        }

        public ISCanvas __Canvas { get { return this.Canvas; } }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Holds nothing to release; it is virtual so a subclass can add cleanup.
        /// </summary>
        public virtual void Dispose()
        {
        }
        #endregion

        #region IISCanvasDataItem Members


        /// <summary>
        /// Stores data only when DataItem exists and data is non-empty; a null or empty string
        /// keeps the previous Data.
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
    }
}
