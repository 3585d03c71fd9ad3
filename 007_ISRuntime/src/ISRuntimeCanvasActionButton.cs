/*
 * A clickable runtime button whose ActionType picks what a click does. It can switch the enclosing
 * runtime tab's integrator state, write a number to its tag, open a trend window for its curve,
 * navigate to a screen, or toggle a valve tag between 0 and 1. Trend windows are kept in
 * _chartWindows and reused across clicks. When one closes, its series and axis settings are copied
 * back into the curve's variables and its entry is removed, and Dispose closes any windows still
 * held. Tracked property changes re-serialize the button as an ActionButton element and rewrite
 * the data item only when AOTXmlDataHelper reports a difference.
 */
using IS.Communication;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;
using IS.Controls;
using IS.Core;
using IS.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IS.Runtime
{
    public class ISRuntimeCanvasActionButton : ISCanvasActionButton, IISCanvasShapeSetter
    {
        Project _project;

        /// <summary>
        /// Trend windows keyed by curve ID, so repeated clicks on the same curve show the stored
        /// window instead of creating another.
        /// </summary>
        IDictionary<Guid, ISRuntimeChartWindow> _chartWindows = new Dictionary<Guid, ISRuntimeChartWindow>();

        /// <summary>
        /// Dependency properties whose changes are checked against the stored XML. Any other
        /// property never rewrites the data item.
        /// </summary>
        readonly List<string> PropertyNames = new List<string> { "Width", "Height", "X", "Y", "Foreground", "Background", "HysysTag", "ActionType", "ActionParameters", "Curve", "Text", "Screen", "FontAutoSize", "FontSize", "ShapeName", "FontFamily", "HysysTag2", "WindowUndock" };

        public ISRuntimeCanvasActionButton(Project p)
        {
            _project = p;

            // With mouse-over highlighting on, the MyButton style is looked up through
            // FindResource, which throws if no resource has that key.
            if (p.Globals.HighlightMouseOver == true)
            {
                Style = (Style)FindResource("MyButton");
            }

            Click += IndicationButton_Click;
        }

        /// <summary>
        /// Screen IDs are matched as text against name without regard to case, and the first match
        /// wins. An empty name, or a canvas that is not an ISRuntimeCanvas, gives null.
        /// </summary>
        protected override ISScreen GetScreen(string name)
        {
            if (string.IsNullOrEmpty(name) || !(Canvas is ISRuntimeCanvas))
                return null;
            return (Canvas as ISRuntimeCanvas).Screens.FirstOrDefault(s => s.ID.ToString().ToLower() == name.ToLower());
        }

        /// <summary>
        /// Walks up the visual tree starting at obj's parent, so obj itself is never returned. The
        /// nearest ancestor of type T wins, and null means there is none.
        /// </summary>
        T GetParent<T>(DependencyObject obj) where T : FrameworkElement
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);

            while (parent != null)
            {
                if (parent is T)
                {
                    return (T)parent;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        public void SetVariables(Variables variables)
        {
            ISCanvasShapeSetter.SetVariables(this, variables);

            // The tooltip comes from HysysTag, only while the project's Tooltip setting is on and
            // the tooltip is not blank.
            if (_project.Globals.Tooltip && (this.HysysTag as IS.Communication.Variable) != null)
            {
                string tt = this.HysysTag.Tooltip;

                if (string.IsNullOrWhiteSpace(tt) == false)
                    this.ToolTip = tt;
            }
        }

        public void SetAlarms(AlarmVariables alarms)
        {
        }

        /// <summary>
        /// Closing a window raises window_Closed, which removes entries from _chartWindows. The
        /// values are copied with ToList first, so the loop does not enumerate a dictionary that
        /// changes under it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (_chartWindows != null)
            {
                foreach (ISRuntimeChartWindow ch in _chartWindows.Values.ToList())
                    ch.Close();
            }
        }

        void IndicationButton_Click(object sender, RoutedEventArgs e)
        {
            switch (this.ActionType)
            {
                case ActionButtonTypes.IntegratorStateChange:

                    // The state change goes to the nearest ISRuntimeTab above the button. Outside
                    // a tab, the click does nothing.
                    ISRuntimeTab t = this.GetParent<ISRuntimeTab>(this);
                    if (t != null)
                        t.ChangeIntegratorState();

                    break;

                case ActionButtonTypes.UpdateValue:

                    // Example: "1.5" parses under the invariant culture. "1,5" fails there and is
                    // then tried under the current culture, where a culture with a comma decimal
                    // separator reads it as 1.5.
                    double number = double.NaN;

                    // The write happens only when ActionParameters parses as a double, first under
                    // the invariant culture and then under the current culture. Otherwise the click
                    // does nothing, and no message is logged.
                    if ((this.HysysTag as IS.Communication.Variable) != null && (Double.TryParse(this.ActionParameters, NumberStyles.Float, CultureInfo.InvariantCulture, out number) || Double.TryParse(this.ActionParameters, out number)))
                        (this.HysysTag as IS.Communication.Variable).Value_ToSave = number;
                    break;

                case ActionButtonTypes.OpenTrendWindow:

                    Curve curve = this.Curve;

                    // A missing curve is logged as an error and no window opens.
                    if (curve == null)
                    {
                        Logs.CurrentLog.AddNew("Chart does not exist.", LogType.ERROR);
                        break;
                    }

                    if (_chartWindows.ContainsKey(curve.ID) == false)
                    {
                        // The communication object comes from the enclosing tab's view model entry
                        // "Communication", or else from the tab item of an enclosing external tab
                        // window. If neither is found, the chart window is given null.
                        CommunicationBase comm = null;
                        ISRuntimeTab tab = VisualTree.FindParent<ISRuntimeTab>(Canvas);
                        if (tab != null && tab.ViewModel != null)
                            comm = tab.ViewModel.GetDataObject("Communication") as CommunicationBase;
                        else
                        {
                            ISTabExternalWindow win = VisualTree.FindParent<ISTabExternalWindow>(Canvas);

                            if (win != null)
                                comm = (win.TabItem as ISRuntimeTabItemCanvas).Communication;
                        }

                        _chartWindows.Add(curve.ID, new ISRuntimeChartWindow(curve, comm));
                    }

                    // Show and Activate run on every click, so a stored window is brought to the
                    // front.
                    Window w = _chartWindows[curve.ID];
                    w.Closed += new EventHandler(window_Closed);
                    w.Show();
                    w.Activate();
                    break;

                case ActionButtonTypes.OpenWindow:
                    // Navigation goes through the nearest ISRuntimeTab. Inside an external tab
                    // window it goes through that window's TabControl when that is an
                    // ISRuntimeTab; otherwise an error is logged.
                    ISRuntimeTab tabb = this.GetParent<ISRuntimeTab>(this);
                    if (tabb != null)
                    {
                        tabb.NavigateTo(this.Screen, this.WindowUndock);
                        break;
                    }
                    ISTabExternalWindow tabW = this.GetParent<ISTabExternalWindow>(this);
                    if (tabW != null && tabW.TabControl != null && tabW.TabControl is ISRuntimeTab)
                    {
                        tabb = tabW.TabControl as ISRuntimeTab;
                        tabb.NavigateTo(this.Screen, this.WindowUndock);
                        break;
                    }
                    Logs.CurrentLog.AddNew("Navigation window has not been defined.", LogType.ERROR);
                    break;
                // Toggles HysysTag, taking whichever of HysysTag and HysysTag2 has the newer
                // timestamp as the current state, and always writes to HysysTag. Example: HysysTag
                // at 0 with a newer HysysTag2 at 1 reads as 1, so 0 is written. With no newer
                // HysysTag2, a HysysTag of 0 becomes 1. Without a communication Variable in
                // HysysTag, the click does nothing.
                case ActionButtonTypes.TwoStepValveOperation:
                    if (HysysTag is IS.Communication.Variable)
                    {
                        IS.Communication.Variable v = (IS.Communication.Variable)HysysTag;
                        IS.Communication.Variable vv = v;
                        if (HysysTag2 is IS.Communication.Variable && (HysysTag2 as IS.Communication.Variable).Timestamp > v.Timestamp)
                        {
                            vv = HysysTag2 as IS.Communication.Variable;
                        }

                        if (vv.Value.ConvertTo<double>() != 0)
                        {
                            v.Value_ToSave = 0d;
                        }
                        else
                        {
                            v.Value_ToSave = 1d;
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// Copies the chart settings from the closing window back into the curve, matching series
        /// names and axis labels to variable names without regard to case. Variables with no
        /// matching series keep their settings.
        /// </summary>
        void window_Closed(object sender, EventArgs e)
        {
            ISRuntimeChartWindow wind = sender as ISRuntimeChartWindow;

            if (wind == null)
                return;

            if (wind.SeriesConfiguration != null && this.Curve != null)
            {
                if (this.Curve is TrendCurve)
                {
                    TrendCurve tc = this.Curve as TrendCurve;

                    // Only DynamicVariable entries with a matching series are updated. Each takes
                    // the series' scale, axis ID and enabled state, and IsReadLastSetting is set
                    // to true.
                    foreach (IS.Core.Variable var in tc.Variables)
                    {
                        SeriesConfiguration sc = wind.SeriesConfiguration.Where(a => a.Name.ToLower() == var.Name.ToLower()).FirstOrDefault();

                        if (sc != null && var is DynamicVariable)
                        {
                            DynamicVariable v = var as DynamicVariable;

                            v.MinScale = sc.MinScale;
                            v.MaxScale = sc.MaxScale;
                            v.AxisID = sc.Axis.ID;
                            v.IsEnabled = sc.IsEnabled;
                            v.IsReadLastSetting = true;

                            if (wind.AxisConfiguration != null)
                            {
                                // The Y axis is found by the variable's GroupName, or by its own
                                // name when the group name is empty.
                                string gn = v.GroupName;

                                if (string.IsNullOrEmpty(gn))
                                    gn = var.Name;

                                AxisConfiguration ac = wind.AxisConfiguration.Where(a => a.AxisLabel.ToLower() == gn.ToLower()).FirstOrDefault();

                                if (ac != null)
                                {
                                    v.YAxisIsEnabled = ac.IsEnabled;
                                }
                            }
                        }
                    }
                }
                else if (this.Curve is MapCurve)
                {
                    MapCurve tc = this.Curve as MapCurve;

                    // Collects the names of all matched static variables, in order, joined by ",
                    // ". With matches A and B it becomes "A, B", which is then looked up as one
                    // axis label for the whole curve.
                    string groupName = string.Empty;

                    foreach (IS.Core.Variable var in tc.StaticVariables)
                    {
                        SeriesConfiguration sc = wind.SeriesConfiguration.Where(a => a.Name.ToLower() == var.Name.ToLower()).FirstOrDefault();

                        if (sc != null)
                        {
                            if (var is StaticVariable)
                            {
                                StaticVariable v = var as StaticVariable;

                                v.IsReadScale = true;
                                v.MinScale = sc.MinScale;
                                v.MaxScale = sc.MaxScale;
                                v.IsEnabled = sc.IsEnabled;
                                v.IsReadLastSetting = true;

                                if (wind.AxisConfiguration != null)
                                {
                                    AxisConfiguration ac = wind.AxisConfiguration.Where(a => a.AxisLabel.ToLower() == var.Name.ToLower()).FirstOrDefault();
                                    if (ac != null)
                                    {
                                        v.YAxisIsEnabled = ac.IsEnabled;
                                    }
                                }
                            }
                            // A name is added whenever a series matched, even if the variable is
                            // not a StaticVariable.
                            if (!string.IsNullOrEmpty(groupName))
                                groupName += ", ";
                            groupName += var.Name;
                        }
                    }

                    if (wind.AxisConfiguration != null)
                    {
                        AxisConfiguration ac = wind.AxisConfiguration.Where(a => a.AxisLabel.ToLower() == groupName.ToLower()).FirstOrDefault();
                        if (ac != null)
                        {
                            tc.YAxisIsEnabled = ac.IsEnabled;
                            tc.IsReadLastSettingForYAxis = true;
                        }
                    }

                    // The series named "Operation Point" carries the curve's operation scale. Its
                    // enabled state is copied only when the window has an axis configuration.
                    SeriesConfiguration sopt = wind.SeriesConfiguration.Where(a => a.Name.ToLower() == "Operation Point".ToLower()).FirstOrDefault();

                    if (sopt != null)
                    {
                        tc.IsReadOperationScale = true;
                        tc.OperationMinScale = sopt.MinScale;
                        tc.OperationMaxScale = sopt.MaxScale;

                        if (wind.AxisConfiguration != null)
                        {
                            tc.IsEnabled = sopt.IsEnabled;
                            tc.IsReadLastSettingForOperation = true;
                        }
                    }
                }
            }

            // Removal uses the window's own ID as the key into _chartWindows.
            if (_chartWindows.ContainsKey(wind.ID))
                _chartWindows.Remove(wind.ID);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
                return;

            // A change to a listed property re-serializes the button. The helper compares that
            // property's value with DataItem.Data, and only a difference rewrites the data item.
            if (PropertyNames.Contains(e.Property.Name))
            {
                StringBuilder sb = new StringBuilder();

                this.Serialize(sb);

                string newXml = sb.ToString();

                if (new AOTXmlDataHelper().IsDifferentPropertyValue(e.Property.Name, DataItem.Data, newXml))
                    UpdateDataItem(newXml);
            }
        }

        public override void Serialize(StringBuilder sb)
        {
            // Size and position are written as fractions of the canvas's actual size. A missing
            // canvas or a zero size uses 1, which avoids dividing by zero.
            double width = this.Canvas == null ? 1 : this.Canvas.ActualWidth;
            double height = this.Canvas == null ? 1 : this.Canvas.ActualHeight;

            if (width == 0)
                width = 1;

            if (height == 0)
                height = 1;

            string tempFolder = null;

            // Only a project canvas supplies the temp image folder used when the two brushes are
            // serialized.
            if (this.Canvas is ISProjectCanvas)
            {
                tempFolder = (this.Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
            }

            // Placeholder numbers do not follow attribute order; {14} through {17} are the later
            // additions. Keep the argument list in numeric order. Text, ShapeName and
            // ActionParameters are escaped, but FontFamily is written as it is.
            sb.AppendLine(string.Format("<ActionButton Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" ShapeName=\"{14}\" Foreground=\"{4}\" Background=\"{5}\" Tag=\"{6}\" Tag2=\"{16}\" ActionType=\"{7}\" ActionParameters=\"{8}\" Curve=\"{9}\" Content=\"{10}\" Screen=\"{11}\" FontAutoSize=\"{12}\" FontSize=\"{13}\" FontFamily=\"{15}\"  WindowUndock=\"{17}\" />",
                                                      (this.Width / width).ToString(CultureInfo.InvariantCulture),
                                                      (this.Height / height).ToString(CultureInfo.InvariantCulture),
                                                      (this.X / width).ToString(CultureInfo.InvariantCulture),
                                                      (this.Y / height).ToString(CultureInfo.InvariantCulture),
                                                      IS.Helper.Injection.Serialize(this.Foreground, tempFolder),
                                                      IS.Helper.Injection.Serialize(this.Background, tempFolder),
                                                      this.HysysTag == null ? "" : this.HysysTag.ID.ToString(),
                                                      ((int)this.ActionType).ToString(),
                                                      this.ActionParameters.ChangeSpecialCharacters(true),
                                                      this.Curve == null ? "" : this.Curve.ID.ToString(),
                                                      this.Text.ChangeSpecialCharacters(true),
                                                      this.Screen == null ? "" : this.Screen.ID.ToString(),
                                                      this.FontAutoSize.ToString(),
                                                      this.FontSize.ToString(CultureInfo.InvariantCulture),
                                                      this.ShapeName.ChangeSpecialCharacters(true),
                                                      this.FontFamily,
                                                      this.HysysTag2 == null ? "" : this.HysysTag2.ID.ToString(),
                                                      WindowUndock));
        }
    }
}
