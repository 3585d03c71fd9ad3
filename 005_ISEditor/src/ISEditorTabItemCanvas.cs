using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using IS.Controls;
using System.Reflection;
using AspenTech.AspenOperatorTraining.Localization;
using System.Xml;
using IS.Helper;
using IS.Core;
using System.Runtime.InteropServices;
using AspenTech.AspenOperatorTraining.Infrastructure;


namespace IS.Editor
{
  /// <summary>
  /// Editing tab for one window. It hosts an ISEditorCanvas inside a bordered ScrollViewer and
  /// keeps the project's ISCanvasData in step with the window settings. It also saves and loads the
  /// window as a Window XML element, with the shapes as child elements.
  /// </summary>
  public class ISEditorTabItemCanvas : ISEditorTabItemBase, IISCanvasControl
  {
    #region Events

    public event IS.Controls.SelectionChangedEventHandler SelectionChanged;

    // Method called when this ISCanvas selection is changed
    private void NotifySelectionChanged(object sender, IS.Controls.SelectionChangedEventArgs e)
    {
      if (SelectionChanged != null) SelectionChanged.Invoke(sender, e);
    }

    #endregion


    #region DependencyProperties

    public static readonly DependencyProperty ScreensProperty =
    DependencyProperty.Register("Screens", typeof(ObservableCollection<ISScreen>), typeof(ISEditorTabItemCanvas), new UIPropertyMetadata(null));

    public static readonly DependencyProperty IDProperty =
      DependencyProperty.Register("ID", typeof(Guid), typeof(ISEditorTabItemCanvas),
      new UIPropertyMetadata(Guid.Empty));

    public static readonly DependencyProperty AllowDraggingProperty =
    DependencyProperty.Register("AllowDragging", typeof(bool), typeof(ISEditorTabItemCanvas),
    new UIPropertyMetadata(true));

    public static readonly DependencyProperty AllowResizingProperty =
    DependencyProperty.Register("AllowResizing", typeof(bool), typeof(ISEditorTabItemCanvas),
    new UIPropertyMetadata(true));

    public static readonly DependencyProperty AllowDragOutOfViewProperty =
    DependencyProperty.Register("AllowDragOutOfView", typeof(bool), typeof(ISEditorTabItemCanvas),
    new UIPropertyMetadata(false));

