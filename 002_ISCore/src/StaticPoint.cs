/*
 * Stores one X/Y coordinate with a GUID, raises change notifications on real changes, and
 * round-trips itself through a Point element. Numbers are written and parsed with the invariant
 * culture, so files use a dot as the decimal separator whatever the machine's locale.
 * SerializeWithOutID leaves out the ID; loading such an element keeps the fresh GUID from the
 * constructor.
 */
using System;
using System.Text;
using System.Xml;
using System.Globalization;

namespace IS.Core
{
    public class StaticPoint : IS.Helper.Base, IISSerializable
    {
        public StaticPoint()
        {
            ID = Guid.NewGuid();
        }

        /// <summary>
        /// this() assigns a new ID first, so a node without an ID attribute still yields a unique
        /// point.
        /// </summary>
        public StaticPoint(XmlNode node)
            : this()
        {
            Deserialize(node);
        }
        #region Variables

        private Guid _ID;
        public Guid ID
        {
            get { return _ID; }
            set
            {
                if (_ID == value) return;
                _ID = value; OnChange("ID");
            }
        }

        private double _X;
        public double X
        {
            get { return _X; }
            set { if (_X == value) return; _X = value; OnChange("X"); }
        }

        private double _Y;
        public double Y
        {
            get { return _Y; }
            set { if (_Y == value) return; _Y = value; OnChange("Y"); }
        }

        private bool _Delete;
        public bool Delete
        {
            get { return _Delete; }
            // Raises "Delete" like the Curve and Variable flags. No handler for it exists in this
            // class.
            set { if (_Delete == value) return; _Delete = value; OnChange("Delete"); }
        }

        #endregion

        #region Public Methods

        public void Serialize(StringBuilder sb)
        {
            // Example: X = 1.5 and Y = -2 are written as X="1.5" Y="-2".
            sb.AppendLine(string.Format("<Point ID=\"{0}\" X=\"{1}\" Y=\"{2}\" />", ID, X.ToString(CultureInfo.InvariantCulture), Y.ToString(CultureInfo.InvariantCulture)));
        }

        public void SerializeWithOutID(StringBuilder sb)
        {
            sb.AppendLine(string.Format("<Point X=\"{0}\" Y=\"{1}\" />", X.ToString(CultureInfo.InvariantCulture), Y.ToString(CultureInfo.InvariantCulture)));
        }

        public void Deserialize(XmlNode node)
        {
            XmlNode att = node.Attributes.GetNamedItem("ID");
            if (att != null) this.ID = new Guid(att.Value);

            att = node.Attributes.GetNamedItem("X");
            // double.Parse throws FormatException on text it cannot read, and the load stops at
            // that attribute.
            if (att != null) X = double.Parse(att.Value, CultureInfo.InvariantCulture);

            att = node.Attributes.GetNamedItem("Y");
            if (att != null) Y = double.Parse(att.Value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
