// Stand-in for the vendor value editors (Infragistics.Windows.Editors, Infragistics.Controls.Editors): text box and combo box based.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Infragistics.Windows.Editors
{
    /// <summary>Text editor whose Value follows its Text; edit mode lasts while it has keyboard focus.</summary>
    public class ValueEditor : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(ValueEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ValueEditor)d).OnValueChanged(e.NewValue)));
        /// <summary>
        /// Only EditModeEnded is raised by this stub; the Infragistics ValueEditor also raises
        /// EditModeStarting, EditModeStarted and EditModeEnding around an edit.
        /// </summary>
        public static readonly RoutedEvent EditModeEndedEvent = EventManager.RegisterRoutedEvent("EditModeEnded", RoutingStrategy.Bubble,
            typeof(EventHandler<Events.EditModeEndedEventArgs>), typeof(ValueEditor));

        private bool _Updating;

        public event EventHandler<Events.EditModeEndedEventArgs> EditModeEnded
        {
            add { AddHandler(EditModeEndedEvent, value); }
            remove { RemoveHandler(EditModeEndedEvent, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public object OriginalValue { get; private set; }

        public bool IsInEditMode { get; private set; }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (!_Updating)
            {
                _Updating = true;
                // Value always takes the raw Text string here, with no conversion or validation.
                // The Infragistics ValueEditor instead converts the text according to its
                // ValueType.
                Value = Text;
                _Updating = false;
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (!IsInEditMode)
            {
                OriginalValue = Value;
                IsInEditMode = true;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (IsInEditMode)
            {
                IsInEditMode = false;
                RaiseEvent(new Events.EditModeEndedEventArgs(EditModeEndedEvent, this));
            }
        }

        private void OnValueChanged(object value)
        {
            if (!_Updating)
            {
                _Updating = true;
                Text = Convert.ToString(value);
                _Updating = false;
            }
        }
    }

    public class XamTextEditor : ValueEditor
    {
    }

    public class XamComboEditor : ComboBox
    {
        public static readonly RoutedEvent SelectedItemChangedEvent = EventManager.RegisterRoutedEvent("SelectedItemChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(XamComboEditor));

        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged
        {
            add { AddHandler(SelectedItemChangedEvent, value); }
            remove { RemoveHandler(SelectedItemChangedEvent, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var oldValue = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, SelectedItem, SelectedItemChangedEvent));
        }
    }
}

namespace Infragistics.Windows.Editors.Events
{
    public class EditModeEndedEventArgs : RoutedEventArgs
    {
        public EditModeEndedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((EventHandler<EditModeEndedEventArgs>)genericHandler)(genericTarget, this);
        }
    }
}

namespace Infragistics.Controls.Editors
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(System.Collections.IList addedItems)
        {
            AddedItems = addedItems;
        }

        public System.Collections.IList AddedItems { get; }
    }

    /// <summary>Combo box; AllowFiltering lets the user type into it, AutoComplete completes typed text from the items.</summary>
    public class XamComboEditor : ComboBox
    {
        public new event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public bool AllowFiltering
        {
            get { return IsEditable; }
            set { IsEditable = value; }
        }

        public bool AutoComplete
        {
            get { return IsTextSearchEnabled; }
            set { IsTextSearchEnabled = value; }
        }

        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(e.AddedItems));
        }
    }
}
