/*
 * Runtime rectangle shape that keeps its stored XML description in step with its geometry, fill,
 * stroke and name. When one of the listed properties changes, OnPropertyChanged reserializes the
 * whole shape and calls UpdateDataItem only if that property's attribute differs from the stored
 * data. For variables it only passes itself to ISCanvasShapeSetter.SetVariables, and alarms have
 * no effect.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using IS.Communication;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;
using IS.Controls;
using IS.Core;
using IS.Helper;

namespace IS.Runtime
{
    public class ISRuntimeCanvasRectangle : ISCanvasRectangle, IISCanvasShapeSetter
    {
        #region Properties
        /// <summary>
        /// These names match, one to one, the eight attributes that Serialize writes, so each
        /// change can be compared by attribute name.
        /// </summary>
        private readonly List<string> PropertyNames = new List<string> { "Width","Height","X","Y","Fill","Stroke","ShapeName","StrokeThickness" };
        #endregion

        #region Constructors
        public ISRuntimeCanvasRectangle(Project p)
        {
            
        }
        #endregion
        #region Functions
        protected override ISScreen GetScreen(string name)
        {
            return null;
        }

        public void SetVariables(Variables variables)
        {
            ISCanvasShapeSetter.SetVariables(this, variables);
        }

        public void SetAlarms(AlarmVariables alarms)
        {
            
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // UnloadedPending changes return before any serialization.
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase)) return;

            if (PropertyNames.Contains(e.Property.Name))
            {
                var sb = new StringBuilder();
                Serialize(sb);
                string newData = sb.ToString();

                AOTXmlDataHelper _AOTXmlDataHelper = new AOTXmlDataHelper();
                string oldData = DataItem.Data;

                bool ret = _AOTXmlDataHelper.IsDifferentPropertyValue(e.Property.Name, oldData, newData);
                if (ret)
                {
                    UpdateDataItem(newData);
                }
            }
        }

        /// <summary>
        /// Writes one Rectangle element. Size and position are stored as fractions of the canvas
        /// actual size, with a divisor of 1 when the canvas is missing or zero-sized; for example,
        /// Width 100 on a canvas 400 wide becomes 0.25. Brushes go through Injection.Serialize with
        /// the project's temp images path.
        /// </summary>
        public override void Serialize(StringBuilder sb)
        {
            double cw = Canvas == null ? 1 : Canvas.ActualWidth;
            double ch = Canvas == null ? 1 : Canvas.ActualHeight;
            if (cw == 0) cw = 1;
            if (ch == 0) ch = 1;
            string temppath = null;
            if (Canvas is ISProjectCanvas) temppath = (Canvas as ISProjectCanvas).Project.TempFolderImagesPath;

            // Index {6} is ShapeName and {7} is StrokeThickness, so the arguments follow index
            // order rather than attribute order.
            sb.AppendLine(string.Format("<Rectangle Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" ShapeName=\"{6}\"  Fill=\"{4}\"  Stroke=\"{5}\" StrokeThickness=\"{7}\" />",
                (Width / cw).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (Height / ch).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (X / cw).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (Y / ch).ToString(System.Globalization.CultureInfo.InvariantCulture),
                Injection.Serialize(Fill, temppath), Injection.Serialize(Stroke, temppath),
                Injection.ChangeSpecialCharacters(ShapeName, true),
                StrokeThickness.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }
        #endregion
    }
}
