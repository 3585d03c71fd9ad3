// Stand-in for the host shell's main window: the ribbon the add-ins fill, a button per plug-in command and
// menu entry, the screens asked for through ShowScreenEvent in tabs, and a status line.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using AspenTech.Visualisation.CommonShell;
using Infragistics.Windows.Ribbon;
using IS.Core;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace IS.Start
{
    public class MainWindow : Window, IShellMainWindow, IPluginHost
    {
        private readonly IUnityContainer _Container;
        private readonly ScreenFactoryCatalog _Catalog;
        private readonly CommonShellWindow _Shell = new CommonShellWindow();
        private readonly XamRibbon _Ribbon = new XamRibbon();
        private readonly WrapPanel _Commands = new WrapPanel();
        private readonly TabControl _Tabs = new TabControl();
        private readonly TabControl _SideTabs = new TabControl { Visibility = Visibility.Collapsed };
        private readonly TextBlock _Status = new TextBlock();
        private readonly List<IPlugin> _PlugIns = new List<IPlugin>();
        private AOTBasicScreen _ActiveScreen;

        public MainWindow(IUnityContainer container, ScreenFactoryCatalog catalog)
        {
            _Container = container;
            _Catalog = catalog;
            Title = AOTResource.PROGRAM_NAME;
            Width = 1280;
            Height = 800;
            DataContext = _Shell;

            var closeTab = new Button { Content = "Close tab" };
            closeTab.Click += (s, e) => CloseTab(_Tabs.SelectedItem as TabItem);
            _Commands.Children.Add(closeTab);
            var closeSideTab = new Button { Content = "Close side tab" };
            closeSideTab.Click += (s, e) => CloseTab(_SideTabs.SelectedItem as TabItem);
            _Commands.Children.Add(closeSideTab);

            var dock = new DockPanel();
            DockPanel.SetDock(_Ribbon, Dock.Top);
            DockPanel.SetDock(_Commands, Dock.Top);
            DockPanel.SetDock(_Status, Dock.Bottom);
            DockPanel.SetDock(_SideTabs, Dock.Right);
            dock.Children.Add(_Ribbon);
            dock.Children.Add(_Commands);
            dock.Children.Add(_Status);
            dock.Children.Add(_SideTabs);
            dock.Children.Add(_Tabs);
            Content = dock;

            _Tabs.SelectionChanged += (s, e) =>
            {
                if (e.OriginalSource == _Tabs)
                {
                    OnActiveScreenChanged();
                }
            };
            var events = container.Resolve<IEventAggregator>();
            events.GetEvent<ShowScreenEvent>().Subscribe(OnShowScreen);
            events.GetEvent<AOTCloseScreensEvent>().Subscribe(OnCloseScreens);
            events.GetEvent<AOTUpdateStatusTextEvent>().Subscribe(args => Dispatcher.BeginInvoke(new System.Action(() => _Status.Text = args.Text)));
            // The parts' own status (UpdateStatus) is what the host's status bar shows too.
            var status = IS.Helper.Logs.CurrentLog.ApplicationStatus;
            status.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "StatusText")
                {
                    Dispatcher.BeginInvoke(new System.Action(() => _Status.Text = status.StatusText));
                }
            };
        }

        /// <summary>
        /// Lets each ribbon add-in add its tabs, then starts each plug-in and gives it a button for its
        /// command and one for each of its menu entries.
        /// </summary>
        public void LoadPlugIns()
        {
            foreach (var addIn in _Container.ResolveAll<IShellRibbonAddIn>())
            {
                addIn.AddContentToRibbon(this, _Ribbon);
            }
            ShowContextualTabs();

            foreach (var plugIn in _Container.ResolveAll<IPlugin>().OrderBy(p => p.GroupOrder).ThenBy(p => p.Order))
            {
                plugIn.Host = this;
                plugIn.Initialize();
                plugIn.ApplySecurity();
                _PlugIns.Add(plugIn);
                _Commands.Children.Add(new Button { Content = plugIn.Name, Command = plugIn.Command });
                if (plugIn.Configuration != null)
                {
                    var configuration = plugIn.Configuration;
                    var settings = new Button { Content = configuration.Header };
                    settings.Click += (s, e) => ShowConfiguration(configuration);
                    _Commands.Children.Add(settings);
                }
                if (plugIn.MenuItems == null)
                {
                    continue;
                }
                foreach (var menu in plugIn.MenuItems.GetMenus())
                {
                    var button = new Button { Content = Text(menu.HeaderID), ToolTip = Text(menu.ToolTipID), Command = menu.Command };
                    if (menu.Click != null)
                    {
                        button.Click += menu.Click;
                    }
                    _Commands.Children.Add(button);
                }
            }
        }

        /// <summary>
        /// The host's options dialog for one plug-in's settings page; OK saves them.
        /// </summary>
        private void ShowConfiguration(IConfiguration configuration)
        {
            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, HorizontalAlignment = HorizontalAlignment.Right };
            var panel = new DockPanel();
            DockPanel.SetDock(ok, Dock.Bottom);
            panel.Children.Add(ok);
            var viewer = new ScrollViewer { Content = configuration };
            panel.Children.Add(viewer);
            var dialog = new Window { Title = configuration.Header, Owner = this, Width = 600, Height = 500, Content = panel };
            ok.Click += (s, e) => dialog.DialogResult = true;
            if (dialog.ShowDialog() == true)
            {
                configuration.Save();
            }
            viewer.Content = null;
        }

        public void Feedback(string Feedback, IPlugin Plugin)
        {
            _Status.Text = Feedback;
        }

        private static string Text(string key)
        {
            var property = key == null ? null : typeof(AOTResource).GetProperty(key);
            return property != null ? property.GetValue(null, null) as string : key;
        }

        /// <summary>
        /// Shows the screen the factory under ScreenFactoryKey makes, in a new tab (right-hand panes on
        /// the side) named PaneName; ReuseTabAndContent selects an open tab of that name instead.
        /// </summary>
        private void OnShowScreen(ShowScreenEventArgs args)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new System.Action(() => OnShowScreen(args)));
                return;
            }
            var open = FindTab(args.PaneName);
            if (open != null && args.ReuseExisting == ShowScreenReuseOptions.ReuseTabAndContent)
            {
                open.IsSelected = true;
                return;
            }
            var screen = _Catalog.CreateScreen(args.ScreenFactoryKey);
            if (screen == null)
            {
                _Status.Text = "No screen is registered under " + args.ScreenFactoryKey + ".";
                return;
            }
            var tab = new TabItem { Content = screen, Tag = args.PaneName };
            tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("Header") { Source = screen });
            bool side = args.InitialLocation == ScreenLocation.Left || args.InitialLocation == ScreenLocation.Right || args.InitialLocation == ScreenLocation.RightTop;
            var tabs = side ? _SideTabs : _Tabs;
            if (side)
            {
                _SideTabs.Visibility = Visibility.Visible;
                _SideTabs.Width = args.InitialSize.Width > 0 ? args.InitialSize.Width : 500;
            }
            int index = args.InitialLocation == ScreenLocation.BeforeActiveScreen && tabs.SelectedIndex >= 0 ? tabs.SelectedIndex : tabs.Items.Count;
            tabs.Items.Insert(index, tab);
            var basic = screen as AOTBasicScreen;
            if (basic != null)
            {
                basic.InitializeScreen(_Container, args.ScreenSubject, new ScreenState());
            }
            // Selected once initialized, so the ribbon binds to the screen's finished content.
            tab.IsSelected = true;
        }

        private void OnCloseScreens(AOTCloseScreensEventArgs args)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new System.Action(() => OnCloseScreens(args)));
                return;
            }
            foreach (var tab in AllTabs().Where(t => args.PaneNames.Contains(t.Tag as string)).ToList())
            {
                CloseTab(tab);
            }
        }

        private TabItem FindTab(string paneName)
        {
            if (string.IsNullOrEmpty(paneName))
            {
                return null;
            }
            return AllTabs().FirstOrDefault(t => string.Equals(t.Tag as string, paneName));
        }

        private IEnumerable<TabItem> AllTabs()
        {
            return _Tabs.Items.Cast<TabItem>().Concat(_SideTabs.Items.Cast<TabItem>());
        }

        /// <summary>
        /// Removes the tab unless its screen's Closing handlers cancel; a tab already removed (a
        /// master editor closes its children) is left alone.
        /// </summary>
        private bool CloseTab(TabItem tab)
        {
            if (tab == null || tab.Parent == null)
            {
                return true;
            }
            var screen = tab.Content as AOTBasicScreen;
            if (screen != null && !screen.Close())
            {
                return false;
            }
            var tabs = (TabControl)tab.Parent;
            tabs.Items.Remove(tab);
            if (tabs == _SideTabs && _SideTabs.Items.Count == 0)
            {
                _SideTabs.Visibility = Visibility.Collapsed;
            }
            return true;
        }

        private void OnActiveScreenChanged()
        {
            if (_ActiveScreen != null)
            {
                _ActiveScreen.RequiredContextualTabs.CollectionChanged -= RequiredContextualTabs_CollectionChanged;
            }
            var tab = _Tabs.SelectedItem as TabItem;
            _Shell.ActiveScreen = tab != null ? tab.Content : null;
            _ActiveScreen = _Shell.ActiveScreen as AOTBasicScreen;
            if (_ActiveScreen != null)
            {
                _ActiveScreen.RequiredContextualTabs.CollectionChanged += RequiredContextualTabs_CollectionChanged;
            }
            ShowContextualTabs();
        }

        private void RequiredContextualTabs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ShowContextualTabs();
        }

        /// <summary>
        /// Shows only the contextual tab groups whose Key the active screen requires.
        /// </summary>
        private void ShowContextualTabs()
        {
            RibbonTabItem first = null;
            foreach (var group in _Ribbon.ContextualTabGroups)
            {
                bool required = _ActiveScreen != null && group.Key != null && _ActiveScreen.RequiredContextualTabs.Contains(group.Key);
                foreach (var ribbonTab in group.Tabs)
                {
                    ribbonTab.Visibility = required ? Visibility.Visible : Visibility.Collapsed;
                    if (required && first == null)
                    {
                        first = ribbonTab;
                    }
                }
            }
            if (first != null)
            {
                first.IsSelected = true;
            }
            else
            {
                _Ribbon.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Closes every screen first; a screen that cancels keeps the window open.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            foreach (var tab in AllTabs().ToList())
            {
                if (!CloseTab(tab))
                {
                    e.Cancel = true;
                    return;
                }
            }
            foreach (var plugIn in _PlugIns)
            {
                plugIn.Dispose();
            }
            base.OnClosing(e);
        }
    }
}
