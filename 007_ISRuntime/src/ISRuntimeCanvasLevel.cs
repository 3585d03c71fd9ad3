/*
 * Runtime level bar that fills part of its rectangle in proportion to a tag's value between
 * MinValue and MaxValue, choosing one of three brushes by threshold. SetVariables resolves
 * LevelTag and subscribes to its PropertyChanged. Each Value change flips TriggerRedraw, whose
 * AffectsRender metadata makes WPF run OnRender again with the new value. Dispose detaches that
 * handler. Like the other runtime shapes, any change to a listed property rebuilds a `Level` XML
 * element and stores it only when it differs from the data item.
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
    public class ISRuntimeCanvasLevel : ISCanvasLevel, IISCanvasShapeSetter
    {
        /// <summary>
        /// Names of the dependency properties whose change triggers re-serialization in
        /// OnPropertyChanged.
        /// </summary>
        private readonly List<string> PropertyNames = new List<string>() { "Width", "Height", "X", "Y", "LevelTag", "LevelFill1", "LevelFill2", "LevelValue1", "LevelValue2", "Orientation", "MinValue", "MaxValue", "Fill", "Stroke", "ShapeName" };

        public ISRuntimeCanvasLevel(Project p)
        {
        }

        /// <summary>
        /// The bool's value carries no meaning. Flipping it changes the property, and AffectsRender
        /// then invalidates the visual so OnRender runs again.
        /// </summary>
        public static readonly DependencyProperty TriggerRedrawProperty =
            DependencyProperty.Register("TriggerRedraw", typeof(bool), typeof(ISRuntimeCanvasLevel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public bool TriggerRedraw
        {
            get
            {
                return (bool)GetValue(TriggerRedrawProperty);
            }
            set
            {
                SetValue(TriggerRedrawProperty, value);
            }
        }

        // *************************
        //    Override de metodos
        // *************************

        #region OVERRIDE DE METODOS

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            Variable v = this.LevelTag as Variable;
            // Only the base drawing is done unless LevelTag resolves to a Variable.
            if (v == null) return;

            double MaxMinDif = MaxValue - MinValue;
            // Equal limits would divide by zero, so nothing extra is drawn.
            if (MaxMinDif == 0) return;

            // Values below MinValue are raised to it, then mapped to a 0..1 fraction. For example,
            // with min 0 and max 200, a value of 50 gives 0.25, while 250 gives 1.25, which is
            // logged and clamped to 1.
            double level = Injection.ConvertTo<double>(v.Value);
            if (level < MinValue) level = MinValue;

            level = (level - MinValue) / MaxMinDif;
            if (level > 1)
            {
                Logs.CurrentLog.AddNew("The '{0}' level control does not seem to be correct.", LogType.Error);
                level = 1;
            }

            Brush fill = this.Fill;

            // The brush is chosen from the raw value, not the fraction, and LevelValue2 is tested
            // first; the comparison is strictly greater than. With thresholds 30 and 70, a value
            // of 80 uses LevelFill2, 50 uses LevelFill1, and 30 stays on Fill.
            if (Injection.ConvertTo<double>(v.Value) > this.LevelValue2) fill = this.LevelFill2;
            else if (Injection.ConvertTo<double>(v.Value) > this.LevelValue1) fill = this.LevelFill1;

            // Horizontal fills from the left; any other orientation fills from the bottom up.
            if (this.Orientation == Orientation.Horizontal)
            {
                // The filled part spans Width*level from the left edge, and the rest is outlined
                // in a transparent rectangle.
                drawingContext.DrawRectangle(fill,
                       new Pen(this.Stroke, this.StrokeThickness),
                       new Rect(0, 0, this.Width * level, this.Height));

                drawingContext.DrawRectangle(Brushes.Transparent,
                    new Pen(this.Stroke, this.StrokeThickness),
                    new Rect(this.Width * level, 0, this.Width, this.Height));
            }
            else
            {
                // The empty top part, Height*(1-level) tall, is outlined transparent, and the fill
                // runs from there to the bottom. With height 100 and level 0.25, the empty part
                // covers 0..75 and the fill covers 75..100.
                drawingContext.DrawRectangle(Brushes.Transparent,
                    new Pen(this.Stroke, this.StrokeThickness),
                    new Rect(0, 0, this.Width, this.Height * (1 - level)));

                drawingContext.DrawRectangle(fill,
                       new Pen(this.Stroke, this.StrokeThickness),
                       new Rect(0, this.Height * (1 - level), this.Width, this.Height * level));
            }
        }

        /// <summary>
        /// Returns null for every name.
        /// </summary>
        protected override ISScreen GetScreen(string name)
        {
            return null;
        }

        #endregion OVERRIDE METODOS

        #region OBTENCION DE VARIABLES

        public void SetVariables(Variables variables)
        {
            ISCanvasShapeSetter.SetVariables(this, variables);
            // The handler is attached only to a Variable tag; Dispose removes the same handler.
            if (this.LevelTag is Variable)
            {
                (this.LevelTag as Variable).PropertyChanged += new PropertyChangedEventHandler(ISRuntimeCanvasLevel_PropertyChanged);
            }
        }

        #endregion OBTENCION DE VARIABLES

        #region OBTENCION DE ALARMAS

        /// <summary>
        /// Empty body, so alarms do not affect the bar.
        /// </summary>
        public void SetAlarms(AlarmVariables alarms)
        {
        }

        #endregion OBTENCION DE ALARMAS

        public override void Dispose()
        {
            base.Dispose();

            // The tags outlive the screen, so their handlers are removed with the shape.
            if (this.LevelTag is Variable)
            {
                (this.LevelTag as Variable).PropertyChanged -= ISRuntimeCanvasLevel_PropertyChanged;
            }
        }

        void ISRuntimeCanvasLevel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(this.LevelTag is Variable)) return;
            // Only Value notifications force a redraw; other property notifications from the tag
            // are ignored.
            if (e.PropertyName == "Value")
            {
                this.TriggerRedraw = !this.TriggerRedraw;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            if (PropertyNames.Contains(e.Property.Name))
            {
                StringBuilder builder = new StringBuilder();
                this.Serialize(builder);
                string xml = builder.ToString();
                // The XML is compared with the stored data for the changed property, so
                // UpdateDataItem runs only on a real difference.
                if (new AOTXmlDataHelper().IsDifferentPropertyValue(e.Property.Name, this.DataItem.Data, xml))
                {
                    this.UpdateDataItem(xml);
                }

            }
        }

        public override void Serialize(StringBuilder sb)
        {
            // A null or zero-sized canvas divides by 1, which keeps the fractions finite.
            double cw = (this.Canvas == null) ? 1 : this.Canvas.ActualWidth;
            double ch = (this.Canvas == null) ? 1 : this.Canvas.ActualHeight;

            if (cw == 0) cw = 1;
            if (ch == 0) ch = 1;

            string folderpath = null;

            if (this.Canvas is ISProjectCanvas)
            {
                folderpath = (this.Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
            }

            // LevelTag is written as the tag's ID, or empty when unset. Thresholds and limits use
            // the invariant culture, so decimals always use a dot. ShapeName is placeholder 14
            // even though it appears early in the element.
            sb.AppendLine(string.Format("<Level Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\"  ShapeName=\"{14}\" LevelTag=\"{4}\"  LevelFill1=\"{5}\" LevelFill2=\"{6}\" LevelValue1=\"{7}\" LevelValue2=\"{8}\" Orientation=\"{9}\" MinValue=\"{10}\" MaxValue=\"{11}\"  Fill=\"{12}\" Stroke=\"{13}\"/>",
            (this.Width / cw).ToString(CultureInfo.InvariantCulture), (this.Height / ch).ToString(CultureInfo.InvariantCulture), (this.X / cw).ToString(CultureInfo.InvariantCulture), (this.Y / ch).ToString(CultureInfo.InvariantCulture), (this.LevelTag == null ? "" : this.LevelTag.ID.ToString()), Injection.Serialize(this.LevelFill1, folderpath), Injection.Serialize(this.LevelFill2, folderpath), this.LevelValue1.ToString(CultureInfo.InvariantCulture), this.LevelValue2.ToString(CultureInfo.InvariantCulture), this.Orientation.ToString(), this.MinValue.ToString(CultureInfo.InvariantCulture), this.MaxValue.ToString(CultureInfo.InvariantCulture), Injection.Serialize(this.Fill, folderpath), Injection.Serialize(this.Stroke, folderpath), Injection.ChangeSpecialCharacters(this.ShapeName, true)));
        }
    }
}
