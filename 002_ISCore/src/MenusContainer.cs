/*
 * Collects menu entries as a flat list and builds a two-level menu tree from them on request.
 * GetHierarchyMenus groups entries by GroupID and SubGroupID, orders groups by their highest
 * GroupOrder and leaves by GroupOrder, SubGroupOrder and Order, and makes fresh group and subgroup
 * nodes on each call, leaving the stored list unchanged. Merge shares entry objects between
 * containers while Clone copies them.
 */
using IS.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace IS.Core
{
    public class MenusContainer
    {
        internal List<MenuContainer> _menuItems = new List<MenuContainer>();

        /// <summary>
        /// Returns a new list holding the same entry objects, so adding to it does not affect this
        /// container.
        /// </summary>
        public List<MenuContainer> GetMenus()
        {
            return _menuItems.ToList();
        }


        /// <summary>
        /// Example: A (File, GroupOrder 2, no subgroup), B and C (File, GroupOrder 1, subgroup
        /// Open, Order 3 and 1) and D (Edit, GroupOrder 1, subgroup Copy) give Edit then File,
        /// because File's highest GroupOrder is 2; the File node is a copy of A whose child Open
        /// holds C then B. An empty container returns an empty list.
        /// </summary>
        public List<MenuContainer> GetHierarchyMenus()
        {
            List<MenuContainer> items = new List<MenuContainer>();

            // Keys are added in ascending group order below, and only this key order decides the
            // order of the result.
            Dictionary<string, Dictionary<string, List<MenuContainer>>> groups = new Dictionary<string, Dictionary<string, List<MenuContainer>>>();


            Dictionary<string, int> groupOrder = new Dictionary<string, int>();

            //Grupos simples e.g. File, Project
            foreach (var group in _menuItems.GroupBy(i => i.GroupID))
            {
                // A group's position comes from the largest GroupOrder among its entries, so one
                // high value moves the whole group later.
                groupOrder.Add(group.Key, _menuItems.Where(i => i.GroupID == group.Key).Max(a=>a.GroupOrder));

                // Without an entry lacking a SubGroupID the node carries only GroupID, and its
                // GroupOrder stays 0.
                var item = new MenuContainer() { GroupID = group.Key };

                var fItems = _menuItems.Where(i => string.IsNullOrEmpty(i.SubGroupID) && string.Equals(group.Key, i.GroupID));

                if (fItems.Count() > 0)
                {
                    // A copy of an entry with no SubGroupID becomes the group node, so its header and
                    // command represent the whole group; only the first such entry is used.
                    item = fItems.First().Clone();
                }

                items.Add(item);
            }

            // Only entries with a SubGroupID become leaves; an entry without one shows up only as
            // the group node copied above.
            var subGroupMenus = _menuItems.Where(i => !string.IsNullOrEmpty(i.SubGroupID)).ToList();

            foreach (var group in groupOrder.OrderBy(g=>g.Value))
            {
                groups.Add(group.Key, new Dictionary<string, List<MenuContainer>>());

                Dictionary<string, int> subGroupOrder = new Dictionary<string, int>();

                foreach (var subgroup in subGroupMenus.Where(i => i.GroupID == group.Key).GroupBy(i => i.SubGroupID))
                {
                    subGroupOrder.Add(subgroup.Key, subGroupMenus.Where(a => a.GroupID == group.Key && a.SubGroupID == subgroup.Key).Max(a => a.SubGroupOrder));
                }

                foreach (var subGroup in subGroupOrder.OrderBy(a=>a.Value))
                {
                    groups[group.Key].Add(subGroup.Key, new List<MenuContainer>());
                }
            }


            // Because OrderBy is stable, the last OrderBy decides first: leaves end up sorted by
            // GroupOrder, then SubGroupOrder, then Order, so (1,0,3), (1,0,1), (0,5,0) run as
            // (0,5,0), (1,0,1), (1,0,3).
            foreach (var mi in subGroupMenus.OrderBy(m => m.Order).OrderBy(m => m.SubGroupOrder).OrderBy(m => m.GroupOrder))
            {
                groups[mi.GroupID][mi.SubGroupID].Add(mi);

                // Group nodes taken from real entries are copies, so leaves are added to fresh
                // Children lists and are not kept in _menuItems between calls.
                var group = items.FirstOrDefault(i => string.Equals(i.GroupID, mi.GroupID));

                if (group == null)
                {
                    group = new MenuContainer() { GroupID = mi.GroupID , GroupOrder = mi.GroupOrder};
                    items.Add(group);
                }

                var subgroup = group.Children.FirstOrDefault(i => string.Equals(i.SubGroupID, mi.SubGroupID));

                // A new subgroup node takes GroupOrder and SubGroupOrder from the first leaf seen,
                // so subgroups appear in Children in the order their first leaf arrives.
                if (subgroup == null)
                {
                    subgroup = new MenuContainer() { GroupID = mi.GroupID, GroupOrder = mi.GroupOrder, SubGroupID = mi.SubGroupID, SubGroupOrder = mi.SubGroupOrder };
                    group.Children.Add(subgroup);
                }

                // The original entry object is attached here, not a copy.
                subgroup.Children.Add(mi);
            }

            List<MenuContainer> rtn = new List<MenuContainer>();

            // Iterating groups restores the sorted group order, since items holds groups in
            // first-seen order.
            foreach (var key in groups.Keys)
            {
                var menu = items.FirstOrDefault(m => string.Equals(m.GroupID, key));

                if (menu != null)
                {
                    rtn.Add(menu);
                }
            }

            return rtn;
        }

        public void Add(MenuContainer menuItem)
        {
            _menuItems.Add(menuItem);
        }

        public void Add(IList<MenuContainer> menuItems)
        {
            foreach (var mi in menuItems)
            {
                Add(mi);
            }
        }

        /// <summary>
        /// Appends the other container's entry objects themselves, so later changes to an entry
        /// show in both; a null argument is ignored.
        /// </summary>
        public void Merge(MenusContainer menus)
        {
            if (menus == null)
                return;

            _menuItems.AddRange(menus._menuItems);
        }
    
        /// <summary>
        /// Each entry is copied through MenuContainer.Clone, which leaves out Children, so the
        /// copies start with empty child lists.
        /// </summary>
        public MenusContainer Clone()
        {
            MenusContainer rtn = new MenusContainer();

            foreach (var mi in _menuItems)
            {
                rtn.Add(mi.Clone());
            }

            return rtn;
        }

        public int Count
        {
            get { return _menuItems.Count; }
        }

    }


    public class MenuContainer: Base
    {
        private bool _CurrentToggleValue;

        public Guid ID { get; set; }

        public string GroupID { get; set; }

        public int GroupOrder { get; set; }

        public string SubGroupID { get; set; }

        public int SubGroupOrder { get; set; }

        public string HeaderID { get; set; }

        public string ToolTipID { get; set; }

        public ImageSource Image { get; set; }

        public int Order { get; set; }

        public System.Windows.RoutedEventHandler Click { get; set; }

        public System.Windows.Input.ICommand Command { get; set; }

        public IPlugin Plugin { get; set; }

        public MenuContainerType Type { get; set; }

        public string ToggleHeaderID { get; set; }

        public string ToggleToolTipID { get; set; }

        public ImageSource ToggleImage { get; set; }

        public bool CurrentToggleValue
        {
            get { return _CurrentToggleValue; }
            set
            {
                if (_CurrentToggleValue == value)
                    return;

                _CurrentToggleValue = value;
                OnChange("CurrentToggleValue");
            }
        }

        private List<MenuContainer> _Children = new List<MenuContainer>();

        public List<MenuContainer> Children
        {
            get { return _Children; }
            set
            {
                if (_Children == value)
                    return;

                _Children = value;
                OnChange("Children");
            }
        }

        /// <summary>
        /// Delegates, command, image and plugin references are shared with the copy; Children is
        /// not copied, so the copy keeps its own empty list.
        /// </summary>
        public MenuContainer Clone()
        {
            return new MenuContainer()
                       {
                           ID = this.ID,
                           Command = this.Command,
                           Click = this.Click,
                           CurrentToggleValue = this.CurrentToggleValue,
                           GroupID = this.GroupID,
                           GroupOrder = this.GroupOrder,
                           HeaderID = this.HeaderID,
                           Image = this.Image,
                           Order = this.Order,
                           Plugin = this.Plugin,
                           SubGroupID = this.SubGroupID,
                           SubGroupOrder = this.SubGroupOrder,
                           ToggleHeaderID = this.ToggleHeaderID,
                           ToggleImage = this.ToggleImage,
                           ToggleToolTipID = this.ToggleToolTipID,
                           ToolTipID = this.ToolTipID,
                           Type = this.Type,
                       };
        }
    }
}
