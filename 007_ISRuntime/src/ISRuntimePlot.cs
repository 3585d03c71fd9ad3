using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Communication;
using IS.Controls;
using IS.Core;
using Action = System.Action;
using IS.Helper;
using Infragistics.Controls.Charts;
using System.Windows.Media.Animation;
using IS.OpcServer;


namespace IS.Runtime
{
    /// <summary>
    /// Extends ISPlot with runtime data. It must be given a curve through Initialize before any
    /// sampling happens.
    /// </summary>
    public class ISRuntimePlot : ISPlot
    {
        #region Dependency properties

        /// <summary>
        /// Dependency property for the Axis Configurations
        /// </summary>
        public static readonly DependencyProperty AxisConfigurationProperty =
            DependencyProperty.Register("_AxisConfigurations", typeof(AxisConfigurations),
            typeof(ISRuntimePlot), new UIPropertyMetadata(null));

        /// <summary>
        /// Dependency property for the Series Configurations
        /// </summary>
        public static readonly DependencyProperty SeriesConfigurationProperty =
            DependencyProperty.Register("_SeriesConfigurations", typeof(SeriesConfigurations),
            typeof(ISRuntimePlot), new UIPropertyMetadata(null));
        /// <summary>
        /// Property to Hold the Axis Configurations
        /// </summary>
        public AxisConfigurations _AxisConfigurations
        {
            // Backed by a dependency property, so bindings see the collection Init assigns. It
            // stays null until Init runs.
            get { return (AxisConfigurations)base.GetValue(AxisConfigurationProperty); }
            set { base.SetValue(AxisConfigurationProperty, value); }
        }

        /// <summary>
        /// Property to hold the Series Configurations
        /// </summary>
        public SeriesConfigurations _SeriesConfigurations
        {
            // Same pattern as the axis collection. Init replaces it with a new collection, and
            // PrepareChart and the handlers read it afterwards.
            get { return (SeriesConfigurations)base.GetValue(SeriesConfigurationProperty); }
            set { base.SetValue(SeriesConfigurationProperty, value); }
        }
        #endregion

        #region Routed Events
        /// <summary>
        /// Event that a Configuration has changed
        /// </summary>
        public event EventHandler<ConfigChangedEventArgs> ConfigChanged
        {
            // The add and remove accessors route handlers through WPF's routed event system, not a
            // plain delegate field.
            add { AddHandler(ConfigChangedEvent, value); }
            remove { RemoveHandler(ConfigChangedEvent, value); }
        }

        /// <summary>
        /// Bubble routing lets containers above the plot handle configuration changes raised by the
        /// series and axis handlers.
        /// </summary>
        public static readonly RoutedEvent ConfigChangedEvent =
            EventManager.RegisterRoutedEvent("ConfigChanged", RoutingStrategy.Bubble, typeof(EventHandler<ConfigChangedEventArgs>), typeof(ISRuntimePlot));
        #endregion

        /// <summary>
        /// Init dereferences this field directly, so Initialize must set it before Init runs.
        /// </summary>
        private CommunicationBase _Communication = null;
        private Curve _curve;

        /// <summary>
        /// Only a working list for Init. Init sets it to null at the end, so a second Init call on
        /// the same instance would dereference null.
        /// </summary>
        private IList<IS.Core.Variable> _variables = new List<IS.Core.Variable>();
        /// <summary>
        /// Maps each generated chart key to the communication variable whose Value is read on every
        /// sample. The operation-point key maps to null.
        /// </summary>
        private IDictionary<Guid, IS.Communication.Variable> _chartVariables = new Dictionary<Guid, IS.Communication.Variable>();

        /// <summary>
        /// One observable buffer per chart key. PrepareChart binds the x axis and the series to
        /// these buffers, and AddPointsAndRefresh appends to them.
        /// </summary>
        protected IDictionary<Guid, ObservableCollection<PlotDisplayData>> _chartData = new Dictionary<Guid, ObservableCollection<PlotDisplayData>>();
        /// <summary>
        /// Maps a chart key back to the core Variable.ID, so PrepareChart can find the buffer that
        /// belongs to a series configuration.
        /// </summary>
        protected IDictionary<Guid, Guid> _variableKeys = new Dictionary<Guid, Guid>();
        /// <summary>
        /// Generated once per instance. It serves as the chart key of the map operation-point
        /// buffer.
        /// </summary>
        private Guid _OperationPointID = Guid.NewGuid();
        /// <summary>
        /// Kept as a System.Drawing colour because GenerateColors and CompareColor are passed this
        /// type.
        /// </summary>
        private System.Drawing.Color _background;

