/*
 * Editor collections of table columns and rows that clone themselves and write the table layout as
 * XML. Each collection overrides its factory methods to produce editor items and clones item by
 * item with the new collection as parent. It serializes by wrapping each item's own Serialize
 * output in a Columns or Rows element.
 */
using System.Drawing;
using System.Globalization;
using System.Text;
using IS.Controls;
using IS.Core;
using Image = System.Windows.Controls.Image;

namespace IS.Editor
{
    public class ISEditorTableColumns : ISTableColumns
    {
        #region Constructors

        public ISEditorTableColumns(ISCanvasTable parent) : base(parent)
        {
        }

        #endregion

        #region Overrides of ISTableColumns

        /// <summary>
        /// Each column is cloned against the new collection so that it belongs to the clone, then
        /// passed through clone.AddColumn and added.
        /// </summary>
        public override ISTableColumns Clone(ISCanvasTable parent)
        {
            var clone = new ISEditorTableColumns(parent);
            clone.Clear();
            foreach (var c in this)
            {
                clone.Add(clone.AddColumn(c.Clone(clone)));
            }
            return clone;
        }

        #endregion

        #region Overrides of ISTableColumns

        /// <summary>
        /// Columns and column collections that the base class creates through these factories are
        /// editor types with XML output.
        /// </summary>
        protected override ISTableColumns CreateInstance(ISCanvasTable parent)
        {
            return new ISEditorTableColumns(parent);
        }

        protected override ISTableColumn CreateColumnInstance(ISTableColumns parent)
        {
            return new ISEditorTableColumn(parent);
        }

        public override void Serialize(StringBuilder sb)
        {
            sb.AppendLine("<Columns>");
            foreach (var column in this)
            {
                column.Serialize(sb);
            }
            sb.AppendLine("</Columns>");
        }
        #endregion
    }

    public class ISEditorTableColumn : ISTableColumn
    {
        #region Constructors

        public ISEditorTableColumn(ISTableColumns parent) : base(parent)
        {
        }

        #endregion
        #region Overrides of ISTableColumn

        /// <summary>
        /// Only Width and Name are copied to the new column.
        /// </summary>
        public override ISTableColumn Clone(ISTableColumns parent)
        {
            return new ISEditorTableColumn(parent){Width=this.Width, Name=this.Name};
        }

        public override void Serialize(StringBuilder sb)
        {
            // Width uses the invariant culture, and Name goes through ChangeSpecialCharacters
            // before it is placed in the attribute.
            sb.AppendLine(
                string.Format("<Column Width=\"{0}\" Name=\"{1}\" />",
                    Width.ToString(CultureInfo.InvariantCulture),
                    IS.Helper.Injection.ChangeSpecialCharacters(Name, true)));
        }

        #endregion
    }

    public class ISEditorTableRows : ISTableRows
    {
        #region Constructors

        public ISEditorTableRows(ISCanvasTable parent) : base(parent)
        {
        }

        #endregion

        #region Overrides of ISTableRows

        /// <summary>
        /// Rows are cloned one by one in their current order, each with the new collection as its
        /// parent.
        /// </summary>
        public override ISTableRows Clone(ISCanvasTable parent)
        {
            var clone = new ISEditorTableRows(parent);
            foreach (var r in this)
            {
                clone.Add(clone.AddRow(r.Clone(clone)));
            }
            return clone;
        }

        #endregion

        #region Overrides of ISTableRows

        protected override ISTableRows CreateInstance(ISCanvasTable parent)
        {
            return new ISEditorTableRows(parent);
        }

        protected override ISTableRow CreateRowInstance(ISTableRows parent)
        {
            return new ISEditorTableRow(parent);
        }

        /// <summary>
        /// Writes a Rows element that contains each row's own Row element.
        /// </summary>
        public override void Serialize(StringBuilder sb)
        {
            sb.AppendLine(string.Format("<Rows>", ID));
            foreach (var row in this)
            {
                row.Serialize(sb);
            }
            sb.AppendLine("</Rows>");
        }
        #endregion
    }

    public class ISEditorTableRow : ISTableRow
    {
        #region Constructors

        public ISEditorTableRow(ISTableRows parent) : base(parent)
        {
        }

        #endregion
        #region Overrides of ISTableRow

        public override ISTableRow Clone(ISTableRows parent)
        {
            // ReadOnly is written by Serialize and is copied here along with the other values.
            return new ISEditorTableRow(parent){Tag=this.Tag, Units=this.Units, Name=this.Name, ReadOnly=this.ReadOnly};
        }

        public override void Serialize(StringBuilder sb)
        {
            // Tag is stored by ID or as empty text, and Name is passed through
            // ChangeSpecialCharacters. Units and ReadOnly are formatted as they are.
            sb.AppendLine(
                string.Format("<Row Tag=\"{0}\" Units=\"{1}\" Name=\"{2}\" ReadOnly=\"{3}\" />",
                    Tag==null ? "" : Tag.ID.ToString(),
                    Units,
                    IS.Helper.Injection.ChangeSpecialCharacters(Name, true),
					ReadOnly)
                );
        }

        #endregion
    }
}
