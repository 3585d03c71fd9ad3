/*
 * Editor version of the canvas ellipse that keeps the shape's XML data item in step with its
 * properties. On a property change, OnPropertyChanged first syncs the shape name with a master
 * tag. It then re-serializes the whole shape through Serialize and stores the text with
 * UpdateDataItem when the changed value differs from the stored data. Serialize writes size and
 * position as fractions of the canvas size, which makes the stored geometry relative to the
 * canvas.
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
    public class ISEditorCanvasEllipse : ISCanvasEllipse
    {
        /// <summary>
        /// Only changes to these properties trigger re-serialization. The names must match the
        /// dependency property names exactly, because Contains compares case-sensitively.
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
        };

        /// <summary>
        /// Returns the first editor-canvas screen whose ID text equals name, ignoring case. Returns
        /// null for an empty name, a canvas that is not an ISEditorCanvas, or no match.
        /// </summary>
        protected override ISScreen GetScreen(string name)
        {
            if ((string.IsNullOrEmpty(name) == true) || (Canvas is ISEditorCanvas) == false)
            {
                return null;
            }

            return (Canvas as ISEditorCanvas).Screens.FirstOrDefault(s => s.ID.ToString().ToLower() == name.ToLower());
        }

        protected override ISCanvasEllipse CreateInstance()
        {
            return new ISEditorCanvasEllipse();
        }
       
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Changes to UnloadedPending stop here, with no name sync and no data item update.
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            // Name sync runs only for a named shape; an unnamed shape goes straight to the
            // serialization step.
            if (!string.IsNullOrEmpty(ShapeName))
            {
                //Tag is assignable
                if (typeof(Tag).IsAssignableFrom(e.Property.PropertyType))
                {
                    //the current property of shape
                    PropertyInfo info = GetType().GetProperty(e.Property.Name);
                    // Only Tag properties marked with MasterTagAttribute drive the name, and an
                    // empty result from generateShapeName leaves the name as it was.
                    if (info != null && info.GetCustomAttributes(typeof(MasterTagAttribute), true).Length > 0)
                    {
                        string temp = IS.Core.Tag.generateShapeName(ShapeName, info.GetValue(this, null) as Tag);
                        // Setting ShapeName raises this handler again for ShapeName when the value
                        // changes, so the data item is refreshed through the block at the end.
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
                            // Only the first master-tag property that reflection returns is used;
                            // the loop breaks after it whether or not a name was produced.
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


            // Serialize builds the complete element text, and the data item is replaced only when
            // the helper finds that the changed property's value differs from the stored data.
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
            // A missing canvas, or one with zero actual size, uses 1 as the divisor. Raw values
            // are then written instead of Infinity or NaN.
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
            // Brushes are serialized with the project's temporary images folder when the canvas is
            // an ISProjectCanvas with a project, otherwise with a null path.
            if (Canvas as ISProjectCanvas != null)
            {
                if ((Canvas as ISProjectCanvas).Project != null)
                {
                    path = (Canvas as ISProjectCanvas).Project.TempFolderImagesPath;
                }
            }
            // On an 800×600 canvas, X = 200 and Width = 100 give X="0.25" and Width="0.125", and
            // the invariant culture keeps the decimal point a dot. ShapeName is {6} but sits
            // before Fill and Stroke in the text.
            sb.AppendLine(String.Format("<Ellipse Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" " +
                " ShapeName=\"{6}\" " +
                "Fill=\"{4}\"  Stroke=\"{5}\" />",
                (Width / canvasWidth).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (Height / canvasHeight).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (X / canvasWidth).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (Y / canvasHeight).ToString(System.Globalization.CultureInfo.InvariantCulture),
                Helper.Injection.Serialize(Fill,path),
                Helper.Injection.Serialize(Stroke,path),
                Helper.Injection.ChangeSpecialCharacters(ShapeName,true)
                ));
        } 
        #endregion
    }
}