        /// <summary>
        /// Counts PrepareChart runs in progress. It is changed only through Interlocked, and the
        /// finally block drops it again after failures.
        /// </summary>
        protected int _preparingChart = 0;
        /// <summary>
        /// Set by Init to true for any non-map curve.
        /// </summary>
        public bool IsTrendPlot;

        public ISRuntimePlot()
        {

        }

        #region Init

        public void Initialize(CommunicationBase communication, Curve curve, System.Windows.Media.Brush background)
        {
            // The cast requires a SolidColorBrush; any other brush type throws
            // InvalidCastException here.
            System.Windows.Media.Color c = ((SolidColorBrush)background).Color;
            _background = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
            _Communication = communication;
            _curve = curve;
            PlotName = _curve.Name;
            // The curve's runtime type decides the mode: a MapCurve gives a map plot, and anything
            // else is treated as a trend.
            Init(_curve is MapCurve);
        }

        /// <summary>
        /// True only for trend plots without a simulation-time variable, where x values are
        /// wall-clock dates. It is passed into every PlotDisplayData.
        /// </summary>
        private bool xAxisDateTime = false;

        /// <summary>
        /// Set only for map curves. Init nulls both operation-point variables unless both resolve
        /// to communication variables.
        /// </summary>
        private IS.Communication.Variable OperationPointX { get; set; }

        private IS.Communication.Variable OperationPointY { get; set; }

        public override void Init(bool isMapCurve)
        {
            this.IsTrendPlot = (!isMapCurve);
            if (this.IsTrendPlot)
            {
                // Wall-clock x values are used only when the communication source has no
                // simulation-time variable. AddPointsAndRefresh applies the same test when it
                // picks the timestamp.
                xAxisDateTime = (_Communication.SimulationTimeVariable == null);
            }

            if (this.IsTrendPlot)
            {
                // Trend and map plots get different help ids.
                base.SetValue(AOTHelpProvider.HelpIdProperty, "28");
            }
            else
            {
                base.SetValue(AOTHelpProvider.HelpIdProperty, "29");
            }
            
            

            // A standard .NET numeric format with group separators and no decimals. It applies
            // when x is simulation time or a map x value rather than a date.
            if ((_Communication.SimulationTimeVariable != null) || isMapCurve)
                XFormat = "#,0";

            if (!isMapCurve)
            {
                foreach (var variable in (_curve as TrendCurve).Variables)
                {
                    _variables.Add(variable);
                }
            }
            else
            {
                OperationPointX = (_curve as MapCurve).OperationPointX as IS.Communication.Variable;
                OperationPointY = (_curve as MapCurve).OperationPointY as IS.Communication.Variable;

                // The operation point needs both coordinates. If either one fails to resolve, both
                // are cleared so the sampling code sees a consistent pair.
                if (OperationPointX == null || OperationPointY == null)
                {
                    OperationPointX = null;
                    OperationPointY = null;
                }

                foreach (var variable in (_curve as MapCurve).StaticVariables)
                {
                    _variables.Add(variable);
                }
            }

            // One colour per variable, index-aligned with _variables, so the loop below can take
            // _colors[i] for variable i.
            _colors = GenerateColors(_variables.Count, _background);

            foreach (var variable in _variables)
            {
                // Only dynamic variables whose Tag is a communication variable get a live buffer.
                // Static variables get no chart-data entry here.
                if (variable is DynamicVariable)
                {
                    var v = (variable as DynamicVariable).Tag as IS.Communication.Variable;
                    if (v != null)
                    {
                        // Keys are random per Init call. _variableKeys is the only link back to
                        // the variable.
                        Guid chartVariableKey = Guid.NewGuid();

                        _chartVariables.Add(chartVariableKey, v);
                        _chartData.Add(chartVariableKey, new ObservableCollection<PlotDisplayData>());
                        _variableKeys.Add(chartVariableKey, variable.ID);
                    }
                }
            }
            // Stays empty for trend plots. For map plots it becomes the shared axis label.
            string groupName = "";
            if (isMapCurve)
            {
                //Add operation point to chart data
                _chartVariables.Add(_OperationPointID, null);
                _chartData.Add(_OperationPointID, new ObservableCollection<PlotDisplayData>());

                //generate modelsymbol display name
                StringBuilder sb = new StringBuilder();
                // For example, variables named A and B give "A, B". Every map series then lands on
                // one axis with this label.
                foreach (var variable in _variables)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(variable.Name);
                }
                groupName = sb.ToString();
            }
            // Fresh collections replace any earlier ones, so the configurations always reflect
            // only this Init call.
            _AxisConfigurations = new AxisConfigurations();
            _SeriesConfigurations = new SeriesConfigurations();
            //Add series configurations

