/*
 * Runtime toggle button that shows an on or off state read from one or two status tags and, on
 * click, writes the opposite action value to an action tag. When both status tags exist, the one
 * with the newer Timestamp supplies the status. That status is compared with OnActionValue to pick
 * OnText and OnFillColour or OffText and OffFillColour. SetVariables subscribes to both status
 * tags and runs the handler once so the button shows the current state at once; Dispose
 * unsubscribes. Changes to listed properties rebuild an `OnOffButton` XML element and store it
 * when it differs from the data item.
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

namespace IS.Runtime
{
    public class ISRuntimeCanvasOnOffButton : ISCanvasOnOffButton, IISCanvasShapeSetter
    {
        /// <summary>
        /// Kept so SetVariables can read the project-wide tooltip switch.
        /// </summary>
        private Project _project;
        /// <summary>
        /// Caption shown inside the button's Viewbox. The state handler writes OnText or OffText
        /// here, not to Text.
        /// </summary>
        private TextBlock tb;
        /// <summary>
        /// Names of the dependency properties whose change triggers re-serialization.
        /// </summary>
        private readonly List<string> PropertyNames = new List<string>() { "Width", "Height", "X", "Y", "Foreground", "Background", "ActionTag", "StatusTag", "OnActionValue", "OnFillColour", "OnText", "OffActionValue", "OffFillColour", "OffText", "Text", "FontAutoSize", "FontSize", "ShapeName", "FontFamily", "StatusTag2" };

        public ISRuntimeCanvasOnOffButton(Project p)
        {
            _project = p;
            // The MyButton style is applied only when highlighting is enabled. FindResource throws
            // if the key cannot be found from this element.
            if (p.Globals.HighlightMouseOver)
            {
                Style = (Style)FindResource("MyButton");
            }
            Click += new System.Windows.RoutedEventHandler(ISRuntimeCanvasOnOffButton_Click);
            // The current Text is copied into the new text block, which replaces the Viewbox
            // child, and Text is then cleared. From here on, the visible caption is the text
            // block.
            tb = new TextBlock() { Text = Text, TextWrapping = TextWrapping.Wrap };
            (Content as Viewbox).Child = tb;
            Text = "";
        }


        // *************************
        //    Override de métodos
        // *************************

        #region OVERRIDE DE METODOS

        protected override ISScreen GetScreen(string name)
        {
            // Returns null for an empty name or a non-runtime canvas. Otherwise it returns the
            // first screen whose ID string matches the name, ignoring case, or null if none
            // matches.
            if (string.IsNullOrEmpty(name) || !(this.Canvas is ISRuntimeCanvas)) return null;

            return (this.Canvas as ISRuntimeCanvas).Screens.FirstOrDefault(s => s.ID.ToString().ToLower() == name.ToLower());
        }

        #endregion OVERRIDE METODOS

        #region OBTENCION DE VARIABLES

        public void SetVariables(Variables variables)
        {
            ISCanvasShapeSetter.SetVariables(this, variables);

            // Both status tags share one handler, so a change on either re-evaluates the state.
            if (this.StatusTag is Variable)
            {
                (this.StatusTag as Variable).PropertyChanged += new PropertyChangedEventHandler(ISRuntimeCanvasOnOffButton_PropertyChanged);
            }
            if (this.StatusTag2 is Variable)
            {
                (this.StatusTag2 as Variable).PropertyChanged += new PropertyChangedEventHandler(ISRuntimeCanvasOnOffButton_PropertyChanged);
            }

            // The direct call with a null sender paints the current state. With no status tag, the
            // status stays NaN, which never equals OnActionValue, so the Off look is shown.
            ISRuntimeCanvasOnOffButton_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
            // The tooltip comes from ActionTag, not from the status tags, and is set only when the
            // switch is on and the text is not blank.
            if (_project.Globals.Tooltip && this.ActionTag is Variable)
            {
                string tooltip = this.ActionTag.Tooltip;
                if (!string.IsNullOrWhiteSpace(tooltip))
                {
                    this.ToolTip = tooltip;
                }
            }
        }

        #endregion OBTENCION DE VARIABLES

        #region OBTENCION DE ALARMAS

        /// <summary>
        /// Empty body, so alarms do not change the button.
        /// </summary>
        public void SetAlarms(AlarmVariables alarms)
        {
        }

        #endregion OBTENCION DE ALARMAS

        public override void Dispose()
        {
            base.Dispose();

            // The status tags outlive the screen, so their handlers are removed with the button.
            if (this.StatusTag is Variable)
            {
                (this.StatusTag as Variable).PropertyChanged -= ISRuntimeCanvasOnOffButton_PropertyChanged;
            }
            if (this.StatusTag2 is Variable)
            {
                (this.StatusTag2 as Variable).PropertyChanged -= ISRuntimeCanvasOnOffButton_PropertyChanged;
            }
        }

        void ISRuntimeCanvasOnOffButton_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value notifications update the display.
            if (e.PropertyName == "Value")
            {
                double statusvalue = double.NaN;
                Variable v1 = this.StatusTag as Variable;
                Variable v2 = this.StatusTag2 as Variable;
                // With both tags present, the newer Timestamp wins and a tie falls to StatusTag.
                // For example, StatusTag holding 1 and an older StatusTag2 holding 0 gives a
                // status of 1.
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

                // This is exact double equality. Any status other than OnActionValue, including
                // OffActionValue, an unrelated number or NaN, shows OffText and OffFillColour.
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
                // item's current Data.
                if (new AOTXmlDataHelper().IsDifferentPropertyValue(e.Property.Name, this.DataItem.Data, xml))
                {
                    this.UpdateDataItem(xml);
                }

            }
        }

        public override void Serialize(StringBuilder sb)
        {
            // A missing or zero-sized canvas divides by 1, so sizes and positions are saved as
            // canvas fractions without dividing by zero.
            double cw = (this.Canvas == null) ? 1 : this.Canvas.ActualWidth;
            double ch = (this.Canvas == null) ? 1 : this.Canvas.ActualHeight;

            if (cw == 0) cw = 1;
            if (ch == 0) ch = 1;

            string folderpath = null;

            // Brushes get the project's temp images folder only on a project canvas.
            if (this.Canvas is ISProjectCanvas)
            {
                folderpath = (this.Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
            }

            // StatusTag2 uses placeholder 19 and FontFamily 18. OnText and OffText go through
            // the same special-character conversion as Text and ShapeName.
            sb.AppendLine(string.Format("<OnOffButton Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" ShapeName=\"{17}\" Foreground=\"{4}\" Background=\"{5}\" ActionTag=\"{6}\" StatusTag=\"{7}\" StatusTag2=\"{19}\" OnActionValue=\"{8}\" OnFillColour=\"{9}\" OnText=\"{10}\" OffActionValue=\"{11}\" OffFillColour=\"{12}\" OffText=\"{13}\"  Content=\"{14}\" FontAutoSize=\"{15}\" FontSize=\"{16}\" FontFamily=\"{18}\" />",
            (this.Width / cw).ToString(CultureInfo.InvariantCulture), (this.Height / ch).ToString(CultureInfo.InvariantCulture), (this.X / cw).ToString(CultureInfo.InvariantCulture), (this.Y / ch).ToString(CultureInfo.InvariantCulture), Injection.Serialize(this.Foreground, folderpath), Injection.Serialize(this.Background, folderpath), (this.ActionTag == null ? "" : this.ActionTag.ID.ToString()), (this.StatusTag == null ? "" : this.StatusTag.ID.ToString()), this.OnActionValue.ToString(CultureInfo.InvariantCulture), Injection.Serialize(this.OnFillColour, folderpath), Injection.ChangeSpecialCharacters(this.OnText, true), this.OffActionValue.ToString(CultureInfo.InvariantCulture), Injection.Serialize(this.OffFillColour, folderpath), Injection.ChangeSpecialCharacters(this.OffText, true), Injection.ChangeSpecialCharacters(this.Text, true), this.FontAutoSize.ToString(), this.FontSize.ToString(CultureInfo.InvariantCulture), Injection.ChangeSpecialCharacters(this.ShapeName, true), this.FontFamily, (this.StatusTag2 == null ? "" : this.StatusTag2.ID.ToString())));
        }

        /// <summary>
        /// The status is resolved exactly as in the state handler: the newer of the two tags, then
        /// StatusTag alone, then StatusTag2 alone, otherwise NaN.
        /// </summary>
        void ISRuntimeCanvasOnOffButton_Click(object sender, RoutedEventArgs e)
        {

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
                // Writes OnActionValue unless the status already equals it, in which case it
                // writes OffActionValue. With On=1 and Off=0, a status of 1 writes 0, while a
                // status of 0, 5 or NaN writes 1. Nothing is written when ActionTag is not a
                // Variable.
                if (statusvalue != OnActionValue)
                {
                    tag.Value_ToSave = OnActionValue;
                }
                else
                {
                    tag.Value_ToSave = OffActionValue;
                }
            }
        }
    }
}
