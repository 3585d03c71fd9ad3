    /*
     * Draws a rectangle on the canvas and carries the settings of a level display: a tag, two
     * value and brush pairs, an orientation and a minimum and maximum. Like the text label, it
     * keeps its position in X and Y, whose change callbacks copy each value into the canvas left
     * and top positions. Its shape comes from DefiningGeometry, which builds a rectangle from
     * Width and Height on every read. Deserialize fills the properties from XML attributes,
     * resolving the tag through the canvas's project, so Canvas must be set before it runs. Clone
     * copies the properties onto an instance from the overridable CreateInstance.
     */
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using IS.Core;
    using System.Xml;
    using IS.Helper;

    namespace IS.Controls
    {
        #region ISCanvasLevel class
        [Order(34)]
        [ToolTip("Level")]
        [ImageSource("pack://application:,,,/IS.Controls;Component/ISProjectCanvas/Controls/Images/AOT_Canvas_Level.png")]
        public class ISCanvasLevel : Shape, IISSerializable, IISCanvasControl, IISCanvasShape, IDisposable, IISCanvasDataItem
        {
            /// <summary>
            /// Each instance starts with its own CanvasDataItem. The DataItem setter may replace
            /// it, even with null, and UpdateDataItem then does nothing.
            /// </summary>
            Core.CanvasDataItem _dataItem = new Core.CanvasDataItem();

            #region Constructor
            /// <summary>
            /// Assigning X and Y runs their callbacks, so a new level sits at canvas position
            /// 100,100 at once. The 30 by 150 size makes DefiningGeometry start as
            /// Rect(0,0,30,150).
            /// </summary>
            public ISCanvasLevel()
                : base()
            {
                this.X = 100;
                this.Y = 100;
                this.Width = 30;
                this.Height = 150;
                
                // Fill and Stroke start as the shared brushes Blue and Black. These are the
                // brushes Deserialize passes to the brush deserializer when the matching
                // attributes are present.
                this.Fill = Brushes.Blue;
                this.Stroke = Brushes.Black;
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
            #region X
            /// <summary>
            /// The registered default is 0.0, but the constructor assigns 100.
            /// </summary>
            internal static readonly DependencyProperty XProperty =
                DependencyProperty.Register(
                    name: "X",
                    propertyType: typeof(double),
                    ownerType: typeof(ISCanvasLevel),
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
                ((ISCanvasLevel)d).OnXChange(e);
            }
            /// <summary>
            /// Reads the property rather than e.NewValue, which holds the same value. Every
            /// assignment to X, from code, Clone or Deserialize, moves the shape horizontally.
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
                    ownerType: typeof(ISCanvasLevel),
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
                ((ISCanvasLevel)d).OnYChange(e);
            }
            /// <summary>
            /// Same mirroring as for X, here into the top position, so each assignment to Y moves
            /// the shape vertically.
            /// </summary>
            internal void OnYChange(DependencyPropertyChangedEventArgs e)
            {
                ISCanvas.SetTop(this, this.Y);
            }
            #endregion Y

            #region Canvas
            /// <summary>
            /// Must be set before Deserialize runs, because LevelTag and the temporary image folder
            /// come from this canvas only when it is an ISProjectCanvas.
            /// </summary>
            public static readonly DependencyProperty CanvasProperty = DependencyProperty.Register("Canvas", typeof(ISCanvas), typeof(ISCanvasLevel), new UIPropertyMetadata(null));
            public ISCanvas Canvas
            {
                set { SetValue(CanvasProperty, value); }
                get { return (ISCanvas)GetValue(CanvasProperty); }
            }
            #endregion Canvas

            #region LevelTag
            public static readonly DependencyProperty LevelTagProperty =
                        DependencyProperty.Register("LevelTag", typeof(Core.Tag), typeof(ISCanvasLevel),
                            new UIPropertyMetadata(
                                null)
                );
            /// <summary>
            /// The only property in this class marked IsCompulsory. Deserialize fills it by name
            /// from the attribute "LevelTag" through GetTag.
            /// </summary>
            [IsCompulsory]
            public Core.Tag LevelTag
            {
                get { return (Core.Tag)GetValue(LevelTagProperty); }
                set { SetValue(LevelTagProperty, value); }
            }
            #endregion LevelTag

            #region LevelValue
            /// <summary>
            /// Both values default to 0.0 and are read from XML with the invariant culture.
            /// </summary>
            public static readonly DependencyProperty LevelValue1Property =
                        DependencyProperty.Register("LevelValue1", typeof(double), typeof(ISCanvasLevel),
                            new UIPropertyMetadata(
                                0.0)
                );
            public double LevelValue1
            {
                get { return (double)GetValue(LevelValue1Property); }
                set { SetValue(LevelValue1Property, value); }
            }

            public static readonly DependencyProperty LevelValue2Property =
                        DependencyProperty.Register("LevelValue2", typeof(double), typeof(ISCanvasLevel),
                            new UIPropertyMetadata(
                                0.0)
                );
            public double LevelValue2
            {
                get { return (double)GetValue(LevelValue2Property); }
                set { SetValue(LevelValue2Property, value); }
            }
            #endregion LevelValue

            #region LevelFill
            /// <summary>
            /// Both level brushes default to Transparent, unlike Fill and Stroke, which the
            /// constructor sets.
            /// </summary>
            public static readonly DependencyProperty LevelFill1Property =
                        DependencyProperty.Register("LevelFill1", typeof(Brush), typeof(ISCanvasLevel),
                            new UIPropertyMetadata(
                                Brushes.Transparent)
                );
            public Brush LevelFill1
            {
                get { return (Brush)GetValue(LevelFill1Property); }
                set { SetValue(LevelFill1Property, value); }
            }

            public static readonly DependencyProperty LevelFill2Property =
                        DependencyProperty.Register("LevelFill2", typeof(Brush), typeof(ISCanvasLevel),
                            new UIPropertyMetadata(
                                Brushes.Transparent)
                );
            public Brush LevelFill2
            {
                get { return (Brush)GetValue(LevelFill2Property); }
                set { SetValue(LevelFill2Property, value); }
            }
            #endregion LevelFill

            #region Orientation
            /// <summary>
            /// Defaults to Vertical. Deserialize also falls back to Vertical for any text other
            /// than "horizontal".
            /// </summary>
            public static readonly DependencyProperty OrientationProperty =
                        DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ISCanvasLevel),
                            new UIPropertyMetadata(
                                Orientation.Vertical)
                );
            public Orientation Orientation
            {
                get { return (Orientation)GetValue(OrientationProperty); }
                set { SetValue(OrientationProperty, value); }
            }
            #endregion Orientation

            #region MinValue
            /// <summary>
            /// Both MinValue and MaxValue default to 0.0, so the range is zero wide until one of
            /// them is set. Nothing in this class checks that MinValue is below MaxValue.
            /// </summary>
            public static readonly DependencyProperty MinValueProperty =
                        DependencyProperty.Register("MinValue", typeof(double), typeof(ISCanvasLevel),
                            new UIPropertyMetadata(
                                0.0)
                );
            public double MinValue
            {
                get { return (double)GetValue(MinValueProperty); }
                set { SetValue(MinValueProperty, value); }
            }
            #endregion MinValue

            #region MaxValue
            public static readonly DependencyProperty MaxValueProperty =
                        DependencyProperty.Register("MaxValue", typeof(double), typeof(ISCanvasLevel),
                            new UIPropertyMetadata(
                                0.0)
                );
            public double MaxValue
            {
                get { return (double)GetValue(MaxValueProperty); }
                set { SetValue(MaxValueProperty, value); }
            }
            #endregion MaxValue

            #region ShapeName
            internal static readonly DependencyProperty ShapeNameProperty = DependencyProperty.Register(
                name: "ShapeName",
                propertyType: typeof(string),
                ownerType: typeof(ISCanvasLevel), typeMetadata: new FrameworkPropertyMetadata(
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
                ((ISCanvasLevel)d).OnShapeNameChange(e);
            }
            internal void OnShapeNameChange(DependencyPropertyChangedEventArgs e)
            {

            }


            /// <summary>
            /// A fixed value for this type: "lv".
            /// </summary>
            public string PrefixShapeName
            {
                get
                {
                    return "lv";
                }
            }

            #endregion ShapeName

            #region ControlType
            /// <summary>
            /// Defaults to "Level". Neither Clone nor Deserialize sets it, so instances keep the
            /// default.
            /// </summary>
            internal static readonly DependencyProperty ControlTypeProperty = DependencyProperty.Register("ControlType", 
                typeof(string), 
                typeof(ISCanvasLevel), 
                new UIPropertyMetadata( "Level"));
            public string ControlType
            {
                set { SetValue(ControlTypeProperty, value); }
                get { return (string)GetValue(ControlTypeProperty); }
            }
            #endregion ControlType

            #region Clone
            /// <summary>
            /// A derived class overrides this so that Clone returns its own type, while the base
            /// Clone still copies the shared properties.
            /// </summary>
            protected virtual ISCanvasLevel CreateInstance()
            {
                return new ISCanvasLevel();
            }
            //! Obligatory
            protected override Geometry DefiningGeometry
            {
                // Builds a new RectangleGeometry on every read, in local coordinates starting at
                // 0,0. The position on the canvas therefore comes only from X and Y. For example,
                // Width 30 and Height 150 give Rect(0,0,30,150).
                get { return new RectangleGeometry(new Rect(0, 0, Width, Height)); }
            }
            /// <summary>
            /// Copies position, Canvas, size, every level setting, Fill and Stroke. ShapeName and
            /// ControlType are not copied. Brushes are assigned by reference, so both shapes share
            /// the same brush objects.
            /// </summary>
            public UIElement Clone()
            {
                // The copy starts from constructor defaults, such as a Blue fill and a 30 by 150
                // size, and each assignment below overwrites one of them.
                ISCanvasLevel ctrl = CreateInstance();
                // These assignments run the X and Y callbacks, so the copy is placed immediately
                // at the same left and top as this shape.
                ctrl.X = X;
                ctrl.Y = Y;
                ctrl.Canvas = Canvas;
                ctrl.Width = Width;
                ctrl.Height = Height;

                ctrl.LevelTag = LevelTag;
                ctrl.LevelFill1 = LevelFill1;
                ctrl.LevelFill2 = LevelFill2;
                ctrl.LevelValue1 = LevelValue1;
                ctrl.LevelValue2 = LevelValue2;
                ctrl.Orientation = Orientation;
                ctrl.MinValue = MinValue;
                ctrl.MaxValue = MaxValue;
                ctrl.Fill = Fill;
                ctrl.Stroke = Stroke;
                return ctrl;
            }
            /// <summary>
            /// A null canvas falls back to this shape's own Canvas, so Clone(null) copies exactly
            /// what Clone() does. A non-null canvas attaches the copy there for later tag lookups.
            /// </summary>
            public UIElement Clone(ISCanvas canvas)
            {
                ISCanvasLevel ctrl = CreateInstance();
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

                ctrl.LevelTag = LevelTag;
                ctrl.LevelFill1 = LevelFill1;
                ctrl.LevelFill2 = LevelFill2;
                ctrl.LevelValue1 = LevelValue1;
                ctrl.LevelValue2 = LevelValue2;
                ctrl.Orientation = Orientation;
                ctrl.MinValue = MinValue;
                ctrl.MaxValue = MaxValue;
                ctrl.Fill = Fill;
                ctrl.Stroke = Stroke;
                return ctrl;
            }
            #endregion Clone

            #region Tag
            /// <summary>
            /// A null or empty name returns null. The type test is also false for a null Canvas, so
            /// a shape without a canvas resolves no tags and LevelTag stays null.
            /// </summary>
            private Core.Tag GetTag(string name)
            {
                if (string.IsNullOrEmpty(name))
                    return null;

                if (!(this.Canvas is ISProjectCanvas)) return null;

                return ((ISProjectCanvas)this.Canvas).Project.GetTag(name);
            }
            /// <summary>
            /// Follows the same rules as GetTag: an empty name or a canvas that is not a project
            /// canvas gives null.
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
            /// The base version throws, so a derived class must override it before anything calls
            /// it.
            /// </summary>
            protected virtual ISScreen GetScreen(string name)
            {
                throw new Exception("Override me!");
            }
            #endregion Navigation

            #region Serialize & Deserialize
            /// <summary>
            /// The base version throws, so a derived class must override it before the level is
            /// written out.
            /// </summary>
            public virtual void Serialize(StringBuilder sb)
            {
                throw new Exception("Override me!");
            }
            /// <summary>
            /// Every attribute is optional, and a missing one leaves the current value in place.
            /// Values that are not numeric throw FormatException, and any attributes after the
            /// failing one are not read.
            /// </summary>
            public virtual void Deserialize(XmlNode node)
            {


                // Stays null when Canvas is not an ISProjectCanvas. That null is then passed to
                // the image helper and to each brush deserializer.
                string _tempFolderImagesPath = null;
                if (this.Canvas is ISProjectCanvas)
                    _tempFolderImagesPath = ((ISProjectCanvas)this.Canvas).Project.TempFolderImagesPath;


                XmlNode attribute;
                // Invariant-culture parsing reads "30.5" as 30.5 on any system locale. Width and
                // Height feed DefiningGeometry directly.
                attribute = node.Attributes.GetNamedItem("Width");
                if (attribute != null)
                    Width = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
                attribute = node.Attributes.GetNamedItem("Height");
                if (attribute != null)
                    this.Height = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
                attribute = node.Attributes.GetNamedItem("X");
                if (attribute != null)
                    X = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
                attribute = node.Attributes.GetNamedItem("Y");
                if (attribute != null)
                    Y = double.Parse(attribute.Value, CultureInfo.InvariantCulture);

                attribute = node.Attributes.GetNamedItem("ShapeName");
                if (attribute != null)
                    ShapeName = attribute.Value.ChangeSpecialCharacters(false);
                // The tag is resolved by name through the canvas's project. Without a project
                // canvas, LevelTag becomes null even when the attribute is present.
                attribute = node.Attributes.GetNamedItem("LevelTag");
                if (attribute != null)
                    LevelTag = GetTag(attribute.Value);

                // The helper runs on the node before the attribute is read, so LevelFill1 is taken
                // from whatever the node holds afterwards. The same order applies to LevelFill2,
                // Fill and Stroke.
                CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "LevelFill1", _tempFolderImagesPath);
                attribute = node.Attributes.GetNamedItem("LevelFill1");
                // The current brush, Transparent on a new instance, is passed to the Deserialize
                // extension together with the image folder, and the result replaces it.
                if (attribute != null)
                    LevelFill1 = LevelFill1.Deserialize(attribute.Value, _tempFolderImagesPath);

                CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "LevelFill2", _tempFolderImagesPath);
                attribute = node.Attributes.GetNamedItem("LevelFill2");
                if (attribute != null)
                    LevelFill2 = LevelFill2.Deserialize(attribute.Value, _tempFolderImagesPath);
                attribute = node.Attributes.GetNamedItem("LevelValue1");
                if (attribute != null)
                    LevelValue1 = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
                attribute = node.Attributes.GetNamedItem("LevelValue2");
                if (attribute != null)
                    LevelValue2 = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
                attribute = node.Attributes.GetNamedItem("Orientation");
                if (attribute != null)
                {
                    // The comparison ignores case: "Horizontal" and "HORIZONTAL" both give
                    // Horizontal. Any other value, such as "vertical" or "diag", gives Vertical.
                    if (attribute.Value.Equals("horizontal", StringComparison.InvariantCultureIgnoreCase))
                        Orientation = Orientation.Horizontal;
                    else
                        Orientation = Orientation.Vertical;
                }
                // MinValue and MaxValue are read separately, and their order is not checked. A
                // node with MinValue 10 and MaxValue 5 is accepted as given.
                attribute = node.Attributes.GetNamedItem("MinValue");
                if (attribute != null)
                    MinValue = double.Parse(attribute.Value, CultureInfo.InvariantCulture);
                attribute = node.Attributes.GetNamedItem("MaxValue");
                if (attribute != null)
                    MaxValue = double.Parse(attribute.Value, CultureInfo.InvariantCulture);

                // Fill and Stroke are read last. The constructor's Blue and Black are the brushes
                // handed to the Deserialize extension when these attributes exist.
                CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Fill", _tempFolderImagesPath);
                attribute = node.Attributes.GetNamedItem("Fill");
                if (attribute != null)
                    Fill = Fill.Deserialize(attribute.Value, _tempFolderImagesPath);

                CanvasDeserializeHelper.SaveAndRenameImg2Folder(node, "Stroke", _tempFolderImagesPath);
                attribute = node.Attributes.GetNamedItem("Stroke");
                if (attribute != null)
                    Stroke = Stroke.Deserialize(attribute.Value, _tempFolderImagesPath);
            }
            #endregion Serialize & Deserialize

            /// <summary>
            /// Returns a new list of 16 names on each call. Deserialize reads an attribute under
            /// each of these names except ControlType.
            /// </summary>
            public List<string> Properties
            {
                get
                {
                    return new List<string>
                {
                    "ControlType","ShapeName","X","Y","Width","Height","Fill","Stroke",
                    "LevelTag","LevelValue1","LevelFill1","LevelValue2","LevelFill2","Orientation","MinValue","MaxValue"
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
            /// Null or empty data keeps the previous Data, so an empty string never clears it.
            /// </summary>
            public void UpdateDataItem(string data)
            {
                if (DataItem == null) return;

                if (!string.IsNullOrEmpty(data))
                    DataItem.Data = data;
            }

        }
        #endregion ISCanvasLevel class
    }
