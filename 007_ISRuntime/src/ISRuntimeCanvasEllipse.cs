/*
 * Keeps an ellipse shape's stored XML in step with its size, position, brushes and name. Each
 * listed property change re-serializes the shape, and the data item is updated only when
 * AOTXmlDataHelper finds that property's value changed. Screen lookup always returns null, and no
 * alarms are bound.
 */
using IS.Communication;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;
using IS.Controls;
using IS.Core;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace IS.Runtime
{
    public class ISRuntimeCanvasEllipse : ISCanvasEllipse, IISCanvasShapeSetter
    {
        readonly List<string> PropertyNames = new List<string> { "Width", "Height", "X", "Y", "Fill", "Stroke", "ShapeName" };

        /// <summary>
        /// The project argument is not used by this shape.
        /// </summary>
        public ISRuntimeCanvasEllipse(Project p)
        {
        }

        protected override ISScreen GetScreen(string name)
        {
            return null;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
                return;

            // Only these seven property names trigger a comparison. UnloadedPending and all other
            // properties are ignored.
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
            // Example: on a 1000 by 500 canvas, an ellipse 100 high at Y 250 is written as Height
            // 0.2 and Y 0.5. A missing canvas or a zero size leaves the values unscaled.
            double width = this.Canvas == null ? 1 : this.Canvas.ActualWidth;
            double height = this.Canvas == null ? 1 : this.Canvas.ActualHeight;

            if (width == 0)
                width = 1;

            if (height == 0)
                height = 1;

            string tempFolder = null;

            if (this.Canvas is ISProjectCanvas)
            {
                tempFolder = (this.Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
            }

            sb.AppendLine(string.Format("<Ellipse Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\"  ShapeName=\"{6}\" Fill=\"{4}\"  Stroke=\"{5}\" />",
                                      (this.Width / width).ToString(CultureInfo.InvariantCulture),
                                      (this.Height / height).ToString(CultureInfo.InvariantCulture),
                                      (this.X / width).ToString(CultureInfo.InvariantCulture),
                                      (this.Y / height).ToString(CultureInfo.InvariantCulture),
                                      IS.Helper.Injection.Serialize(this.Fill, tempFolder),
                                      IS.Helper.Injection.Serialize(this.Stroke, tempFolder),
                                      this.ShapeName.ChangeSpecialCharacters(true)));
        }

        /// <summary>
        /// Binding is left to ISCanvasShapeSetter. Unlike the controller and the action button, the
        /// ellipse sets no tooltip.
        /// </summary>
        public void SetVariables(Variables variables)
        {
            ISCanvasShapeSetter.SetVariables(this, variables);
        }

        public void SetAlarms(AlarmVariables alarms)
        {
        }
    }
}
