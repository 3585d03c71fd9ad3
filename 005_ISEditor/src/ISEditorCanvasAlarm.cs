/*
 * An editor-side alarm control that mirrors its dependency properties into its stored XML data
 * item. Property changes may first rebuild ShapeName from the MasterTagAttribute-marked tag. A
 * change to a watched property then serializes a single Alarm element and updates DataItem only
 * when the stored value of that property differs. Serialize scales geometry to the canvas size,
 * and any failure there is logged instead of thrown, which leaves the builder without an Alarm
 * line.
 */
using IS.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using IS.Helper;
using IS.Core;
using System.Globalization;
using System.Reflection;

namespace IS.Editor
{
    public class ISEditorCanvasAlarm : ISCanvasAlarm
    {
        /// <summary>
        /// These are the watched properties, and only these trigger a write-back. A property added
        /// to the Alarm element but not listed here would not be saved when it alone changes.
        /// </summary>
        private readonly List<String> PropertyNames = new List<String>() {
            "Width", "Height", "X", "Y",
            "AlarmValue1","AlarmValue2",
            "AlarmFill1","AlarmFill2",
            "AlarmTag","DefaultText","AlarmText1","AlarmText2",
            "FontAutoSize", "FontSize", "ShapeName", "FontFamily", "CornerRadius", "AlarmTag2",
        };

        /// <summary>
        /// Case-insensitive lookup by screen ID in the editor canvas. It returns null for an empty
        /// name or when the alarm sits on any other canvas type.
        /// </summary>
        protected override ISScreen GetScreen(string name)
        {
            if (String.IsNullOrEmpty(name) || !(Canvas is ISEditorCanvas))
                return null;

            return (Canvas as ISEditorCanvas).Screens.FirstOrDefault(s => s.ID.ToString().ToLower() == name.ToLower());
        }

        /// <summary>
        /// Makes base-class creation produce the editor alarm type.
        /// </summary>
        protected override ISCanvasAlarm CreateInstance()
        {
            return new ISEditorCanvasAlarm();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Changes to UnloadedPending are ignored completely.
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
                return;

            if (!String.IsNullOrEmpty(this.ShapeName))
            {
                // When a MasterTagAttribute-marked tag property changes, the name is rebuilt from
                // it. An empty generated name keeps the old one.
                if (typeof(Tag).IsAssignableFrom(e.Property.PropertyType))
                {
                    PropertyInfo pi = (this.GetType()).GetProperty(e.Property.Name);
                    if (pi != null && pi.GetCustomAttributes(typeof(MasterTagAttribute), true).Length > 0)
                    {
                        string name = IS.Core.Tag.generateShapeName(this.ShapeName, (pi.GetValue(this, null) as Tag));
                        if (!String.IsNullOrEmpty(name))
                            this.ShapeName = name;
                    }
                }
                else
                {
                    // On a ShapeName change, only the first marked tag property found is used.
                    // Setting ShapeName raises this handler again until the generated name stops
                    // changing.
                    if (e.Property.Name == "ShapeName")
                    {
                        foreach (var item in (this.GetType()).GetProperties())
                        {
                            if (typeof(Tag).IsAssignableFrom(item.PropertyType)
                            && item.GetCustomAttributes(typeof(MasterTagAttribute), true).Length > 0)
                            {
                                string name = IS.Core.Tag.generateShapeName(this.ShapeName, (item.GetValue(this, null) as Tag));
                                if (String.IsNullOrEmpty(name))
                                    break;
                                this.ShapeName = name;
                                break;
                            }
                        }
                    }
                }
            }

            // The serialized text is checked against DataItem.Data for the changed property alone,
            // so an identical stored value does not rewrite the item.
            if (PropertyNames.Contains(e.Property.Name))
            {
                StringBuilder sb = new StringBuilder();
                this.Serialize(sb);
                string actualValue = sb.ToString();

                AOTXmlDataHelper helper = new AOTXmlDataHelper();
                bool diff = helper.IsDifferentPropertyValue(e.Property.Name, DataItem.Data, actualValue);
                if (diff)
                    this.UpdateDataItem(actualValue);
            }
        }


        public override void Serialize(StringBuilder sb)
        {
            // If formatting throws, nothing is appended and the error is logged with the shape
            // name. The caller then compares an empty string against the stored data.
            try
            {
                // A missing or zero-sized canvas gives a divisor of 1. For example, X 50 on a
                // 500-wide canvas is written as 0.1, but on an unsized canvas it is written as 50.
                double width = Canvas == null ? 1 : Canvas.ActualWidth;
                double height = Canvas == null ? 1 : Canvas.ActualHeight;

                if (width == 0) width = 1;
                if (height == 0) height = 1;

                string imagesPath = null;
                ISProjectCanvas projectCanvas = Canvas as ISProjectCanvas;
                if (projectCanvas != null && projectCanvas.Project != null)
                    imagesPath = projectCanvas.Project.TempFolderImagesPath;

                // Indices {14} to {17} (ShapeName, FontFamily, CornerRadius, AlarmTag2) sit out of
                // attribute order, and the arguments follow index order. Thresholds and
                // CornerRadius use invariant culture, so the decimal separator is always a dot.
                // FontAutoSize formats as True or False, and null tags become empty.
                sb.AppendLine(string.Format("<Alarm Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" ShapeName=\"{14}\" AlarmValue1=\"{4}\" AlarmValue2=\"{5}\" AlarmFill1=\"{6}\" AlarmFill2=\"{7}\" AlarmTag=\"{8}\" AlarmTag2=\"{17}\" DefaultText=\"{9}\" AlarmText1=\"{10}\" AlarmText2=\"{11}\" FontAutoSize=\"{12}\" FontSize=\"{13}\" FontFamily=\"{15}\" CornerRadius=\"{16}\" />",
                    (this.Width / width).ToString(CultureInfo.InvariantCulture),
                    (this.Height / height).ToString(CultureInfo.InvariantCulture),
                    (this.X / width).ToString(CultureInfo.InvariantCulture),
                    (this.Y / height).ToString(CultureInfo.InvariantCulture),
                    this.AlarmValue1.ToString(CultureInfo.InvariantCulture),
                    this.AlarmValue2.ToString(CultureInfo.InvariantCulture),
										Injection.Serialize(this.AlarmFill1, imagesPath),
                    Injection.Serialize(this.AlarmFill2, imagesPath),
                    this.AlarmTag == null ? "" : this.AlarmTag.ID.ToString(),
                    Injection.ChangeSpecialCharacters(this.DefaultText, true),
                    Injection.ChangeSpecialCharacters(this.AlarmText1, true),
                    Injection.ChangeSpecialCharacters(this.AlarmText2, true),
                    this.FontAutoSize, this.FontSize.ToString(CultureInfo.InvariantCulture),
                    Injection.ChangeSpecialCharacters(this.ShapeName, true)
                    , this.FontFamily,
                    this.CornerRadius.ToString(CultureInfo.InvariantCulture),
                    this.AlarmTag2 == null ? "" : this.AlarmTag2.ID.ToString()));
            }
            catch (Exception ex)
            {
                // Logged under the SERIALIZATION category so that the failing shape can be found
                // by name.
                string message = string.Format("Serializing ... '{0}'.", this.ShapeName);
                Logs.CurrentLog.AddNew(message, LogType.SERIALIZATION);
                Injection.WriteLine(ex);
            }
        }
    }
}
