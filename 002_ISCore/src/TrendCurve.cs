/*
 * Implements a trend curve: a Curve with a single variable collection, which defaults to
 * DynamicVariables. Serialize writes a TrendCurve element with ID, name, type and background,
 * followed by a Variables block. Deserialize reads those attributes back and hands the first child
 * node to the variable collection. Trends creates trend curves and builds one for each child node
 * when loading.
 */
using IS.Helper;
using System;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace IS.Core
{
    public class TrendCurve : IS.Core.Curve
    {
        public TrendCurve(Project project)
            : base(project)
        {
            // The name is made unique against project.Trends, so project must be non-null.
            // Example: with no trends yet, the name is "New Trend 0".
            Name = GetNewName("New Trend", project.Trends);
            this.Variables = new DynamicVariables(project);
        }

        /// <summary>
        /// Running the normal constructor first creates the Variables collection before Deserialize
        /// fills it.
        /// </summary>
        public TrendCurve(XmlNode node, Project project)
            : this(project)
        {
            Deserialize(node);
        }

        #region Variables

        private Variables _Variables;
        public Variables Variables
        {
            get { return _Variables; }
            set { if (_Variables == value) return; _Variables = value; OnChange("Variables"); }
        }

        #endregion

        #region Public Methods

        public void AddVariable()
        {
            this.Variables.AddNew();
        }

        public override void Serialize(StringBuilder sb)
        {
            string imageFolder = null;

            if (Project != null)
            {
                imageFolder = Project.TempFolderImagesPath;
            }

            sb.AppendLine(string.Format("<TrendCurve ID=\"{0}\" Name=\"{1}\" Type=\"{2}\" Background=\"{3}\" >"
                , ID
                , Injection.ChangeSpecialCharacters(Name, true)
                , (int)this.Type
                , Injection.Serialize(Background, imageFolder)));

            sb.AppendLine("<Variables>");
            this.Variables.Serialize(sb);
            sb.AppendLine("</Variables>");

            sb.AppendLine("</TrendCurve>");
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
                // The raw text is kept alongside the rebuilt brush, and the image folder is null
                // when there is no project.
                this.BackgroundString = att.Value;
                this.Background = Injection.Deserialize(this.Background, att.Value, imageFolder);
            }

            // Only the first child is read, whatever its element name. Any further children are
            // ignored.
            if (node.ChildNodes.Count > 0)
            {
                this.Variables.Deserialize(node.ChildNodes[0]);
            }
        }
        #endregion
    }
    public class Trends : Curves
    {
        public Trends(Project project)
            : base(project)
        {
        }

        public override void AddNew()
        {
            this.AddNew(new TrendCurve(this.Project));
        }

        /// <summary>
        /// Every child node becomes a new TrendCurve appended with its Delete handler attached.
        /// Existing trends are kept.
        /// </summary>
        public override void Deserialize(XmlNode node)
        {
            foreach (XmlNode n in node.ChildNodes)
            {
                this.AddNew(new TrendCurve(n, Project));
            }
        }
    }
}
