/*
 * Walks a WPF logical tree and, for each element, swaps locally set strings on six properties for
 * their LanguageDictionary text. Translate recurses through every logical child, and the generic
 * overload handles one type and property pair.
 */
using System.Windows;
using System.Windows.Controls;

namespace IS.Helper.Localisation
{
    public static class LanguageDescriptor
    {
        /// <summary>
        /// Replaces each resource key shown as a title, header, content, text or tooltip in the
        /// logical tree under root by its text.
        /// </summary>
        public static void Translate(object root)
        {
            // Logical children may be plain objects such as strings; anything that is not a
            // DependencyObject ends that branch.
            var element = root as DependencyObject;
            if (element == null)
            {
                return;
            }
            Translate<Window>(element, Window.TitleProperty);
            Translate<HeaderedContentControl>(element, HeaderedContentControl.HeaderProperty);
            Translate<HeaderedItemsControl>(element, HeaderedItemsControl.HeaderProperty);
            Translate<ContentControl>(element, ContentControl.ContentProperty);
            Translate<TextBlock>(element, TextBlock.TextProperty);
            Translate<FrameworkElement>(element, FrameworkElement.ToolTipProperty);
            foreach (var child in LogicalTreeHelper.GetChildren(element))
            {
                Translate(child);
            }
        }

        private static void Translate<T>(DependencyObject element, DependencyProperty property)
        {
            if (!(element is T))
            {
                return;
            }
            // Only locally set values count. An unset property reads back as a non-string, so key
            // is null and comes back unchanged, and nothing is written.
            var key = element.ReadLocalValue(property) as string;
            var text = LanguageDictionary.Translate(key);
            if (text != key)
            {
                element.SetValue(property, text);
            }
        }
    }
}
