/*
 * Keeps a managed alarm shape in the editor in step with its stored XML. On each property change,
 * OnPropertyChanged refreshes ShapeName from a tag property marked with MasterTagAttribute. Then,
 * if the property is listed in PropertyNames, it rebuilds the XML with Serialize and passes it to
 * UpdateDataItem when the stored value differs. Serialize stores size and position as fractions of
 * the canvas, so the XML does not depend on the size of the canvas it was saved from.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IS.Controls;
using IS.Helper;
using Unity;
using IS.Core;
using System.Text;

namespace IS.Editor
{
    public class ISEditorCanvasManagedAlarm : ISCanvasManagedAlarm
    {
        #region private properties

        /// <summary>
        /// Only a change to one of these properties re-serializes the shape. A property that
        /// Serialize writes but that is missing from this list is saved only when some listed
        /// property changes.
        /// </summary>
        private readonly List<string> PropertyNames = new List<string>()
        {
            "Width", 
            "Height", 
            "X", 
            "Y", 
            "Flash", 
            "DefaultText", 
            "FontAutoSize", 
            "FontSize", 
            "ShapeName",
            "FontFamily",
            "CornerRadius",
            "Alarm",
            "FillActive",
            "FillInactive"
        };
        #endregion

        #region protected methods

        /// <summary>
        /// Matches screen IDs against name ignoring case, by lowercasing both sides. Returns null
        /// for an empty name, for a canvas that is not an ISEditorCanvas, or when nothing matches;
        /// with several matches the first one wins.
        /// </summary>
        protected override ISScreen GetScreen(string name)
        {
            if (string.IsNullOrEmpty(name) || !(this.Canvas is ISEditorCanvas))
                return null;
            return (this.Canvas as ISEditorCanvas).Screens.FirstOrDefault(
                                    s => s.ID.ToString().ToLower() == name.ToLower());
        }

        /// <summary>
        /// Any instance the base class creates through this factory is an editor shape too, with
        /// this class's serialization and change tracking.
        /// </summary>
        protected override ISCanvasManagedAlarm CreateInstance()
        {
            return new ISEditorCanvasManagedAlarm();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // exit if unload is pending
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
                return;

            // make sure the shape name is up-to-date
            if (!string.IsNullOrEmpty(this.ShapeName))
            {
                // A Tag-typed property changed. If it carries MasterTagAttribute, ShapeName is
                // regenerated from the current name and that tag, and an empty result keeps the
                // old name.
                if (typeof(Tag).IsAssignableFrom(e.Property.PropertyType))
                {
                    var property = this.GetType().GetProperty(e.Property.Name);
                    if (property != null && property.GetCustomAttributes(typeof(MasterTagAttribute), true).Length > 0)
                    {
                        var shapeName = IS.Core.Tag.generateShapeName(this.ShapeName, property.GetValue(this, null) as Tag);
                        if (!string.IsNullOrEmpty(shapeName))
                            this.ShapeName = shapeName;
                    }
                }
                else if (e.Property.Name == "ShapeName")
                {
                    // Only the first tag property with MasterTagAttribute is used, and the loop
                    // stops there whatever the result. Assigning ShapeName runs this handler again
                    // only if the value really changed, so the repeat ends once the generated name
                    // equals the current one.
                    foreach (var property in this.GetType().GetProperties())
                    {
                        if (typeof(Tag).IsAssignableFrom(property.PropertyType) && property.GetCustomAttributes(typeof(MasterTagAttribute), true).Length > 0)
                        {
                            var shapeName = IS.Core.Tag.generateShapeName(this.ShapeName, property.GetValue(this, null) as Tag);
                            if (string.IsNullOrEmpty(shapeName))
                                break;
                            this.ShapeName = shapeName;
                            break;
                        }
                    }
                }
            }


            if (PropertyNames.Contains(e.Property.Name))
            {
                StringBuilder sb = new StringBuilder();
                this.Serialize(sb);
                var serializedShape = sb.ToString();
                // The helper compares only the changed property between DataItem.Data and the
                // freshly built XML. A change that leaves the saved value the same therefore
                // writes nothing.
                if (new AOTXmlDataHelper().IsDifferentPropertyValue(e.Property.Name, this.DataItem.Data, serializedShape))
                    this.UpdateDataItem(serializedShape);
            }
        }
        #endregion

        #region Overrides of ISCanvasShape

        public override void Serialize(StringBuilder sb)
        {
            // Example: a shape of width 200 at X 100 on an 800-wide canvas is written as Width
            // 0.25 and X 0.125. With no canvas, or with ActualWidth 0, the divisor is 1 and raw
            // pixel values are written.
            var canvasWidth = this.Canvas == null ? 1 : this.Canvas.ActualWidth;
            var canvasHeight = this.Canvas == null ? 1 : this.Canvas.ActualHeight;
            if (canvasWidth == 0)
                canvasWidth = 1;
            if (canvasHeight == 0)
                canvasHeight = 1;


            // need to copy colours
            string tempFolderPath = null;
            // The images folder passed to Injection.Serialize for both fill brushes is known only
            // on an ISProjectCanvas that has a Project; otherwise null is passed.
            ISProjectCanvas projectCanvas = this.Canvas as ISProjectCanvas;
            if (projectCanvas != null && projectCanvas.Project != null)
            {
                tempFolderPath = projectCanvas.Project.TempFolderImagesPath;
            }

            // Numbers formatted here use the invariant culture, so the decimal separator is a dot.
            // Text goes through ChangeSpecialCharacters, and the alarm is stored by ID or left
            // empty when none is set.
            sb.AppendLine(
                string.Format(
                    "<ManagedAlarm Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" Alarm=\"{4}\" ShapeName=\"{5}\" DefaultText=\"{6}\" FontAutoSize=\"{7}\" FontSize=\"{8}\" FontFamily=\"{9}\" CornerRadius=\"{10}\" FillActive=\"{11}\" FillInactive=\"{12}\" Flash=\"{13}\" />",
                    // width
                    (this.Width/canvasWidth).ToString(CultureInfo.InvariantCulture),
                    // height
                    (this.Height/canvasHeight).ToString(CultureInfo.InvariantCulture),
                    // x
                    (this.X/canvasWidth).ToString(CultureInfo.InvariantCulture),
                    // y
                    (this.Y/canvasHeight).ToString(CultureInfo.InvariantCulture),
                    // alarm
                    this.Alarm == null ? "" : this.Alarm.ID.ToString(),
                    // ShapeName
                    Injection.ChangeSpecialCharacters(this.ShapeName, true),
                    // Text
                    Injection.ChangeSpecialCharacters(this.DefaultText, true),
                    // FontAutoSize
                    this.FontAutoSize,
                    // FontSize
                    this.FontSize.ToString(CultureInfo.InvariantCulture),
                    // FontFamily
                    this.FontFamily,
                    // CornerRadius
                    this.CornerRadius.ToString(CultureInfo.InvariantCulture),
                    // FillActive
                    Injection.Serialize(this.FillActive, tempFolderPath),
                    // FillInactive
                    Injection.Serialize(this.FillInactive, tempFolderPath),
                    // Flash
                    this.Flash
                ));
        }

        #endregion
    }
}
