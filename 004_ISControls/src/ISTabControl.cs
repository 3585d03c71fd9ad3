/*
 * Extends the tab control with a filterable combo list of its tabs, which is rebuilt whenever the
 * template is applied or Items change. Picking a combo entry finds the tab with the same TabItemID
 * and selects it. Tabs that ISTabItem detaches into external windows are tracked in _windows.
 * Dispose closes those windows before disposing every tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using Infragistics.Controls.Editors;

namespace IS.Controls
{
    public class ISTabControl : XamTabControl, IDisposable
    {
        /// <summary>
        /// Template part named PART_ComboTabList. When the template lacks it, this is null and the
        /// combo setup is skipped.
        /// </summary>
        private XamComboEditor _comboTabList;

        /// <summary>
        /// ISTabItem adds a window here when a tab is detached and removes it when that window
        /// closes.
        /// </summary>
        public IList<ISTabExternalWindow> _windows { get; set; }

        public ISTabControl()
        {
            _windows = new List<ISTabExternalWindow>();
        }

        #region IsCloseButtonVisible
        public static readonly DependencyProperty IsCloseButtonVisibleProperty =
            DependencyProperty.Register("IsCloseButtonVisible", typeof(bool), typeof(ISTabControl), new UIPropertyMetadata(true));

        public bool IsCloseButtonVisible
        {
            get { return (bool)GetValue(IsCloseButtonVisibleProperty); }
            set { SetValue(IsCloseButtonVisibleProperty, value); }
        }
        #endregion IsCloseButtonVisible

        #region AutoSelectLastestAddedTab
        /// <summary>
        /// When true, the first item of each Add change becomes the selected tab.
        /// </summary>
        public static readonly DependencyProperty AutoSelectLastestAddedTabProperty =
            DependencyProperty.Register("AutoSelectLastestAddedTab", typeof(bool), typeof(ISTabControl), new UIPropertyMetadata(false));

        public bool AutoSelectLastestAddedTab
        {
            get { return (bool)GetValue(AutoSelectLastestAddedTabProperty); }
            set { SetValue(AutoSelectLastestAddedTabProperty, value); }
        }
        #endregion AutoSelectLastestAddedTab

        #region FilterComboItemSource
        /// <summary>
        /// RecreateComboListTabs fills this from Items. Once the collection exists, the same
        /// instance is cleared and refilled.
        /// </summary>
        public static readonly DependencyProperty FilterComboItemSourceProperty =
            DependencyProperty.Register("FilterComboItemSource", typeof(ObservableCollection<TabComboItemClass>), typeof(ISTabControl));

        public ObservableCollection<TabComboItemClass> FilterComboItemSource
        {
            get { return (ObservableCollection<TabComboItemClass>)GetValue(FilterComboItemSourceProperty); }
            set { SetValue(FilterComboItemSourceProperty, value); }
        }
        #endregion FilterComboItemSource

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _comboTabList = Template.FindName("PART_ComboTabList", this) as XamComboEditor;
            if (_comboTabList != null)
            {
                _comboTabList.SelectionChanged += new EventHandler<Infragistics.Controls.Editors.SelectionChangedEventArgs>(_comboTabList_SelectionChanged);
                // Entries are TabComboItemClass objects, shown by their Name.
                _comboTabList.DisplayMemberPath = "Name";
                _comboTabList.AllowFiltering = true;
                _comboTabList.AutoComplete = true;
            }
            // Fills the list for tabs that existed before the template was applied.
            RecreateComboListTabs();
        }
        
        void _comboTabList_SelectionChanged(object sender, Infragistics.Controls.Editors.SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                TabComboItemClass selectedTabItem = e.AddedItems[0] as TabComboItemClass;
                if (selectedTabItem != null)
                {
                    Guid tabID = selectedTabItem.TabID;

                    // Matches by ID rather than by header, so tabs with equal names stay distinct.
                    foreach (ISTabItem tabItem in Items)
                    {
                        if (tabItem.TabItemID == tabID)
                        {
                            this.SelectedItem = tabItem;
                            this.SelectedIndex = this.Items.IndexOf(tabItem);
                            // Resets the combo to no selection after navigating. The AddedItems
                            // check above ignores any change that adds nothing.
                            _comboTabList.SelectedIndex = -1;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty here; subclasses override it to navigate to a screen or a control on it.
        /// </summary>
        public virtual void GoToScreenControl(Guid? screen, string canvasID)
        {
            
        }

        public virtual void GoToScreen(Guid? screen)
        {

        }

        /// <summary>
        /// Clearing rather than replacing the collection keeps bindings on the same instance. Every
        /// item is treated as an ISTabItem, and a header that is not a string gives an entry with a
        /// null Name.
        /// </summary>
        private void RecreateComboListTabs()
        {
            // Reinitialise the settings
            if (FilterComboItemSource == null)
                FilterComboItemSource = new ObservableCollection<TabComboItemClass>();
            else
                FilterComboItemSource.Clear();
            
            if (Items != null && Items.Count > 0)
            {
                foreach (ISTabItem item in Items)
                {
                    FilterComboItemSource.Add(new TabComboItemClass { Name = item.Header as string, TabID = item.TabItemID });
                }
            }
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            // Only the first new item is selected. For example, adding three tabs in one change
            // selects the first of them.
            if (AutoSelectLastestAddedTab)
            {
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    if (e.NewItems.Count > 0)
                    {
                        object newlyAdded = e.NewItems[0];
                        this.SelectedItem = newlyAdded;
                        this.SelectedIndex = this.Items.IndexOf(newlyAdded);
                    }
                }
            }
            // Runs after every change, including removals, so the combo does not list a tab that
            // has been removed.
            RecreateComboListTabs();
        }

        #region IDisposable Members

        public virtual void Dispose()
        {
            // ToList takes a snapshot, because closing a window runs ISTabItem's Closed handler.
            // That handler removes the window from _windows and puts its tab back into Items.
            foreach (ISTabExternalWindow window in _windows.ToList())
            {
                window.Close();
            }

            // Runs after the windows close, so tabs returned from them are disposed too.
            foreach (ISTabItem tabItem in Items)
            {
                tabItem.Dispose();
            }
        }

        #endregion
    }
}
