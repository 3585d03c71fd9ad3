/*
 * Implements a map curve: a Curve with two operating-point tags, an operation scale range, and two
 * variable collections, one dynamic and one static. Serialize writes a MapCurve element holding
 * ID, name, type, background and the two operating-point tag IDs, followed by DynamicVariables and
 * StaticVariables blocks. Deserialize reads those attributes back, resolving the tags through
 * Project.Tags, and routes child elements to the matching collection by case-insensitive name.
 * Background images are written and read through the project's temporary image folder when a
 * project is present. Maps creates map curves and builds one for each child node when loading.
 */
using IS.Helper;
using System;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace IS.Core
{
    public class MapCurve : IS.Core.Curve
    {
        /// <summary>
        /// project must be non-null here, because project.Maps is read to generate the name.
        /// </summary>
        public MapCurve(Project project)
            : base(project)
        {
            // Example: with one map already present and no name clash, the new map is called "New
            // Map 1".
            Name = GetNewName("New Map", project.Maps);
            this.DynamicVariables = new DynamicVariables(project);
            this.StaticVariables = new StaticVariables();
        }

        /// <summary>
        /// Running the normal constructor first creates both collections before Deserialize fills
        /// them. The generated ID and name are then overwritten if the node carries them.
        /// </summary>
        public MapCurve(XmlNode node, Project project)
            : this(project)
        {
            Deserialize(node);
        }

        #region Variables

        private Tag _OperationPointX;
        public Tag OperationPointX
        {
            get { return _OperationPointX; }
            set { if (_OperationPointX == value) return; _OperationPointX = value; OnChange("OperationPointX"); }
        }

        private Tag _OperationPointY;
        public Tag OperationPointY
        {
            get { return _OperationPointY; }
            set { if (_OperationPointY == value) return; _OperationPointY = value; OnChange("OperationPointY"); }
        }

        /// <summary>
        /// This flag and the two that follow are plain auto-properties: they raise no notification
        /// and are not written to XML here.
        /// </summary>
        public bool IsReadOperationScale { get; set; }

        public bool IsReadLastSettingForYAxis { get; set; }

        public bool IsReadLastSettingForOperation { get; set; }

        /// <summary>
        /// Backs OperationMinScale; together with OperationMaxScale it is neither written by
        /// Serialize nor read by Deserialize.
        /// </summary>
        private double _MinScale;
        public double OperationMinScale
        {
            get { return _MinScale; }
            set { if (_MinScale == value) return; _MinScale = value; OnChange("OperationMinScale"); }
        }

        private double _MaxScale;
        public double OperationMaxScale
        {
            get { return _MaxScale; }
            set { if (_MaxScale == value) return; _MaxScale = value; OnChange("OperationMaxScale"); }
        }

        /// <summary>
        /// Typed as the Variables base, so any Variables subclass can be assigned. The constructor
        /// supplies DynamicVariables here and StaticVariables below.
        /// </summary>
        private Variables _DynamicVariables;
        public Variables DynamicVariables
        {
            get { return _DynamicVariables; }
            set { if (_DynamicVariables == value) return; _DynamicVariables = value; OnChange("DynamicVariables"); }
        }

        private Variables _StaticVariables;
        public Variables StaticVariables
        {
            get { return _StaticVariables; }
            set { if (_StaticVariables == value) return; _StaticVariables = value; OnChange("StaticVariables"); }
        }

        private bool _YAxisIsEnabled;
        public bool YAxisIsEnabled
        {
            get { return _YAxisIsEnabled; }
            set
            {
                if (_YAxisIsEnabled == value) return;
                _YAxisIsEnabled = value;
                OnChange("YAxisIsEnabled");
            }
        }

        private bool _IsEnabled;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { if (_IsEnabled == value) return; _IsEnabled = value; OnChange("IsEnabled"); }
        }

        #endregion

        #region Public Methods

        public void AddDynamicVariable()
        {
            this.DynamicVariables.AddNew();
        }

        public void AddStaticVariable()
        {
            this.StaticVariables.AddNew();
        }

        public override void Serialize(StringBuilder sb)
        {
            string imageFolder = null;

            if (Project != null)
            {
                imageFolder = Project.TempFolderImagesPath;
            }

            // A null operating point is formatted by string.Format as an empty string, so the
            // attribute is still written, but empty.
            sb.AppendLine(string.Format("<MapCurve ID=\"{0}\" Name=\"{1}\" Type=\"{2}\" Background=\"{3}\" OperationPointX=\"{4}\" OperationPointY=\"{5}\">"
                , ID
                , Injection.ChangeSpecialCharacters(Name, true)
                , (int)this.Type
                , Injection.Serialize(Background, imageFolder)
                , this.OperationPointX != null ? this.OperationPointX.ID.ToString() : null
                , this.OperationPointY != null ? this.OperationPointY.ID.ToString() : null
                ));

            // The wrapper element names match the cases that Deserialize switches on after
            // lowercasing.
            sb.AppendLine("<DynamicVariables>");
            this.DynamicVariables.Serialize(sb);
            sb.AppendLine("</DynamicVariables>");

            sb.AppendLine("<StaticVariables>");
            this.StaticVariables.Serialize(sb);
            sb.AppendLine("</StaticVariables>");

            sb.AppendLine("</MapCurve>");
        }

        public override void Deserialize(XmlNode node)
        {
            string imageFolder = null;

            if (Project != null)
            {
                imageFolder = Project.TempFolderImagesPath;
            }

            XmlNode att = node.Attributes.GetNamedItem("ID");
            if (att != null) this.ID = new Guid(att.Value);

            att = node.Attributes.GetNamedItem("Name");
            if (att != null) this.Name = Injection.ChangeSpecialCharacters(att.Value, false);

            att = node.Attributes.GetNamedItem("Type");
            if (att != null) this.Type = (IS.Core.GraphicTypes)int.Parse(att.Value);

            att = node.Attributes.GetNamedItem("Background");
            if (att != null) 
            {
                // The raw text is kept in BackgroundString, and the brush is rebuilt from it using
                // the image folder, which is null when there is no project.
                BackgroundString = att.Value;
                this.Background = Injection.Deserialize(this.Background, att.Value, imageFolder); 
            }

            att = node.Attributes.GetNamedItem("OperationPointX");
            // Project.Tags is dereferenced whenever either operating-point attribute is present.
            if (att != null) this.OperationPointX = this.Project.Tags.GetTag(att.Value);

            att = node.Attributes.GetNamedItem("OperationPointY");
            if (att != null) this.OperationPointY = this.Project.Tags.GetTag(att.Value);

            foreach (XmlNode n in node.ChildNodes)
            {
                // Matching on the lowercased name accepts any capitalisation. Other child names
                // fall through to DebugOnly.Break and are otherwise skipped.
                switch (n.Name.ToLower())
                {
                    case "dynamicvariables":
                        this.DynamicVariables.Deserialize(n);
                        break;
                    case "staticvariables":
                        this.StaticVariables.Deserialize(n);
                        break;
                    default:
                        DebugOnly.Break();
                        break;
                }
            }
        }

        #endregion
    }
    /// <summary>
    /// A Curves collection whose AddNew creates MapCurve objects named against this project's Maps.
    /// </summary>
    public class Maps : Curves
    {
        public Maps(Project project)
            : base(project)
        {
        }

        public override void AddNew()
        {
            this.AddNew(new MapCurve(this.Project));
        }

        /// <summary>
        /// Every child node becomes a new MapCurve appended with its Delete handler attached.
        /// Existing maps are kept.
        /// </summary>
        public override void Deserialize(XmlNode node)
        {
            foreach (XmlNode n in node.ChildNodes)
            {
                this.AddNew(new MapCurve(n, Project));
            }
        }
    }
}
