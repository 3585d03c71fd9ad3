using System.Windows;
using System.Windows.Media;

namespace IS.Helper
{
    public static class VisualTree
    {
        /// <summary>
        /// The nearest ancestor of the given type, through the visual tree and, where an element
        /// has no visual parent, the logical tree; null when there is none.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject current = child;
            while (current != null)
            {
                DependencyObject parent = (current is Visual || current is System.Windows.Media.Media3D.Visual3D) ? VisualTreeHelper.GetParent(current) : null;
                if (parent == null)
                {
                    parent = LogicalTreeHelper.GetParent(current);
                }
                T found = parent as T;
                if (found != null)
                {
                    return found;
                }
                current = parent;
            }
            return null;
        }
    }
}
