/*
 * Extends Variable into a chart variable bound to a Tag, with a group name, a scale range, a
 * colour, a dash style and axis flags. Setters raise a notification only on a real change, and
 * setting Tag keeps TagID in step. Serialize writes one self-closing DynamicVariable element.
 * Deserialize reads the attributes back and resolves the Tag through the Tags collection, so Tags
 * must be assigned first; the (node, tags) constructor does this. ConvertToVariable fills the
 * object from a 6- or 7-field string array. DynamicVariables creates variables bound to the owning
 * project's Tags.
 */
using IS.Helper;
using System;
using System.Xml.Serialization;

namespace IS.Core
{
    /// <summary>
    /// XmlInclude lets XmlSerializer handle these concrete brush, style and transform types when
    /// they appear in members declared with a base type, such as the Brush in Color.
    /// </summary>
    [XmlInclude(typeof(System.Windows.Media.SolidColorBrush))]
    [XmlInclude(typeof(System.Windows.Media.Brush))]
    [XmlInclude(typeof(cChartDashStyle))]
    [XmlInclude(typeof(System.Windows.Media.MatrixTransform))]
    public class DynamicVariable : IS.Core.Variable
    {
        /// <summary>
        /// Leaves Tags null and Style at its default. Deserialize, BeReplaced and ConvertToVariable
        /// call into Tags, so it must be assigned before they run.
        /// </summary>
        public DynamicVariable()
        {

        }

        public DynamicVariable(Tags tags)
        {
            this.Tags = tags;
            this.Style = cChartDashStyle.Solid;
        }

        /// <summary>
        /// Chaining to the (tags) constructor sets Tags and the Solid style before the node's
        /// attributes are applied.
        /// </summary>
        public DynamicVariable(System.Xml.XmlNode node, Tags tags)
            : this(tags)
        {
            Deserialize(node);
        }

        #region Variables

        private string _TagID;
        public string TagID
        {
            get
            {
                return _TagID;
            }
            set
            {
                if (_TagID == value) return;
                _TagID = value; OnChange("TagID");
            }
        }

        [XmlIgnore]
        private Tag _Tag;
        /// <summary>
        /// Kept out of XML serialization. The link to the tag travels as the TagID string instead.
        /// </summary>
        [XmlIgnore]
        public Tag Tag
        {
            get { return _Tag; }
            // The setter writes TagID (empty when the tag is null) before raising "Tag", so
            // listeners see the "TagID" notification first.
            set { if (_Tag == value) return; _Tag = value; TagID = Tag == null ? string.Empty : this.Tag.ID.ToString(); OnChange("Tag"); }
        }

        private string _GroupName;
        public string GroupName
        {
            get { return _GroupName; }
            set { if (_GroupName == value) return; _GroupName = value; OnChange("GroupName"); }
        }

        private double _MinScale;
        public double MinScale
        {
            get { return _MinScale; }
            set { if (_MinScale == value) return; _MinScale = value; OnChange("MinScale"); }
        }

        private double _MaxScale;
        public double MaxScale
        {
            get { return _MaxScale; }
            set { if (_MaxScale == value) return; _MaxScale = value; OnChange("MaxScale"); }
        }

        private bool _OpenColor;
        public bool OpenColor
        {
            get { return _OpenColor; }
            set { if (_OpenColor == value) return; _OpenColor = value; OnChange("OpenColor"); }
        }

        private System.Windows.Media.Brush _Color;
        public System.Windows.Media.Brush Color
        {
            get { return _Color; }
            // ColorString is refreshed only for a non-null brush. Setting Color to null keeps the
            // previous ColorString.
            set { if (_Color == value) return; _Color = value; if (_Color != null) ColorString = _Color.ToString(); OnChange("Color"); }
        }

        private string _ColorString;
        public string ColorString
        {
            get { return _ColorString; }
            set { if (_ColorString == value) return; _ColorString = value; OnChange("ColorString"); }
        }

