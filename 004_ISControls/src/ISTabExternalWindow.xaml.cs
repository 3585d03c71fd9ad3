/*
 * A GlassWindow that keeps a reference to an ISTabControl and one of its ISTabItems, both passed
 * to the constructor, and exposes ContentControl as a bindable slot for content. Dispose breaks
 * these links and empties the window's resources.
 */
using System;
using System.Windows;

namespace IS.Controls
{
    /// <summary>
    /// Interaction logic for ISTabExternalWindow.xaml
    /// </summary>
    public partial class ISTabExternalWindow : GlassWindow, IDisposable
    {
        #region Constructor

        public ISTabExternalWindow(ISTabControl tabControl, ISTabItem tabItem)
        {
            // InitializeComponent runs before the references are stored, so the XAML-built
            // elements exist before TabControl and TabItem are set.
            this.InitializeComponent();

            this.TabControl = tabControl;
            this.TabItem = tabItem;
        }

        #endregion Constructor

        #region Properties

        public ISTabControl TabControl { get; set; }
        public ISTabItem TabItem { get; set; }

        #region ContentControl

        public static readonly DependencyProperty ContentControlProperty =
            DependencyProperty.Register("ContentControl",
                typeof(object), typeof(ISTabExternalWindow),
                new UIPropertyMetadata(null));
        public object ContentControl
        {
            get { return GetValue(ContentControlProperty); }
            set { SetValue(ContentControlProperty, value); }
        }

        #endregion

        #endregion Properties

        #region Methods

        /// <summary>
        /// Clears the merged dictionaries and then the window's own resources, and sets TabControl,
        /// TabItem and Content to null; ContentControl keeps its value and the window is not
        /// closed.
        /// </summary>
        public void Dispose()
        {
            this.Resources.MergedDictionaries.Clear();
            this.Resources.Clear();

            this.TabControl = null;
            this.TabItem = null;
            this.Content = null;
        }

        #endregion Methods
    }
}
