/*
 * A WPF control that shows a tree of recorded files and draws the selected one as a chart.
 * Selecting a File node stores its path in _LastFile and calls LoadChart. LoadChart parses the
 * text file into header fields and timestamped points and hands them to PART_Chart. The Refresh
 * button and the historical-folder change event, subscribed in Init, both reload that same stored
 * path. Setting ViewModel runs "InitializeFolder" on the new model, and Dispose runs "Close" on
 * it. MergerConverter lets one tree node show both its subfolders and its files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.Visualisation.CommonShell;
using AspenTech.Visualisation.CommonShell.Infrastructure;
using AspenTech.Visualisation.Controls.Plot;
using IS.Controls;
using IS.Core;
using IS.Helper;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;
using MessageBox = System.Windows.MessageBox;
using WindowState = System.Windows.WindowState;
using Action = System.Action;

namespace IS.Tools.HistoricalData
{
    /// <summary>
    /// Interaction logic for HistoricalDataControl.xaml
    /// </summary>
    public partial class HistoricalDataControl : UserControl, IAOTCommonControl
    {

        /// <summary>
        /// Filled by Unity property injection; Init and the close handler use it, so it must be set
        /// before either runs.
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator
        {
            get;
            set;
        }

        /// <summary>
        /// Identifies the folders dependency property.
        /// </summary>
        public static readonly DependencyProperty FoldersProperty = DependencyProperty.Register("Folders", typeof(Folders), typeof(HistoricalDataControl));

        public ICommand Command { get; set; }

        /// <summary>
        /// Path of the file last picked in the tree. It stays null until a File node is selected,
        /// and the refresh and folder-change paths reload it.
        /// </summary>
        private string _LastFile = null;



        /// <summary>
        /// The change callback sends every new value through OnViewModelChanged, so the view model
        /// gets its folder set up as soon as it is assigned.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(IAOTViewModel),
            typeof(HistoricalDataControl),
            new PropertyMetadata(null, OnViewModelChanged));

        private IPluginHost _Host;

        /// <summary>
        /// Occurs when [open plugin].
        /// </summary>
        public event OpenPluginEventHandler OpenPlugin;


        public IAOTViewModel ViewModel
        {
            get { return (IAOTViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }


        /// <summary>
        /// If d is not a HistoricalDataControl, the cast yields null and the null-conditional call
        /// makes this a no-op.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as HistoricalDataControl;
            control?.OnViewModelChanged(e.OldValue as IAOTViewModel, e.NewValue as IAOTViewModel);
        }

        /// <summary>
        /// Override this method for additional actions that must occur when the ViewModel changes.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        public void OnViewModelChanged(IAOTViewModel oldValue, IAOTViewModel newValue)
        {
            // Only a non-null new model is told to run "InitializeFolder". The old model is left
            // as it is, and clearing ViewModel does nothing.
            if (newValue != null)
            {
                newValue.RunCommand("InitializeFolder", null);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:OpenPlugin" /> event.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        private void OnOpenPlugin(IPlugin plugin)
        {
            OpenPlugin?.Invoke(this, new OpenPluginEventsArgs(plugin));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoricalDataControl"/> class.
        /// </summary>
        public HistoricalDataControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Must be called after EventAggregator has been injected, or the GetEvent call has nothing
        /// to run on.
        /// </summary>
        public void Init()
        {
            EventAggregator.GetEvent<AOTHistoricalFolderChangeEvent>().Subscribe(HistoricalFolderChnage);
        }

        private void HistoricalFolderChnage(AOTHistoricalFolderChangeEventArgs obj)
        {
            try
            {
                // The event may be raised off the UI thread, so the reload is queued on the
                // control's dispatcher at Input priority and PART_Chart is touched only on its own
                // thread. The try block covers only the queuing; an exception thrown later inside
                // LoadChart is not caught here.
                Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
                                                                          {
                                                                              // With nothing selected yet there is no file to
                                                                              // reload.
                                                                              if (!string.IsNullOrEmpty(_LastFile))
                                                                              {
                                                                                  LoadChart(_LastFile);
                                                                              }
                                                                          }));
            }
            catch (Exception ex)
            {
                ex.WriteLine();
            }
        }



        /// <summary>
        /// Each line that counts has the form id:value. Ids 0 to 9 fill the ChartInfo header, and
        /// id 100 carries one point as an 18-digit yyyyMMddHHmmssffff stamp, a comma and a number.
        /// For example, "3:abc" sets PAR2 to abc.
        /// </summary>
        void LoadChart(string path)
        {
            // An empty or missing path returns at once and leaves the current chart as it was.
            if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
            {
                FileInfo fi = new FileInfo(path);
                Dictionary<DateTime,double> points = new Dictionary<DateTime, double>();
                ChartInfo info = new ChartInfo();

                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (StreamReader sr = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    while (!sr.EndOfStream)
                    {
                        // Trimming first means indented comment lines and lines of only spaces are
                        // also skipped.
                        string line = sr.ReadLine().Trim();
                        if (string.IsNullOrEmpty(line) || line.StartsWith("//")) continue;
                        // A line with no colon or a non-numeric id, such as a last line still
                        // being written, is skipped.
                        int lineID;
                        if (line.IndexOf(":") < 0 || !int.TryParse(line.Substring(0, line.IndexOf(":")), out lineID)) continue;
                        // Only the first colon splits id from value, so a value may itself contain
                        // colons.
                        line = line.Substring(line.IndexOf(":") + 1);
                        // Ids other than 0 to 9 and 100 match no case and are ignored.
                        switch (lineID)
                        {
                            case 0: info.ID = Guid.Parse(line); break;
                            case 1: info.Name = line; break;
                            case 2: info.PAR1 = line; break;
                            case 3: info.PAR2 = line; break;
                            case 4: info.HysysVar = line; break;
                            case 5: info.HysysVarType = line; break;
                            case 6: info.HysysVarUnit = line; break;
                            case 7: info.IsConstant = line; break;
                            case 8: info.LowLimit = line; break;
                            case 9: info.HighLimit = line; break;
                            case 100:             // Points begin here
                                string[] splitted = line.Split(',');
                                // A row without exactly one comma, such as "a,b,c", is dropped.
                                if (splitted.Length==2)
                                {
                                    DateTime key = DateTime.MinValue;
                                    double val = double.NaN;
                                    // Timestamp and value are parsed with the invariant culture,
                                    // as the recorder writes them. A row that fails either parse
                                    // is skipped.
                                    if (DateTime.TryParseExact(splitted[0],"yyyyMMddHHmmssffff",CultureInfo.InvariantCulture, DateTimeStyles.None, out key)
                                        && double.TryParse(splitted[1], NumberStyles.Float, CultureInfo.InvariantCulture, out val)
                                        )
                                    {
                                        points.Add(key, val);
                                    }
                                }
                                break;
                        }
                    }
                }
                // A file with header lines but no valid points does not redraw, so the previous
                // chart stays on screen.
                if (points.Count > 0)
                {
                    PART_Chart.Initialize(points, info);
                }
            }
        }


        /// <summary>
        /// The chart takes the grid's full height and the grid's width minus the side group box.
        /// The sizes are the ActualHeight and ActualWidth values from the last layout pass.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            PART_Chart.Height = mainGrd.ActualHeight;
            PART_Chart.Width = mainGrd.ActualWidth - groupBox.ActualWidth;

            base.OnRenderSizeChanged(sizeInfo);
        }



        /// <summary>
        /// Closing publishes a close-screens event that names this pane, using the legal pane name
        /// built from ViewModel.DataId. ViewModel must therefore be set when this runs.
        /// </summary>
        private void PART_Ribbon_Close_Click(object sender, RoutedEventArgs e)
        {
            AOTCloseScreensEventArgs args = new AOTCloseScreensEventArgs();
                    args.PaneNames.Add(AOTBasicViewModel.MakeLegalPaneName(ViewModel.DataId.ToString()));
                    EventAggregator.GetEvent<AOTCloseScreensEvent>()
                        .Publish(args);
        }


        /// <summary>
        /// Reruns LoadChart on the stored path; with no selection it returns at once.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadChart(_LastFile);
        }



        /// <summary>
        /// Selecting a Folder node leaves both _LastFile and the chart unchanged.
        /// </summary>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is File)
            {
                _LastFile = ((File)e.NewValue).Path;
                LoadChart(_LastFile);
            }
        }


        /// <summary>
        /// Gets or sets the plugin host.
        /// </summary>
        /// <value>The host.</value>
        public IPluginHost Host
        {
            get { return _Host; }
            set { _Host = value; }
        }

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public Guid ID => new Guid("BAB6DA0D-61AD-4DDE-A424-D78E965ACABF");

        /// <summary>
        /// Gets the name identifier.
        /// </summary>
        /// <value>The name identifier.</value>
        public string NameID => "PLUGIN_HISTORICAL_DATA_NAME";

        /// <summary>
        /// Gets the group identifier.
        /// </summary>
        /// <value>The group identifier.</value>
        public string GroupID => "MENU_MODULES";

        /// <summary>
        /// Gets the group order.
        /// </summary>
        /// <value>The group order.</value>
        public int GroupOrder => 100;

        /// <summary>
        /// Gets the sub group identifier.
        /// </summary>
        /// <value>The sub group identifier.</value>
        public string SubGroupID => "MENU_MODULES_TOOLS";

        /// <summary>
        /// Gets the sub group order.
        /// </summary>
        /// <value>The sub group order.</value>
        public int SubGroupOrder => 200;

        /// <summary>
        /// Gets the order.
        /// </summary>
        /// <value>The order.</value>
        public int Order => 0;

        /// <summary>
        /// Gets the description identifier.
        /// </summary>
        /// <value>The description identifier.</value>
        public string DescriptionID => "PLUGIN_HISTORICAL_DATA_DESCRIPTION";

        /// <summary>
        /// Gets the author.
        /// </summary>
        /// <value>The author.</value>
        public string Author => "Bravoto Group";

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version => "2.1.3";

        /// <summary>
        /// Gets a value indicating whether [multiple allowed].
        /// </summary>
        /// <value><c>true</c> if [multiple allowed]; otherwise, <c>false</c>.</value>
        public bool AllowMultiple => true;

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public ImageSource Icon => new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/AspenTech.AspenOperatorTraining.Localization;component/Resources/AOT_HistoricalIcon.png"));


        /// <summary>
        /// Gets a value indicating whether [force load].
        /// </summary>
        /// <value><c>true</c> if [force load]; otherwise, <c>false</c>.</value>
        public bool ForceLoad => false;

        public void Initialize()
        {
        }

        /// <summary>
        /// Each read returns a new Configuration instance.
        /// </summary>
        public IConfiguration Configuration => new Configuration();

        public void ApplySecurity()
        {
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // The view model, if there is one, runs "Close" before the memory clean-up.
            ViewModel?.RunCommand("Close",null);
            Memory.DoCleanUp();
        }

        public void Initialize(IAOTViewModel vm)
        {
        }
        /// <summary>
        /// Closing goes through Dispose, so both ways of shutting down do the same work.
        /// </summary>
        public void Closing()
        {
            Dispose();
        }
        /// <summary>
        /// Only the exact, case-sensitive name "CLOSE" is handled. It reuses the ribbon close
        /// handler, which does not read its null sender or args.
        /// </summary>
        public void RunCommand(string commandname, object args)
        {
            if (commandname == "CLOSE")
            {
                PART_Ribbon_Close_Click(null, null);
            }
        }
        /// <summary>
        /// This and the next three tab and view members are empty and do nothing.
        /// </summary>
        public void SelectTab(object TabItemTag)
        {
        }
        public void UpdateViews()
        {
        }
        public void AddTabItem(object ItemControl)
        {
        }
        public void RemoveTabItem(object TabItemTag)
        {
        }
        /// <summary>
        /// Each read builds a new top-to-bottom gradient brush from five stops at offsets 0 to 1.
        /// </summary>
        public Brush TabBrush
        {
            get
            {
                return new LinearGradientBrush()
                {
                    StartPoint = new Point(0.5, 0),
                    EndPoint = new Point(0.5, 1),
                    GradientStops =
						{
							new GradientStop((Color)ColorConverter.ConvertFromString("#FFFFFFFF"),0),
							new GradientStop((Color)ColorConverter.ConvertFromString("#FFFFFF9A"),0.152),
							new GradientStop((Color)ColorConverter.ConvertFromString("#FFFFFFB4"),0.456),
							new GradientStop((Color)ColorConverter.ConvertFromString("#FFFFFFB4"),0.465),
							new GradientStop((Color)ColorConverter.ConvertFromString("#FFFFFFCE"),1)
						}
                };
            }
        }

        public string TabTitle
        {
            get { return (string)GetValue(TabTitleProperty); }
            set { SetValue(TabTitleProperty, value); }
        }

        /// <summary>
        /// The tab shows "Historical Data" until TabTitle is set.
        /// </summary>
        public static readonly DependencyProperty TabTitleProperty =
            DependencyProperty.Register("TabTitle", typeof(string), typeof(HistoricalDataControl), new UIPropertyMetadata("Historical Data"));

        /// <summary>
        /// Open and Open2 ignore their arguments and do nothing.
        /// </summary>
        public void Open(string file)
        {

        }

        public void Open2(string file, bool start = false)
        {

        }
    }


    /// <summary>
    /// For a Folder it returns a new list with the child folders first and then the files, so a
    /// tree binding can show both kinds under one node. Any other value passes through unchanged.
    /// The list is built once per call, so later additions appear only when the binding converts
    /// again.
    /// </summary>
    public class MergerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Folder)
            {
                List<object> items = new List<object>();

                // Enumerating a Folder walks its base collection, which holds the child folders.
                foreach (var item in ((Folder)value))
                {
                    items.Add(item);
                }

                foreach (var item in ((Folder)value).Files)
                {
                    items.Add(item);
                }

                return items;
            }

            return value;
        }

        /// <summary>
        /// The conversion is one-way; Binding.DoNothing leaves the source untouched.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
