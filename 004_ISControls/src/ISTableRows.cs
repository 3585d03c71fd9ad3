/*
 * Holds the rows of a table and removes any row whose Delete flag becomes true. Rows are created
 * through CreateRowInstance and get this collection's handler attached in AddRow before they are
 * added. Unlike the columns, a new collection starts empty. Deserialize appends one row per child
 * XML node and does not clear the collection first, while Serialize wraps the output of each row
 * in a Rows element.
 */
using IS.Core;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.ComponentModel;

namespace IS.Controls
{
    public class ISTableRows : ThreadSafeCollection<ISTableRow>, IISSerializable
    {
        #region properties

        public ISCanvasTable Parent { get; set; }

        protected Guid ID { get; set; }

        private String _rowsContent;
        public String RowsContent
        {
            get { return this._rowsContent; }
            set
            {
                if (this._rowsContent == value)
                    return;
                this._rowsContent = value;
                OnChange("RowsContent");
            }
        }
        #endregion

        public ISTableRows(ISCanvasTable parent)
        {
            ID = Guid.NewGuid();
            Parent = parent;
        }

        protected virtual ISTableRows CreateInstance(ISCanvasTable parent)
        {
            return new ISTableRows(parent);
        }

        protected virtual ISTableRow CreateRowInstance(ISTableRows parent)
        {
            return new ISTableRow(parent);
        }

        public virtual ISTableRows Clone(ISCanvasTable parent)
        {
            // The new instance starts empty, so no Clear is needed before copying. The clone gets
            // its rows in the same order as this collection.
            var c = CreateInstance(parent);

            foreach (var item in this)
            {
                c.Add(c.AddRow(item.Clone(c)));
            }

            return c;
        }

        /// <summary>
        /// Appends a row that has the default name and zero units. Unlike the column version, it
        /// does not return the new row.
        /// </summary>
        public void AddNewRow()
        {
            base.Add(AddRow());
        }

        protected ISTableRow AddRow()
        {
            var r = CreateRowInstance(this);
            return AddRow(r);
        }

        protected ISTableRow AddRow(ISTableRow r)
        {
            r.PropertyChanged += row_PropertyChanged;
            return r;
        }

        void row_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a "Delete" change matters. Every row marked for deletion is removed, and the
            // matches are gathered first so that the collection is not changed while it is being
            // enumerated.
            if (e.PropertyName == "Delete")
            {
                List<ISTableRow> remove = new List<ISTableRow>();
                foreach (var r in this)
                {
                    if (r.Delete)
                    {
                        remove.Add(r);
                    }
                }
                foreach (var r in remove)
                {
                    this.Remove(r);
                }
            }
        }

        public virtual void Serialize(StringBuilder sb)
        {
            // Writes the opening Rows element and then each row's output in collection order. With
            // no rows the result is an empty Rows element. Each row's Serialize must be
            // overridden, because the base version throws.
            sb.AppendLine(string.Format("<Rows>", this.ID));

            foreach (var row in this)
            {
                row.Serialize(sb);
            }
            sb.AppendLine("</Rows>");
        }

        public virtual void Deserialize(XmlNode node)
        {
            // A node without children leaves the collection unchanged. Existing rows are kept, and
            // the new rows are appended after them.
            if (!node.HasChildNodes)
            {
                return;
            }

            foreach (XmlNode child in node.ChildNodes)
            {
                // Each row is created and given the handler, then filled from its node, and only
                // then added to the collection.
                var r = AddRow();
                r.Deserialize(child);
                base.Add(r);
            }
        }
    }
}