            for (int i = 0; i < _variables.Count; i++)
            {
                var variable = _variables[i];
                //Only allow static plot if we have stored points
                if (!(variable is StaticVariable) || (variable as StaticVariable).Points.Count != 0)
                {
                    //Only allow dynamic plot if we have a valid variable
                    if (!(variable is DynamicVariable) || (variable as DynamicVariable).Tag is IS.Communication.Variable)
                    {

                       
                        // The generated colour is the default. A stored brush on a dynamic
                        // variable can replace it below.
                        System.Drawing.Color plotColor = _colors[i];
                        
                        // The stored ColorString is used only if it deserialises to a
                        // SolidColorBrush and CompareColor does not match it to the background, so
                        // a series never takes the background colour.
                        if (variable is DynamicVariable && (variable as DynamicVariable).Color is System.Windows.Media.SolidColorBrush)
                        {
                            var brush = Brushes.Transparent;
                            var result = Injection.Deserialize(brush, (variable as DynamicVariable).ColorString) as System.Windows.Media.SolidColorBrush;
                            if (result != null)
                            {
                                
                                
                                System.Drawing.Color color = result.Color.ToDrawingColor();
                                if (!CompareColor(color,_background))
                                {
                                  plotColor = color;
                                }
                            }
                        }
                       
                        // Axis label priority: the map group name first, then a non-empty dynamic
                        // GroupName, then the variable's own name.
                        string group = variable.Name;
                        if (!string.IsNullOrEmpty(groupName))
                        {
                            group = groupName;
                        }
                        else if ((variable is DynamicVariable) && !string.IsNullOrEmpty((variable as DynamicVariable).GroupName))
                        {
                            group = (variable as DynamicVariable).GroupName;
                        }
                        //Add axis configurations
                        AxisConfiguration axisConfiguration = _AxisConfigurations.Where(a => a.AxisLabel.ToLower() == group.ToLower()).FirstOrDefault();
                        //If axis isnt already defined add it
                        if (axisConfiguration == null)
                        {
                            // Axis labels are matched case-insensitively. The first variable of a
                            // group fixes the axis colour and units, and axis IDs are 1-based in
                            // creation order.
                            axisConfiguration = new AxisConfiguration(_AxisConfigurations.Count + 1, group, 0, 0, plotColor);

                            if (variable is DynamicVariable)
                            {
                                // Units come from the Tag's HysysVarUnit of the first dynamic
                                // variable in the group.
                                axisConfiguration.Units = (((DynamicVariable)variable).Tag as IS.Communication.Variable).HysysVarUnit;
                            }

                            _AxisConfigurations.Add(axisConfiguration);
                        }
                        //Add series configurations
                        SeriesConfiguration seriesConfiguration = _SeriesConfigurations.Where(a => a.Name.ToLower() == variable.Name.ToLower()).FirstOrDefault();
                        //If Series isnt already defined add it
                        if (seriesConfiguration == null)
                        {
                            // Series are matched by name, case-insensitively. A later variable
                            // with the same name as an existing series gets no series, and its
                            // buffer is left unused.
                            seriesConfiguration = new SeriesConfiguration(i + 1, variable.Name, axisConfiguration, 0, 0, new SolidColorBrush(Drawing2MediaColor(plotColor)), variable);
                            if (variable is DynamicVariable)
                            {
                                DynamicVariable dv = variable as DynamicVariable;
                                seriesConfiguration.Units = (dv.Tag as IS.Communication.Variable).HysysVarUnit;
                                seriesConfiguration.MinScale = dv.MinScale;
                                seriesConfiguration.MaxScale = dv.MaxScale;

                                // A zero-width range is widened by one. For example, stored scales
                                // 5 and 5 become 5 to 6.
                                if (seriesConfiguration.MinScale == seriesConfiguration.MaxScale)
                                {
                                    seriesConfiguration.MaxScale = seriesConfiguration.MinScale + 1;
                                }
                            }
                            else if (variable is StaticVariable)
                            {
                                StaticVariable sv = variable as StaticVariable;

                                // Saved scales are used when IsReadScale is set. Otherwise the
                                // range is derived from the points' Y values.
                                if (sv.IsReadScale)
                                {
                                    seriesConfiguration.MinScale = sv.MinScale;
                                    seriesConfiguration.MaxScale = sv.MaxScale;
                                }
                                else
                                {
                                    // Worked through with Y values from 10 to 20: min becomes 10 −
                                    // 2 = 8, then max becomes 20 + (20 − 8) × 0.2 = 22.4.
                                    double min = ((StaticVariable)variable).Points.Min(p => p.Y);
                                    double max = ((StaticVariable)variable).Points.Max(p => p.Y);

                                    //Add a buffer above and below the axis
                                    min -= (max - min) * 0.2;
                                    max += (max - min) * 0.2;

                                    seriesConfiguration.MinScale = min;
                                    seriesConfiguration.MaxScale = max;
                                }

                                // Also covers all points sharing one Y value, where the buffer
                                // computation leaves min equal to max.
                                if (seriesConfiguration.MinScale == seriesConfiguration.MaxScale)
                                {
                                    seriesConfiguration.MaxScale = seriesConfiguration.MinScale + 1;
                                }
                            }

                            // Subscribed before the saved IsEnabled is applied. The handler does
                            // fire then, but Series is still null, so the brush branch does
                            // nothing.
                            seriesConfiguration.PropertyChanged += new PropertyChangedEventHandler(seriesConfiguration_PropertyChanged);

                            if (variable is DynamicVariable)
                            {
                                DynamicVariable dv = variable as DynamicVariable;
                                // Restores saved settings: the enabled state, the axis whose ID
                                // matches the saved AxisID (only axes created so far can match),
                                // and the enabled state of the group axis.
                                if (dv.IsReadLastSetting)
                                {
                                    seriesConfiguration.IsEnabled = dv.IsEnabled;
                                    AxisConfiguration axisLastSetting = _AxisConfigurations.Where(a => a.ID == dv.AxisID).FirstOrDefault();
                                    if (axisLastSetting != null)
                                    {
                                        seriesConfiguration.Axis = axisLastSetting;
                                        seriesConfiguration.originalAxisId = axisLastSetting.ID;
                                    }
                                    AxisConfiguration axisConfigLastSetting = _AxisConfigurations.Where(a => a.AxisLabel.ToLower() == group.ToLower()).FirstOrDefault();
                                    if (axisConfigLastSetting != null)
                                    {
                                        // The axis handler is attached only after this loop, so
                                        // restoring an axis IsEnabled here does not cascade to its
                                        // series.
                                        axisConfigLastSetting.IsEnabled = dv.YAxisIsEnabled;
                                    }
                                }
                            }
                            else if(variable is StaticVariable)
                            {
                                var isv = variable as StaticVariable;
                                if(isv.IsReadLastSetting)
                                {
                                    seriesConfiguration.IsEnabled = isv.IsEnabled;
                                    // Static variables look up the axis by their own name, not by
                                    // the group label.
                                    AxisConfiguration axisConfigLastSetting = _AxisConfigurations.Where(a => a.AxisLabel.ToLower() == isv.Name.ToLower()).FirstOrDefault();
                                    if (axisConfigLastSetting != null)
                                    {
                                        axisConfigLastSetting.IsEnabled = isv.YAxisIsEnabled;
                                    }
                                }
                            }

                            _SeriesConfigurations.Add(seriesConfiguration);
                            axisConfiguration.Series.Add(seriesConfiguration);
                        }
                    }
                }
            }

