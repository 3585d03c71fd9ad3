/*
 * Holds the columns of a table and removes any column whose Delete flag becomes true. Every column
 * is created through CreateColumnInstance and gets this collection's handler attached in AddColumn
 * before it is added, which is what makes the delete flag work. A new collection starts with two
 * default columns, so Clone clears its fresh instance before copying. Deserialize replaces all
 * columns with one per child XML node, in document order.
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
    public class ISTableColumns : ThreadSafeCollection<ISTableColumn>, IISSerializable
    {
        #region properties

        public ISCanvasTable Parent { get; set; }

        private String _columnsContent;
        public String ColumnsContent
        {
            get { return this._columnsContent; }
            set
            {
                if (this._columnsContent == value)
                    return;
                this._columnsContent = value;
                OnChange("ColumnsContent");
            }
        } 
        #endregion

        public ISTableColumns(ISCanvasTable parent)
        {
            Parent = parent;

            // Default columns: "Column 1" with width 70 and "Column 2" with width 44.
            var c = this.AddNewColumn();
            c.Name = "Column 1";
            c.Width = 70;

            var c2 = this.AddNewColumn();
            c2.Name = "Column 2";
            c2.Width = 44;
        }

        protected virtual ISTableColumns CreateInstance(ISCanvasTable parent)
        {
            return new ISTableColumns(parent);
        }

        protected virtual ISTableColumn CreateColumnInstance(ISTableColumns parent)
        {
            return new ISTableColumn(parent);
        }

        public virtual ISTableColumns Clone(ISCanvasTable parent)
        {
            // CreateInstance runs the constructor, which adds the two default columns. Clear
            // removes them so that the clone holds only copies of this collection's columns, in
            // the same order.
            var c = CreateInstance(parent);
            c.Clear();

            foreach (var item in this)
            {
                // AddColumn attaches the delete handler and returns the same column, which is then
                // added to the clone.
                c.Add(c.AddColumn(item.Clone(c)));
            }
            return c;
        }

        /// <summary>
        /// Creates a column through the virtual factory, attaches the handler, appends the column
        /// and returns it so the caller can set its name and width.
        /// </summary>
        public ISTableColumn AddNewColumn()
        {
            var c = AddColumn();
            base.Add(c);
            return c;
        }

        protected ISTableColumn AddColumn()
        {
            var c = CreateColumnInstance(this);
            return AddColumn(c);
        }

        protected ISTableColumn AddColumn(ISTableColumn c)
        {
            c.PropertyChanged += column_PropertyChanged;
            return c;
        }

        void column_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a "Delete" change matters. Any column marked for deletion is removed, not just
            // the sender. Matches are gathered first so that the collection is not changed while
            // it is being enumerated.
            if (e.PropertyName == "Delete")
            {
                List<ISTableColumn> remove = new List<ISTableColumn>();
                foreach (var c in this)
                {
                    if (c.Delete)
                    {
                        remove.Add(c);
                    }
                }
                foreach (var d in remove)
                {
                    this.Remove(d);
                }
            }
        }

        public virtual void Serialize(StringBuilder sb)
        {
            throw new Exception("Override me!");
        }

        public virtual void Deserialize(XmlNode node)
        {
            // A node without children leaves the current columns, such as the two defaults, in
            // place. Otherwise all columns are cleared and rebuilt from the XML.
            if (!node.HasChildNodes)
            {
                return;
            }

            Clear();

            foreach (XmlNode child in node.ChildNodes)
            {
                var c = AddNewColumn();
                c.Deserialize(child);
            }
        }
    }
}
