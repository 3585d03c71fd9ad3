// Stand-in for the vendor ribbon (Infragistics.Windows.Ribbon): a tab control whose contextual tab groups add their tabs.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Infragistics.Windows.Ribbon
{
    public class XamRibbon : TabControl
    {
        public XamRibbon()
        {
            ContextualTabGroups.CollectionChanged += ContextualTabGroups_CollectionChanged;
        }

        public ObservableCollection<ContextualTabGroup> ContextualTabGroups { get; } = new ObservableCollection<ContextualTabGroup>();

        /// <summary>
        /// Tabs are copied into Items only at the moment their group is added. In this stub, tabs
        /// added to a group afterwards never appear, unlike in the Infragistics ribbon.
        /// </summary>
        private void ContextualTabGroups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (ContextualTabGroup group in e.NewItems)
            {
                foreach (var tab in group.Tabs)
                {
                    Items.Add(tab);
                }
            }
        }
    }

    [ContentProperty("Tabs")]
    public class ContextualTabGroup : FrameworkContentElement
    {
        public string Key { get; set; }

        public ObservableCollection<RibbonTabItem> Tabs { get; } = new ObservableCollection<RibbonTabItem>();
    }

    [ContentProperty("RibbonGroups")]
    public class RibbonTabItem : TabItem
    {
        public RibbonTabItem()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            Content = new ItemsControl { ItemsSource = RibbonGroups, ItemsPanel = new ItemsPanelTemplate(panel) };
        }

        public ObservableCollection<RibbonGroup> RibbonGroups { get; } = new ObservableCollection<RibbonGroup>();
    }

    public class RibbonGroup : ItemsControl
    {
        public RibbonGroup()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }

    public class ToggleButtonTool : ToggleButton
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(ToggleButtonTool));
        public static readonly DependencyProperty LargeImageProperty = DependencyProperty.Register("LargeImage", typeof(ImageSource), typeof(ToggleButtonTool));

        public ToggleButtonTool()
        {
            var image = new Image { Width = 32, Height = 32 };
            image.SetBinding(Image.SourceProperty, new Binding("LargeImage") { Source = this });
            var text = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
            text.SetBinding(TextBlock.TextProperty, new Binding("Caption") { Source = this });
            var panel = new StackPanel();
            panel.Children.Add(image);
            panel.Children.Add(text);
            Content = panel;
        }

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public ImageSource LargeImage
        {
            get { return (ImageSource)GetValue(LargeImageProperty); }
            set { SetValue(LargeImageProperty, value); }
        }
    }
}