        private cChartDashStyle _Style;
        public cChartDashStyle Style
        {
            get { return _Style; }
            set { if (_Style == value) return; _Style = value; OnChange("Style"); }
        }

        [XmlIgnore]
        private Tags _Tags;
        [XmlIgnore]
        public Tags Tags
        {
            get { return _Tags; }
            set { if (_Tags == value) return; _Tags = value; OnChange("Tags"); }
        }

        private bool _HasError;
        public bool HasError
        {
            get
            {
                return _HasError;
            }
            set
            {
                if (_HasError == value) return;
                _HasError = value;
                OnChange("HasError");
            }
        }

        private bool _IsEnabled;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { if (_IsEnabled == value) return; _IsEnabled = value; OnChange("IsEnabled"); }
        }

        private int _AxisID;
        public int AxisID
        {
            get { return _AxisID; }
            set { if (_AxisID == value) return; _AxisID = value; OnChange("AxisID"); }
        }

        private bool _YAxisIsEnabled;
        public bool YAxisIsEnabled
        {
            get { return _YAxisIsEnabled; }
            set { if (_YAxisIsEnabled == value) return; _YAxisIsEnabled = value; OnChange("YAxisIsEnabled"); }
        }

        /// <summary>
        /// A plain auto-property with no change notification, and it is not written by Serialize.
        /// </summary>
        public bool IsReadLastSetting { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Resets the descriptive fields. Color becomes White rather than null, and clearing Tag
        /// also empties TagID through its setter. ID, AxisID and the enable/error flags are left
        /// untouched.
        /// </summary>
        public void Clear()
        {
            Name = string.Empty;
            Tag = null;
            GroupName = string.Empty;
            MinScale = 0;
            MaxScale = 0;
            Color = System.Windows.Media.Brushes.White;
            Style = cChartDashStyle.Solid;
        }

        public override void Serialize(System.Text.StringBuilder sb)
        {
            // MinScale and MaxScale are written with the current culture, and Deserialize parses
            // them the same way, so a file saved under one decimal separator may not load under
            // another. GroupName is escaped the same way as Name.
            sb.AppendLine(string.Format("<DynamicVariable ID=\"{0}\" Name=\"{1}\" Tag=\"{2}\" GroupName=\"{3}\" MinScale=\"{4}\" MaxScale=\"{5}\" Color=\"{6}\" Style=\"{7}\" />"
                , this.ID
                , Injection.ChangeSpecialCharacters(this.Name, true)
                , Tag == null ? string.Empty : this.Tag.ID.ToString()
                , Injection.ChangeSpecialCharacters(this.GroupName, true)
                , this.MinScale
                , this.MaxScale
                , this.ColorString
                , (int)this.Style));
        }

        /// <summary>
        /// Each attribute is optional; a missing one keeps the current value. A malformed ID, scale
        /// or Style value throws from the parse call. Style is cast from the parsed integer without
        /// a range check.
        /// </summary>
        public override void Deserialize(System.Xml.XmlNode node)
        {
           System.Xml.XmlNode att = node.Attributes.GetNamedItem("ID");
            if (att != null) this.ID = new Guid(att.Value);

            att = node.Attributes.GetNamedItem("Name");
            if (att != null) this.Name = Injection.ChangeSpecialCharacters(att.Value, false);

            att = node.Attributes.GetNamedItem("Tag");
            // Resolves the stored tag ID against this variable's Tags, so the result depends on
            // that collection's contents at load time.
            if (att != null) this.Tag = this.Tags.GetTag(att.Value);

            att = node.Attributes.GetNamedItem("GroupName");
            if (att != null) this.GroupName = Injection.ChangeSpecialCharacters(att.Value, false);

            att = node.Attributes.GetNamedItem("MinScale");
            if (att != null) MinScale = double.Parse(att.Value);

            att = node.Attributes.GetNamedItem("MaxScale");
            if (att != null) MaxScale = double.Parse(att.Value);

            att = node.Attributes.GetNamedItem("Color");
            if (att != null)
            {
                // ColorString receives the raw text first. The Color setter may then overwrite it
                // with the resulting brush's ToString text.
                this.ColorString = att.Value;
                this.Color = Injection.Deserialize(this.Color, att.Value);
            }

            att = node.Attributes.GetNamedItem("Style");
            if (att != null) this.Style = (cChartDashStyle)(int.Parse(att.Value));
        }

        /// <summary>
        /// Copies the descriptive fields from another DynamicVariable. Null or any other type is
        /// ignored. ID and the enable, axis and error flags are not copied.
        /// </summary>
        public void BeReplaced(object variableObj)
        {
            var variable = variableObj as DynamicVariable;
            if (variable == null) return;

            this.Name = variable.Name;
            // The tag is looked up by the source's TagID in this instance's Tags, so the Tag
            // object comes from this collection rather than from the source.
            this.Tag = this.Tags.GetTag(variable.TagID);
            this.GroupName = variable.GroupName;
            this.MinScale = variable.MinScale;
            this.MaxScale = variable.MaxScale;
            this.Color = variable.Color;
            this.Style = variable.Style;
        }

        /// <summary>
        /// Expects [name, tag name, group, min scale, max scale, style name, optional colour].
        /// Example: {"Speed","T1","G1","0","100","Solid"} sets every field and returns true. Name,
        /// Tag and GroupName are assigned before the scales are parsed, so a false result can leave
        /// them already changed.
        /// </summary>
        public bool ConvertToVariable(string[] parms)
        {
            try
            {
                if (parms == null || (parms.Length != 6 && parms.Length != 7) )
                {
                    return false;
                }

                this.Name = parms[0];
                this.Tag = this.Tags.GetTagByName(parms[1]);
                this.GroupName = parms[2];

                double minScale = 0;
                // TryParse uses the current culture, so the decimal separator must match the
                // machine's settings.
                if (!double.TryParse(parms[3], out minScale))
                {
                    return false;
                }
                this.MinScale = minScale;

                double maxScale = 0;
                if (!double.TryParse(parms[4], out maxScale))
                {
                    return false;
                }
                this.MaxScale = maxScale;

                // Enum.Parse throws on an unknown name, and so does an unparsable colour string.
                // Either exception is caught below, logged, and turned into false.
                this.Style = (cChartDashStyle)(Enum.Parse(typeof(cChartDashStyle), parms[5]));
                //This value can be null
                if (parms.Length == 7 && !string.IsNullOrEmpty(parms[6])) 
                {
                    var c = new System.Windows.Media.BrushConverter();
                    this.Color = (System.Windows.Media.Brush)c.ConvertFromString(parms[6]);
                }
                return true;
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
                return false;
            }
        }
        #endregion
    }
    /// <summary>
    /// A Variables collection whose AddNew creates DynamicVariable objects bound to Project.Tags.
    /// The project passed in must be non-null before AddNew or Deserialize is called.
    /// </summary>
    public class DynamicVariables : Variables
    {
        public DynamicVariables(Project project)
        {
            Project = project;
        }

        private Project Project { get; set; }

        public override void AddNew()
        {
            this.AddNew(new DynamicVariable(this.Project.Tags));
        }

        /// <summary>
        /// Returns the added instance so the caller can fill it in; its Delete handler is already
        /// attached.
        /// </summary>
        public DynamicVariable AddNewDynamicVariable()
        {
            var variable = new DynamicVariable(this.Project.Tags);
            this.AddNew(variable);
            return variable;
        }

        /// <summary>
        /// Every child node becomes a new variable appended to the collection. Existing entries are
        /// kept, and child element names are not checked.
        /// </summary>
        public override void Deserialize(System.Xml.XmlNode node)
        {
            foreach (System.Xml.XmlNode n in node.ChildNodes)
            {
                this.AddNew(new DynamicVariable(n, this.Project.Tags));
            }
        }
    }
}
