using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.Visualisation.Controls.Plot;
using IS.Core;
using IS.Helper;
using Color = System.Drawing.Color;

namespace IS.Controls
{
	/// <summary>
	/// Displays several curves.
	/// </summary>
	public class ISChart : ContentControl
	{
		#region Field(s)
        /// <summary>
        /// Field for <see cref="XFormat" />
        /// </summary>
        internal static readonly DependencyProperty XFormatProperty = DependencyProperty.Register(
            "XFormat",
            typeof(string),
            typeof(ISChart),
            new FrameworkPropertyMetadata("HH:mm:ss", OnXFormatChanged));

        /// <summary>
        /// Field for <see cref="FollowPrice" />
        /// </summary>
        internal static readonly DependencyProperty FollowPriceProperty = DependencyProperty.Register(
            "FollowPrice",
            typeof(bool),
            typeof(ISChart),
            new FrameworkPropertyMetadata(true, OnFollowPriceChanged));

        //  Background worker used to manage threads in order to improve runtime performance
        private Helper.JobPool worker;
        /// <summary>
        /// These are shared with derived readers. _stopThreads is volatile because Reader runs on a
        /// worker thread while Stop and StartThreads are called from the UI thread.
        /// </summary>
        protected int _readerCount = 0;
        protected volatile bool _stopThreads = false;
        protected Core.Curve _Curve;

		protected Color _AxisColour = Color.Black;
		private bool _LoadedFirstTime = false;
		private PlotCtrl _PlotCtrl;

		private Graph _graph;
		private IPlotFrame _frame;
		private bool _showMultipleYAxes = false;

    /// <summary>
    /// Creating the plot lazily also makes it the control's content the first time it is accessed.
    /// </summary>
    protected PlotCtrl plotCtrl
		{
			get
			{
				if (_PlotCtrl == null)
				{
					_PlotCtrl = new PlotCtrl();
					this.Content = _PlotCtrl;
				}
				return _PlotCtrl;
			}
		}

		/// <summary>
		/// Unlike PrepareChart, this lazy path does not subscribe to ChildYAxisGenerated. Whichever
		/// path creates the graph first decides whether derived handlers get that event.
		/// </summary>
		public Graph graph
		{
			get
			{
				if (_graph == null)
				{
					_graph = new Graph();
					_graph.AxesStyle = PlotAxesStyle.KamInv;
					_graph.Title = "";
					_graph.GraphLayout.AutoElementVisibility = false;
				}
				return _graph;
			}
		}

		protected IPlotFrame frame
		{
			get
			{
				if (_frame == null)
				{
					// The frame covers the whole plot area, 0 to 1 in relative units. Its legend
					// sits bottom left here, but middle right when it is created through
					// PrepareChart.
					_frame = plotCtrl.Plot.CreateFrame(new Rect(0, 0, 1, 1), graph.GraphLayout);
					_frame.GraphLayout.BackgroundColour = System.Windows.Media.Brushes.Transparent;
					_frame.GraphLayout.LegendPosition = GraphElementPosition.BtmL;
					_frame.GraphLayout.LegendColour = System.Windows.Media.Colors.White;
					_frame.GraphLayout.LegendPointSize = 8;
					_frame.GraphLayout.LegendFontFamily = new System.Windows.Media.FontFamily("Trebuchet MS");
					_frame.GraphLayout.LegendFontWeight = System.Windows.FontWeights.Bold;
					_frame.GraphLayout.LegendTextDecorations = TextDecorations.Baseline;
					_frame.GraphLayout.TitlePosition = GraphTitlePosition.UpLine;
					_frame.GraphLayout.TitlePointSize = 17;
					_frame.GraphLayout.TitleColour = System.Windows.Media.Colors.Black;
				}
				return _frame;
			}
		}

		/// <summary>
		/// Gets the plot data.
		/// </summary>
		/// <value>
		/// The plot data.
		/// </value>
		public PlotData PlotData { get; private set; }


