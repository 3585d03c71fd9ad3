/*
 * Modal dialog for editing table columns. After loading, it gives each text editor inside the
 * column list a Name so individual boxes can be told apart. Naming walks each generated list
 * item's visual tree with a recursive search for exact XamTextEditor instances. As with the other
 * editors, IsCancelled starts true and only OK clears it, and text is translated when the template
 * is applied.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using IS.Core;
using IS.Helper.Localisation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IS.Controls
{
    public partial class W_ISTableColumnsEditor : GlassWindow
    {
        public static readonly DependencyProperty IsCancelledProperty = DependencyProperty.Register("IsCancelled", typeof(bool), typeof(W_ISTableColumnsEditor), new UIPropertyMetadata(true));

        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(ISTableColumns), typeof(W_ISTableColumnsEditor), new UIPropertyMetadata(null));

        public W_ISTableColumnsEditor()
        {
            InitializeComponent();
            // Loaded is subscribed once in the constructor, so only the items present when the
            // window first loads get names.
            this.Loaded += W_ISTableColumnsEditor_Loaded;
        }

        public bool IsCancelled
        {
            get { return (bool)GetValue(IsCancelledProperty); }
            set { SetValue(IsCancelledProperty, value); }
        }

        public ISTableColumns Columns
        {
            get { return (ISTableColumns)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            LanguageDescriptor.Translate(this);
        }

        private void W_ISTableColumnsEditor_Loaded(object sender, RoutedEventArgs e)
        {
            //NOTE: needed to track individual textboxes of this control and label them. the only way was via the Name property
            #region Adding a unique Name to each XamTextEditor by adding the column index as a postfix

            if (this.lstColumnsEditor.Items.Count == 0) { return; }

            for (int i = 0; i < this.lstColumnsEditor.Items.Count; i++)
            {
                // ContainerFromIndex gives null for items whose container has not been generated,
                // and those items are skipped.
                ListBoxItem lbi = this.lstColumnsEditor.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (lbi != null)
                {
                    List<DependencyObject> vObjects = GetVisualElementsByType(lbi, typeof(XamTextEditor));
                    if (vObjects != null && vObjects.Count > 0)
                    {
                        // j counts editors within one list item in depth-first order, not columns,
                        // so the same names repeat in every item. For example, an item whose two
                        // editors have Tag "Name" and no Tag gets "Name0" and "txt1".
                        for (int j = 0; j <= vObjects.Count - 1; j++)
                        {
                            XamTextEditor txt = vObjects[j] as XamTextEditor;
                            if (txt.Tag != null && !string.IsNullOrEmpty(txt.Tag.ToString()))
                            {
                                txt.Name = string.Format("{0}{1}", txt.Tag.ToString(), j);
                            }
                            else
                            {
                                txt.Name = string.Format("txt{0}", j);
                            }
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Returns the descendants of baseVisualElement, not the element itself, whose runtime type
        /// equals type exactly, so subclasses are not matched. Order is depth-first, with each
        /// match placed before its own descendants; an element with no children gives an empty
        /// list.
        /// </summary>
        protected List<DependencyObject> GetVisualElementsByType(DependencyObject baseVisualElement, Type type)
        {
            DependencyObject visualElement = null;
            List<DependencyObject> listVisualElements = new List<DependencyObject>();

            for (int i = 0; i <= System.Windows.Media.VisualTreeHelper.GetChildrenCount(baseVisualElement) - 1; i++)
            {
                visualElement = System.Windows.Media.VisualTreeHelper.GetChild(baseVisualElement, i);
                // The Contains check keeps the list free of duplicates, at the cost of a linear
                // scan on every addition.
                if (visualElement != null && visualElement.GetType() == type && !listVisualElements.Contains(visualElement))
                {
                    listVisualElements.Add(visualElement);
                }

                List<DependencyObject> contentVisualElements = GetVisualElementsByType(visualElement, type);
                if (contentVisualElements != null && contentVisualElements.Count > 0)
                {
                    foreach (var item in contentVisualElements)
                    {
                        if (item != null && !listVisualElements.Contains(item))
                        {
                            listVisualElements.Add(item);
                        }
                    }
                }
            }

            return listVisualElements;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            IsCancelled = false;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
