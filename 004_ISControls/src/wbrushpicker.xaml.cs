/*
 * A modal brush picker window that offers several sources: named system brushes, a Windows Forms
 * color dialog, a history of earlier results, image files from disk, and a gallery folder under
 * the application store path. SelectedBrush holds the current choice, and LastBrush keeps the
 * brush passed to SetBrush so Cancel can restore it. IsCancelled starts true and only Ok_Click
 * clears it, so callers should read SelectedBrush only when IsCancelled is false. Image choices
 * flow through CreateImageBrush and CreateBrush, which rebuild an ImageBrush from _Path and the
 * stretch and alignment properties. Images from outside ImagesPath are copied into it, either
 * straight away when picked from disk or on OK when picked from the gallery. Callers call SetBrush
 * between construction and ShowDialog.
 */
using Infragistics.Windows;
using IS.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace IS.Controls
{
    /// <summary>
    /// Interaction logic for BrushPicker.xaml
    /// </summary>
    public partial class WBrushPicker : GlassWindow
    {
        /// <summary>
        /// Set only by a gallery pick, so that Ok_Click copies that image into ImagesPath. Choosing
        /// a file from disk, Cancel and Clear all reset it, because those paths either copy the
        /// file themselves or need no copy.
        /// </summary>
        private bool _needCopyToProject = false;

        public WBrushPicker(string imagesPath = null)
        {
            // InitializeComponent must come first, because LoadGalleryImages fills the images list
            // that it creates.
            InitializeComponent();
            this.ImagesPath = imagesPath;

            // These hold every value of each enum, giving the choices for the stretch and
            // alignment selectors.
            Stretchs = Enum.GetValues(typeof(Stretch));

            AlignmentXs = Enum.GetValues(typeof(AlignmentX));

            AlignmentYs = Enum.GetValues(typeof(AlignmentY));

            // Load fills the basic and history color lists; LoadGalleryImages then lists the files
            // in the gallery folder.
            Load();
            LoadGalleryImages();

            //Default help id for this picker 
            SetValue(AOTHelpProvider.HelpIdProperty, "17");
        }

        #region Member

        /// <summary>
        /// Defaults to true, so a window closed any way other than OK or Clear reports as
        /// cancelled.
        /// </summary>
        public static readonly DependencyProperty IsCancelledProperty =
            DependencyProperty.Register("IsCancelled", typeof(bool), typeof(WBrushPicker), new UIPropertyMetadata(true));

        public bool IsCancelled
        {
            get { return (bool)this.GetValue(IsCancelledProperty); }
            set { this.SetValue(IsCancelledProperty, value); }
        }

        public static readonly DependencyProperty SelectedBrushProperty =
            DependencyProperty.Register("SelectedBrush", typeof(System.Windows.Media.Brush), typeof(WBrushPicker), new UIPropertyMetadata(Brushes.Transparent));

        public System.Windows.Media.Brush SelectedBrush
        {
            get { return (System.Windows.Media.Brush)this.GetValue(SelectedBrushProperty); }
            set { this.SetValue(SelectedBrushProperty, value); }
        }

        /// <summary>
        /// Holds the brush given to SetBrush; Cancel_Click puts it back into SelectedBrush.
        /// </summary>
        public static readonly DependencyProperty LastBrushProperty =
            DependencyProperty.Register("LastBrush", typeof(System.Windows.Media.Brush), typeof(WBrushPicker), new UIPropertyMetadata(Brushes.Transparent));

        public System.Windows.Media.Brush LastBrush
        {
            get { return (System.Windows.Media.Brush)this.GetValue(LastBrushProperty); }
            set { this.SetValue(LastBrushProperty, value); }
        }

        /// <summary>
        /// Tracks the last solid or named color chosen, separately from SelectedBrush, which may
        /// hold an image brush.
        /// </summary>
        public static readonly DependencyProperty ColorBrushProperty =
            DependencyProperty.Register("ColorBrush", typeof(System.Windows.Media.Brush), typeof(WBrushPicker), new UIPropertyMetadata(Brushes.Transparent));

        public System.Windows.Media.Brush ColorBrush
        {
            get { return (System.Windows.Media.Brush)this.GetValue(ColorBrushProperty); }
            set { this.SetValue(ColorBrushProperty, value); }
        }

        #region ImageBrush

        /// <summary>
        /// Full path of the image behind the current brush. SetBrush, SelectImage_Click and a gallery
        /// pick set it, and CreateImageBrush repoints it at the project copy.
        /// </summary>
        private string _Path { get; set; }

        #region SelectedStretch

        /// <summary>
        /// WPF calls this only when the effective value changes. It forwards to the instance, which
        /// rebuilds the image brush from the current _Path.
        /// </summary>
        static void OnSelectedStretchChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((WBrushPicker)d).OnSelectedStretchChange(e);
        }

        public void OnSelectedStretchChange(DependencyPropertyChangedEventArgs e)
        {
            this.CreateImageBrush();
        }

        private void GalleryReplace_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The gallery selection only enables the action; replace_file finds the file to
                // overwrite by the chosen file's name.
                if (images.SelectedIndex == -1)
                    return;
                replace_file();
            }
            catch (Exception ex)
            {
                Helper.Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// Overwrites the file of the same name in ImagesPath with a file chosen from disk, then
        /// rebuilds the brush from it. If ImagesPath is null, Path.Combine throws and
        /// GalleryReplace_Click logs the exception.
        /// </summary>
        private void replace_file()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "JPEG Files (*.jpeg)|*.jpg|PNG Files (*.png)|*.png|JPG Files (*.jpg)|*.jpg|GIF Files (*.gif)|*.gif";

            bool? result = dlg.ShowDialog();
            if (result == false)
                return;

            string fileName = dlg.FileName;
            string path = Path.Combine(ImagesPath, new FileInfo(fileName).Name);
            if (Path.GetFileName(fileName) != Path.GetFileName(path))
            {
                MessageBox.Show("Filename must be the same.", AspenTech.AspenOperatorTraining.Localization.AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // A replacement is made only when ImagesPath already holds a file of that name;
            // otherwise the user is told and nothing is copied.
            if (File.Exists(path))
            {
                File.Copy(fileName, path, true);
                MessageBox.Show("You have to save the project and reopen it for refreshing all references.", AspenTech.AspenOperatorTraining.Localization.AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // CreateBrush loads with OnLoad caching, so the copied file is not held open by
                // the new brush.
                this.CreateBrush(path);
            }
            else
            {
                MessageBox.Show("This image doesn't exist in your project.", AspenTech.AspenOperatorTraining.Localization.AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

        }

        /// <summary>
        /// Lists every file in the gallery folder, whatever its extension, as an anonymous object
        /// with Name and file properties. When the folder is missing it is created and the list
        /// stays empty.
        /// </summary>
        private void LoadGalleryImages()
        {
            try
            {
                if (string.IsNullOrEmpty(GalleryImagesPath)) return;
                if (!Directory.Exists(GalleryImagesPath))
                {
                    Directory.CreateDirectory(GalleryImagesPath);
                    return;
                }
                var imgNames = Directory.GetFiles(GalleryImagesPath, "*.*");
                // Gallery_SelectionChanged casts items back to an anonymous type with the same
                // property names, types and order. Changing this shape in only one place makes
                // that cast fail.
                foreach (var img in imgNames)
                    images.Items.Add(new { Name = Path.GetFileNameWithoutExtension(img.ToString()), file = img });
            }
            catch (Exception ex)
            {
                Helper.Injection.WriteLine(ex);
            }
        }
        #endregion

        #region SelectedAlignmentX

        static void OnSelectedAlignmentXChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((WBrushPicker)d).OnSelectedAlignmentXChange(e);
        }

        public void OnSelectedAlignmentXChange(DependencyPropertyChangedEventArgs e)
        {
            this.CreateImageBrush();
        }

        #endregion

        #region SelectedAlignmentY

        static void OnSelectedAlignmentYChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((WBrushPicker)d).OnSelectedAlignmentYChange(e);
        }

        public void OnSelectedAlignmentYChange(DependencyPropertyChangedEventArgs e)
        {
            this.CreateImageBrush();
        }

        #endregion

        #endregion

        #region Apply

        /// <summary>
        /// Defaults to None. While Fill or UniformToFill is selected, CreateBrush ignores the two
        /// alignment properties and centers the image.
        /// </summary>
        public static readonly DependencyProperty SelectedStretchProperty =
            DependencyProperty.Register("SelectedStretch", typeof(Stretch), typeof(WBrushPicker),
                new FrameworkPropertyMetadata(Stretch.None, FrameworkPropertyMetadataOptions.None, OnSelectedStretchChanged, null));

        public Stretch SelectedStretch
        {
            get { return (Stretch)this.GetValue(SelectedStretchProperty); }
            set { this.SetValue(SelectedStretchProperty, value); }
        }

        public static readonly DependencyProperty SelectedAlignmentXProperty =
            DependencyProperty.Register("SelectedAlignmentX", typeof(AlignmentX), typeof(WBrushPicker),
                new FrameworkPropertyMetadata(AlignmentX.Left, FrameworkPropertyMetadataOptions.None, OnSelectedAlignmentXChanged, null));

        public AlignmentX SelectedAlignmentX
        {
            get { return (AlignmentX)this.GetValue(SelectedAlignmentXProperty); }
            set { this.SetValue(SelectedAlignmentXProperty, value); }
        }

        public static readonly DependencyProperty SelectedAlignmentYProperty =
            DependencyProperty.Register("SelectedAlignmentY", typeof(AlignmentY), typeof(WBrushPicker),
                new FrameworkPropertyMetadata(AlignmentY.Top, FrameworkPropertyMetadataOptions.None, OnSelectedAlignmentYChanged, null));

        public AlignmentY SelectedAlignmentY
        {
            get { return (AlignmentY)this.GetValue(SelectedAlignmentYProperty); }
            set { this.SetValue(SelectedAlignmentYProperty, value); }
        }

        public static readonly DependencyProperty StretchsProperty =
            DependencyProperty.Register("Stretchs", typeof(Array), typeof(WBrushPicker), new UIPropertyMetadata(null));

        public Array Stretchs
        {
            get { return (Array)this.GetValue(StretchsProperty); }
            set { this.SetValue(StretchsProperty, value); }
        }

        public static readonly DependencyProperty AlignmentXsProperty =
            DependencyProperty.Register("AlignmentXs", typeof(Array), typeof(WBrushPicker), new UIPropertyMetadata(null));

        public Array AlignmentXs
        {
            get { return (Array)this.GetValue(AlignmentXsProperty); }
            set { this.SetValue(AlignmentXsProperty, value); }
        }

        public static readonly DependencyProperty AlignmentYsProperty =
            DependencyProperty.Register("AlignmentYs", typeof(Array), typeof(WBrushPicker), new UIPropertyMetadata(null));

        public Array AlignmentYs
        {
            get { return (Array)this.GetValue(AlignmentYsProperty); }
            set { this.SetValue(AlignmentYsProperty, value); }
        }



        #endregion

        #region Images Path

        public string ImagesPath { get; set; }
        private string _galleryImagesPath = string.Empty;
        /// <summary>
        /// Built lazily from the session store path and cached after the first non-empty result, so
        /// a later change to the store path is not picked up.
        /// </summary>
        public string GalleryImagesPath
        {
            get
            {
                if (string.IsNullOrEmpty(_galleryImagesPath))
                {
                    _galleryImagesPath = Path.Combine(Helper.ApplicationSessionInformation.StorePath, "GalleryImages");
                }
                return _galleryImagesPath;
            }
        }
        #endregion

        #region Colors

        public static readonly DependencyProperty BasicColorsProperty =
            DependencyProperty.Register("BasicColors", typeof(ObservableCollection<ColourItem>), typeof(WBrushPicker), new UIPropertyMetadata(null));

        public ObservableCollection<ColourItem> BasicColors
        {
            get { return (ObservableCollection<ColourItem>)this.GetValue(BasicColorsProperty); }
            set { this.SetValue(BasicColorsProperty, value); }
        }

        /// <summary>
        /// Static, so it is shared by all picker instances for the life of the process; Ok_Click
        /// prepends to it every time OK is confirmed.
        /// </summary>
        private static IList<ColourItem> _HistoryColors = new List<ColourItem>();

        public static readonly DependencyProperty HistoryColorsProperty =
            DependencyProperty.Register("HistoryColors", typeof(ObservableCollection<ColourItem>), typeof(WBrushPicker), new UIPropertyMetadata(null));

        public ObservableCollection<ColourItem> HistoryColors
        {
            get { return (ObservableCollection<ColourItem>)this.GetValue(HistoryColorsProperty); }
            set { this.SetValue(HistoryColorsProperty, value); }
        }
        #endregion

        #endregion

        #region Method

        /// <summary>
        /// The second argument is used only so the compiler can infer T, which lets a value be cast
        /// to an anonymous type that cannot be named.
        /// </summary>
        private T Cast<T>(object obj, T type)
        {
            return (T)obj;
        }

        /// <summary>
        /// Reflects over every public static property of Brushes, naming each entry after its
        /// property, for example Red.
        /// </summary>
        private void Load()
        {
            ObservableCollection<ColourItem> colors = new ObservableCollection<ColourItem>();
            foreach (var prop in typeof(System.Windows.Media.Brushes).GetProperties())
                colors.Add(new ColourItem((Brush)prop.GetValue(null, null), prop.Name));
            this.BasicColors = colors;

            // HistoryColors is a snapshot taken at construction, so colors added by Ok_Click show
            // up only in pickers opened later.
            var tmp = new ObservableCollection<ColourItem>();
            foreach (var t in _HistoryColors)
            {
                tmp.Add(t);
            }
            this.HistoryColors = tmp;
        }

        /// <summary>
        /// Seeds the dialog with the caller's current brush. For an image brush, the image source
        /// must be a BitmapImage, because the cast below is unchecked.
        /// </summary>
        public void SetBrush(System.Windows.Media.Brush brush)
        {
            this.SelectedBrush = brush;
            this.LastBrush = brush;
            if (brush is ImageBrush)
            {
                var ib = brush as ImageBrush;
                // _Path must be set before the stretch and alignment setters below, since each
                // change callback rebuilds the brush from _Path. Only %20 escapes in the URI path
                // are turned back into spaces.
                this._Path = Path.GetFullPath(((System.Windows.Media.Imaging.BitmapImage)ib.ImageSource).UriSource.AbsolutePath.Replace("%20", " "));
                this.SelectedStretch = ib.Stretch;
                this.SelectedAlignmentX = ib.AlignmentX;
                this.SelectedAlignmentY = ib.AlignmentY;
            }
            else
            {
                // Only non-image brushes update ColorBrush; an image brush leaves the color side
                // as it was.
                this.ColorBrush = brush;
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds SelectedBrush from _Path. isImageChanged is true only when a new file was
        /// picked from disk, and only then is anything copied. When only stretch or alignment
        /// changes, the brush is rebuilt from wherever _Path points.
        /// </summary>
        private void CreateImageBrush(bool isImageChanged = false)
        {
            // A missing file, or a null _Path before any image is chosen, leaves the current brush
            // untouched.
            if (!File.Exists(this._Path))
                return;
            #region Copy to project
            // Any copy is handled here, so a pending gallery copy is dropped to stop Ok_Click
            // copying again.
            if (isImageChanged)
                _needCopyToProject = false;
            try
            {
                string savePath = this.ImagesPath;
                // With no ImagesPath, as when the picker is opened without one, the method stops
                // before CreateBrush, so stretch and alignment changes do not rebuild the brush.
                if (string.IsNullOrEmpty(savePath)) return;
                // A plain string prefix test decides whether the image already lives under the
                // project images folder. For example, with ImagesPath C:\Proj\Images and _Path
                // C:\Pics\a.png, the target becomes C:\Proj\Images\a.png.
                if (!this._Path.StartsWith(savePath))
                {
                    if (!Directory.Exists(savePath))
                        Directory.CreateDirectory(savePath);
                    //Save to project
                    savePath = Path.Combine(savePath, new FileInfo(this._Path).Name);
                    // On a name clash, the new file is not copied. A Yes answer copies the
                    // existing project file to the gallery and switches to it; either answer ends
                    // the method here.
                    if (File.Exists(savePath) && isImageChanged)
                    {
                        if (MessageBox.Show("This file name has already been used in this project. Do you want to save it to gallery?", AspenTech.AspenOperatorTraining.Localization.AOTResource.PROGRAM_NAME, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                        {
                            SaveToGallery(savePath);
                            this.CreateBrush(savePath);
                            this._Path = savePath;
                        }
                        return;
                    }
                    // Paths are compared as full paths, ignoring case and trailing backslashes, so
                    // a file is never copied onto itself. The picked file is also copied into the
                    // gallery, overwriting any file with the same name there.
                    if (string.Compare(Path.GetFullPath(savePath).TrimEnd('\\'), Path.GetFullPath(this._Path).TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase) != 0 && isImageChanged)
                    {
                        File.Copy(this._Path, savePath, true);
                        string project_path = Path.Combine(GalleryImagesPath, new FileInfo(_Path).Name);
                        File.Copy(this._Path, project_path, true);
                    }
                    // After a copy, _Path points at the project copy, so later stretch and
                    // alignment changes read that copy.
                    if (isImageChanged)
                        this._Path = savePath;
                    else
                        savePath = this._Path;
                }
                else
                {
                    savePath = this._Path;
                }
                CreateBrush(savePath);
            }
            catch (NotSupportedException)
            {
                // A NotSupportedException is treated as an unreadable image, and the selection
                // falls back to white.
                MessageBox.Show(AspenTech.AspenOperatorTraining.Localization.AOTResource.MESSAGE_NOT_VALID_IMAGE, AspenTech.AspenOperatorTraining.Localization.AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this.SelectedBrush = Brushes.White;
            }
            catch (Exception ex)
            {
                Helper.Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// Copies a project image into the gallery without overwriting. On a name clash, a
        /// yyMMddHHmmss timestamp is added before the extension, turning valve.png into valve_
        /// followed by twelve digits and .png.
        /// </summary>
        private void SaveToGallery(string projectPath)
        {
            try
            {
                string project_path = Path.Combine(GalleryImagesPath, new FileInfo(projectPath).Name);
                if (File.Exists(project_path))
                {
                    string name = System.IO.Path.GetFileNameWithoutExtension(projectPath);
                    string extension = System.IO.Path.GetExtension(projectPath);
                    project_path = Path.Combine(GalleryImagesPath, string.Format("{0}_{1}{2}", name, DateTime.Now.ToString("yyMMddHHmmss"), extension));
                }

                // The success message appears only when the source file exists and the copy did
                // not throw.
                if (File.Exists(projectPath))
                {
                    File.Copy(projectPath, project_path, true);
                    MessageBox.Show("Save successfully.", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                Helper.Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// Loads the bitmap and wraps it in an ImageBrush that uses the current stretch and
        /// alignment; the result becomes SelectedBrush.
        /// </summary>
        private void CreateBrush(string path)
        {
            #region  Use ImageBrush
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            // OnLoad reads the whole image during EndInit and releases the file, which lets later
            // File.Copy calls overwrite it.
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.UriSource = new Uri(path, UriKind.Absolute);
            bi.EndInit();

            ImageBrush brush = new ImageBrush(bi);
            brush.Stretch = SelectedStretch;
            // These two modes fill the whole area, so the image is centered and the alignment
            // selectors have no effect.
            if (SelectedStretch == Stretch.Fill || SelectedStretch == Stretch.UniformToFill)
            {
                brush.AlignmentY = AlignmentY.Center;
                brush.AlignmentX = AlignmentX.Center;
            }
            else
            {
                brush.AlignmentY = SelectedAlignmentY;
                brush.AlignmentX = SelectedAlignmentX;
            }
            #endregion

            this.SelectedBrush = brush;
        }
        #endregion

        /// <summary>
        /// Shows a gallery image right away but defers copying it into the project until OK.
        /// </summary>
        private void Gallery_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // If the selection is cleared, the cast yields null, the member access throws, and
                // the catch below logs it.
                var image = this.Cast((sender as ListBox).SelectedItem, new { Name = "", file = "" });
                CreateBrush(image.file);
                this._Path = image.file;
                _needCopyToProject = true;
            }
            catch (Exception ex)
            {
                Helper.Injection.WriteLine(ex);
            }
        }

        #region Events

        /// <summary>
        /// Confirms the choice: records it in the shared history, copies a pending gallery image
        /// into ImagesPath, marks the dialog as not cancelled, and closes it.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Every confirmed brush is recorded, including image brushes and the white brush from
            // Clear.
            _HistoryColors.Insert(0, new ColourItem(this.SelectedBrush, "Custom"));

            #region Copy to project

            if (_needCopyToProject)
            {
                try
                {
                    string savePath = this.ImagesPath;
                    if (!string.IsNullOrEmpty(savePath))
                    {
                        if (!Directory.Exists(savePath))
                            Directory.CreateDirectory(savePath);
                        if (this.SelectedBrush != null && this.SelectedBrush is ImageBrush)
                        {
                            var bitmap = (this.SelectedBrush as ImageBrush).ImageSource as System.Windows.Media.Imaging.BitmapImage;
                            if (bitmap != null)
                            {
                                // LocalPath gives the file path of the gallery image that the
                                // brush was loaded from.
                                string imagePath = bitmap.UriSource.LocalPath;
                                savePath = Path.Combine(savePath, new FileInfo(imagePath).Name);
                                // An existing project file is never overwritten; the same
                                // timestamp suffix as in SaveToGallery makes the name unique.
                                if (File.Exists(savePath))
                                {
                                    string name = System.IO.Path.GetFileNameWithoutExtension(imagePath);
                                    string extension = System.IO.Path.GetExtension(imagePath);
                                    savePath = Path.Combine(this.ImagesPath, string.Format("{0}_{1}{2}", name, DateTime.Now.ToString("yyMMddHHmmss"), extension));
                                }
                                System.IO.File.Copy(imagePath, savePath, true);
                                // The returned brush is rebuilt from the project copy, so the
                                // caller receives a brush that points into ImagesPath.
                                this.CreateBrush(savePath);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Helper.Injection.WriteLine(ex);
                }
            }
            #endregion
            this.IsCancelled = false;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            _needCopyToProject = false;
            // Restores the brush given to SetBrush. IsCancelled keeps its default of true, so
            // callers ignore the result.
            this.SelectedBrush = LastBrush;
            this.Close();
        }

        /// <summary>
        /// Confirms a plain white brush through Ok_Click, so it is recorded in the history and
        /// IsCancelled is cleared.
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first so that Ok_Click does not copy a previously picked gallery image.
            _needCopyToProject = false;
            this.SelectedBrush = Brushes.White;
            Ok_Click(sender, e);
        }

        /// <summary>
        /// Picks an image from disk and passes it through CreateImageBrush with isImageChanged
        /// true, which copies it into the project and the gallery when needed.
        /// </summary>
        private void SelectImage_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "Image Files | *.jpg; *.jpeg; *.png; *.gif; *.bmp";
            ofd.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);

            if (ofd.ShowDialog() == true)
            {
                this._Path = ofd.FileName;
                CreateImageBrush(true);
            }
        }

        private void SelectColor_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Media.Color selectedColour;
            if (this.SelectedBrush != null)
            {
                selectedColour = (System.Windows.Media.Color)this.SelectedBrush.GetValue(SolidColorBrush.ColorProperty);
            }
            #region uses Windows Forms ColorDialog
            System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
            // Cancelling the color dialog returns early and keeps the current brush.
            if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only red, green and blue are copied, so the resulting color is always fully
                // opaque.
                selectedColour = System.Windows.Media.Color.FromRgb(colorDlg.Color.R, colorDlg.Color.G, colorDlg.Color.B);
            }
            else
            {
                return;
            }
            #endregion

            this.SelectedBrush = new SolidColorBrush(selectedColour);
            this.ColorBrush = this.SelectedBrush;
        }
        #endregion

        /// <summary>
        /// Handles picks from a color list; a null item, as when the selection is cleared, is
        /// ignored.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var c = (sender as ListBox).SelectedItem as ColourItem;
            if (c == null) return;
            this.SelectedBrush = c.Colour;
            this.ColorBrush = this.SelectedBrush;
        }

        private void btnOpenGallery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Directory.Exists(GalleryImagesPath))
                    Directory.CreateDirectory(GalleryImagesPath);
                // Opens the gallery folder through the shell; the folder is created first so that
                // this call has something to open.
                System.Diagnostics.Process.Start(GalleryImagesPath);
            }
            catch (Exception ex)
            {
                Helper.Injection.WriteLine(ex);
            }
        }

        /// <summary>
        /// Same handling as ListBox_SelectionChanged, for a color combo box.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var c = (sender as ComboBox).SelectedItem as ColourItem;
            if (c == null) return;
            this.SelectedBrush = c.Colour;
            this.ColorBrush = this.SelectedBrush;
        }
    }

    /// <summary>
    /// A named brush entry used for the basic and history color lists. Each setter raises a change
    /// notification through OnChange, but only when the value actually changes.
    /// </summary>
    public class ColourItem : Helper.Base
    {

        public ColourItem() { }

        public ColourItem(Brush colour, string colourName)
        {
            Colour = colour;
            ColourName = colourName;
        }

        Brush _Colour;
        public Brush Colour
        {
            get { return _Colour; }
            set
            {
                // Brushes are compared by reference, so assigning the same instance raises no
                // notification.
                if (_Colour == value) return;
                _Colour = value;
                OnChange("Colour");
            }
        }

        string _ColourName;
        public string ColourName
        {
            get
            {
                return _ColourName;
            }
            set
            {
                if (_ColourName == value) return;
                _ColourName = value;
                OnChange("ColourName");
            }
        }
    }
}
