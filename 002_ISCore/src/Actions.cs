/*
 * Holds a thread-safe collection of actions. AddNew creates an action bound to this collection and
 * appends it. AddNewActionButton acts as a one-shot trigger for a bound control. Serialize writes
 * the whole list as an IActions block.
 */
using System;
using System.Text;
using IS.Helper;
using System.Windows;
using System.Windows.Controls;
using AspenTech.AspenOperatorTraining.Localization;

namespace IS.Core
{
    public class Actions : ThreadSafeCollection<Action>
    {
        private bool _AddNewActionButton = false;
        public Action AddNew()
        {
            Action action = new Action(this);
            Add(action);
            return action;
        }

        public bool AddNewActionButton
        {
            get
            {
                return _AddNewActionButton;
            }
            set
            {
                // Setting true appends one new action and then resets the flag through this same
                // setter. The property is therefore true only during that call, and a second
                // change notification is raised.
                if (_AddNewActionButton == value)
                { return; }

                _AddNewActionButton = value;
                OnChange("AddNewActionButton");
                if (value)
                {
                    AddNew();
                    AddNewActionButton = false;
                }
            }
        }

        public void Serialize(StringBuilder sb)
        {
            sb.AppendLine("<IActions>");
            foreach (var action in this)
            {
                // Tag holds the tag's ID, TagValue uses the invariant culture so the decimal
                // separator is always '.', and TagName is escaped. Null arguments format as empty
                // text; for example, an action with no tag and no value writes Tag="" TagValue=""
                // TagName="".
                sb.AppendLine(string.Format("<IAction Tag=\"{0}\" TagValue=\"{1}\" TagName=\"{2}\" />",
                    action.ActionTag != null ? action.ActionTag.ID.ToString() : null,
                    action.ActionTagValue.HasValue ? action.ActionTagValue.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : null,
                    action.ActionTag != null ? Injection.ChangeSpecialCharacters(action.ActionTag.Name, true) : null));
            }
            sb.AppendLine("</IActions>");
        }
    }
}
