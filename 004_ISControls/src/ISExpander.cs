/*
 * Expander with an added HideExpander dependency property, default false, that styles or bindings
 * can set; nothing in this class reads it.
 */
using System.Windows.Controls;
using System.Windows;

namespace IS.Controls
{
    public class ISExpander : Expander
    {
        public static readonly DependencyProperty HideExpanderProperty = DependencyProperty.Register("HideExpander", typeof(bool), typeof(ISExpander), new UIPropertyMetadata( false));

        public bool HideExpander
        {
            get { return (bool)GetValue(HideExpanderProperty); }
            set { SetValue(HideExpanderProperty, value); }
        }
    }
}
