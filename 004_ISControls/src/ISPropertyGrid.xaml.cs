/*
 * Builds a property-editor list for whichever canvas control is assigned to Element. On each
 * change of Element it reads the control's own list of property names and wraps each
 * dependency-backed one in an item object chosen by type or name. It binds the control's property
 * two-way to that item's Value and shows the items as ItemsSource. After the containers exist it
 * walks each row's visual tree and names the editor controls with a prefix plus the header
 * stripped of whitespace, for example a header "Font Size" gives "txtFontSize". Naming runs on
 * Loaded and once after the first layout pass following each Element change.
 */
using Infragistics.Windows.Editors;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using PropertyDescriptor = System.ComponentModel.PropertyDescriptor;

namespace IS.Controls
{
    public class ISPropertyGrid : ListBox
    {
        public ISPropertyGrid()
        {
            Loaded += ISPropertyGrid_Loaded;
        }

        public static readonly DependencyProperty ElementProperty =
            DependencyProperty.Register("Element", typeof(IISCanvasControl), typeof(ISPropertyGrid), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnElementChanged)));
        public IISCanvasControl Element
        {
            get { return (IISCanvasControl)GetValue(ElementProperty); }
            set { SetValue(ElementProperty, value); }
        }

        /// <summary>
        /// Static callback for the Element dependency property; it forwards to the instance so the
        /// grid is rebuilt on every new Element, including null.
        /// </summary>
        private static void OnElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = d as ISPropertyGrid;
            instance.OnElementChange(e);
        }
        public void OnElementChange(DependencyPropertyChangedEventArgs e)
        {
            // Row containers are generated only during layout, so naming cannot run right after
            // ItemsSource changes; the handler removes itself after its first run, so each Element
            // change adds exactly one pending naming pass.
            LayoutUpdated += ISPropertyGrid_LayoutUpdated;
            Initialise();
        }

        /// <summary>
        /// Rebuilds the rows from scratch and returns false, with ItemsSource cleared, when there
        /// is no Element.
        /// </summary>
        private bool Initialise()
        {
            if (Element == null || Element == null)
            {
                ItemsSource = null;
                return false;
            }

            // These names override the type-based choice below: Text gets an item that accepts
            // Return, the window sizes get a not-live item, and ControlType gets a read-only text
            // block item.
            List<string> propertyTextPadding = new List<string> { "Text" };
            List<string> propertyNotLive = new List<string> { "WindowWidth", "WindowHeight" };
            ThreadSafeCollection<ISPropertyGridItemBase> _tple = new ThreadSafeCollection<ISPropertyGridItemBase>();

            // The element's own name list decides which properties appear and in what order; names
            // with no matching descriptor are skipped, and Find is told to ignore case.
            List<string> prolist = Element.Properties;
            var props = TypeDescriptor.GetProperties(Element); //Инфо о свойствах

            // Only controllers and valves supply an ID; otherwise Guid.Empty is passed, and the
            // base GetPropertyItem ignores the ID anyway.
            Guid id = Guid.Empty;
            if (Element is ISCanvasController)
            {
                id = (Element as ISCanvasController).ID;
            }
            else if (Element is ISCanvasValve)
            {
                id = (Element as ISCanvasValve).ID;
            }

            #region Set

            foreach (var pro in prolist)
            {
                var prop = props.Find(pro, true);
                if (prop != null)
                {
                    // FromProperty yields null for plain CLR properties, so only dependency
                    // properties become rows.
                    var dpd = DependencyPropertyDescriptor.FromProperty(prop);
                    if (dpd != null)
                    {
                        // The base implementation never returns null, so rows are dropped here
                        // only by an override; a name-based replacement below discards this item,
                        // including any combo Items it was given.
                        ISPropertyGridItemBase itemBase = GetPropertyItem(dpd.DependencyProperty.PropertyType, id);
                        if (itemBase != null)
                        {
                            string name = dpd.DependencyProperty.Name;

                            if (propertyNotLive.Contains(name))
                                itemBase = new ISPropertyGridItemBaseNotLive();
                            else if (propertyTextPadding.Contains(name))
                                itemBase = new ISPropertyGridItemBaseAcceptReturn();
                            else if (name.Equals("ControlType"))
                                itemBase = new ISPropertyGridItemTextBlock();

                            itemBase.Header = Injection.MakeItReadable(dpd.DependencyProperty.Name);

                            var p = Element.GetType().GetProperty(prop.Name);
                            // If reflection finds no public property of that name, the row is
                            // still added but has no value and no binding.
                            if (p != null)
                            {
                                // Value is set before the binding is created, so the control's
                                // property takes the item's value when the binding attaches; a
                                // double such as 12.345 is rounded to 12.3 and thereby also
                                // rewritten on the control.
                                itemBase.Value = p.GetValue(Element, null);

                                if (itemBase.Value != null && itemBase.Value is double)
                                {
                                    itemBase.Value = Math.Round((double)itemBase.Value, 1);
                                }

                                // SetBinding replaces any binding the control already had on this
                                // property with one to the row item.
                                Binding b = new Binding
                                {
                                    Path = new PropertyPath("Value"),
                                    Source = itemBase,
                                    Mode = BindingMode.TwoWay
                                };

                                (Element as FrameworkElement).SetBinding(dpd.DependencyProperty, b); //Привязка

                                // Pushing the control's current value back into Value keeps the
                                // item and the property in step right after binding.
                                BindingExpression be = (Element as FrameworkElement).GetBindingExpression(dpd.DependencyProperty);
                                if (be != null)
                                    be.UpdateSource();
                            }

                            _tple.Add(itemBase);
                        }
                    }
                }
            }

            #endregion

            // A fresh collection replaces the previous rows, so items from an earlier Element are
            // no longer shown or referenced by the grid.
            ItemsSource = _tple;

            return true;
        }

        private void ISPropertyGrid_Loaded(object sender, RoutedEventArgs e)
        {
            AddNameToControl();
        }

        private void ISPropertyGrid_LayoutUpdated(object sender, EventArgs e)
        {
            AddNameToControl();
            // Unsubscribing after one run stops renaming on every later layout pass.
            LayoutUpdated -= ISPropertyGrid_LayoutUpdated;
        }

        /// <summary>
        /// Only rows whose containers are realized are named; a row with no generated container is
        /// skipped. For each single-control type only the first match in depth-first order is
        /// named, and matching is by exact type, so subclasses of TextBox, ComboBox and so on are
        /// not picked up.
        /// </summary>
        private void AddNameToControl()
        {
            if (Items.Count == 0)
                return;

            for (int i = 0; i < Items.Count; i++)
            {
                ListBoxItem item = ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (item != null)
                {
                    var prop = Items[i] as ISPropertyGridItemBase;
                    if (prop != null)
                    {
                        // Removes every whitespace character, so "Window Width" becomes
                        // "WindowWidth".
                        string name = Regex.Replace(prop.Header.Trim(), @"\s", "");

                        ListBox lst = GetVisualElementByType(item, typeof(ListBox)) as ListBox;
                        if (lst != null)
                            lst.Name = string.Format("lst{0}", name);

                        XamTextEditor txt = GetVisualElementByType(item, typeof(XamTextEditor)) as XamTextEditor;
                        if (txt != null)
                            txt.Name = string.Format("txt{0}", name);

                        TextBox txtb = GetVisualElementByType(item, typeof(TextBox)) as TextBox;
                        if (txtb != null)
                            txtb.Name = string.Format("txtB{0}", name);

                        XamComboEditor cboe = GetVisualElementByType(item, typeof(XamComboEditor)) as XamComboEditor;
                        if (cboe != null)
                            cboe.Name = string.Format("cboEdit{0}", name);

                        ComboBox cb = GetVisualElementByType(item, typeof(ComboBox)) as ComboBox;
                        // ComboBox and AOTComboBoxTag instances that carry a Tag keep their
                        // existing name.
                        if (cb != null && cb.Tag == null)
                            cb.Name = string.Format("cbo{0}", name);

                        var cbotag = GetVisualElementByType(item, typeof(AOTComboBoxTag)) as AOTComboBoxTag;
                        if (cbotag != null && cbotag.Tag == null)
                            cbotag.Name = string.Format("cboTag{0}", name);

                        var cboa = GetVisualElementByType(item, typeof(AOTComboBoxAlarm)) as AOTComboBoxAlarm;
                        if (cboa != null)
                            cboa.Name = string.Format("cboAlarm{0}", name);

                        CheckBox chk = GetVisualElementByType(item, typeof(CheckBox)) as CheckBox;
                        if (chk != null)
                            chk.Name = string.Format("chk{0}", name);

                        // Matching is by exact type, so CheckBox and RadioButton, although they
                        // derive from ToggleButton, are not collected here; every plain
                        // ToggleButton in the row is named.
                        List<DependencyObject> btns = GetVisualElementsByType(item, typeof(System.Windows.Controls.Primitives.ToggleButton));
                        if (btns != null && btns.Count > 0)
                        {
                            foreach (var elem in btns)
                            {
                                System.Windows.Controls.Primitives.ToggleButton btn = elem as System.Windows.Controls.Primitives.ToggleButton;
                                if (btn != null)
                                {
                                    // A non-empty Tag becomes the name prefix, except that a Tag
                                    // of "lst" leaves the button's name unchanged; an untagged
                                    // button gets the "btn" prefix.
                                    if (btn.Tag != null && !String.IsNullOrEmpty(btn.Tag.ToString()))
                                    {
                                        string tag = btn.Tag.ToString();

                                        if (!tag.Equals("lst"))
                                            btn.Name = string.Format("{0}{1}", tag, name);
                                    }
                                    else
                                        btn.Name = string.Format("btn{0}", name);
                                }
                            }
                        }

                        List<DependencyObject> rbts = GetVisualElementsByType(item, typeof(RadioButton));
                        if (rbts != null && rbts.Count > 0)
                        {
                            foreach (var elem in rbts)
                            {
                                RadioButton rbt = elem as RadioButton;
                                if (rbt != null)
                                {
                                    if (rbt.Tag != null && !String.IsNullOrEmpty(rbt.Tag.ToString()))
                                        rbt.Name = string.Format("{0}{1}", rbt.Tag.ToString(), name);
                                    else
                                        rbt.Name = string.Format("rbt{0}", name);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a property's declared type to a row item by exact type equality, so a property
        /// declared as SolidColorBrush would not get the brush editor. Enum types fill the combo
        /// with all of their values, FontFamily gets the installed system fonts, and any unmatched
        /// type gets a plain ISPropertyGridItemBase. The ID is passed for subclasses that override
        /// this method.
        /// </summary>
        protected virtual ISPropertyGridItemBase GetPropertyItem(Type type, Guid id)
        {
            ISPropertyGridItemBase result = new ISPropertyGridItemBase();
            if (type == typeof(Brush))
                result = new ISPropertyGridItemBrush();
            else if (type == typeof(bool) || type == typeof(bool?))
                result = new ISPropertyGridItemCheckBox();
            else if (type == typeof(Orientation))
            {
                result = new ISPropertyGridItemComboBox();
                (result as ISPropertyGridItemComboBox).Items = Enum.GetValues(typeof(Orientation)); ;
            }
            else if (type == typeof(FontFamily))
            {
                result = new ISPropertyGridItemComboBox();
                (result as ISPropertyGridItemComboBox).Items = Fonts.SystemFontFamilies; ;
            }
            else if (type == typeof(TextAlignment))
            {
                result = new ISPropertyGridItemComboBox();
                (result as ISPropertyGridItemComboBox).Items = Enum.GetValues(typeof(TextAlignment)); ;
            }
            else if (type == typeof(HorizontalAlignment))
            {
                result = new ISPropertyGridItemComboBox();
                (result as ISPropertyGridItemComboBox).Items = Enum.GetValues(typeof(HorizontalAlignment)); ;
            }
            return result;
        }
        /// <summary>
        /// Depth-first search that returns the first element whose runtime type equals the given
        /// type exactly, starting with the element itself, or null.
        /// </summary>
        protected DependencyObject GetVisualElementByType(DependencyObject baseVisualElement, Type type)
        {
            if (baseVisualElement == null)
                return null;

            if (baseVisualElement.GetType() == type)
                return baseVisualElement;

            DependencyObject foundElem = null;

            // Applying the template first makes templated children exist before they are counted;
            // otherwise an unexpanded control would report no children.
            if (baseVisualElement is FrameworkElement)
                (baseVisualElement as FrameworkElement).ApplyTemplate();

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(baseVisualElement); i++)
            {
                DependencyObject d = VisualTreeHelper.GetChild(baseVisualElement, i);
                foundElem = GetVisualElementByType(d, type);

                if (foundElem != null)
                    break;
            }

            return foundElem;
        }
        /// <summary>
        /// Collects every descendant, not the root itself, whose runtime type equals the given type
        /// exactly, in depth-first order. It does not call ApplyTemplate, so in AddNameToControl it
        /// relies on the single-element searches that run earlier, which apply templates along the
        /// paths they visit.
        /// </summary>
        protected List<DependencyObject> GetVisualElementsByType(DependencyObject baseVisualElement, Type type)
        {
            DependencyObject o = null;
            List<DependencyObject> items = new List<DependencyObject>();

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(baseVisualElement) - 1; i++)
            {
                o = VisualTreeHelper.GetChild(baseVisualElement, i);

                // The Contains checks drop duplicates, at a cost that grows with the square of the
                // match count.
                if (o != null && o.GetType() == type && !items.Contains(o))
                    items.Add(o);

                List<DependencyObject> list = GetVisualElementsByType(o, type);
                if (list != null && list.Count > 0)
                {
                    foreach (var ob in list)
                    {
                        if (ob != null && !items.Contains(ob))
                            items.Add(ob);
                    }
                }
            }

            return items;
        }
    }
}