            if (isMapCurve)
            {
                // For maps, the operation point joins the shared group axis. It is added only if
                // at least one variable created that axis.
                AxisConfiguration axisConfiguration = _AxisConfigurations.Where(a => a.AxisLabel.ToLower() == groupName.ToLower()).FirstOrDefault();

                if (axisConfiguration != null)
                {
                    double min = 0;
                    double max = 0;

                    if ((_curve as MapCurve).IsReadOperationScale)
                    {
                        min = (_curve as MapCurve).OperationMinScale;
                        max = (_curve as MapCurve).OperationMaxScale;
                    }

                    // The ID follows every variable index, and the series is drawn in red. Its
                    // scale is 0 to 0 unless the curve stored an operation scale.
                    SeriesConfiguration seriesConfiguration = new SeriesConfiguration(_variables.Count + 1, "Operation Point", axisConfiguration, min, max, new SolidColorBrush(Colors.Red), OperationPointX, OperationPointY);
                    seriesConfiguration.PropertyChanged += new PropertyChangedEventHandler(seriesConfiguration_PropertyChanged);

                    if ((_curve as MapCurve).IsReadLastSettingForYAxis)
                    {
                        axisConfiguration.IsEnabled = (_curve as MapCurve).YAxisIsEnabled;
                    }
                    if ((_curve as MapCurve).IsReadLastSettingForOperation)
                    {
                        seriesConfiguration.IsEnabled = (_curve as MapCurve).IsEnabled;
                    }

                    _SeriesConfigurations.Add(seriesConfiguration);
                    axisConfiguration.Series.Add(seriesConfiguration);
                }
            }

