/*
 * An editor-side action button that keeps its stored XML data item in step with its dependency
 * properties. On each property change it may first rebuild ShapeName from the tag-typed property
 * marked with MasterTagAttribute. Then, for a watched property, it serializes itself into one
 * ActionButton element and writes that back to DataItem only when AOTXmlDataHelper reports that
 * the property's value differs from the stored data. Size and position are stored as fractions of
 * the canvas's actual size, and screens are resolved by ID against the editor canvas's screen
 * list.
 */
using IS.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IS.Helper;
using System.Globalization;
using IS.Core;
using System.Reflection;

namespace IS.Editor
{
    public class ISEditorCanvasActionButton : ISCanvasActionButton
    {
        /// <summary>
        /// Returns null for an empty name or when the button is not on an ISEditorCanvas. Otherwise
        /// it returns the first screen whose ID string matches the name, ignoring case through a
        /// lowercase comparison.
        /// </summary>
        protected override ISScreen GetScreen(string name)
        {
            if (String.IsNullOrEmpty(name) || !(Canvas is ISEditorCanvas))
                return null;

            return (Canvas as ISEditorCanvas).Screens.FirstOrDefault(s => s.ID.ToString().ToLower() == name.ToLower());
        }

        /// <summary>
        /// Returns the editor subclass instead of the base control type.
        /// </summary>
        protected override ISCanvasActionButton CreateInstance()
        {
            return new ISEditorCanvasActionButton();
        }

        /// <summary>
        /// Only changes to these property names lead to reserialization. A property written by
        /// Serialize but missing here is not saved when it alone changes.
        /// </summary>
        private readonly List<String> PropertyNames = new List<String>() {
            "Width", "Height", "X", "Y",
            "Foreground",
            "Background",
            "HysysTag",
            "ActionType",
            "ActionParameters",
            "Curve",
            "Text",
            "Screen", "FontAutoSize", "FontSize", "ShapeName", "FontFamily","HysysTag2","WindowUndock"
        };

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // A change to UnloadedPending skips both the ShapeName rebuild and the write-back.
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
                return;

            // ShapeName is rebuilt only when a name already exists.
            if (!String.IsNullOrEmpty(this.ShapeName))
            {
                // A tag-typed property changed. If its CLR property carries MasterTagAttribute,
                // the name is rebuilt from the current ShapeName and that tag, and an empty result
                // leaves the name as it is.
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
                    // ShapeName itself changed, so the first tag-typed property marked
                    // MasterTagAttribute drives the rebuild, and the loop stops there in either
                    // case. Assigning ShapeName re-enters this handler, and the cycle ends once
                    // the generated name equals the current one, because a dependency property
                    // raises no change for an equal value.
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

            // The whole element is serialized, but only the changed property is compared against
            // the stored data, so unchanged values cause no rewrite.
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
            // With no canvas, or a canvas not yet laid out (actual size 0), the divisor is 1 and
            // values are written in absolute pixels. For example, Width 200 on an 800-wide canvas
            // is written as 0.25, but on a zero-width canvas it is written as 200.
            double width = Canvas == null ? 1 : Canvas.ActualWidth;
            double height = Canvas == null ? 1 : Canvas.ActualHeight;

            if (width == 0) width = 1;
            if (height == 0) height = 1;

            // The images path is set only on an ISProjectCanvas that has a project, and it is
            // passed to Injection.Serialize for the two brushes.
            string imagesPath = null;
            ISProjectCanvas projectCanvas = Canvas as ISProjectCanvas;
            if (projectCanvas != null && projectCanvas.Project != null)
                imagesPath = projectCanvas.Project.TempFolderImagesPath;

            // Placeholder numbers are not in attribute order ({14} is ShapeName, {16} is Tag2,
            // {17} is WindowUndock), while the arguments follow index order, so a new attribute
            // needs index 18 and an argument appended at the end. Tags, curve and screen are
            // written as IDs, or as empty when null, and ActionType is written as its integer.
            sb.AppendLine(string.Format("<ActionButton Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\"" +
                " ShapeName=\"{14}\" Foreground=\"{4}\" Background=\"{5}\" Tag=\"{6}\"" +
                " Tag2=\"{16}\"" +
                " ActionType=\"{7}\"" +
                " ActionParameters=\"{8}\"" +
                " Curve=\"{9}\"" +
                " Content=\"{10}\"" +
                " Screen=\"{11}\"" +
                " FontAutoSize=\"{12}\"" +
                " FontSize=\"{13}\"" +
                " FontFamily=\"{15}\" " +
                " WindowUndock=\"{17}\" />",
                (this.Width / width).ToString(CultureInfo.InvariantCulture),
                (this.Height / height).ToString(CultureInfo.InvariantCulture),
                (this.X / width).ToString(CultureInfo.InvariantCulture),
                (this.Y / height).ToString(CultureInfo.InvariantCulture),
                Injection.Serialize(this.Foreground, imagesPath),
		Injection.Serialize(this.Background, imagesPath),
                this.HysysTag == null ? "" : this.HysysTag.ID.ToString(),
                ((int)this.ActionType).ToString(),
                Injection.ChangeSpecialCharacters(this.ActionParameters, true),
                this.Curve == null ? "" : this.Curve.ID.ToString(),
                Injection.ChangeSpecialCharacters(this.Text, true),
                this.Screen == null ? "" : this.Screen.ID.ToString(),
                this.FontAutoSize.ToString(),
                this.FontSize.ToString(CultureInfo.InvariantCulture),
                Injection.ChangeSpecialCharacters(this.ShapeName, true),
                this.FontFamily,
                this.HysysTag2 == null ? "" : this.HysysTag2.ID.ToString(),
                this.WindowUndock
                ));
        }
    }
}
