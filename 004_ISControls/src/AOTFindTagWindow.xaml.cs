/*
 * Lets the user pick a project tag and finds every canvas shape whose stored XML data refers to
 * that tag's ID, showing the hits as a tree. The project-taking constructor fills the tag combo
 * box and loads the project XML. The find button walks each canvas tab of the tab control, parses
 * each shape's data XML and hands it to the recursive GetTagFromCanvases, which builds nested tree
 * items. Double-clicking a result passes the canvas and data item IDs back to the tab control so
 * it can navigate there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IS.Core;
using IS.Helper;

namespace IS.Controls
{
    public partial class AOTFindTagWindow : Window
    {
        // Shape tag properties
        private Project p = null;
        private XmlDocument xml = null;
        /// <summary>
        /// Declared dynamic, so CanvasTabs, _Canvas and GoToScreenControl are bound only at run
        /// time, and a missing member throws when it is used.
        /// </summary>
        private dynamic Tab = null;

        public AOTFindTagWindow()
        {
            InitializeComponent();
            // Only this constructor sets the help ID; the project constructor below does not.
            this.SetValue(AOTHelpProvider.HelpIdProperty, "45");
        }

        public AOTFindTagWindow(Project project, ISTabControl pTab)
        {
            try
            {
                Topmost = true;
                this.InitializeComponent();
                Mouse.OverrideCursor = Cursors.AppStarting;
                Tab = pTab;
                p = project;

                // With no project the combo box gets no items, so the find button returns before
                // searching; the finally block still clears the busy cursor.
                if (p == null)
                {
                    Mouse.OverrideCursor = null;
                    Logs.CurrentLog.AddNew("FindTag: Cannot get the project.", LogType.Warning);
                    return;
                }

                cbTags.ItemsSource = p.Tags;
                string xmlFilePath = System.IO.Path.Combine(p.TempFolderPath, "project.xml");
                xml = new XmlDocument();
                xml.Load(xmlFilePath);
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void btFind_Click(object sender, RoutedEventArgs e)
        {
            // The tree is cleared before the selection check, so old results disappear even when
            // no tag is chosen.
            tv1.Items.Clear();
            if (cbTags.SelectedItem == null)
            {
                return;
            }
            try
            {
                var tagID = ((Tag)cbTags.SelectedItem).ID;
                string strTagID = tagID.ToString();
                Mouse.OverrideCursor = Cursors.AppStarting;

                // Returning here still passes through finally, so the cursor is reset.
                var canvasTabs = Tab.CanvasTabs;
                if (canvasTabs == null)
                {
                    return;
                }

                foreach (var tab in canvasTabs)
                {
                    // Matches are gathered per tab so each tab becomes one top-level tree node,
                    // and tabs without matches are left out.
                    List<System.Windows.Controls.TreeViewItem> allResults = new List<System.Windows.Controls.TreeViewItem>();

                    if (tab == null || tab._Canvas == null || tab._Canvas.Children == null)
                    {
                        continue;
                    }

                    foreach (var child in tab._Canvas.Children)
                    {
                        // A child counts only if it is both a shape (for its name) and a data item
                        // (for its XML and ID).
                        if (child is IISCanvasShape shape && child is IISCanvasDataItem dataitem)
                        {
                            if (dataitem.DataItem != null)
                            {
                                string xmlString = dataitem.DataItem.Data;
                                if (!string.IsNullOrEmpty(xmlString))
                                {
                                    StringReader stringReader = new StringReader(xmlString);
                                    XmlDocument document = new XmlDocument();
                                    document.Load(stringReader);
                                    // ChildNodes of the document holds the top-level nodes, such
                                    // as an XML declaration and the root element, so the search
                                    // starts above the root.
                                    XmlNodeList xnList = document.ChildNodes;
                                    if (xnList != null)
                                    {
                                        allResults.AddRange(GetTagFromCanvases(
                                            xnList,
                                            strTagID,
                                            shape.ShapeName,
                                            dataitem.DataItem.ID,
                                            tab.ID));
                                    }
                                }
                            }
                        }
                    }

                    if (allResults.Count > 0)
                    {
                        System.Windows.Controls.TreeViewItem tvi = new System.Windows.Controls.TreeViewItem();
                        tvi.Header = tab.Header;
                        tvi.ItemsSource = allResults;
                        tvi.Tag = tab.ID;
                        tv1.Items.Add(tvi);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse or binding error stops the whole search; nodes already added for
                // earlier tabs stay in the tree.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Searches depth-first. For each node, matches in its children are wrapped in one group
        /// item headed by the node name, plus its Header attribute if it has one. Each of the
        /// node's own attributes whose value equals tagID then adds a leaf. The comparison is an
        /// exact string match, so with tag ID 42 an element &lt;Button Value="42"/&gt; in shape
        /// Btn1 yields a leaf headed "Button" padded to 14 characters, then "(Btn1 - Value)". Text
        /// nodes have no attributes, so their content is never matched.
        /// </summary>
        private List<TreeViewItem> GetTagFromCanvases(XmlNodeList xnList, string tagID, string shapeName, Guid dataItemID, Guid canvasID)
        {
            List<System.Windows.Controls.TreeViewItem> allResults = new List<TreeViewItem>();

            foreach (XmlNode xn in xnList)
            {
                if (xn.ChildNodes != null && xn.ChildNodes.Count > 0)
                {
                    List<System.Windows.Controls.TreeViewItem> innerResults = GetTagFromCanvases(
                        xn.ChildNodes,
                        tagID,
                        shapeName,
                        dataItemID,
                        canvasID);
                    if (innerResults.Count > 0)
                    {
                        System.Windows.Controls.TreeViewItem tvi = new System.Windows.Controls.TreeViewItem();
                        string header = xn.Name;
                        if (xn.Attributes != null && xn.Attributes.Count > 0)
                        {
                            XmlNode headerAttribute = xn.Attributes.GetNamedItem("Header");
                            if (headerAttribute != null)
                            {
                                header = $"{xn.Name} ({headerAttribute.Value})";
                            }
                        }

                        tvi.Header = header;
                        tvi.ItemsSource = innerResults;
                        // Group items carry the canvas ID, while leaves carry the data item ID.
                        tvi.Tag = canvasID;
                        allResults.Add(tvi);
                    }
                }

                if (xn.Attributes != null && xn.Attributes.Count != 0)
                {
                    foreach (XmlAttribute attr in xn.Attributes)
                    {
                        if (attr.Value == tagID)
                        {
                            string head = $"{xn.Name,-14} ({shapeName} - {attr.Name})";
                            allResults.Add(new TreeViewItem()
                            {
                                Header = head,
                                ToolTip = "Control type (Shape name : property)",
                                Tag = dataItemID
                            });
                        }
                    }
                }
            }
            return allResults;
        }

        private void itemDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            Guid canvasID;
            // The selected item's Tag supplies the data item ID: a leaf gives the data item's
            // Guid, and a group node gives its canvas ID.
            TreeViewItem p = (TreeViewItem)tv1.SelectedItem;
            string strCanvasID = ((System.Windows.Controls.TreeViewItem)sender).Tag.ToString();
            string strDataItemId = string.Empty;
            if (p != null)
            {
                strDataItemId = (p.Tag != null) ? p.Tag.ToString() : string.Empty;
            }

            // The sender's Tag is expected to hold the canvas Guid. If it does not parse, nothing
            // happens.
            if (Guid.TryParse(strCanvasID, out canvasID))
            {
                Tab.GoToScreenControl(canvasID, strDataItemId);
            }
        }
    }
}
