/*
 * A list box shows one palette entry for each type in a given assembly that implements
 * IISCanvasControl and carries the ImageSource, ToolTip and Order attributes. Entries are ordered
 * by ascending Order value. Initialise builds PaletteItems by reflection and binds it as
 * ItemsSource. Selecting an entry, or setting CurrentSelectedShape, highlights the entry whose
 * ClassName matches, and the other entries are unhighlighted. Moving the mouse with the left
 * button down and an item selected starts a drag whose data is the selected palette item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IS.Core;
using IS.Helper;

namespace IS.Controls
{
	/// <summary>
	/// ListBox which show a palette
	/// </summary>
	public class ISPalette : ListBox
	{
		#region Constructor(s)
		/// <summary>
		/// Constructor
		/// </summary>
		public ISPalette()
		{
			// Both handlers are attached once for the life of the control.
			this.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(ISPalette_SelectionChanged);
            this.MouseMove += new MouseEventHandler(OnMouseMove);            
        }
		#endregion

		#region Properies
        private bool CanStartDragOperation
        {
            get
            {
                // A drag may start only while the left button is held and an item is selected;
                // plain mouse movement otherwise does nothing.
                if (Mouse.LeftButton != MouseButtonState.Pressed || SelectedItem == null)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// The default is null, and each change runs the callback that highlights the matching
        /// palette entry.
        /// </summary>
        internal static readonly DependencyProperty CurrentSelectedShapeProperty = DependencyProperty.Register(
            "CurrentSelectedShape",
            typeof(UIElement),
            typeof(ISPalette),
            new FrameworkPropertyMetadata(null, OnCurrentSelectedShapeChanged));

        /// <summary>
        /// Shape currently selected.
        /// </summary>
        /// <value>
        /// The palette item matching the type of this shape is highlighted.
        /// </value>
        public UIElement CurrentSelectedShape
        {
            get { return (UIElement)GetValue(CurrentSelectedShapeProperty); }
            set { SetValue(CurrentSelectedShapeProperty, value); }
        }

        private static void OnCurrentSelectedShapeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISPalette)d).OnCurrentSelectedShapeChange(e);
        }

        internal void OnCurrentSelectedShapeChange(DependencyPropertyChangedEventArgs e)
        {
            // A null shape returns early, so whatever highlight was set before stays in place.
            if (CurrentSelectedShape == null)
                return;

            // The match uses the runtime type's simple name, compared with ClassName, so types
            // with the same name in different namespaces match the same entry.
            HighlightShape(CurrentSelectedShape.GetType().Name);
        }

        /// <summary>
        /// Items of the palette
        /// </summary>
        /// <value>
        /// Filled from the assembly passed to <see cref="Initialise"/>.
        /// </value>
        public ISPaletteItems PaletteItems { get; set; }
		#endregion

		#region Privates & Internals
        private void InitialisePallete(System.Reflection.Assembly assembly)
		{
			// Keying by Order sorts the entries, so the palette lists them in ascending Order
			// regardless of the order of GetTypes.
			SortedDictionary<int, ISPaletteItem> items = new SortedDictionary<int, ISPaletteItem>();

			// A null assembly empties the existing collection in place instead of replacing it; if
			// none exists yet, PaletteItems stays null.
			if (assembly == null)
			{
				if (PaletteItems != null)
				{
					PaletteItems.Clear();
				}
				return;
			}

			foreach (System.Type type in assembly.GetTypes())
			{
				if (typeof(IISCanvasControl).IsAssignableFrom(type))
				{
					// A type lacking any one of the three attributes is left out of the palette.
					ImageSourceAttribute imageSourceAttribute = type.GetCustomAttributes(typeof(ImageSourceAttribute), true).FirstOrDefault() as ImageSourceAttribute;
					if (imageSourceAttribute != null)
					{
						ToolTipAttribute tooltipAttribute = type.GetCustomAttributes(typeof(ToolTipAttribute), true).FirstOrDefault() as ToolTipAttribute;
						if (tooltipAttribute != null)
						{
							OrderAttribute orderAttribute = type.GetCustomAttributes(typeof(OrderAttribute), true).FirstOrDefault() as OrderAttribute;
							if (orderAttribute != null)
							{
								// On a duplicate Order, the first type found keeps the slot and
								// later ones are not added.
								if (items.ContainsKey(orderAttribute.Order))
								    DebugOnly.Break();
							    else
							    {
							        ISPaletteItem item = new ISPaletteItem()
							        {
							            ToolTip = tooltipAttribute.ToolTip,
							            ClassName = type.Name,
							            Type = type,
							            ImageSource = imageSourceAttribute.ImageSource
							        };
							        items.Add(orderAttribute.Order, item);
							    }
							}
						}
					}
				}
			}

			// A new collection is built on each call, so the earlier PaletteItems instance is
			// replaced, not refilled.
			ISPaletteItems palette = new ISPaletteItems();
			foreach (var item in items)
			{
				palette.Add(item.Value);
			}
			PaletteItems = palette;

		}

        private void HighlightShape(string name)
		{
			if (PaletteItems == null)
				return;

			foreach (ISPaletteItem item in PaletteItems)
			{
				// All entries are cleared first, so at most one entry stays highlighted after this
				// method.
				item.Highlight = false;
			}

			// FirstOrDefault highlights only the first entry with that class name; an unknown name
			// leaves everything unhighlighted.
			ISPaletteItem chosenItem = PaletteItems.Where(c => c.ClassName == name).FirstOrDefault();
			if (chosenItem != null)
			{
				chosenItem.Highlight = true;
			}
		}

		#endregion

		#region Event(s)

		/// <summary>
		/// creates palette from the given assembly
		/// </summary>
		public void Initialise(System.Reflection.Assembly assembly)
		{
			InitialisePallete(assembly);
			// The ItemsSource is reassigned because InitialisePallete may have swapped in a new
			// collection.
			this.ItemsSource = PaletteItems;
		}

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (CanStartDragOperation == false)
                return;

            // The item's container is the drag source, and the palette item itself is the data;
            // either a copy or a move is allowed.
            DragDrop.DoDragDrop(ItemContainerGenerator.ContainerFromItem(SelectedItem), SelectedItem, DragDropEffects.Copy | DragDropEffects.Move);
        }

        private void ISPalette_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ISPaletteItem selectedPaletteItem = SelectedItem as ISPaletteItem;

            // Deselection gives null and changes no highlight.
            if (selectedPaletteItem == null)
            {
                return;
            }

            HighlightShape(selectedPaletteItem.ClassName);
        }
        #endregion
    }
}
