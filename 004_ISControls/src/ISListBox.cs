/*
 * ListBox with a PanelOrientation dependency property, default Vertical, that templates or
 * bindings can use to lay out the items panel; this class never applies it.
 */
using System.Windows.Controls;
using System.Windows;

namespace IS.Controls
{
    public class ISListBox : ListBox
    {
        public static readonly DependencyProperty PanelOrientationProperty = DependencyProperty.Register("PanelOrientation", typeof(Orientation), typeof(ISListBox), new UIPropertyMetadata(Orientation.Vertical));

        public Orientation PanelOrientation
        {
            get { return (Orientation)GetValue(PanelOrientationProperty); }
            set { SetValue(PanelOrientationProperty, value); }
        }
    }
}
