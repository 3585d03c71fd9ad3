using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.Visualisation.Controls.Plot;
using IS.Communication;
using IS.Core;
using Action = System.Action;
using IS.Helper;
using static IS.Helper.JobPool;

namespace IS.Runtime
{
    public class ISRuntimeChart : Controls.ISChart
    {
        /// <summary>
        /// Set only by Init, where it is true exactly when the x axis shows wall-clock date-time.
        /// </summary>
        public static readonly DependencyProperty IsTrendPlotProperty = DependencyProperty.Register("IsTrendPlot",
            typeof(bool),
            typeof(ISRuntimeChart),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Bound one-way in Initialize to the ZoomRange of the nearest ISRuntimeChartWindow
        /// ancestor; every change reaches the x axis through OnZoomRangeChanged.
        /// </summary>
        public static readonly DependencyProperty ZoomRangeProperty = DependencyProperty.Register("ZoomRange",
            typeof(Controls.PlotValueRange),
            typeof(ISRuntimeChart), new PropertyMetadata(OnZoomRangeChanged));

        /// <summary>
        /// Bound OneWayToSource in Initialize, so values written by plotCtrl_GraphZoom flow up to
        /// the ancestor window and are never read back from it.
        /// </summary>
        public static readonly DependencyProperty IsZoomResetProperty = DependencyProperty.Register("IsZoomReset",
            typeof(bool),
            typeof(ISRuntimeChart));

        /// <summary>
        /// Registered under the same underscore name as its CLR wrapper, so the wrapper's GetValue
        /// and SetValue reach this store.
        /// </summary>
        public static readonly DependencyProperty AxisConfigurationProperty = DependencyProperty.Register("_AxisConfiguration",
            typeof(AxisConfigurations),
            typeof(ISRuntimeChart),
            new UIPropertyMetadata(null));

        public static readonly DependencyProperty SeriesConfigurationProperty = DependencyProperty.Register("_SeriesConfiguration",
            typeof(SeriesConfigurations),
            typeof(ISRuntimeChart),
            new UIPropertyMetadata(null));

        #region Private Fields 

        /// <summary>
        /// Set in Init; decides the DateTime or linear x annotator, the OADate-to-DateTime
        /// conversion in the reader, and whether RemoveOutRangePoint trims anything.
        /// </summary>
        private bool xAxisDateTime = false;/*--年月日时分秒--*/
        /// <summary>
        /// Drives GenerateColors, is inverted to give _AxisColour, and is used to reject configured
        /// series colours that match the background.
        /// </summary>
        private System.Drawing.Color _background = new System.Drawing.Color();
        /// <summary>
        /// Raised and lowered with Interlocked around PrepareChart; the finally block lowers it
        /// even when preparation throws.
        /// </summary>
        private int _preparingChart = 0;/*--图表中的正在读数据---*/
        private CommunicationBase _Communication = null;

        private Curve _curve = null;

        /// <summary>
        /// Filled and read only inside Init, which sets it to null at the end; later code works
        /// from the configurations instead.
        /// </summary>
        private IList<IS.Core.Variable> _variables = new List<IS.Core.Variable>();

        /// <summary>
        /// Maps each Guid to the communication variable it samples. The operation point Guid maps
        /// to null, because its values come from OperationPointX and OperationPointY.
        /// </summary>
        private IDictionary<Guid, IS.Communication.Variable> _chartVariables = new Dictionary<Guid, IS.Communication.Variable>();

        /// <summary>
        /// Samples per Guid, keyed by x (OADate or simulation time). The dictionary is sorted, so
        /// LastOrDefault returns the sample with the largest x.
        /// </summary>
        private IDictionary<Guid, SortedDictionary<double, double>> _chartData = new Dictionary<Guid, SortedDictionary<double, double>>();

        /// <summary>
        /// Cleared and rebuilt on each PrepareChart run, so the same Guid may point to a new series
        /// after a rebuild.
        /// </summary>
        private Dictionary<Guid, IDataSeries> _seriesDict = new Dictionary<Guid, IDataSeries>();

        /// <summary>
        /// Fixed for the lifetime of the instance; it keys the map operation point in both
        /// _chartVariables and _chartData.
        /// </summary>
        private Guid _OperationPointID = Guid.NewGuid();

        #endregion

        #region Constructors 
        /*--实时状态下用于绘图性能图--*/
        public ISRuntimeChart()
        {
        }
        #endregion

        #region Public Properties 
        public Guid ID { get; set; }

        public bool IsTrendPlot
        {
            get { return (bool)GetValue(IsTrendPlotProperty); }
            set { SetValue(IsTrendPlotProperty, value); }
        }

        /// <summary>
        /// Init keeps OperationPointX and OperationPointY together: either both are set, or both
        /// are null.
        /// </summary>
        private IS.Communication.Variable OperationPointX { get; set; }

        private IS.Communication.Variable OperationPointY { get; set; }

        public Controls.PlotValueRange ZoomRange
        {
            get { return (Controls.PlotValueRange)GetValue(ZoomRangeProperty); }
            set { SetValue(ZoomRangeProperty, value); }
        }

        /// <summary>
        /// Forwards the change to the instance overload so derived classes can override how it
        /// reacts.
        /// </summary>
        private static void OnZoomRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ISRuntimeChart).OnZoomRangeChanged((Controls.PlotValueRange)e.OldValue, (Controls.PlotValueRange)e.NewValue);
        }

        /// <summary>
        /// Returns early on an equal range. A null new value leaves the axis untouched, and the
        /// first non-null value always applies.
        /// </summary>
        protected virtual void OnZoomRangeChanged(Controls.PlotValueRange oldValue, Controls.PlotValueRange newValue)
        {
            if (oldValue != null && newValue != null && oldValue.Equals(newValue))
                return;

            if (newValue != null)
                SetXAxisRange(newValue.Left, newValue.Right);
        }

        public bool IsZoomReset
        {
            get { return (bool)GetValue(IsZoomResetProperty); }
            set { SetValue(IsZoomResetProperty, value); }
        }

