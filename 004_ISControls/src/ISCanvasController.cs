/*
 * A WPF canvas shape that draws a controller symbol: a square and a circle split by a horizontal
 * line, with a header label in the top half and a footer label in the bottom half. The Viewbox
 * scales this to the element's Width and Height. Header, Footer, Fill and Stroke are dependency
 * properties that the inner shapes and labels bind to, so setting them on the element restyles the
 * drawing. X and Y move the element on its canvas through change callbacks. Two faceplate objects
 * are made in the constructor, and their content strings flow one-way into FacePlateData and
 * CustomFacePlateData. Clone copies the visual and tag settings into a new instance, and
 * Deserialize reads XML attributes plus the first two child nodes, which go to the faceplates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Media;
using IS.Core;
using System.Xml;
using IS.Helper;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Media.Effects;
using System.Globalization;

namespace IS.Controls
{
    /// <summary>
    /// The drawing is a fixed 100 by 100 grid inside a Viewbox, so any Width and Height resize it
    /// without recomputing shape coordinates.
    /// </summary>
    [ToolTip("Controller")]
    [ImageSource("pack://application:,,,/IS.Controls;Component/ISProjectCanvas/Controls/Images/AOT_Canvas_FIC.png")]
    [Order(32)]
    public class ISCanvasController : Viewbox, IISSerializable, IISCanvasControl, IISCanvasShape, IDisposable, IISCanvasDataItem
    {

        /// <summary>
        /// Starts non-null so UpdateDataItem works on a new instance. It stays that way unless the
        /// DataItem setter assigns null.
        /// </summary>
        CanvasDataItem _dataItem = new CanvasDataItem();

        /// <summary>
        /// The faceplates are created before the bindings that read through them, so the binding
        /// paths resolve as soon as they are set.
        /// </summary>
        public ISCanvasController()
        {
            // Each instance gets a fresh Guid here. Clone does not copy ID, so a clone keeps its
            // own.
            this.ID = Guid.NewGuid();
            // The metadata default is 0, so setting 100 is a change and OnXChanged fires, placing
            // the element at Left 100 on its canvas. The same happens for Y and Top.
            X = 100;
            Y = 100;
            Width = 100;
            Height = 100;
            this.HysysTag = null;
            Header = "FIC";
            Footer = "Name";
            // Both factory methods are virtual, so a derived override runs here, before the
            // derived class's own constructor body.
            FacePlate = CreateFacePlateInstance();
            CustomFacePlate = CreateCustomFacePlateInstance();

            // FacePlateData follows the faceplate's FacePlateControllerContent. FacePlate is a
            // dependency property, so assigning a new faceplate later (as Clone does) makes the
            // binding read from the new one. Setting FacePlateData directly replaces this binding.
            Binding facePlateDataBinding = new Binding()
            {
                Source = this,
                Path = new PropertyPath("FacePlate.FacePlateControllerContent"),
                Mode = BindingMode.OneWay
            };
            BindingOperations.SetBinding(this, FacePlateDataProperty, facePlateDataBinding);


            Binding customFacePlateDataBinding = new Binding()
            {
                Source = this,
                Path = new PropertyPath("CustomFacePlate.FacePlateContent"),
                Mode = BindingMode.OneWay
            };
            BindingOperations.SetBinding(this, CustomFacePlateDataProperty, customFacePlateDataBinding);

            // Fill stretches the grid non-uniformly. For example, Width 200 and Height 100 draws
            // the circle as an ellipse twice as wide as it is tall.
            this.Stretch = System.Windows.Media.Stretch.Fill;

            #region CreateVisual

            _Rectangle = new Rectangle()
            {
                Width = 100,
                Height = 100,
            };

            _Ellipse = new Ellipse()
            {
                Width = 100,
                Height = 100,
            };

            // Runs across the full width at y = 50, the boundary between the two equal grid rows
            // below.
            _Line = new Line()
            {
                X1 = 0,
                Y1 = 50,
                X2 = 100,
                Y2 = 50
            };


            _LabelHeader = new Label()
            {
                Background = Brushes.Transparent,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                FontSize = 25
            };
            // Two-way, so a change to the label content is written back to Header. This is also
            // the source of the text the label shows.
            _LabelHeader.SetBinding(Label.ContentProperty, new Binding()
            {
                Path = new PropertyPath("Header"),
                Source = this,
                Mode = BindingMode.TwoWay
            });
            _LabelFooter = new Label()
            {
                Background = Brushes.Transparent,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 25
            };
            _LabelFooter.SetBinding(Label.ContentProperty, new Binding()
            {
                Path = new PropertyPath("Footer"),
                Source = this,
                Mode = BindingMode.TwoWay
            });


            // Only the rectangle takes Fill. The ellipse has no fill, so the square's fill shows
            // through the circle.
            _Rectangle.SetBinding(System.Windows.Shapes.Shape.FillProperty, new Binding()
            {
                Path = new PropertyPath("Fill"),
                Source = this,
                Mode = BindingMode.TwoWay
            });
            _Rectangle.SetBinding(System.Windows.Shapes.Shape.StrokeProperty, new Binding()
            {
                Path = new PropertyPath("Stroke"),
                Source = this,
                Mode = BindingMode.TwoWay
            });
            _Ellipse.SetBinding(System.Windows.Shapes.Shape.StrokeProperty, new Binding()
            {
                Path = new PropertyPath("Stroke"),
                Source = this,
                Mode = BindingMode.TwoWay
            });
            _Line.SetBinding(System.Windows.Shapes.Shape.StrokeProperty, new Binding()
            {
                Path = new PropertyPath("Stroke"),
                Source = this,
                Mode = BindingMode.TwoWay
            });

            // Label text uses Stroke, so the text color always matches the outline color.
            _LabelHeader.SetBinding(Label.ForegroundProperty, new Binding()
            {
                Path = new PropertyPath("Stroke"),
                Source = this,
                Mode = BindingMode.TwoWay
            });
            _LabelFooter.SetBinding(Label.ForegroundProperty, new Binding()
            {
                Path = new PropertyPath("Stroke"),
                Source = this,
                Mode = BindingMode.TwoWay
            });


            // Two equal star rows give the header and footer one half each, matching the divider
            // line at mid-height.
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Star) });

            // Children are added back to front: rectangle, ellipse, line, then labels. The labels
            // therefore draw on top of the shapes.
            grid.Children.Add(_Rectangle);
            Grid.SetRowSpan(_Rectangle, 2);

            grid.Children.Add(_Ellipse);
            Grid.SetRowSpan(_Ellipse, 2);

            grid.Children.Add(_Line);
            Grid.SetRowSpan(_Line, 2);

            grid.Children.Add(_LabelHeader);
            Grid.SetRow(_LabelHeader, 0);

            grid.Children.Add(_LabelFooter);
            Grid.SetRow(_LabelFooter, 1);
            this.Child = grid;
            #endregion
        }

        public Project Proyecto { get; set; }

        #region Visual Property
        private System.Windows.Shapes.Rectangle _Rectangle { get; set; }
        private System.Windows.Shapes.Ellipse _Ellipse { get; set; }
        private System.Windows.Shapes.Line _Line { get; set; }

        private System.Windows.Controls.Label _LabelHeader { get; set; }
        private System.Windows.Controls.Label _LabelFooter { get; set; }
        #endregion
        #region Shape
        /// <summary>
        /// The default is Guid.Empty, but the constructor always assigns a new Guid.
        /// </summary>
        public static readonly DependencyProperty IDProperty = DependencyProperty.Register("ID", typeof(Guid), typeof(ISCanvasController), new UIPropertyMetadata(Guid.Empty));
        public Guid ID
        {
            get { return (Guid)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }


        /// <summary>
        /// The field is internal, but the X wrapper is public. The callback runs only when the
        /// value actually changes.
        /// </summary>
        internal static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(ISCanvasController), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnXChanged)));
        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }
        static void OnXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ISCanvasController).OnXChange(e);
        }
        /// <summary>
        /// Uses the current X rather than e.NewValue. Inside the callback these are the same value.
        /// </summary>
        internal void OnXChange(DependencyPropertyChangedEventArgs e)
        {
            ISCanvas.SetLeft(this, X);
        }

        /// <summary>
        /// Mirrors X: the change callback calls ISCanvas.SetTop.
        /// </summary>
        internal static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(ISCanvasController), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnYChanged)));
        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }
        static void OnYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ISCanvasController).OnYChange(e);
        }
        internal void OnYChange(DependencyPropertyChangedEventArgs e)
        {
            ISCanvas.SetTop(this, Y);
        }

        /// <summary>
        /// New instances paint with a WhiteSmoke fill and a Black stroke until these are changed.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(ISCanvasController), new UIPropertyMetadata(Brushes.WhiteSmoke));
        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(ISCanvasController), new UIPropertyMetadata(Brushes.Black));
        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(ISCanvasController), new UIPropertyMetadata(null));
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }


        public static readonly DependencyProperty FooterProperty = DependencyProperty.Register("Footer", typeof(string), typeof(ISCanvasController), new UIPropertyMetadata(null));
        public string Footer
        {
            get { return (string)GetValue(FooterProperty); }
            set { SetValue(FooterProperty, value); }
        }

        /// <summary>
        /// Holds the resolved tag object. Deserialize finds it by name through GetTag.
        /// </summary>
        public static readonly DependencyProperty HysysTagProperty = DependencyProperty.Register("HysysTag", typeof(Tag), typeof(ISCanvasController), new UIPropertyMetadata(null));
        [IsCompulsory]
        public Tag HysysTag
        {
            get { return (Tag)GetValue(HysysTagProperty); }
            set { SetValue(HysysTagProperty, value); }
        }

        /// <summary>
        /// The faceplate is constructed with a reference to its owning controller (see
        /// CreateFacePlateInstance).
        /// </summary>
        public static readonly DependencyProperty FacePlateProperty = DependencyProperty.Register("FacePlate", typeof(FacePlate_Controller), typeof(ISCanvasController), new UIPropertyMetadata(null));
        public FacePlate_Controller FacePlate
        {
            get { return (FacePlate_Controller)GetValue(FacePlateProperty); }
            set { SetValue(FacePlateProperty, value); }
        }

        /// <summary>
        /// Only filled by the one-way binding set up in the constructor.
        /// </summary>
        public static readonly DependencyProperty FacePlateDataProperty = DependencyProperty.Register("FacePlateData", typeof(string), typeof(ISCanvasController), new System.Windows.PropertyMetadata(null));
        public string FacePlateData
        {
            get { return (string)GetValue(FacePlateDataProperty); }
            set { SetValue(FacePlateDataProperty, value); }
        }

        public static readonly DependencyProperty CustomFacePlateProperty = DependencyProperty.Register("CustomFacePlate", typeof(FacePlate_Custom), typeof(ISCanvasController), new UIPropertyMetadata(null));
        public FacePlate_Custom CustomFacePlate
        {
            get { return (FacePlate_Custom)GetValue(CustomFacePlateProperty); }
            set { SetValue(CustomFacePlateProperty, value); }
        }

        public static readonly DependencyProperty CustomFacePlateDataProperty = DependencyProperty.Register("CustomFacePlateData", typeof(string), typeof(ISCanvasController), new System.Windows.PropertyMetadata(null));
        public string CustomFacePlateData
        {
            get { return (string)GetValue(CustomFacePlateDataProperty); }
            set { SetValue(CustomFacePlateDataProperty, value); }
        }

        /// <summary>
        /// Owning canvas. GetTag and Deserialize reach the project only when this is an
        /// ISProjectCanvas.
        /// </summary>
        public static readonly DependencyProperty CanvasProperty = DependencyProperty.Register("Canvas", typeof(ISCanvas), typeof(ISCanvasController), new UIPropertyMetadata(null));
        public ISCanvas Canvas
        {
            get { return (ISCanvas)GetValue(CanvasProperty); }
            set { SetValue(CanvasProperty, value); }
        }

        #region Configuration Edition

        internal static readonly DependencyProperty ShapeNameProperty = DependencyProperty.Register("ShapeName", typeof(string), typeof(ISCanvasController), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnShapeNameChanged)));
        public string ShapeName
        {
            get { return (string)GetValue(ShapeNameProperty); }
            set { SetValue(ShapeNameProperty, value); }
        }

        static void OnShapeNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ISCanvasController).OnShapeNameChange(e);
        }

        internal void OnShapeNameChange(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// A constant prefix. It is the same for every instance.
        /// </summary>
        public string PrefixShapeName
        {
            get { return "co"; }
        }




        public static readonly DependencyProperty FacePlateBackgroundProperty = DependencyProperty.Register("FacePlateBackground", typeof(Brush), typeof(ISCanvasController), new UIPropertyMetadata(Brushes.Transparent));
        public Brush FacePlateBackground
        {
            get { return (Brush)GetValue(FacePlateBackgroundProperty); }
            set { SetValue(FacePlateBackgroundProperty, value); }
        }
        public static readonly DependencyProperty ControllerDescriptionProperty = DependencyProperty.Register("ControllerDescription", typeof(string), typeof(ISCanvasController), new UIPropertyMetadata(null));
        public string ControllerDescription
        {
            get { return (string)GetValue(ControllerDescriptionProperty); }
            set { SetValue(ControllerDescriptionProperty, value); }
        }
        /// <summary>
        /// Defaults to "Controller" and is listed first in Properties.
        /// </summary>
        internal static readonly DependencyProperty ControlTypeProperty = DependencyProperty.Register("ControlType", typeof(string), typeof(ISCanvasController), new UIPropertyMetadata("Controller"));
        public string ControlType
        {
            get { return (string)GetValue(ControlTypeProperty); }
            set { SetValue(ControlTypeProperty, value); }
        }
        #endregion
        #endregion

        #region Method
        /// <summary>
        /// Derived controllers override these factories to supply their own faceplate types. The
        /// base versions pass this controller as the owner.
        /// </summary>
        protected virtual FacePlate_Controller CreateFacePlateInstance()
        {
            return new FacePlate_Controller(this);
        }
        protected virtual FacePlate_Custom CreateCustomFacePlateInstance()
        {
            return new FacePlate_Custom(this);
        }
        /// <summary>
        /// Clone calls this, so a derived class that overrides it gets clones of its own type.
        /// </summary>
        protected virtual ISCanvasController CreateInstance()
        {
            return new ISCanvasController();
        }
        /// <summary>
        /// Fill, Stroke, FrameworkElement.Tag and HysysTag are assigned by reference, so the clone
        /// shares those objects. The faceplates are cloned with the new controller as owner,
        /// replacing the ones its constructor made. The constructor's faceplate bindings then
        /// follow the new faceplates.
        /// </summary>
        public UIElement Clone()
        {
            ISCanvasController clone = CreateInstance();

            clone.X = this.X;
            clone.Y = this.Y;
            clone.Canvas = this.Canvas;
            clone.Width = this.Width;
            clone.Height = this.Height;
            clone.Stroke = this.Stroke;
            clone.Fill = this.Fill;
            clone.Header = this.Header;
            clone.Footer = this.Footer;
            clone.Tag = this.Tag;
            clone.HysysTag = this.HysysTag;
            clone.ControllerDescription = this.ControllerDescription;
            clone.FacePlate = this.FacePlate.Clone(clone);
            clone.CustomFacePlate = this.CustomFacePlate.Clone(clone);
            return clone;
        }
        /// <summary>
        /// Same as Clone() except for the canvas. A non-null canvas becomes the clone's owner, and
        /// null falls back to this controller's canvas.
        /// </summary>
        public UIElement Clone(ISCanvas canvas)
        {
            ISCanvasController clone = CreateInstance();

            clone.X = this.X;
            clone.Y = this.Y;
            if (canvas != null)
            {
                clone.Canvas = canvas;
            }
            else
            {
                clone.Canvas = this.Canvas;
            }
            clone.Width = this.Width;
            clone.Height = this.Height;
            clone.Stroke = this.Stroke;
            clone.Fill = this.Fill;
            clone.Header = this.Header;
            clone.Footer = this.Footer;
            clone.Tag = this.Tag;
            clone.HysysTag = this.HysysTag;
            clone.ControllerDescription = this.ControllerDescription;
            clone.FacePlate = this.FacePlate.Clone(clone);
            clone.CustomFacePlate = this.CustomFacePlate.Clone(clone);
            return clone;
        }



        /// <summary>
        /// Returns null for an empty name or when the canvas is not a project canvas. Otherwise it
        /// returns whatever Project.GetTag returns for the name.
        /// </summary>
        private Tag GetTag(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!(this.Canvas is ISProjectCanvas)) return null;
            return (this.Canvas as ISProjectCanvas).Project.GetTag(name);
        }

        private Curve GetCurve(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!(this.Canvas is ISProjectCanvas)) return null;
            return (this.Canvas as ISProjectCanvas).Project.GetCurve(name);
        }

        /// <summary>
        /// The base version always throws, so a derived class must override it before anything
        /// calls it.
        /// </summary>
        protected virtual ISScreen GetScreen(string name)
        {
            throw new Exception("Override me!");
        }

        /// <summary>
        /// With the constructor defaults, Header "FIC" and Footer "Name", this returns "FIC-Name".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}-{1}", this.Header, this.Footer);
        }

        /// <summary>
        /// The base version always throws, so serialization works only in derived classes that
        /// override it.
        /// </summary>
        public virtual void Serialize(StringBuilder sb)
        {
            throw new Exception("Override me!");
        }

        /// <summary>
        /// Canvas should be set before calling. Otherwise the image folder passed to the brush
        /// readers is null, and a Tag attribute resolves to a null HysysTag. Each attribute is
        /// optional, and a missing one leaves the current value unchanged.
        /// </summary>
        public virtual void Deserialize(XmlNode node)
        {
            string temp = null;
            if (this.Canvas is ISProjectCanvas)
            {
                temp = (this.Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
            }
            XmlNode goDeserialize = node.Attributes.GetNamedItem("Width");
            if (goDeserialize != null)
            {
                // Invariant culture makes "12.5" read as 12.5 on any system locale. A value that
                // is not a number throws FormatException and skips all later attributes.
                this.Width = Double.Parse(goDeserialize.Value, CultureInfo.InvariantCulture);
            }

            goDeserialize = node.Attributes.GetNamedItem("Height");
            if (goDeserialize != null)
            {
                this.Height = Double.Parse(goDeserialize.Value, CultureInfo.InvariantCulture);
            }

            goDeserialize = node.Attributes.GetNamedItem("X");
            if (goDeserialize != null)
            {
                // Assigning X (and Y below) also moves the element through the change callbacks.
                this.X = Double.Parse(goDeserialize.Value, CultureInfo.InvariantCulture);
            }
            goDeserialize = node.Attributes.GetNamedItem("Y");
            if (goDeserialize != null)
            {
                this.Y = Double.Parse(goDeserialize.Value, CultureInfo.InvariantCulture);
            }
            goDeserialize = node.Attributes.GetNamedItem("ShapeName");
            if (goDeserialize != null)
            {
                // ShapeName, Header and Footer go through Injection.ChangeSpecialCharacters, but
                // ControllerDescription is assigned raw.
                this.ShapeName = Injection.ChangeSpecialCharacters(goDeserialize.Value, false);
            }
            goDeserialize = node.Attributes.GetNamedItem("Fill");
            if (goDeserialize != null)
            {
                // Injection.Deserialize receives the current brush and the project's temporary
                // image folder along with the attribute text.
                this.Fill = Injection.Deserialize(this.Fill, goDeserialize.Value, temp);
            }
            goDeserialize = node.Attributes.GetNamedItem("Stroke");
            if (goDeserialize != null)
            {
                this.Stroke = Injection.Deserialize(this.Stroke, goDeserialize.Value, temp);
            }
            goDeserialize = node.Attributes.GetNamedItem("Header");
            if (goDeserialize != null)
            {
                this.Header = Injection.ChangeSpecialCharacters(goDeserialize.Value, false);
            }
            goDeserialize = node.Attributes.GetNamedItem("Footer");
            if (goDeserialize != null)
            {
                this.Footer = Injection.ChangeSpecialCharacters(goDeserialize.Value, false);
            }

            goDeserialize = node.Attributes.GetNamedItem("Tag");
            if (goDeserialize != null)
            {
                // The "Tag" attribute sets HysysTag, not FrameworkElement.Tag. A name that does
                // not resolve leaves HysysTag null, replacing any previous tag.
                this.HysysTag = GetTag(goDeserialize.Value);
            }

            goDeserialize = node.Attributes.GetNamedItem("FacePlateBackground");
            if (goDeserialize != null)
            {
                this.FacePlateBackground = Injection.Deserialize(this.FacePlateBackground, goDeserialize.Value, temp);
            }
            goDeserialize = node.Attributes.GetNamedItem("ControllerDescription");
            if (goDeserialize != null)
            {
                this.ControllerDescription = goDeserialize.Value;
            }
            // Child nodes are matched by position: the first goes to FacePlate and the second to
            // CustomFacePlate. With only one child, CustomFacePlate keeps its current state.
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
        /// A new list is built on every read, so a caller may change the returned list without
        /// affecting later reads. Each entry names a property of this class.
        /// </summary>
        public List<string> Properties
        {
            get
            {
                return new List<string> {
                    "ControlType",
                    "ShapeName",
                    "X",
                    "Y",
                    "Width",
                    "Height",
                    "Header",
                    "Footer",
                    "HysysTag",
                    "Stroke",
                    "Fill",
                    "FacePlate",
                    "FacePlateBackground",
                    "CustomFacePlate",
                    "ControllerDescription"
        };
            }
        }

        /// <summary>
        /// Read-only alias that returns the same object as Canvas.
        /// </summary>
        public ISCanvas __Canvas
        {
            get { return this.Canvas; }
        }

        #endregion


        public virtual void Dispose()
        {

        }

        /// <summary>
        /// The setter accepts null, after which UpdateDataItem silently does nothing.
        /// </summary>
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
        /// Null or empty data is ignored and the previous Data is kept. For example,
        /// UpdateDataItem("") after UpdateDataItem("a") leaves Data as "a".
        /// </summary>
        public void UpdateDataItem(String data)
        {
            if (DataItem == null)
                return;
            if (!String.IsNullOrEmpty(data))
            {
                DataItem.Data = data;

            }
        }
    }

    
}
