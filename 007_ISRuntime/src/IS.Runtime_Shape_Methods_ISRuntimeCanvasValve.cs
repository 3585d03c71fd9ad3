/*
 * Runtime valve shape that colours itself from live variables and keeps its saved XML in step with
 * edits to itself and its faceplate. The constructor creates a runtime faceplate and listens to
 * it. SetVariables then resolves tag references, subscribes the status tag and three faceplate
 * tags to one recolour handler, and forces a first recolour. Property changes on the shape or the
 * faceplate re-serialize the whole valve, and the data item is updated only when the affected
 * attribute or nested node differs from what is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.ComponentModel;
using System.Globalization;

using IS.Controls;
using IS.Communication;
using IS.Core;
using IS.Helper;

using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;

namespace IS.Runtime
{
    /// <summary>
    /// Takes variables through IISCanvasShapeSetter and exposes its custom faceplate through
    /// ICustomFacePlate. GetScreen returns null, so this shape resolves no screen by name.
    /// </summary>
    public class ISRuntimeCanvasValve : ISCanvasValve, IISCanvasShapeSetter, ICustomFacePlate
    {
        #region Private Fields
        // Private
        private Project _project;
        // Property names that should force an XML update if changed
        private readonly List<string> PropertyNames = new List<string> { "Width", "Height", "X", "Y", "Fill", "Stroke", "Header", "StatusTag", "StatusValue", "OpenFillColour", "CloseFillColour", "Orientation", "ShapeName", "FacePlateBackground" };
        /// <summary>
        /// Faceplate property names whose change rewrites the FacePlate node. Lookup is by
        /// Contains, so repeated names have no extra effect.
        /// </summary>
        private readonly List<string> PropertyNamesFacePlate = new List<string> { "OpenPercent", "ActuatorFail", "OpenCloseAction", "OpenActionValue", "CloseActionValue", "OpenActionIsActive", "CloseActionIsActive", "CloseActionIsActive", "CloseActionIsActive", "OpenPercentIsActive", "FailPosition" };
        #endregion
        #region Constructor
        /// <summary>
        /// Standard constructor.
        /// </summary>
        public ISRuntimeCanvasValve(Project p)
        {
            _project = p;

            //Create the runtime facePlate
            base.FacePlate = new RuntimeFacePlate_Valve(this);
            // Subscribed before any variables are set, so faceplate edits reach the data item from
            // construction on.
            this.FacePlate.PropertyChanged += FacePlate_PropertyChanged;
        }
        #endregion
        protected override ISScreen GetScreen(string name)
        {
            return null;
        }
        public void SetVariables(Variables variables)
        {
            // Runs first, so the checks below see whatever the shared setter put in place of the
            // tag references. Only values that are communication Variables get a handler.
            ISCanvasShapeSetter.SetVariables(this, variables);

            // All four tags share one handler, which re-reads every tag on each change, so it does
            // not matter which tag fired.
            if (this.FacePlate != null)
            {
                if (this.FacePlate.OpenCloseAction is Variable)
                {
                    (this.FacePlate.OpenCloseAction as Variable).PropertyChanged += new PropertyChangedEventHandler(ISRuntimeCanvasValve_PropertyChanged);
                }
                if (this.FacePlate.OpenPercent is Variable)
                {
                    (this.FacePlate.OpenPercent as Variable).PropertyChanged += new PropertyChangedEventHandler(ISRuntimeCanvasValve_PropertyChanged);
                }
                if (this.FacePlate.FailPosition is Variable)
                {
                    (this.FacePlate.FailPosition as Variable).PropertyChanged += new PropertyChangedEventHandler(ISRuntimeCanvasValve_PropertyChanged);
                }
                if (this.StatusTag is Variable)
                {
                    (this.StatusTag as Variable).PropertyChanged += new PropertyChangedEventHandler(ISRuntimeCanvasValve_PropertyChanged);
                }
            }

            // The tooltip comes only from OpenCloseAction, and only when the project enables
            // tooltips and the text is not blank; otherwise the existing ToolTip stays.
            if (_project.Globals.Tooltip && this.FacePlate.OpenCloseAction is Variable)
            {
                var tt = (this.FacePlate.OpenCloseAction as Variable).Tooltip;
                if (!string.IsNullOrWhiteSpace(tt))
                {
                    this.ToolTip = tt;
                }
            }

            //force to update the status.
            ISRuntimeCanvasValve_PropertyChanged(null, new PropertyChangedEventArgs("Value"));
        }
        public void SetAlarms(AlarmVariables alarms)
        {
        }
        /// <summary>
        /// Undoes the four subscriptions made in SetVariables; removing a handler that was never
        /// added has no effect.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // The tags outlive the screen, so their handlers are removed with the shape.
            if (this.FacePlate != null)
            {
                if (this.FacePlate.OpenCloseAction is Variable)
                {
                    (this.FacePlate.OpenCloseAction as Variable).PropertyChanged -= ISRuntimeCanvasValve_PropertyChanged;
                }
                if (this.FacePlate.OpenPercent is Variable)
                {
                    (this.FacePlate.OpenPercent as Variable).PropertyChanged -= ISRuntimeCanvasValve_PropertyChanged;
                }
                if (this.FacePlate.FailPosition is Variable)
                {
                    (this.FacePlate.FailPosition as Variable).PropertyChanged -= ISRuntimeCanvasValve_PropertyChanged;
                }
                if (this.StatusTag is Variable)
                {
                    (this.StatusTag as Variable).PropertyChanged -= ISRuntimeCanvasValve_PropertyChanged;
                }
            }
        }
        /// <summary>
        /// Recolours the valve whenever a bound tag reports a new Value. The sender is ignored and
        /// all tags are read afresh.
        /// </summary>
        void ISRuntimeCanvasValve_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "Value")
                {
                    var tag = this.StatusTag as Variable;
                    var cvTag = this.FacePlate.OpenCloseAction as Variable;
                    var cvTag1 = this.FacePlate.OpenPercent as Variable;

                    var cvTag3 = this.FacePlate.FailPosition as Variable;

                    // Nothing is redrawn unless OpenCloseAction or OpenPercent is bound, even when
                    // a status tag exists.
                    if (cvTag == null && cvTag1 == null) return;

                    if (cvTag3 == null)
                    {
                        // Without a FailPosition tag, the status tag decides if it is present:
                        // StatusTag 3 with StatusValue 2 gives the open colour, while 2 or less
                        // gives the close colour.
                        if (tag != null)
                        {
                            if (tag.Value.ConvertTo<double>() > this.StatusValue)
                            {
                                this.RedoValve(this.OpenFillColour);
                            }
                            else
                            {
                                this.RedoValve(this.CloseFillColour);
                            }
                        }
                        else// this tag is null, so we follow the cvTag
                        {
                            // Without a status tag, the valve shows open if either action tag is
                            // above zero; for example, OpenCloseAction 0 with OpenPercent 15 gives
                            // open.
                            if ((cvTag != null && cvTag.Value.ConvertTo<double>() > 0)
                                || (cvTag1 != null && cvTag1.Value.ConvertTo<double>() > 0))
                            {
                                this.RedoValve(this.OpenFillColour);
                            }
                            else
                            {
                                this.RedoValve(this.CloseFillColour);
                            }
                        }
                    }
                    else if (cvTag3.Value.ConvertTo<int>() != 1)
                    {
                        if (cvTag1 != null && cvTag1.Value.ConvertTo<double>() > 0)
                        {
                            this.RedoValve(this.OpenFillColour);
                        }
                        else
                        {
                            this.RedoValve(this.CloseFillColour);
                        }
                    }   
                    else if (cvTag1 != null && cvTag1.Value.ConvertTo<double>() > 0)
                    {
                        this.RedoValve(this.OpenFillColour);
                    }
                    else
                    {
                        this.RedoValve(this.CloseFillColour); 
                    }

                }
            }
            catch (Exception ex)
            {
                // Conversion or drawing errors go to the WriteLine extension and are swallowed, so
                // a bad value never propagates into the variable's PropertyChanged caller.
                ex.WriteLine();
            }
        }
        /// <summary>
        /// Three paths keep the data item current. Listed shape properties compare their own
        /// attribute, while CustomFacePlateData and FacePlateData compare the outer XML of their
        /// nested node. Every path serializes the whole valve and stores all of it when a
        /// difference is found.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase)) return;

            //Check the basic properties.
            if (PropertyNames.Contains(e.Property.Name))
            {
                var xml = new StringBuilder();
                this.Serialize(xml);

                var xmlString = xml.ToString();

                if (new AOTXmlDataHelper().IsDifferentPropertyValue(e.Property.Name, this.DataItem.Data, xmlString))
                {
                    this.UpdateDataItem(xmlString);
                }
            }
            //Check custom faceplate
            else if (string.Equals(e.Property.Name, "CustomFacePlateData"))
            {
                var xml = new StringBuilder();
                this.Serialize(xml);

                var xmlString = xml.ToString();

                var dataHelper = new AOTXmlDataHelper();
                var xmlName = "CustomFacePlate";

                // Only the CustomFacePlate node is compared, so differences elsewhere in the XML
                // do not cause an update on this path.
                var ownValue = dataHelper.GetNodeOuterXml(xmlString, xmlName);
                var dataItemValue = dataHelper.GetNodeOuterXml(this.DataItem.Data, xmlName);

                if (!string.Equals(ownValue, dataItemValue))
                {
                    this.UpdateDataItem(xmlString);
                }
            }
            //Check Facepalte
            else if (string.Equals(e.Property.Name, "FacePlateData"))
            {
                var xml = new StringBuilder();
                this.Serialize(xml);

                var xmlString = xml.ToString();

                var dataHelper = new AOTXmlDataHelper();
                var xmlName = "FacePlate";

                var ownValue = dataHelper.GetNodeOuterXml(xmlString, xmlName);
                var dataItemValue = dataHelper.GetNodeOuterXml(this.DataItem.Data, xmlName);

                if (!string.Equals(ownValue, dataItemValue))
                {
                    this.UpdateDataItem(xmlString);
                }
            }


        }
        /// <summary>
        /// Handles faceplate property changes the same way as the FacePlateData path above:
        /// serialize the valve, then update the data item only if the FacePlate node differs.
        /// </summary>
        void FacePlate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase)) return;


            if (PropertyNamesFacePlate.Contains(e.PropertyName))
            {
                var xml = new StringBuilder();
                this.Serialize(xml);

                var xmlString = xml.ToString();


                var dataHelper = new AOTXmlDataHelper();
                var xmlName = "FacePlate";

                var ownValue = dataHelper.GetNodeOuterXml(xmlString, xmlName);
                var dataItemValue = dataHelper.GetNodeOuterXml(this.DataItem.Data, xmlName);

                if (!string.Equals(ownValue, dataItemValue))
                {
                    this.UpdateDataItem(xmlString);
                }
            }
        }
        public override void Serialize(StringBuilder sb)
        {
            //We need this to calc the XAML element position percentages.
            var cWidth = (this.Canvas == null ? 1 : this.Canvas.ActualWidth);
            var cHeight = (this.Canvas == null ? 1 : this.Canvas.ActualHeight);
            // REspect divide by zero
            if (cWidth == 0) cWidth = 1d;
            if (cHeight == 0) cHeight = 1d;

            // if possible grab the working directory
            string working_folder = null;
            // Brush values are serialized against the project's temp images folder; null is passed
            // when the shape is not on an ISProjectCanvas or the canvas has no project.
            var canvas = this.Canvas as ISProjectCanvas;
            if (canvas != null)
            {
                var p = canvas.Project;
                // Use the Temp folder.
                if (p != null)
                {
                    working_folder = p.TempFolderImagesPath;
                }
            }

            // check that nested elements are initialzied.
            if (this.FacePlate == null || this.CustomFacePlate == null)
                return;


            // Reached only when both faceplates exist; otherwise the builder stays empty.
            // ShapeName uses placeholder 12 and FacePlateBackground uses 13, whatever their
            // position in the attribute list. Header and ShapeName go through
            // ChangeSpecialCharacters, and Orientation uses its default ToString.
            sb.AppendLine(string.Format("<Valve Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" ShapeName=\"{12}\" Fill=\"{4}\" Stroke=\"{5}\" Header=\"{6}\" StatusTag=\"{7}\" StatusValue=\"{8}\" OpenFillColour=\"{9}\" CloseFillColour=\"{10}\" Orientation=\"{11}\" FacePlateBackground=\"{13}\" >", (this.Width / cWidth).ToString(CultureInfo.InvariantCulture), (this.Height / cHeight).ToString(CultureInfo.InvariantCulture), (this.X / cWidth).ToString(CultureInfo.InvariantCulture), (this.Y / cHeight).ToString(CultureInfo.InvariantCulture), this.Fill.Serialize(working_folder), this.Stroke.Serialize(working_folder), this.Header.ChangeSpecialCharacters(true), this.StatusTag == null ? "" : this.StatusTag.ID.ToString(), this.StatusValue.ToString(CultureInfo.InvariantCulture), this.OpenFillColour.Serialize(working_folder), this.CloseFillColour.Serialize(working_folder), this.Orientation, this.ShapeName.ChangeSpecialCharacters(true), this.FacePlateBackground.Serialize(working_folder)));

            // The Valve element wraps the FacePlate element and then the CustomFacePlate element,
            // which are the nodes compared by name in the change handlers.
            base.FacePlate.Serialize(sb);
            CustomFacePlateSerialize(sb, this.CustomFacePlate);

            sb.AppendLine("</Valve>");
        }
        void CustomFacePlateSerialize(StringBuilder sb, FacePlate_Custom fc)
        {
            // FacePlateContent is inserted as it is, without escaping, on its own indented line
            // between the CustomFacePlate tags.
            sb.Append(string.Format("\r\n<CustomFacePlate>\r\n    {0}\r\n</CustomFacePlate>", fc.FacePlateContent));
        }



        /// <summary>
        /// Explicit interface member that reads and writes the same base CustomFacePlate that
        /// Serialize writes out.
        /// </summary>
        FacePlate_Custom ICustomFacePlate.CustomFacePlate
        {
            get { return base.CustomFacePlate; }
            set { base.CustomFacePlate = value; }
        }
    }
}
