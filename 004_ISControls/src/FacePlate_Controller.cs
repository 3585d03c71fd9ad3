using IS.Core;
using IS.Helper;
using System;
using System.Globalization;
using System.Text;
using System.Xml;

namespace IS.Controls
{
    /// <summary>
    /// Holds the links from a controller faceplate to its process tags plus the OP and PV display
    /// ranges. Tag links are resolved by name through the owning project canvas when a saved
    /// project is read, so Parent must be set before Deserialize runs.
    /// </summary>
    public class FacePlate_Controller : Base, IISSerializable
    {
        #region Fields

        /// <summary> The facep late controller content </summary>
        private string _facePlateControllerContent;
        // Tags
        /// <summary> The sp </summary>
        private Tag _SP;
        /// <summary> The sp2 </summary>
        private Tag _SP2;
        /// <summary> The op </summary>
        private Tag _OP;
        // OP Range
        /// <summary> The op minimum </summary>
        private double _OPMinimum;
        /// <summary> The op maximum </summary>
        private double _OPMaximum;
        // Tags
        /// <summary> The pv </summary>
        private Tag _PV;
        // PV Range
        /// <summary> The pv minimum </summary>
        private double _PVMinimum;
        /// <summary> The pv maximum </summary>
        private double _PVMaximum;
        // Tags
        /// <summary> The al </summary>
        private Tag _AL;
        /// <summary> The ll </summary>
        private Tag _LL;
        /// <summary> The l </summary>
        private Tag _L;
        /// <summary> The h </summary>
        private Tag _H;
        /// <summary> The hh </summary>
        private Tag _HH;
        // Tags
        /// <summary> The kp </summary>
        private Tag _KP;
        /// <summary> The ti </summary>
        private Tag _TI;
        /// <summary> The td </summary>
        private Tag _TD;
        // Tags
        /// <summary> The mode </summary>
        private Tag _Mode;
        /// <summary> The mode2 </summary>
        private Tag _Mode2;
        /// <summary> The include cascade mode </summary>
        private bool _IncludeCascadeMode;
        // Status
        /// <summary> The ll status </summary>
        private Tag _LLStatus;
        /// <summary> The l status </summary>
        private Tag _LStatus;
        /// <summary> The h status </summary>
        private Tag _HStatus;
        /// <summary> The hh status </summary>
        private Tag _HHStatus;
        #endregion

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="FacePlate_Controller"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public FacePlate_Controller(ISCanvasController parent)
        {
            // Parent is the only route to the project's tag list; GetTag dereferences it without a
            // null check, so a faceplate built with a null parent fails on the first non-empty tag
            // name it deserializes.
            Parent = parent;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        public ISCanvasController Parent { get; set; }

        /// <summary>
        /// Gets or sets the facep late controller content.
        /// </summary>
        /// <value>
        /// The facep late controller content.
        /// </value>
        public string FacePlateControllerContent
        {
            get
            {
                return _facePlateControllerContent;
            }
            set
            {
                // Every setter returns early on an equal value so OnChange fires only for real
                // changes; for Tag properties the comparison is by the == operator on Tag, so
                // assigning a different object that compares equal raises no notification.
                if (_facePlateControllerContent == value) return;
                _facePlateControllerContent = value;
                OnChange("FacePlateControllerContent");
            }
        }

        /// <summary>
        /// Gets or sets the sp.
        /// </summary>
        /// <value>
        /// The sp.
        /// </value>
        public Tag SP
        {
            get { return _SP; }
            set
            {
                if (_SP == value) return;
                _SP = value;
                OnChange("SP");
            }
        }

        /// <summary>
        /// Gets or sets the sp2.
        /// </summary>
        /// <value>
        /// The sp2.
        /// </value>
        public Tag SP2
        {
            get { return _SP2; }
            set
            {
                if (_SP2 == value) return;
                _SP2 = value;
                OnChange("SP2");
            }
        }

        /// <summary>
        /// Gets or sets the op.
        /// </summary>
        /// <value>
        /// The op.
        /// </value>
        public Tag OP
        {
            get { return _OP; }
            set
            {
                if (_OP == value) return;
                _OP = value;
                OnChange("OP");
            }
        }

        /// <summary>
        /// Gets or sets the op minimum.
        /// </summary>
        /// <value>
        /// The op minimum.
        /// </value>
        public double OPMinimum
        {
            get { return _OPMinimum; }
            set
            {
                if (_OPMinimum == value) return;
                _OPMinimum = value;
                OnChange("OPMinimum");
            }
        }

        /// <summary>
        /// Gets or sets the op maximum.
        /// </summary>
        /// <value>
        /// The op maximum.
        /// </value>
        public double OPMaximum
        {
            get { return _OPMaximum; }
            set
            {
                if (_OPMaximum == value) return;
                _OPMaximum = value;
                OnChange("OPMaximum");
            }
        }

        /// <summary>
        /// Gets or sets the pv.
        /// </summary>
        /// <value>
        /// The pv.
        /// </value>
        public Tag PV
        {
            get { return _PV; }
            set
            {
                if (_PV == value) return;
                _PV = value;
                OnChange("PV");
            }
        }

        /// <summary>
        /// Gets or sets the pv minimum.
        /// </summary>
        /// <value>
        /// The pv minimum.
        /// </value>
        public double PVMinimum
        {
            get { return _PVMinimum; }
            set
            {
                if (_PVMinimum == value) return;
                _PVMinimum = value;
                OnChange("PVMinimum");
            }
        }

        /// <summary>
        /// Gets or sets the pv maximum.
        /// </summary>
        /// <value>
        /// The pv maximum.
        /// </value>
        public double PVMaximum
        {
            get { return _PVMaximum; }
            set
            {
                if (_PVMaximum == value) return;
                _PVMaximum = value;
                OnChange("PVMaximum");
            }
        }

        /// <summary>
        /// Gets or sets the al.
        /// </summary>
        /// <value>
        /// The al.
        /// </value>
        public Tag AL
        {
            get { return _AL; }
            set
            {
                if (_AL == value) return;
                _AL = value;
                OnChange("AL");
            }
        }

        /// <summary>
        /// Gets or sets the ll.
        /// </summary>
        /// <value>
        /// The ll.
        /// </value>
        public Tag LL
        {
            get { return _LL; }
            set
            {
                if (_LL == value) return;
                _LL = value;
                OnChange("LL");
            }
        }

        /// <summary>
        /// Gets or sets the l.
        /// </summary>
        /// <value>
        /// The l.
        /// </value>
        public Tag L
        {
            get { return _L; }
            set
            {
                if (_L == value) return;
                _L = value;
                OnChange("L");
            }
        }

        /// <summary>
        /// Gets or sets the h.
        /// </summary>
        /// <value>
        /// The h.
        /// </value>
        public Tag H
        {
            get { return _H; }
            set
            {
                if (_H == value) return;
                _H = value;
                OnChange("H");
            }
        }

        /// <summary>
        /// Gets or sets the hh.
        /// </summary>
        /// <value>
        /// The hh.
        /// </value>
        public Tag HH
        {
            get { return _HH; }
            set
            {
                if (_HH == value) return;
                _HH = value;
                OnChange("HH");
            }
        }

        /// <summary>
        /// Gets or sets the kp.
        /// </summary>
        /// <value>
        /// The kp.
        /// </value>
        public Tag KP
        {
            get { return _KP; }
            set
            {
                if (_KP == value) return;
                _KP = value;
                OnChange("KP");
            }
        }

        /// <summary>
        /// Gets or sets the ti.
        /// </summary>
        /// <value>
        /// The ti.
        /// </value>
        public Tag TI
        {
            get { return _TI; }
            set
            {
                if (_TI == value) return;
                _TI = value;
                OnChange("TI");
            }
        }

        /// <summary>
        /// Gets or sets the td.
        /// </summary>
        /// <value>
        /// The td.
        /// </value>
        public Tag TD
        {
            get { return _TD; }
            set
            {
                if (_TD == value) return;
                _TD = value;
                OnChange("TD");
            }
        }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public Tag Mode
        {
            get { return _Mode; }
            set
            {
                if (_Mode == value) return;
                _Mode = value;
                OnChange("Mode");
            }
        }

        /// <summary>
        /// Gets or sets the mode2.
        /// </summary>
        /// <value>
        /// The mode2.
        /// </value>
        public Tag Mode2
        {
            get { return _Mode2; }
            set
            {
                if (_Mode2 == value) return;
                _Mode2 = value;
                OnChange("Mode2");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [include cascade mode].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [include cascade mode]; otherwise, <c>false</c>.
        /// </value>
        public bool IncludeCascadeMode
        {
            get { return _IncludeCascadeMode; }
            set
            {
                if (_IncludeCascadeMode == value) return;
                _IncludeCascadeMode = value;
                OnChange("IncludeCascadeMode");
            }
        }

        /// <summary>
        /// Gets or sets the ll status.
        /// </summary>
        /// <value>
        /// The ll status.
        /// </value>
        public Tag LLStatus
        {
            get { return _LLStatus; }
            set
            {
                if (_LLStatus == value) return;
                _LLStatus = value;
                OnChange("LLStatus");
            }
        }

        /// <summary>
        /// Gets or sets the l status.
        /// </summary>
        /// <value>
        /// The l status.
        /// </value>
        public Tag LStatus
        {
            get { return _LStatus; }
            set
            {
                if (_LStatus == value) return;
                _LStatus = value;
                OnChange("LStatus");
            }
        }

        /// <summary>
        /// Gets or sets the h status.
        /// </summary>
        /// <value>
        /// The h status.
        /// </value>
        public Tag HStatus
        {
            get { return _HStatus; }
            set
            {
                if (_HStatus == value) return;
                _HStatus = value;
                OnChange("HStatus");
            }
        }

        /// <summary>
        /// Gets or sets the hh status.
        /// </summary>
        /// <value>
        /// The hh status.
        /// </value>
        public Tag HHStatus
        {
            get { return _HHStatus; }
            set
            {
                if (_HHStatus == value) return;
                _HHStatus = value;
                OnChange("HHStatus");
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <returns></returns>
        protected virtual FacePlate_Controller CreateInstance(ISCanvasController parent)
        {
            return new FacePlate_Controller(parent);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public FacePlate_Controller Clone(ISCanvasController parent)
        {
            // CreateInstance is virtual so a derived faceplate gets a clone of its own type. The
            // copy shares the same Tag objects rather than copying them, so both faceplates point
            // at the same process tags.
            FacePlate_Controller c = CreateInstance(parent);
            // Tag links, the OP and PV ranges and the cascade mode flag are all copied here.
            c.SP = SP;
            c.SP2 = SP2;
            c.OP = OP;
            c.PV = PV;
            c.AL = AL;
            c.LL = LL;
            c.L = L;
            c.H = H;
            c.HH = HH;
            c.KP = KP;
            c.TI = TI;
            c.TD = TD;
            c.Mode = Mode;
            c.Mode2 = Mode2;
            c.IncludeCascadeMode = IncludeCascadeMode;
            c.OPMinimum = OPMinimum;
            c.OPMaximum = OPMaximum;
            c.PVMinimum = PVMinimum;
            c.PVMaximum = PVMaximum;
            c.LStatus = LStatus;
            c.LLStatus = LLStatus;
            c.HStatus = HStatus;
            c.HHStatus = HHStatus;
            return c;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private Tag GetTag(string name)
        {
            // An empty or null name, or a canvas that is not a project canvas, yields null instead
            // of throwing, so a saved but blank attribute clears the link.
            if (string.IsNullOrEmpty(name) || !(Parent.Canvas is ISProjectCanvas)) return null;

            // The lookup is by name in the project's tag list; what comes back for a name that the
            // project lacks depends on Project.GetTag.
            return (Parent.Canvas as ISProjectCanvas).Project.GetTag(name);
        }
        #endregion

        #region IISSerialiceble
        /// <summary>
        /// Serializes the specified sb.
        /// </summary>
        /// <param name="sb">The sb.</param>
        /// <exception cref="Exception">Override me!</exception>
        public virtual void Serialize(StringBuilder sb)
        {
            // The base class cannot write itself; every concrete faceplate must override
            // Serialize, and calling this one always throws.
            throw new Exception("Override me!");

        }

        /// <summary>
        /// Deserializes the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        public virtual void Deserialize(XmlNode node)
        {
            // Each attribute is optional: a missing attribute leaves the current value untouched,
            // while a present attribute, even an empty one, overwrites it. Order between
            // attributes does not matter because no value here depends on another.
            XmlNode att;
            att = node.Attributes.GetNamedItem("SP");
            if (att != null)
            {
                // GetTag may return null, so an attribute naming a tag that cannot be resolved
                // leaves the link empty rather than failing the load.
                SP = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("SP2");
            if (att != null)
            {
                SP2 = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("OP");
            if (att != null)
            {
                OP = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("PV");
            if (att != null)
            {
                PV = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("AL");
            if (att != null)
            {
                AL = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("LL");
            if (att != null)
            {
                LL = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("L");
            if (att != null)
            {
                L = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("H");
            if (att != null)
            {
                H = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("HH");
            if (att != null)
            {
                HH = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("KP");
            if (att != null)
            {
                KP = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("TI");
            if (att != null)
            {
                TI = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("TD");
            if (att != null)
            {
                TD = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("Mode");
            if (att != null)
            {
                Mode = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("Mode2");
            if (att != null)
            {
                Mode2 = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("IncludeCascadeMode");
            if (att != null)
            {
                // bool.Parse accepts only "True" or "False", in any case and with surrounding
                // white space; any other text throws FormatException and stops the rest of the
                // node from being read.
                IncludeCascadeMode = bool.Parse(att.Value);
            }
            att = node.Attributes.GetNamedItem("LStatus");
            if (att != null)
            {
                LStatus = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("LLStatus");
            if (att != null)
            {
                LLStatus = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("HStatus");
            if (att != null)
            {
                HStatus = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("HHStatus");
            if (att != null)
            {
                HHStatus = GetTag(att.Value);
            }
            att = node.Attributes.GetNamedItem("OPMinimum");
            if (att != null)
            {
                // Ranges are stored with the invariant culture so a file written with a decimal
                // point reads the same on a machine whose culture uses a comma; for example "12.5"
                // gives 12.5 everywhere. Malformed text throws FormatException, and a value beyond
                // the double range throws OverflowException under .NET Framework.
                OPMinimum = double.Parse(att.Value, CultureInfo.InvariantCulture);
            }
            att = node.Attributes.GetNamedItem("OPMaximum");
            if (att != null)
            {
                OPMaximum = double.Parse(att.Value, CultureInfo.InvariantCulture);
            }
            att = node.Attributes.GetNamedItem("PVMinimum");
            if (att != null)
            {
                PVMinimum = double.Parse(att.Value, CultureInfo.InvariantCulture);
            }
            att = node.Attributes.GetNamedItem("PVMaximum");
            if (att != null)
            {
                PVMaximum = double.Parse(att.Value, CultureInfo.InvariantCulture);
            }
        }

        #endregion
    } 
}
