/*
 * An editor-side controller shape that syncs its dependency properties, plus two nested face
 * plates, into its stored XML data item. Watched properties are compared attribute by attribute
 * after a full serialization. Changes to the face plate data compare only the matching child node
 * in the new and stored XML. Serialize writes an opening Controller element with canvas-relative
 * geometry, then the FacePlate and CustomFacePlate output, then a closing tag, and it writes
 * nothing at all unless both face plates exist.
 */
using IS.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using IS.Helper;
using Colors = System.Drawing.Color;
using System.Globalization;
using System.Windows.Controls;
using IS.Core;
using System.Reflection;

namespace IS.Editor
{
    public class ISEditorCanvasController : ISCanvasController
    {
        /// <summary>
        /// Changes to these properties use the per-attribute comparison. The face plate data
        /// properties are handled separately below.
        /// </summary>
        private readonly List<string> PropertyNames = new List<string>() { "Width", "Height", "X", "Y", "Fill", "Stroke", "ShapeName", "Header", "Footer", "HysysTag", "FacePlateBackground", "ControllerDescription" };

        /// <summary>
        /// The editor face plate is created with a reference back to this controller.
        /// </summary>
        protected override FacePlate_Controller CreateFacePlateInstance()
        {
            return new EditorFacePlate_Controller(this);
        }

        /// <summary>
        /// The custom face plate is likewise bound to this controller.
        /// </summary>
        protected override FacePlate_Custom CreateCustomFacePlateInstance()
        {
            return new EditorFacePlate_Custom(this);
        }

        /// <summary>
        /// Returns the editor subclass instead of the base controller type.
        /// </summary>
        protected override ISCanvasController CreateInstance()
        {
            return new ISEditorCanvasController();
        }

        /// <summary>
        /// Matches a screen ID against the name, ignoring case, on the editor canvas only. It
        /// returns null for an empty name, another canvas type or no match.
        /// </summary>
        protected override ISScreen GetScreen(string name)
        {
            if (string.IsNullOrEmpty(name) || !(this.Canvas is ISEditorCanvas))
            {
                return null;
            }

            return (from s in (this.Canvas as ISEditorCanvas).Screens
                    where s.ID.ToString().ToLower() == name.ToLower()
                    select s).FirstOrDefault<ISScreen>();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // UnloadedPending changes stop all further handling.
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            if (!string.IsNullOrEmpty(this.ShapeName))
            {
                // A change to a MasterTagAttribute-marked tag property rebuilds an existing
                // ShapeName, and an empty result keeps the old name.
                if (typeof(Tag).IsAssignableFrom(e.Property.PropertyType))
                {
                    PropertyInfo pi = this.GetType().GetProperty(e.Property.Name);
                    if (pi != null && pi.GetCustomAttributes(typeof(MasterTagAttribute), true).Length > 0)
                    {
                        string name = IS.Core.Tag.generateShapeName(this.ShapeName, pi.GetValue(this, null) as Tag);
                        if (!string.IsNullOrEmpty(name))
                        {
                            this.ShapeName = name;
                        }
                    }
                }
                else if (e.Property.Name == "ShapeName")
                {
                    // On a ShapeName change, only the first marked tag property is consulted. The
                    // assignment re-enters this handler until the name stops changing.
                    foreach (var item in this.GetType().GetProperties())
                    {
                        if (typeof(Tag).IsAssignableFrom(item.PropertyType) && item.GetCustomAttributes(typeof(MasterTagAttribute), true).Length > 0)
                        {
                            string name = IS.Core.Tag.generateShapeName(this.ShapeName, item.GetValue(this, null) as Tag);
                            if (string.IsNullOrEmpty(name))
                            {
                                break;
                            }
                            this.ShapeName = name;
                            break;
                        }
                    }
                }
            }
            // Attribute-level changes are checked property by property, while the face plate data
            // properties are checked by comparing their whole serialized child node.
            if (this.PropertyNames.Contains(e.Property.Name))
            {
                StringBuilder sb = new StringBuilder();
                this.Serialize(sb);
                string actualValue = sb.ToString();
                if (new AOTXmlDataHelper().IsDifferentPropertyValue(e.Property.Name, this.DataItem.Data, actualValue))
                {
                    this.UpdateDataItem(actualValue);
                }
            }
            else if (string.Equals(e.Property.Name, "CustomFacePlateData"))
            {
                UpdateNodeIfChanged("CustomFacePlate");
            }
            else if (string.Equals(e.Property.Name, "FacePlateData"))
            {
                UpdateNodeIfChanged("FacePlate");
            }
        }

