/*
 * Editor drawing surface for one canvas tab. It builds its palette from the editor assembly, binds
 * Screens from the enclosing tab, and adds save and load template items to the context menu.
 * Saving serializes CanvasData, closes the root element, and embeds each referenced image file as
 * base64 attributes before writing the XML. Loading passes the root to the tab and then turns
 * fractional positions and sizes back into pixels. Shapes placed by palette click or drag-drop go
 * through AddChild, which names them, lists them in Shapes, notifies the view model and registers
 * their data item.
 */
namespace IS.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using AspenTech.AspenOperatorTraining.Infrastructure;
    using AspenTech.AspenOperatorTraining.Localization;
    using IS.Controls;
    using IS.Core;
    using IS.Helper;
    using Unity;
    using Forms = System.Windows.Forms;

    /// <summary>
    /// The ISCanvas class.
    /// </summary>
    public class ISEditorCanvas : ISProjectCanvas
    {
        /// <summary>
        /// The screens property.
        /// </summary>
        public static readonly DependencyProperty ScreensProperty = DependencyProperty.Register("Screens", typeof(ObservableCollection<ISScreen>), typeof(ISEditorCanvas), new UIPropertyMetadata(null));

        /// <summary>
        /// The CanvasDoubleClickedEvent property.
        /// </summary>
        public static readonly RoutedEvent CanvasDoubleClickedEvent = EventManager.RegisterRoutedEvent("CanvasDoubleClicked", RoutingStrategy.Bubble, typeof(EventHandler<CanvasDoubleClickedEventArgs>), typeof(ISEditorCanvas));

        /// <summary>
        /// Created in AddTemplateMenus and kept so its click handler and enabled binding stay
        /// attached for the life of the canvas.
        /// </summary>
        private MenuItem menuItemSaveAsTemplate = null;

        private MenuItem menuItemLoadTemplate = null;

        /// <summary>
        /// The 16 attribute names that AddImgDataToNode checks on every descendant element for
        /// image references. A match adds "&lt;name&gt;Img" and "&lt;name&gt;ImgName" attributes.
        /// The root element is checked only for Background.
        /// </summary>
        private readonly List<string> ImgPropertyNames = new List<string> { "Background", "Fill", "FacePlateBackground", "LevelFill1", "LevelFill2", "Stroke", "AlarmFill1", "AlarmFill2", "FillActive", "FillInactive", "OnFillColour", "OffFillColour", "BorderBrush", "OpenFillColour", "CloseFillColour", "Foreground" };

        #region Properties

        /// <summary>
        /// Gets or sets the tabitemcanvas property.
        /// </summary>
        public ISEditorTabItemCanvas Tab { get; set; }

        /// <summary>
        /// Gets or sets the screens property.
        /// </summary>
        public ObservableCollection<ISScreen> Screens
        {
            // Supplied by the one-way binding set in the constructor.
            // ISEditorCanvasValve.GetScreen reads it to resolve screens by ID.
            get { return (ObservableCollection<ISScreen>)this.GetValue(ScreensProperty); }
            set { this.SetValue(ScreensProperty, value); }
        }

        /// <summary>
        /// Occurs when the canvas is double clicked.
        /// </summary>
        public event EventHandler<CanvasDoubleClickedEventArgs> CanvasDoubleClicked
        {
            // Handlers are stored through the routed-event system. Because the event bubbles,
            // ancestors of the canvas can handle it as well.
            add { this.AddHandler(CanvasDoubleClickedEvent, value); }
            remove { this.RemoveHandler(CanvasDoubleClickedEvent, value); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ISEditorCanvas" /> class.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="tab">The tab.</param>
        public ISEditorCanvas(Project project, ISEditorTabItemCanvas tab)
            : base(project)
        {
            this.Tab = tab;

            AOTPalette palette = new AOTPalette();
            // The palette is read from the editor assembly. AddChild later matches its items to
            // shapes by class name.
            palette.Initialise(Assembly.GetExecutingAssembly());
            this.PaletteItems = palette.PaletteItems;

            // FindAncestor resolves only once the canvas sits inside an ISEditorTabItemCanvas.
            // Until then Screens keeps its null default.
            this.SetBinding(ISEditorCanvas.ScreensProperty, new Binding("Screens")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ISEditorTabItemCanvas) },
                Mode = BindingMode.OneWay,
            });

            // The context menu is used without a null check, so it must already exist by the time
            // the constructor reaches this call.
            this.AddTemplateMenus();
        }

        /// <summary>
        /// Adds the template menus.
        /// </summary>
        private void AddTemplateMenus()
        {
            // The separator keeps the two template items apart from the items already in the menu.
            this.ContextMenu.Items.Add(new Separator());

            this.menuItemSaveAsTemplate = new MenuItem { Header = "Save as a template", Name = "PART_MenuItem_SaveAsTemplate" };
            // The converter returns true for null or an ISEditorTabItemCanvas, so saving is
            // enabled only when no ordinary shape is selected.
            this.menuItemSaveAsTemplate.SetBinding(MenuItem.IsEnabledProperty, new Binding
            {
                Path = new PropertyPath("CurrentSelectedShape"),
                Source = this,
                Mode = BindingMode.OneWay,
                Converter = new NullToEnabledConverter()
            });
            this.menuItemSaveAsTemplate.Click += this.OnmenuItemSaveAsTemplateClick;
            this.ContextMenu.Items.Add(this.menuItemSaveAsTemplate);

            this.menuItemLoadTemplate = new MenuItem { Header = "Load a template", Name = "PART_MenuItem_LoadTemplate" };
            // Uses the same rule as saving: loading is enabled only when no ordinary shape is
            // selected.
            this.menuItemLoadTemplate.SetBinding(MenuItem.IsEnabledProperty, new Binding
            {
                Path = new PropertyPath("CurrentSelectedShape"),
                Source = this,
                Mode = BindingMode.OneWay,
                Converter = new NullToEnabledConverter()
            });
            this.menuItemLoadTemplate.Click += this.OnmenuItemLoadTemplatelick;
            this.ContextMenu.Items.Add(this.menuItemLoadTemplate);
        }

        /// <summary>
        /// Ons the menu item save as template click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnmenuItemSaveAsTemplateClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // CheckFileExists is false so a new file name can be typed. OverwritePrompt asks
                // before an existing file is replaced.
                Forms.SaveFileDialog sfd = new Forms.SaveFileDialog()
                {
                    CheckFileExists = false,
                    Filter = "Template files (*.xml)|*.xml",
                    InitialDirectory = ApplicationSessionInformation.ProjectsPath,
                    OverwritePrompt = true,
                    FileName = "Canvas Template"
                };

                if (sfd.ShowDialog() == Forms.DialogResult.OK)
                {
                    StringBuilder builder = new StringBuilder();
                    // The appended closing tag below shows that this text opens a Window root and
                    // leaves it unclosed.
                    this.CanvasData.Serialize(builder);
                    string text = builder.ToString();
                    // An empty serialization shows a warning and writes no file.
                    if (string.IsNullOrEmpty(text))
                    {
                        MessageBox.Show(AOTResource.MESSAGE_EDITOR_TEMPLATE_EMPTY, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    // Closing the root makes the text a complete document that XmlDocument can
                    // load in AddImgByteString.
                    text = string.Format("{0}\n</Window>", text);
                    // The returned text is the reparsed document's OuterXml, now carrying the
                    // embedded image data.
                    text = this.AddImgByteString(text);

                    // StreamWriter creates or overwrites the chosen file, which the dialog has
                    // already confirmed.
                    using (StreamWriter writer = new StreamWriter(sfd.FileName))
                    {
                        writer.Write(text);
                    }

                    Logs.CurrentLog.AddNew(string.Format("Canvas template saved as: {0}", sfd.FileName), LogType.Info);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including XML parsing or file I/O, is written out here and not
                // rethrown, so the click handler never propagates an exception.
                Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// Adds the img byte string.
        /// </summary>
        /// <param name="xml">The XML.</param>
        /// <returns></returns>
        private string AddImgByteString(string xml)
        {
            try
            {
                AOTXmlDataHelper dataHelper = new AOTXmlDataHelper();
                StringReader sr = new StringReader(xml);
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(sr);
                string path = this.Project.TempFolderImagesPath;
                System.Xml.XmlElement root = doc.DocumentElement;
                // The attribute is added only when resizing is allowed, so a disallowed state
                // leaves no AllowResizing attribute.
                if (this.AllowResizing)
                {
                    dataHelper.AddXmlProperty(root, "AllowResizing", "True");
                }

                // The root's Background is handled here because AddImgDataToNode inspects only the
                // children of the element it is given, never that element itself.
                string imgProp = root.GetAttribute("Background");
                string imgName = string.Empty;
                string propData = this.ImgToByteString(imgProp, path, ref imgName);
                // An empty result means there is no image reference or no file on disk, so no
                // attributes are added.
                if (!string.IsNullOrEmpty(propData))
                {
                    dataHelper.AddXmlProperty(root, "BackgroundImg", propData);
                    dataHelper.AddXmlProperty(root, "BackgroundImgName", imgName);
                }

                // Walks every descendant element, adding image data to each in place. The root
                // variable is passed by ref but is not reassigned.
                this.AddImgDataToNode(ref root, path);
                return doc.OuterXml;
            }
            catch (Exception ex)
            {
                // Rethrows to OnmenuItemSaveAsTemplateClick, which logs the error.
                throw ex;
            }
        }

        /// <summary>
        /// Adds the img data to node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="imagesPath">The images path.</param>
        private void AddImgDataToNode(ref System.Xml.XmlElement node, string imagesPath)
        {
            try
            {
                AOTXmlDataHelper dataHelper = new AOTXmlDataHelper();
                string imgName = string.Empty;
                // Each direct child is processed. Grandchildren are reached through the recursive
                // call below.
                foreach (System.Xml.XmlNode child in node.ChildNodes)
                {
                    foreach (string propName in this.ImgPropertyNames)
                    {
                        System.Xml.XmlNode imgProp = child.Attributes.GetNamedItem(propName);
                        if (imgProp != null)
                        {
                            // imgName is shared across iterations but is written only on success,
                            // and it is used only when propData is non-empty. A stale name from an
                            // earlier attribute is therefore never stored.
                            string propData = this.ImgToByteString(imgProp.Value, imagesPath, ref imgName);
                            if (!string.IsNullOrEmpty(propData))
                            {
                                // For example, a Fill attribute that points to an existing image
                                // gains FillImg holding the base64 bytes and FillImgName holding
                                // the file name.
                                dataHelper.AddXmlProperty(child as System.Xml.XmlElement, propName + "Img", propData);
                                dataHelper.AddXmlProperty(child as System.Xml.XmlElement, propName + "ImgName", imgName);
                            }
                        }
                    }

                    // Recursion reaches nested elements, such as the FacePlate and CustomFacePlate
                    // elements a valve writes inside its Valve element.
                    if (child.HasChildNodes)
                    {
                        System.Xml.XmlElement ele = child as System.Xml.XmlElement;
                        if (ele != null)
                        {
                            this.AddImgDataToNode(ref ele, imagesPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows to the caller. In the save path the error ends up logged by the click
                // handler.
                throw ex;
            }
        }

        /// <summary>
        /// Images to byte string.
        /// </summary>
        /// <param name="img">The img.</param>
        /// <param name="imagesPath">The images path.</param>
        /// <param name="imgName">The image name.</param>
        /// <returns></returns>
        private string ImgToByteString(string img, string imagesPath, ref string imgName)
        {
            // Returns the referenced file as base64 and sets imgName to its file name, or returns
            // empty and leaves imgName untouched.
            try
            {
                if (!string.IsNullOrEmpty(img))
                {
                    // StringSplitOptions.None keeps empty parts, so the part count is exact. Only
                    // a value of exactly four parts is treated as an image reference. A value
                    // without the separator gives one part and returns empty.
                    string[] imgParams = img.Split(new string[] { "@@" }, StringSplitOptions.None);
                    if (imgParams.Length == 4)
                    {
                        Uri baseUri = new Uri(imagesPath);
                        // The first part is a relative path in which "%20" is turned back into
                        // spaces, for example "pics/my%20pump.png" becomes "pics/my pump.png".
                        Uri relativeUri = new Uri(imgParams[0].Replace("%20", " "), UriKind.Relative);
                        // The relative path is resolved against the project's temporary images
                        // folder, so embedding needs that folder's copy of the file.
                        Uri uri = new Uri(baseUri, relativeUri);
                        // A missing file yields an empty result, and the attribute keeps only its
                        // original reference.
                        if (System.IO.File.Exists(uri.LocalPath))
                        {
                            imgName = Path.GetFileName(uri.LocalPath);
                            FileStream fs = new FileStream(uri.LocalPath, FileMode.Open, FileAccess.Read);
                            BinaryReader br = new BinaryReader(fs);
                            // The whole file is read into memory in one call.
                            Byte[] data = br.ReadBytes((int)fs.Length);
                            fs.Close();
                            // Base64 lets the binary image travel inside an XML attribute value.
                            return Convert.ToBase64String(data);
                        }
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Ons the menu item load templatelick.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnmenuItemLoadTemplatelick(object sender, RoutedEventArgs e)
        {
            try
            {
                Forms.OpenFileDialog ofd = new Forms.OpenFileDialog()
                {
                    InitialDirectory = ApplicationSessionInformation.ProjectsPath,
                    Filter = "Template files (*.xml)|*.xml"
                };

                // Cancelling the dialog does nothing.
                if (ofd.ShowDialog() == Forms.DialogResult.OK)
                {
                    // A file that has vanished since it was picked is ignored silently.
                    if (!File.Exists(ofd.FileName))
                    {
                        return;
                    }

                    // Errors from LoadTemplate are rethrown there and written out by the catch
                    // below.
                    this.LoadTemplate(ofd.FileName);
                }
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// Loads the template.
        /// </summary>
        /// <param name="path">The path.</param>
        private void LoadTemplate(string path)
        {
            try
            {
                Logs.CurrentLog.AddNew(string.Format(AOTResource.MODULE_EDITOR_MESSAGES_LOADING_TEMPLATE, path), LogType.Info);

                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // Loads the file as written by the save path, including the embedded image
                // attributes.
                doc.Load(path);

                System.Xml.XmlElement root = doc.DocumentElement;
                // The tab builds the shapes from the root element. The loop below then rescales
                // what ends up in Children.
                this.Tab.LoadCanvasTemplate(root);

                // Every child is cast to IISCanvasShape, so the canvas must hold only shapes at
                // this point.
                foreach (IISCanvasShape child in this.Children)
                {
                    // Values below 1 are read as fractions of the canvas size, matching
                    // ISEditorCanvasValve.Serialize, which divides by ActualWidth and
                    // ActualHeight. For example, X 0.25 on an 800-wide canvas becomes 200. Values
                    // of 1 or more stay as pixels, and a real pixel value such as 0.5 is scaled
                    // too.
                    if (child.X < 1)
                    {
                        // If the canvas has not been laid out, ActualWidth is 0 and fractional
                        // values become 0.
                        child.X = child.X * this.ActualWidth;
                    }

                    if (child.Y < 1)
                    {
                        child.Y = child.Y * this.ActualHeight;
                    }

                    if (child.Width < 1)
                    {
                        child.Width = child.Width * this.ActualWidth;
                    }

                    if (child.Height < 1)
                    {
                        child.Height = child.Height * this.ActualHeight;
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows to OnmenuItemLoadTemplatelick, which logs the error.
                throw ex;
            }
        }

        /// <summary>
        /// Apply default setup for the given control.
        /// </summary>
        /// <param name="instance">The UIElement.</param>
        protected override void ApplyDefaults(UIElement instance)
        {
            if (instance == null)
            {
                return;
            }

            // These properties are never copied from the defaults, so a new shape keeps its
            // placement position and its own faceplate.
            var propertyNames = new List<string> { "X", "Y", "FacePlate" };

            Type type = instance.GetType();
            // Defaults are matched on the short type name and the first entry wins, so same-named
            // classes in different namespaces share one entry.
            DefaultTypeValue typeDefaults = ConfigurationData.CurrentConfiguration.DefaultValues.FirstOrDefault(i => i.ClassName == type.Name);
            // A type without configured defaults, or without a default control, keeps its
            // constructed values.
            if (typeDefaults == null || typeDefaults.Control == null)
            {
                return;
            }

            foreach (string propertyName in typeDefaults.Control.Properties)
            {
                bool found = false;

                foreach (string name in propertyNames)
                {
                    // The exclusion check ignores case, but GetProperty below matches the exact
                    // name. A configured name must therefore have the property's exact casing to
                    // be copied.
                    if (string.Equals(name, propertyName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    PropertyInfo prop = type.GetProperty(propertyName);
                    if (prop != null)
                    {
                        try
                        {
                            // The property is taken from the instance's type and read from the
                            // defaults control, so that control must be of a compatible type, or
                            // the read fails and is logged.
                            prop.SetValue(instance, prop.GetValue(typeDefaults.Control, null), null);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one property is logged and the remaining properties are
                            // still applied.
                            Injection.WriteLine(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ons the drop.
        /// </summary>
        /// <param name="e">The <see cref="DragEventArgs" /> instance containing the event data.</param>
        protected override void OnDrop(DragEventArgs e)
        {
            // Drops that carry anything other than a palette item are ignored.
            ISPaletteItem item = e.Data.GetData(typeof(ISPaletteItem)) as ISPaletteItem;
            if (item == null)
            {
                return;
            }

            try
            {
                Type type = item.Type;
                if (type == null)
                {
                    return;
                }

                // The drop point is taken relative to this canvas and becomes the new shape's
                // position.
                Point mousePosition = e.GetPosition(this);
                double x = mousePosition.X;
                double y = mousePosition.Y;

                // The new shape becomes the current selection and the canvas is marked dirty.
                // Clearing the palette selection stops the next click from placing another copy.
                this.CurrentSelectedShape = this.CreateInstance(type, x, y);
                this.CanvasData.IsDirty = true;
                this.SelectedPalette = null;
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
                // Failures are both written out and shown in the canvas trace as errors.
                this.Trace(string.Format("Error: {0}", ex.ToString()), LogType.Error);
            }
        }
        #endregion

        /// <summary>
        /// Ons the preview mouse left button down.
        /// </summary>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                // Synchro projects never raise CanvasDoubleClicked.
                if (this.Project != null && this.Project.ProjectType != ProjectTypes.Synchro)
                {
                    // Any even click count counts as a double click, so counts 2 and 4 raise the
                    // event but 3 does not.
                    if (e.ClickCount > 0 && (e.ClickCount % 2) == 0)
                    {
                        this.RaiseEvent(new CanvasDoubleClickedEventArgs(ISEditorCanvas.CanvasDoubleClickedEvent, this));
                    }
                }

                // A null child means the click landed on empty canvas rather than on a shape. Only
                // then does a selected palette item get placed.
                if (this.FindCanvasChild(e.Source as DependencyObject) == null && this.SelectedPalette != null)
                {
                    ISPaletteItem item = this.SelectedPalette;
                    if (item != null)
                    {
                        Type type = item.Type;
                        if (type == null)
                        {
                            return;
                        }

                        Point mousePosition = e.GetPosition(this);
                        double x = mousePosition.X;
                        double y = mousePosition.Y;

                        this.CurrentSelectedShape = this.CreateInstance(type, x, y);
                        this.CanvasData.IsDirty = true;
                        // Marking the click handled and returning skips the base handling, so the
                        // placing click does not also start a selection.
                        e.Handled = true;
                        this.SelectedPalette = null;

                        return;
                    }
                }
                else
                {
                    // A click on a shape, or with no palette item selected, clears any pending
                    // palette selection.
                    this.SelectedPalette = null;
                }

                // Reached for every click that did not place a shape.
                base.OnPreviewMouseLeftButtonDown(e);
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
                this.Trace(string.Format("Error: {0}", ex.ToString()), LogType.Error);
            }
        }

        #region Functions

        /// <summary>
        /// Adds the new child.
        /// </summary>
        /// <param name="instance">The instance.</param>
        public override void AddChild(UIElement instance)
        {
            // A shape without a name is given a generated one before it is added.
            if ((instance is IISCanvasShape) && string.IsNullOrEmpty((instance as IISCanvasShape).ShapeName))
            {
                (instance as IISCanvasShape).ShapeName = this.GetShapeName(instance as IISCanvasShape);
            }

            // The element is added to the visual children before it is registered anywhere else.
            this.Children.Add(instance);
            if (this.PaletteItems != null)
            {
                // The browser entry is paired with the palette item whose ClassName matches the
                // instance's short type name, or with null if none matches.
                ISBrowserItem browserItem = new ISBrowserItem(
                        this.PaletteItems.FirstOrDefault(pi => pi.ClassName == instance.GetType().Name), instance, this);
                  this.Shapes.Add(browserItem);
            }

            IISCanvasDataItem shapeData = instance as IISCanvasDataItem;
            // The view model, if present, receives a "CreateInstance" command. Its parameter is
            // null when the instance is not an IISCanvasDataItem.
            IAOTViewModel viewModel = this.DataContext as IAOTViewModel;

            if (viewModel != null)
            {
                CommandComplexParameter param = new CommandComplexParameter();
                param.Parameters.Add(shapeData);
                viewModel.RunCommand("CreateInstance", param);
            }

            // Only shapes that carry a data item are registered in CanvasData.
            if (shapeData != null && shapeData.DataItem != null)
            {
                this.CanvasData.AddItem(shapeData.DataItem);
            }
        }
        #endregion
    }
}
