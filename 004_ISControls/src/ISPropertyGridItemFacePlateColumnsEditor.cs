/*
 * Editor item for table-column properties. When ButtonClicked changes, it opens a modal columns
 * editor on the current value. Unless the editor is cancelled, it writes the result back to Value
 * and refreshes the serialized ColumnsContent. Other property changes and values that are not
 * ISTableColumns are ignored.
 */
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using IS.Core;

namespace IS.Controls
{
    public class ISPropertyGridItemFacePlateColumnsEditor : ISPropertyGridItemFacePlateBase
    {
        public override void ISPropertyGridItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
           
            if (e.PropertyName == "ButtonClicked")
            {
                ISTableColumns columns = this.Value as ISTableColumns;
                if (columns != null)
                {
                    W_ISTableColumnsEditor window = new W_ISTableColumnsEditor { Columns = columns };
                    window.ShowDialog();
                    // IsCancelled starts true in the window, so closing it any way other than OK
                    // leaves Value untouched.
                    if (!window.IsCancelled)
                    {
                        Value = window.Columns;

                        if (window.Columns != null)
                        {
                            StringBuilder sb = new StringBuilder();
                            window.Columns.Serialize(sb);
                            window.Columns.ColumnsContent = sb.ToString();
                        } 
                    }
                }
            }
        }
    }
}