            //Process Axis configurations and add events
            foreach (AxisConfiguration axisConfiguration in this._AxisConfigurations)
            {
                // An axis shared by several series cannot take a single series colour, so it is
                // shown in black.
                if (axisConfiguration.Series.Count > 1)
                {
                    //if more than one series on the axis set its color to black
                    axisConfiguration.AxisColor = System.Drawing.Color.Black;
                }
                // Attached only now, after all initial settings are applied, so those settings
                // raise no axis events.
                axisConfiguration.PropertyChanged += new PropertyChangedEventHandler(axisConfiguration_PropertyChanged);
            }

            foreach (SeriesConfiguration seriesConfiguration in this._SeriesConfigurations)
            {
                seriesConfiguration.PropertyChanged += new PropertyChangedEventHandler(seriesConfiguration_PropertyChanged);
            }


            // Runs after the configurations and buffers exist, so later chart building can read
            // them.
            base.Init(isMapCurve);

            _variables = null;
        }

        
        /// <summary>
        /// Gives subclasses the base chart-building step without the axis and series work this
        /// override adds.
        /// </summary>
        protected void DoPrepareChart()
        {
            base.PrepareChart();
        }
        
        protected override void PrepareChart()
        {
            try
            {
                // The counter stays raised for the whole rebuild, and the finally block lowers it
                // even when an exception occurs.
                Interlocked.Increment(ref _preparingChart);

                base.PrepareChart();

                // The configuration collections are reset before the chart objects are recreated
                // and re-linked below.
                _AxisConfigurations.Reset();
                _SeriesConfigurations.Reset();

                //Add X Axis
                Infragistics.Controls.Charts.CategoryXAxis _xAxis = new Infragistics.Controls.Charts.CategoryXAxis
                {
                    ItemsSource = _chartData.ElementAt(0).Value,
                    Label = "{XAxisValue}",
                    TickLength = 3
                };
                // The x axis takes its categories from the first buffer enumerated in _chartData.
                // If _chartData is empty, ElementAt throws and the catch logs the error.
                AxisLabelSettings labelSetting = new AxisLabelSettings() { Location = AxisLabelsLocation.OutsideBottom, Extent = 35 };
                _xAxis.LabelSettings = labelSetting;

                _PlotCtrl.Axes.Add(_xAxis);

                //Add Y Axis

                for (int i = 0; i < this._AxisConfigurations.Count; i++)
                {
                    // Each axis configuration gets a new NumericYAxis, stored as both the current
                    // and the original axis. The Axis handler later falls back to OriginalYAxis.
                    var axisConf = _AxisConfigurations[i] as AxisConfiguration;

                    if (axisConf != null)
                    {
                        Infragistics.Controls.Charts.NumericYAxis _yAxis = new Infragistics.Controls.Charts.NumericYAxis
                        {
                            MajorStroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent),
                            MinorStroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent),
                            Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black),
                            TickLength = 3,
                            Title = axisConf.AxisLabel,
                            MaximumValue = axisConf.MaxScale,
                            MinimumValue = axisConf.MinScale
                        };
                        axisConf.YAxis = _yAxis;
                        axisConf.OriginalYAxis = _yAxis;

                        // Label text takes the axis colour, which is black for shared axes.
                        labelSetting = new AxisLabelSettings() { Location = AxisLabelsLocation.OutsideLeft, Extent = 55, Foreground = axisConf.Colour };
                        _yAxis.LabelSettings = labelSetting;

                        _PlotCtrl.Axes.Add(_yAxis);
                    }
                }
                //Add Series

                for (int i = 0; i < this._SeriesConfigurations.Count; i++)
                {
                    var seriesConf = this._SeriesConfigurations[i] as SeriesConfiguration;
                    // A series is built only when its configuration resolves to an axis. Otherwise
                    // it is skipped without an error.
                    var axisConf = _AxisConfigurations.GetAxisBySeries(seriesConf);

                    if (seriesConf != null && axisConf != null)
                    {
                        Infragistics.Controls.Charts.SplineSeries _series = new Infragistics.Controls.Charts.SplineSeries();
                        //Mapping
                        _series.ValueMemberPath = "YAxisValue";
                        _series.XAxis = _xAxis;

                        _series.YAxis = axisConf.YAxis;

                        //Style
                        _series.MarkerType = MarkerType.None;



                        // Finds the chart key whose recorded variable ID equals the series
                        // variable's ID, so the series draws from that variable's buffer.
                        KeyValuePair<Guid,Guid> relatedChartKey = _variableKeys.Where(a => a.Value.Equals(seriesConf.Variable.ID)).FirstOrDefault();

                        _series.ItemsSource = _chartData[relatedChartKey.Key];

                        _series.Brush = seriesConf.SeriesColor;
                        // Set a dashed style
                        _series.DashArray = ConvertIntToDoubleCollection((int)(seriesConf.Variable as DynamicVariable).Style);

                        _series.Title = seriesConf.Name;

                        _series.ShowDefaultTooltip = true;

                        // Keeping the chart series on the configuration lets the handlers change
                        // its brush and YAxis later.
                        seriesConf.Series = _series;

                        _PlotCtrl.Series.Add(_series);
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and the chart keeps whatever axes and series were added before
                // the failure.
                Logs.CurrentLog.AddNew(ex.ToString(), LogType.Error);
            }
            finally
            {
                Interlocked.Decrement(ref _preparingChart);
            }
        }

        #endregion


        /// <summary>
        /// Entry point for periodic sampling. Map curves are ignored, so only trend buffers grow
        /// here.
        /// </summary>
        public void ToDoReader()
        {
            if (_curve is MapCurve)
                return;

            AddPointsAndRefresh();
        }

        private void AddPointsAndRefresh()
        {

            // Sampling stops once the base plot's _stopThreads flag is set.
            if (_stopThreads)
            {
                return;
            }

            // Re-entry guard: if another read is still queuing samples, this call logs a warning
            // and takes no sample.
            if (_readerCount != 0)
            {
                Logs.CurrentLog.AddNew(AOTResource.MESSAGE_RUNTIME_CURVES_THREADS_READER_ABORT, LogType.Warning);
                return;
            }
            // With a HYSYS or Aspen Plus Dynamics connection, no sample is taken while the
            // integrator is not running, so paused time adds no points.
            if ((_Communication is CommunicationHysys) && ((CommunicationHysys)_Communication).IsIntegratorRunning == false)
                return;
            
            if ((_Communication is CommunicationAPDynamics) && ((CommunicationAPDynamics)_Communication).IsIntegratorRunning == false)
                return;
            
            try
            {
                Interlocked.Increment(ref _readerCount);

                // The x value is the current time as an OLE Automation date, unless a
                // simulation-time variable exists; then its value is used.
                double temp = DateTime.Now.ToOADate();

                if (_Communication.SimulationTimeVariable != null)
                {
                    temp =  _Communication.SimulationTimeVariable.Value.ConvertTo<double>();
                }

                foreach (var chartVariablesKeyPair in _chartData)
                {
                    //Add value to the chartdata

                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                     new Action(
                     delegate()
                     {
                        // The work runs later on the UI thread at Input priority, so the bound
                        // collections change only on the dispatcher thread. Each delegate captures
                        // its own key pair, and all of them share the same temp.
                        if (chartVariablesKeyPair.Key == _OperationPointID)
                        {
                            // The operation-point buffer always holds at most one point, the
                            // latest X/Y pair, flagged true.
                            chartVariablesKeyPair.Value.Clear();

                            if (OperationPointX != null && OperationPointY != null)
                            {
                                chartVariablesKeyPair.Value.Add(new PlotDisplayData(OperationPointX.Value.ConvertTo<double>(), OperationPointY.Value.ConvertTo<double>(), true, xAxisDateTime));                                
                            }
                        }
                        else
                        {
                            // Oldest-first trimming. With MaxTimeRange 100, a buffer of 101 drops
                            // one and gains one, so it holds at most MaxTimeRange + 1 points.
                            if (chartVariablesKeyPair.Value.Count > this.MaxTimeRange)
                            {
                                chartVariablesKeyPair.Value.RemoveAt(0);
                            }
                            // The variable's value is read when the dispatcher runs the delegate,
                            // not when temp was taken, so y can be slightly newer than x.
                            chartVariablesKeyPair.Value.Add(new PlotDisplayData(temp, _chartVariables[chartVariablesKeyPair.Key].Value.ConvertTo<double>(), false, xAxisDateTime));
                        }
                     }));


                }
                
            }
            catch (Exception)
            {
                // Any exception is dropped here, and the finally block still releases the counter.
                return;
            }
            finally
            {
                // Released as soon as the delegates are queued, which can be before they run. The
                // guard limits only overlapping queuing.
                Interlocked.Decrement(ref _readerCount);
                // ClearMemory runs after every attempted read, whether it succeeded or failed.
                ClearMemory();
            }

        }
        private void seriesConfiguration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                SeriesConfiguration series = sender as SeriesConfiguration;
                ConfigChangedEventArgs cc = null;
                if (series == null)
                {
                    return;
                }
                // Disabled series keep their place in the chart and are painted with HiddenBrush
                // instead. The event reports the brush now in use.
                if (e.PropertyName == "IsEnabled")
                {
                    if (series.Series != null)
                    {
                        ((series.Series as SplineSeries)).Brush = series.IsEnabled ? series.SeriesColor : base.HiddenBrush;


                        // Reported as a colourChange, and the new brush is carried as the value.
                        cc = new ConfigChangedEventArgs(ConfigChangeType.colourChange, series.ID, (series.Series as SplineSeries).Brush, e.PropertyName, ConfigChangedEvent, this);
                    }
                }
                else if (e.PropertyName == "MinScale")
                {
                    AxisConfiguration axisConfig = _AxisConfigurations.GetAxisBySeries(series);

                    if (axisConfig != null)
                    {
                        // The axis range follows the widest series. For example, series minimums
                        // of 0 and −5 give an axis minimum of −5.
                        axisConfig.MinScale = axisConfig.Series.Min(a => a.MinScale);
                        axisConfig.YAxis.MinimumValue = axisConfig.MinScale;

                        // Scale changes are also reported as colourChange, carrying the axis's new
                        // limit.
                        cc = new ConfigChangedEventArgs(ConfigChangeType.colourChange, series.ID, axisConfig.YAxis.MinimumValue, e.PropertyName, ConfigChangedEvent, this);
                    }
                }
                else if (e.PropertyName == "MaxScale")
                {
                    AxisConfiguration axisConfig = _AxisConfigurations.GetAxisBySeries(series);

                    if (axisConfig != null)
                    {
                        axisConfig.MaxScale = axisConfig.Series.Max(a => a.MaxScale);
                        axisConfig.YAxis.MaximumValue = axisConfig.MaxScale;

                        cc = new ConfigChangedEventArgs(ConfigChangeType.colourChange, series.ID, axisConfig.YAxis.MaximumValue, e.PropertyName, ConfigChangedEvent, this);
                    }
                }
                else if (e.PropertyName == "Axis")
                {
                    // Records each series' current axis ID next to the original one, so axes that
                    // lost every series can be found below.
                    List<AxisGroupChangeObj> axisChangedIds = new List<AxisGroupChangeObj>();
                    foreach (SeriesConfiguration seriesConfig in _SeriesConfigurations)
                    {
                        axisChangedIds.Add(new AxisGroupChangeObj(seriesConfig.Axis.ID, seriesConfig.originalAxisId));
                    }
                    foreach (AxisConfiguration axisConfig in _AxisConfigurations)
                    {
                        var result = axisChangedIds.Where(a => a.AxisID == axisConfig.ID).FirstOrDefault();
                        if (result == null)
                        {
                            // An axis no series points at collapses its labels and gets the range
                            // 1 to 1.
                            axisConfig.MaxScale = 1;
                            axisConfig.MinScale = 1;
                            axisConfig.YAxis.LabelSettings.Visibility = System.Windows.Visibility.Collapsed;
                            
                            continue;
                        }


                        // The range is rebuilt only from series whose Axis ID now matches this
                        // axis.
                        axisConfig.MinScale = getMinValueOfSeries(axisConfig.ID);
                        axisConfig.MaxScale = getMaxValueOfSeries(axisConfig.ID);
                        // The changed series is rebound only when this axis's Series list has more
                        // than one entry. It reuses the y axis of another series on its current
                        // axis, or falls back to OriginalYAxis.
                        if (axisConfig.Series.Count > 1)
                        {
                            foreach (var seriesConfig in axisConfig.Series)
                            {
                                if (series.ID == seriesConfig.ID)
                                {


                                    if (seriesConfig.Axis.ID != axisConfig.ID)
                                    {

                                        SeriesConfiguration otherSeriesOnCurrentAxis = _SeriesConfigurations.Where(s => s.ID != series.ID && s.Axis.ID == series.Axis.ID).FirstOrDefault();

                                        (series.Series as SplineSeries).YAxis = (otherSeriesOnCurrentAxis.Series as SplineSeries).YAxis;
                                        break;
                                    }
                                    else if (seriesConfig.Axis.ID == axisConfig.ID)
                                    {
                                        SeriesConfiguration otherSeriesOnCurrentAxis = _SeriesConfigurations.Where(s => s.ID != series.ID && s.Axis.ID == axisConfig.ID).FirstOrDefault();
                                        if (otherSeriesOnCurrentAxis != null)
                                        {
                                            (series.Series as SplineSeries).YAxis = (otherSeriesOnCurrentAxis.Series as SplineSeries).YAxis;
                                            break;
                                        }
                                        else
                                        {
                                            (series.Series as SplineSeries).YAxis = axisConfig.OriginalYAxis;
                                            break;
                                        }
                                    }
                                }
                            }

                        }
                        axisConfig.YAxis.MinimumValue = axisConfig.MinScale;
                        axisConfig.YAxis.MaximumValue = axisConfig.MaxScale;
                        axisConfig.YAxis.LabelSettings.Visibility = System.Windows.Visibility.Visible;
                    }

                    // An original axis whose labels are now collapsed takes the range of the axis
                    // its series moved to, so its y axis matches that range.
                    foreach (var axis in axisChangedIds)
                    {
                        AxisConfiguration associatedAxis = _AxisConfigurations.Where(a => a.ID == axis.OriginalID).FirstOrDefault();
                        if (associatedAxis != null && associatedAxis.YAxis.LabelSettings.Visibility == System.Windows.Visibility.Collapsed)
                        {
                            associatedAxis.YAxis.MinimumValue = getMinValueOfSeries(axis.AxisID);
                            associatedAxis.YAxis.MaximumValue = getMaxValueOfSeries(axis.AxisID);
                        }
                    }
                }

                // The Axis branch never sets cc, so only IsEnabled, MinScale and MaxScale changes
                // raise ConfigChanged.
                if (cc != null)
                {
                    RaiseEvent(cc);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// LINQ Min throws on an empty sequence when no series uses this axis. Inside the series
        /// handler, its empty catch swallows that.
        /// </summary>
        private double getMinValueOfSeries(int id)
        {
            return _SeriesConfigurations.Where(s => s.Axis.ID == id).Min(a => a.MinScale);
        }

        /// <summary>
        /// Same as the minimum: the range is taken over series whose current Axis ID matches.
        /// </summary>
        private double getMaxValueOfSeries(int id)
        {
            return _SeriesConfigurations.Where(s => s.Axis.ID == id).Max(a => a.MaxScale);
        }

        /// <summary>
        /// Not wrapped in try, so exceptions from YAxis access reach whoever set the property.
        /// </summary>
        void axisConfiguration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            AxisConfiguration axisConfig = sender as AxisConfiguration;

            if (axisConfig == null)
            {
                return;
            }

            if (e.PropertyName == "IsEnabled")
            {
                if (axisConfig.Series != null)
                {
                    //Make the axis visible and all its children series
                    axisConfig.YAxis.LabelSettings.Visibility = axisConfig.IsEnabled ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    foreach (SeriesConfiguration series in axisConfig.Series)
                    {
                        // Each assignment fires the series handler, which swaps that series' brush
                        // and raises its own event before the axis event below.
                        series.IsEnabled = axisConfig.IsEnabled;
                    }
                }
                //Raise an event an axis has changed
                RaiseEvent(new ConfigChangedEventArgs(ConfigChangeType.axisChange, axisConfig.ID, axisConfig, e.PropertyName, ConfigChangedEvent, this));
            }
        }

    }
}
