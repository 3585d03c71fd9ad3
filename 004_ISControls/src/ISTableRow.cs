/*
 * Models one table row: a project tag, an integer units value, a name, a read-only flag and a
 * delete flag, and each setter calls OnChange only on a real change. A row reaches its project
 * through its collection, then the table, then the table's canvas. This is how Deserialize turns
 * the tag name stored in the XML into a Tag object. Serialize throws here and is meant to be
 * overridden.
 */
using IS.Core;
using IS.Helper;
using System;
using System.Text;
using System.Xml;
using System.Windows;

namespace IS.Controls
{
    public class ISTableRow : Base, IISSerializable
    {
        #region properties

        public ISTableRows Parent { get; set; }

        /// <summary>
        /// The ID is private and is not copied by Clone, so every row, clones included, has its own
        /// Guid.
        /// </summary>
        private Guid ID { get; set; }

        private Tag _Tag;
        public Tag Tag
        {
            get { return _Tag; }
            set
            {
                // The values are compared as object references, so any equality operator defined
                // on Tag is bypassed. Assigning the same instance again does nothing.
                if ((object)_Tag == (object)value)
                    return;
                _Tag = value;
                OnChange("Tag");
            }
        }

        private Int32 _Units = 0;
        public Int32 Units
        {
            get { return _Units; }
            set
            {
                if (_Units == value)
                    return;
                _Units = value;
                OnChange("Units");
            }
        }

        private String _Name;
        public String Name
        {
            get { return _Name; }
            set
            {
                if (_Name == value)
                    return;
                _Name = value;
                OnChange("Name");
            }
        }

        private bool _ReadOnly;
        public bool ReadOnly
        {
            get { return _ReadOnly; }
            set
            {
                if (_ReadOnly == value)
                    return;
                _ReadOnly = value;
                OnChange("ReadOnly");
            }
        }

        private bool _Delete;
        public bool Delete
        {
            get { return _Delete; }
            set
            {
                if (_Delete == value)
                    return;
                _Delete = value;
                OnChange("Delete");
            }
        }

        #endregion

        public ISTableRow(ISTableRows parent)
        {
            ID = Guid.NewGuid();
            Parent = parent;
            // New rows are named "New Row" and have Units equal to 0.
            Name = "New Row";
        }

        public virtual ISTableRow Clone(ISTableRows parent)
        {
            // The clone shares the same Tag instance as the source. ReadOnly and Delete are not
            // copied and start as false.
            var c = new ISTableRow(parent);
            c.Tag = this.Tag;
            c.Units = this.Units;
            c.Name = this.Name;
            return c;
        }

        private Tag GetTag(string name)
        {
            // Needs Parent and Parent.Parent to be set. It returns null for an empty name or when
            // the table is not on an ISProjectCanvas, and otherwise it uses the project's lookup.
            if (String.IsNullOrEmpty(name) || !(Parent.Parent.Canvas is ISProjectCanvas))
            {
                return null;
            }
            return ((Parent.Parent.Canvas as ISProjectCanvas).Project.GetTag(name));
        }

        public virtual void Serialize(StringBuilder sb)
        {
            throw new Exception("Override me!");
        }

        public virtual void Deserialize(XmlNode node)
        {
            int val = int.MinValue;

            XmlNode attr = node.Attributes.GetNamedItem("Tag");
            if (attr != null)
            {
                // A Tag attribute that is present always replaces the tag. An empty value, or a
                // table not on a project canvas, sets the tag to null.
                Tag = GetTag(attr.Value);
            }

            attr = node.Attributes.GetNamedItem("Units");
            if (attr != null)
            {
                // Units must be an integer. A value that fails TryParse leaves the current Units,
                // by default 0.
                if (int.TryParse(attr.Value, out val))
                {
                    Units = val;
                }
            }
            attr = node.Attributes.GetNamedItem("Name");
            if (attr != null)
            {
                this.Name = attr.Value;
            }
            attr = node.Attributes.GetNamedItem("ReadOnly");
            if (attr != null)
            {
                // bool.Parse accepts "True" or "False" in any letter case and throws
                // FormatException on other text.
                this.ReadOnly = bool.Parse(attr.Value);
            }
        }
    }
}
