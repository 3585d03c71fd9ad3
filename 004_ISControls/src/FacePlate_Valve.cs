/*
 * Holds the faceplate settings of one valve canvas control: tag bindings for open percent, fail
 * state, has-failed, open/close action and fail position, plus action values and on/off flags.
 * Every setter returns early when the value is unchanged and otherwise stores it and calls
 * OnChange with the property name. Clone builds the copy through the overridable CreateInstance
 * and assigns through those setters. Deserialize turns XML attributes into values, resolving tag
 * names through the parent's project canvas, while Serialize must be supplied by a subclass.
 */
using System;
using System.Globalization;
using System.Text;
using IS.Core;
using IS.Helper;

// ReSharper disable once CheckNamespace
namespace IS.Controls
{
    public class FacePlate_Valve : Base, IISSerializable
    {

       private string _facePlateControllerContent;

        /// <summary>
        /// The parent is kept because GetTag reaches the project through Parent.Canvas.
        /// </summary>
        public FacePlate_Valve(ISCanvasValve parent)
        {
            Parent = parent;
        }

        public ISCanvasValve Parent { get; set; }

        public string FacePlateControllerContent
        {
            get => _facePlateControllerContent;
            set
            {
                // Strings compare by content here, so assigning an equal string held in a
                // different instance raises no change.
                if (_facePlateControllerContent == value)
                    return;
                _facePlateControllerContent = value;
                OnChange("FacePlateControllerContent");
            }
        }

        private Tag _OpenPercent = null;
        public Tag OpenPercent
        {
            get => _OpenPercent;
            set
            {
                // Tags compare by reference, so a different Tag object, even one with the same
                // name, still counts as a change and raises OnChange.
                if (ReferenceEquals(_OpenPercent, value))
                    return;

                _OpenPercent = value;
                OnChange(nameof(OpenPercent));
            }
        }

        private Tag _FailState = null;
        public Tag FailState
        {
            get => _FailState;
            set
            {
                if (ReferenceEquals(_FailState, value))
                    return;

                _FailState = value;
                OnChange(nameof(FailState));
            }
        }

        private Tag _HasFailed = null;
        public Tag HasFailed
        {
            get => _HasFailed;
            set
            {
                if (ReferenceEquals(_HasFailed, value))
                    return;

                _HasFailed = value;
                OnChange(nameof(HasFailed));
            }
        }

        private Tag _OpenCloseAction = null;
        public Tag OpenCloseAction
        {
            get => _OpenCloseAction;
            set
            {
                if (ReferenceEquals(_OpenCloseAction, value))
                    return;

                _OpenCloseAction = value;
                OnChange(nameof(OpenCloseAction));
            }
        }

        private double _OpenActionValue;
        public double OpenActionValue
        {
            get => _OpenActionValue;
            set
            {
                // Plain double equality: setting 0 over 0 is a no-op, while 0 to 0.5 stores the
                // value and notifies.
                if (_OpenActionValue == value)
                    return;
                _OpenActionValue = value;
                OnChange(nameof(OpenActionValue));
            }
        }

        private double _CloseActionValue = 0;
        public double CloseActionValue
        {
            get => _CloseActionValue;
            set
            {
                if (_CloseActionValue == value)
                    return;
                _CloseActionValue = value;
                OnChange(nameof(CloseActionValue));
            }
        }

        private bool _OpenActionIsActive;
        public bool OpenActionIsActive
        {
            get => _OpenActionIsActive;
            set
            {
                if (_OpenActionIsActive == value)
                    return;
                _OpenActionIsActive = value;
                OnChange(nameof(OpenActionIsActive));
            }
        }

        private bool _CloseActionIsActive = false;
        public bool CloseActionIsActive
        {
            get => _CloseActionIsActive;
            set
            {
                if (_CloseActionIsActive == value)
                    return;
                _CloseActionIsActive = value;
                OnChange(nameof(CloseActionIsActive));
            }
        }

        private bool _OpenPercentIsActive;
        public bool OpenPercentIsActive
        {
            get => _OpenPercentIsActive;
            set
            {
                if (_OpenPercentIsActive == value)
                    return;
                _OpenPercentIsActive = value;
                OnChange(nameof(OpenPercentIsActive));
            }
        }

        private bool _FailStateIsActive = false;
        public bool FailStateIsActive
        {
            get => _FailStateIsActive;
            set
            {
                if (_FailStateIsActive == value)
                    return;
                _FailStateIsActive = value;
                OnChange(nameof(FailStateIsActive));
            }
        }