    public static readonly DependencyProperty CanvasBackgroundProperty =
    DependencyProperty.Register("CanvasBackground", typeof(Brush), typeof(ISEditorTabItemCanvas),
      new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnCanvasBackgroundChanged)));

    public static readonly DependencyProperty MenuEnabledProperty =
    DependencyProperty.Register("MenuEnabled", typeof(bool), typeof(ISEditorTabItemCanvas),
      new UIPropertyMetadata(true));

    public static readonly DependencyProperty TraceWindowProperty =
      DependencyProperty.Register("TraceWindow", typeof(bool), typeof(ISEditorTabItemCanvas),
      new UIPropertyMetadata(true));
    public static readonly DependencyProperty WindowWidthProperty =
       DependencyProperty.Register("WindowWidth", typeof(double), typeof(ISEditorTabItemCanvas), new UIPropertyMetadata(800.0));
    public static readonly DependencyProperty WindowHeightProperty =
      DependencyProperty.Register("WindowHeight", typeof(double), typeof(ISEditorTabItemCanvas), new UIPropertyMetadata(600.0));
    public static readonly DependencyProperty MainWindowProperty =
       DependencyProperty.Register("MainWindow", typeof(bool), typeof(ISEditorTabItemCanvas), new FrameworkPropertyMetadata(false,
          FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnMainWindowChanged)));
    public static readonly DependencyProperty VisibleWindowProperty =
      DependencyProperty.Register("VisibleWindow", typeof(bool), typeof(ISEditorTabItemCanvas),
      new UIPropertyMetadata(true));
    #endregion

    #region properties

    /// <summary>
    /// Represents the child screens associated to the editor passed down from the Editor level to Canvas 
    /// </summary>
    public ObservableCollection<ISScreen> Screens
    {
      get
      {
        return (ObservableCollection<ISScreen>)GetValue(ScreensProperty);
      }
      set
      {
        SetValue(ScreensProperty, value);
      }
    }

    // Represents the ISEditorCanvas
    public ISEditorCanvas _Canvas { get; set; }

    // Represents the scrollviewer for the ISEditorCanvas
    private ScrollViewer _ScrollViewer { get; set; }

    public Guid ID
    {
      get
      {
        return (Guid)GetValue(IDProperty);
      }
      set
      {
        SetValue(IDProperty, value);
      }
    }

    public bool AllowDragging
    {
      get
      {
        return (bool)GetValue(AllowDraggingProperty);
      }
      set
      {
        SetValue(AllowDraggingProperty, value);
      }
    }

    public bool AllowResizing
    {
      get
      {
        return (bool)GetValue(AllowResizingProperty);
      }
      set
      {
        SetValue(AllowResizingProperty, value);
      }
    }

    public bool AllowDragOutOfView
    {
      get
      {
        return (bool)GetValue(AllowDragOutOfViewProperty);
      }
      set
      {
        SetValue(AllowDragOutOfViewProperty, value);
      }
    }

    public Brush CanvasBackground
    {
      get
      {
        return (Brush)GetValue(CanvasBackgroundProperty);
      }
      set
      {
        SetValue(CanvasBackgroundProperty, value);
      }
    }

    private static void OnCanvasBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((ISEditorTabItemCanvas)d).OnCanvasBackgroundChange(e);
    }
    /// <summary>
    /// Only an ImageBrush changes AllowResizing. Stretch.None turns resizing off and any other
    /// stretch turns it on. Non-image brushes and null leave AllowResizing as it was.
    /// </summary>
    internal void OnCanvasBackgroundChange(DependencyPropertyChangedEventArgs e)
    {
      var imgBrush = CanvasBackground as ImageBrush;
      if (imgBrush != null)
      {
        if (imgBrush.Stretch == Stretch.None)
        {
          AllowResizing = false;
        }
        else
        {
          AllowResizing = true;
        }
      }
    }

    public bool MenuEnabled
    {
      get
      {
        return (bool)GetValue(MenuEnabledProperty);
      }
      set
      {
        SetValue(MenuEnabledProperty, value);
      }
    }

    public bool TraceWindow
    {
      get
      {
        return (bool)GetValue(TraceWindowProperty);
      }
      set
      {
        SetValue(TraceWindowProperty, value);
      }
    }

    public double WindowWidth
    {
      get
      {
        return (double)GetValue(WindowWidthProperty);
      }
      set
      {
        SetValue(WindowWidthProperty, value);
      }
    }

    public double WindowHeight
    {
      get
      {
        return (double)GetValue(WindowHeightProperty);
      }
      set
      {
        SetValue(WindowHeightProperty, value);
      }
    }
    /// <summary>
    /// Set canvase as master window, was launched when started
    /// </summary>
    public bool MainWindow
    {
      get
      {
        return (bool)GetValue(MainWindowProperty);
      }
      set
      {
        SetValue(MainWindowProperty, value);
      }
    }
    private static void OnMainWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((ISEditorTabItemCanvas)d).OnMainWindowChange(e);
    }
    /// <summary>
    /// Only a change to true raises CanvasMainWindowChangedEvent, carrying this window's ID.
    /// Setting it back to false notifies no one.
    /// </summary>
    internal void OnMainWindowChange(DependencyPropertyChangedEventArgs e)
    {
      if (MainWindow == false)
        return;
      this.NotifyCanvasMainWindowChanging(ID);

    }
    /// <summary>
    ///  master window Changing Event Implementation of opened master window is close by.
    /// </summary>
    #region CanvasMasterWindowChanged Event

    public class CanvasMasterWindowChangedEventArgs : EventArgs
    {
      public Guid ID { get; set; }
      public CanvasMasterWindowChangedEventArgs(Guid id)
      {
        this.ID = id;
      }
    }
    public delegate void CanvasMainWindowChangedEventHander(object sender, CanvasMasterWindowChangedEventArgs e);

    public event CanvasMainWindowChangedEventHander CanvasMainWindowChangedEvent;

    private void NotifyCanvasMainWindowChanging(Guid id)
    {
      var evArgs = new CanvasMasterWindowChangedEventArgs(id);
      if (CanvasMainWindowChangedEvent != null)
        CanvasMainWindowChangedEvent.Invoke(this, evArgs);

    }
    #endregion

    public bool VisibleWindow
    {
      get
      {
        return (bool)GetValue(VisibleWindowProperty);
      }
      set
      {
        SetValue(VisibleWindowProperty, value);
      }
    }

    #endregion

    #region Constructor

    public ISEditorTabItemCanvas(IS.Core.Project project)
      : base(project)
    {
      // Initialize the class members
      this.Init();

      // Set an Id on the HelpProvider class
      this.SetValue(IS.Core.AOTHelpProvider.HelpIdProperty, @"5");
    }

    /// <summary>
    /// Update the ISCanvasData with the data for all the canvas properties
    /// </summary>
    /// <param name="propname">property name which has changed</param>
    public override void UpdateCanvasData(string propname)
    {
      // Only these property names rebuild the data, and any other name is ignored. If the header,
      // the background or the canvas is null, the method returns and the stored data stays as it
      // was.
      if (propname == "ID" || propname == "Header" || propname == "Background" || propname == "MenuEnabled" || propname == "TraceWindow" || propname == "WindowWidth" || propname == "WindowHeight"
          || propname == "MainWindow" || propname == "CanvasBackground" || propname == "VisibleWindow")
      {
        // Check if the header property is there
        if (this.Header == null)
          return;

        // Check if the background property is there
        if (this.CanvasBackground == null)
          return;

        // Check if the canvas is there
        if (this._Canvas == null)
          return;

        // Create the data string for the canvas property
        string data = string.Format(@"<Window ID=""{4}"" Header=""{0}"" Background=""{1}"" MenuEnabled=""{2}"" TraceWindow=""{3}"" WindowWidth=""{5}"" WindowHeight=""{6}"" MainWindow=""{7}"" VisibleWindow=""{8}"" >",
                                      Injection.ChangeSpecialCharacters(this.Header.ToString(), true), //0
                                      Injection.ChangeSpecialCharacters(Injection.Serialize(this.CanvasBackground, Project.TempFolderImagesPath), true),//1
                                      this.MenuEnabled, //2
                                      this.TraceWindow, //3
                                      this.ID, //4
                                      this.WindowWidth, //5
                                      this.WindowHeight,//6
                                      this.MainWindow,//7
                                      this.VisibleWindow);//8

        // Add the ending tag of the wondow
        string newData = data + "</Window>";

        // Create the data string for the current canvas property
        string existingData = this._Canvas.CanvasData.Data + "</Window>";


        // Both strings get a closing tag so they parse as complete elements. The data is updated
        // only when the named property's value differs, and the stored form is the opening tag
        // alone.
        if (new AOTXmlDataHelper().IsDifferentPropertyValue(propname, existingData, newData))
          this._Canvas.CanvasData.UpdateData(data);

      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Initialize the members and build the canvas displayed in the tabitem
    /// </summary>
    private void Init()
    {
      // Each new tab gets a fresh ID. Deserialize overwrites it when the XML carries one.
      this.ID = System.Guid.NewGuid();

      // Set the default header
      this.Header = AOTResource.MODULE_EDITOR_CANVAS_TITLE;
      this.IsCloseButtonVisible = true;
      // Set the default value to allow the user to rename the tabitem for the canvas
      this.CanRename = true;

      _ScrollViewer = new ScrollViewer()
      {
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        Focusable = false
      };

      // Assign the binding for the screens property
      this.SetBinding(ISEditorTabItemCanvas.ScreensProperty, new Binding("Screens") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ISEditorTab) }, Mode = BindingMode.TwoWay });

      // Initialize the ISEditorCanvas
      ISEditorCanvas canvas = new ISEditorCanvas(Project, this) { AllowDragging = true, AllowResizing = true };

      // Initialize the background of the ISEditorCanvas
      canvas.Background = Brushes.White;

      // Assign the new canvas
      this._Canvas = canvas;

      // Bind the allowDragging property
      this._Canvas.SetBinding(ISEditorCanvas.AllowDraggingProperty, new Binding()
      {
        Path = new PropertyPath("AllowDragging"),
        Source = this,
        Mode = BindingMode.TwoWay
      });

      // Bind the allowResizing property
      this._Canvas.SetBinding(ISEditorCanvas.AllowResizingProperty, new Binding()
      {
        Path = new PropertyPath("AllowResizing"),
        Source = this,
        Mode = BindingMode.TwoWay
      });

      // Bind the allowDragOutOfView property
      this._Canvas.SetBinding(ISEditorCanvas.AllowDragOutOfViewProperty, new Binding()
      {
        Path = new PropertyPath("AllowDragOutOfView"),
        Source = this,
        Mode = BindingMode.TwoWay
      });

      // Bind the canvasbackground property
      this._Canvas.SetBinding(Panel.BackgroundProperty, new Binding()
      {
        Path = new PropertyPath("CanvasBackground"),
        Source = this,
        Mode = BindingMode.TwoWay
      });

      // Register to the events of the ISCanvas
      this._Canvas.SelectionChanged += new IS.Controls.SelectionChangedEventHandler(Canvas_SelectionChanged);
      this.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.TabItem_Canvas_MouseDown);
      // The canvas never goes below 100 by 100. A configured default size is used only when it is
      // above 100, otherwise 800 by 600 remains.
      this._Canvas.MinWidth = 100;
      this._Canvas.MinHeight = 100;
      if (ConfigurationData.CurrentConfiguration.DefaultCanvasWidth > 100)
        WindowWidth = ConfigurationData.CurrentConfiguration.DefaultCanvasWidth;
      if (ConfigurationData.CurrentConfiguration.DefaultCanvasHeight > 100)
        WindowHeight = ConfigurationData.CurrentConfiguration.DefaultCanvasHeight;
      // OneWay binding means changes to the canvas size are not written back into WindowWidth or
      // WindowHeight.
      this._Canvas.SetBinding(Panel.WidthProperty, new Binding()
      {
        Path = new PropertyPath("WindowWidth"),
        Source = this,
        Mode = BindingMode.OneWay
      });

      // Bind the canvas height to the window height
      this._Canvas.SetBinding(Panel.HeightProperty, new Binding()
      {
        Path = new PropertyPath("WindowHeight"),
        Source = this,
        Mode = BindingMode.OneWay
      });

      Border border = new Border()
      {
        BorderThickness = new Thickness(2),
        BorderBrush = Brushes.Black,
        CornerRadius = new CornerRadius(5),
        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
        VerticalAlignment = System.Windows.VerticalAlignment.Center
      };

      border.Child = this._Canvas;
      this._ScrollViewer.Content = border;

      // Set the editor canvas as the content to be displayed in the tabitem
      this.Content = _ScrollViewer;

      // Add the canvasdata for this canvas
      this.Project.AddCanvasData(this._Canvas.CanvasData);
    }



    /// <summary>
    /// This will remove the ISCanvasData from the ISProject
    /// </summary>
    public void RemoveCanvasData()
    {
      this.Project.RemoveCanvasData(this._Canvas.CanvasData);
    }

    // When some shapes are deleted, the selected control must be reset
    public void Reset()
    {
      if (this._Canvas != null)
        this._Canvas.CurrentSelectedShape = null;
    }

    #endregion

    #region Overrides

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
    }

    /// <summary>
    /// Focus is passed on to the canvas so that keyboard input reaches the shapes.
    /// </summary>
    protected override void OnGotFocus(RoutedEventArgs e)
    {
      base.OnGotFocus(e);
      this._Canvas.Focus();
    }

    public override void OnClosedWindow()
    {
      // Nothing is removed unless the user answers Yes.
      if (MessageBox.Show("Are you sure you want to delete this tab?", AOTResource.PROGRAM_NAME, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
        return;

      // The canvas data is removed before Dispose, because Dispose sets _Canvas to null.
      this.RemoveCanvasData();
      Dispose();
      ISEditorTab tab = this.Parent as ISEditorTab;
      if (tab != null)
        tab.DeleteCanvas(this);
    }

    #region Validations

    /// <summary>
    /// This method checks if any of the properties of a ISControl contain the tag that has been passed as the parameter
    /// </summary>
    /// <param name="tag">The tag that should not be used in any of the other shapes</param>
    /// <returns>A boolean indicating if the tag is orphan or not</returns>
    public bool ValidateOrphanTag(Tag tag)
    {
      foreach (var control in this._Canvas.Children)
      {
        if (this.ValidateOrphanTag(tag, control) == false)
          return false;
      }


      return true;
    }

    /// <summary>
    /// This method checks if any of the properties of a ISControl contain the tag that has been passed as the parameter
    /// </summary>
    /// <param name="tag">The tag that should not be used in any of the other shapes</param>
    /// <param name="control">The control(object) for which we need to validate if the tag is valid/orphan</param>
    /// <returns>A boolean indicating if the tag is orphan or not</returns>
    private bool ValidateOrphanTag(Tag tag, object control)
    {
      // A null tag or control counts as "in use" and yields false.
      if (tag == null || control == null)
        return false;

      Type tagType = typeof(Tag);
      PropertyInfo[] propInfos = control.GetType().GetProperties();
      foreach (var prop in propInfos)
      {
        // Only public properties whose type is Tag or derives from it are checked. Tags match by
        // ID, not by reference.
        if (tagType.IsAssignableFrom(prop.PropertyType) == true)
        {
          Tag currentTag = prop.GetValue(control, null) as Tag;
          if (currentTag != null && tag.ID == currentTag.ID)
            return false;
        }
      }

      return true;
    }

    /// <summary>
    /// This method finds the shapes of the canvas in which a compulsory tag property is not assigned
    /// </summary>
    /// <returns>The list of the shapes with a missing compulsory tag</returns>
    public List<IISCanvasShape> ValidateOrphanControls()
    {
      List<IISCanvasShape> orphanControls = new List<IISCanvasShape>();

      // Retrieve the tag type
      Type tagType = typeof(Tag);

      // For all the controls in the canvas
      foreach (var control in _Canvas.Children)
      {
        // Check if the control is an instance of ISCanvasShape
        if (control is IISCanvasShape)
        {
          // Get the properties
          PropertyInfo[] propInfos = control.GetType().GetProperties();

          // For all the properties in the control
          foreach (var prop in propInfos)
          {
            // Check if the property is a compulsory one
            var attrs = prop.GetCustomAttributes(typeof(IsCompulsoryAttribute), true);
            // A shape is reported once for each compulsory Tag property left null, so one shape
            // can appear several times.
            if (tagType.IsAssignableFrom(prop.PropertyType) && attrs.Length >= 1)
            {
              // Retrieve the currect tag
              Tag currentTag = prop.GetValue(control, null) as Tag;

              // Check if the tag is empty
              if (currentTag == null)
              {
                // Add the control to the list
                orphanControls.Add(control as IISCanvasShape);
              }
            }
          }
        }
      }

      return orphanControls;
    }

    #endregion

    #endregion

    #region Events

    /// <summary>
    /// This method will call the event of the ISEditorTabItemCanvas when the selection is changed
    /// </summary>
    /// <param name="sender">The sender who detected that the selection was changed</param>
    /// <param name="e">The arguments of the event</param>
    private void Canvas_SelectionChanged(object sender, IS.Controls.SelectionChangedEventArgs e)
    {
      this.NotifySelectionChanged(sender, e);
    }

    /// <summary>
    /// When the tabitem for canvas is selected, the ISEditor is updated so that the shapes ribbons are shown
    /// </summary>
    /// <param name="sender">the sender</param>
    /// <param name="e">the arguments</param>
    private void TabItem_Canvas_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // Set that was handled
      e.Handled = true;

      // Notify that the tab has been changed and that the ISEditor needs to be refreshed.
      this.NotifySelectionChanged(sender, new IS.Controls.SelectionChangedEventArgs(this));
    }

    /// <summary>
    /// Method called when closing the new tab
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">arguments</param>
    private void Close_Click(object sender, RoutedEventArgs e)
    {
      if (MessageBox.Show(AOTResource.MODULE_EDITOR_CANVAS_CLOSE_TAB, AOTResource.PROGRAM_NAME, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
      {
        // Delete the current tab
        (this.Parent as ISEditorTab).DeleteCanvas(this);
      }
    }
    #endregion

    #region Serialization / Deserialization

    public void Serialize(StringBuilder sb)
    {
      // The header must not be null here, unlike in UpdateCanvasData. Numbers and booleans are
      // written with the current culture, and Deserialize parses them back the same way.
      string s = string.Format(@"<Window ID=""{4}"" Header=""{0}"" Background=""{1}"" MenuEnabled=""{2}"" TraceWindow=""{3}"" WindowWidth=""{5}"" WindowHeight=""{6}"" MainWindow=""{7}"" VisibleWindow=""{8}"" >",
                                Injection.ChangeSpecialCharacters(this.Header.ToString(), true), //0
                                Injection.ChangeSpecialCharacters(Injection.Serialize(this.CanvasBackground, Project.TempFolderImagesPath), true),//1
                                this.MenuEnabled, //2
                                this.TraceWindow, //3
                                this.ID, //4
                                this.WindowWidth, //5
                                this.WindowHeight,//6
                                this.MainWindow,//7
                                this.VisibleWindow);//8
      sb.AppendLine(s);
      // Shapes are written between the opening and closing tags, which Deserialize reads back as
      // child nodes.
      this._Canvas.Serialize(sb);
      sb.AppendLine("</Window>");
    }

    public void Deserialize(XmlNode node)
    {
      // A non-empty BackgroundImgName attribute marks the node as a template. It is loaded through
      // LoadCanvasTemplate instead, and none of the plain attributes below are read here.
      XmlNode xnImg = node.Attributes.GetNamedItem("BackgroundImgName");
      if (xnImg != null && !string.IsNullOrEmpty(xnImg.Value))
      {
        // load Template
        LoadCanvasTemplate(node);
        return;
      }
      XmlNode xn = node.Attributes.GetNamedItem("ID");
      // A present but malformed ID makes the Guid constructor throw before any later attribute is
      // read.
      if (xn != null) ID = new Guid(xn.Value);
      xn = node.Attributes.GetNamedItem("Header");
      if (xn != null) this.Header = xn.Value;
      xn = node.Attributes.GetNamedItem("Background");
      if (xn != null) CanvasBackground = Injection.Deserialize(this.CanvasBackground, xn.Value, Project.TempFolderImagesPath);
      xn = node.Attributes.GetNamedItem("MenuEnabled");
      if (xn != null) MenuEnabled = bool.Parse(xn.Value);
      xn = node.Attributes.GetNamedItem("TraceWindow");
      if (xn != null) TraceWindow = bool.Parse(xn.Value);
      xn = node.Attributes.GetNamedItem("WindowWidth");
      // A width or height of zero or less is ignored, so the current value stays (800 by 600
      // unless the configuration changed it). A value that is not a number makes double.Parse
      // throw.
      if (xn != null && double.Parse(xn.Value) > 0) WindowWidth = double.Parse(xn.Value);
      xn = node.Attributes.GetNamedItem("WindowHeight");
      if (xn != null && double.Parse(xn.Value) > 0) WindowHeight = double.Parse(xn.Value);
      xn = node.Attributes.GetNamedItem("MainWindow");
      if (xn != null) MainWindow = bool.Parse(xn.Value);
      xn = node.Attributes.GetNamedItem("VisibleWindow");
      if (xn != null) VisibleWindow = bool.Parse(xn.Value);
      foreach (XmlNode xnChild in node.ChildNodes)
      {
        string name = xnChild.Name;
        // Element names starting with "ISCanvas" (any case) lose their first two characters and
        // get "ISEditor" in front, so "ISCanvasButton" looks up IS.Editor.ISEditorCanvasButton.
        if (name.ToLower().StartsWith("iscanvas"))
          name = string.Format("ISEditor{0}", name.Substring(2));
        // Retrieve the type from the specified shape name
        Type t = Type.GetType(string.Format("IS.Editor.{0}", name));

        // As a second try the bare name is appended to ISEditorCanvas, so "Button" also becomes
        // IS.Editor.ISEditorCanvasButton. An element that matches neither form is skipped without
        // error.
        if (t == null)
        {
          t = Type.GetType(string.Format("IS.Editor.ISEditorCanvas{0}", name));

          if (t == null)
            continue;
        }

        // Create and add the new shape
        IISSerializable shape = Activator.CreateInstance(t) as IISSerializable;
        // Screens is handed to the canvas and the canvas to the shape before Deserialize, so the
        // shape can reach both while it reads its own XML.
        _Canvas.Screens = Screens;
        (shape as IISCanvasShape).Canvas = this._Canvas;
        shape.Deserialize(xnChild);
        _Canvas.AddChild(shape as UIElement);
      }
    }

    public void LoadCanvasTemplate(XmlNode node)
    {
      try
      {
        if (node != null && _Canvas != null)
        {
          if (!Directory.Exists(Project.TempFolderImagesPath))
            Directory.CreateDirectory(Project.TempFolderImagesPath);
          StringBuilder sb = new StringBuilder();
          _Canvas.Serialize(sb);
          // If the canvas already serializes to some content, the user chooses what to do. Cancel
          // leaves everything untouched. Yes disposes and removes every shape first. No keeps the
          // current shapes and adds the template shapes on top of them.
          if (!string.IsNullOrEmpty(sb.ToString()))
          {
            var msgRes = MessageBox.Show(AOTResource.MODULE_EDITOR_MESSAGES_LOADING_TEMPLATE_COVER, AOTResource.PROGRAM_NAME,
             MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
            if (msgRes == MessageBoxResult.Cancel)
              return;
            if (msgRes == MessageBoxResult.Yes)
            {
              // remove all childs (shapes) from canvas
              foreach (var shape in _Canvas.Children.Cast<UIElement>().ToList())
              {
                if (shape is IDisposable)
                  (shape as IDisposable).Dispose();
                _Canvas.RemoveChild(shape);
              }
              _Canvas.Children.Clear();
            }
          }
          // Load canvas template properties:
          XmlNode xn = node.Attributes.GetNamedItem("MenuEnabled");
          if (xn != null) MenuEnabled = bool.Parse(xn.Value);
          xn = node.Attributes.GetNamedItem("TraceWindow");
          if (xn != null) TraceWindow = bool.Parse(xn.Value);
          xn = node.Attributes.GetNamedItem("WindowWidth");
          if (xn != null && double.Parse(xn.Value) > 0) WindowWidth = double.Parse(xn.Value);
          xn = node.Attributes.GetNamedItem("WindowHeight");
          if (xn != null && double.Parse(xn.Value) > 0) WindowHeight = double.Parse(xn.Value);
          xn = node.Attributes.GetNamedItem("VisibleWindow");
          if (xn != null) VisibleWindow = bool.Parse(xn.Value);
          string imgPath = string.Empty;
          // Read template Background Image
          xn = node.Attributes.GetNamedItem("BackgroundImgName");
          if (xn != null && !string.IsNullOrEmpty(xn.Value))
          {
            string imgName = xn.Value;
            xn = node.Attributes.GetNamedItem("BackgroundImg");
            if (xn != null && !string.IsNullOrEmpty(xn.Value))
            {
              // The image bytes come from Base64 text. Text that is not valid Base64, or bytes
              // that are not an image, throw and end the template load.
              var image = System.Drawing.Image.FromStream(new MemoryStream(Convert.FromBase64String(xn.Value)));
              var fileFullPath = Path.Combine(Project.TempFolderImagesPath, imgName);
              // The image is written only when the combined path still resolves inside the temp
              // images folder. A name such as "..\x.png" resolves outside it, so nothing is saved
              // and imgPath stays empty.
              if (IsInsideFolder(Project.TempFolderImagesPath, fileFullPath))
              {
                // A new file keeps its template name, and imgPath stays empty, so the Background
                // value is used unchanged. Only when a file with that name already exists is a
                // renamed copy saved and imgPath set.
                if (!File.Exists(fileFullPath))
                  image.Save(fileFullPath);
                else
                  imgPath = RenameFileAndSave(image, Project.TempFolderImagesPath, fileFullPath);
              }
            }
          }
          xn = node.Attributes.GetNamedItem("Background");
          if (xn != null)
          {
            // Background is expected as four "@@"-separated parts whose first part is "x/name".
            // Only the name is replaced by the renamed file, for example "x/bg.png" becomes
            // "x/bg_<14 digits>.png". Any other shape of value is passed on as it is.
            if (!string.IsNullOrEmpty(imgPath))
            {
              string[] values = xn.Value.Split(new string[] { "@@" }, StringSplitOptions.None);
              if (values.Length == 4)
              {
                string[] source = values[0].Split(new string[] { "/" }, StringSplitOptions.None);
                if (source.Length == 2)
                {
                  source[1] = imgPath;
                  values[0] = string.Join("/", source);
                  xn.Value = string.Join("@@", values);
                }
              }
            }
            // and assign it to canvas Background property
            CanvasBackground = Injection.Deserialize(this.CanvasBackground, xn.Value, Project.TempFolderImagesPath);
          }
          // Create all shapes from XmlNode
          foreach (XmlNode xnChild in node.ChildNodes)
          {
            string name = xnChild.Name;
            if (name.ToLower().StartsWith("iscanvas"))
              name = string.Format("ISEditor{0}", name.Substring(2));
            // Retrieve the type from the specified shape name
            Type t = Type.GetType(string.Format("IS.Editor.{0}", name));
            if (t == null)
            {
              t = Type.GetType(string.Format("IS.Editor.ISEditorCanvas{0}", name));
              if (t == null)
                continue;
            }
            // Create and add the new shape
            IISSerializable shape = Activator.CreateInstance(t) as IISSerializable;
            _Canvas.Screens = Screens;
            (shape as IISCanvasShape).Canvas = this._Canvas;
            shape.Deserialize(xnChild);
            _Canvas.AddChild(shape as UIElement);
          }
          // AllowResizing is read after CanvasBackground is assigned. The background change
          // callback also sets AllowResizing, so the template's own value is applied last and
          // takes precedence.
          xn = node.Attributes.GetNamedItem("AllowResizing");
          if (xn != null) AllowResizing = bool.Parse(xn.Value);
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    private static bool IsInsideFolder(string folder, string fileFullPath)
    {
      // An empty folder name is treated as the current directory.
      var baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
      // A trailing separator is added so that a sibling folder whose name only starts with the
      // same text, such as "images2" next to "images", does not count as inside.
      if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
        baseFull += Path.DirectorySeparatorChar;
      return Path.GetFullPath(fileFullPath).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
    }

    private string RenameFileAndSave(System.Drawing.Image img, string path, string fileFullPath)
    {
      try
      {
        var filename = Path.GetFileNameWithoutExtension(fileFullPath);
        var fileExt = Path.GetExtension(fileFullPath);
        // The suffix has 14 digits (yyMMddHHmmssff), so two saves within the same hundredth of a
        // second get the same name.
        filename = $"{filename}_{DateTime.Now.ToString("yyMMddHHmmssff")}{fileExt}";
        path = Path.Combine(path, filename); ;
        img.Save(path);
        // Only the file name is returned, not the full path, because it replaces the name part
        // inside the Background value.
        return filename;
      }
      catch (Exception ex)
      {
        // Errors are logged and an empty string is returned. The caller then leaves the Background
        // value unchanged.
        Injection.WriteLine(ex);
        return string.Empty;
      }
    }
    #endregion

    #region Properties

    /// <summary>
    /// The names of the properties exposed by the canvas
    /// </summary>
    public List<string> Properties
    {
      get
      {
        // These names list the canvas properties exposed to callers. A new window property needs
        // to be added here, and also to UpdateCanvasData, Serialize and the load methods.
        List<string> properties = new List<string>() { "CanvasBackground", "Header", "AllowDragging", "AllowResizing", "AllowDragOutOfView", "MenuEnabled", "TraceWindow", "MainWindow", "WindowWidth", "WindowHeight", "VisibleWindow" };
        return properties;
      }
    }

    // Represents the ISCanvas of this tabitem
    public ISCanvas __Canvas
    {
      get { return this._Canvas; }
    }
    #endregion


    #region IDisposable

    /// <summary>
    /// Dispose the shapes in the ISCanvas
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();
      if (_Canvas != null)
        _Canvas.Dispose();

      // After Dispose the canvas reference is null, and the null check in Reset allows for this.
      _Canvas = null;
      CanvasBackground = null;
    }
    #endregion
    public override string ToString()
    {
      // A null header gives an empty string instead of throwing.
      return this.Header == null ? string.Empty : this.Header.ToString();
    }
  }



}
