/*
 * Tab item that can move its content into an ISTabExternalWindow and put itself back when that
 * window closes, and that removes and disposes itself from its close button. Pos records where the
 * tab sat, so reinsertion keeps its place. Every dependency property change is reported by name to
 * UpdateCanvasData. The Initialise overloads, OnNewWindow(window) and Dispose are hooks that do
 * nothing here. ISPluginControlTabItem overrides them to host an IPlugin as content, bind the
 * header to the plugin's TabTitle and dispose the plugin with the tab.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using IS.Core;
using IS.Helper;
using System.Collections.Generic;
using System.Linq;

namespace IS.Controls
{
    public class ISTabItem : TabItem, IDisposable
    {
        static ISTabItem()
        {
            // Makes the tab look up its default style under the ISTabItem type key rather than
            // TabItem's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ISTabItem), new FrameworkPropertyMetadata(typeof(ISTabItem)));
        }

        #region VisibleWindow

        public static readonly DependencyProperty VisibleWindowProperty =
           DependencyProperty.Register("VisibleWindow", typeof(bool), typeof(ISTabItem), new UIPropertyMetadata(true));

        public bool VisibleWindow
        {
            get { return (bool)GetValue(VisibleWindowProperty); }
            set { SetValue(VisibleWindowProperty, value); }
        } 
        #endregion VisibleWindow

        #region TabItemID

        /// <summary>
        /// Runs only for dependency property changes. TabItemID, Pos and WinVisible are plain
        /// properties, so their changes never reach UpdateCanvasData.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            UpdateCanvasData(e.Property.Name);
        }

        /// <summary>
        /// Index the tab had in its ISTabControl before it moved to an external window; used to
        /// reinsert it there.
        /// </summary>
        public int Pos { get; set; }
        public bool WinVisible { get; set; }

        public ISTabItem()
        {
            // A fresh ID for each tab; ISTabControl matches combo entries to tabs by it.
            TabItemID = Guid.NewGuid();
            WinVisible = true;
        }

        public Guid TabItemID { get; set; }
        #endregion TabItemID

        #region IsReadOnly

        public static readonly DependencyProperty IsReadOnlyProperty =
          DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(ISTabItem), new UIPropertyMetadata(false));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        #endregion IsReadOnly

        #region IsCloseButtonVisible

        public static readonly DependencyProperty IsCloseButtonVisibleProperty =
            DependencyProperty.Register("IsCloseButtonVisible", typeof(bool), typeof(ISTabItem), new UIPropertyMetadata(true));

        public bool IsCloseButtonVisible
        {
            get { return (bool)GetValue(IsCloseButtonVisibleProperty); }
            set { SetValue(IsCloseButtonVisibleProperty, value); }
        }

        public Button CloseButton
        {
            get
            {
                // Looked up in the applied template on each access. It is null before the template
                // is applied or if the template has no part with this name.
                return (Button)GetTemplateChild("closeButton");
            }
        }
        #endregion IsCloseButtonVisible

        #region IsOpenNewWindowButtonVisible

        public static readonly DependencyProperty IsOpenNewWindowButtonVisibleProperty =
            DependencyProperty.Register("IsOpenNewWindowButtonVisible", typeof(bool), typeof(ISTabItem), new UIPropertyMetadata(true));

        public bool IsOpenNewWindowButtonVisible
        {
            get { return (bool)GetValue(IsOpenNewWindowButtonVisibleProperty); }
            set { SetValue(IsOpenNewWindowButtonVisibleProperty, value); }
        }

        public Button OpenNewWindowButton
        {
            get
            {
                return (Button)GetTemplateChild("newWindowButton");
            }
        }
        #endregion IsOpenNewWindowButtonVisible

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // In the designer, no click handlers are attached.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            if (CloseButton != null)
            {
                CloseButton.Click += new RoutedEventHandler(CloseButton_Click);
            }
            if (OpenNewWindowButton != null)
            {
                OpenNewWindowButton.Click += new RoutedEventHandler(OpenNewWindowButton_Click);
            }
        }

        /// <summary>
        /// The base versions return null; ISPluginControlTabItem overrides the Type and IPlugin
        /// forms.
        /// </summary>
        public virtual IPlugin Initialise()
        {
            return null;
        }

        public virtual IPlugin Initialise(Type type)
        {
            return null;
        }

        public virtual IPlugin Initialise(IPlugin plugin)
        {
            return null;
        }

        #region New Window

        public void OnNewWindow()
        {
            // save the tab content
            object tabContent = Content;
            // The content is detached from the tab before the window takes it, because an element
            // can have only one logical parent.
            Content = null;
            ISTabExternalWindow win = new ISTabExternalWindow(Parent as ISTabControl, this);
            win.Title = GetNewWindowTitle();
            win.ContentControl = tabContent;
            win.Closed += new EventHandler(ISTabExternalWindow_Closed);

            // Copies the nearest enclosing UserControl's merged dictionaries, so resources used by
            // the moved content still resolve in the new window.
            UserControl ctrl = VisualTree.FindParent<UserControl>(this);
            if (ctrl != null)
            {
                win.Resources.MergedDictionaries.Clear();
                foreach (ResourceDictionary r in ctrl.Resources.MergedDictionaries)
                {
                    win.Resources.MergedDictionaries.Add(r);
                }
            }

            (Parent as ISTabControl)._windows.Add(win);

            // get the position in the tab
            Pos = (Parent as ISTabControl).Items.IndexOf(this);
            // remove ourselves so we don't get removed when we've added ourselves to the window in new window
            (Parent as ISTabControl).Items.Remove(this);

            // The subclass hook runs after the tab has left the control but before the window is
            // shown.
            OnNewWindow(win);

            win.Show();
        }

        #region containee changes plus external window behaviour

        protected virtual void OnNewWindow(ISTabExternalWindow window)
        {
        }

        private void OnNewExternalWindowClosed(ISTabExternalWindow window)
        {
            // save the window content
            object winContent = window.ContentControl;
            window.ContentControl = null;
            // save the tab control
            ISTabControl tab = window.TabControl;
            // save the window tabitem
            ISTabItem tabitem = window.TabItem;
            // set content back to item
            tabitem.Content = winContent;

            // Pos can exceed Items.Count if tabs were removed in the meantime; it is then clamped
            // to the end. For example, Pos 5 with 3 tabs left inserts at index 3.
            if (tabitem.Pos > tab.Items.Count)
            {
                tabitem.Pos = tab.Items.Count;
                tab.Items.Insert(tabitem.Pos, tabitem);
            }
            else
            {
                tab.Items.Insert(tabitem.Pos, tabitem);
            }

            // set selected if item is visible
            if (tabitem.Visibility != Visibility.Hidden)
            {
                tab.SelectedItem = tabitem;
            }

            // The window is disposed and dropped from _windows only after the tab is back in
            // Items, so Parent is the ISTabControl again when it is read.
            window.Dispose();

            (Parent as ISTabControl)._windows.Remove(window);
        }
        #endregion containee changes plus external window behaviour

        #endregion New Window

        #region OnClosedWindow

        /// <summary>
        /// Removes this tab from its control and disposes it. Any exception, for example when
        /// Parent is not an ISTabControl, is discarded, and if removal throws, Dispose does not
        /// run.
        /// </summary>
        public virtual void OnClosedWindow()
        {
            try
            {
                (Parent as ISTabControl).Items.Remove(this);
                Dispose();
            }
            catch
            {
            }
        }
        #endregion OnClosedWindow

        #region GetNewWindowTitle

        /// <summary>
        /// Subclasses override this to title the external window; the base returns a fixed title.
        /// </summary>
        public virtual string GetNewWindowTitle()
        {
            return "Aspen Operator Training";
        }
        #endregion GetNewWindowTitle

        #region UpdateCanvasData

        /// <summary>
        /// Receives the name of each changed dependency property; does nothing here.
        /// </summary>
        public virtual void UpdateCanvasData(string propname)
        {
        }
        #endregion UpdateCanvasData

        #region Event routers
        void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            OnClosedWindow();
        }

        void OpenNewWindowButton_Click(object sender, RoutedEventArgs e)
        {
            OnNewWindow();
        }

        /// <summary>
        /// sender is the window whose Closed event this tab subscribed to in OnNewWindow.
        /// </summary>
        void ISTabExternalWindow_Closed(object sender, EventArgs e)
        {
            OnNewExternalWindowClosed(sender as ISTabExternalWindow);
        }
        #endregion Event routers

        #region IDisposable Members

        public virtual void Dispose()
        { }
        #endregion IDisposable Members
    }

    public class ISPluginControlTabItem : ISTabItem
    {
        public ISPluginControlTabItem()
            : base()
        { }

        /// <summary>
        /// Returns Guid.Empty when no plugin is set.
        /// </summary>
        public Guid PluginID
        {
            get
            {
                if (Plugin == null)
                    return Guid.Empty;
                return Plugin.ID;
            }
        }

        public IPlugin Plugin { get; set; }

        public override IPlugin Initialise(Type type)
        {
            // type must implement IPlugin and have a public parameterless constructor; otherwise
            // this throws.
            IPlugin p = (IPlugin)Activator.CreateInstance(type);
            Initialise(p);
            return p;
        }

        public override IPlugin Initialise(IPlugin plugin)
        {
            Plugin = plugin;
            Content = plugin;
            Background = plugin.TabBrush;

            // A one-way binding keeps the header following the plugin's TabTitle whenever it
            // changes.
            Binding bnd = new Binding();
            bnd.Path = new PropertyPath("TabTitle");
            bnd.Source = plugin;
            bnd.Mode = BindingMode.OneWay;
            SetBinding(HeaderProperty, bnd); ;
            return plugin;
        }

        public override void Dispose()
        {
            // Disposes whatever IPlugin is the current content. While the content sits in an
            // external window, Content is null and nothing is disposed.
            IPlugin plugin = Content as IPlugin;
            if (plugin == null)
                return;
            plugin.Dispose();
        }
    }
}
