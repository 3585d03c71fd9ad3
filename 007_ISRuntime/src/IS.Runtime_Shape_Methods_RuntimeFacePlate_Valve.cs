/*
 * Runtime valve faceplate whose only addition is writing itself as one self-closing FacePlate
 * element inside the valve's saved XML.
 */
using System.Windows.Media.Animation;
using System.Windows;
using System.Globalization;

using IS.Helper;
using IS.Communication;
using IS.Controls;
using IS.Core;

using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using Microsoft.Practices.Composite.Presentation.Events;

using Unity;
using Microsoft.Practices.Composite.Events;
using System.Text;

namespace IS.Runtime
{
    public class RuntimeFacePlate_Valve : FacePlate_Valve
    {
        public RuntimeFacePlate_Valve(ISCanvasValve parent)
            : base(parent)
        {

        }
        public override void Serialize(StringBuilder sb)
        {
            // Bound tags are written as their IDs and unbound ones as empty strings, and the
            // FailState tag goes into the ActuatorFail attribute. Action values use invariant
            // culture, and the IsActive flags use bool.ToString, which gives True or False.
            sb.AppendLine(string.Format("<FacePlate OpenPercent=\"{0}\" ActuatorFail=\"{1}\" OpenCloseAction=\"{2}\"  OpenActionValue=\"{3}\" CloseActionValue=\"{4}\" OpenActionIsActive=\"{5}\" CloseActionIsActive=\"{6}\" OpenPercentIsActive=\"{7}\" FailStateIsActive=\"{8}\" FailPosition=\"{9}\"/>", this.OpenPercent == null ? "" : this.OpenPercent.ID.ToString(), this.FailState == null ? "" : this.FailState.ID.ToString(), this.OpenCloseAction == null ? "" : this.OpenCloseAction.ID.ToString(), this.OpenActionValue.ToString(CultureInfo.InvariantCulture), this.CloseActionValue.ToString(CultureInfo.InvariantCulture), this.OpenActionIsActive, this.CloseActionIsActive, this.OpenPercentIsActive, this.FailStateIsActive, this.FailPosition == null ? "" : this.FailPosition.ID.ToString()));
        }
    }
}
