/*
 * Shows a runtime chart for one curve: a MapCurve is drawn by PART_Chart, and any other curve gets
 * an ISRuntimePlot, which is placed in chartBorder with a preview plot in the zoombar when it
 * reports itself as a trend plot. InitWorker starts one background job that calls Reader with the
 * value 1000, and Reader asks whichever chart exists to read its data. AxisConfiguration and
 * SeriesConfiguration are bound one-way to the active chart and copied from the plot while the
 * window closes. The zoombar range and the plot's WindowRect are synced both ways through a shared
 * guard flag. CurrentPointValueConverter joins two strings into one text.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using AspenTech.AspenOperatorTraining.Localization;
using Infragistics.Controls;
using IS.Communication;
using IS.Controls;
using IS.Core;
using IS.Helper;
using Point = System.Windows.Point;

namespace IS.Runtime
{
    /// <summary>
    /// Interaction logic for ISRuntimeChartWindow.xaml
    /// </summary>
    public partial class ISRuntimeChartWindow : GlassWindow, IDisposable
    {
        /// <summary>
        /// A thread where readings are done.
        /// </summary>
        private JobPool worker;

        /// <summary>
        /// Shared guard between OnWindowRectChanged and XmZoombar_ZoomChanged: while one of them is
        /// pushing a range, the other returns at once, so a zoombar change written into the plot
        /// does not bounce back into the zoombar, and the reverse.
        /// </summary>
        private bool IsZoombarChanging = false;

        /// <summary>
        /// Height of the configuration expander, taken once in the Loaded handler; it stays 0 until
        /// Loaded has run and is used only when the expander opens.
        /// </summary>
        private double _ExpanderHeight;

        /// <summary>
        /// Written on the UI thread in the constructor and read by Reader on the worker job;
        /// volatile makes the write visible to that job.
        /// </summary>
        private volatile bool isMapChartShown;

        public Guid ID { get; set; }

        /// <summary>
        /// Occurs when any configuration has changed on a sub chart.
        /// </summary>
        public event EventHandler<ConfigChangedEventArgs> SeriesConfigChanged
        {
            add { AddHandler(SeriesConfigChangedEvent, value); }
            remove { RemoveHandler(SeriesConfigChangedEvent, value); }
        }

        /// <summary>
        /// Routed event for the SeriesConfigChanged event.
        /// </summary>
        public static readonly RoutedEvent SeriesConfigChangedEvent = EventManager.RegisterRoutedEvent(
            "SeriesConfigChanged", RoutingStrategy.Tunnel, typeof(EventHandler<ConfigChangedEventArgs>),
            typeof(ISRuntimeChartWindow));

        /// <summary>
        /// Defaults to false and is set only from plot.IsTrendPlot, so a map curve always keeps
        /// false and takes the non-trend branches.
        /// </summary>
        public static readonly DependencyProperty IsTrendPlotProperty = DependencyProperty.Register("IsTrendPlot", typeof(bool), typeof(ISRuntimeChartWindow), new UIPropertyMetadata(false));

        public static readonly DependencyProperty BackgroundChartProperty = DependencyProperty.Register("BackgroundChart", typeof(Brush), typeof(ISRuntimeChartWindow), new UIPropertyMetadata(Brushes.White));
        /// <summary>
        /// Gets or sets whether the chart is a trend plot.
        /// </summary>
        /// <value><c>true</c> for a trend plot.</value>
        public bool IsTrendPlot
        {
            get { return (bool)GetValue(IsTrendPlotProperty); }
            set
            {
                SetValue(IsTrendPlotProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the chart background brush.
        /// </summary>
        /// <value>The chart background brush.</value>
        public Brush BackgroundChart
        {
            get { return (Brush)GetValue(BackgroundChartProperty); }
            set { SetValue(BackgroundChartProperty, value); }
        }

        public static readonly DependencyProperty SeriesConfigurationProperty = DependencyProperty.Register("SeriesConfiguration", typeof(SeriesConfigurations), typeof(ISRuntimeChartWindow), new UIPropertyMetadata(null));
        /// <summary>
        /// Gets or sets the SeriesConfigurations.
        /// </summary>
        /// <value>The SeriesConfigurations.</value>
        public SeriesConfigurations SeriesConfiguration
        {
            get { return (SeriesConfigurations)GetValue(SeriesConfigurationProperty); }
            set { SetValue(SeriesConfigurationProperty, value); }
        }

        private ISRuntimePlot plot;
        private ISRuntimePlot previewPlot;

        public static readonly DependencyProperty AxisConfigurationProperty = DependencyProperty.Register("AxisConfiguration", typeof(AxisConfigurations), typeof(ISRuntimeChartWindow), new UIPropertyMetadata(null));
        /// <summary>
        /// Gets or sets the AxisConfigurations.
        /// </summary>
        /// <value>The AxisConfigurations.</value>
        public AxisConfigurations AxisConfiguration
        {
            get { return (AxisConfigurations)GetValue(AxisConfigurationProperty); }
            set { SetValue(AxisConfigurationProperty, value); }
        }

        /// <summary>
        /// Every change is routed through the static callback to the instance OnWindowRectChanged,
        /// which moves the zoombar to match.
        /// </summary>
        public static readonly DependencyProperty WindowRectProperty = DependencyProperty.Register("WindowRect", typeof(Rect), typeof(ISRuntimeChartWindow), new PropertyMetadata(OnWindowRectChanged));

        public Rect WindowRect
        {
            get { return (Rect)GetValue(WindowRectProperty); }
            set { SetValue(WindowRectProperty, value); }
        }

        static void OnWindowRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = d as ISRuntimeChartWindow;
            chart.OnWindowRectChanged((Rect)e.NewValue);
        }

        /// <summary>
        /// Only the horizontal extent of the rect is used: X = 20 and Width = 30 give a zoombar
        /// range of 20 to 50, while Y and Height are ignored.
        /// </summary>
        protected virtual void OnWindowRectChanged(Rect newRect)
        {
            if (IsZoombarChanging)
            {
                return;
            }
            try
            {
                IsZoombarChanging = true;
                var newRange = new Infragistics.Controls.Range
                {
                    Minimum = newRect.X,
                    Maximum = newRect.X + newRect.Width
                };
                if (xmZoombar != null)
                {
                    xmZoombar.Range = newRange;
                }
            }
            finally
            {
                // Cleared in finally so a throwing Range setter cannot leave later zoom updates
                // blocked for good.
                IsZoombarChanging = false;
            }
        }

        /// <summary>
        /// The class handler is registered once for the type and fires for every ISRuntimePlot
        /// instance, so OnConfigChanged sees changes from any plot, not only this window's.
        /// </summary>
        static ISRuntimeChartWindow()
        {
            EventManager.RegisterClassHandler(
                typeof (ISRuntimePlot),
                ISRuntimePlot.ConfigChangedEvent,
                new EventHandler<ConfigChangedEventArgs>(
                    OnConfigChanged));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ISRuntimeChartWindow"/> class.
        /// </summary>
        /// <param name="curve">The curve.</param>
        /// <param name="communication"></param>
        public ISRuntimeChartWindow(IS.Core.Curve curve,
                                    IS.Communication.CommunicationBase communication)
            : base()
        {
            InitializeComponent();
            ID = curve.ID;

            // The background is deserialized only for a non-empty string; otherwise
            // BackgroundChart keeps its white default.
            if (!string.IsNullOrEmpty(curve.BackgroundString))
                BackgroundChart = Injection.Deserialize(BackgroundChart, curve.BackgroundString, curve.Project.TempFolderImagesPath);

            Title = string.Format("{0} - {1}", AOTResource.PROGRAM_WINDOW_TITLE, string.Format(AOTResource.MODULE_RUNTIME_CHART_WINDOW_TITLE, curve.Name));
            // The reader job starts before any chart is set up, which is why Reader checks plot
            // and isMapChartShown before reading.
            InitWorker(curve.Name);
            if (!(curve is MapCurve))
            {
                PART_Chart.Visibility = Visibility.Collapsed;
                plot = new ISRuntimePlot();
                plot.Initialize(communication, curve, BackgroundChart);
                IsTrendPlot = plot.IsTrendPlot;
            }
            else
            {
                PART_Chart.Visibility = Visibility.Visible;
                isMapChartShown = true;
                PART_Chart.Initialize(communication, (MapCurve)curve, BackgroundChart);
                xmZoombar.Visibility = Visibility.Collapsed;
            }


            // For a trend plot the configurations come from the plot's properties and the zoombar
            // and preview are shown; otherwise they are bound to PART_Chart's properties and the
            // footer splitter is hidden.
            if (IsTrendPlot)
            {

                SetBinding(AxisConfigurationProperty, new Binding()
                {
                    Path = new PropertyPath("_AxisConfigurations"),
                    Source = this.plot,
                    Mode = BindingMode.OneWay
                });

                SetBinding(SeriesConfigurationProperty, new Binding()
                {
                    Path = new PropertyPath("_SeriesConfigurations"),
                    Source = this.plot,
                    Mode = BindingMode.OneWay
                });

                xmZoombar.Visibility = Visibility.Visible;

                SetValue(AOTHelpProvider.HelpIdProperty, "28");

                InitPreviewPlot(curve, communication, BackgroundChart);

                footerSplitter.Visibility = Visibility.Visible;

            }
            else
            {
                SetBinding(AxisConfigurationProperty, new Binding()
                {
                    Path = new PropertyPath("_AxisConfiguration"),
                    Source = this.PART_Chart,
                    Mode = BindingMode.OneWay
                });

                SetBinding(SeriesConfigurationProperty, new Binding()
                {
                    Path = new PropertyPath("_SeriesConfiguration"),
                    Source = this.PART_Chart,
                    Mode = BindingMode.OneWay
                });

                footerSplitter.Visibility = Visibility.Hidden;

                SetValue(AOTHelpProvider.HelpIdProperty, "29");
            }
            Loaded += ISRuntimeChartWindow_Loaded;
            Closing += ISRuntimeChartWindow_Closing;

            gridFooter.SizeChanged += gridFooter_SizeChanged;
            confExpander.Expanded += confExpander_Expanded;
            confExpander.Collapsed += confExpander_Collapsed;

            // The plot becomes visible only here; for a non-trend, non-map curve it is created but
            // never placed in chartBorder.
            if (IsTrendPlot)
            {
                chartBorder.Child = plot;
            }
        }

        /// <summary>
        /// OnClosing calls base.OnClosing, which raises this event before Dispose runs, so the
        /// plot's final configurations are still readable here. Assigning them sets local values on
        /// the properties, which replaces the one-way bindings and keeps the values after the plot
        /// is disposed and set to null.
        /// </summary>
        void ISRuntimeChartWindow_Closing(object sender, CancelEventArgs e)
        {
            if (IsTrendPlot)
            {
                if (plot._SeriesConfigurations != null)
                {
                    this.SeriesConfiguration = plot._SeriesConfigurations;
                }
                if (plot._AxisConfigurations != null)
                {
                    this.AxisConfiguration = plot._AxisConfigurations;
                }
            }
        }

        void ISRuntimeChartWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _ExpanderHeight = confExpander.ActualHeight;
        }

        void confExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // Chart height is the grid height minus the expander's loaded height, the footer and a
            // 5-pixel margin, clamped at 0: a 600 grid, 150 expander and 100 footer give 345.
            chartBorder.Height = Math.Max(0, mainGrd.ActualHeight - _ExpanderHeight - gridFooter.ActualHeight - 5);
        }

        void confExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            // With the expander collapsed, a fixed 29 takes the place of its height: 600 - 100 - 5
            // - 29 = 466 for the same grid and footer.
            chartBorder.Height = Math.Max(0, mainGrd.ActualHeight - gridFooter.ActualHeight - 5 - 29);
        }

        void gridFooter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Unlike the expand handler, this uses the expander's current ActualHeight, so it
            // follows whichever state the expander is in.
            double a = mainGrd.ActualHeight - confExpander.ActualHeight - gridFooter.ActualHeight - 5;
            if (a < 0)
            {
                a = 0;
            }
            chartBorder.Height = a;
        }

        private void InitWorker(string name)
        {
            worker = new JobPool((string.Format(AOTResource.MESSAGE_RUNTIME_CURVES_THREADS, name)), 1);
            worker.StartBackgroundJob(string.Format(AOTResource.MESSAGE_RUNTIME_CURVES_THREADS_READER, name), 1000,
                (e) =>
                {
                    Reader(e);
                });
        }

        /// <summary>
        /// Runs on the pool's job, not the UI thread. The trend plot wins over the map chart, and
        /// the preview plot is read only when a main plot exists.
        /// </summary>
        private void Reader(JobPool.JobArguments e)
        {
            if (plot != null)
            {
                plot.ToDoReader();
                if (previewPlot != null)
                {
                    previewPlot.ToDoReader();
                }
            }
            else if (isMapChartShown)
            {
                PART_Chart.ToDoReader();
            }

        }

        /// <summary>
        /// Re-raises the plot's change on the same plot as SeriesConfigChangedEvent with the plot
        /// as source. As a tunnel event it travels from the root down to the plot, so the hosting
        /// window's SeriesConfigChanged handlers see it first.
        /// </summary>
        private static void OnConfigChanged(object sender, ConfigChangedEventArgs args)
        {
            var plot = sender as ISRuntimePlot;
            if (plot != null)
                plot.RaiseEvent(
                    new ConfigChangedEventArgs(args.ChangeType, args.ID, args.ChangeValue,
                        args.PropertyName, SeriesConfigChangedEvent, plot));
        }
        /// <summary>
        /// Builds the preview shown inside the zoombar and ties the zoombar to the main plot: Range
        /// is bound two-way to plot.HorizontalZoombarRange, so a zoom change and a plot-side change
        /// each update the other.
        /// </summary>
        private void InitPreviewPlot(IS.Core.Curve curve,
                                    IS.Communication.CommunicationBase communication, Brush background)
        {
            this.previewPlot = new ISRuntimePreviewPlot();
            this.previewPlot.Initialize(communication, curve, BackgroundChart);

            this.xmZoombar.ZoomChanged += this.XmZoombar_ZoomChanged;
            this.xmZoombar.HorizontalPreviewContent = this.previewPlot;

            var theBinding = new Binding()
            {
                Source = this.plot,
                Path = new PropertyPath("HorizontalZoombarRange"),
                Mode = BindingMode.TwoWay
            };

            this.xmZoombar.SetBinding(XamZoombar.RangeProperty, theBinding);

            // Setting Range locally after the two-way binding keeps the binding and pushes the
            // initial 0 to 100 range into the plot as well.
            this.xmZoombar.Range = new Infragistics.Controls.Range() { Minimum = 0, Maximum = 100 };

            // Keep this last to agree with the visibility factor.
            theSecondGridRow.Height = (gridFooter.ActualHeight > 0 ? new GridLength(gridFooter.ActualHeight) : new GridLength(0, GridUnitType.Auto));
        }

        /// <summary>
        /// Turns the zoombar range into the plot's visible window with a fixed unit vertical
        /// extent: a range of 20 to 50 gives X = 20, Width = 30, Y = 0, Height = 1. The guard stops
        /// the resulting WindowRect change from writing back to the zoombar.
        /// </summary>
        private void XmZoombar_ZoomChanged(object sender, ZoomChangedEventArgs e)
        {
            if (plot == null)
            {
                return;
            }
            if (IsZoombarChanging)
            {
                return;
            }
            try
            {
                IsZoombarChanging = true;
                Infragistics.Controls.Range newRange = e.NewRange;
                plot.WindowRect = new Rect()
                {
                    Y = 0,
                    Height = 1,
                    X = newRange.Minimum,
                    Width = newRange.Maximum - newRange.Minimum
                };
            }
            finally
            {
                IsZoombarChanging = false;
            }
        }

        /// <summary>
        /// base.OnClosing runs first so the Closing handler can copy configurations before Dispose
        /// clears the plots.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            Dispose();
        }

        protected override void OnRenderSizeChanged(System.Windows.SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }

        /// <summary>
        /// The worker is disposed before the plots it reads from. Each field is set to null after
        /// disposal, so a second call skips what is already gone.
        /// </summary>
        public void Dispose()
        {
            if (worker != null)
            {
                worker.Dispose();
                worker = null;
            }
            if (plot != null)
            {
                plot.Dispose();
                plot = null;
            }
            if (previewPlot != null)
            {
                previewPlot.Dispose();
                previewPlot = null;
            }
            BackgroundChart = null;
        }

        /// <summary>
        /// Enter moves focus to the next element as Tab would, which lets a text binding that
        /// updates on lost focus take the typed value.
        /// </summary>
        private void scaleTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var tb = sender as TextBox;
                if (tb != null)
                {
                    tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }
    }

    /// <summary>
    /// Joins the 2 given values into one comma separated text.
    /// </summary>
    public class CurrentPointValueConverter : IMultiValueConverter
    {
        //values come in the order they are given
        public object Convert(object[] values, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            // Output order follows the array: values[0] comes first, each trimmed, so " 12 " and
            // "3.4" give "12, 3.4". Any count other than two, or a value that is not a string,
            // yields an empty string.
            if (values.Length == 2)
            {
                String secondString = values[0] as String;
                String firstString = values[1] as String;
                if (secondString != null && firstString != null)
                    return string.Format("{0}, {1}", secondString.Trim(), firstString.Trim());

            }
            return "";
        }

        //convert back not used in our example
        public object[] ConvertBack(object value, Type[] targetTypes,
                                    object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws when called, so the converter serves only one-way bindings.
            throw new NotImplementedException();
        }
    }
}
