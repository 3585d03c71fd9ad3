/*
 * One condition of a state transition: a tag, a threshold value, a comparison and a logic operator
 * that chains it to the next condition, plus a back reference to the owning Transitions list.
 * Property changes are reported through OnChange, and the DeleteButton property removes the
 * condition from that list.
 */
using IS.Helper;

namespace IS.Core
{
    public class Transition : Base
    {
        #region private declarations

        private Transitions _Parent;
        private bool _DeleteButton;

        private Tag _TransitionTag;
        private double? _TransitionTagValue;
        private TransitionLogicConditions _TransitionLogicCondition;
        private TransitionConditions _TransitionCondition;

        #endregion

        /// <summary>
        /// New conditions default to a greater-or-equal comparison joined with AND;
        /// Transitions.AddNew passes itself as the parent.
        /// </summary>
        public Transition(Transitions parent)
        {
            Parent = parent;
            TransitionCondition = TransitionConditions.GREATERorEQUAL;
            TransitionLogicCondition = TransitionLogicConditions.AND;
        }

        public Transitions Parent { get { return _Parent; } set { if (_Parent == value) return; _Parent = value; OnChange("Parent"); } }
        /// <summary>
        /// Works as a bound button: any change of value, true or false, removes this transition
        /// from Parent after the notification, so Parent must not be null; setting the same value
        /// again does nothing.
        /// </summary>
        public bool DeleteButton { get { return _DeleteButton; } set { if (_DeleteButton == value) return; _DeleteButton = value; OnChange("DeleteButton"); Parent.Remove(this); } }
        
        #region public properties

        public Tag TransitionTag { get { return _TransitionTag; } set { if (_TransitionTag == value) return; _TransitionTag = value; OnChange("TransitionTag"); } }
        public double? TransitionTagValue { get { return _TransitionTagValue; } set { if (_TransitionTagValue == value) return; _TransitionTagValue = value; OnChange("TransitionTagValue"); } }
        /// <summary>Logic condition to chain more conditions.</summary>
        public TransitionLogicConditions TransitionLogicCondition { get { return _TransitionLogicCondition; } set { if (_TransitionLogicCondition == value) return;
                _TransitionLogicCondition = value; OnChange("TransitionLogicCondition"); } }
        public TransitionConditions TransitionCondition { get { return _TransitionCondition; } set { if (_TransitionCondition == value) return; _TransitionCondition = value; OnChange("TransitionCondition"); } }

        #endregion


    }
}
