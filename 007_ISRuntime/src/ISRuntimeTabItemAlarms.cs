/*
 * Shows the runtime alarm list as a filtered data grid with alarm counters below it, and plays
 * looping alarm sounds on a background thread while alarms are active. The constructor stores the
 * owning tab and then builds everything in Init. Init fills in per-alarm column widths and screen
 * names, wraps the shared alarm collection in a CollectionViewSource whose view feeds the grid,
 * and adds a Status filter that hides rows whose status is NoAlarm. OnApplyTemplate attaches cell
 * styles by matching field names, so the names in CreateFieldLayout and OnApplyTemplate must
 * agree. The sound loop runs on a thread-pool thread that owns two MediaPlayers, checks the alarm
 * state once a second, and ends when Dispose clears its flag.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Communication;
using IS.Controls;
using IS.Core;
using IS.Helper;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Linq;
using System.Threading;
using System.IO;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;

namespace IS.Runtime
{
    /// <summary>
    /// Keeps the grid's selection mirrored into AlarmVariable.IsSelected and forwards go-to-screen
    /// requests from the alarm collection to the owning tab.
    /// </summary>
    public class ISRuntimeTabItemAlarms : ISRuntimeTabItemBase
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given property name, and does nothing when there are no
        /// subscribers.
        /// </summary>
        private void OnChange(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Alarm grid built in Init. OnApplyTemplate dereferences it, which works because the
        /// constructor runs Init before any template is applied.
        /// </summary>
        ISXamDataGrid xdg;

        /// <summary>
        /// Defaults to null until Init assigns a new CollectionViewSource. The grid's DataSource is
        /// bound to Source.View on this instance, so assigning a different Source re-points the
        /// grid at the new view.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(CollectionViewSource), typeof(ISRuntimeTabItemAlarms), new UIPropertyMetadata(null));

        public ISRuntimeTabItemAlarms(ISRuntimeTab tab, Project project, IS.Communication.CommunicationBase communication)
            : base(project, communication)
        {
            // Must be set before Init, which reads _Tab.Screens to resolve screen names.
            _Tab = tab;
            this.Init();
        }

        #region Private Properties

        /// <summary>
        /// Owning runtime tab, used for screen-name lookup and for navigation requests raised by
        /// alarms.
        /// </summary>
        private ISRuntimeTab _Tab { get; set; }        

        #endregion

        public CollectionViewSource Source
        {
            get { return (CollectionViewSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private void Init()
        {
            this.Header = AOTResource.MODULE_RUNTIME_ALARMS_TITLE;
            this.IsCloseButtonVisible = false;

            // Copies the configured column widths onto every alarm in the shared collection.
            // CreateFieldLayout reads the same configuration values for the grid's field widths.
            foreach (AlarmVariable alarm in Communication.Alarms)
            {
                alarm.Width_Status = ConfigurationData.CurrentConfiguration.AlarmWidths.Status;
                alarm.Width_Timestamp = ConfigurationData.CurrentConfiguration.AlarmWidths.Timestamp;
                alarm.Width_Screen = ConfigurationData.CurrentConfiguration.AlarmWidths.Screen;
                alarm.Width_Name = ConfigurationData.CurrentConfiguration.AlarmWidths.Name;
                alarm.Width_Area = ConfigurationData.CurrentConfiguration.AlarmWidths.Area;
                alarm.Width_Tag = ConfigurationData.CurrentConfiguration.AlarmWidths.Tag;
                alarm.Width_Type = ConfigurationData.CurrentConfiguration.AlarmWidths.Type;
                alarm.Width_Priority = ConfigurationData.CurrentConfiguration.AlarmWidths.Priority;
                alarm.Width_Condition = ConfigurationData.CurrentConfiguration.AlarmWidths.Condition;
                alarm.Width_Threshold = ConfigurationData.CurrentConfiguration.AlarmWidths.Threshold;
                alarm.Width_Value = ConfigurationData.CurrentConfiguration.AlarmWidths.Value;
                alarm.Width_EngineeringUnits = ConfigurationData.CurrentConfiguration.AlarmWidths.EngineeringUnits;
                alarm.Width_Description = ConfigurationData.CurrentConfiguration.AlarmWidths.Description;

                // An alarm with a screen ID gets that screen's name for the ScreenDisplay column.
                // When no screen in the tab matches the ID, ScreenDisplay keeps whatever value it
                // already had.
                if (alarm.Screen.HasValue)
                {
                    var screen = _Tab.Screens.FirstOrDefault(s => s.ID == alarm.Screen);
                    if (screen != null)
                    {
                        alarm.ScreenDisplay = screen.ScreenName;
                    }
                }
            }

            // The view of this CollectionViewSource, not the collection itself, becomes the grid's
            // data source through the binding below.
            Source = new CollectionViewSource();
            Source.Source = Communication.Alarms;

            // Three rows: the grid takes the remaining height (star), then a fixed 2-unit gap,
            // then an auto-height row for the alarm counters.
            Grid grd = new Grid();
            RowDefinition row = new RowDefinition();

            row.Height = new GridLength(1.0, GridUnitType.Star);
            grd.RowDefinitions.Add(row);

            row = new RowDefinition();
            row.Height = new GridLength(2.0);
            grd.RowDefinitions.Add(row);

            row = new RowDefinition();
            row.Height = GridLength.Auto;
            grd.RowDefinitions.Add(row);

            xdg = new ISXamDataGrid();
            xdg.ContextMenuVisibility = Visibility.Collapsed;
            xdg.FieldSettings.CellClickAction = Infragistics.Windows.DataPresenter.CellClickAction.SelectCell;
            xdg.FieldLayoutSettings.RecordSelectorNumberType = Infragistics.Windows.DataPresenter.RecordSelectorNumberType.None;

            // This is the only layout, so FieldLayouts[0] here and in OnApplyTemplate refers to
            // it.
            FieldLayout fl = CreateFieldLayout();
            xdg.FieldLayouts.Add(fl);

            xdg.SetBinding(Infragistics.Windows.DataPresenter.DataPresenterBase.DataSourceProperty, new Binding("Source.View") { Source = this, Mode = BindingMode.OneWay });

            // The starting filter hides alarms whose Status is NoAlarm. Xdg_RecordFilterChanging
            // keeps this in force when a change would leave Status with no conditions.
            RecordFilter filter = new RecordFilter();
            filter.FieldName = "Status";
            filter.Conditions.Add(new Infragistics.Windows.Controls.ComparisonCondition(ComparisonOperator.NotEquals, "NoAlarm"));
            xdg.FieldLayouts[0].RecordFilters.Add(filter);
            xdg.RecordFilterChanging += Xdg_RecordFilterChanging;
            xdg.SelectedItemsChanging += Xdg_SelectedItemsChanging;
            grd.Children.Add(xdg);

            Grid.SetRow(xdg, 0);

            // Counter bar. The star column absorbs the free width, which pushes the four labels to
            // the right edge at columns 2, 4, 6 and 8. Column 1 is a 2-unit spacer, there are
            // 5-unit gaps between each caption and its value, and a 40-unit gap separates the two
            // pairs.
            Grid suggests = new Grid { Margin = new Thickness(5.0) };
            suggests.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
            suggests.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.0) });
            suggests.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) });
            suggests.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.0) });
            suggests.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) });
            suggests.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40.0) });
            suggests.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) });
            suggests.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5.0) });
            suggests.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) });

            // Captions and values alternate: fixed-text captions sit at columns 2 and 6, and bold
            // bound values with descriptive tooltips sit at 4 and 8.
            Label lblNumberOfAlarms = new Label { Content = AOTResource.MODULE_RUNTIME_ALARM_TOTALNUMBEROFALARMS_LABEL };
            suggests.Children.Add(lblNumberOfAlarms);
            Grid.SetColumn(lblNumberOfAlarms, 2);

            lblNumberOfAlarms = new Label { ToolTip = AOTResource.MODULE_RUNTIME_ALARM_TOTALNUMBEROFALARMS_LABEL_DESCRIPTION, FontWeight = FontWeights.Bold };
            // Bound to TotalNumberOfAlarms on the alarm collection, the same count the sound loop
            // uses to decide whether to play.
            lblNumberOfAlarms.SetBinding(Label.ContentProperty, new Binding("TotalNumberOfAlarms") { Source = Communication.Alarms });
            suggests.Children.Add(lblNumberOfAlarms);
            Grid.SetColumn(lblNumberOfAlarms, 4);

            lblNumberOfAlarms = new Label { Content = AOTResource.MODULE_RUNTIME_ALARM_ALARMSNOTACKNOWLEDGED_LABEL };
            suggests.Children.Add(lblNumberOfAlarms);
            Grid.SetColumn(lblNumberOfAlarms, 6);

            lblNumberOfAlarms = new Label { ToolTip = AOTResource.MODULE_RUNTIME_ALARM_ALARMSNOTACKNOWLEDGED_LABEL_DESCRIPTION, FontWeight = FontWeights.Bold };
            // Bound to NumberOfAlarmsNotAcknowledged on the same collection.
            lblNumberOfAlarms.SetBinding(Label.ContentProperty, new Binding("NumberOfAlarmsNotAcknowledged") { Source = Communication.Alarms });
            suggests.Children.Add(lblNumberOfAlarms);
            Grid.SetColumn(lblNumberOfAlarms, 8);

            grd.Children.Add(suggests);
            Grid.SetRow(suggests, 2);

            this.Content = grd;

            // Starts the sound loop on a thread-pool thread. It keeps running until Dispose sets
            // _continueMakingNoise to false.
            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(makeNoise));
            // Navigation requests raised by the alarm collection are forwarded to the owning tab.
            Communication.Alarms.GoToScreenHandler += new GoToScreenEventDelegate(Alarms_GoToScreenHandler);
        }

        /// <summary>
        /// Mirrors the grid selection into AlarmVariable.IsSelected. The event fires before the
        /// selection changes, so the records still marked selected are the old selection: their
        /// alarms are cleared first, then every alarm in the new selection is set. Records that
        /// aren't DataRecords, or whose item isn't an AlarmVariable, are skipped. For example, with
        /// rows A and B selected, clicking C sets A and B to false and C to true.
        /// </summary>
        private void Xdg_SelectedItemsChanging(object sender, SelectedItemsChangingEventArgs e)
        {
            // Only the grid's top-level Records collection is scanned for the old selection.
            foreach (Record r in xdg.Records.Where(a => a.IsSelected))
            {
                var alarm = r is DataRecord ? ((DataRecord)r).DataItem as AlarmVariable : null;
                if (alarm != null)
                    alarm.IsSelected = false;
            }

            // If the new selection or its record list is null, every alarm stays deselected after
            // the loop above.
            if (e.NewSelection != null && e.NewSelection.Records != null)
            {
                for (int i = 0; i < e.NewSelection.Records.Count; i++)
                {
                    var alarm = e.NewSelection.Records[i] is DataRecord ? ((DataRecord)e.NewSelection.Records[i]).DataItem as AlarmVariable : null;
                    if (alarm != null)
                        alarm.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Keeps the Status filter from being cleared. When the new filter for Status (matched
        /// case-insensitively) has no conditions, the NoAlarm condition is added to it and the
        /// change is cancelled, so the existing filter stays in effect. Filters on other fields
        /// pass through unchanged.
        /// </summary>
        void Xdg_RecordFilterChanging(object sender, RecordFilterChangingEventArgs e)
        {
            var rcf = e.NewRecordFilter;
            if (rcf.FieldName.Equals("Status", StringComparison.InvariantCultureIgnoreCase))
            {
                if (rcf.Conditions.Count == 0)
                {
                    rcf.Conditions.Add(new Infragistics.Windows.Controls.ComparisonCondition(ComparisonOperator.NotEquals, "NoAlarm"));
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Builds the grid's columns in display order. Each field's Name is both the data item
        /// property it shows and the key OnApplyTemplate matches when assigning styles. Widths come
        /// from the same configuration block that Init copies onto each alarm. Only Name, Area and
        /// Type leave AllowRecordFiltering unset rather than false.
        /// </summary>
        private FieldLayout CreateFieldLayout()
        {
            FieldLayout fl = new FieldLayout();
            CheckBoxField fld;

            // Status is shown through a CheckBoxField and its width can't be changed by the user.
            fld = new CheckBoxField();
            fld.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Status);
            fld.Name = "Status";
            fld.Label = AOTResource.MODULE_RUNTIME_ALARMS_LABELS_STATUS;
            fld.AllowRecordFiltering = false;
            fld.AllowResize = false;
            fl.Fields.Add(fld);

            Field fld2;

            fld2 = new Field();
            fld2.Name = "Timestamp";
            fld2.AllowRecordFiltering = false;
            fld2.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Timestamp);
            fld2.Label = AOTResource.MODULE_RUNTIME_ALARMS_LABELS_TIMESTAMP;
            fld2.Tag = "Timestamp";
            fld2.AllowEdit = false;
            fl.Fields.Add(fld2);

            fld2 = new Field();
            fld2.Name = "ScreenDisplay";
            fld2.AllowRecordFiltering = false;
            fld2.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Screen);
            fld2.Label = AOTResource.MODULE_RUNTIME_ALARMS_LABELS_SCREEN;
            fld2.Tag = "ScreenDisplay";
            fl.Fields.Add(fld2);

            fld2 = new Field();
            fld2.Name = "Name";
            fld2.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Name);
            fld2.Label = AOTResource.MODULE_RUNTIME_ALARMS_LABELS_NAME;
            fld2.Tag = "Name";
            fld2.AllowEdit = false;
            fl.Fields.Add(fld2);

            fld2 = new Field();
            fld2.AllowRecordFiltering = false;
            fld2.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Description);
            fld2.Label = AOTResource.MODULE_RUNTIME_ALARMS_LABELS_DESCRIPTION;
            fld2.Tag = "Description";
            fld2.Name = "Description";
            fld2.AllowEdit = false;
            fl.Fields.Add(fld2);

            fld2 = new Field();
            fld2.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Area);
            fld2.Label = AOTResource.MODULE_RUNTIME_ALARMS_LABELS_AREA;
            fld2.Tag = "Area";
            fld2.Name = "Area";
            fld2.AllowEdit = false;
            fl.Fields.Add(fld2);

            fld2 = new Field();
            // Tag is declared unbound, so the grid doesn't fill it from a data item property by
            // name. Its cell gets the AlarmTagNameStyle presenter in OnApplyTemplate.
            fld2.BindingType = Infragistics.Windows.DataPresenter.BindingType.Unbound;
            fld2.AllowRecordFiltering = false;
            fld2.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Tag);
            fld2.Label = AOTResource.MODULE_RUNTIME_ALARMS_LABELS_TAG;
            fld2.Tag = "Tag";
            fld2.AllowEdit = false;
            fld2.Name = "Tag";
            fl.Fields.Add(fld2);

            fld2 = new Field();
            fld2.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Type);
            fld2.Label = AOTResource.MODULE_RUNTIME_ALARMS_LABELS_TYPE;
            fld2.Tag = "Type";
            fld2.Name = "Type";
            fld2.AllowEdit = false;
            fl.Fields.Add(fld2);

            fld2 = new Field();
            fld2.AllowRecordFiltering = false;
            fld2.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Priority);
            fld2.Label = AOTResource.MODULE_RUNTIME_ALARMS_LABELS_PRIORITY;
            fld2.Tag = "Priority";
            fld2.Name = "Priority";
            fld2.AllowEdit = false;
            fl.Fields.Add(fld2);

            fld2 = new Field();
            fld2.AllowRecordFiltering = false;
            fld2.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Condition);
            fld2.Label = AOTResource.MODULE_RUNTIME_ALARMS_LABELS_CONDITION;
            fld2.Tag = "Condition";
            fld2.Name = "Condition";
            fld2.AllowEdit = false;
            fl.Fields.Add(fld2);

            fld2 = new Field();
            fld2.AllowRecordFiltering = false;
            fld2.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Threshold);
            fld2.Label = AOTResource.MODULE_RUNTIME_ALARMS_LABELS_THRESHOLD;
            fld2.Tag = "Threshold";
            fld2.Name = "Threshold";
            fld2.AllowEdit = false;
            fl.Fields.Add(fld2);

            fld2 = new Field();
            // Unbound like Tag. The column is named DisplayValue, and OnApplyTemplate gives it
            // AlarmValueStyle.
            fld2.BindingType = Infragistics.Windows.DataPresenter.BindingType.Unbound;
            fld2.AllowRecordFiltering = false;
            fld2.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.Value);
            fld2.Label = AOTResource.MODULE_RUNTIME_ALARMS_LABELS_VALUE;
            fld2.Tag = "DisplayValue";
            fld2.Name = "DisplayValue";
            fld2.AllowEdit = false;
            fl.Fields.Add(fld2);

            fld2 = new Field();
            fld2.AllowRecordFiltering = false;
            fld2.Width = new FieldLength(ConfigurationData.CurrentConfiguration.AlarmWidths.EngineeringUnits);
            fld2.Label = AOTResource.MODULE_RUNTIME_ALARMS_LABELS_ENGINEERINGUNITS;
            fld2.Tag = "EngineeringUnits";
            fld2.Name = "EngineeringUnits";
            fld2.AllowEdit = false;
            fl.Fields.Add(fld2);

            return fl;
        }

        /// <summary>
        /// Assigns a cell presenter style to each field by its name. FindResource searches from
        /// this element upward, so every key must be reachable from here; a missing key throws
        /// rather than returning null. A field whose name isn't listed keeps the default presenter.
        /// The guard skips all of this when the grid has no layouts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (this.xdg.FieldLayouts != null && this.xdg.FieldLayouts.Count > 0 && this.xdg.FieldLayouts[0] != null)
            {
                foreach (Field fld in this.xdg.FieldLayouts[0].Fields)
                {
                    if (fld.Name == "Status")
                    {
                        fld.CellValuePresenterStyle = (Style)this.FindResource("chkAlarmStatusStyle");
                    }
                    else if (fld.Name == "ScreenDisplay")
                    {
                        fld.CellValuePresenterStyle = (Style)this.FindResource("btnAlarmScreenStyle");
                    }
                    else if (fld.Name == "Tag")
                    {
                        fld.CellValuePresenterStyle = (Style)this.FindResource("AlarmTagNameStyle");
                    }
                    else if (fld.Name == "DisplayValue")
                    {
                        fld.CellValuePresenterStyle = (Style)this.FindResource("AlarmValueStyle");
                    }
                    else if (fld.Name == "Name")
                    {
                        fld.CellValuePresenterStyle = (Style)this.FindResource("AlarmNameStyle");
                    }
                    else if (fld.Name == "Description")
                    {
                        fld.CellValuePresenterStyle = (Style)this.FindResource("AlarmDescriptionStyle");
                    }
                    else if (fld.Name == "Area")
                    {
                        fld.CellValuePresenterStyle = (Style)this.FindResource("AlarmAreaStyle");
                    }
                    else if (fld.Name == "Type")
                    {
                        fld.CellValuePresenterStyle = (Style)this.FindResource("AlarmTypeStyle");
                    }
                    else if (fld.Name == "Priority")
                    {
                        fld.CellValuePresenterStyle = (Style)this.FindResource("AlarmPriorityStyle");
                    }
                    else if (fld.Name == "Condition")
                    {
                        fld.CellValuePresenterStyle = (Style)this.FindResource("AlarmConditionStyle");
                    }
                    else if (fld.Name == "Threshold")
                    {
                        fld.CellValuePresenterStyle = (Style)this.FindResource("AlarmThresholdStyle");
                    }
                    else if (fld.Name == "EngineeringUnits")
                    {
                        fld.CellValuePresenterStyle = (Style)this.FindResource("AlarmEngineeringUnitsStyle");
                    }
                    else if (fld.Name == "Timestamp")
                    {
                        fld.CellValuePresenterStyle = (Style)this.FindResource("AlarmTimestampStyle");
                    }
                }
            }

            // The base template handling runs after the styles are assigned.
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Navigates the owning tab to the screen carried by the event.
        /// </summary>
        private void Alarms_GoToScreenHandler(GoToScreenEventArgs args)
        {
            _Tab.GoToScreen(args.Screen);
        }

        #region Noise

        /// <summary>
        /// Record which sound this code last started. play uses them to avoid restarting a sound
        /// that is already on, and stop uses them so the off messages are logged only on a change.
        /// They are read and written from the sound thread's loop and from the players' MediaEnded
        /// handlers.
        /// </summary>
        private bool _isMakingNoiseCritical = false;
        private bool _isMakingNoiseWarning = false;

        /// <summary>
        /// Created on the sound thread in makeNoise, then closed and set to null in its finally
        /// block.
        /// </summary>
        private MediaPlayer _playerCritical;
        private MediaPlayer _playerWarning;

        /// <summary>
        /// Cleared by Dispose. The loop sees the change at its next one-second check.
        /// </summary>
        private bool _continueMakingNoise = true;

        /// <summary>
        /// Runs on the thread-pool thread started by Init. Both sound files must exist; if either
        /// is missing it logs an error and returns without any sound. Otherwise it opens both
        /// players and, once a second, stops the sound when it is disabled, plays when
        /// TotalNumberOfAlarms is above zero, and stops otherwise. An exception is written out and
        /// ends the loop. On every exit the finally block closes whichever players exist.
        /// </summary>
        private void makeNoise(object status)
        {
            try
            {
                // Each sound lives in its own subfolder, critical or warning, under the project's
                // temporary alarms folder, and its file name comes from the project globals.
                string soundFileCritical = Path.Combine(Path.Combine(_Project.TempFolderAlarmsPath, "critical"), _Project.Globals.AlarmSoundFileCritical);
                string soundFileWarning = Path.Combine(Path.Combine(_Project.TempFolderAlarmsPath, "warning"), _Project.Globals.AlarmSoundFileWarning);

                if (!File.Exists(soundFileCritical))
                {
                    Logs.CurrentLog.AddNew("Couldn't find critical alarm sound.", LogType.ERROR);
                    return;
                }

                if (!File.Exists(soundFileWarning))
                {
                    Logs.CurrentLog.AddNew("Couldn't find warning alarm sound.", LogType.ERROR);
                    return;
                }

                Uri pathUri = new Uri(soundFileCritical);

                // A MediaPlayer belongs to the thread that creates it, so its MediaEnded events
                // arrive through this thread's dispatcher, which pumpFor keeps running.
                _playerCritical = new MediaPlayer();
                _playerCritical.MediaEnded += new EventHandler(playerCritical_MediaEnded);
                _playerCritical.Open(pathUri);

                pathUri = new Uri(soundFileWarning);

                _playerWarning = new MediaPlayer();
                _playerWarning.MediaEnded += new EventHandler(playerWarning_MediaEnded);
                _playerWarning.Open(pathUri);

                while (_continueMakingNoise)
                {
                    // Waits one second while pumping this thread's dispatcher, so MediaEnded
                    // handlers can run between checks.
                    pumpFor(TimeSpan.FromSeconds(1));

                    // DisableAlarmSound is rechecked on every pass, so changing it takes effect
                    // within about a second.
                    if (_Project.Globals.DisableAlarmSound)
                    {
                        stop();
                    }
                    else if (_Communication.Alarms.TotalNumberOfAlarms > 0)
                    {
                        play();
                    }
                    else
                    {
                        stop();
                    }
                }

                // Silences anything still playing before the finally block closes the players.
                stop();

                return;
            }
            catch (System.Exception ex)
            {
                Injection.WriteLine(ex);
            }
            finally
            {
                if (_playerCritical != null)
                {
                    _playerCritical.Close();
                    _playerCritical = null;
                }

                if (_playerWarning != null)
                {
                    _playerWarning.Close();
                    _playerWarning = null;
                }
            }
        }

        /// <summary>
        /// Chooses between the two sounds, with critical taking priority. Trace: with HasCritical
        /// true and nothing playing, critical starts from 0 and the start is logged; on the next
        /// tick the first check returns early, so it isn't restarted. If critical then clears but
        /// HasWarning is true, critical is stopped and warning starts once. If alarms exist but
        /// neither flag is set, nothing changes.
        /// </summary>
        private void play()
        {
            // Critical is already sounding and is still needed, so leave it looping.
            if (_isMakingNoiseCritical && _Communication.Alarms.HasCritical)
            {
                return;
            }

            if (_Communication.Alarms.HasCritical && _playerCritical != null)
            {
                if (_isMakingNoiseWarning)
                {
                    stopWarning();
                }

                playCritical();

                Logs.CurrentLog.AddNew("Critical alarm is on", LogType.DEBUG);
            }
            else if (_Communication.Alarms.HasWarning && _playerWarning != null)
            {
                // Critical has cleared while a warning remains, so the critical sound is switched
                // off before the warning check.
                if (_isMakingNoiseCritical)
                {
                    stopCritical();
                }

                if (_isMakingNoiseWarning)
                {
                    return;
                }

                playWarning();

                Logs.CurrentLog.AddNew("Warning alarm is on", LogType.DEBUG);
            }
        }

        /// <summary>
        /// Rewinds to the start before playing, so each call, including the one from MediaEnded,
        /// replays the whole file. That is how the sound loops.
        /// </summary>
        private void playCritical()
        {
            _isMakingNoiseCritical = true;
            _playerCritical.Position = TimeSpan.FromSeconds(0);
            _playerCritical.Play();
        }

        private void playWarning()
        {
            _isMakingNoiseWarning = true;
            _playerWarning.Position = TimeSpan.FromSeconds(0);
            _playerWarning.Play();
        }

        /// <summary>
        /// Returns early when nothing is sounding, so the off messages appear only when a sound was
        /// actually on.
        /// </summary>
        private void stop()
        {
            if (!_isMakingNoiseCritical && !_isMakingNoiseWarning)
            {
                return;
            }

            if (_isMakingNoiseCritical && _playerCritical != null)
            {
                stopCritical();

                Logs.CurrentLog.AddNew("Critical alarm is off", LogType.DEBUG);
            }

            if (_isMakingNoiseWarning && _playerWarning != null)
            {
                stopWarning();

                Logs.CurrentLog.AddNew("Warning alarm is off", LogType.DEBUG);
            }
        }

        /// <summary>
        /// Clears the flag before stopping the player. play and stop check this flag, not the
        /// player's own state.
        /// </summary>
        private void stopCritical()
        {
            _isMakingNoiseCritical = false;
            _playerCritical.Stop();
        }

        private void stopWarning()
        {
            _isMakingNoiseWarning = false;
            _playerWarning.Stop();
        }

        /// <summary>
        /// Restarts the critical sound each time it reaches its end, which makes it loop.
        /// </summary>
        private void playerCritical_MediaEnded(object sender, EventArgs e)
        {
            playCritical();
        }

        /// <summary>
        /// Restarts the warning sound each time it reaches its end, which makes it loop.
        /// </summary>
        private void playerWarning_MediaEnded(object sender, EventArgs e)
        {
            playWarning();
        }

        /// <summary>
        /// Waits for the given interval while processing this thread's dispatcher queue, so the
        /// players' events are delivered.
        /// </summary>
        private static void pumpFor(TimeSpan interval)
        {
            // The timer is tied to the current thread's dispatcher. When it ticks after the
            // interval, it sets Continue to false, which makes PushFrame return. Stopping the
            // timer afterwards keeps it from ticking again into a later frame.
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer timer = new DispatcherTimer(interval, DispatcherPriority.Normal, (s, a) => frame.Continue = false, System.Windows.Threading.Dispatcher.CurrentDispatcher);
            System.Windows.Threading.Dispatcher.PushFrame(frame);
            timer.Stop();
        }

        #endregion

        /// <summary>
        /// Ends the sound loop by clearing its flag. The background thread notices at its next
        /// one-second check, then stops playback and closes the players itself.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();           
            _continueMakingNoise = false;
        }
    }
}
