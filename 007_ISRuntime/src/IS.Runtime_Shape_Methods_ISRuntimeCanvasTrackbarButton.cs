/*
 * Runtime trackbar shape that links its slider Value to one variable in both directions and keeps
 * its XML data item current. SetVariables resolves tags, subscribes to the variable's
 * PropertyChanged, sets the starting Value and only then hooks ValueChanged, so the starting value
 * is not echoed back. When the variable changes, the new value is copied into Value under the
 * updatingFromVariable flag, which the ValueChanged handler checks. Changes to saved properties
 * re-serialize the shape and replace the data item only when the stored attribute differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.ComponentModel;
using System.Globalization;

using IS.Controls;
using IS.Communication;
using IS.Core;
using IS.Helper;

using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;

namespace IS.Runtime
{
    public class ISRuntimeCanvasTrackbarButton : ISCanvasTrackbarButton, IISCanvasShapeSetter
    {
        private readonly List<string> PropertyNames = new List<string> { "Width", "Height", "X", "Y", "HysysTag", "Minimum", "Maximum", "ShapeName", "TickFrequency" };
        /// <summary>
        /// True only while a variable change is being copied into Value; this breaks the variable
        /// to slider to variable loop.
        /// </summary>
        private bool updatingFromVariable;

        #region Constructor
        /// <summary>
        /// Standard constructor.
        /// </summary>
        public ISRuntimeCanvasTrackbarButton(Project p)
        {
            
        }
        #endregion

        void ISRuntimeCanvasTrackbarButton_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // User moves are written to Value_ToSave, not Value. HysysTag is a Variable here
            // because the handler is attached only after that check in SetVariables.
            if (updatingFromVariable) return;
            (this.HysysTag as Variable).Value_ToSave = this.Value;
        }

        void variable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value" && this.HysysTag is Variable)
            {
                updatingFromVariable = true;
                try
                {
                    this.Value = (this.HysysTag as Variable).Value.ConvertTo<double>();
                }
                finally
                {
                    // The finally resets the flag even if ConvertTo throws, so later user moves
                    // still reach the variable.
                    updatingFromVariable = false;
                }
            }
        }

        protected override ISScreen GetScreen(string name)
        {
            return null;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase)) return;

            if (PropertyNames.Contains(e.Property.Name))
            {
                var xml = new StringBuilder();
                this.Serialize(xml);

                var xmlString = xml.ToString();

                // Compares only the changed property between the stored XML and the fresh XML, so
                // re-setting an unchanged value does not rewrite the data item.
                if (new AOTXmlDataHelper().IsDifferentPropertyValue(e.Property.Name, this.DataItem.Data, xmlString))
                {
                    this.UpdateDataItem(xmlString);
                }
            }
        }

        public override void Serialize(StringBuilder sb)
        {
            var cWidth = (this.Canvas == null ? 1 : this.Canvas.ActualWidth);
            var cHeight = (this.Canvas == null ? 1 : this.Canvas.ActualHeight);

            // A canvas that has not been laid out yet reports ActualWidth 0; falling back to 1
            // avoids dividing by zero and writes absolute values instead of fractions.
            if (cWidth == 0) cWidth = 1d;
            if (cHeight == 0) cHeight = 1d;

            // Geometry is stored as fractions of the canvas, so Width 200 on an 800-wide canvas is
            // written as 0.25. An unbound tag writes an empty Tag attribute.
            sb.AppendLine(string.Format("<TrackbarButton Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" Tag=\"{4}\" Minimum=\"{5}\" Maximum=\"{6}\" ShapeName=\"{7}\" TickFrequency=\"{8}\"/>", (this.Width / cWidth).ToString(CultureInfo.InvariantCulture), (this.Height / cHeight).ToString(CultureInfo.InvariantCulture), (this.X / cWidth).ToString(CultureInfo.InvariantCulture), (this.Y / cHeight).ToString(CultureInfo.InvariantCulture), this.HysysTag == null ? "" : this.HysysTag.ID.ToString(), this.Minimum.ToString(CultureInfo.InvariantCulture), this.Maximum.ToString(CultureInfo.InvariantCulture), this.ShapeName.ChangeSpecialCharacters(true), this.TickFrequency.ToString(CultureInfo.InvariantCulture)));
        }

        public void SetVariables(Variables variables)
        {
            ISCanvasShapeSetter.SetVariables(this, variables);

            var tag = this.HysysTag as Variable;
            if (tag == null) return;

            tag.PropertyChanged += new PropertyChangedEventHandler(variable_PropertyChanged);

            // This first sync runs before ValueChanged is hooked, so this assignment is not
            // written back to the variable.
            this.Value = tag.Value.ConvertTo<double>();

            this.ValueChanged += new RoutedPropertyChangedEventHandler<double>(ISRuntimeCanvasTrackbarButton_ValueChanged);
        }

        public void SetAlarms(AlarmVariables alarms)
        {

        }

        public override void Dispose()
        {
            base.Dispose();

            // The tags outlive the screen, so their handlers are removed with the shape.
            if (this.HysysTag is Variable)
            {
                (this.HysysTag as Variable).PropertyChanged -= variable_PropertyChanged;
            }
        }
    }
}
