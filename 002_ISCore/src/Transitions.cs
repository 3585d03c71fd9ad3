/*
 * Holds the conditions that end a state, either after a wait time or when tag conditions hold, and
 * writes them out as an ITransitions XML fragment. Bound boolean properties act as a button and as
 * radio options: one adds a condition, and two others pick the transition type. Conditions created
 * through AddNew get this collection as their parent so they can remove themselves.
 */
using IS.Helper;
using System.Text;
using System.Globalization;

namespace IS.Core
{
    public class Transitions : ThreadSafeCollection<Transition>
    {
        #region Fields

        #endregion

        private bool _AddNewTransitionButton;
        private TransitionType _Type;
        private double? _WaitTime;
        private bool _IsByTime;
        private bool _IsByCondition;

        #region Functions

        /// <summary>Adds a new Transition to the list.</summary>
        /// <returns>The new Transition instant.</returns>
        public Transition AddNew()
        {
            var result = new Transition(this);
            Add(result);
            return result;
        }
        #endregion

        #region Properties

        /// <summary>
        /// After a change to true adds a condition, the nested set to false passes the equality
        /// check and resets the flag without adding again, so each press adds exactly one
        /// Transition and raises two notifications.
        /// </summary>
        public bool AddNewTransitionButton { get { return _AddNewTransitionButton; } set { if (_AddNewTransitionButton == value) return; _AddNewTransitionButton = value; OnChange("AddNewTransitionButton");
                if (value)
                {
                    AddNew();
                    AddNewTransitionButton = false;
                }
            } }
        public TransitionType Type { get { return _Type; } set { if (_Type == value) return; _Type = value; OnChange("Type"); } }
        public double? WaitTime { get { return _WaitTime; } set { if (_WaitTime == value) return; _WaitTime = value; OnChange("WaitTime"); } }
        /// <summary>
        /// Only a true value sets Type; setting false leaves Type and IsByCondition unchanged, so
        /// the two flags do not clear each other.
        /// </summary>
        public bool IsByTime { get { return _IsByTime; }
            set { if (_IsByTime == value) return; _IsByTime = value; OnChange("IsByTime");
                if (value) Type = TransitionType.Time;
            } }
        public bool IsByCondition { get { return _IsByCondition; }
            set { if (_IsByCondition == value) return; _IsByCondition = value; OnChange("IsByCondition");
                if (value) Type = TransitionType.Conditions;
            }
        }
        #endregion

        #region Methods

        /// <summary>Serializes the properties to the StringBuilder.</summary>
        /// <param name="sb">The StringBuilder.</param>
        public void Serialize(StringBuilder sb)
        {
            // Enums are written as integers and WaitTime in the invariant culture, so 2.5 is
            // written as "2.5" under any culture; a null WaitTime formats as an empty attribute.
            sb.AppendLine(string.Format("<ITransitions Type=\"{0}\" WaitTime=\"{1}\" >", (int)Type, (WaitTime.HasValue) ? WaitTime.Value.ToString(CultureInfo.InvariantCulture) : null));
            foreach (var state in this)
            {
                // The tag is written by its ID, and only its name goes through
                // Injection.ChangeSpecialCharacters; a missing tag or value gives empty
                // attributes.
                sb.AppendLine(string.Format("<ITransition Tag=\"{0}\" TagValue=\"{1}\" LogicCondition=\"{2}\" Condition=\"{3}\" TagName=\"{4}\" />", (state.TransitionTag != null) ? state.TransitionTag.ID.ToString() : null, (state.TransitionTagValue.HasValue) ? state.TransitionTagValue.Value.ToString(CultureInfo.InvariantCulture) :
                    null, (int)state.TransitionLogicCondition, (int)state.TransitionCondition, (state.TransitionTag != null) ? Injection.ChangeSpecialCharacters(state.TransitionTag.Name, true) : null));
            }
            sb.AppendLine("</ITransitions>");
        }
        #endregion
    }
}
