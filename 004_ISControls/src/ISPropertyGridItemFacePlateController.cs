/*
 * Editor item for controller face plates. On ButtonClicked it opens a modal editor titled from the
 * parent's header and footer and passes it the project tags. On OK it stores the edited face plate
 * back in Value and refreshes its serialized content.
 */
using IS.Core;
using System.ComponentModel;
using System.Text;

namespace IS.Controls
{
    public class ISPropertyGridItemFacePlateController : ISPropertyGridItemFacePlateBase
    {
        public override void ISPropertyGridItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "ButtonClicked")
            {
                FacePlate_Controller controller = this.Value as FacePlate_Controller;
                if (controller != null)
                {
                    // The title reads controller.Parent.Header and Footer, so the face plate needs
                    // a Parent; header "A" and footer "B" give "Controller - A-B".
                    W_ISFacePlaceControllerEditor window = new W_ISFacePlaceControllerEditor { FacePlate = controller, Title = string.Format("Controller - {0}-{1}", controller.Parent.Header, controller.Parent.Footer), Tags = this.Tags };
                    window.ShowDialog();
                    if (!window.IsCancelled)
                    {
                        Value = window.FacePlate;

                        if (window.FacePlate != null)
                        {
                            StringBuilder sb = new StringBuilder();
                            window.FacePlate.Serialize(sb);
                            window.FacePlate.FacePlateControllerContent = sb.ToString();
                        }
                    }
                }
            }
        }
    }
}
