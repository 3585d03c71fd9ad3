/*
 * Editor version of the valve faceplate that the editor valve creates for its valve. Overriding
 * CreateInstance makes any new faceplate built through the base class also be an editor faceplate.
 * Serialize turns the faceplate's settings into a single XML element.
 * ISEditorCanvasValve.Serialize writes that element inside its own Valve element.
 */
namespace IS.Editor
{
    using System.Globalization;
    using System.Text;
    using Core;
    using IS.Controls;

    /// <summary>
    /// The FacePlate_Valve class.
    /// </summary>
    public class EditorFacePlate_Valve : FacePlate_Valve
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EditorFacePlate_Valve" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public EditorFacePlate_Valve(ISCanvasValve parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        protected override FacePlate_Valve CreateInstance(ISCanvasValve parent)
        {
            // Returning the editor type here means a faceplate built through the base factory
            // keeps the editor behaviour, including the Serialize override below.
            return new EditorFacePlate_Valve(parent);
        }

        /// <summary>
        /// Serializes the FacePlate_Valve instance.
        /// </summary>
        /// <param name="sb">The StringBuilder.</param>
        public override void Serialize(StringBuilder sb)
        {
            // Writes one self-closing FacePlate line, so it nests inside whatever element the
            // caller has opened. A tag reference becomes its ID, or an empty attribute when unset.
            // The two action values use the invariant culture so 0.5 is written "0.5" rather than
            // "0,5" under a comma culture. The flags use bool.ToString, giving "True" or "False".
            sb.AppendLine(string.Format("<FacePlate OpenPercent=\"{0}\" ActuatorFail=\"{1}\" OpenCloseAction=\"{2}\"  " +
            "OpenActionValue=\"{3}\" CloseActionValue=\"{4}\" OpenActionIsActive=\"{5}\" CloseActionIsActive=\"{6}\" " +
            "OpenPercentIsActive=\"{7}\" FailStateIsActive=\"{8}\" FailPosition=\"{9}\"/>",
                                       this.OpenPercent == null ? string.Empty : this.OpenPercent.ID.ToString(),
                                       this.FailState == null ? string.Empty : this.FailState.ID.ToString(),
                                       this.OpenCloseAction == null ? string.Empty : this.OpenCloseAction.ID.ToString(),
                                       this.OpenActionValue.ToString(CultureInfo.InvariantCulture),
                                       this.CloseActionValue.ToString(CultureInfo.InvariantCulture),
                                       this.OpenActionIsActive,
                                       this.CloseActionIsActive,
                                       this.OpenPercentIsActive,
                                       this.FailStateIsActive,
                                       this.FailPosition == null ? string.Empty : this.FailPosition.ID.ToString()));
        }
    }
}
