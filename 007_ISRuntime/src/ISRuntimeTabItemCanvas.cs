/*
 * A runtime tab that shows one screen as a canvas of shapes, inside a centred, bordered,
 * scrollable frame, and that saves itself to and loads itself from a Window XML element. Loading
 * has two stages. Deserialize(node, render) reads the window attributes and builds the shapes at
 * once only for the main window; other windows keep the child nodes and build them on first
 * selection through Deserialize(). With render false only the node is stored, and nothing is built
 * until ReDeserialize runs, for example when the tab opens in its own window. Each shape is
 * created by type name and linked to the canvas, the screens list and the communication's
 * variables and alarms.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using IS.Communication;
using IS.Controls;
using IS.Core;
using IS.Helper;
using AspenTech.AspenOperatorTraining.Localization;
using SelectionChangedEventHandler = IS.Controls.SelectionChangedEventHandler;
using SelectionChangedEventArgs = IS.Controls.SelectionChangedEventArgs;

namespace IS.Runtime
{
    public class ISRuntimeTabItemCanvas : ISRuntimeTabItemBase, IISCanvasControl
    {
        /// <summary>
        /// These two are added to WindowHeight and WindowWidth when the tab opens in its own
        /// window; with the 800 x 600 defaults, the window becomes 835 x 660.
        /// </summary>
        private const double _ExtraHeight = 60;
        private const double _ExtraWidth = 35;
        /// <summary>
        /// Time of the last canvas selection change; TabItem_Canvas_MouseDown compares against it
        /// so a click that just selected a shape does not also select the tab.
        /// </summary>
        DateTime _lastTimeShapeChanged = DateTime.Now;
        public ISRuntimeTabItemCanvas(Project project, CommunicationBase communication)
            : base(project, communication)
        {
            // Init runs after the base constructor has set Project, which the new ISRuntimeCanvas
            // is given.
            this.Init();
            SetValue(AOTHelpProvider.HelpIdProperty, "22");
        }

        /// <summary>
        /// Set once shapes have been built from XML; Deserialize() checks it so the stored nodes
        /// are not built a second time.
        /// </summary>
        public bool IsDeserialized { get; set; }

        #region SelectionChanged

        public event SelectionChangedEventHandler SelectionChanged;
        /// <summary>
        /// Canvas selection changes and clicks on the tab itself both reach subscribers through
        /// here; with no subscriber, nothing happens.
        /// </summary>
        private void NotifySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(sender, e);
            }
        }
        #endregion

        #region Variables

        /// <summary>
        /// The drawing surface holding the runtime shapes; its size follows WindowWidth and
        /// WindowHeight, and Dispose sets it to null.
        /// </summary>
        public ISRuntimeCanvas _Canvas { get; set; }
        private ScrollViewer _ScrollViewer { get; set; }

        /// <summary>
        /// Init gives a fresh GUID; on load it is replaced by the ID attribute, and Serialize
        /// writes it back.
        /// </summary>
        public Guid ID { get; set; }

        public Brush CanvasBackground
        {
            get { return (Brush)GetValue(CanvasBackgroundProperty); }
            set { SetValue(CanvasBackgroundProperty, value); }
        }

        public static readonly DependencyProperty CanvasBackgroundProperty =
            DependencyProperty.Register("CanvasBackground", typeof(Brush), typeof(ISRuntimeTabItemCanvas), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.White, FrameworkPropertyMetadataOptions.None, OnCanvasBackgroundChanged));

        private static void OnCanvasBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ISRuntimeTabItemCanvas sender = d as ISRuntimeTabItemCanvas;
            sender.OnCanvasBackgroundChange(e);
        }
        internal void OnCanvasBackgroundChange(DependencyPropertyChangedEventArgs e)
        {

        }


        public bool MenuEnabled
        {
            get { return (bool)GetValue(MenuEnabledProperty); }
            set { SetValue(MenuEnabledProperty, value); }
        }

        public static readonly DependencyProperty MenuEnabledProperty =
            DependencyProperty.Register("MenuEnabled", typeof(bool), typeof(ISRuntimeTabItemCanvas), new UIPropertyMetadata(true));

        public bool TraceWindow
        {
            get { return (bool)GetValue(TraceWindowProperty); }
            set { SetValue(TraceWindowProperty, value); }
        }

        public static readonly DependencyProperty TraceWindowProperty =
            DependencyProperty.Register("TraceWindow", typeof(bool), typeof(ISRuntimeTabItemCanvas), new UIPropertyMetadata(true));

        /// <summary>
        /// WindowWidth and WindowHeight default to 800 and 600. They drive the canvas size one way
        /// and, plus the extra margins, the size of a detached window.
        /// </summary>
        public double WindowWidth
        {
            get { return (double)GetValue(WindowWidthProperty); }
            set { SetValue(WindowWidthProperty, value); }
        }

        public static readonly DependencyProperty WindowWidthProperty =
            DependencyProperty.Register("WindowWidth", typeof(double), typeof(ISRuntimeTabItemCanvas), new UIPropertyMetadata(800.0));

        public double WindowHeight
        {
            get { return (double)GetValue(WindowHeightProperty); }
            set { SetValue(WindowHeightProperty, value); }
        }

        public static readonly DependencyProperty WindowHeightProperty =
            DependencyProperty.Register("WindowHeight", typeof(double), typeof(ISRuntimeTabItemCanvas), new UIPropertyMetadata(600.0));


        /// <summary>
        /// True makes Deserialize(node) build the shapes immediately; false leaves them until the
        /// tab is first selected.
        /// </summary>
        public bool MainWindow
        {
            get { return (bool)GetValue(MainWindowProperty); }
            set { SetValue(MainWindowProperty, value); }
        }

        public static readonly DependencyProperty MainWindowProperty =
            DependencyProperty.Register("MainWindow", typeof(bool), typeof(ISRuntimeTabItemCanvas), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnMainWindowChanged));

        private static void OnMainWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Bound two way in Init to the Screens of the nearest ISRuntimeTab ancestor, so it stays
        /// null until the tab sits under one. It is handed to the canvas before each shape is
        /// built.
        /// </summary>
        public ObservableCollection<ISScreen> Screens
        {
            get { return (ObservableCollection<ISScreen>)GetValue(ScreensProperty); }
            set { SetValue(ScreensProperty, value); }
        }

        public static readonly DependencyProperty ScreensProperty =
            DependencyProperty.Register("Screens", typeof(ObservableCollection<ISScreen>), typeof(ISRuntimeTabItemCanvas), new UIPropertyMetadata(null));

        public bool VisibleWindow
        {
            get { return (bool)GetValue(VisibleWindowProperty); }
            set { SetValue(VisibleWindowProperty, value); }
        }

        public static readonly DependencyProperty VisibleWindowProperty =
            DependencyProperty.Register("VisibleWindow", typeof(bool), typeof(ISRuntimeTabItemCanvas), new UIPropertyMetadata(true));

        #endregion

        #region Functions

        private void Init()
        {
            ID = System.Guid.NewGuid();
            this.Header = AOTResource.MODULE_EDITOR_CANVAS_TITLE;

            // The scroll viewer is not focusable, so it does not take keyboard focus itself;
            // OnGotFocus sends focus to the canvas.
            _ScrollViewer = new ScrollViewer() { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Focusable = false };


            SetBinding(ISRuntimeTabItemCanvas.ScreensProperty, new Binding()
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ISRuntimeTab) },
                Path = new PropertyPath("Screens", new object[0]),
                Mode = BindingMode.TwoWay
            });

            // Dragging and resizing are switched off, so shapes stay where their XML placed them.
            _Canvas = new ISRuntimeCanvas(this.Project) { SizeWidthToContent = true, AllowDragging = false, AllowResizing = false, Background = System.Windows.Media.Brushes.White };
            // Two way, so CanvasBackground and the canvas's own Background stay in step; the bound
            // value (White by default) replaces the White set just above.
            _Canvas.SetBinding(Canvas.BackgroundProperty, new Binding() { Path = new PropertyPath("CanvasBackground", new object[0]), Source = this, Mode = BindingMode.TwoWay });
            _Canvas.SelectionChanged += new SelectionChangedEventHandler(Canvas_SelectionChanged);
            this.MouseDown += new MouseButtonEventHandler(TabItem_Canvas_MouseDown);

            _Canvas.MinWidth = 100.0;
            _Canvas.MinHeight = 100.0;

            // One way: changing WindowWidth or WindowHeight resizes the canvas, never the reverse,
            // and the minimums above keep it at least 100 in layout.
            _Canvas.SetBinding(Canvas.WidthProperty, new Binding() { Path = new PropertyPath("WindowWidth", new object[0]), Source = this, Mode = BindingMode.OneWay });
            _Canvas.SetBinding(Canvas.HeightProperty, new Binding() { Path = new PropertyPath("WindowHeight", new object[0]), Source = this, Mode = BindingMode.OneWay });

            // The layout is ScrollViewer, then Border, then canvas. The border centres the
            // fixed-size canvas, and scroll bars appear only when the tab is smaller than it.
            Border border = new Border() { BorderThickness = new Thickness(2), BorderBrush = Brushes.Black, CornerRadius = new CornerRadius(5), HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

            border.Child = this._Canvas;
            _ScrollViewer.Content = border;
            this.Content = _ScrollViewer;
        }

        /// <summary>
        /// Clears the canvas's current selection.
        /// </summary>
        public void Reset()
        {
            this._Canvas.CurrentSelectedShape = null;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template part may be absent, so the click handler is attached only when it is
            // found.
            Button PART_Close = this.Template.FindName("PART_Close", this) as Button;
            if (PART_Close != null)
            {
                PART_Close.Click += new RoutedEventHandler(Close_Click);
            }
        }

        #region Routed Events Overrides
        /// <summary>
        /// Selecting the tab builds any shapes still held back; a non-main window gets them here on
        /// first selection. Once IsDeserialized is set, or while no child nodes are stored, the
        /// call does nothing.
        /// </summary>
        protected override void OnSelected(RoutedEventArgs e)
        {
            Deserialize();

            base.OnSelected(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            // Focus passes straight on to the canvas.
            _Canvas.Focus();

        }

        /// <summary>
        /// When loading was deferred (render false), opening the tab in its own window runs the
        /// full load first, then sizes the window from the loaded width and height.
        /// </summary>
        protected override void OnNewWindow(ISTabExternalWindow window)
        {
            if (!render)
            {
                this.ReDeserialize();
            }

            window.Height = this.WindowHeight + _ExtraHeight;
            window.Width = this.WindowWidth + _ExtraWidth;
        }
        #endregion

        #region Canvas
        void Canvas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stamped before notifying, so a mouse down on the tab that follows within 500 ms is
            // ignored.
            _lastTimeShapeChanged = DateTime.Now;
            NotifySelectionChanged(sender, e);
        }

        /// <summary>
        /// Marks the click handled and, unless a shape selection changed in the last 500 ms,
        /// reports the tab itself as selected. Example: a selection change at 10.000 s and a click
        /// at 10.200 s gives 200 ms, so nothing is sent; a click at 10.800 s gives 800 ms and
        /// selects the tab.
        /// </summary>
        void TabItem_Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            //Si no se ha ejecutado ningún cambio en SelectionChanged en el último momento
            if ((DateTime.Now - _lastTimeShapeChanged).TotalMilliseconds > 500)
            {
                NotifySelectionChanged(sender, new SelectionChangedEventArgs(this));
            }
        }



        #endregion

        #region Close
        void Close_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Writes one Window element: the opening tag with the attributes, then the canvas's
        /// shapes, then the closing tag. Deserialize(node) reads the same attribute names back. The
        /// header is escaped, and the background goes through Injection.Serialize with the
        /// project's temporary image folder.
        /// </summary>
        public void Serialize(StringBuilder sb)
        {
            // Placeholder {4} (ID) comes first in the tag, although it is the fifth argument.
            sb.AppendLine(string.Format("<Window ID=\"{4}\" Header=\"{0}\" Background=\"{1}\" MenuEnabled=\"{2}\" TraceWindow=\"{3}\" WindowWidth=\"{5}\" WindowHeight=\"{6}\" MainWindow=\"{7}\" VisibleWindow=\"{8}\" >",
                    Injection.ChangeSpecialCharacters(Convert.ToString(this.Header), true), Injection.Serialize(this.CanvasBackground, Project.TempFolderImagesPath),
                    this.MenuEnabled, this.TraceWindow, ID, this.WindowWidth, this.WindowHeight, this.MainWindow, this.VisibleWindow));
            _Canvas.Serialize(sb);
            sb.AppendLine("</Window>");
        }

        /// <summary>
        /// Acts only after a deferred load. Deserialize(XMLNode, true) sets render to true, so
        /// later calls do nothing. The parameterless call then builds the shapes when the stored
        /// window is not the main window; for the main window they are already built and
        /// IsDeserialized is set.
        /// </summary>
        public void ReDeserialize()
        {
            if (XMLNode == null)
            {
                return;
            }
            if (!render)//solo en caso de que no se cargara con el parámetro render=true
            {
                Deserialize(XMLNode, true);
                Deserialize();
            }
        }
        /// <summary>
        /// XMLNode holds the node kept for a deferred load, render the flag last passed to
        /// Deserialize(node), and canvasChildNodes the shape nodes kept for the on-demand build.
        /// </summary>
        XmlNode XMLNode;
        bool render;
        XmlNodeList canvasChildNodes;

        /// <summary>
        /// With prender false, only the node is stored. Otherwise each known attribute that is
        /// present is read, and missing ones keep their current value. The child nodes are then
        /// stored, and for the main window the shapes are built. An exception, such as a bool
        /// attribute that is not true or false, is logged and skips the remaining steps.
        /// </summary>
        public void Deserialize(System.Xml.XmlNode node, bool prender = true)
        {
            render = prender;
            if (!render)//solo en caso de que no se cargara con el parámetro render=true
            {
                XMLNode = node;
                return;
            }

            try
            {
                XmlNode attr = node.Attributes.GetNamedItem("ID");
                if (attr != null)
                {
                    this.ID = new Guid(attr.Value);
                }
                attr = node.Attributes.GetNamedItem("Header");
                if (attr != null) { this.Header = attr.Value; }
                attr = node.Attributes.GetNamedItem("Background");
                if (attr != null)
                {
                    this.CanvasBackground = (Brush)Injection.Deserialize(this.CanvasBackground, attr.Value, Project.TempFolderImagesPath);
                }
                attr = node.Attributes.GetNamedItem("MenuEnabled");
                if (attr != null) { this.MenuEnabled = bool.Parse(attr.Value); }
                attr = node.Attributes.GetNamedItem("TraceWindow");
                if (attr != null) { this.TraceWindow = bool.Parse(attr.Value); }

                // Width and height apply only when greater than zero; 0 or a negative value keeps
                // the current size (800 x 600 by default).
                attr = node.Attributes.GetNamedItem("WindowWidth");
                if (attr != null && double.Parse(attr.Value) > 0)
                {
                    this.WindowWidth = double.Parse(attr.Value);
                }
                attr = node.Attributes.GetNamedItem("WindowHeight");
                if (attr != null && double.Parse(attr.Value) > 0)
                {
                    this.WindowHeight = double.Parse(attr.Value);
                }
                attr = node.Attributes.GetNamedItem("MainWindow");
                if (attr != null) { this.MainWindow = bool.Parse(attr.Value); }

                attr = node.Attributes.GetNamedItem("VisibleWindow");
                if (attr != null) { this.VisibleWindow = bool.Parse(attr.Value); }

                // Stored even for the main window; after that build, IsDeserialized makes
                // Deserialize() skip them.
                canvasChildNodes = node.ChildNodes;
                //Si no es la principal, no carga la interfaz. Solo carga cuando se cambia al tab
                if (!this.MainWindow) { return; }

                // Each child node is one shape; a failure in one child is logged, and the loop
                // moves on.
                foreach (XmlNode child in node.ChildNodes)
                {
                    try
                    {
                        string name = child.Name;
                        // Names starting with ISCanvas, in any case, lose their first two letters
                        // and gain ISRuntime, so ISCanvasText becomes ISRuntimeCanvasText. Lookup
                        // tries IS.Runtime.<name>, then IS.Runtime.ISRuntimeCanvas<name>: Text
                        // tries IS.Runtime.Text, then IS.Runtime.ISRuntimeCanvasText. Type.GetType
                        // with such a name searches only this assembly and mscorlib, and names
                        // matching neither are skipped.
                        if (name.ToLower().StartsWith("iscanvas"))
                        {
                            name = string.Format("ISRuntime{0}", name.Substring(2));
                        }
                        Type type = Type.GetType(string.Format("IS.Runtime.{0}", name));
                        if (type == null)
                        {
                            type = Type.GetType(string.Format("IS.Runtime.ISRuntimeCanvas{0}", name));
                            if (type == null) { continue; }
                        }
                        // Every shape type needs a constructor taking the Project. The canvas gets
                        // the tab's screens and the shape gets the canvas before it reads its own
                        // node.
                        IISSerializable sh = Activator.CreateInstance(type, new object[] { _Canvas.Project }) as IISSerializable;
                        _Canvas.Screens = this.Screens;
                        (sh as IISCanvasShape).Canvas = _Canvas;
                        sh.Deserialize(child);

                        // Shapes that take values receive the communication's variable and alarm
                        // collections after their XML has been read.
                        if (sh is IISCanvasShapeSetter) { (sh as IISCanvasShapeSetter).SetVariables(this.Communication.Variables); }
                        if (sh is IISCanvasShapeSetter) { (sh as IISCanvasShapeSetter).SetAlarms(this.Communication.Alarms); }

                        _Canvas.AddChild(sh as UIElement);
                    }
                    catch (Exception ex)
                    {
                        Injection.WriteLine(ex);
                    }
                }
                IsDeserialized = true;


            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// Builds the shapes from the child nodes kept by Deserialize(node), if they have not been
        /// built yet, using the same per-child steps as the main-window build there.
        /// </summary>
        public void Deserialize()
        {

            if (!IsDeserialized && _Canvas != null && canvasChildNodes != null)
            {
                foreach (XmlNode child in canvasChildNodes)
                {
                    try
                    {
                        string name = child.Name;
                        if (name.ToLower().StartsWith("iscanvas"))
                        {
                            name = string.Format("ISRuntime{0}", name.Substring(2));
                        }
                        Type type = Type.GetType(string.Format("IS.Runtime.{0}", name));
                        if (type == null)
                        {
                            type = Type.GetType(string.Format("IS.Runtime.ISRuntimeCanvas{0}", name));
                            if (type == null) { continue; }
                        }
                        IISSerializable sh = Activator.CreateInstance(type, new object[] { _Canvas.Project }) as IISSerializable;
                        _Canvas.Screens = this.Screens;
                        (sh as IISCanvasShape).Canvas = _Canvas;
                        sh.Deserialize(child);
                        if (sh is IISCanvasShapeSetter) { (sh as IISCanvasShapeSetter).SetVariables(this.Communication.Variables); }
                        if (sh is IISCanvasShapeSetter) { (sh as IISCanvasShapeSetter).SetAlarms(this.Communication.Alarms); }
                        _Canvas.AddChild(sh as UIElement);


                    }
                    catch (Exception ex)
                    {
                        Injection.WriteLine(ex);
                    }

                    IsDeserialized = true;
                }
            }
        }

        #endregion

        #region Propiedades de clase ISCanvas
        /// <summary>
        /// A new list on every call, naming the properties offered for this window.
        /// </summary>
        public List<string> Properties
        {
            get
            {
                return new List<string>() { "CanvasBackground", "Header", "AllowDragging", "AllowResizing", "AllowDragOutOfView", "MenuEnabled", "TraceWindow", "MainWindow", "WindowWidth", "WindowHeight", "VisibleWindow" };
            }
        }
        #endregion

        /// <summary>
        /// The canvas exposed as its base ISCanvas type.
        /// </summary>
        public ISCanvas __Canvas { get { return _Canvas; } }

        /// <summary>
        /// The header as text, or an empty string when there is no header.
        /// </summary>
        public override string ToString()
        {
            if (this.Header != null) { return this.Header.ToString(); }
            return string.Empty;
        }

        /// <summary>
        /// Releases the canvas. For each child, the image source is cleared and disposable children
        /// are disposed; the loop runs over a copied list. The children are then removed, and the
        /// canvas is disposed and dropped. Because _Canvas becomes null, a repeated call skips this
        /// part.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (_Canvas != null)
            {
                foreach (UIElement element in this._Canvas.Children.Cast<UIElement>().ToList())
                {
                    if (element is Image) { (element as Image).Source = null; }
                    if (element is IDisposable) { (element as IDisposable).Dispose(); }
                }
                this._Canvas.Children.Clear();
                _Canvas.Dispose();
                _Canvas = null;
            }
            _ScrollViewer = null;
        }
    }
}
