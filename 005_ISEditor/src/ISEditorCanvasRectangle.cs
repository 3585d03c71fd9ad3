/*
 * Editor version of the canvas rectangle that keeps its XML data item matching its properties.
 * When a property changes, OnPropertyChanged first syncs the shape name with a master tag. It then
 * rebuilds the element through Serialize and calls UpdateDataItem only when the changed value
 * differs from the stored data. Size and position are stored relative to the canvas, while brushes
 * and stroke thickness are stored as they are.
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
    public class ISEditorCanvasRectangle : ISCanvasRectangle
    {
        /// <summary>
        /// Changing any of these properties re-serializes the rectangle; the names are compared
        /// case-sensitively with the dependency property name.
        /// </summary>
        private readonly List<string> PropertyNames = new List<string>()
        {
            "Width",
            "Height",
            "X",
            "Y",
            "Fill",
            "Stroke",
            "ShapeName",
            "StrokeThickness"
        };

        /// <summary>
        /// Case-insensitive lookup of an editor-canvas screen by ID text. Returns null for an empty
        /// name, a canvas that is not an ISEditorCanvas, or no match.
        /// </summary>
        protected override ISScreen GetScreen(string name)
        {
            if ((string.IsNullOrEmpty(name) == true) || (Canvas is ISEditorCanvas) == false)
            {
                return null;
            }

            return (Canvas as ISEditorCanvas).Screens.FirstOrDefault(s => s.ID.ToString().ToLower() == name.ToLower());
        }

        protected override ISCanvasRectangle CreateInstance()
        {
            return new ISEditorCanvasRectangle();
        }
       
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // An UnloadedPending change returns before any sync or data update.
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            // Shapes without a name skip the name sync and go to serialization.
            if (!string.IsNullOrEmpty(ShapeName))
            {
                //Tag is assignable
                if (typeof(Tag).IsAssignableFrom(e.Property.PropertyType))
                {
                    //the current property of shape
                    PropertyInfo info = GetType().GetProperty(e.Property.Name);
                    // The name changes only for a Tag property marked with MasterTagAttribute
                    // whose generated name is non-empty.
                    if (info != null && info.GetCustomAttributes(typeof(MasterTagAttribute), true).Length > 0)
                    {
                        string temp = IS.Core.Tag.generateShapeName(ShapeName, info.GetValue(this, null) as Tag);
                        // The ShapeName assignment calls this handler again for ShapeName when the
                        // value changes, which rewrites the data item through the final block.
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
                            // The first master-tag property that reflection yields decides the
                            // result, and the loop breaks after it either way.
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


            // UpdateDataItem runs only when the helper reports that this property's value differs
            // between DataItem.Data and the new text.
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
            // With no canvas, or a canvas of zero actual size, the divisor becomes 1 and raw
            // values are written rather than Infinity or NaN.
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
            // The path for brush serialization is the project's temporary images folder when one
            // is available through an ISProjectCanvas, otherwise null.
            if (Canvas as ISProjectCanvas != null)
            {
                if ((Canvas as ISProjectCanvas).Project != null)
                {
                    path = (Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
                }
            }
            // Y = 150 on a canvas 600 high gives Y="0.25". StrokeThickness is written in the
            // invariant culture and is not divided by the canvas size. ShapeName is {6} and
            // StrokeThickness {7}, so new attributes continue from {8}.
            sb.AppendLine(String.Format("<Rectangle Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" " +
                "ShapeName=\"{6}\" " +
                " Fill=\"{4}\"  Stroke=\"{5}\" StrokeThickness=\"{7}\" />",
                (Width / canvasWidth).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (Height / canvasHeight).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (X / canvasWidth).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (Y / canvasHeight).ToString(System.Globalization.CultureInfo.InvariantCulture),
                Helper.Injection.Serialize(Fill,path),
                Helper.Injection.Serialize(Stroke,path),
                Helper.Injection.ChangeSpecialCharacters(ShapeName,true),
                StrokeThickness.ToString(System.Globalization.CultureInfo.InvariantCulture)
                ));
        } 
        #endregion
    }
}
