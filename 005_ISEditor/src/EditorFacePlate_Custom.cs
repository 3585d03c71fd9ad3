/*
 * Stores a custom face plate in the editor's XML as its raw content, wrapped in one
 * CustomFacePlate element.
 */
using System;
using System.Linq;
using System.Text;

using IS.Core;
using IS.Controls;

namespace IS.Editor
{
    public class EditorFacePlate_Custom : FacePlate_Custom 
    {

        #region Econs

        public EditorFacePlate_Custom(IS.Controls.IISCanvasControl parent)
            : base(parent)
        {
        }        

        protected override FacePlate_Custom CreateInstance(IS.Controls.IISCanvasControl parent)
        {
            return new EditorFacePlate_Custom(parent);
        }
        #endregion
        
        #region Serialize
        public override void Serialize(StringBuilder sb)
        {
            // FacePlateContent is inserted unchanged on its own indented line between CRLF breaks,
            // and the text starts with a break instead of ending with one.
            sb.Append(String.Format("\r\n<CustomFacePlate>\r\n    {0}\r\n</CustomFacePlate>", FacePlateContent));
        }
        #endregion

    }
}
