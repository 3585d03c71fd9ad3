/*
 * Hosts an Infragistics XamDataChart, which PrepareChart (called from Init) creates once and shows
 * as this control's content. Two-way bindings mirror the chart's WindowRect and horizontal zoombar
 * range into dependency properties of the same meaning. An optional context menu resets the zoom
 * and exports the chart as a JPEG or PNG image. Protected helpers give subclasses series colors,
 * dash patterns, a shared stop flag for worker threads and a forced garbage collection. Dispose
 * empties the color lists and drops the chart.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Infragistics.Controls.Charts;
using AspenTech.AspenOperatorTraining.Localization;
using Color = System.Drawing.Color;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System;
using Infragistics.Controls.Interactions;
using System.Windows.Data;
using System.Windows.Controls.Primitives;

namespace IS.Controls {
    public class ISPlot : ContentControl {
        #region "WindowRect"
        public Rect WindowRect {
            get { return (Rect)base.GetValue(WindowRectProperty); }
            set { base.SetValue(WindowRectProperty, value); }
        }
        /// <summary>
        /// Registered without metadata, so it holds a zero Rect until the binding from PrepareChart
        /// brings in the chart's value.
        /// </summary>
        public static readonly DependencyProperty WindowRectProperty = DependencyProperty.Register("WindowRect", typeof(Rect), typeof(ISPlot));
        #endregion

        #region "HorizontalZoombarRange"
        public Infragistics.Controls.Range HorizontalZoombarRange {
            get { return (Infragistics.Controls.Range)base.GetValue(HorizontalZoombarRangeProperty); }
            set { base.SetValue(HorizontalZoombarRangeProperty, value); }
        }
        public static readonly DependencyProperty HorizontalZoombarRangeProperty = DependencyProperty.Register("HorizontalZoombarRange", typeof(Infragistics.Controls.Range), typeof(ISPlot));
        #endregion

        /// <summary>
        /// Null until PrepareChart runs, and null again after Dispose.
        /// </summary>
        protected XamDataChart _PlotCtrl = null;

        protected int _readerCount = 0;
        /// <summary>
        /// The field is volatile, so a value written by StopThreads or StartThreads on one thread
        /// is read fresh on other threads.
        /// </summary>
        protected volatile bool _stopThreads = false;
        #region properties
        /// <summary>
        /// Read only when PrepareChart first creates the chart, so it must be set before Init to
        /// take effect.
        /// </summary>
        public bool ContextMenuEnable {
            get; set;
        } = true;

        /// <summary>
        /// PlotName use in message when export chart to .jpg or .png
        /// </summary>
        public string PlotName {
            get; set;
        } = "Chart";
        /// <summary>
        /// A .NET format string for 24-hour hours, minutes and seconds.
        /// </summary>
        protected string XFormat = "HH:mm:ss";
        protected Brush HiddenBrush = new SolidColorBrush(Colors.Transparent);
        protected IList<Color> _colors = new List<Color>();

        /// <summary>
        /// The first five colors that GenerateColors hands out.
        /// </summary>
        private readonly IList<Color> _defaultColors = new List<Color>() { Color.Blue, Color.Gray, Color.Orange, Color.Green, Color.Black };
        /// <summary>
        /// ToOADate counts days since 1899, so the int seed is the whole day count and stays the
        /// same for an entire UTC day.
        /// </summary>
        private readonly System.Random _colorGenerator = new System.Random((int)DateTime.UtcNow.ToOADate());

        protected double MaxTimeRange {
            get;
            set;
        } = 1800;

        #endregion


        public ISPlot() {

            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.VerticalContentAlignment = VerticalAlignment.Stretch;
            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        }

        /// <summary>
        /// The base version ignores isMapCurve and only prepares the chart.
        /// </summary>
        public virtual void Init(bool isMapCurve) {
            PrepareChart();
        }

        protected virtual void PrepareChart() {
            // The guard makes repeated Init calls reuse the existing chart and its bindings.
            if (_PlotCtrl == null) {
                _PlotCtrl = new XamDataChart();

                // Both bindings are two-way: zooming in the chart updates WindowRect here, and
                // setting WindowRect here moves the chart. The second binding follows the path
                // HorizontalZoombar.Range on the chart.
                SetBinding(WindowRectProperty, new Binding("WindowRect") { Source = _PlotCtrl, Mode = BindingMode.TwoWay });
                SetBinding(HorizontalZoombarRangeProperty, new Binding("HorizontalZoombar.Range") { Source = _PlotCtrl, Mode = BindingMode.TwoWay });

                if (ContextMenuEnable) {
                    _PlotCtrl.ContextMenu = CreateContextMenu();
                }
                else {
                    _PlotCtrl.ContextMenu = null;
                }

                _PlotCtrl.IsHorizontalZoomEnabled = true;
                _PlotCtrl.IsVerticalZoomEnabled = true;

                this.Content = _PlotCtrl;
            }
        }

        /// <summary>
        /// Builds a menu with a zoom reset entry, a separator and a save-image submenu holding JPEG
        /// and PNG entries. The header texts come from AOTResource.
        /// </summary>
        private ContextMenu CreateContextMenu() {

            ContextMenu contextMenu = new ContextMenu();
            MenuItem mnu_ResetZoom = new MenuItem();

            mnu_ResetZoom.Header = AOTResource.PLOT_MENU_ZOOM_RESET;
            mnu_ResetZoom.Click += MnuZoomReset_Click;

            contextMenu.Items.Add(mnu_ResetZoom);
            contextMenu.Items.Add(new Separator());

            MenuItem savejpg = new MenuItem();
            savejpg.Header = AOTResource.PLOT_MENU_SAVE_IMG_JPEG;
            savejpg.Click += MnuExportJPG_Click;

            MenuItem savepng = new MenuItem();
            savepng.Header = AOTResource.PLOT_MENU_SAVE_IMG_PNG;
            savepng.Click += MnuExportPNG_Click;

            MenuItem saveimg = new MenuItem();
            saveimg.Header = AOTResource.PLOT_MENU_SAVE_IMG;
            saveimg.Items.Add(savejpg);
            saveimg.Items.Add(savepng);

            contextMenu.Items.Add(saveimg);

            return contextMenu;
        }

        #region "context menu"
        private void MnuExportPNG_Click(object sender, RoutedEventArgs e) {
            ExportChart("png");
        }

        private void MnuExportJPG_Click(object sender, RoutedEventArgs e) {
            ExportChart("jpeg");
        }

        /// <summary>
        /// Restores both window scales to 1 and sets the window to X 0, Width 100, Y 0, Height 1.
        /// </summary>
        private void MnuZoomReset_Click(object sender, RoutedEventArgs e) {
            _PlotCtrl.WindowScaleVertical = 1d;
            _PlotCtrl.WindowScaleHorizontal = 1d;
            _PlotCtrl.WindowRect = new Rect() { Y = 0, Height = 1, X = 0, Width = 100 };
        }

        private void MnuZoomOut_Click(object sender, RoutedEventArgs e) {
            if (_PlotCtrl.WindowScaleVertical != 1d)
                _PlotCtrl.WindowScaleVertical = _PlotCtrl.WindowScaleVertical + 0.1;

            if (_PlotCtrl.WindowScaleHorizontal != 1d)
                _PlotCtrl.WindowScaleHorizontal = _PlotCtrl.WindowScaleHorizontal + 0.1;
        }

        private void MnuZoomIn_Click(object sender, RoutedEventArgs e) {
            if (_PlotCtrl.WindowScaleVertical != 0d)
                _PlotCtrl.WindowScaleVertical = _PlotCtrl.WindowScaleVertical - 0.1;

            if (_PlotCtrl.WindowScaleHorizontal != 0d)
                _PlotCtrl.WindowScaleHorizontal = _PlotCtrl.WindowScaleHorizontal - 0.1;
        }

        /// <summary>
        /// Renders the chart at its current size and 96 DPI into a premultiplied BGRA bitmap. The
        /// sizes are truncated to whole pixels, so the chart must be laid out with a nonzero size.
        /// The dialog proposes PlotName plus the type, for example "Chart.png". Only "jpeg" selects
        /// the JPEG encoder, at quality 90; any other type writes PNG. Cancelling the dialog writes
        /// nothing.
        /// </summary>
        private void ExportChart(string type) {
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)_PlotCtrl.ActualWidth, (int)_PlotCtrl.ActualHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            bitmap.Render(_PlotCtrl);

            SaveFileDialog dlg = new SaveFileDialog
            {
                DefaultExt = "." + type, // Default file extension
                FileName = this.PlotName + "." + type, // Default file name
                Filter = "Image Files | *.jpg; *.jpeg; *.png;"
            };

            if (dlg.ShowDialog() == DialogResult.OK) {
                using (System.IO.Stream stream = dlg.OpenFile()) {
                    if (type == "jpeg") {
                        JpegBitmapEncoder jpgEncoder = new JpegBitmapEncoder() { QualityLevel = 90 };
                        jpgEncoder.Frames.Add(BitmapFrame.Create(bitmap));
                        jpgEncoder.Save(stream);
                    }
                    else {
                        PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
                        pngEncoder.Frames.Add(BitmapFrame.Create(bitmap));
                        pngEncoder.Save(stream);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds n colors, one per index. An index below five takes the default color at that
        /// index unless CompareColor matches it to avoid; any other index gets a random opaque
        /// color with channels from 0 to 254. Example: n 7 with avoid Gray gives Blue, random,
        /// Orange, Green, Black, random, random.
        /// </summary>
        protected IList<Color> GenerateColors(int n, Color? avoid) {
            List<Color> colors = new List<Color>();
            for (int i = 0; i < n; i++) {

                if (_defaultColors.Count > i && (avoid == null || !CompareColor(_defaultColors[i], (Color)avoid))) {
                    colors.Add(_defaultColors[i]);
                }
                else {
                    colors.Add(Color.FromArgb(255, (byte)_colorGenerator.Next(255), (byte)_colorGenerator.Next(255), (byte)_colorGenerator.Next(255)));
                }
            }

            return colors;
        }

        /// <summary>
        /// Two colors match when R, G and B are equal and either the alphas are equal, or one alpha
        /// is 0, the other is 255 and some channel is 255. Example: transparent white
        /// (0,255,255,255) matches opaque white, but transparent black (0,0,0,0) does not match
        /// opaque black.
        /// </summary>
        protected bool CompareColor(Color c1, Color c2) {

            bool white = false;
            if (c1.R != c2.R) {
                return false;
            }
            else if (c1.R == 255) {
                white = true;
            }

            if (c1.G != c2.G) {
                return false;
            }
            else if (c1.G == 255) {
                white = true;
            }

            if (c1.B != c2.B) {
                return false;
            }
            else if (c1.B == 255) {
                white = true;
            }

            if (c1.A != c2.A) {
                if (white)
                    if ((c1.A == 0 && c2.A == 255) || (c1.A == 255 && c2.A == 0))
                        return true;

                return false;
            }

            return true;
        }

        protected System.Windows.Media.Color Drawing2MediaColor(System.Drawing.Color dColor) {
            return System.Windows.Media.Color.FromArgb(dColor.A, dColor.R, dColor.G, dColor.B);
        }

        /// <summary>
        /// Maps an integer line style to a dash pattern measured in stroke thicknesses, where null
        /// means a solid stroke. Styles 0 and 5, and any unlisted value, give null. Style 1 gives
        /// dashes of 8 with gaps of 2, and style 4 gives the one-entry pattern 1.
        /// </summary>
        protected DoubleCollection ConvertIntToDoubleCollection(int style) {
            DoubleCollection dashes = null;
            switch (style) {
                case 0: // Simple line
                    dashes = null;
                    break;
                case 1: // Dashed line
                    dashes = new DoubleCollection { 8, 2 };
                    break;
                case 4: // Dotted line
                    dashes = new DoubleCollection { 1 };
                    break;
                case 5: // Solid line
                    dashes = null;
                    break;
            }
            return dashes;
        }

        protected void StopThreads() {
            _stopThreads = true;
        }

        protected void StartThreads() {
            _stopThreads = false;
        }

        /// <summary>
        /// The second collection reclaims objects whose finalizers ran during the wait.
        /// </summary>
        protected void ClearMemory() {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        /// <summary>
        /// After this call _defaultColors is empty, so GenerateColors returns only random colors.
        /// Because _PlotCtrl is null, a later PrepareChart would build a new chart.
        /// </summary>
        public virtual void Dispose() {
            _defaultColors.Clear();
            _colors.Clear();
            _colors = null;
            StopThreads();
            _PlotCtrl = null;
            this.Content = null;
        }



    }
}
