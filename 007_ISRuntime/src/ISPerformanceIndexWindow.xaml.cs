/*
 * Shows the performance index for the running session: a read-only grid with one row per index
 * entry, counts of variables by type, the summed index, and a time plot with an optional target
 * marker. The constructor copies the values of the communication's PerformanceIndexManager into
 * Manager, fills the summary once through ComputePerformanceIndex, initializes the plot and sets
 * TargetIndexValue to the default resource text so that no marker is drawn. After SubscribeEvents
 * has been called, each status-text event recomputes the sum on the UI thread and, when the event
 * carries text, adds a point to the plot. The grid columns are built in code, and the threshold
 * columns are unbound and filled per record by Xdg_InitializeRecord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Communication;
using IS.Controls;
using IS.Core;
using Action = System.Action;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;

namespace IS.Runtime
{
    /// <summary>
    /// Interaction logic for ISPerformanceIndexWindow.xaml
    /// </summary>
    public partial class ISPerformanceIndexWindow : GlassWindow
    {
        /// <summary>
        /// When communication is null, only the grid layout and the help id are set: Manager and
        /// the summary properties stay null, and the plot is neither initialized nor given a
        /// target.
        /// </summary>
        public ISPerformanceIndexWindow(CommunicationBase communication)
        {
            // This must run before SetDataGridProperties, because xdg and plot are the elements
            // created by the XAML.
            InitializeComponent();

            // we set the layout data grid properties.
            SetDataGridProperties();

            // Manager is set inside this block, and ToList makes a new list, so entries added to
            // PerformanceIndexManager later never show in this window.
            if (communication != null)
            {
                // the manager is used to list the variable for performance index.
                Manager = communication.PerformanceIndexManager.Values.ToList();

                // we mimic the hysys behavior, compute the performance index with the variables from the last signal update.
                ComputePerformanceIndex();

                // we initialize the chart
                plot.Initialize(AOTResource.MODULE_RUNTIME_PERFORMANCEINDE_WINDOW_LABELS_INDEXCONTRIBUTION);

                // we initialize the target index value so that the scooter is not displayed.
                TargetIndexValue = AOTResource.MODULE_RUNTIME_PERFORMANCEINDE_WINDOW_SUMMARY_TARGETINDEXVALUE_DEFALUT;
            }

            // The help topic id is attached even when no communication is given.
            SetValue(AOTHelpProvider.HelpIdProperty, "27");
        }

        /// <summary>
        /// Defines the property that represent the performance indexes.
        /// </summary>
        public static readonly DependencyProperty ManagerProperty =
        DependencyProperty.Register("Manager", typeof(List<PerformanceIndex>), typeof(ISPerformanceIndexWindow), new UIPropertyMetadata(null));

        /// <summary>
        /// Represent the performance indexes mange by this dialog.
        /// </summary>
        public List<PerformanceIndex> Manager
        {
            // Manager is the grid's data list and the source of every sum. It is null when the
            // window was built without a communication, and UpdateStatusText then does nothing.
            get { return (List<PerformanceIndex>)GetValue(ManagerProperty); }
            set { SetValue(ManagerProperty, value); }
        }


        /// <summary>
        /// Represents the number of variables used to compute the performance index
        /// </summary>
        public static readonly DependencyProperty NumberOfVariablesProperty =
        DependencyProperty.Register("NumberOfVariables", typeof(string), typeof(ISPerformanceIndexWindow), new UIPropertyMetadata(null));

        /// <summary>
        /// Represents the number of variables used to compute the performance index
        /// </summary>
        public string NumberOfVariables
        {
            // The counts are kept as strings for binding: "0" when Manager is empty, otherwise
            // Manager.Count formatted as text.
            get { return (string)GetValue(NumberOfVariablesProperty); }
            set { SetValue(NumberOfVariablesProperty, value); }
        }

        /// <summary>
        /// Defines the property that represent the number of variables with integrated performance type
        /// </summary>
        public static readonly DependencyProperty NumberOfIntegratedVariablesProperty =
        DependencyProperty.Register("NumberOfIntegratedVariables", typeof(string), typeof(ISPerformanceIndexWindow), new UIPropertyMetadata(null));

        /// <summary>
        /// the number of variables with integrated performance type
        /// </summary>
        public string NumberOfIntegratedVariables
        {
            // This counts only entries whose Variable is non-null and of type Integrate.
            get { return (string)GetValue(NumberOfIntegratedVariablesProperty); }
            set { SetValue(NumberOfIntegratedVariablesProperty, value); }
        }

        /// <summary>
        /// Defines the property that represent the number of variables with threshold performance type
        /// </summary>
        public static readonly DependencyProperty NumberOfThresholdVariablesProperty =
        DependencyProperty.Register("NumberOfThresholdVariables", typeof(string), typeof(ISPerformanceIndexWindow), new UIPropertyMetadata(null));

        /// <summary>
        /// the number of variables with threshold performance type
        /// </summary>
        public string NumberOfThresholdVariables
        {
            // The threshold count is the remainder, Manager.Count minus the integrated count, so
            // entries with a null Variable or any other type are counted here.
            get { return (string)GetValue(NumberOfThresholdVariablesProperty); }
            set { SetValue(NumberOfThresholdVariablesProperty, value); }
        }

        /// <summary>
        /// Defines the PerformanceIndexResult dependency property.
        /// </summary>
        public static readonly DependencyProperty PerformanceIndexResultProperty =
        DependencyProperty.Register("PerformanceIndexResult", typeof(string), typeof(ISPerformanceIndexWindow), new UIPropertyMetadata(null));

        /// <summary>
        /// Represent the computed performance index from the manager collection.
        /// </summary>
        public string PerformanceIndexResult
        {
            // The value is "N/A" for a null or empty Manager. Otherwise it is the sum of
            // IndexContribution rounded to two decimals and formatted with the current culture.
            get { return (string)GetValue(PerformanceIndexResultProperty); }
            set { SetValue(PerformanceIndexResultProperty, value); }
        }

        /// <summary>
        /// Defines the TargetIndexValue dependency property.
        /// </summary>
        public static readonly DependencyProperty TargetIndexValueProperty =
        DependencyProperty.Register("TargetIndexValue", typeof(string), typeof(ISPerformanceIndexWindow), new UIPropertyMetadata(OnTargetIndexValueChanged));

        /// <summary>
        /// Represent the target index value from IR
        /// </summary>
        public string TargetIndexValue
        {
            // A target equal to the default resource text means no marker. Any other text is
            // parsed as a double and becomes the marker position on the plot.
            get { return (string)GetValue(TargetIndexValueProperty); }
            set { SetValue(TargetIndexValueProperty, value); }
        }

        /// <summary>
        /// The property system calls this static callback, so it forwards to the instance that owns
        /// the changed value.
        /// </summary>
        private static void OnTargetIndexValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISPerformanceIndexWindow)d).OnTargetIndexValueChange(e);
        }

        private void OnTargetIndexValueChange(DependencyPropertyChangedEventArgs e)
        {
            // Returns early when the old and new text differ only in letter case, for example
            // "n/a" replacing "N/A", so the plot is not touched.
            if ((e.NewValue != null) && (e.OldValue != null) && (e.NewValue.ToString().Equals(e.OldValue.ToString(), StringComparison.InvariantCultureIgnoreCase)))
                return;

            // A null new value changes nothing on the plot, and any marker already shown stays in
            // place.
            if (e.NewValue != null)
            {
                string strTargetIndexValue = e.NewValue.ToString();

                // we update the chart
                if (string.IsNullOrEmpty(strTargetIndexValue))
                {
                    // An empty target is replaced with the default text. This assignment re-enters
                    // the callback, which takes the default-text branch and removes the marker
                    // there too before this call removes it again.
                    TargetIndexValue = AOTResource.MODULE_RUNTIME_PERFORMANCEINDE_WINDOW_SUMMARY_TARGETINDEXVALUE_DEFALUT;
                    plot.RemoveScooter();
                    return;
                }

                // The default text is compared ignoring case, and a match only clears the marker.
                if (strTargetIndexValue.Equals(AOTResource.MODULE_RUNTIME_PERFORMANCEINDE_WINDOW_SUMMARY_TARGETINDEXVALUE_DEFALUT,
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    plot.RemoveScooter();
                    return;
                }

                double targetIndexValue;
                // Parsing uses the current culture. Text that does not parse leaves the marker at
                // its previous position and is still kept as the property value.
                if (double.TryParse(e.NewValue.ToString(), out targetIndexValue))
                {
                    plot.SetScooterPosition(targetIndexValue);
                }
            }
        }

        /// <summary>
        /// [Dependency] makes Unity fill this property when the window is built or built up through
        /// the container. A window created with new leaves it null.
        /// </summary>
        [Dependency]
        public IUnityContainer UnityContainer { get; set; }

        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// The constructor does not call this, so the caller must call it after EventAggregator has
        /// been injected. Without the aggregator no subscription is made and the plot never gets
        /// new points.
        /// </summary>
        public void SubscribeEvents()
        {
            if (EventAggregator == null)
                return;

            // update the status text in case something needs to be done in the host
            EventAggregator.GetEvent<AOTUpdateStatusTextEvent>().Subscribe(UpdateStatusText);
        }

        /// <summary>
        /// The handler may be raised off the UI thread, so the work is queued on the window's
        /// Dispatcher at ApplicationIdle priority and runs only after pending layout and input
        /// work.
        /// </summary>
        public void UpdateStatusText(AOTUpdateStatusTextEventArgs args)
        {
            // update the performance index values
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Manager == null)
                    return;

                // The sum is recomputed from the current IndexContribution values, but the
                // variable counts are not refreshed. For example, contributions 0.456 and 1.2 sum
                // to 1.656, which is shown as 1.66.
                double performanceIndex = Math.Round(Manager.Sum(pi => pi.IndexContribution), 2);
                PerformanceIndexResult = performanceIndex.ToString();

                // if the performance index has been updated we add the new performance index to the plot
                if ((args != null) && (!string.IsNullOrEmpty(args.Text)) && (!string.IsNullOrEmpty(PerformanceIndexResult)))
                {
                    // Each point is stamped with local time. RecordsCount is raised by hand next
                    // to AddPoint and then Refresh redraws, so these three calls are kept
                    // together.
                    plot.DataStore.AddPoint(DateTime.Now, performanceIndex);
                    plot.RecordsCount++;
                    plot.Refresh();
                }
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Initialize the layout that describe the data store for grid.
        /// </summary>
        private void SetDataGridProperties()
        {
            // This runs in the constructor before Manager is assigned, so the layout is ready
            // before any record is created. The settings together make the grid read-only, with
            // header filters and no editing, adding, deleting or clipboard use.
            xdg.ContextMenuVisibility = Visibility.Collapsed;

            //to display the filter in the header, the AllowRecordFiltering property of the fields settings has to true
            xdg.FieldSettings.AllowRecordFiltering = true;

            xdg.FieldSettings.IsAutoEditModeEnabled = false;

            xdg.FieldSettings.AllowEdit = false;

            xdg.FieldSettings.AllowSummaries = false;

            xdg.FieldLayoutSettings.FilterUIType = Infragistics.Windows.DataPresenter.FilterUIType.LabelIcons;

            // With automatic fields turned off, only the fields added from CreateFieldLayout are
            // shown.
            xdg.FieldLayoutSettings.AutoGenerateFields = false;

            xdg.FieldLayoutSettings.HighlightAlternateRecords = true;

            xdg.FieldLayoutSettings.AllowAddNew = false;

            xdg.FieldLayoutSettings.AllowDelete = false;

            xdg.FieldLayoutSettings.RecordSelectorNumberType = Infragistics.Windows.DataPresenter.RecordSelectorNumberType.None;

            xdg.FieldLayoutSettings.AllowClipboardOperations = Infragistics.Windows.DataPresenter.AllowClipboardOperations.None;

            xdg.FieldLayouts.Add(CreateFieldLayout());

            // The unbound threshold cells have no data source, so this handler has to fill them as
            // each record is created.
            xdg.InitializeRecord += Xdg_InitializeRecord;
        }


        /// <summary>
        /// The cells are looked up by the Name values given in CreateFieldLayout, so renaming a
        /// field there requires the same change here.
        /// </summary>
        private void Xdg_InitializeRecord(object sender, Infragistics.Windows.DataPresenter.Events.InitializeRecordEventArgs e)
        {
            // Records that are not DataRecord are skipped, and their cells are never touched.
            if (e.Record is Infragistics.Windows.DataPresenter.DataRecord)
            {
                Infragistics.Windows.DataPresenter.DataRecord dataRecord =
                    e.Record as Infragistics.Windows.DataPresenter.DataRecord;
                PerformanceIndex pi = dataRecord.DataItem as PerformanceIndex;
                if(pi != null && pi.Variable != null)
                { 
                    // For Threshold variables, Min checks the Min box and shows PI_ThresholdMin,
                    // and Max checks the Max box and shows PI_ThresholdMax.
                    if (pi.Variable.PI_Type == PerformanceIndicatorTypes.Threshold)
                    {
                        if (pi.Variable.PI_ThresholdType == ThresholdTypes.Min)
                        {
                            dataRecord.Cells["PI_ThresholdMin"].Value = true;
                            dataRecord.Cells["PI_ThresholdMax"].Value = false;
                            dataRecord.Cells["Threshold"].Value = pi.Variable.PI_ThresholdMin;
                        }
                        else if (pi.Variable.PI_ThresholdType == ThresholdTypes.Max)
                        {
                            dataRecord.Cells["PI_ThresholdMin"].Value = false;
                            dataRecord.Cells["PI_ThresholdMax"].Value = true;
                            dataRecord.Cells["Threshold"].Value = pi.Variable.PI_ThresholdMax;
                        }
                        else
                        {
                            // Any other threshold type clears both boxes but, unlike the other
                            // branches, leaves the Threshold cell unset.
                            dataRecord.Cells["PI_ThresholdMin"].Value = false;
                            dataRecord.Cells["PI_ThresholdMax"].Value = false;
                        }
                    }
                    else
                    {
                        // Variables that are not Threshold type show both boxes unchecked and an
                        // empty threshold.
                        dataRecord.Cells["PI_ThresholdMin"].Value = false;
                        dataRecord.Cells["PI_ThresholdMax"].Value = false;
                        dataRecord.Cells["Threshold"].Value = "";
                    }
                }
                else
                {
                    // A row without a PerformanceIndex item or without a Variable gets the same
                    // empty cells as a non-threshold row.
                    dataRecord.Cells["PI_ThresholdMin"].Value = false;
                    dataRecord.Cells["PI_ThresholdMax"].Value = false;
                    dataRecord.Cells["Threshold"].Value = "";
                }
            }
        }

        /// <summary>
        /// Builds nine fields in display order: name, type, min, max, threshold, weight factor,
        /// value, index contribution and unit. Every field is read-only.
        /// </summary>
        private Infragistics.Windows.DataPresenter.FieldLayout CreateFieldLayout()
        {
            Infragistics.Windows.DataPresenter.FieldLayout pv = new Infragistics.Windows.DataPresenter.FieldLayout();

            Infragistics.Windows.DataPresenter.Field field = new Infragistics.Windows.DataPresenter.Field();

            // variable name
            field.AllowEdit = false;
            // UseAlternateBinding with a nested path reads the name through each
            // PerformanceIndex's Variable instead of from the item itself.
            field.BindingType = Infragistics.Windows.DataPresenter.BindingType.UseAlternateBinding;
            field.Name = "Name";
            field.AlternateBinding = new Binding("Variable.Name");
            field.Width = new Infragistics.Windows.DataPresenter.FieldLength(125);
            field.Label = AOTResource.MODULE_RUNTIME_PERFORMANCEINDE_WINDOW_LABELS_NAME;
            field.Tag = "Variable.Name";

            pv.Fields.Add(field);


            field = new Infragistics.Windows.DataPresenter.Field();
            // pi type
            field.AllowEdit = false;
            field.BindingType = Infragistics.Windows.DataPresenter.BindingType.UseAlternateBinding;
            field.Width = new Infragistics.Windows.DataPresenter.FieldLength(100);
            field.Label = AOTResource.MODULE_RUNTIME_PERFORMANCEINDE_WINDOW_LABELS_PERFORMANCE_TYPE;
            field.Tag = "Variable.PI_Type";
            field.Name = "PI_Type";
            field.AlternateBinding = new Binding("Variable.PI_Type");

            pv.Fields.Add(field);


            // ThresholdMin
            field = new Infragistics.Windows.DataPresenter.CheckBoxField();
            field.AllowEdit = false;
            // An unbound field gets no value from the item, so its cells are set only in
            // Xdg_InitializeRecord.
            field.BindingType = Infragistics.Windows.DataPresenter.BindingType.Unbound;
            field.Width = new Infragistics.Windows.DataPresenter.FieldLength(75);
            field.Label = AOTResource.MODULE_RUNTIME_PERFORMANCEINDE_WINDOW_LABELS_MIN;
            field.Tag = "Variable.PI_ThresholdMin";
            field.Name = "PI_ThresholdMin";

            pv.Fields.Add(field);

            // ThresholdMax
            field = new Infragistics.Windows.DataPresenter.CheckBoxField();
            field.AllowEdit = false;
            field.BindingType = Infragistics.Windows.DataPresenter.BindingType.Unbound;
            field.Width = new Infragistics.Windows.DataPresenter.FieldLength(75);
            field.Label = AOTResource.MODULE_RUNTIME_PERFORMANCEINDE_WINDOW_LABELS_MAX;
            field.Tag = "Variable.PI_ThresholdMax";
            field.Name = "PI_ThresholdMax";

            pv.Fields.Add(field);

            // Threshold
            field = new Infragistics.Windows.DataPresenter.Field();
            field.AllowEdit = false;
            field.BindingType = Infragistics.Windows.DataPresenter.BindingType.Unbound;
            field.Width = new Infragistics.Windows.DataPresenter.FieldLength(75);
            field.Label = AOTResource.MODULE_RUNTIME_PERFORMANCEINDE_WINDOW_LABELS_THRESHOLD;
            field.Tag = "Threshold";
            field.Name = "Threshold";

            pv.Fields.Add(field);


            // weight factor
            field = new Infragistics.Windows.DataPresenter.Field();
            field.AllowEdit = false;
            field.BindingType = Infragistics.Windows.DataPresenter.BindingType.UseAlternateBinding;
            field.Width = new Infragistics.Windows.DataPresenter.FieldLength(100);
            field.Label = AOTResource.MODULE_RUNTIME_PERFORMANCEINDE_WINDOW_LABELS_WEIGHTFACTOR;
            field.Tag = "Variable.PI_WeightFactor";
            field.Name = "PI_WeightFactor";
            field.AlternateBinding = new Binding("Variable.PI_WeightFactor");

            pv.Fields.Add(field);

            // value
            field = new Infragistics.Windows.DataPresenter.Field();
            field.AllowEdit = false;
            field.AllowRecordFiltering = false;
            // F2 shows two decimals, for example 3.14159 as 3.14.
            field.Format = "F2";
            field.BindingType = Infragistics.Windows.DataPresenter.BindingType.UseAlternateBinding;
            field.Width = new Infragistics.Windows.DataPresenter.FieldLength(100);
            field.Label = AOTResource.MODULE_RUNTIME_PERFORMANCEINDE_WINDOW_LABELS_VALUE;
            field.Tag = "Variable.Value";
            field.Name = "Value";
            field.AlternateBinding = new Binding("Variable.Value");

            pv.Fields.Add(field);

            // index contribution
            field = new Infragistics.Windows.DataPresenter.Field();
            // No alternate binding is set here, so the value comes from the item's own
            // IndexContribution member, which matches this field's Name.
            field.AllowEdit = false;
            field.AllowRecordFiltering = false;
            field.Width = new Infragistics.Windows.DataPresenter.FieldLength(100);
            field.Label = AOTResource.MODULE_RUNTIME_PERFORMANCEINDE_WINDOW_LABELS_INDEXCONTRIBUTION;
            field.Tag = "IndexContribution";
            field.Name = "IndexContribution";

            pv.Fields.Add(field);

            // unit
            field = new Infragistics.Windows.DataPresenter.Field();
            field.BindingType = Infragistics.Windows.DataPresenter.BindingType.UseAlternateBinding;
            field.AllowEdit = false;
            field.Width = new Infragistics.Windows.DataPresenter.FieldLength(100);
            field.Label = AOTResource.MODULE_RUNTIME_PERFORMANCEINDE_WINDOW_LABELS_UNIT;
            field.Tag = "Variable.HysysVarUnit";
            field.Name = "HysysVarUnit";
            field.AlternateBinding = new Binding("Variable.HysysVarUnit");
            pv.Fields.Add(field);

            return pv;
        }

        /// <summary>
        /// Adds nothing to the base template handling.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        #region Performance Index
        /// <summary>
        /// Updates the performance index with the actual value.
        /// </summary>
        private void ComputePerformanceIndex()
        {
            // A null or empty Manager gives "N/A" and zero counts, so bindings never show a stale
            // or null value after construction.
            if (Manager == null || Manager.Count == 0)
            {
                PerformanceIndexResult = "N/A";
                NumberOfVariables = "0";
                NumberOfIntegratedVariables = "0";
                NumberOfThresholdVariables = "0";
                
                return;
            }

            // the number of variables
            NumberOfVariables = Manager.Count.ToString();

            // Example: five entries with two Integrate variables give "5" variables, "2"
            // integrated and "3" threshold.
            int iNumberOfIntegratedVariables = Manager.Where(p => p.Variable != null && p.Variable.PI_Type == PerformanceIndicatorTypes.Integrate).Count();
            NumberOfIntegratedVariables = iNumberOfIntegratedVariables.ToString();
            NumberOfThresholdVariables = (Manager.Count - iNumberOfIntegratedVariables).ToString();

            // the performance index value
            double performanceIndex = Math.Round(Manager.Sum(pi => pi.IndexContribution), 2);
            PerformanceIndexResult = performanceIndex.ToString();
        }
        #endregion

        /// <summary>
        /// The plot gets the width left over beside a fixed 820-unit area, and is resized only when
        /// at least 135 units are left. For example, a width of 1000 gives 180, while a width of
        /// 900 leaves the plot at its previous width.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if ((this.ActualWidth - 820) >= 135)
            {
                this.plot.Width = this.ActualWidth - 820;
            }
        }
    }
}
