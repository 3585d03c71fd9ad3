/*
 * Valve faceplate entry in a property grid: when its button is clicked, a clone of the current
 * faceplate is edited in a modal editor window. Unless the edit is cancelled, the edited faceplate
 * replaces the item's value and its serialized text is stored on it.
 */
using IS.Core;
using System;
using System.ComponentModel;
using System.Text;

namespace IS.Controls
{
    public class ISPropertyGridItemFacePlateValve : ISPropertyGridItemFacePlateBase
    {
        #region Method

        public override void ISPropertyGridItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ButtonClicked")
            {
                FacePlate_Valve FacePlate = this.Value as FacePlate_Valve;
                // A value that is null or not a FacePlate_Valve makes the click do nothing.
                if (FacePlate != null)
                {
                    // Editing a clone leaves the original faceplate untouched when the dialog is
                    // cancelled.
                    FacePlate_Valve _object = FacePlate.Clone(FacePlate.Parent) as FacePlate_Valve;
                    IS.Controls.W_ISFacePlateValveEditor wndEditor = new IS.Controls.W_ISFacePlateValveEditor();
                    wndEditor.FacePlate = _object;
                    wndEditor.Title = string.Format("Valve - {0}", FacePlate.Parent.Header);
                    wndEditor.Tags = this.Tags;
                    wndEditor.ShowDialog();
                    if (!wndEditor.IsCancelled)
                    {
                        this.Value = wndEditor.FacePlate as Object;
                        if (wndEditor.FacePlate != null)
                        {
                            var sb = new StringBuilder();
                            wndEditor.FacePlate.Serialize(sb);
                            wndEditor.FacePlate.FacePlateControllerContent = sb.ToString();
                        }
                    }
                }
            }
        }

        #endregion
    }
}
