/*
 * Keeps a controller shape's stored XML in step with the shape and its faceplate at runtime. A
 * tracked property change on either the shape or the faceplate re-runs Serialize. UpdateDataItem
 * is called only when the new XML differs from DataItem.Data, checked either per property through
 * AOTXmlDataHelper or by comparing one named node. Serialize writes a Controller element whose
 * sizes and positions are fractions of the canvas's actual size, then the FacePlate element from
 * RuntimeFacePlate_Controller, then the CustomFacePlate block. SetVariables also links SP2 to SP,
 * so a newer SP2 value is queued as SP's value to save.
 */
using IS.Communication;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;
using IS.Controls;
using IS.Core;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace IS.Runtime
{
    public class ISRuntimeCanvasController : ISCanvasController, IISCanvasShapeSetter, ICustomFacePlate
    {
        Project _project;

        /// <summary>
        /// Shape dependency properties whose changes are checked per property with
        /// IsDifferentPropertyValue. Other names, apart from CustomFacePlateData and FacePlateData,
        /// cause no rewrite.
        /// </summary>
        readonly List<string> PropertyNames = new List<string> { "Width", "Height", "X", "Y", "Fill", "Stroke", "ShapeName", "Header", "Footer", "HysysTag", "FacePlateBackground", "ControllerDescription" };
        /// <summary>
        /// Faceplate property names handled in FacePlate_PropertyChanged. A change to any of them
        /// compares only the FacePlate node of the old and new XML.
        /// </summary>
        readonly List<string> PropertyNamesFacePlate = new List<string> { "SP", "SP2", "OP", "PV", "AL", "LL", "L", "H", "HH", "KP", "TI", "TD", "Mode", "LStatus", "LLStatus", "HStatus", "HHStatus", "OPMinimum", "OPMaximum", "PVMinimum", "PVMaximum", "Mode2", "IncludeCascadeMode" };

        public ISRuntimeCanvasController(Project p)
        {
            _project = p;
            // The faceplate is created before its PropertyChanged subscription, so later faceplate
            // changes reach FacePlate_PropertyChanged.
            FacePlate = new RuntimeFacePlate_Controller(this);

            FacePlate.PropertyChanged += FacePlate_PropertyChanged;
        }
        /// <summary>
        /// Always null: this shape resolves no screen by name.
        /// </summary>
        protected override ISScreen GetScreen(string name)
        {
            return null;
        }

        public void SetVariables(Variables variables)
        {
            ISCanvasShapeSetter.SetVariables(this, variables);

            // The SP2 handler is attached only when SP2 is a communication Variable. It watches
            // SP2's Value and pushes it into SP (see ISRuntimeCanvasController_PropertyChanged).
            if ((this.FacePlate != null) && (this.FacePlate.SP2 != null) && (this.FacePlate.SP2 as IS.Communication.Variable) != null)
            {
                (this.FacePlate.SP2 as Base).PropertyChanged += ISRuntimeCanvasController_PropertyChanged;
            }

            // The tooltip comes from SP, and only when the project's Tooltip setting is on. A
            // blank or missing SP tooltip leaves the current ToolTip as it is.
            if (_project.Globals.Tooltip && (this.FacePlate.SP as IS.Communication.Variable) != null)
            {
                string tt = (this.FacePlate.SP as IS.Communication.Variable).Tooltip;

                if (string.IsNullOrWhiteSpace(tt) == false)
                    this.ToolTip = tt;
            }
        }

        /// <summary>
        /// Copies SP2 into SP only when SP2 is the newer of the two. Example: SP stamped at t1 and
        /// SP2 changing with timestamp t2 later than t1 sets SP.Value_ToSave to SP2.Value. If SP is
        /// as new or newer, nothing is written, and property names other than Value are ignored.
        /// </summary>
        void ISRuntimeCanvasController_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.FacePlate != null && e.PropertyName == "Value")
            {
                IS.Communication.Variable sp = this.FacePlate.SP as IS.Communication.Variable;
                IS.Communication.Variable sp2 = this.FacePlate.SP2 as IS.Communication.Variable;

                if (sp != null && sp2 != null && sp2.Timestamp > sp.Timestamp)
                {
                    sp.Value_ToSave = sp2.Value;
                }
            }

        }

        /// <summary>
        /// No alarms are bound for this shape.
        /// </summary>
        public void SetAlarms(AlarmVariables alarms)
        {
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // UnloadedPending changes never trigger serialization or a data item update.
            if (e.Property.Name.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
                return;

            if (PropertyNames.Contains(e.Property.Name))
            {
                StringBuilder sb = new StringBuilder();

                this.Serialize(sb);

                string newXml = sb.ToString();

                // The helper decides, by property name, whether that property's value in the new
                // XML differs from the stored one. Only then is the whole new XML written.
                if (new AOTXmlDataHelper().IsDifferentPropertyValue(e.Property.Name, DataItem.Data, newXml))
                    UpdateDataItem(newXml);
            }
            else if (string.Equals(e.Property.Name, "CustomFacePlateData"))
            {
                StringBuilder sb = new StringBuilder();
                this.Serialize(sb);

                string xmlToCreate = sb.ToString();
                // For the custom faceplate only the CustomFacePlate node is compared, using an
                // ordinal string comparison. Any textual difference in that node, whitespace
                // included, rewrites the data item.
                string xmlNodeName = "CustomFacePlate";

                AOTXmlDataHelper helper = new AOTXmlDataHelper();
                string nodeOuterXmlToCreate = helper.GetNodeOuterXml(xmlToCreate, xmlNodeName);
                string nodeOuterXmlToBeUpdated = helper.GetNodeOuterXml(DataItem.Data, xmlNodeName);

                if (!string.Equals(nodeOuterXmlToCreate, nodeOuterXmlToBeUpdated))
                    UpdateDataItem(xmlToCreate);
            }
            else if (string.Equals(e.Property.Name, "FacePlateData"))
            {
                StringBuilder sb = new StringBuilder();
                this.Serialize(sb);

                string xmlToCreate = sb.ToString();
                // Same node comparison as the branch above, restricted to the FacePlate node
                // written by RuntimeFacePlate_Controller.
                string xmlNodeName = "FacePlate";

                AOTXmlDataHelper helper = new AOTXmlDataHelper();
                string nodeOuterXmlToCreate = helper.GetNodeOuterXml(xmlToCreate, xmlNodeName);
                string nodeOuterXmlToBeUpdated = helper.GetNodeOuterXml(DataItem.Data, xmlNodeName);

                if (!string.Equals(nodeOuterXmlToCreate, nodeOuterXmlToBeUpdated))
                    UpdateDataItem(xmlToCreate);
            }

        }

        /// <summary>
        /// Handles changes raised by the faceplate object. Serialization still covers the whole
        /// controller, but only the FacePlate node decides whether UpdateDataItem runs.
        /// </summary>
        void FacePlate_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("UnloadedPending", StringComparison.InvariantCultureIgnoreCase))
                return;

            if (PropertyNamesFacePlate.Contains(e.PropertyName))
            {
                StringBuilder sb = new StringBuilder();

                this.Serialize(sb);

                string newXml = sb.ToString();
                string xmlNodeName = "FacePlate";

                AOTXmlDataHelper helper = new AOTXmlDataHelper();
                string nodeOuterXmlToCreate = helper.GetNodeOuterXml(newXml, xmlNodeName);
                string nodeOuterXmlToBeUpdated = helper.GetNodeOuterXml(DataItem.Data, xmlNodeName);

                if (!string.Equals(nodeOuterXmlToCreate, nodeOuterXmlToBeUpdated))
                    UpdateDataItem(newXml);
            }
        }

        public override void Serialize(StringBuilder sb)
        {
            // Positions and sizes are stored relative to the canvas. Example: on an 800 by 600
            // canvas, a shape 200 wide at X 400 is written as Width 0.25 and X 0.5. With no
            // canvas, or a canvas whose actual size is still 0, the divisor falls back to 1 and
            // raw values are written.
            double width = this.Canvas == null ? 1 : this.Canvas.ActualWidth;
            double height = this.Canvas == null ? 1 : this.Canvas.ActualHeight;

            if (width == 0)
                width = 1;

            if (height == 0)
                height = 1;

            string tempFolder = null;

            // The temp image folder comes only from an ISProjectCanvas that has a project.
            // Otherwise null is passed to Injection.Serialize for the brushes.
            if (this.Canvas is ISProjectCanvas)
            {
                Project project = (this.Canvas as ISProjectCanvas).Project;
                if (project != null)
                {
                    tempFolder = project.TempFolderImagesPath;
                }
            }

            // Without a faceplate or custom faceplate nothing is appended, and sb stays as the
            // caller passed it.
            if (this.FacePlate == null || base.CustomFacePlate == null)
                return;

            // ControllerDescription is escaped like Header, Footer and
            // ShapeName.
            sb.AppendLine(string.Format("<Controller Width=\"{0}\" Height=\"{1}\" X=\"{2}\" Y=\"{3}\" ShapeName=\"{9}\" Fill=\"{4}\"  Stroke=\"{5}\" Header=\"{6}\" Footer=\"{7}\" Tag=\"{8}\" FacePlateBackground=\"{10}\" ControllerDescription=\"{11}\">",
                                               (this.Width / width).ToString(CultureInfo.InvariantCulture),
                                               (this.Height / height).ToString(CultureInfo.InvariantCulture),
                                               (this.X / width).ToString(CultureInfo.InvariantCulture),
                                               (this.Y / height).ToString(CultureInfo.InvariantCulture),
                                               IS.Helper.Injection.Serialize(this.Fill, tempFolder),
                                               IS.Helper.Injection.Serialize(this.Stroke, tempFolder),
                                               this.Header.ChangeSpecialCharacters(true),
                                               this.Footer.ChangeSpecialCharacters(true),
                                               this.HysysTag == null ? "" : this.HysysTag.ID.ToString(),
                                               this.ShapeName.ChangeSpecialCharacters(true),
                                               IS.Helper.Injection.Serialize(this.FacePlateBackground, tempFolder),
                                               this.ControllerDescription.ChangeSpecialCharacters(true)));

            // Element order is Controller, FacePlate, CustomFacePlate, then the closing tag. The
            // node names FacePlate and CustomFacePlate must match the names looked up in
            // OnPropertyChanged and FacePlate_PropertyChanged.
            this.FacePlate.Serialize(sb);
            CustomFacePlateSerialize(sb, base.CustomFacePlate);
            sb.AppendLine("</Controller>");
        }

        void CustomFacePlateSerialize(StringBuilder sb, FacePlate_Custom fc)
        {
            // FacePlateContent is inserted as it is, without ChangeSpecialCharacters, so it has to
            // be an XML fragment for the output to stay well formed.
            sb.Append(string.Format("\r\n<CustomFacePlate>\r\n    {0}\r\n</CustomFacePlate>", fc.FacePlateContent));
        }

        #region ICustomFacePlate Implementation
        /// <summary>
        /// Reads and writes the base property, so callers through ICustomFacePlate and through the
        /// base class share one custom faceplate object.
        /// </summary>
        FacePlate_Custom ICustomFacePlate.CustomFacePlate
        {
            get { return base.CustomFacePlate; }
            set { base.CustomFacePlate = value; }
        }
        #endregion
    }

    /// <summary>
    /// Faceplate whose serialization records each bound variable by its ID.
    /// </summary>
    public class RuntimeFacePlate_Controller : FacePlate_Controller
    {
        public RuntimeFacePlate_Controller(ISCanvasController parent) : base(parent) { }

        public override void Serialize(StringBuilder sb)
        {
            // Placeholder numbers do not follow attribute order: PV is {10}, AL is {11} and SP2 is
            // {22}, so keep the arguments in numeric order. Unbound variables write an empty
            // string, the four limits use the invariant culture, and IncludeCascadeMode uses its
            // own ToString.
            sb.AppendLine(string.Format("<FacePlate SP=\"{0}\" SP2=\"{22}\" OP=\"{1}\" PV=\"{10}\" AL=\"{11}\" LL=\"{2}\" L=\"{3}\"  H=\"{4}\"  HH=\"{5}\" KP=\"{6}\" TI=\"{7}\" TD=\"{8}\" Mode=\"{9}\" LStatus=\"{12}\" LLStatus=\"{13}\" HStatus=\"{14}\" HHStatus=\"{15}\" OPMinimum=\"{16}\" OPMaximum=\"{17}\" PVMinimum=\"{18}\" PVMaximum=\"{19}\" Mode2=\"{20}\" IncludeCascadeMode=\"{21}\" />",
                                               (this.SP == null ? "" : this.SP.ID.ToString()),
                                               (this.OP == null ? "" : this.OP.ID.ToString()),
                                               (this.LL == null ? "" : this.LL.ID.ToString()),
                                               (this.L == null ? "" : this.L.ID.ToString()),
                                               (this.H == null ? "" : this.H.ID.ToString()),
                                               (this.HH == null ? "" : this.HH.ID.ToString()),
                                               (this.KP == null ? "" : this.KP.ID.ToString()),
                                               (this.TI == null ? "" : this.TI.ID.ToString()),
                                               (this.TD == null ? "" : this.TD.ID.ToString()),
                                               (this.Mode == null ? "" : this.Mode.ID.ToString()),
                                               (this.PV == null ? "" : this.PV.ID.ToString()),
                                               (this.AL == null ? "" : this.AL.ID.ToString()),
                                               (this.LStatus == null ? "" : this.LStatus.ID.ToString()),
                                               (this.LLStatus == null ? "" : this.LLStatus.ID.ToString()),
                                               (this.HStatus == null ? "" : this.HStatus.ID.ToString()),
                                               (this.HHStatus == null ? "" : this.HHStatus.ID.ToString()),
                                               this.OPMinimum.ToString(CultureInfo.InvariantCulture),
                                               this.OPMaximum.ToString(CultureInfo.InvariantCulture),
                                               this.PVMinimum.ToString(CultureInfo.InvariantCulture),
                                               this.PVMaximum.ToString(CultureInfo.InvariantCulture),
                                               (this.Mode2 == null ? "" : this.Mode2.ID.ToString()),
                                               this.IncludeCascadeMode,
                                               (this.SP2 == null ? "" : this.SP2.ID.ToString())));
        }
    }
}
