/*
 * Lists browser items in a ListBox whose rows come from a CollectionViewSource built over
 * SourceOfItems. Rows are sorted by each item's Control.ShapeName and grouped by ToolTip when
 * GroupItems is set. Setting SourceOfItems rebuilds the view, clears the selection and reapplies
 * sorting and grouping; toggling GroupItems reapplies them on the current view. Each item's
 * Highlight flag follows the selection, and SelectShape selects the item whose Control is a given
 * element. Dispose detaches the selection handler that the constructor hooks up.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IS.Controls
{
    public class ISBrowser : ListBox, IDisposable
    {
        //list of the shown object
        internal static readonly DependencyProperty SourceOfItemsProperty = 
            DependencyProperty.Register("SourceOfItems", typeof(IList), typeof(ISBrowser), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(ISBrowser.OnSourceOfItemsChanged)));

        //view source for the grouping and sorting, use this to get the grouped object
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(CollectionViewSource), typeof(ISBrowser), new UIPropertyMetadata(null));

        //if we can group the items of this browser
        internal static readonly DependencyProperty GroupItemsProperty = DependencyProperty.Register("GroupItems", typeof(bool), typeof(ISBrowser), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(ISBrowser.OnGroupItemsChanged)));
            

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ISBrowser class.
        /// </summary>
        public ISBrowser()
        {
            // One group style is added up front, so groups show as soon as a group description
            // exists, and empty groups stay hidden. If the resource lookup finds no Style, the
            // as-cast leaves ContainerStyle null.
            GroupStyle groupStyle = new GroupStyle();
            groupStyle.HidesIfEmpty = true;
            groupStyle.ContainerStyle = TryFindResource("ISBrowserGroupItemStyleTemplate") as Style;
            this.GroupStyle.Add(groupStyle);

            //Initialise
            SelectedItem = null;
            SelectionChanged += ISBrowser_SelectionChanged;
        }
        #endregion


        #region Functions

        /// <summary>
        /// Steps the view's current item back by one. MoveCurrentToPrevious returns false when it
        /// moves before the first item; the position is then pulled back to the first item, the
        /// selected row is focused and true is returned. A normal step, or an empty list, returns
        /// false.
        /// </summary>
        public bool MoveUp() {
            if (Items.Count > 0) {
                if (!Items.MoveCurrentToPrevious()) {
                    Items.MoveCurrentToFirst();
                    focus();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Works like MoveUp in the other direction: it returns true only when the step ran past
        /// the last item and was clamped to it.
        /// </summary>
        public bool MoveDown() {
            if (Items.Count > 0) {
                if (!Items.MoveCurrentToNext()) {
                    Items.MoveCurrentToLast();
                    focus();
                    return true;
                }
            }
            return false;
        }
        #endregion

        public bool HasFinishedLoading {
            get; set;
        }

        public IList SourceOfItems {
            get {
                return (IList)GetValue(SourceOfItemsProperty);
            }
            set {
                SetValue(SourceOfItemsProperty, value);
            }
        }

        private static void OnSourceOfItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISBrowser)d).OnSourceOfItemsChange(e);
        }

        /// <summary>
        /// HasFinishedLoading is false while the view is rebuilt and true again afterward. Every
        /// change creates a fresh CollectionViewSource with no descriptions, so groupItems must run
        /// again to apply sorting and grouping.
        /// </summary>
        internal void OnSourceOfItemsChange(DependencyPropertyChangedEventArgs e)
        {
            HasFinishedLoading = false;

            Source = new CollectionViewSource();
            Source.Source = SourceOfItems;
            ItemsSource = Source.View;
            SelectedItem = null;
            groupItems();

            HasFinishedLoading = true;
        }

        public CollectionViewSource Source
        {
            get
            {
                return (CollectionViewSource)GetValue(SourceProperty);
            }
            set
            {
                SetValue(SourceProperty, value);
            }
        }

        public bool GroupItems { 
            get {
                return (bool)GetValue(GroupItemsProperty);
            }
            set {
                SetValue(GroupItemsProperty, value);
            }
        }

        private static void OnGroupItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((ISBrowser)d).OnGroupItemsChange(e);
        }

        internal void OnGroupItemsChange(DependencyPropertyChangedEventArgs e) {
            groupItems();
        }

        private void focus() {
            // ContainerFromItem returns null when nothing is selected or the selected item has no
            // generated container, and then no focus moves.
            ListBoxItem listBoxItem = (ListBoxItem)this.ItemContainerGenerator.ContainerFromItem(this.SelectedItem);

            if (listBoxItem != null) {
                listBoxItem.Focus();
                listBoxItem.Focus();
            }
        }

        /// <summary>
        /// Both description lists are cleared first, so repeated calls replace them rather than
        /// stack them. The method returns early before the first SourceOfItems assignment, when no
        /// view exists yet.
        /// </summary>
        private void groupItems() {

            if (Source == null)
                return;

            Source.GroupDescriptions.Clear();
            Source.SortDescriptions.Clear();

            // This is a property path on each item, so items sort by their Control's ShapeName, A
            // to Z.
            Source.SortDescriptions.Add(new SortDescription("Control.ShapeName", ListSortDirection.Ascending));

            if (GroupItems) {
                if(Source != null)
                    Source.GroupDescriptions.Add(new PropertyGroupDescription("ToolTip"));
            }
        }

        /// <summary>
        /// A null element clears the selection. Otherwise every item is compared by reference with
        /// the element, and a match changes SelectedItem and focus only when it isn't already
        /// selected. Every entry must be an ISBrowserItem, or the foreach cast throws.
        /// </summary>
        public void SelectShape(UIElement instance) {
            if(instance == null) {
                SelectedItem = null;
                return;
            }

            if (SourceOfItems != null) {
                foreach(ISBrowserItem bItem in SourceOfItems) {
                    if (bItem.Control == instance) {
                        if (SelectedItem != bItem) {
                            SelectedItem = bItem;
                            focus();
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Only the selected item gets Highlight true. A null selection, or one that isn't an
        /// ISBrowserItem, clears every highlight.
        /// </summary>
        private void ISBrowser_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (SourceOfItems != null) {
                ISBrowserItem browserItem = SelectedItem as ISBrowserItem;
                foreach(ISBrowserItem b_item in SourceOfItems) {
                    if (browserItem == null || b_item != browserItem) {
                        b_item.Highlight = false;
                    }
                    else {
                        b_item.Highlight = true;
                    }
                }
                // Focus is handed to Helper.TimedAction.ExecuteWithDelay with a 500 ms span
                // instead of being set at once.
                Helper.TimedAction.ExecuteWithDelay(() => {
                    // We need to set focus on this because we have finished loading the items.
                    focus();
                }, TimeSpan.FromMilliseconds(500));
            }
        }




        /// <summary>
        /// This detaches only the handler added in the constructor; the items and the view stay in
        /// place.
        /// </summary>
        public void Dispose() {
            SelectionChanged -= ISBrowser_SelectionChanged;
        }
    }
}
