/*
 * Editor item for table-row properties. On ButtonClicked it opens a modal rows editor with the
 * current rows and the project tags. On OK it assigns the edited rows to Value and rebuilds
 * RowsContent from their serialized form.
 */
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using IS.Core;

namespace IS.Controls
{
    public class ISPropertyGridItemFacePlateRowsEditor : ISPropertyGridItemFacePlateBase
    {
        public override void ISPropertyGridItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
         
            if (e.PropertyName == "ButtonClicked")
            {
                ISTableRows rows = this.Value as ISTableRows;
                if (rows != null)
                {
                    W_ISTableRowsEditor window = new W_ISTableRowsEditor { Rows = rows, Tags = this.Tags };
                    window.ShowDialog();
                    if (!window.IsCancelled)
                    {
                        // Value is assigned first, and RowsContent is then set on the same object
                        // just stored in Value.
                        Value = window.Rows;

                        if (window.Rows != null)
                        {
                            StringBuilder sb = new StringBuilder();
                            window.Rows.Serialize(sb);
                            window.Rows.RowsContent = sb.ToString();
                        } 
                    }
                }
            }
        }
    }
}
