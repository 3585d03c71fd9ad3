/*
 * Editor-side input text shape: it shows the assigned tag's name as read-only text, keeps
 * ShapeName in step with its master tag, and mirrors its state into the stored data item as one
 * InputText XML element. Any dependency property change enters OnPropertyChanged. That method may
 * first rewrite ShapeName, which raises a nested change. Then, for the listed properties, it calls
 * Serialize and passes the XML to UpdateDataItem only when the compared attribute differs from
 * DataItem.Data.
 */
using IS.Helper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IS.Editor
{
    public class ISEditorCanvasInputText : IS.Controls.ISCanvasInputText
    {
        /// <summary>
        /// Properties whose change triggers a reserialize-and-compare; every name except HysysTag
        /// matches an attribute written by Serialize, and HysysTag is compared as Tag.
        /// </summary>
        private readonly List<string> PropertyNames = new List<string>
        {
            "X",
            "Y",
            "Width",
            "Height",
            "Foreground",
            "Background",
            "HysysTag",
            "Format",
            "FontSize",
            "IsReadOnly",
            "ShapeName",
            "FontFamily",
            "TextAlign"
        };

        public ISEditorCanvasInputText()
        {
            // Text is not typed here: the box is read-only, shows an arrow cursor, and its Text
            // follows HysysTag.Name one way, so it shows whichever tag is assigned.
            IsReadOnly = true;
            Cursor = Cursors.Arrow;
            SetBinding(TextProperty, new System.Windows.Data.Binding()
            {
                Path = new PropertyPath("HysysTag.Name"),
                Source = this,
                Mode = System.Windows.Data.BindingMode.OneWay,
            });
        }

        /// <summary>
        /// Overriding the factory hook makes instances created through the base class be this
        /// editor type.
        /// </summary>
        protected override IS.Controls.ISCanvasInputText CreateInstance()
        {
            return new ISEditorCanvasInputText();
        }

        /// <summary>
        /// Matches a screen's ID string against name, ignoring case; returns null for an empty name
        /// or when the canvas is not an ISEditorCanvas.
        /// </summary>
        protected override IS.Controls.ISScreen GetScreen(string name)
        {
            if (string.IsNullOrEmpty(name) || !(Canvas is ISEditorCanvas)) return null;
            return (Canvas as ISEditorCanvas).Screens.FirstOrDefault((s) => s.ID.ToString().ToLower() == name.ToLower());
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Changes of UnloadedPending skip both the renaming and the reserializing below.
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
                return;

            if (!string.IsNullOrEmpty(ShapeName))
            {
                //only master tag will cause the auto fill.
                if (typeof(IS.Core.Tag).IsAssignableFrom(e.Property.PropertyType))
                {
                    // The changed Tag-typed property counts only if it carries MasterTagAttribute;
                    // an empty generated name leaves ShapeName unchanged.
                    var info = GetType().GetProperty(e.Property.Name);

                    if (info != null && info.GetCustomAttributes(typeof(IS.Core.MasterTagAttribute), true).Length != 0)
                    {
                        var name = IS.Core.Tag.generateShapeName(ShapeName, info.GetValue(this, null) as IS.Core.Tag);
                        if (!string.IsNullOrEmpty(name))
                            ShapeName = name;
                    }
                }
                else if (e.Property.Name == "ShapeName")
                {
                    // A ShapeName change uses only the first master-tag property found, and the
                    // loop stops there whether or not a name was produced; assigning ShapeName
                    // raises this method again when the value differs.
                    foreach (var info in GetType().GetProperties())
                    {
                        if (typeof(IS.Core.Tag).IsAssignableFrom(info.PropertyType) && info.GetCustomAttributes(typeof(IS.Core.MasterTagAttribute), true).Length != 0)
                        {
                            var name = IS.Core.Tag.generateShapeName(ShapeName, info.GetValue(this, null) as IS.Core.Tag);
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

                var helper = new IS.Core.AOTXmlDataHelper();

                var propertyName = e.Property.Name;
                // Serialize writes the tag as a Tag attribute, so a HysysTag change is compared
                // under that name.
                if (string.Equals(e.Property.Name, "HysysTag")) propertyName = "Tag";
                if (helper.IsDifferentPropertyValue(propertyName,
                    base.DataItem.Data,
                    newData))
                {
                    UpdateDataItem(newData);
                }
            }
        }

        public override void Serialize(StringBuilder sb)
        {
            // Sizes and positions are stored relative to the canvas: on an 800 by 600 canvas,
            // Width 200 is written as 0.25 and Y 150 as 0.25; with no canvas or zero actual size
            // the divisor is 1 and raw values are written.
            double scaleWidth = base.Canvas == null ? 1.0 : base.Canvas.ActualWidth;
            double scaleHeight = base.Canvas == null ? 1.0 : base.Canvas.ActualHeight;
            if (scaleWidth == 0) scaleWidth = 1.0;
            if (scaleHeight == 0) scaleHeight = 1.0;

            string path = null;
            if (Canvas is IS.Controls.ISProjectCanvas)
            {
                IS.Core.Project p = (Canvas as IS.Controls.ISProjectCanvas).Project;
                if (p != null) path = p.TempFolderImagesPath;
            }

            // Placeholders match by index, not position, so ShapeName is argument 10 though it
            // appears fifth; a null HysysTag writes an empty Tag attribute.
            sb.AppendLine(string.Format("<InputText Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" ShapeName=\"{10}\" " +
                "Foreground=\"{4}\" Background=\"{5}\" Tag=\"{6}\" Format=\"{7}\" FontSize=\"{8}\" IsReadOnly=\"{9}\" " +
                "FontFamily=\"{11}\" TextAlign=\"{12}\" />",
                    (this.Width / scaleWidth).ToString(CultureInfo.InvariantCulture),
                    (this.Height / scaleHeight).ToString(CultureInfo.InvariantCulture),
                    (X / scaleWidth).ToString(CultureInfo.InvariantCulture),
                    (Y / scaleHeight).ToString(CultureInfo.InvariantCulture),
                    Injection.Serialize(this.Foreground, path),
                    Injection.Serialize(this.Background, path),
                    HysysTag == null ? "" : HysysTag.ID.ToString(),
                    Format,
                    FontSize.ToString(CultureInfo.InvariantCulture),
                    IsReadOnly,
                    Injection.ChangeSpecialCharacters(ShapeName, true),
                    FontFamily,
                    TextAlign
            ));
        }

    }
}