        /// <summary>
        /// Serializes the full controller and extracts the named child node from both the new and
        /// the stored XML, then compares them as strings. On any difference the whole serialized
        /// text, not just that node, replaces DataItem.
        /// </summary>
        private void UpdateNodeIfChanged(string nodeName)
        {
            StringBuilder sb = new StringBuilder();
            this.Serialize(sb);
            string actualValue = sb.ToString();
            AOTXmlDataHelper helper = new AOTXmlDataHelper();
            string actualNode = helper.GetNodeOuterXml(actualValue, nodeName);
            string storedNode = helper.GetNodeOuterXml(this.DataItem.Data, nodeName);
            if (!string.Equals(actualNode, storedNode))
            {
                this.UpdateDataItem(actualValue);
            }
        }

        public override void Serialize(StringBuilder sb)
        {
            // A missing or unsized canvas gives a divisor of 1. For example, Y 120 on a 600-high
            // canvas is written as 0.2, but on an unsized canvas it is written as 120.
            double width = (this.Canvas == null) ? 1.0 : this.Canvas.ActualWidth;
            double height = (this.Canvas == null) ? 1.0 : this.Canvas.ActualHeight;
            if (width == 0.0)
            {
                width = 1.0;
            }
            if (height == 0.0)
            {
                height = 1.0;
            }
            string imagesPath = null;
            if (this.Canvas is ISProjectCanvas)
            {
                Project project = (this.Canvas as ISProjectCanvas).Project;
                if (project != null)
                {
                    imagesPath = project.TempFolderImagesPath;
                }
            }
            // When either face plate is null the builder stays empty, so callers compare an empty
            // string against the stored data.
            if (this.FacePlate == null || this.CustomFacePlate == null)
            {
                return;
            }
            // The opening element is not self-closed because the face plate output is nested
            // inside it. ShapeName is placeholder {9} and is written before Fill, and a null
            // HysysTag becomes empty.
            sb.AppendLine(string.Format("<Controller Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" ShapeName=\"{9}\" Fill=\"{4}\"  Stroke=\"{5}\" Header=\"{6}\" Footer=\"{7}\" Tag=\"{8}\" FacePlateBackground=\"{10}\" ControllerDescription=\"{11}\">", new object[]
            {
                (this.Width / width).ToString(CultureInfo.InvariantCulture),
                (this.Height / height).ToString(CultureInfo.InvariantCulture),
                (this.X / width).ToString(CultureInfo.InvariantCulture),
                (this.Y / height).ToString(CultureInfo.InvariantCulture),
                Injection.Serialize(this.Fill, imagesPath),
                Injection.Serialize(this.Stroke, imagesPath),
                Injection.ChangeSpecialCharacters(this.Header, true),
                Injection.ChangeSpecialCharacters(this.Footer, true),
                (this.HysysTag == null) ? "" : this.HysysTag.ID.ToString(),
                Injection.ChangeSpecialCharacters(this.ShapeName, true),
                Injection.Serialize(this.FacePlateBackground, imagesPath),
                Injection.ChangeSpecialCharacters(this.ControllerDescription, true)
            }));
            // UpdateNodeIfChanged looks up the FacePlate and CustomFacePlate nodes within this
            // nested output.
            this.FacePlate.Serialize(sb);
            this.CustomFacePlate.Serialize(sb);
            sb.AppendLine("</Controller>");
        }
    }
}
