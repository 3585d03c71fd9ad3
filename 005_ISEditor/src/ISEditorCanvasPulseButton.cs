/*
 * Editor version of the pulse button shape that serializes itself to XML and keeps its DataItem
 * current. It follows the same pattern as the on/off button and adds Period and TriggerTag to both
 * the tracked property names and the XML. OnPropertyChanged refreshes ShapeName from the master
 * tag before deciding whether to re-serialize. Serialize writes nothing when any of several
 * required properties is null.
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
    public class ISEditorCanvasPulseButton : ISCanvasPulseButton
    {
        #region private properties

     /// <summary>
     /// Period and TriggerTag are tracked here, so edits to the pulse settings reach DataItem like
     /// the other button settings.
     /// </summary>
     private readonly List<string> PropertyNames = new List<string>()
        {
            "Width", 
            "Height", 
            "X", 
            "Y", 
            "Foreground", 
            "Background", 
            "ActionTag", 
            "StatusTag", 
            "OnActionValue", 
            "OnFillColour", 
            "OnText",  
            "Y", 
            "OffActionValue", 
            "OffFillColour", 
            "OffText", 
            "Text", 
            "FontAutoSize", 
            "FontSize", 
            "ShapeName",
            "FontFamily",
            "StatusTag2",
            "Period",
            "TriggerTag"
        };
        #endregion

        #region protected methods

        /// <summary>
        /// Returns the editor subclass, so shapes created by the base class keep their editor
        /// behaviour.
        /// </summary>
        protected override ISCanvasPulseButton CreateInstance()
        {
            return new ISEditorCanvasPulseButton();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base handling runs before any of the editor work below.
            base.OnPropertyChanged(e);

            // exit if unload is pending
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
                return;

            // make sure the shape name is up-to-date
            if (!string.IsNullOrEmpty(this.ShapeName))
            {
                // For a changed Tag-typed property, only one that carries MasterTagAttribute
                // renames the shape. An empty generated name leaves ShapeName as it was.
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
                    // Reflection scans the public properties for the first master tag, and the
                    // loop breaks after one regeneration attempt. The assignment re-triggers this
                    // handler, which settles once the name stops changing.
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


            // ShapeName is in PropertyNames, so a name regenerated above also reaches DataItem
            // through this branch when the handler re-runs.
            if (PropertyNames.Contains(e.Property.Name))
            {
                StringBuilder sb = new StringBuilder();
                this.Serialize(sb);
                var serializedShape = sb.ToString();
                // DataItem is rewritten only when the helper sees a different value for the
                // property that changed.
                if (new AOTXmlDataHelper().IsDifferentPropertyValue(e.Property.Name, this.DataItem.Data, serializedShape))
                    this.UpdateDataItem(serializedShape);
            }
        }
        #endregion

        #region Overrides of ISCanvasShape

        public override void Serialize(StringBuilder sb)
        {
            // A width of 150 on a 600-wide canvas is saved as 0.25. A missing or zero-sized canvas
            // falls back to a divisor of 1.
            var canvasWidth = this.Canvas == null ? 1 : this.Canvas.ActualWidth;
            var canvasHeight = this.Canvas == null ? 1 : this.Canvas.ActualHeight;
            if (canvasWidth == 0)
                canvasWidth = 1;
            if (canvasHeight == 0)
                canvasHeight = 1;


            // need to copy colours
            string tempFolderPath = null;
            // The temporary images folder is looked up only when the canvas is a project canvas
            // that has a Project.
            ISProjectCanvas projectCanvas = this.Canvas as ISProjectCanvas;
            if (projectCanvas != null && projectCanvas.Project != null)
            {
                tempFolderPath = projectCanvas.Project.TempFolderImagesPath;
            }

            // avoid a NullReferenceException
            if (this.Foreground == null || this.Background == null || this.OnFillColour == null || this.OnText == null || this.OffText == null || this.Text == null || this.ShapeName == null || this.FontFamily == null)
                return;

            // This point is reached only when all of the checked properties are non-null;
            // otherwise nothing is appended, and OnPropertyChanged compares an empty string.
            // Placeholders {20} and {21} add Period, formatted in the invariant culture, and
            // TriggerTag, stored by ID.
            sb.AppendLine(
                string.Format(
                    "<PulseButton Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" ShapeName=\"{17}\" Foreground=\"{4}\" Background=\"{5}\" ActionTag=\"{6}\" StatusTag=\"{7}\" StatusTag2=\"{19}\" OnActionValue=\"{8}\" OnFillColour=\"{9}\" OnText=\"{10}\" OffActionValue=\"{11}\" OffFillColour=\"{12}\" OffText=\"{13}\"  Content=\"{14}\" FontAutoSize=\"{15}\" FontSize=\"{16}\" FontFamily=\"{18}\"  Period=\"{20}\" TriggerTag=\"{21}\" />",

                    // width
                    (this.Width / canvasWidth).ToString(CultureInfo.InvariantCulture),
                    // height
                    (this.Height / canvasHeight).ToString(CultureInfo.InvariantCulture),
                    // x
                    (this.X / canvasWidth).ToString(CultureInfo.InvariantCulture),
                    // y
                    (this.Y / canvasHeight).ToString(CultureInfo.InvariantCulture),
                    // foreground
                    Injection.Serialize(this.Foreground, tempFolderPath),
                    // background
                    Injection.Serialize(this.Background, tempFolderPath),
                    // actiontag
                    this.ActionTag == null ? "" : this.ActionTag.ID.ToString(),
                    // statustag
                    this.StatusTag == null ? "" : this.StatusTag.ID.ToString(),
                    // OnActionValue
                    this.OnActionValue.ToString(CultureInfo.InvariantCulture),
                    // OnFillColour
                    Injection.Serialize(this.OnFillColour, tempFolderPath),
                    // OnText
                    Injection.ChangeSpecialCharacters(this.OnText, true),
                    // OffActionValue
                    this.OffActionValue.ToString(CultureInfo.InvariantCulture),
                    // OffFillColour
                    Injection.Serialize(this.OffFillColour, tempFolderPath),
                    // OffText
                    Injection.ChangeSpecialCharacters(this.OffText, true),
                    // Text
                    Injection.ChangeSpecialCharacters(this.Text, true),
                    // FontAutoSize
                    this.FontAutoSize.ToString(),
                    // FontSize
                    this.FontSize.ToString(CultureInfo.InvariantCulture),
                    // ShapeName
                    Injection.ChangeSpecialCharacters(this.ShapeName, true),
                    // FontFamily
                    this.FontFamily,
                    // StatusTag2
                    this.StatusTag2 == null ? "" : this.StatusTag2.ID.ToString(),
                    // Period
                    this.Period.ToString(CultureInfo.InvariantCulture),
                    // TriggerTag
                    this.TriggerTag == null ? "" : this.TriggerTag.ID.ToString()
                ));
        }
        #endregion
    }
}
