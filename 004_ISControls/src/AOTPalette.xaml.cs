/*
 * Builds a palette of canvas control types from an assembly and shows one shared item collection
 * in two views: an icon list (PaletteIconView) and a grid (PaletteGrid), switched by ViewAsGrid.
 * Initialise must run first, because it scans the assembly, orders the items and binds both views
 * to them. Selecting in either view flags the chosen item, highlights it and raises
 * ISPaletteItemSelectionChangedEvent; clicking an already selected item clears the selection and
 * raises the event with null. Moving the mouse with the left button held over a selection starts a
 * drag that carries that item, and setting CurrentSelectedShape highlights the item whose class
 * name matches the shape's type.
 */
namespace IS.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using IS.Helper;


    public partial class AOTPalette : UserControl
    {
        /// <summary>
        /// Defaults to true, so the grid is the starting view until a view button changes it.
        /// </summary>
        internal static readonly DependencyProperty ViewAsGridProperty = DependencyProperty.Register(
            "ViewAsGrid", typeof(bool), typeof(AOTPalette), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Changes go through OnCurrentSelectedShapeChanged to the instance, which highlights the
        /// matching palette item.
        /// </summary>
        internal static readonly DependencyProperty CurrentSelectedShapeProperty = DependencyProperty.Register
        (
            "CurrentSelectedShape", typeof(UIElement), typeof(AOTPalette), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnCurrentSelectedShapeChanged)
        );

        public delegate void ISPaletteItemSelectionChangedEventHander(object sender, ISPaletteItemSelectionChangedEventArgs e);

        public bool ViewAsGrid
        {
            get
            {
                return (bool)GetValue(ViewAsGridProperty);
            }
            set
            {
                SetValue(ViewAsGridProperty, value);
            }
        }

        /// <summary>
        /// True only while the left button is pressed and the icon view has a selected item;
        /// OnMouseMove checks it before starting a drag.
        /// </summary>
        private bool CanIconViewStartDragOperation
        {
            get
            {
                if (Mouse.LeftButton != MouseButtonState.Pressed || PaletteIconView.SelectedItem == null)
                {
                    return false;
                }

                return true;
            }
        }

        private bool CanGridViewStartDragOperation
        {
            get
            {
                if (Mouse.LeftButton != MouseButtonState.Pressed || PaletteGrid.SelectedItem == null)
                {
                    return false;
                }

                return true;
            }
        }

        public UIElement CurrentSelectedShape
        {
            get
            {
                return (UIElement)GetValue(CurrentSelectedShapeProperty);
            }
            set
            {
                SetValue(CurrentSelectedShapeProperty, value);
            }
        }

        private static void OnCurrentSelectedShapeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AOTPalette)d).OnCurrentSelectedShapeChange(e);
        }
        /// <summary>
        /// Uses the runtime type name of the shape, so a shape whose type is named Ellipse
        /// highlights the item with ClassName "Ellipse". A null shape returns early and leaves the
        /// current highlight as it was.
        /// </summary>
        internal void OnCurrentSelectedShapeChange(DependencyPropertyChangedEventArgs e)
        {
            if (CurrentSelectedShape == null)
            {
                return;
            }
            HighlightShape(CurrentSelectedShape.GetType().Name);
        }

        /// <summary>
        /// Built by Initialise and shared by both views; it is null until Initialise runs and is
        /// replaced by a new collection each time an assembly is given.
        /// </summary>
        public ISPaletteItems PaletteItems
        {
            get;
            set;
        }

        public event ISPaletteItemSelectionChangedEventHander ISPaletteItemSelectionChangedEvent;

        /// <summary>
        /// Passes the item to every handler, or null when the selection has been cleared; with no
        /// subscribers nothing happens.
        /// </summary>
        private void NotifyISPaletteItemSelectionChanged(ISPaletteItem aotPaletteItem)
        {
            ISPaletteItemSelectionChangedEventArgs e =
                 new ISPaletteItemSelectionChangedEventArgs(aotPaletteItem);

            if (ISPaletteItemSelectionChangedEvent != null)
            {
                ISPaletteItemSelectionChangedEvent(this, e);
            }
        }

        public AOTPalette()
        {
            InitializeComponent();

            PaletteIconView.SelectionChanged += ISPalette_SelectionChanged;
            PaletteIconView.MouseMove += OnMouseMove;
            // The preview handler is added with handledEventsToo set to true, so it still runs
            // when an inner element has already handled the click; this is what lets a second
            // click on a selected item deselect it.
            PaletteIconView.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown), true);

            PaletteGrid.SelectionChanged += ISPalette_SelectionChanged;
            PaletteGrid.MouseMove += OnMouseMove;
            PaletteGrid.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnPreviewMouseLeftButtonDown), true);

            btnIconView.Focus();
        }

        /// <summary>
        /// Keeps only types that implement IISCanvasControl and carry all three of the ImageSource,
        /// ToolTip and Order attributes; a type missing any of them is left out. Items are keyed by
        /// their Order value in a SortedDictionary, so types ordered 3, 1, 2 appear as 1, 2, 3,
        /// whatever order reflection returns them in.
        /// </summary>
        private void InitialisePallete(Assembly assembly)
        {
            SortedDictionary<int, ISPaletteItem> sortedISPaletteItems = new SortedDictionary<int, ISPaletteItem>();
            // With no assembly the existing collection is emptied rather than replaced, so views
            // already bound to it show nothing.
            if (assembly == null)
            {
                if (PaletteItems != null)
                {
                    PaletteItems.Clear();
                }

                return;
            }

            foreach (Type type in assembly.GetTypes())
            {
                if (typeof(IISCanvasControl).IsAssignableFrom(type))
                {
                    ImageSourceAttribute imageSourceAttribute = type.GetCustomAttributes(typeof(ImageSourceAttribute), true).FirstOrDefault() as ImageSourceAttribute;

                    if (imageSourceAttribute != null)
                    {
                        ToolTipAttribute toolTipAttribute = type.GetCustomAttributes(typeof(ToolTipAttribute), true).FirstOrDefault() as ToolTipAttribute;

                        if (toolTipAttribute != null)
                        {
                            OrderAttribute orderAttribute = type.GetCustomAttributes(typeof(OrderAttribute), true).FirstOrDefault() as OrderAttribute;

                            if (orderAttribute != null)
                            {
                                // Two types cannot share an Order key. The later one found is not
                                // added, and DebugOnly.Break is called instead.
                                if (sortedISPaletteItems.ContainsKey(orderAttribute.Order))
                                {
                                    DebugOnly.Break();
                                }
                                else
                                {
                                    sortedISPaletteItems.Add(orderAttribute.Order, new ISPaletteItem { ToolTip = toolTipAttribute.ToolTip, ClassName = type.Name, Type = type, ImageSource = imageSourceAttribute.ImageSource });
                                }
                            }
                        }
                    }
                }
            }

            ISPaletteItems iSPaletteItems = new ISPaletteItems();
            foreach (KeyValuePair<int, ISPaletteItem> item in sortedISPaletteItems)
            {
                iSPaletteItems.Add(item.Value);
            }

            this.PaletteItems = iSPaletteItems;
        }

        /// <summary>
        /// Resets every item's Highlight first, then sets it on the first item whose ClassName
        /// equals name. At most one item ends up highlighted, and an unknown name leaves none
        /// highlighted.
        /// </summary>
        public void HighlightShape(string name)
        {
            if (PaletteItems == null)
            {
                return;
            }

            foreach (ISPaletteItem item in PaletteItems)
            {
                item.Highlight = false;
            }

            ISPaletteItem iSPaletteItem =
                        (from c in PaletteItems
                         where c.ClassName == name
                         select c).FirstOrDefault<ISPaletteItem>();
            if (iSPaletteItem != null)
            {
                iSPaletteItem.Highlight = true;
            }
        }

        /// <summary>
        /// Both views get the same collection, so the selection flags and highlights stored on the
        /// items show in whichever view is visible.
        /// </summary>
        public void Initialise(Assembly assembly)
        {
            InitialisePallete(assembly);
            PaletteIconView.ItemsSource = this.PaletteItems;
            PaletteGrid.ItemsSource = this.PaletteItems;
        }

        /// <summary>
        /// Setting SelectedIndex to -1 clears each view's selection. This can raise
        /// SelectionChanged and run ISPalette_SelectionChanged with no selected item.
        /// </summary>
        public void ClearSelectedPalette()
        {
            PaletteIconView.SelectedIndex = -1;
            PaletteGrid.SelectedIndex = -1;
        }

        public override void OnApplyTemplate()
        {
            PaletteIconView.Style = (Style)this.FindResource("PaletteListBoxStyle");
            base.OnApplyTemplate();
        }

        /// <summary>
        /// The button's CommandParameter is parsed as a boolean, so "False" switches ViewAsGrid to
        /// false. A parameter that does not parse leaves the view unchanged, and a value equal to
        /// the current one returns without setting it.
        /// </summary>
        private void viewButtonClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            bool parameter = false;

            if (Boolean.TryParse(button.CommandParameter.ToString(), out parameter))
            {
                if (ViewAsGrid == parameter)
                {
                    return;
                }

                ViewAsGrid = parameter;
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // ListView is tested before ListBox because ListView derives from ListBox; testing
            // ListBox first would also match the grid.
            if (sender is ListView)
            {
                if (!CanGridViewStartDragOperation)
                {
                    return;
                }

                // The selected item is the drag data and its container is the drag source;
                // DoDragDrop does not return until the drag ends.
                DragDrop.DoDragDrop(PaletteGrid.ItemContainerGenerator.ContainerFromItem(PaletteGrid.SelectedItem),
                                             PaletteGrid.SelectedItem, DragDropEffects.Move | DragDropEffects.Copy);
                return;
            }

            if (sender is ListBox)
            {
                if (!CanIconViewStartDragOperation)
                {
                    return;
                }

                DragDrop.DoDragDrop(PaletteIconView.ItemContainerGenerator.ContainerFromItem(PaletteIconView.SelectedItem),
                                             PaletteIconView.SelectedItem, DragDropEffects.Move | DragDropEffects.Copy);
            }

        }

        /// <summary>
        /// Clears IsBeSelected on every item before flagging the new one, so only one item is
        /// flagged across both views. When the selection has become empty, the flags stay cleared
        /// and no event is raised.
        /// </summary>
        private void ISPalette_SelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            foreach (ISPaletteItem item in PaletteItems)
            {
                item.IsBeSelected = false;
            }
            ISPaletteItem selectedItem = null;
            // As in OnMouseMove, the ListView test comes first so the grid is not taken for the
            // icon list.
            if (sender is ListView)
            {
                selectedItem = PaletteGrid.SelectedItem as ISPaletteItem;
            }
            else if (sender is ListBox)
            {
                selectedItem = PaletteIconView.SelectedItem as ISPaletteItem;
            }

            if (selectedItem == null)
            {
                return;
            }
            selectedItem.IsBeSelected = true;
            HighlightShape(selectedItem.ClassName);
            NotifyISPaletteItemSelectionChanged(selectedItem);
        }

        /// <summary>
        /// Both views pass the ListBox cast, since ListView is a ListBox. If the item under the
        /// pointer is already flagged, the click deselects it in both views, notifies listeners
        /// with null, and marks the event handled so the view does not select it again. Otherwise
        /// the item is flagged and the click goes on to normal selection.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBox listbox = sender as ListBox;
            if (listbox != null)
            {
                var item = GetElementByPoint(listbox, e.GetPosition(listbox)) as ISPaletteItem;
                if (item != null && item.IsBeSelected)
                {
                    ClearSelectedPalette();
                    item.IsBeSelected = false;
                    NotifyISPaletteItemSelectionChanged(null);
                    e.Handled = true;
                    return;
                }
                else if (item != null)
                {
                    item.IsBeSelected = true;
                }
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Unlike ClearSelectedPalette, this also resets every item's flag and always raises the
        /// event with null, even when nothing was selected.
        /// </summary>
        public void ClearSelection()
        {
            ClearSelectedPalette();
            foreach (ISPaletteItem item in PaletteItems)
            {
                item.IsBeSelected = false;
            }
            NotifyISPaletteItemSelectionChanged(null);
        }

        /// <summary>
        /// Hit-tests the point, then walks up the visual tree until it finds an item container and
        /// returns that container's data item. ItemFromContainer gives
        /// DependencyProperty.UnsetValue for elements that are not containers. Reaching the list
        /// itself, or a point over no element, gives null.
        /// </summary>
        private object GetElementByPoint(ListBox listbox, Point point)
        {
            UIElement element = listbox.InputHitTest(point) as UIElement;
            while (element != null)
            {
                if (element == listbox)
                {
                    return null;
                }

                object retVal = listbox.ItemContainerGenerator.ItemFromContainer(element);
                if (!retVal.Equals(DependencyProperty.UnsetValue))
                {
                    return retVal;
                }

                element = (UIElement)VisualTreeHelper.GetParent(element);
            }
            return null;
        }
    }
}