		/// <summary>
        /// Gets or sets a value indicating whether [show multiple y axes].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show multiple y axes]; otherwise, <c>false</c>.
        /// </value>
		public bool ShowMultipleYAxes
		{
			get { return _showMultipleYAxes; }
			set
			{
				// The axes are only rebuilt when the value really changes.
				if (_showMultipleYAxes != value) 
				{
					_showMultipleYAxes = value;
                    UpdateYAxes(value);
				}
			}

		}

        /// <summary>
        /// Gets or sets the max time range.
        /// </summary>
        /// <value>
        /// The max time range.
        /// </value>
        public double MaxTimeRange {
			// The value is negative and defaults to 6.0 units back from the present.
			get;
			set;
		} = -6.0;

		/// <summary>
		/// The seed is the whole-day part of the OA date, so charts created on the same day produce
		/// the same random colour sequence.
		/// </summary>
		private Random _colorGenerator = new Random((int)DateTime.UtcNow.ToOADate());
		private IList<Color> _defaultColors = new List<Color>() { Color.Blue, Color.Gray, Color.Orange, Color.Green, Color.Black };
		protected IList<Color> _colors = new List<Color>();
		#endregion

		#region Constructor(s)
		/// <summary>
		/// Default Constructor
		/// </summary>
		public ISChart()
		{
			this.HorizontalAlignment = HorizontalAlignment.Stretch;
			this.VerticalAlignment = VerticalAlignment.Stretch;
			this.VerticalContentAlignment = VerticalAlignment.Stretch;
			this.HorizontalContentAlignment = HorizontalAlignment.Stretch;

			//  Size changed event to assist with resizing of the canvas and curves
			this.SizeChanged += ISChart_SizeChanged;
		}

		private void ISChart_SizeChanged(object sender, SizeChangedEventArgs e)
		{
        }
		
		/// <summary>
		/// Handles the SizeChanged event of the this control.
		/// </summary>
		/// <param name="sizeInfo">The <see cref="SizeChangedInfo"/> instance containing the event data.</param>
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
		}
		#endregion
		
		#region Properties
		/// <summary>
		/// Gets/Sets <see cref="XFormat" />
		/// </summary>
		public string XFormat
		{
			get { return (string)GetValue(XFormatProperty); }
			set { SetValue(XFormatProperty, value); }
		}

