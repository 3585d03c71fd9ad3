/*
 * Editor version of the canvas valve. Its factory overrides make the base class build editor
 * faceplates. GetScreen resolves screens through the editor canvas's Screens list. After each
 * property change it first keeps ShapeName in step with the master tag, then reserializes the
 * valve. DataItem is updated only when the changed property, or the faceplate node it affects,
 * differs from the stored data.
 */
namespace IS.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using Core;
    using IS.Controls;

    /// <summary>
    /// the ciscanvasvalve item in studio manager.
    /// </summary>
    public class ISEditorCanvasValve : ISCanvasValve
    {
        /// <summary>
        /// Names of the properties that Serialize writes as Valve attributes. A change to any of
        /// them triggers a per-property comparison against the stored data.
        /// </summary>
        readonly List<string> PropertyNames = new List<string> { "Width", "Height", "X", "Y", "Fill", "Stroke", "Header", "StatusTag", "StatusValue", "OpenFillColour", "CloseFillColour", "Orientation", "ShapeName", "FacePlateBackground" };

        /// <summary>
        /// Initializes a new instance of the <see cref="ISEditorCanvasValve" /> class.
        /// </summary>
        public ISEditorCanvasValve()
        {
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <returns></returns>
        protected override ISCanvasValve CreateInstance()
        {
            // Valves created through the base factory are editor valves too.
            return new ISEditorCanvasValve();
        }

        /// <summary>
        /// Creates the face plate instance.
        /// </summary>
        /// <returns></returns>
        protected override FacePlate_Valve CreateFacePlateInstance()
        {
            // The base class builds its faceplate through this method, so the valve serializes
            // with EditorFacePlate_Valve.
            return new EditorFacePlate_Valve(this);
        }

        /// <summary>
        /// Creates the face plate instance.
        /// </summary>
        /// <returns></returns>
        protected override FacePlate_Custom CreateCustomFacePlateInstance()
        {
            // Likewise supplies the editor custom faceplate, whose Serialize output is nested
            // after the standard faceplate.
            return new EditorFacePlate_Custom(this);
        }

        /// <summary>
        /// Gets the screen.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        protected override ISScreen GetScreen(string name)
        {
            // Returns null for an empty name, or when the valve is not on an editor canvas and so
            // has no Screens list to search.
            if (string.IsNullOrEmpty(name) || !(this.Canvas is ISEditorCanvas))
            {
                return null;
            }

            // Compares lower-cased text, so an ID whose text is "AB" matches the name "ab". The
            // first match is returned, or null if none matches.
            return (this.Canvas as ISEditorCanvas).Screens.FirstOrDefault(s => s.ID.ToString().ToLower() == name.ToLower());
        }

        /// <summary>
        /// Oes the property changed.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Base handling runs before the name sync and data update below.
            base.OnPropertyChanged(e);

            // Changes to UnloadedPending are skipped entirely, with no name sync and no
            // reserialization.
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            // Name sync applies only to a valve that already has a name.
            if (!string.IsNullOrEmpty(this.ShapeName))
            {
                if (typeof(Tag).IsAssignableFrom(e.Property.PropertyType))
                {
                    PropertyInfo curPropInfo = this.GetType().GetProperty(e.Property.Name);
                    // Only Tag properties marked MasterTag drive the shape name.
                    if (curPropInfo != null && curPropInfo.GetCustomAttributes(typeof(MasterTagAttribute), true).Length > 0)
                    {
                        string newShapeName = IS.Core.Tag.generateShapeName(this.ShapeName, curPropInfo.GetValue(this, null) as Tag);
                        if (!string.IsNullOrEmpty(newShapeName))
                        {
                            // Setting ShapeName raises this method again with "ShapeName". A
                            // dependency property notifies only when the value actually changes,
                            // so an unchanged name ends the chain.
                            this.ShapeName = newShapeName;
                        }
                    }
                }
                else if (e.Property.Name == "ShapeName")
                {
                    // Only the first MasterTag Tag property found is used. The loop stops there
                    // whether or not a name was produced.
                    foreach (PropertyInfo propInfo in this.GetType().GetProperties())
                    {
                        if (typeof(Tag).IsAssignableFrom(propInfo.PropertyType) && propInfo.GetCustomAttributes(typeof(MasterTagAttribute), true).Length > 0)
                        {
                            string newShapeName = IS.Core.Tag.generateShapeName(this.ShapeName, propInfo.GetValue(this, null) as Tag);
                            if (string.IsNullOrEmpty(newShapeName))
                            {
                                break;
                            }

                            this.ShapeName = newShapeName;
                            break;
                        }
                    }
                }
            }

            // The stored DataItem.Data is read without a null check, so a data item must be
            // attached. Only the changed property's value is compared, so re-setting an unchanged
            // value causes no update.
            if (this.PropertyNames.Contains(e.Property.Name))
            {
                StringBuilder sb = new StringBuilder();
                this.Serialize(sb);

                string newdata = sb.ToString();
                if (new AOTXmlDataHelper().IsDifferentPropertyValue(e.Property.Name, this.DataItem.Data, newdata))
                {
                    this.UpdateDataItem(newdata);
                }
            }
            else if (string.Equals(e.Property.Name, "CustomFacePlateData"))
            {
                StringBuilder sb = new StringBuilder();
                this.Serialize(sb);
                string newdata = sb.ToString();
                AOTXmlDataHelper dataHelper = new AOTXmlDataHelper();
                string nodeName = "CustomFacePlate";
                string newNode = dataHelper.GetNodeOuterXml(newdata, nodeName);
                string oldNode = dataHelper.GetNodeOuterXml(this.DataItem.Data, nodeName);
                if (!string.Equals(newNode, oldNode))
                {
                    this.UpdateDataItem(newdata);
                }
            }
            else if (string.Equals(e.Property.Name, "FacePlateData"))
            {
                StringBuilder sb = new StringBuilder();
                this.Serialize(sb);
                string newdata = sb.ToString();

                AOTXmlDataHelper dataHelper = new AOTXmlDataHelper();
                string nodeName = "FacePlate";

                string newNode = dataHelper.GetNodeOuterXml(newdata, nodeName);
                string oldNode = dataHelper.GetNodeOuterXml(this.DataItem.Data, nodeName);

                if (!string.Equals(newNode, oldNode))
                {
                    this.UpdateDataItem(newdata);
                }
            }
        }

        /// <summary>
        /// Serialize the ciscanvasvalve instance for display in the studio manager.
        /// </summary>
        /// <param name="sb">The string builder.</param>
        public override void Serialize(StringBuilder sb)
        {
            // Geometry is written as fractions of the canvas size. A valve 120 wide on a 600-wide
            // canvas gives 0.2, which LoadTemplate multiplies back. Without a canvas, or with zero
            // size, the divisor is 1 and raw pixels are written.
            double actualWidth = this.Canvas == null ? 1 : this.Canvas.ActualWidth;
            double actualHeight = this.Canvas == null ? 1 : this.Canvas.ActualHeight;
            if (actualWidth == 0)
            {
                actualWidth = 1;
            }

            if (actualHeight == 0)
            {
                actualHeight = 1;
            }

            // The images path stays null when the canvas is not a project canvas or has no
            // project. It is passed to every brush serialization.
            string _imagesPath = null;
            if (this.Canvas is ISProjectCanvas)
            {
                Project _currentProject = (this.Canvas as ISProjectCanvas).Project;
                if (_currentProject != null)
                {
                    _imagesPath = _currentProject.TempFolderImagesPath;
                }
            }

            // Nothing is appended unless both faceplates exist.
            if (this.FacePlate == null || this.CustomFacePlate == null)
            {
                return;
            }

            // ShapeName uses placeholder 12 but is written after Y. Header and ShapeName go
            // through ChangeSpecialCharacters. Brushes are serialized with the project images
            // path, and Orientation is written through its ToString.
            sb.AppendLine(string.Format("<Valve Width=\"{0}\" Height=\"{1}\" X=\"{2}\" " +
                "Y=\"{3}\" ShapeName=\"{12}\" Fill=\"{4}\" Stroke=\"{5}\" Header=\"{6}\" StatusTag=\"{7}\" " +
                "StatusValue=\"{8}\" OpenFillColour=\"{9}\" CloseFillColour=\"{10}\" Orientation=\"{11}\" FacePlateBackground=\"{13}\" >",
                (this.Width / actualWidth).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (this.Height / actualHeight).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (this.X / actualWidth).ToString(System.Globalization.CultureInfo.InvariantCulture),
                (this.Y / actualHeight).ToString(System.Globalization.CultureInfo.InvariantCulture),
                Helper.Injection.Serialize(this.Fill, _imagesPath),
                Helper.Injection.Serialize(this.Stroke, _imagesPath),
                Helper.Injection.ChangeSpecialCharacters(this.Header, true),
                this.StatusTag == null ? string.Empty : this.StatusTag.ID.ToString(),
                this.StatusValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Helper.Injection.Serialize(this.OpenFillColour, _imagesPath),
                Helper.Injection.Serialize(this.CloseFillColour, _imagesPath),
                this.Orientation,
                Helper.Injection.ChangeSpecialCharacters(this.ShapeName, true),
                Helper.Injection.Serialize(this.FacePlateBackground, _imagesPath)));

            // Both faceplates are nested before the closing tag: FacePlate first, then
            // CustomFacePlate. OnPropertyChanged finds them by node name when comparing.
            this.FacePlate.Serialize(sb);
            this.CustomFacePlate.Serialize(sb);

            sb.AppendLine("</Valve>");
        }
    }
}
