/*
 * Runtime pulse button: a click writes OnActionValue to an action tag, waits until the tag reads
 * back that value, holds it for Period milliseconds, then writes OffActionValue. The display
 * follows the same rule as the on/off button, comparing the newer of two status tags with
 * OnActionValue to choose on or off text and fill. SetVariables subscribes to the status tags and
 * paints once; Dispose unsubscribes. The reset runs on a thread-pool task, so the click handler
 * returns right away. Changes to listed properties rebuild a `PulseButton` XML element and store
 * it when it differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using System.Text;
using IS.Communication;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;
using IS.Controls;
using IS.Core;
using IS.Helper;
using System.Threading;
using System.Threading.Tasks;

namespace IS.Runtime
{
    public class ISRuntimeCanvasPulseButton : ISCanvasPulseButton, IISCanvasShapeSetter
    {
        /// <summary>
        /// Backing store for Proyecto, with a default of null.
        /// </summary>
        public static readonly DependencyProperty ProjectProperty = System.Windows.DependencyProperty.Register("Proyecto", typeof(IS.Core.Project), typeof(ISCanvasPulseButton), new System.Windows.UIPropertyMetadata(null));

        /// <summary>
        /// Caption shown inside the Viewbox; the state handler writes OnText or OffText here.
        /// </summary>
        TextBlock tb;
        /// <summary>
        /// Names of the dependency properties whose change triggers re-serialization.
        /// </summary>
        private readonly List<string> PropertyNames = new List<string>() { "Width", "Height", "X", "Y", "Foreground", "Background", "ActionTag", "StatusTag", "OnActionValue", "OnFillColour", "OnText", "Y", "OffActionValue", "OffFillColour", "OffText", "Text", "FontAutoSize", "FontSize", "ShapeName", "FontFamily", "StatusTag2", "Period", "TriggerTag" };

        public ISRuntimeCanvasPulseButton(Project p)
        {
            // The MyButton style is applied only when highlighting is enabled; FindResource throws
            // if the key cannot be resolved.
            if (p.Globals.HighlightMouseOver)
            {
                Style = (Style)FindResource("MyButton");
            }
            Click += new System.Windows.RoutedEventHandler(ISRuntimeCanvasPulseButton_Click);
            // The current Text moves into the new caption block and Text is then cleared.
            tb = new TextBlock() { Text = Text, TextWrapping = TextWrapping.Wrap };
            (Content as Viewbox).Child = tb;
            Text = "";
        }



        // *************************
        //    Propiedades
        // *************************

        #region PROPIEDADES

        public Project Proyecto
        {
            // Reads and writes go through ProjectProperty.
            get { return (Project)GetValue(ProjectProperty); }
            set { SetValue(ProjectProperty, value); }
        }

        #endregion PROPIEDADES

        // *************************
        //    Override de métodos
        // *************************

        #region OVERRIDE DE METODOS

        protected override ISScreen GetScreen(string name)
        {
            // Returns null for an empty name or a non-runtime canvas; otherwise it returns the
            // first screen whose ID matches the name, ignoring case.
            if (string.IsNullOrEmpty(name) || !(this.Canvas is ISRuntimeCanvas)) return null;

            return (this.Canvas as ISRuntimeCanvas).Screens.FirstOrDefault(s => s.ID.ToString().ToLower() == name.ToLower());
        }

        #endregion OVERRIDE METODOS

        #region OBTENCION DE VARIABLES

        public void SetVariables(Variables variables)
        {
            ISCanvasShapeSetter.SetVariables(this, variables);

            // Both status tags share one handler, so a change on either refreshes the look.
            if (this.StatusTag is Variable)
            {
                (this.StatusTag as Variable).PropertyChanged += new PropertyChangedEventHandler(ISRuntimeCanvasPulseButton_PropertyChanged);
            }
            if (this.StatusTag2 is Variable)
            {
                (this.StatusTag2 as Variable).PropertyChanged += new PropertyChangedEventHandler(ISRuntimeCanvasPulseButton_PropertyChanged);
            }

            // Paints the current state immediately. With no status tag, the status is NaN and the
            // Off look is shown.
            ISRuntimeCanvasPulseButton_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
        }

        #endregion OBTENCION DE VARIABLES

        #region OBTENCION DE ALARMAS

        /// <summary>
        /// Empty body, so alarms do not change the button.
        /// </summary>
        public void SetAlarms(AlarmVariables alarms)
        {
        }

        public override void Dispose()
        {
            base.Dispose();

            // The status tags outlive the screen, so their handlers are removed with the button.
            if (this.StatusTag is Variable)
            {
                (this.StatusTag as Variable).PropertyChanged -= ISRuntimeCanvasPulseButton_PropertyChanged;
            }
            if (this.StatusTag2 is Variable)
            {
                (this.StatusTag2 as Variable).PropertyChanged -= ISRuntimeCanvasPulseButton_PropertyChanged;
            }
        }

        void ISRuntimeCanvasPulseButton_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                double statusvalue = double.NaN;
                Variable v1 = this.StatusTag as Variable;
                Variable v2 = this.StatusTag2 as Variable;
                // The newer Timestamp wins when both tags exist, and a tie uses StatusTag.
                if (v1 != null && v2 != null)
                {
                    if (v2.Timestamp > v1.Timestamp)
                    {
                        statusvalue = Injection.ConvertTo<double>(v2.Value);
                    }
                    else
                    {
                        statusvalue = Injection.ConvertTo<double>(v1.Value);
                    }
                }
                else if (v1 != null)
                {
                    statusvalue = Injection.ConvertTo<double>(v1.Value);
                }
                else if (v2 != null)
                {
                    statusvalue = Injection.ConvertTo<double>(v2.Value);
                }

                // Exact equality: every status other than OnActionValue, including NaN, shows the
                // Off text and fill.
                if (statusvalue == OnActionValue)
                {
                    tb.Text = OnText;
                    Background = OnFillColour;
                }
                else
                {
                    tb.Text = OffText;
                    Background = OffFillColour;
                }
            }
        }

        #endregion OBTENCION DE ALARMAS



        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // UnloadedPending changes return before serialization.
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            if (PropertyNames.Contains(e.Property.Name))
            {
                StringBuilder builder = new StringBuilder();
                this.Serialize(builder);
                string xml = builder.ToString();
                // Stores the XML only when the changed property's value differs from the data
                // item.
                if (new AOTXmlDataHelper().IsDifferentPropertyValue(e.Property.Name, this.DataItem.Data, xml))
                {
                    this.UpdateDataItem(xml);
                }

            }
        }

        public override void Serialize(StringBuilder sb)
        {
            // A null or zero-sized canvas divides by 1, keeping the saved fractions finite.
            double cw = (this.Canvas == null) ? 1 : this.Canvas.ActualWidth;
            double ch = (this.Canvas == null) ? 1 : this.Canvas.ActualHeight;

            if (cw == 0) cw = 1;
            if (ch == 0) ch = 1;

            string folderpath = null;

            if (this.Canvas is ISProjectCanvas)
            {
                folderpath = (this.Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
            }

            // When any of these values is null, nothing is appended, so the caller's builder stays
            // empty.
            if (this.Foreground == null || this.Background == null || this.OnFillColour == null || this.OnText == null || this.OffText == null || this.Text == null || this.ShapeName == null || this.FontFamily == null)
            {
                return;
            }

            // Period is written in the invariant culture. StatusTag2, Period and TriggerTag use
            // placeholders 19, 20 and 21, and missing tags are written as empty IDs.
            sb.AppendLine(string.Format("<PulseButton Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" ShapeName=\"{17}\" Foreground=\"{4}\" Background=\"{5}\" ActionTag=\"{6}\" StatusTag=\"{7}\" StatusTag2=\"{19}\" OnActionValue=\"{8}\" OnFillColour=\"{9}\" OnText=\"{10}\" OffActionValue=\"{11}\" OffFillColour=\"{12}\" OffText=\"{13}\"  Content=\"{14}\" FontAutoSize=\"{15}\" FontSize=\"{16}\" FontFamily=\"{18}\"  Period=\"{20}\" TriggerTag=\"{21}\" />",
            (this.Width / cw).ToString(CultureInfo.InvariantCulture), (this.Height / ch).ToString(CultureInfo.InvariantCulture), (this.X / cw).ToString(CultureInfo.InvariantCulture), (this.Y / ch).ToString(CultureInfo.InvariantCulture), Injection.Serialize(this.Foreground, folderpath), Injection.Serialize(this.Background, folderpath), (this.ActionTag == null ? "" : this.ActionTag.ID.ToString()), (this.StatusTag == null ? "" : this.StatusTag.ID.ToString()), this.OnActionValue.ToString(CultureInfo.InvariantCulture), Injection.Serialize(this.OnFillColour, folderpath), Injection.ChangeSpecialCharacters(this.OnText, true), this.OffActionValue.ToString(CultureInfo.InvariantCulture), Injection.Serialize(this.OffFillColour, folderpath), Injection.ChangeSpecialCharacters(this.OffText, true), Injection.ChangeSpecialCharacters(this.Text, true), this.FontAutoSize.ToString(), this.FontSize.ToString(CultureInfo.InvariantCulture), Injection.ChangeSpecialCharacters(this.ShapeName, true), this.FontFamily, (this.StatusTag2 == null ? "" : this.StatusTag2.ID.ToString()), this.Period.ToString(CultureInfo.InvariantCulture), (this.TriggerTag == null ? "" : this.TriggerTag.ID.ToString())));
        }

        void ISRuntimeCanvasPulseButton_Click(object sender, RoutedEventArgs e)
        {
            // When the on and off values are equal, the click returns without writing anything.
            if (this.OnActionValue == this.OffActionValue) return;

            double statusvalue = double.NaN;
            Variable v1 = this.StatusTag as Variable;
            Variable v2 = this.StatusTag2 as Variable;
            if (v1 != null && v2 != null)
            {
                if (v2.Timestamp > v1.Timestamp)
                {
                    statusvalue = Injection.ConvertTo<double>(v2.Value);
                }
                else
                {
                    statusvalue = Injection.ConvertTo<double>(v1.Value);
                }
            }
            else if (v1 != null)
            {
                statusvalue = Injection.ConvertTo<double>(v1.Value);
            }
            else if (v2 != null)
            {
                statusvalue = Injection.ConvertTo<double>(v2.Value);
            }

            var tag = this.ActionTag as Variable;
            if (tag != null)
            {
                // OnActionValue is written at once on the clicking thread, and only the reset
                // happens in the background.
                tag.Value_ToSave = OnActionValue;
                // Period is truncated to whole milliseconds, and the action values are copied into
                // locals. This way the task uses the values from the time of the click and never
                // reads dependency properties, which WPF does not allow from a thread other than
                // the owner's.
                int milis = (int)this.Period;
                double Offvalue = this.OffActionValue;
                double OnValue = this.OnActionValue;
                // CancellationToken.None means the task cannot be cancelled, so Dispose does not
                // stop a pending reset. TaskScheduler.Default keeps the work on the thread pool
                // instead of the current scheduler.
                Task.Factory.StartNew(() =>
                {
                    int count = 0;
                    while (true)
                    {
                        // Polls every 100 ms. Once the tag reads back OnValue, it holds for Period
                        // ms and then writes Offvalue.
                        System.Threading.Thread.Sleep(100);
                        if (Injection.ConvertTo<double>(tag.Value) == OnValue)
                        {
                            System.Threading.Thread.Sleep(milis);
                            tag.Value_ToSave = Offvalue;
                            return;
                        }
                        count += 1;
                        // The count rises after each poll that does not match, so the 101st failed
                        // poll, about 10 seconds in, writes Offvalue anyway and ends the task.
                        if (count > 100)
                        {
                            tag.Value_ToSave = Offvalue;
                            return;
                        }
                    }
                }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
            }
        }
    }
}