        public AxisConfigurations _AxisConfiguration
        {
            get { return (AxisConfigurations)GetValue(AxisConfigurationProperty); }
            set { SetValue(AxisConfigurationProperty, value); }
        }

        public SeriesConfigurations _SeriesConfiguration
        {
            get { return (SeriesConfigurations)GetValue(SeriesConfigurationProperty); }
            set { SetValue(SeriesConfigurationProperty, value); }
        }
        #endregion

        #region Public Methods 
        /// <summary>
        /// 初始化函数
        /// </summary>
        /// <param name="communication"></param>
        /// <param name="curve"></param>
        /// <param name="background">曲线的背景，同时决定了曲线的颜色</param>
        public void Initialize(CommunicationBase communication, Curve curve, Brush background)
        {
            // The background must be a SolidColorBrush. For any other brush the `as` gives null,
            // reading Color throws, and the empty catch leaves _background at its default and
            // _AxisColour unchanged.
            try
            {
                var c = (background as SolidColorBrush).Color;
                _background = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
                this._AxisColour = this._background.Invert();
            }
            catch (Exception) { }

            // Must be assigned before Init runs, because Init reads
            // _Communication.SimulationTimeVariable.
            _Communication = communication;
            _curve = curve;

            // AOT-14172
            this.Init(curve, curve is MapCurve);

            // Finds the nearest ISRuntimeChartWindow up the visual tree. If there is no such
            // ancestor the binding has no source and ZoomRange stays unset.
            this.SetBinding(ZoomRangeProperty, new Binding("ZoomRange")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ISRuntimeChartWindow),
                },
                Mode = BindingMode.OneWay,
            });
            this.SetBinding(IsZoomResetProperty, new Binding("IsZoomReset")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ISRuntimeChartWindow),
                },
                Mode = BindingMode.OneWayToSource,
            });

            // Forwards zoom events so IsZoomReset, and through its binding the window, follows the
            // plot.
            this.plotCtrl.GraphZoom += this.plotCtrl_GraphZoom;
        }

        private void plotCtrl_GraphZoom(object sender, PlotZoomEventArgs e)
        {
            /* Update the plot zoom reset property value*/
            this.IsZoomReset = e.IsZoomReset;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="isMapCurve"></param>
        public override void Init(Curve curve, bool isMapCurve)
        {
            // A date-time x axis needs both a non-map curve and no simulation time variable. For
            // example, a trend curve with a simulation time variable gets a numeric x axis
            // formatted "#,0".
            xAxisDateTime = (!isMapCurve && _Communication.SimulationTimeVariable == null);
            IsTrendPlot = xAxisDateTime;
            if (IsTrendPlot)
            {
                // The help id differs between trend plots and other plots.
                SetValue(AOTHelpProvider.HelpIdProperty, "28");
            }
            else
            {
                SetValue(AOTHelpProvider.HelpIdProperty, "29");
            }

            // Numeric x values, whether simulation time or map X, are shown with thousands
            // separators and no decimals.
            if (_Communication.SimulationTimeVariable != null || isMapCurve)
            {
                XFormat = "#,0";
            }

            if (curve is TrendCurve)
            {
                foreach (var v in ((TrendCurve)curve).Variables)
                {
                    _variables.Add(v);
                }
            }
            else if (isMapCurve)
            {
                // Both are cast with `as`. If either is not a communication variable, both are
                // cleared, and the operation point series then gets no samples.
                OperationPointX = ((MapCurve)curve).OperationPointX as IS.Communication.Variable;
                OperationPointY = ((MapCurve)curve).OperationPointY as IS.Communication.Variable;

                if (OperationPointX == null || OperationPointY == null)
                {
                    OperationPointX = null;
                    OperationPointY = null;
                }

                foreach (var v in ((MapCurve)curve).StaticVariables)
                {
                    _variables.Add(v);
                }
            }

            // One colour per collected variable, indexed like _variables, so _colors[index] below
            // stays aligned even when some variables are skipped.
            _colors = GenerateColors(_variables.Count, _background);

            foreach (var v in _variables)
            {
                // Only a DynamicVariable whose Tag is a communication variable is sampled live.
                // Static variables draw from their own Points instead. A tag listed twice gets two
                // separate Guids.
                IS.Communication.Variable _chartVariable = null;
                if (v is DynamicVariable)
                {
                    _chartVariable = (v as DynamicVariable).Tag as IS.Communication.Variable;
                }

                if (_chartVariable != null)
                {
                    var guid = System.Guid.NewGuid();

                    _chartVariables.Add(guid, _chartVariable);
                    _chartData.Add(guid, new SortedDictionary<double, double>());
                }
            }

            // For a map curve every variable shares one axis named after all of them joined. For
            // example, variables "A" and "B" give the label "A, B".
            String groupName = "";
            if (isMapCurve)
            {
                // The null value marks the operation point entry; its data is filled from
                // OperationPointX and OperationPointY, not from a tag.
                _chartVariables.Add(_OperationPointID, null);
                _chartData.Add(_OperationPointID, new SortedDictionary<double, double>());

                foreach (var v in _variables)
                {
                    if (!String.IsNullOrEmpty(groupName))
                        groupName += ", ";
                    groupName += v.Name;
                }
            }

            // Fresh collections replace any earlier ones, so running Init again does not merge old
            // axes or series.
            _AxisConfiguration = new AxisConfigurations();
            _SeriesConfiguration = new SeriesConfigurations();

            for (int index = 0; index < _variables.Count; index++)
            {
                /*--Y轴--*/
                var v = _variables[index];

                // Static variables without points and dynamic variables without a communication
                // tag get no axis or series, but the loop index still advances, which keeps the
                // colours aligned.
                if (v is StaticVariable && ((StaticVariable)v).Points.Count == 0)
                    continue;

                if (v is DynamicVariable && !((v as DynamicVariable).Tag is IS.Communication.Variable))
                    continue;

                // Starts from the generated colour. A colour configured on the dynamic variable
                // wins only if it deserializes to a SolidColorBrush that CompareColor does not
                // find equal to the background.
                var color = _colors[index];
                /*--从OPC通道中获取由配置工具设置的属性(颜色)--*/
                if ((v is DynamicVariable) && ((v as DynamicVariable).Color is SolidColorBrush))
                {
                    var temp = Brushes.Transparent;
                    temp = Injection.Deserialize(temp, (v as DynamicVariable).ColorString) as SolidColorBrush;

                    if (temp != null)
                    {
                        var ooo = (temp as SolidColorBrush).Color.ToDrawingColor();

                        if (!CompareColor(ooo, _background))
                        {
                            color = ooo;
                        }
                    }
                }

                var axisColor = color;

                // Axis group precedence: the joined map group name first, then the dynamic
                // variable's GroupName, then the variable's own name.
                var group = v.Name;
                if (!String.IsNullOrEmpty(groupName))
                {
                    group = groupName;
                }
                else if (v is DynamicVariable && !String.IsNullOrEmpty(((DynamicVariable)v).GroupName))
                {
                    group = ((DynamicVariable)v).GroupName;
                }

                // Axes are matched by label case-insensitively. A new axis gets ID Count + 1, so
                // axis IDs run 1, 2, 3 in order of creation.
                var axisConfiguration = _AxisConfiguration.Where(a => a.AxisLabel.ToLower() == group.ToLower()).FirstOrDefault();
                if (axisConfiguration == null)
                {
                    axisConfiguration = new AxisConfiguration(_AxisConfiguration.Count + 1, group, 0, 0, axisColor);

                    if (v is DynamicVariable)
                    {
                        // The new axis takes its units from the first dynamic variable that
                        // creates it.
                        axisConfiguration.Units = (((DynamicVariable)v).Tag as IS.Communication.Variable).HysysVarUnit;
                    }

                    _AxisConfiguration.Add(axisConfiguration);
                }

                /*--趋势曲线中系列--*/
                var seriesConfiguration = _SeriesConfiguration.Where(a => a.Name.ToLower() == v.Name.ToLower()).FirstOrDefault();
                if (seriesConfiguration == null)
                {
                    // The series ID is index + 1, so skipped variables leave gaps in the
                    // numbering.
                    seriesConfiguration = new SeriesConfiguration(index + 1, v.Name, axisConfiguration, 0, 0, new SolidColorBrush(Drawing2MediaColor(color)), v);

                    if (v is DynamicVariable)
                    {
                        var dynamicVar = v as DynamicVariable;
                        seriesConfiguration.Units = (dynamicVar.Tag as IS.Communication.Variable).HysysVarUnit;
                        seriesConfiguration.MinScale = dynamicVar.MinScale;
                        seriesConfiguration.MaxScale = dynamicVar.MaxScale;

                        // An empty range is widened by one, so 5/5 becomes 5/6, which keeps the
                        // axis span above zero.
                        if (seriesConfiguration.MinScale == seriesConfiguration.MaxScale)
                        {
                            seriesConfiguration.MaxScale = seriesConfiguration.MinScale + 1;
                        }
                    }
                    else if (v is StaticVariable)
                    {
                        StaticVariable staticVar = v as StaticVariable;
                        if (staticVar.IsReadScale)
                        {
                            seriesConfiguration.MinScale = staticVar.MinScale;
                            seriesConfiguration.MaxScale = staticVar.MaxScale;
                        }
                        else
                        {
                            // Pads the point range by 20 %. Because maxScale is padded after
                            // minScale has moved, Y values 10..20 give min 8 and max 20 + (20 - 8)
                            // * 0.2 = 22.4.
                            double minScale = staticVar.Points.Min(p => p.Y);
                            double maxScale = staticVar.Points.Max(p => p.Y);
                            minScale -= (maxScale - minScale) * 0.2;
                            maxScale += (maxScale - minScale) * 0.2;
                            seriesConfiguration.MinScale = minScale;
                            seriesConfiguration.MaxScale = maxScale;
                        }

                        if (seriesConfiguration.MinScale == seriesConfiguration.MaxScale)
                        {
                            seriesConfiguration.MaxScale = seriesConfiguration.MinScale + 1;
                        }
                    }
                    // The handler keeps axis scales, visibility and axis grouping in step with
                    // later edits to this series.
                    seriesConfiguration.PropertyChanged += seriesConfiguration_PropertyChanged;

                    if (v is DynamicVariable)
                    {
                        var dynamicVar = v as DynamicVariable;
                        /*--若趋势配置中设置了读取上一次设置则优先使用配置中的设置--*/
                        if (dynamicVar.IsReadLastSetting)
                        {
                            seriesConfiguration.IsEnabled = dynamicVar.IsEnabled;

                            // Moves the series to its saved axis when that axis ID exists;
                            // otherwise the series stays on its group axis.
                            var _axis = _AxisConfiguration.Where(a => a.ID == dynamicVar.AxisID).FirstOrDefault();
                            if (_axis != null)
                            {
                                seriesConfiguration.Axis = _axis;
                            }

                            // The saved Y-axis visibility is applied to the axis found by group
                            // label, not to the saved AxisID axis.
                            var _ctrYaxis = _AxisConfiguration.Where(a => a.AxisLabel.ToLower() == group.ToLower()).FirstOrDefault();
                            if (_ctrYaxis != null)
                            {
                                _ctrYaxis.IsEnabled = dynamicVar.YAxisIsEnabled;
                            }
                        }
                    }
                    else if (v is StaticVariable)
                    {
                        var staticVar = v as StaticVariable;
                        /*--若趋势配置中设置了读取上一次设置则优先使用配置中的设置--*/
                        if (staticVar.IsReadLastSetting)
                        {
                            seriesConfiguration.IsEnabled = staticVar.IsEnabled;

                            // For static variables the axis is looked up by the variable's own
                            // name.
                            var _ctrYaxis = _AxisConfiguration.Where(a => a.AxisLabel.ToLower() == staticVar.Name.ToLower()).FirstOrDefault();
                            if (_ctrYaxis != null)
                            {
                                _ctrYaxis.IsEnabled = staticVar.YAxisIsEnabled;
                            }
                        }
                    }

                    _SeriesConfiguration.Add(seriesConfiguration);

                    axisConfiguration.Series.Add(seriesConfiguration);
                }
            }

            /*MapCurve*/
            if (isMapCurve)
            {
                // The operation point series joins the shared map axis. If no axis carries the
                // joined group label, no operation point series is created.
                var axisConfiguration = _AxisConfiguration.Where(a => a.AxisLabel.ToLower() == groupName.ToLower()).FirstOrDefault();
                if (axisConfiguration != null)
                {
                    double minScale = 0;
                    double maxScale = 0;

                    var _curve = curve as MapCurve;
                    // Both scales stay 0 unless the curve asks for its stored operation scale.
                    if (_curve.IsReadOperationScale)
                    {
                        minScale = _curve.OperationMinScale;
                        maxScale = _curve.OperationMaxScale;
                    }

                    // Drawn in red and built from the X and Y operation point variables instead of
                    // a single variable.
                    var seriesConfiguration = new SeriesConfiguration(_SeriesConfiguration.Count + 1, "Operation Point", axisConfiguration, minScale, maxScale, new SolidColorBrush(Colors.Red), OperationPointX, OperationPointY);
                    seriesConfiguration.PropertyChanged += seriesConfiguration_PropertyChanged;

                    if (_curve.IsReadLastSettingForYAxis)
                    {
                        axisConfiguration.IsEnabled = _curve.YAxisIsEnabled;
                    }

                    if (_curve.IsReadLastSettingForOperation)
                    {
                        seriesConfiguration.IsEnabled = _curve.IsEnabled;
                    }

                    _SeriesConfiguration.Add(seriesConfiguration);

                    axisConfiguration.Series.Add(seriesConfiguration);
                }
            }

            // An axis shared by more than one series switches to the neutral axis colour, since no
            // single series colour would describe it.
            foreach (var axisConfiguration in _AxisConfiguration)
            {
                if (axisConfiguration.Series.Count > 1)
                {
                    axisConfiguration.AxisColor = this._AxisColour;
                }
                axisConfiguration.PropertyChanged += axisConfiguration_PropertyChanged;
            }

            foreach (var seriesConfiguration in _SeriesConfiguration)
            {
                seriesConfiguration.PropertyChanged += seriesConfiguration_PropertyChanged;
            }

            // The base Init runs only after both configuration collections are complete.
            base.Init(curve, isMapCurve);

            // Released here because everything later works from the configurations and the Guid
            // dictionaries.
            _variables = null;
        }
        /// <summary>
        /// Rebuilds every plot series from the configurations, links live series to their Guids in
        /// _seriesDict, then replays the samples buffered in _chartData so a rebuilt chart keeps
        /// its history.
        /// </summary>
        protected override void PrepareChart()
        {
            try
            {
                Interlocked.Increment(ref _preparingChart);

                base.PrepareChart();

                // More than one axis configuration switches the base to multiple Y axes, which the
                // loop below uses to pick the tridirectional layout.
                if (_AxisConfiguration != null && _AxisConfiguration.Count > 1)
                {
                    base.ShowMultipleYAxes = true;
                }

                this.Refresh();

                bool tempFirstVar = this.xAxisDateTime;

                // The configurations are reset and _seriesDict is cleared before series are
                // recreated, so Guid links are made fresh for the new series.
                _AxisConfiguration.Reset();
                _SeriesConfiguration.Reset();
                _seriesDict.Clear();
                /*--重新初始化y轴--*/
                for (int i = 0; i < _SeriesConfiguration.Count; i++)
                {
                    var seriesConfiguration = _SeriesConfiguration[i];

                    // A series with no matching axis configuration gets no plot series and never
                    // receives data.
                    var axis = _AxisConfiguration.GetAxisBySeries(seriesConfiguration);

                    if (seriesConfiguration != null && axis != null)
                    {
                        #region
                        var series = base.graph.NewDataSeries();
                        // Stored on the configuration so the property-change handlers can reach
                        // the live plot series.
                        seriesConfiguration.Series = series;

                        series.Label = seriesConfiguration.Name;
                        series.LineColour = (seriesConfiguration.SeriesColor as SolidColorBrush).Color;
                        series.LineStyle = LineStyle.Solid;
                        series.DataSourceType = PlotDataSourceType.ByIndex;

                        // Static points are shown as circles with no line. Dynamic series use
                        // their configured line style with symbol scale 0. A series with a null
                        // Variable, which is the operation point, is shown as larger circles.
                        if (seriesConfiguration.Variable is StaticVariable)
                        {
                            series.LineStyle = LineStyle.None;
                            series.SymbolStyle = SymbolStyle.Circle;
                            series.SymbolScale = 1;
                            series.SymbolColour = (seriesConfiguration.SeriesColor as SolidColorBrush).Color;
                        }
                        else if (seriesConfiguration.Variable is DynamicVariable)
                        {
                            series.LineStyle = this.ConvertIntToLineStyle((int)((DynamicVariable)seriesConfiguration.Variable).Style);
                            series.SymbolStyle = SymbolStyle.XyCross;
                            series.SymbolScale = 0;
                            series.SymbolColour = Drawing2MediaColor(_AxisColour);
                        }
                        else if (seriesConfiguration.Variable == null)
                        {
                            series.LineStyle = LineStyle.None;
                            series.SymbolStyle = SymbolStyle.Circle;
                            series.SymbolScale = 2;
                            series.SymbolColour = (seriesConfiguration.SeriesColor as SolidColorBrush).Color;
                        }

                        base.graph.GraphLayout.LegendPosition = GraphElementPosition.Best;

                        var xAxis = base.graph.Axes.GetAxis(PlotAxisID.AxisBottom);

                        // The x axis is shared by all series, so this is set again on every pass
                        // with the same result.
                        if (tempFirstVar)
                        {
                            xAxis.DataType = PlotAxisDataType.DateTime;
                            xAxis.AxisAnnotator = new DateTimeAxisAnnotator();
                            xAxis.Title = "Time";
                        }
                        else
                        {
                            // Swaps out a DateTime annotator left from an earlier setup, so
                            // numeric x values are not formatted as dates.
                            if (xAxis.AxisAnnotator is DateTimeAxisAnnotator)
                                xAxis.AxisAnnotator = new LinearAxisAnnotator();
                            if (OperationPointX != null && !String.IsNullOrEmpty(OperationPointX.Name))
                            {
                                xAxis.Title = OperationPointX.Name;
                            }
                            else
                            {
                                xAxis.Title = "X axis";
                            }
                            xAxis.DataType = PlotAxisDataType.Linear;
                        }

                        xAxis.DataLabelFormatString = base.XFormat;

                        UpdateAxisElementVisibilities(xAxis, false);
                        xAxis.ZoomRange.ValueChanged += ZoomRange_ValueChanged;

                        var yAxis = base.graph.Axes.GetAxis(PlotAxisID.AxisLeft);
                        yAxis.DataType = PlotAxisDataType.Linear;
                        yAxis.Title = seriesConfiguration.Axis.AxisLabel;
                        // The left axis range comes from the axis configuration, not from the
                        // individual series.
                        this.SetYAxisDataRange(yAxis, axis.MinScale, axis.MaxScale);

                        UpdateAxisElementVisibilities(yAxis, false);

                        // In multi-axis mode each series group gets its own child axis, expanded,
                        // with the same range.
                        if (base.ShowMultipleYAxes)
                        {
                            base.graph.AxesStyle = PlotAxesStyle.TridirectionalFourAxis;
                            var myYAxis = yAxis as IMultiGraphAxis;
                            myYAxis.ChildAxisLayout = ChildAxisLayout.Expand;
                            UpdateAxisElementVisibilities(myYAxis, false);
                            this.SetYAxisDataRange(myYAxis, axis.MinScale, axis.MaxScale);
                        }

                        base.graph.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;

                        if (seriesConfiguration.Variable is StaticVariable)
                        {
                            // Static points are added once here, through the thinning AddPoint;
                            // they are not buffered in _chartData.
                            series.AxisGroup = seriesConfiguration.Variable.Name;
                            foreach (var p in (seriesConfiguration.Variable as StaticVariable).Points)
                            {
                                AddPoint(series, p.X, p.Y);
                            }
                        }
                        else if (seriesConfiguration.Variable is DynamicVariable)
                        {
                            var dynamicVar = seriesConfiguration.Variable as DynamicVariable;
                            var _tag = dynamicVar.Tag as IS.Communication.Variable; var key = Guid.Empty;
                            series.AxisGroup = string.IsNullOrEmpty(dynamicVar.GroupName) ? seriesConfiguration.Variable.Name : dynamicVar.GroupName;
                            // Takes the first Guid whose tag ID matches and is not yet linked, so
                            // two series on the same tag claim different Guids in order.
                            foreach (var o in _chartVariables)
                            {
                                if (_tag.ID == o.Value.ID && !_seriesDict.ContainsKey(o.Key))
                                {
                                    key = o.Key;
                                    break;
                                }
                            }
                            if (key != Guid.Empty)
                            {
                                _seriesDict.Add(key, series);
                            }
                        }
                        else if (seriesConfiguration.Variable == null)
                        {
                            // The operation point series is always linked to the fixed
                            // _OperationPointID key.
                            _seriesDict.Add(_OperationPointID, series);
                        }
                        #endregion
                    }
                }

                // Replays buffered samples into the new series; Guids without a linked series are
                // skipped.
                foreach (var item in _seriesDict)
                {
                    if (_chartData.ContainsKey(item.Key))
                    {
                        foreach (var dataItem in _chartData[item.Key])
                        {
                            AddPoint(item.Value, dataItem.Key, dataItem.Value);
                        }
                    }
                }
            }
            finally
            {
                // Runs even when preparation fails, so the counter always returns to its earlier
                // value and the chart is redrawn.
                Interlocked.Decrement(ref _preparingChart);
                base.Refresh();
            }
        }
        /// <summary>
        /// Child Y axes appear only in multi-axis mode. Each new one hides its grid and takes the
        /// range of its series' axis configuration.
        /// </summary>
        protected override void graph_ChildYAxisGenerated(object sender, ChildYAxisEventArgs e)
        {
            var childYAxis = this.graph.Axes.GetAxis(PlotAxisID.AxisLeft) as IMultiGraphAxis;
            if (childYAxis != null)
            {
                UpdateAxisElementVisibilities(e.ChildYAxis, false);
                ApplyChildAxisFormat(childYAxis, e.ChildYAxis);
            }
        }

        /// <summary>
        /// Keeps the plot control the same size as this element before the base reacts to the new
        /// size.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            plotCtrl.Height = ActualHeight;
            plotCtrl.Width = ActualWidth;

            base.OnRenderSizeChanged(sizeInfo);
        }
        /// <summary>
        /// Showing or hiding an axis toggles its sub-axis line and caption, then copies IsEnabled
        /// to every series on the axis. That copy fires the series handler, which toggles each plot
        /// series.
        /// </summary>
        private void axisConfiguration_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            AxisConfiguration axisConfiguration = sender as AxisConfiguration;
            if (axisConfiguration == null)
            {
                return;
            }

            if (e.PropertyName == "IsEnabled")
            {
                if (axisConfiguration.SubAxis != null)
                {
                    if (axisConfiguration.IsEnabled)
                    {
                        axisConfiguration.SubAxis.SetVisualElementColour(PlotAxisVisualElements.AxisVertLine, Drawing2MediaColor(axisConfiguration.AxisColor));
                        axisConfiguration.SubAxis.SetVisualElementVisibility(PlotAxisVisualElements.YAxisCaption, true);
                        axisConfiguration.SubAxis.SetVisualElementVisibility(PlotAxisVisualElements.AxisVertLine, true);
                    }
                    else
                    {
                        axisConfiguration.SubAxis.SetVisualElementVisibility(PlotAxisVisualElements.AxisVertLine, false);
                        axisConfiguration.SubAxis.SetVisualElementVisibility(PlotAxisVisualElements.YAxisCaption, false);
                    }
                }

                foreach (var axis in axisConfiguration.Series)
                {
                    axis.IsEnabled = axisConfiguration.IsEnabled;
                }

                this.plotCtrl.Refresh();

            }
        }

        /// <summary>
        /// Keeps plot series in step with edits to their configuration. Any exception is swallowed,
        /// so a failed update leaves the plot as it was.
        /// </summary>
        private void seriesConfiguration_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                SeriesConfiguration seriesConfiguration = sender as SeriesConfiguration;
                if (seriesConfiguration == null)
                {
                    return;
                }

                if (e.PropertyName == "IsEnabled")
                {
                    if (seriesConfiguration.Series != null)
                    {
                        (seriesConfiguration.Series as IDataSeries).Visible = seriesConfiguration.IsEnabled;
                    }
                }
                else if (e.PropertyName == "MinScale")
                {
                    AxisConfiguration axis = _AxisConfiguration.GetAxisBySeries(seriesConfiguration);
                    if (axis != null)
                    {
                        // The axis minimum is the lowest MinScale of its series. For example,
                        // series with 0..10 and -5..8 give -5 here, and the maximum case below
                        // gives 10.
                        axis.MinScale = axis.Series.Min(a => a.MinScale);
                        ReSetYDataRange(seriesConfiguration.Series as IDataSeries, axis.MinScale, axis.MaxScale);
                    }
                }
                else if (e.PropertyName == "MaxScale")
                {
                    var axis = _AxisConfiguration.GetAxisBySeries(seriesConfiguration);
                    if (axis != null)
                    {
                        axis.MaxScale = axis.Series.Max(a => a.MaxScale);
                        ReSetYDataRange(seriesConfiguration.Series as IDataSeries, axis.MinScale, axis.MaxScale);
                    }
                }
                else if (e.PropertyName == "Axis")
                {
                    // GetAxisBySeries is called before the lists change, so it returns the axis
                    // the series is leaving, which then drops the series. The series is then added
                    // to its newly assigned Axis.
                    var axis = _AxisConfiguration.GetAxisBySeries(seriesConfiguration);
                    if (axis != null)
                    {
                        axis.Series.Remove(seriesConfiguration);
                    }
                    seriesConfiguration.Axis.Series.Add(seriesConfiguration);

                    var newAxis = _AxisConfiguration.GetAxisBySeries(seriesConfiguration);
                    var setAxisGroup = false;
                    // If another series already sits on the new axis, this series copies that
                    // series' AxisGroup so both draw against the same Y sub-axis.
                    foreach (var _s in _SeriesConfiguration)
                    {
                        if (_s.Axis.ID == newAxis.ID && _s.Series != seriesConfiguration.Series)
                        {
                            (seriesConfiguration.Series as IDataSeries).AxisGroup = (_s.Series as IDataSeries).AxisGroup;
                            setAxisGroup = true;
                            break;
                        }
                    }

                    // With no partner on the axis, a dynamic series groups by its axis label, or
                    // by its variable name when the label is empty. Any other series groups by its
                    // variable name.
                    if (setAxisGroup == false)
                    {
                        if (seriesConfiguration.Variable is DynamicVariable)
                        {
                            var axisName = string.Empty;
                            if (seriesConfiguration.Axis != null)
                            {
                                axisName = seriesConfiguration.Axis.AxisLabel;
                            }

                            if (string.IsNullOrEmpty(axisName))
                            {
                                (seriesConfiguration.Series as IDataSeries).AxisGroup = seriesConfiguration.Variable == null ? string.Empty : seriesConfiguration.Variable.Name;
                            }
                            else
                            {
                                (seriesConfiguration.Series as IDataSeries).AxisGroup = axisName;
                            }
                        }
                        else
                        {
                            (seriesConfiguration.Series as IDataSeries).AxisGroup = seriesConfiguration.Variable.Name;
                        }
                    }
                }

                plotCtrl.Refresh();
            }
            catch (Exception)
            {
            }
        }

        private void ZoomRange_ValueChanged(object sender, EventArgs e)
        {
        }


        #endregion

        #region Private Methods 

        /// <summary>
        /// This chart owns the communication object and the curve and disposes both. Clearing the
        /// dictionaries makes a dispatcher callback that is still pending exit early.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (_Communication != null)
            {
                _Communication.Dispose();
                _Communication = null;
            }

            if (_curve != null)
            {
                _curve.Dispose();
                _curve = null;
            }

            _variables = null;
            _chartVariables = null;
            _chartData = null;
            _seriesDict = null;
        }

        /// <summary>
        /// 重设Y轴的最大最小值
        /// </summary>
        /// <param name="series"></param>
        private void ReSetYDataRange(IDataSeries series, double minScale, double maxScale)
        {
            if (base.ShowMultipleYAxes)
            {
                if (_Communication is CommunicationHysys)
                {
                    if ((_Communication as CommunicationHysys).IsIntegratorRunning)
                    {
                        return;
                    }
                }
                else if (_Communication is CommunicationHysys)
                {
                    if ((_Communication as CommunicationHysys).IsIntegratorRunning)
                    {
                        return;
                    }
                }
                else if (_Communication is CommunicationAPDynamics)
                {
                    if ((_Communication as CommunicationAPDynamics).IsIntegratorRunning)
                    {
                        return;
                    }
                }

                var yAxis = base.graph.Axes.GetAxis(PlotAxisID.AxisLeft) as IMultiGraphAxis;

                foreach (var s in base.graph.DataSeriesCollection)
                {
                    if (series == s)
                    {
                        var zoomAxis = yAxis.GetAxis(s);
                        if (zoomAxis == null)
                        {
                            // When the series has no sub-axis yet, Stretch is called and the
                            // lookup is tried again; if it is still missing, nothing is set.
                            yAxis.Stretch(double.NaN, s);
                            zoomAxis = yAxis.GetAxis(s);
                        }

                        if (zoomAxis != null)
                        {
                            SetYAxisDataRange(zoomAxis, minScale, maxScale);
                            base.graph.ZoomReset();
                        }
                    }
                }
            }
            else
            {
                var yAxis = base.graph.Axes.GetAxis(PlotAxisID.AxisLeft);
                SetYAxisDataRange(yAxis, minScale, maxScale);
            }
        }

        /// <summary>
        /// A 0..1 range is treated as the default and is skipped when the axis already shows
        /// exactly 0..1, so the zoom is not reset again.
        /// </summary>
        private void SetXAxisRange(double left, double right)
        {
            var xAxis = this.graph.Axes.GetAxis(PlotAxisID.AxisBottom);

            if (left == 0 && right == 1)
            {
                //Compare with default values, that are 0 & 1
                if (xAxis.ZoomRange.Maximum.Value == right &&
                     xAxis.ZoomRange.Minimum.Value == left)
                {
                    // no update is required, since its already set to default value
                    return;
                }
            }

            // The zoom is reset before the new range is assigned.
            xAxis.ZoomReset();

            xAxis.ZoomRange = new ValueRange
            {
                Minimum = new RRangeValue() { Value = left },
                Maximum = new RRangeValue() { Value = right }
            };

            this.plotCtrl.Refresh();
        }

        /// <summary>
        /// 轴格式化应用
        /// </summary>
        /// <param name="yAxis"></param>
        /// <param name="childAxis"></param>
        private void ApplyChildAxisFormat(IMultiGraphAxis yAxis, IGraphAxis childAxis)
        {
            //Check if the Y axis contains this child (sub) axis
            var series = base.graph.DataSeriesCollection.FirstOrDefault(x => yAxis.GetAxis(x) == childAxis);
            if (series == null)
            {
                return;
            }

            if (childAxis.AxisAnnotator == null)
            {
                childAxis.AxisAnnotator = new LinearAxisAnnotator();
            }

            SeriesConfiguration seriesConfig = _SeriesConfiguration.Where(a => a.Name.Equals(series.Label, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            if (seriesConfig == null)
            {
                return;
            }

            AxisConfiguration axis = _AxisConfiguration.GetAxisBySeries(seriesConfig);
            if (axis == null)
            {
                return;
            }

            SetYAxisDataRange(childAxis, axis.MinScale, axis.MaxScale);
        }

        /// <summary>
        /// Entry point for non-map curves; map curves return here because they are sampled through
        /// Reader instead.
        /// </summary>
        public void ToDoReader()
        {
            if (_curve is MapCurve)
            {
                return;
            }

            AddPointsAndRefresh();
        }

        /// <summary>
        /// Base reader callback; only map curves continue, which keeps the two entry points from
        /// sampling the same curve twice.
        /// </summary>
        protected override void Reader(JobArguments e)
        {
            if (!(_curve is MapCurve))
            {
                return;
            }

            AddPointsAndRefresh();
        }

        /// <summary>
        /// Takes one sample of every tracked value, trims old trend points, then queues a
        /// dispatcher update that appends the newest sample to each linked series.
        /// </summary>
        private void AddPointsAndRefresh()
        {
            if (_stopThreads)
            {
                return;
            }

            // A pass already in progress makes this call log a debug message and drop the tick
            // instead of waiting for it.
            if (_readerCount != 0)
            {
                Logs.CurrentLog.AddNew(AOTResource.MESSAGE_RUNTIME_CURVES_THREADS_READER_ABORT, LogType.Debug);
                return;
            }

            // No sampling happens while a Hysys or APDynamics integrator is stopped, so a paused
            // simulation adds no flat points.
            if (_Communication is CommunicationHysys && !(_Communication as CommunicationHysys).IsIntegratorRunning)
            {
                return;
            }

            if (_Communication is CommunicationAPDynamics && !(_Communication as CommunicationAPDynamics).IsIntegratorRunning)
            {
                return;
            }

            try
            {
                Interlocked.Increment(ref _readerCount);

                // Every variable in this pass shares one x value: the current time as an OADate,
                // or the simulation time value when one exists.
                var startTime = DateTime.Now.ToOADate();
                if (_Communication.SimulationTimeVariable != null)
                {
                    startTime = Injection.ConvertTo<double>(_Communication.SimulationTimeVariable.Value);
                }

                foreach (var item in _chartData)
                {
                    // The operation point keeps a single sample: it is cleared and refilled with
                    // the current (X, Y) each pass.
                    if (item.Key == _OperationPointID)
                    {
                        item.Value.Clear();

                        if (OperationPointX != null && OperationPointY != null)
                        {
                            item.Value.Add(Injection.ConvertTo<double>(OperationPointX.Value), Injection.ConvertTo<double>(OperationPointY.Value));
                        }
                    }
                    else if (!item.Value.ContainsKey(startTime))
                    {
                        this.RemoveOutRangeData(item.Value);

                        item.Value.Add(startTime, Injection.ConvertTo<double>(_chartVariables[item.Key].Value));
                    }
                }

                RemoveOutRangePoint();

                // Plot stores are touched only on the UI thread at Input priority. The sampling
                // above runs on the caller's thread.
                base.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Delegate)new Action(() =>
                {
                    // _seriesDict is null after Dispose, so a callback that runs after disposal
                    // does nothing.
                    if (_seriesDict == null)
                    {
                        return;
                    }
                    for (int i = 0; i < _seriesDict.Count; i++)
                    {
                        var data = _seriesDict.ElementAt(i);

                        try
                        {
                            if (_chartData.ContainsKey(data.Key))
                            {
                                // LastOrDefault on the sorted dictionary gives the sample with the
                                // largest x, which is normally the one just added.
                                var d = _chartData[data.Key].LastOrDefault();

                                var dataSource = data.Value.DataSource as IPlotDataStore;

                                if (dataSource == null)
                                {
                                    continue;
                                }

                                if (data.Key == _OperationPointID)
                                {
                                    // Clearing the store first means the operation point shows
                                    // only its current position.
                                    dataSource.Clear();
                                }
                                else if (_curve is TrendCurve && xAxisDateTime)
                                {
                                    var dtAxis = base.graph.Axes.GetAxis(PlotAxisID.AxisBottom);

                                    // The time axis caption stays hidden until the series holds at
                                    // least two points.
                                    if (dataSource.Count <= 1)
                                    {
                                        dtAxis.SetVisualElementVisibility(PlotAxisVisualElements.YAxisCaption, false);
                                    }
                                    else if (!dtAxis.GetVisualElementVisibility(PlotAxisVisualElements.YAxisCaption))
                                    {
                                        dtAxis.SetVisualElementVisibility(PlotAxisVisualElements.YAxisCaption, true);
                                    }
                                }

                                // OADate keys are turned into DateTime for a date-time axis;
                                // numeric x values are added as they are.
                                if (xAxisDateTime)
                                {
                                    AddPoint(dataSource, OADate2Date(d.Key), d.Value);
                                }
                                else
                                {
                                    AddPoint(dataSource, d.Key, d.Value);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    try
                    {
                        base.plotCtrl.Refresh();
                    }
                    catch (Exception) { }
                }));
            }
            catch (Exception)
            {
            }
            finally
            {
                // This runs as soon as BeginInvoke has queued the update, not after the UI work
                // finishes.
                Interlocked.Decrement(ref _readerCount);
                base.ClearMemory();
            }
        }

        /// <summary>
        /// Only for date-time trends. At most one point at or before the cut-off is removed from
        /// each series per call. Series whose first point now starts after the earliest remaining
        /// start get a point at that time with the removed Y value, so all series begin at the same
        /// left edge.
        /// </summary>
        private void RemoveOutRangePoint()
        {
            if (!xAxisDateTime)
                return;

            IDictionary<IDataSeries, double> yValues = null;
            IDictionary<IDataSeries, DateTime> tValues = null;
            try
            {
                // The cut-off is the current time shifted by MaxTimeRange minutes.
                DateTime? dtDelLine = DateTime.Now.AddMinutes(base.MaxTimeRange);
                yValues = new Dictionary<IDataSeries, double>();
                tValues = new Dictionary<IDataSeries, DateTime>();

                for (int i = 0; i < _seriesDict.Count; i++)
                {
                    var series = _seriesDict.ElementAt(i).Value;
                    var dataSource = series.DataSource as IPlotDataStore;
                    if (dataSource.Count > 0)
                    {
                        var p = dataSource.Where(dt => ((DateTime)dt.X <= dtDelLine)).FirstOrDefault();

                        dataSource.Remove(p);
                        // A series is recorded only if it still has points and a point was
                        // actually removed; tValues then holds its new first time.
                        if (dataSource.Count != 0 && p != null && p.X != null)
                        {
                            yValues.Add(_seriesDict.ElementAt(i).Value, (double)p.Y);
                            tValues.Add(_seriesDict.ElementAt(i).Value, (DateTime)dataSource[0].X);
                        }
                    }
                }

                if (yValues.Count > 0)
                {
                    DateTime? tMin = tValues.Min(x => x.Value);

                    for (int i = 0; i < _seriesDict.Count; i++)
                    {
                        var series = _seriesDict.ElementAt(i).Value;
                        var dataSource = series.DataSource as IPlotDataStore;
                        // Series that already start at or before the earliest start are left as
                        // they are.
                        if (tMin >= ((DateTime)dataSource[0].X))
                        {
                            continue;
                        }

                        if (yValues.ContainsKey(series))
                        {
                            dataSource.Insert(0, new RDataPoint() { X = tMin, Y = yValues[series] });
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                yValues = null;
                tValues = null;
            }

        }

        /// <summary>
        /// Grid lines are switched on or off together for both the major and the minor grid.
        /// </summary>
        private void UpdateAxisElementVisibilities(IGraphAxis axis, bool showGridLines)
        {
            axis.SetVisualElementVisibility(PlotAxisVisualElements.GridMajor, showGridLines);
            axis.SetVisualElementVisibility(PlotAxisVisualElements.GridMinor, showGridLines);
        }

        /// <summary>
        /// Thins nearly straight runs. With at least two points p0 and p1 already stored, p1 is
        /// dropped when |2*p1 - p0 - Y| &lt;= 0.5. For example p0=1, p1=2, Y=3 gives 0, so p1 goes,
        /// while Y=5 gives 2, so p1 stays. Two equal non-zero values skip the test, so flat
        /// non-zero stretches keep all their points.
        /// </summary>
        private void AddPoint(IPlotDataStore dStore, object X, double Y)
        {
            if (dStore == null)
            {
                return;
            }

            IDataPoint p1 = null, p0 = null;
            int d = dStore.Count - 1;
            if (d >= 1)
            {
                p1 = dStore[d];
                p0 = dStore[d - 1];
                if ((double)p1.Y - (double)p0.Y == 0 && (double)p1.Y != 0)
                {
                    dStore.AddPoint(X, Y);
                }
                else
                {
                    var tmp = Math.Abs(2 * (double)p1.Y - (double)p0.Y - Y);
                    if (tmp >= 0 && tmp <= 0.5)
                    {
                        dStore.RemoveAt(d);
                    }
                    dStore.AddPoint(X, Y);
                }
            }
            else
            {
                dStore.AddPoint(X, Y);
            }

            p1 = null;
            p0 = null;
        }

        /// <summary>
        /// Does nothing when the series is null, and otherwise applies the same thinning to the
        /// series' data store.
        /// </summary>
        private void AddPoint(IDataSeries series, object X, double Y)
        {
            if (series != null)
            {
                var dStore = series.DataSource as IPlotDataStore;
                AddPoint(dStore, X, Y);
            }
        }

        /// <summary>
        /// Maps stored style numbers 0 to 5 to plot line styles; any other value falls back to
        /// Solid.
        /// </summary>
        private AspenTech.Visualisation.Controls.Plot.LineStyle ConvertIntToLineStyle(int style)
        {
            var result = LineStyle.Solid;

            switch (style)
            {
                case 0:
                    result = LineStyle.None;
                    break;
                case 1:
                    result = LineStyle.Dashed;
                    break;
                case 2:
                    result = LineStyle.DashDot;
                    break;
                case 3:
                    result = LineStyle.DashDotDot;
                    break;
                case 4:
                    result = LineStyle.Dot;
                    break;
                case 5:
                    result = LineStyle.Solid;
                    break;
            }

            return result;
        }

        #endregion
    }


}