		private static void OnXFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ISChart)d).OnXFormatChange(e);
		}

		internal void OnXFormatChange(DependencyPropertyChangedEventArgs e)
		{
            // Before Init the axis does not exist yet. PrepareChart applies XFormat when it builds
            // the axis.
            if (_LoadedFirstTime)
            {
                _graph.Axes.GetAxis(PlotAxisID.XAxis).DataLabelFormatString = XFormat;
                plotCtrl.Refresh();
            }
        }

		/// <summary>
		/// Gets/Sets <see cref="FollowPrice" />
		/// </summary>
		public bool FollowPrice
		{
			get { return (bool)GetValue(FollowPriceProperty); }
			set { SetValue(FollowPriceProperty, value); }
		}

		private static void OnFollowPriceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ISChart)d).OnFollowPriceChange(e);
		}

		internal void OnFollowPriceChange(DependencyPropertyChangedEventArgs e)
        {
          
        }
		#endregion

		#region Privates & Internals
		
		/// <summary>
		/// initialise the control with a curve
		/// </summary>
        public virtual void Init(Core.Curve curve, bool isMapCurve)
		{
			// Order matters: the chart must be prepared before the worker starts, because Reader
			// plots into it. The flag is set last, so format changes are applied only once the
			// axes exist.
			_Curve = curve;

			//  Prepare the chart
			PrepareChart();

			//  Initialise the background workers object
			if (isMapCurve)
			{
				InitWorker(curve.Name);
			}

			//  Set our Loaded first time flag to true
			_LoadedFirstTime = true;
		}

		/// <summary>
		/// Initialises the worker
		/// </summary>
        private void InitWorker( string name)
		{
			//  Initialise our Background workers object - this object is used to manage a pool of threads
			//  () - this improves performance by reducing the overhead of creating new threads
			worker = new Helper.JobPool(String.Format(AOTResource.MESSAGE_RUNTIME_CURVES_THREADS,name), 1);

			//  Start the curve reader thread - this thread basically reads the messages in the curve queue
			//  and raises an event to show new data in the chart
            worker.StartBackgroundJob(String.Format(AOTResource.MESSAGE_RUNTIME_CURVES_THREADS_READER,name), 500, delegate (Helper.JobPool.JobArguments e) {
                // The job is started with a value of 500, and it runs the overridable Reader. The
                // base Reader throws, so only derived charts can pass true for isMapCurve.
                Reader(e);
            });
		}

		/// <summary>
		/// Stops thread
		/// </summary>
		protected void StopThreads()
		{
			// This only sets the flag. Any Reader loop has to check _stopThreads itself in order
			// to stop.
			_stopThreads = true;
		}

		/// <summary>
		/// Starts thread
		/// </summary>
		protected void StartThreads()
		{
			_stopThreads = false;
		}

		/// <summary>
		/// Override me!
		/// </summary>
        protected virtual void Reader(Helper.JobPool.JobArguments e)
		{
            throw new System.Exception("Override me!");
		}
		
		/// <summary>
		/// Configure chart display to show sparkline curve on a clean canvas
		/// </summary>
		protected virtual void PrepareChart()
		{
			// The same lazy setup is repeated here so that this path also subscribes to
			// ChildYAxisGenerated. Calling this method again reuses the existing objects.
			if (_PlotCtrl == null)
			{
				_PlotCtrl = new PlotCtrl();
				this.Content = _PlotCtrl;
			}
			//  Initialise our chart and frame layout
			if (_graph == null)
			{
				_graph = new Graph();
				_graph.AxesStyle = PlotAxesStyle.KamInv;
				_graph.Title = "";
				_graph.GraphLayout.AutoElementVisibility = false;
				_graph.ChildYAxisGenerated += this.graph_ChildYAxisGenerated;
			}

			if (_frame == null)
			{
				_frame = plotCtrl.Plot.CreateFrame(new Rect(0, 0, 1, 1), graph.GraphLayout);
				_frame.GraphLayout.BackgroundColour = System.Windows.Media.Brushes.Transparent;
				_frame.GraphLayout.LegendPosition = GraphElementPosition.MidR;
				_frame.GraphLayout.LegendColour = System.Windows.Media.Colors.White;
				_frame.GraphLayout.LegendPointSize = 8;
				_frame.GraphLayout.LegendFontFamily = new System.Windows.Media.FontFamily("Trebuchet MS");
				_frame.GraphLayout.LegendFontWeight = System.Windows.FontWeights.Bold;
				_frame.GraphLayout.LegendTextDecorations = TextDecorations.Baseline;
				_frame.GraphLayout.TitlePosition = GraphTitlePosition.UpLine;
				_frame.GraphLayout.TitlePointSize = 17;
				_frame.GraphLayout.TitleColour = System.Windows.Media.Colors.Black;
			}

			// All curves are cleared on every call, so derived charts add their series after this
			// base call.
			graph.DataSeriesCollection.Clear();

			IGraphAxis XAxis;
			XAxis = graph.Axes.GetAxis(PlotAxisID.XAxis);
			XAxis.Title = "";
			XAxis.SetVisualElementColour(PlotAxisVisualElements.Axis, Drawing2MediaColor(_AxisColour));
			XAxis.LabelFontFamily = new System.Windows.Media.FontFamily("Trebuchet MS");
			XAxis.LabelFontSize = 8.25;
			XAxis.LabelFontWeight = System.Windows.FontWeights.Bold;
			XAxis.SetVisualElementColour(PlotAxisVisualElements.LabelText, Drawing2MediaColor(_AxisColour));
			XAxis.SetVisualElementColour(PlotAxisVisualElements.MajorTickMarks, Drawing2MediaColor(_AxisColour));
			XAxis.SetVisualElementColour(PlotAxisVisualElements.MinorTickMarks, Drawing2MediaColor(_AxisColour));
			XAxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorTickMarks, false);
			XAxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorTickMarks, false);
			XAxis.DataLabelFormatString = XFormat;

			IGraphAxis YAxis;
			YAxis = graph.Axes.GetAxis(PlotAxisID.YAxis);
			YAxis.Title = "";
			YAxis.SetVisualElementColour(PlotAxisVisualElements.Axis, Drawing2MediaColor(_AxisColour));
			YAxis.LabelFontFamily = new System.Windows.Media.FontFamily("Trebuchet MS");
			YAxis.LabelFontSize = 8.25;
			YAxis.LabelFontWeight = System.Windows.FontWeights.Bold;
			YAxis.SetVisualElementColour(PlotAxisVisualElements.LabelText, Drawing2MediaColor(_AxisColour));
			YAxis.SetVisualElementColour(PlotAxisVisualElements.MajorTickMarks, Drawing2MediaColor(_AxisColour));
			YAxis.SetVisualElementColour(PlotAxisVisualElements.MinorTickMarks, Drawing2MediaColor(_AxisColour));
			YAxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorTickMarks, false);
			YAxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorTickMarks, false);
			// Y labels are shown with two decimals, for example 12.3456 appears as 12.35.
			YAxis.DataLabelFormatString = "N2";

	
			// A new PlotData replaces the old one on each preparation.
			this.PlotData = new PlotData(this);

			plotCtrl.TrackMode = MouseTrackMode.SelectZoom;
			// A handler is added on every call, so calling PrepareChart again runs the handler
			// more than once.
			plotCtrl.PreviewMouseRightButtonUp += new System.Windows.Input.MouseButtonEventHandler(plotCtrl_PreviewMouseRightButtonUp);
			plotCtrl.ContextMenuItems = ContextMenuItems.MenuAnnotateAxes | ContextMenuItems.MenuDefaultZoom | ContextMenuItems.MenuShowLegend | ContextMenuItems.MenuShowTitle;
		}

		private void UpdateYAxes(bool showMultiple)
		{
			if(showMultiple)
			{
                graph.AxesStyle = 	PlotAxesStyle.KamExtInv;
                // The cast assumes the Y axis is multi-axis once the style has switched to
                // KamExtInv.
                var yAxis = graph.Axes.GetAxis(PlotAxisID.YAxis) as IMultiGraphAxis;
                yAxis.ChildAxisLayout = ChildAxisLayout.OppositeExpand;
            }
			else
			{
				graph.AxesStyle = PlotAxesStyle.KamInv;
				graph.Axes.GetAxis(PlotAxisID.YAxis).Title = "";
			}
		}

		protected virtual void graph_ChildYAxisGenerated(object sender, ChildYAxisEventArgs e)
		{
		}

		protected virtual void plotCtrl_PreviewMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
            // The event is left unhandled so that the plot's own context menu still opens.
            e.Handled =  false ;
		}

		/// <summary>
		/// generate n colors. If the <paramref name="avoid"/> color is in the list generate more colors until n different colors are present
		/// </summary>
		/// <param name="n">the number of colors</param>
		/// <param name="avoid">the color which must not be returned</param>
		protected IList<Color> GenerateColors(int n, Color? avoid = null)
		{
			var result = new List<Color>();

			for (int i = 0; i < n; i++)
			{
				// The five default colours are used in order for the first curves. A default that
				// matches avoid is replaced by a random colour, as is every curve after the fifth.
				// Example: n=3, avoid Gray gives Blue, a random colour, then Orange.
				if (_defaultColors.Count > i)
				{
					if (!avoid.HasValue || !CompareColor(_defaultColors[i], avoid.Value))
					{
						result.Add(_defaultColors[i]);
						continue;
					}
				}

				// Next(255) returns 0 to 254, so a random colour component is never 255. Random
				// colours may still repeat one another.
				result.Add(System.Drawing.Color.FromArgb(255, (byte)_colorGenerator.Next(255), (byte)_colorGenerator.Next(255), (byte)_colorGenerator.Next(255)));
			}

			return result;
		}

		/// <summary>
		/// Checks if two colors are the same
		/// </summary>
		protected bool CompareColor(Color c1, Color c2)
		{
			bool diffValues = false;

			// Colours are compared only by their values, so named colours and ARGB colours with
			// the same values compare equal.
			if (c1.R != c2.R)
				return false;

			if (c1.R == 255)
				diffValues = true;


			if (c1.G != c2.G)
				return false;

			if (c1.G == 255)
				diffValues = true;

			if (c1.B != c2.B)
				return false;

			if (c1.B == 255)
				diffValues = true;

			// If any channel is 255, alpha 0 and alpha 255 count as equal. For example,
			// White(255,255,255,255) matches (0,255,255,255).
			if (c1.A == c2.A)
				return true;
			else if (diffValues)
			{
				// alpha is either 0 or 255, all other numeric values are in the [0-255] range
				if ((c1.A == 0 && c2.A == 255) || (c1.A == 255 && c2.A == 0))
					return true;
			}

			return false;
		}

		protected System.Windows.Media.Color Drawing2MediaColor(System.Drawing.Color dColor)
		{
			return System.Windows.Media.Color.FromArgb(dColor.A, dColor.R, dColor.G, dColor.B);
		}

		/// <summary>
		/// Converts an OA date in a <see cref="DateTime"/>
		/// </summary>
		protected DateTime OADate2Date(double oadate)
		{
			return DateTime.FromOADate(oadate);
		}

		public virtual void Dispose()
		{
			// After this call the control cannot be used again. The colour lists are null, so
			// GenerateColors would throw.
			_colorGenerator = null;
			_defaultColors.Clear();
			_defaultColors = null;
			_colors.Clear();
			_colors = null;
			StopThreads();

			if (worker != null)
			{
				worker.Dispose();
				worker = null;
			}
	
			_Curve = null;
			_PlotCtrl = null;
            Content = null;
		}

		public void Refresh()
		{
			plotCtrl.Refresh();
		}

		protected virtual void SetYAxisDataRange(IGraphAxis yAxis, double min, double max)
		{
			var annotator = yAxis.AxisAnnotator;
			// A probability axis needs limits inside [0,1). Any value out of range falls back to 0
			// for min or 0.9999999 for max.
			if (annotator != null && string.Equals(annotator.AnnotatorType, "Probability", StringComparison.InvariantCultureIgnoreCase))
			{
				// this is for Probability scale
				if (min < 0 || min >= 1)
				{
					min = 0;
				}
				if (max < 0 || max >= 1)
				{
					max = 0.9999999;
				}
			}
			else
			{
				// 2% headroom is added above the data. For example, the range 0 to 100 becomes 0
				// to 102.
				max = max + (max - min) * 0.02;
			}
			// ClampData is set on every call, whichever axis type is in use.
			yAxis.Scaling = PlotAxisScaling.ClampData;
			yAxis.DataRange.SetAbsolute(min, max, true);
		}

		internal void OnRecordsCountChanged()
		{
		}
		#endregion

        /// <summary>
        /// Clears the memory.
        /// </summary>
        public void ClearMemory()
        {
            //  Force garbage collection - hopefully release any memory held by the control                
            System.GC.Collect();
            // The second collection frees objects whose finalizers ran after the first collection.
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
        }

        public  void RemoveOutRangeData(SortedDictionary<double, double> values)
        {
            try
            {
                // At most one point is removed per call. Only the smallest key is dropped, so a
                // collection holding 60 points needs 10 calls to get back down to 50.
                if (values.Count > 50)
                {
                    // Any exception, including one from a null collection, is swallowed here.
                    values.Remove(values.ElementAt(0).Key);
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
