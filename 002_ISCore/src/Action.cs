/*
 * Holds one action entry: a reference to its owning Actions collection, a Tag to act on and an
 * optional numeric value for that tag. Each setter ignores an equal value, otherwise stores the
 * new one and raises a change notification through the base class with the property's name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace IS.Core
{
    public class Action : Helper.Base
    {
        public Action(Actions parent)
        {
            this.Parent = parent;
        }

        private Actions _Parent;

        public Actions Parent
        {
            get { return _Parent; }
            set
            {
                if (_Parent == value)
                {
                    return;
                }

                _Parent = value;
                base.OnChange("Parent");
            }
        }

        private bool _DeleteButton;

        public bool DeleteButton
        {
            get { return _DeleteButton; }
            set
            {
                if (_DeleteButton == value)
                {
                    return;
                }

                _DeleteButton = value;
                base.OnChange("DeleteButton");

                // Any change, to true or to false, removes this action from Parent right after the
                // notification, so Parent must be set by then.
                this.Parent.Remove(this);
            }
        }

        private Tag _ActionTag;

        public Tag ActionTag
        {
            get { return _ActionTag; }
            set
            {
                if (_ActionTag == value)
                {
                    return;
                }

                _ActionTag = value;
                base.OnChange("ActionTag");
            }
        }

        private double? _ActionTagValue;

        public double? ActionTagValue
        {
            get { return _ActionTagValue; }
            set
            {
                if (_ActionTagValue == value)
                {
                    return;
                }

                _ActionTagValue = value;
                base.OnChange("ActionTagValue");
            }
        }
    }
}
