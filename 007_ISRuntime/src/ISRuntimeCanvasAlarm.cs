/*
 * Shows a runtime alarm indicator whose background and text follow the numeric value of one of two
 * bound tags, and keeps its XML data item in step with its layout and alarm settings. SetVariables
 * applies the variables and subscribes to PropertyChanged on each tag that is a Variable. It then
 * runs the handler once so the initial look is set. Dispose removes those subscriptions again.
 * When both tags are bound, the handler reads whichever has the newer timestamp. A change to any
 * listed property re-serializes the shape, and the data item is rewritten only when that
 * property's value differs.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Media;
using IS.Communication;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;
using IS.Controls;
using IS.Core;
using IS.Helper;

namespace IS.Runtime
{
    public class ISRuntimeCanvasAlarm : ISCanvasAlarm, IISCanvasShapeSetter
    {
        /// <summary>
        /// Only dependency property changes named here lead to re-serialization in
        /// OnPropertyChanged; the names match the attributes Serialize writes.
        /// </summary>
        readonly List<string> PropertyNames = new List<string>
                                                  {
                                                      "Width", "Height", "X",
                                                      "Y", "AlarmValue1",
                                                      "AlarmValue2", "AlarmFill1",
                                                      "AlarmFill2", "AlarmTag",
                                                      "DefaultText", "AlarmText1",
                                                      "AlarmText2", "FontAutoSize", "FontSize", "ShapeName", "FontFamily", "CornerRadius","AlarmTag2"
                                                  };
        
        public ISRuntimeCanvasAlarm(Project p)
        {
            // The "MyButton" style is applied only when the project enables mouse-over
            // highlighting; FindResource throws if no such resource can be found.
            if (p.Globals.HighlightMouseOver)
                this.Style = (Style)this.FindResource("MyButton");
     
            // Transparent is also the background used while the value lies between the two alarm
            // limits.
            this.Background = Brushes.Transparent;
        }

        protected override ISScreen GetScreen(string name)
        {
            // This shape does no screen lookup: every name yields null.
            return null;
        }

        public void SetVariables(Variables variables)
        {
            // Runs before the tag checks below, so AlarmTag and AlarmTag2 are read after the
            // variables have been applied.
            ISCanvasShapeSetter.SetVariables(this, variables);

            bool registered = false;

            if (AlarmTag is Variable)
            {
                (AlarmTag as Variable).PropertyChanged += ISRuntimeCanvasAlarm_PropertyChanged;
                registered = true;
            }
            if (AlarmTag2 is Variable)
            {
                (AlarmTag2 as Variable).PropertyChanged += ISRuntimeCanvasAlarm_PropertyChanged;
                registered = true;
            }

            // Calling the handler directly with a "Value" change paints the current state without
            // waiting for the first tag update; the handler ignores the null sender.
            if (registered)
                ISRuntimeCanvasAlarm_PropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs("Value"));
        }

        public void SetAlarms(AlarmVariables alarms)
        {

        }

        public override void Dispose()
        {
            base.Dispose();

            // The tags outlive the screen, so their handlers are removed with the shape.
            if (AlarmTag is Variable)
            {
                (AlarmTag as Variable).PropertyChanged -= ISRuntimeCanvasAlarm_PropertyChanged;
            }
            if (AlarmTag2 is Variable)
            {
                (AlarmTag2 as Variable).PropertyChanged -= ISRuntimeCanvasAlarm_PropertyChanged;
            }
        }

        /// <summary>
        /// Picks the source tag, then classifies its value as a double. With AlarmValue1=10 and
        /// AlarmValue2=90: 5 gives AlarmFill1/AlarmText1, 95 gives AlarmFill2/AlarmText2, and 50
        /// gives transparent/DefaultText. The lower limit is tested first, so it wins when both
        /// tests would match.
        /// </summary>
        void ISRuntimeCanvasAlarm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Variable variable = null;
            if (this.AlarmTag is Variable && this.AlarmTag2 is Variable)
            {
                // When the timestamps are equal, AlarmTag is used.
                if ((this.AlarmTag as Variable).Timestamp >= (this.AlarmTag2 as Variable).Timestamp)
                    variable = this.AlarmTag as Variable;
                else
                    variable = this.AlarmTag2 as Variable;
            }
            else if (this.AlarmTag is Variable)
            {
                variable = this.AlarmTag as Variable;
            }
            else if (this.AlarmTag2 is Variable)
            {
                variable = this.AlarmTag2 as Variable;
            }
            
            // With no bound tag, the current background and text are left unchanged.
            if (variable == null) return;

            // Only Value notifications change the display; any other property name is ignored.
            if (e.PropertyName == "Value")
            {
                if (variable.Value.ConvertTo<double>() < this.AlarmValue1)
                {
                    this.Background = this.AlarmFill1;
                    this.Content = this.AlarmText1;
                }
                else if (variable.Value.ConvertTo<double>() >= this.AlarmValue2)
                {
                    this.Background = this.AlarmFill2;
                    this.Content = this.AlarmText2;
                }
                else
                {
                    this.Background = Brushes.Transparent;
                    this.Content = this.DefaultText;
                }
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // UnloadedPending changes return before the serialization check.
            if (e.Property.Name.Equals("UnloadedPending", System.StringComparison.InvariantCultureIgnoreCase))
                return;

            // The whole shape is serialized on each listed change. IsDifferentPropertyValue
            // receives the property name, the stored data and the new data. UpdateDataItem runs
            // only when a difference is reported.
            if (this.PropertyNames.Contains(e.Property.Name))
            {
                StringBuilder sb = new StringBuilder();
                this.Serialize(sb);
                string data = sb.ToString();

                AOTXmlDataHelper helper = new AOTXmlDataHelper();
                if (helper.IsDifferentPropertyValue(e.Property.Name, this.DataItem.Data, data))
                    this.UpdateDataItem(data); 
            }
        }

        public override void Serialize(StringBuilder sb)
        {
            try
            {
                // Size and position are stored as fractions of the canvas's actual size; e.g.
                // Width 200 on an 800-wide canvas is written as 0.25. With no canvas or a zero
                // size the divisor is 1, so absolute values are written.
                double parentWidth = this.Canvas == null ? 1 : ((FrameworkElement)this.Canvas).ActualWidth;
                double parentHeight = this.Canvas == null ? 1 : ((FrameworkElement)this.Canvas).ActualHeight;
                if (parentWidth == 0) parentWidth = 1;
                if (parentHeight == 0) parentHeight = 1;

                string backgroundImagePath = null;
                // Only an ISProjectCanvas supplies an image folder; otherwise null is passed to
                // the brush serializers.
                if(this.Canvas is ISProjectCanvas)
                    backgroundImagePath = (this.Canvas as ISProjectCanvas).Project.TempFolderImagesPath;

                // Placeholders are not in attribute order (ShapeName is {14}, AlarmTag2 is {17}),
                // so a new attribute needs the next free index. Numbers use the invariant culture,
                // texts go through ChangeSpecialCharacters(true), and each tag is written as its
                // ID, or empty when null.
                sb.AppendLine(string.Format("<Alarm Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" ShapeName=\"{14}\" AlarmValue1=\"{4}\" "
                                                         + "AlarmValue2=\"{5}\" AlarmFill1=\"{6}\" AlarmFill2=\"{7}\" AlarmTag=\"{8}\" AlarmTag2=\"{17}\" DefaultText=\"{9}\" "
                                                         + "AlarmText1=\"{10}\" AlarmText2=\"{11}\" FontAutoSize=\"{12}\" FontSize=\"{13}\" FontFamily=\"{15}\" CornerRadius=\"{16}\" />",

                                            (this.Width / parentWidth).ToString(CultureInfo.InvariantCulture),
                                            (this.Height / parentHeight).ToString(CultureInfo.InvariantCulture),
                                            (this.X / parentWidth).ToString(CultureInfo.InvariantCulture),
                                            (this.Y / parentHeight).ToString(CultureInfo.InvariantCulture),
                                            this.AlarmValue1.ToString(CultureInfo.InvariantCulture),
                                            this.AlarmValue2.ToString(CultureInfo.InvariantCulture),
                                            this.AlarmFill1.Serialize(backgroundImagePath), this.AlarmFill2.Serialize(backgroundImagePath),
                                            this.AlarmTag == null ? "" : this.AlarmTag.ID.ToString(),
                                            this.DefaultText.ChangeSpecialCharacters(true), 
                                            this.AlarmText1.ChangeSpecialCharacters(true),
                                            this.AlarmText2.ChangeSpecialCharacters(true), this.FontAutoSize, this.FontSize.ToString(CultureInfo.InvariantCulture),
                                            this.ShapeName.ChangeSpecialCharacters(true), this.FontFamily, this.CornerRadius.ToString(CultureInfo.InvariantCulture),
                                            this.AlarmTag2 == null ? "" : this.AlarmTag2.ID.ToString()));
            }
            catch (System.Exception ex)
            {
                // All arguments are built before AppendLine, so a failure appends nothing for this
                // shape; the error is logged with the shape name and not rethrown.
                string message = string.Format("Serializing ... '{0}'.", this.ShapeName);
                Logs.CurrentLog.AddNew(message, LogType.ERROR);
                ex.WriteLine();
            }
        }

       
    }
}
