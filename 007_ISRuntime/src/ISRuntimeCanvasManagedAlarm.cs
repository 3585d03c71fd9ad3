/*
 * A runtime alarm indicator on a canvas: it attaches to a live alarm variable, switches its
 * background between FillActive and FillInactive as that alarm's status changes, and writes its
 * layout into its data item as an XML fragment. SetAlarms must run to connect the shape to a live
 * AlarmVariable, and Dispose detaches the handler added there. Changes to the listed properties
 * trigger Serialize, and the result is stored only when it differs from the data already held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IS.Helper;
using IS.Core;
using System.Windows.Markup;
using System.Globalization;
using System.Windows.Controls.Primitives;
using IS.Communication;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;
using IS.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace IS.Runtime
{
    public class ISRuntimeCanvasManagedAlarm : ISCanvasManagedAlarm, IISCanvasShapeSetter
    {
        /// <summary>
        /// Only changes to these property names trigger re-serialization in OnPropertyChanged, so
        /// changes to CornerRadius, Flash or the fills are not written back by that path.
        /// </summary>
        readonly List<String> _PropertyNames = new List<string>() {  "Width", "Height", "X", "Y", "Foreground", "Background", "ActionTag", "StatusTag", "OnActionValue", "OnFillColour", "OnText", "OffActionValue", "OffFillColour", "OffText", "Text", "FontAutoSize", "FontSize", "ShapeName", "FontFamily", "StatusTag2", "Alarm" };

        public ISRuntimeCanvasManagedAlarm(Project p)
        {
            // Stays transparent until a status event sets FillActive or FillInactive.
            Background = Brushes.Transparent;
        }

        protected override ISScreen GetScreen(String name)
        {
            // The runtime shape resolves no screens by name and always returns null.
            return null;
        }

        public void SetVariables(Variables variables)
        {
            ISCanvasShapeSetter.SetVariables(this, variables);
        }

        public void SetAlarms(AlarmVariables alarms)
        {
            // With no configured alarm there is no ID to match, and no handler is attached.
            if (Alarm == null)
                return;

            // Replaces the configured alarm with the live entry that has the same ID; if none
            // matches, Alarm becomes null and the shape stays unbound.
            Alarm = alarms.Where(a => ((Alarm)a).ID == Alarm.ID).FirstOrDefault();

            Boolean Changed = false;
            if (Alarm is AlarmVariable)
            {
                (Alarm as AlarmVariable).PropertyChanged += ISRuntimeCanvasManagedAlarm_PropertyChanged;
                Changed = true;
            }
            // Raises one synthetic Status change so the colour shows the alarm's current state
            // without waiting for its first real event.
            if (Changed)
                ISRuntimeCanvasManagedAlarm_PropertyChanged(null, new PropertyChangedEventArgs("Status"));
        }

        public override void Dispose()
        {
            base.Dispose();

            // The live alarm outlives the screen, so its handler is removed with the shape.
            if (Alarm is AlarmVariable)
            {
                (Alarm as AlarmVariable).PropertyChanged -= ISRuntimeCanvasManagedAlarm_PropertyChanged;
            }
        }

        private void ISRuntimeCanvasManagedAlarm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reads Alarm instead of sender, because the first call from SetAlarms passes null as
            // sender.
            var a = Alarm as AlarmVariable;

            if (a == null)
                return;

            if (e.PropertyName == "Status")
            {
                // Starts as true so any case not handled below falls through to the inactive fill;
                // for example, an Acknowledged Warning alarm gets FillActive, while the same alarm
                // in NoAlarm gets FillInactive.
                Boolean err = true;
                // Only the Critical and Warning priorities, in the NotAcknowledged or Acknowledged state, use
                // FillActive; every other combination uses FillInactive.
                if (a.Status == AlarmStatuses.NotAcknowledged || a.Status == AlarmStatuses.Acknowledged)
                {
                    if (a.Priority == AlarmPriorities.Critical)
                    {
                        Background = FillActive;
                        Content = DefaultText;
                        err = false;
                    }
                    else if (a.Priority == AlarmPriorities.Warning)
                    {
                        Background = FillActive;
                        Content = DefaultText;
                        err = false;
                    }
                }
                if (err)
                {
                    Background = FillInactive;
                    Content = DefaultText;
                }
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase)) { return; }
            if (this._PropertyNames.Contains(e.Property.Name))
            {
                StringBuilder sb = new StringBuilder();
                Serialize(sb);
                string settings = sb.ToString();

                AOTXmlDataHelper aotXmlDataHelper = new AOTXmlDataHelper();

                // Compares the new settings with the stored data for this one property only, so
                // writes that would change nothing are skipped.
                if (aotXmlDataHelper.IsDifferentPropertyValue(e.Property.Name, this.DataItem.Data, settings))
                {
                    UpdateDataItem(settings);
                }
            }
        }

        public override void Serialize(StringBuilder sb)
        {
            // Sizes and positions are stored as fractions of the canvas size. With no canvas, or a
            // canvas with zero width or height, the divisor is 1 and the raw values are written.
            // For example, a Width of 200 on a canvas 800 wide is stored as 0.25.
            double W = Canvas == null ? 1 : Canvas.ActualWidth;
            double H = Canvas == null ? 1 : Canvas.ActualHeight;

            if (W == 0) W = 1;
            if (H == 0) H = 1;

            // Stays null outside an ISProjectCanvas, and the brushes are then serialized with no
            // images folder.
            String imagesFolder = null;
            if (this.Canvas is ISProjectCanvas)
                imagesFolder = (this.Canvas as ISProjectCanvas).Project.TempFolderImagesPath;

            // Width, Height, X, Y, FontSize and CornerRadius are formatted with the invariant
            // culture so the output does not depend on locale, and ShapeName and DefaultText pass
            // through ChangeSpecialCharacters before they go into attributes.
            sb.AppendLine(String.Format(@"<ManagedAlarm Width=""{0}"" Height=""{1}"" X=""{2}"" Y=""{3}"" Alarm=""{4}"" ShapeName=""{5}"" DefaultText=""{6}"" FontAutoSize=""{7}"" FontSize=""{8}"" FontFamily=""{9}"" CornerRadius=""{10}"" FillActive=""{11}"" FillInactive=""{12}"" Flash=""{13}"" />",
                    (this.Width / W).ToString(CultureInfo.InvariantCulture),
                    (this.Height / H).ToString(CultureInfo.InvariantCulture),
                    (this.X / W).ToString(CultureInfo.InvariantCulture),
                    (this.Y / H).ToString(CultureInfo.InvariantCulture),
                    Alarm == null ? "" : this.Alarm.ID.ToString(),
                    Injection.ChangeSpecialCharacters(ShapeName, true),
                    Injection.ChangeSpecialCharacters(DefaultText, true),
                    this.FontAutoSize,
                    this.FontSize.ToString(CultureInfo.InvariantCulture),
                    FontFamily,
                    CornerRadius.ToString(CultureInfo.InvariantCulture),
                    Injection.Serialize(FillActive, imagesFolder),
                    Injection.Serialize(FillInactive, imagesFolder),
                    Flash));

        }
    }
}
