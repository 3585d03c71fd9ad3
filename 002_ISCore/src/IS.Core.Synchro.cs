/*
 * Holds one Synchro entry, a Path and an IsMaster flag, and reads and writes it as a single
 * Synchro XML element. Each setter returns early when the value is unchanged, so OnChange sees
 * only real changes. Delete follows the same path, and its property name is the one Synchros
 * reacts to.
 */
using IS.Helper;
using System.Text;
using System.Xml;

namespace IS.Core
{
    public class Synchro : Base
    {
        #region Constructors

        public Synchro() { }

        #endregion

        #region Fields

        private string _Path;
        private bool _IsMaster;

        #endregion

        #region Properties

        public string Path
        {
            get { return _Path; }
            set
            {
                if (_Path == value) { return; }
                _Path = value;
                OnChange("Path");
            }
        }
        public bool IsMaster
        {
            get { return _IsMaster; }
            set
            {
                if (_IsMaster == value) { return; }
                _IsMaster = value;
                OnChange("IsMaster");
            }
        }

        /// <summary>
        /// Delete is not written to XML. Setting it to true lets Synchros remove the entry when it
        /// sees the "Delete" change.
        /// </summary>
        private bool _Delete;
        public bool Delete
        {
            get { return _Delete; }
            set
            {
                if (_Delete == value) { return; }
                _Delete = value;
                this.OnChange("Delete");
            }
        }

        #endregion

        #region Methods

        public void Serialize(StringBuilder sb)
        {
            // Path is written XML-escaped, and IsMaster is written as True or False, which
            // bool.Parse reads back.
            sb.AppendLine(string.Format(@"<Synchro Path=""{0}"" IsMaster=""{1}"" />", Injection.ChangeSpecialCharacters(Path, true), IsMaster));
        }

        /// <summary>
        /// A missing attribute leaves the current value. The XML parser has already decoded
        /// entities in Path. bool.Parse throws on any IsMaster text other than true or false.
        /// </summary>
        public void Deserialize(XmlNode node)
        {

            var child = node.Attributes.GetNamedItem("Path");
            if (child != null)
            {
                Path = child.Value;
            }
            child = node.Attributes.GetNamedItem("IsMaster");
            if (child != null)
            {
                IsMaster = bool.Parse(child.Value);
            }
        }

        #endregion

    }
}
