/*
 * Editor-side trackbar button shape: it keeps ShapeName in step with its master tag and mirrors
 * its state into the stored data item as one TrackbarButton XML element. A dependency property
 * change may first regenerate ShapeName, which raises a nested change. Then, for the listed
 * properties, Serialize builds the element, and UpdateDataItem runs only when that property's
 * value differs from DataItem.Data.
 */
using IS.Core;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.ComponentModel;

namespace IS.Editor
{
    public class ISEditorCanvasTrackbarButton : IS.Controls.ISCanvasTrackbarButton
    {
        /// <summary>
        /// Overriding the factory hook makes instances created through the base class be this
        /// editor type.
        /// </summary>
        protected override IS.Controls.ISCanvasTrackbarButton CreateInstance()
        {
            return new ISEditorCanvasTrackbarButton();
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Changes of UnloadedPending skip renaming and reserializing.
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
                return;

            if (!string.IsNullOrEmpty(ShapeName))
            {
                //only master tag will cause the auto fill.
                if (typeof(Tag).IsAssignableFrom(e.Property.PropertyType))
                {
                    // A changed Tag-typed property renames the shape only if it carries
                    // MasterTagAttribute and the generated name is not empty.
                    var info = GetType().GetProperty(e.Property.Name);

                    if (info != null && info.GetCustomAttributes(typeof(MasterTagAttribute), true).Length != 0)
                    {
                        var name = IS.Core.Tag.generateShapeName(ShapeName, info.GetValue(this, null) as Tag);
                        if (!string.IsNullOrEmpty(name))
                            ShapeName = name;
                    }
                }
                else if (e.Property.Name == "ShapeName")
                {
                    // A ShapeName change uses only the first master-tag property and stops there;
                    // assigning ShapeName here raises this method again when the value differs.
                    foreach (var info in GetType().GetProperties())
                    {
                        if (typeof(Tag).IsAssignableFrom(info.PropertyType) && info.GetCustomAttributes(typeof(MasterTagAttribute), true).Length != 0)
                        {
                            var name = IS.Core.Tag.generateShapeName(ShapeName, info.GetValue(this, null) as Tag);
                            if (string.IsNullOrEmpty(name))
                                break;
                            ShapeName = name;
                            break;
                        }
                    }
                }
            }

            if (PropertyNames.Contains(e.Property.Name))
            {
                //will always call the serialize to check the value.
                //except 'for set ref of controls'
                //that is impact serious performance when moving controls.
                StringBuilder sb = new StringBuilder();

                Serialize(sb);

                string newData = sb.ToString();

                var helper = new AOTXmlDataHelper();

                // The element is written back only when the changed property compares as
                // different, so a change that leaves the XML the same causes no update.
                if (helper.IsDifferentPropertyValue(e.Property.Name, 
                    base.DataItem.Data,
                    newData))
                {
                    UpdateDataItem(sb.ToString());
                }
            }
        }

        //Serialize
        public override void Serialize(StringBuilder sb)
        {
            // Size and position are written as fractions of the canvas's actual size, divided by 1
            // when there is no canvas or it has zero size; X 300 on a 600-wide canvas becomes 0.5.
            double scaleWidth = base.Canvas == null ? 1.0 : base.Canvas.ActualWidth;
            double scaleHeight = base.Canvas == null ? 1.0 : base.Canvas.ActualHeight;
            if (scaleWidth == 0) scaleWidth = 1.0;
            if (scaleHeight == 0) scaleHeight = 1.0;

            // Numbers use the invariant culture, so decimals always use a dot; a null HysysTag
            // writes an empty Tag, and Orientation is written as its ToString text.
            sb.AppendLine(string.Format("<TrackbarButton Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" Tag=\"{4}\" Minimum=\"{5}\" Maximum=\"{6}\" ShapeName=\"{7}\" TickFrequency=\"{8}\" Orientation=\"{9}\"/>",
                    (this.Width / scaleWidth).ToString(CultureInfo.InvariantCulture),
                    (this.Height / scaleHeight).ToString(CultureInfo.InvariantCulture),
                    (X / scaleWidth).ToString(CultureInfo.InvariantCulture),
                    (Y / scaleHeight).ToString(CultureInfo.InvariantCulture),
                    HysysTag == null ? "" : HysysTag.ID.ToString(),
                    Minimum.ToString(CultureInfo.InvariantCulture),
                    Maximum.ToString(CultureInfo.InvariantCulture),
                    Injection.ChangeSpecialCharacters(ShapeName, true),
                    TickFrequency.ToString(CultureInfo.InvariantCulture),
                    Orientation.ToString()
            ));
        }

        /// <summary>
        /// Field initializers run before any constructor body, including the base one, so this list
        /// is ready before any property change reaches OnPropertyChanged, even though it is
        /// declared below it.
        /// </summary>
        private readonly List<string> PropertyNames = new List<string>
        {
            "Width",
            "Height",
            "X",
            "Y",
            "HysysTag",
            "Minimum",
            "Maximum",
            "ShapeName",
            "TickFrequency",
            "Orientation"
        };

        public ISEditorCanvasTrackbarButton()
        {
         
        }
    }
}
