/*
 * An editor-side arrow shape that keeps its stored XML data item matching its dependency
 * properties. A property change may rebuild ShapeName from the MasterTagAttribute-marked tag. A
 * change to a watched property then serializes an Arrow element and writes it to DataItem only
 * when the stored value differs. Width, height, X and Y are stored relative to the canvas size,
 * while CenterX, CenterY and Angle are written unscaled.
 */
using IS.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using IS.Helper;
using System.Globalization;
using IS.Core;
using System.Reflection;

namespace IS.Editor
{
    public class ISEditorCanvasArrow : ISCanvasArrow
    {

        /// <summary>
        /// Only these property names cause reserialization and write-back to the data item.
        /// </summary>
        private readonly List<String> PropertyNames = new List<String>() {
            "Width", "Height", "X", "Y",
            "Fill",
            "Stroke",
            "ActionType",
            "ActionParameters",
            "CenterX",
            "CenterY",
            "Angle",
            "Screen",
            "ShapeName",
        };

        /// <summary>
        /// Returns the first editor-canvas screen whose ID matches the name, ignoring case. It
        /// returns null on an empty name or on a non-editor canvas.
        /// </summary>
        protected override ISScreen GetScreen(string name)
        {
            if (String.IsNullOrEmpty(name) || !(Canvas is ISEditorCanvas))
                return null;

            return (Canvas as ISEditorCanvas).Screens.FirstOrDefault(s => s.ID.ToString().ToLower() == name.ToLower());
        }


        /// <summary>
        /// Returns the editor subclass instead of the base arrow type.
        /// </summary>
        protected override ISCanvasArrow CreateInstance()
        {
            return new ISEditorCanvasArrow();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // UnloadedPending changes skip both the renaming and the saving steps.
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
                return;

            if (!String.IsNullOrEmpty(this.ShapeName))
            {
                // A change to a MasterTagAttribute-marked tag property rebuilds the existing
                // ShapeName from that tag, and an empty result changes nothing.
                if (typeof(Tag).IsAssignableFrom(e.Property.PropertyType))
                {
                    PropertyInfo pi = (this.GetType()).GetProperty(e.Property.Name);
                    if (pi != null && pi.GetCustomAttributes(typeof(MasterTagAttribute), true).Length > 0)
                    {
                        string name = IS.Core.Tag.generateShapeName(this.ShapeName, (pi.GetValue(this, null) as Tag));
                        if(!String.IsNullOrEmpty(name))
                            this.ShapeName = name;
                    }
                }
                else
                {
                    // When ShapeName changes, the first marked tag property rebuilds it. The
                    // assignment re-enters this handler until the generated name equals the
                    // current one.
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

            // The element is serialized in full, but the comparison looks at the changed property
            // only.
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
            // A divisor of 1 is used when there is no canvas or it has zero actual size. For
            // example, Height 30 on a 300-high canvas is written as 0.1, but without layout it is
            // written as 30.
            double width = Canvas == null ? 1 : Canvas.ActualWidth;
            double height = Canvas == null ? 1 : Canvas.ActualHeight;

            if (width == 0) width = 1;
            if (height == 0) height = 1;

            // The images path is available only from an ISProjectCanvas with a loaded project, and
            // it is used when serializing the Fill and Stroke brushes.
            string imagesPath = null;
            ISProjectCanvas projectCanvas = Canvas as ISProjectCanvas;
            if (projectCanvas != null && projectCanvas.Project != null)
                imagesPath = projectCanvas.Project.TempFolderImagesPath;

            // ShapeName is placeholder {12} although it is written second, so a new attribute
            // takes index 13 and its argument goes last. CenterX, CenterY and Angle are not
            // divided by the canvas size, and ActionType is stored as an integer.
            sb.AppendLine(string.Format("<Arrow Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" " +
                " ShapeName=\"{12}\"" +
                " Fill=\"{4}\" " +
                " Stroke=\"{5}\"" +
                " ActionType=\"{6}\"" +
                " ActionParameters=\"{7}\"" +
                " CenterX=\"{8}\"" +
                " CenterY=\"{9}\"" +
                " Angle=\"{10}\"" +
                " Screen=\"{11}\"" +
                " />",
                (this.Width / width).ToString(CultureInfo.InvariantCulture),
                (this.Height / height).ToString(CultureInfo.InvariantCulture),
                (this.X / width).ToString(CultureInfo.InvariantCulture),
                (this.Y / height).ToString(CultureInfo.InvariantCulture),
                Injection.Serialize(this.Fill, imagesPath),
                Injection.Serialize(this.Stroke, imagesPath),
                ((int)this.ActionType).ToString(),
                Injection.ChangeSpecialCharacters(this.ActionParameters, true),
                (this.CenterX).ToString(CultureInfo.InvariantCulture),
                (this.CenterY).ToString(CultureInfo.InvariantCulture),
                (this.Angle).ToString(CultureInfo.InvariantCulture),
                this.Screen == null ? "" : this.Screen.ID.ToString(),
                Injection.ChangeSpecialCharacters(this.ShapeName, true)
                ));
        }
    }
}
