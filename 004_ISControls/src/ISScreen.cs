/*
 * A FrameworkElement that names a screen. ScreenName is a dependency property and ID is a plain
 * Guid that the second constructor sets. ToString returns ScreenName, so the name is what appears
 * wherever the screen is shown as text.
 */
using System;
using System.Windows;

namespace IS.Controls
{
    public class ISScreen : FrameworkElement
    {
        public ISScreen()
        {
        }

        public ISScreen(Guid id)
        {
            this.ID = id;
        }

        // Using a DependencyProperty as the backing store for ScreenName.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ScreenNameProperty =
            DependencyProperty.Register("ScreenName", typeof(string), typeof(ISScreen), new UIPropertyMetadata(null));

        public string ScreenName
        {
            get { return (string)GetValue(ScreenNameProperty); }
            set { SetValue(ScreenNameProperty, value); }
        }

        public Guid ID { get; set; }

        /// <summary>
        /// Returns null while ScreenName is unset.
        /// </summary>
        public override string ToString()
        {
            return ScreenName;
        }
    }
}
