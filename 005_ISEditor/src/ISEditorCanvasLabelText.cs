/*
 * Editor version of the canvas label text that keeps its XML data item in step with its
 * properties. When a property changes, OnPropertyChanged first lets a master tag rename the shape,
 * or lets a renamed shape take its name from the master tag. It then re-serializes the label and
 * stores the text through UpdateDataItem if the changed value differs from the stored data.
 * Geometry is written relative to the canvas size, while text, font and tag settings are written
 * as they stand.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

using System.Windows;

using IS.Core;
using IS.Controls;
using System.Reflection;

namespace IS.Editor
{
    public class ISEditorCanvasLabelText : ISCanvasLabelText
    {
        /// <summary>
        /// Properties whose change re-serializes the label; they are matched case-sensitively
        /// against the dependency property name.
        /// </summary>
        private readonly List<string> PropertyNames = new List<string>()
        {
            "Width",
            "Height",
            "X",
            "Y",
            "Foreground",
            "Background",
            "HysysTag",
            "Format",
            "Text",
            "FontAutoSize",
            "FontSize",
            "ShapeName",
            "FontFamily",
            "TextAlign"
        };

        /// <summary>
        /// Looks up an editor-canvas screen by ID text, case-insensitively. Returns null when name
        /// is empty, the canvas is not an ISEditorCanvas, or no screen matches.
        /// </summary>
        protected override ISScreen GetScreen(string name)
        {
            if ((string.IsNullOrEmpty(name) == true) || (Canvas is ISEditorCanvas) == false)
            {
                return null;
            }

            return (Canvas as ISEditorCanvas).Screens.FirstOrDefault(s => s.ID.ToString().ToLower() == name.ToLower());
        }

        protected override ISCanvasLabelText CreateInstance()
        {
            return new ISEditorCanvasLabelText();
        }
       
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // UnloadedPending changes are ignored completely.
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }


            // Without a shape name there is nothing to sync, and only the serialization step runs.
            if (!string.IsNullOrEmpty(ShapeName))
            {
                //Tag is assignable
                if (typeof(Tag).IsAssignableFrom(e.Property.PropertyType))
                {
                    //the current property of shape
                    PropertyInfo info = GetType().GetProperty(e.Property.Name);
                    // A Tag property without MasterTagAttribute leaves the name untouched, and so
                    // does an empty result from generateShapeName.
                    if (info != null && info.GetCustomAttributes(typeof(MasterTagAttribute), true).Length > 0)
                    {
                        string temp = IS.Core.Tag.generateShapeName(ShapeName, info.GetValue(this, null) as Tag);
                        // Assigning ShapeName re-enters this handler for ShapeName when the value
                        // changes, so the data item is rewritten by the block at the end.
                        if (!string.IsNullOrEmpty(temp))
                        {
                            //property name is Master tag value
                            ShapeName = temp;
                        }
                    }
                }
                //user is change name of shape.
                else if (e.Property.Name == "ShapeName")
                {
                    //all property in this Shape
                    foreach (PropertyInfo info in GetType().GetProperties())
                    {
                        //check info is Master tag or not,
                        //attribute type is Master tag attribute.
                        if (typeof(Tag).IsAssignableFrom(info.PropertyType) &&
                            info.GetCustomAttributes(typeof(MasterTagAttribute), true).Length > 0)
                        {
                            // The loop stops at the first master-tag property found by reflection,
                            // whether or not a name came back.
                            string temp = IS.Core.Tag.generateShapeName(ShapeName, info.GetValue(this, null) as Tag);
                            if (string.IsNullOrEmpty(temp))
                            {
                                break;//format is not correct.
                            }
                            //users modified the shape name, master tag is changed.
                            ShapeName = temp;
                            break;
                        }
                    }
                }
            }


            // The whole label is serialized again, but UpdateDataItem runs only when the helper
            // reports that this property's value differs from DataItem.Data.
            if (PropertyNames.Contains(e.Property.Name))
            {
                StringBuilder sb = new StringBuilder();
                Serialize(sb);
                string data = sb.ToString();
                if (new AOTXmlDataHelper().IsDifferentPropertyValue(e.Property.Name, DataItem.Data, data))
                {
                    UpdateDataItem(data);
                }
            }
        }

        #region Serialize

        public override void Serialize(StringBuilder sb)
        {
            // A divisor of 1 replaces a missing or zero-sized canvas, so raw values are written
            // rather than Infinity or NaN.
            double canvasWidth = Canvas == null ? 1 : Canvas.ActualWidth;
            double canvasHeight = Canvas == null ? 1 : Canvas.ActualHeight;
            if (canvasWidth == 0)
            {
                canvasWidth = 1;
            }
            if (canvasHeight == 0)
            {
                canvasHeight = 1;
            }
            String path = null;
            // The image path used for brushes is the project's temporary images folder, or null
            // when the canvas is not an ISProjectCanvas or has no project.
            if (Canvas as ISProjectCanvas != null)
            {
                if ((Canvas as ISProjectCanvas).Project != null)
                {
                    path = (Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
                }
            }
            // The Tag attribute comes from HysysTag's ID, or is empty when no tag is linked, and
            // Content comes from Text after ChangeSpecialCharacters. Format, FontFamily and
            // TextAlign use their plain string form, FontAutoSize writes True or False, and
            // FontSize uses the invariant culture. ShapeName is {11}, so it sits after Y in the
            // text although its argument follows FontSize.
            sb.AppendLine(String.Format("<LabelText Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" " +
                "ShapeName=\"{11}\" Foreground=\"{4}\" " +
                "Background=\"{5}\" Tag=\"{6}\" Format=\"{7}\" Content=\"{8}\" " +
                "FontAutoSize=\"{9}\" FontSize=\"{10}\" FontFamily=\"{12}\" TextAlign=\"{13}\" />",
                (Width / canvasWidth).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (Height / canvasHeight).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (X / canvasWidth).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (Y / canvasHeight).ToString(System.Globalization.CultureInfo.InvariantCulture),
                Helper.Injection.Serialize(Foreground,path),
                Helper.Injection.Serialize(Background,path),
                HysysTag == null ? "" : HysysTag.ID.ToString(),
                Format,
                Helper.Injection.ChangeSpecialCharacters(Text,true),
                FontAutoSize.ToString(),
                FontSize.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Helper.Injection.ChangeSpecialCharacters(ShapeName,true),
                FontFamily,
                TextAlign
                ));
        } 
        #endregion
    }
}
