/*
 * Models one table column with a width, a name and a delete flag, and each setter calls OnChange
 * only when the value really changes. A column keeps a reference to its owning collection, which
 * subscribes to its change notifications so that setting Delete can take the column out of the
 * collection. Deserialize reads the width and name from XML attributes. Serialize throws here and
 * is meant to be overridden.
 */
using IS.Core;
using IS.Helper;
using System;
using System.Text;
using System.Xml;
using System.Windows;

namespace IS.Controls
{
    public class ISTableColumn : Base, IISSerializable
    {
        #region properties

        public ISTableColumns Parent { get; set; }

        /// <summary>
        /// The ID is private and is not copied by Clone, so each column, clones included, gets its
        /// own Guid.
        /// </summary>
        private Guid ID { get; set; }

        private double _Width;
        public double Width
        {
            get { return _Width; }
            set
            {
                // The equality check stops a repeated value from raising another change
                // notification.
                if (_Width == value)
                    return;
                _Width = value;
                OnChange("Width");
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

        public ISTableColumn(ISTableColumns parent)
        {
            ID = Guid.NewGuid();
            Parent = parent;
        }

        /// <summary>
        /// Copies only Width and Name. Delete starts as false in the clone even if it was true in
        /// the source.
        /// </summary>
        public virtual ISTableColumn Clone(ISTableColumns parent)
        {
            var c = new ISTableColumn(parent);
            c.Width = this.Width;
            c.Name = this.Name;
            return c;
        }

        public virtual void Serialize(StringBuilder sb)
        {
            throw new Exception("Override me!");
        }

        public virtual void Deserialize(XmlNode node)
        {
            int val = int.MinValue;

            // Width is parsed as an integer, so "70" sets 70. A value such as "70.5" or a
            // non-number fails TryParse and leaves the width unchanged.
            XmlNode attr = node.Attributes.GetNamedItem("Width");
            if (attr != null)
            {
                if (int.TryParse(attr.Value, out val))
                {
                    Width = val;
                }
            }
            attr = node.Attributes.GetNamedItem("Name");
            if (attr != null)
            {
                this.Name = attr.Value;
            }
        }
    }
}
