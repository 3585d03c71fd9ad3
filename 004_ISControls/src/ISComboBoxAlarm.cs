/*
 * A ComboBox of alarms whose drop-down list can be filtered by typed text. Each new ItemsSource
 * gets its own collection view with FilterPredicate attached. Changing FilterText refreshes that
 * view, and selection changes move its current item. The template supplies a popup, a filter box
 * that gets focus when the drop-down opens, and a list box whose clicks set SelectedItem.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace IS.Controls {
    public class ISComboBoxAlarm : ComboBox {
        public static readonly DependencyProperty FilterTextProperty = DependencyProperty.Register("FilterText", typeof(string), typeof(ISComboBoxAlarm), new FrameworkPropertyMetadata((string)(null), FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnFilterTextChanged)));
        public string FilterText {
            get { return (string)GetValue(FilterTextProperty); }
            set { SetValue(FilterTextProperty, value); }
        }
        private static void OnFilterTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ISComboBoxAlarm)d).OnFilterTextChange(e);
        }
        /// <summary>
        /// FilteredView exists only while ItemsSource is set, so the ItemsSource check guards the
        /// Refresh call. Refresh runs FilterPredicate again on every item.
        /// </summary>
        public void OnFilterTextChange(DependencyPropertyChangedEventArgs e) {
            if (ItemsSource != null) {
                FilteredView.Refresh();
            }
        }

        public static readonly DependencyProperty FilteredViewProperty = DependencyProperty.Register("FilteredView", typeof(ICollectionView), typeof(ISComboBoxAlarm), new UIPropertyMetadata(null));
        public ICollectionView FilteredView {
            get { return (ICollectionView)GetValue(FilteredViewProperty); }
            set { SetValue(FilteredViewProperty, value); }
        }

        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e) {
            base.OnSelectionChanged(e);

            if (FilteredView != null) {
                FilteredView.MoveCurrentTo(this.SelectedItem);
            }
        }

        /// <summary>
        /// Keeps an alarm when FilterText appears, ignoring case, in its Name, its Area or its
        /// Tag's string form. Example: the text "pump" keeps an alarm named "Feed Pump" whatever
        /// its area. Items that aren't alarms are always dropped. A null or empty filter keeps any
        /// alarm with a non-empty Name or Area or a non-null Tag.
        /// </summary>
        private bool FilterPredicate(object value) {
            IS.Core.Alarm a = value as IS.Core.Alarm;
            if (a == null) {
                return false;
            }

            // ToLower uses the current culture on both sides of each comparison.
            string text = (FilterText ?? string.Empty).ToLower();
            if ((string.IsNullOrEmpty(a.Name) || !a.Name.ToLower().Contains(text)) && (string.IsNullOrEmpty(a.Area) || !a.Area.ToLower().Contains(text))) {
                return a.Tag != null && a.Tag.ToString().ToLower().Contains(text);
            }
            return true;
        }

        /// <summary>
        /// The predicate is detached from the old view before that view is dropped. A new view is
        /// then built over the new source, moved to the current selection and filtered. The base
        /// call comes last.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue) {
            if (oldValue != null && FilteredView != null) {
                FilteredView.Filter -= FilterPredicate;
                FilteredView = null;
            }
            if (newValue != null) {
                FilteredView = new CollectionViewSource { Source = ItemsSource }.View;
                FilteredView.MoveCurrentTo(this.SelectedItem);
                FilteredView.Filter += FilterPredicate;
            }
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        private Popup _popup;
        private TextBox _filterBox;
        private ListBox _listBox;

        public ISComboBoxAlarm() {
            this.DropDownOpened += ISComboBoxAlarm_DropDownOpened;
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // Parts are looked up by name in the applied template. A missing list box is allowed,
            // and a missing filter box is handled when focus is set.
            _popup = this.Template.FindName("Popup", this) as Popup;
            _popup.Opened += _popup_Opened;

            _filterBox = this.Template.FindName("PART_FilterBox", this) as TextBox;
            _listBox = this.Template.FindName("PART_ListBox", this) as ListBox;

            if (_listBox != null) {
                _listBox.PreviewMouseLeftButtonDown += ListBox_MouseLeftButtonDown;
            }


        }

        /// <summary>
        /// This handler skips focusing when PART_FilterBox is missing.
        /// </summary>
        private void _popup_Opened(object sender, EventArgs e) {
            if (_filterBox != null) {
                _filterBox.Focus();
            }
        }

        private void ISComboBoxAlarm_DropDownOpened(object sender, EventArgs e) {
            // After the popup has been opened, set focus to the filter box
            if (_filterBox != null) {
                _filterBox.Focus();
            }
        }

        private void ListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // This handles the Preview event, so it sees the click before the list box does.
            // ContainerFromElement walks up from the clicked element to its ListBoxItem; a click
            // outside any row gives null and changes nothing.
            ListBoxItem listBoxItem = ItemsControl.ContainerFromElement(_listBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (listBoxItem != null) {
                this.SelectedItem = listBoxItem.Content;
            }
        }
    }
}