        private bool _HasFailedIsActive = false;
        public bool HasFailedIsActive
        {
            get => _HasFailedIsActive;
            set
            {
                if (_HasFailedIsActive == value)
                    return;
                _HasFailedIsActive = value;
                OnChange(nameof(HasFailedIsActive));
            }
        }
        private Tag _FailPosition = null;
        public Tag FailPosition
        {
            get => _FailPosition;
            set
            {
                if (ReferenceEquals(_FailPosition, value))
                    return;

                _FailPosition = value;
                OnChange(nameof(FailPosition));
            }
        }

        /// <summary>
        /// Subclasses override this so Clone returns their own type rather than the base faceplate.
        /// </summary>
        protected virtual FacePlate_Valve CreateInstance(ISCanvasValve parent) => new FacePlate_Valve(parent);

        /// <summary>
        /// Tag properties are assigned by reference, so the clone and the source share the same Tag
        /// objects, bound to the given parent.
        /// </summary>
        public FacePlate_Valve Clone(ISCanvasValve parent)
        {
            var clone = CreateInstance(parent);
            clone.OpenPercent = OpenPercent;
            clone.FailState = FailState;
            clone.HasFailed = HasFailed;
            clone.OpenCloseAction = OpenCloseAction;
            clone.OpenActionValue = OpenActionValue;
            clone.CloseActionValue = CloseActionValue;
            clone.OpenActionIsActive = OpenActionIsActive;
            clone.CloseActionIsActive = CloseActionIsActive;
            clone.OpenPercentIsActive = OpenPercentIsActive;
            clone.FailStateIsActive = FailStateIsActive;
            clone.HasFailedIsActive = HasFailedIsActive;
            clone.FailPosition = FailPosition;
            return clone;
        }

        /// <summary>
        /// Returns null for a null or empty name, or when the parent's canvas is not an
        /// ISProjectCanvas; otherwise the project's own lookup decides the result.
        /// </summary>
        private Tag GetTag(string name)
        {
            if (string.IsNullOrEmpty(name) || !(Parent.Canvas is ISProjectCanvas))
            {
                return null;
            }
            return (Parent.Canvas as ISProjectCanvas).Project.GetTag(name);
        }

        /// <summary>
        /// Writing is left to subclasses; calling this base version throws.
        /// </summary>
        public virtual void Serialize(StringBuilder sb)
        {
            throw new Exception("Override me!");
        }

        /// <summary>
        /// An attribute that is absent leaves the current property value untouched, so the order
        /// and presence of attributes in the node decide what changes.
        /// </summary>
        public virtual void Deserialize(System.Xml.XmlNode node)
        {
            var item = node.Attributes.GetNamedItem("OpenPercent");
            if (item != null)
                OpenPercent = GetTag(item.Value);

            item = node.Attributes.GetNamedItem("FailState");
            if (item != null)
            {
                FailState = GetTag(item.Value);
            }
            // Read after FailState and written to the same property, so when a node carries both
            // attributes the ActuatorFail tag wins.
            item = node.Attributes.GetNamedItem("ActuatorFail");
            if (item != null)
            {
                FailState = GetTag(item.Value);
            }

            item = node.Attributes.GetNamedItem("OpenCloseAction");
            if (item != null)
                OpenCloseAction = GetTag(item.Value);

            // Invariant culture makes "0.5" parse as 0.5 on any machine culture; text that is not
            // a number makes double.Parse throw.
            item = node.Attributes.GetNamedItem("OpenActionValue");
            if (item != null)
                OpenActionValue = double.Parse(item.Value, CultureInfo.InvariantCulture);

            item = node.Attributes.GetNamedItem("CloseActionValue");
            if (item != null)
                CloseActionValue = double.Parse(item.Value,CultureInfo.InvariantCulture);

            // bool.Parse accepts "True" or "false" in any letter case and throws on other text
            // such as "1".
            item = node.Attributes.GetNamedItem("OpenActionIsActive");
            if (item != null)
                OpenActionIsActive = bool.Parse(item.Value);

            item = node.Attributes.GetNamedItem("CloseActionIsActive");
            if (item != null)
                CloseActionIsActive = bool.Parse(item.Value);


            item = node.Attributes.GetNamedItem("OpenPercentIsActive");
            if (item != null)
                OpenPercentIsActive = bool.Parse(item.Value);

            item = node.Attributes.GetNamedItem("FailStateIsActive");
            if (item != null)
                FailStateIsActive = bool.Parse(item.Value);

            // A name that the project cannot resolve, or an empty one, sets FailPosition to null
            // rather than keeping the earlier tag.
            item = node.Attributes.GetNamedItem("FailPosition");
            if (item != null)
                FailPosition = GetTag(item.Value);

        }
    }
}
