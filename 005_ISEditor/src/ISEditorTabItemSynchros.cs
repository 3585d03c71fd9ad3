/*
 * Shows a project's synchro list in a fixed editor tab, with a toolbar to add, delete, edit and
 * mark one entry as master. Adding copies the chosen file into
 * Project.TempFolderCommunicationsPath and records only its file name, so later lookups rebuild
 * the full path from that folder. Delete, Edit and Make Master act on the selected items by
 * setting flags on SynchroEditor entries. An Edit flag that comes back through the collection's
 * PropertyChanged leads to the file being located and an edit screen being requested through the
 * event aggregator. Any change to the collection or its properties marks the view model in
 * DataContext dirty.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Core;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Practices.Composite.Events;
using Unity;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.IO;

namespace IS.Editor
{
    public class ISEditorTabItemSynchros : ISEditorTabItemBase
    {
        [Dependency]
        public IUnityContainer UnityContainer { get; set; }

        /// <summary>
        /// Unity injects this after the constructor returns, so it is null while Init runs; it is
        /// read only when an edit request reaches Synchros_PropertyChanged.
        /// </summary>
        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        
        /// <summary>
        /// Bound to Project.Synchros. Its SelectedItems is what the Edit, Delete and Make Master
        /// handlers act on, and those handlers do nothing while it is still null.
        /// </summary>
        public ListBox SynchrosListBox { get; private set; }

        public ISEditorTabItemSynchros(Project project)
            : base(project)
        {
            // Init reads Project.Synchros to bind and subscribe, so Project must already be
            // non-null here or construction throws.
            Init();

            // set default window help id in here
            SetValue(AOTHelpProvider.HelpIdProperty, "10");
        }

        /// <summary>
        /// Builds the whole visual tree in code, then subscribes to Project.Synchros, and assigns
        /// Content only at the end so the tab shows the finished layout.
        /// </summary>
        private void Init()
        {
            // set header
            Header = AOTResource.MODULE_EDITOR_SYNCHROS_TITLE;

            // synchro tab can not be closed by user
            IsCloseButtonVisible = false;

            // synchro tab can not be renamed
            CanRename = false;

            #region build layout

            Grid mainGrid = new Grid();

            // Five rows: toolbar (auto), a 2-pixel gap, a bordered strip (auto), another 2-pixel
            // gap, and the list, which takes all remaining height.
            RowDefinition rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            mainGrid.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            rd.Height = new GridLength(2, GridUnitType.Pixel);
            mainGrid.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            mainGrid.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            rd.Height = new GridLength(2, GridUnitType.Pixel);
            mainGrid.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            rd.Height = new GridLength(1, GridUnitType.Star);
            mainGrid.RowDefinitions.Add(rd);

            #region toolbar

            StackPanel toolbar = new StackPanel() { Orientation = Orientation.Horizontal };

            StackPanel sp = new StackPanel() { Orientation = Orientation.Horizontal };

            // Each button's content is the same two-part panel: a glyph drawn by code point from
            // the font embedded in the localization assembly, followed by a caption text.
            sp.Children.Add(new TextBlock()
            {
                Text = "\uf067",
                FontFamily = new FontFamily(new Uri("pack://application:,,,/AspenTech.AspenOperatorTraining.Localization;Component/FA.otf"), "./#Font Awesome 5 Free Solid"),
                FontSize = 20,
                Margin = new Thickness(2, 2, 10, 2),
            });

            sp.Children.Add(new TextBlock()
            {
                Text = AOTResource.MODULE_EDITOR_SYNCHROS_ADD_NEW,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.Black)
            });

            // Buttons appear left to right in the order they are added to the toolbar: Add,
            // Delete, Edit, Make Master.
            Button btnAdd = new Button()
            {
                Name = "btnAddSynchro",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 5, 5, 5),
                Content = sp,
                Width = 100,
                HorizontalContentAlignment = HorizontalAlignment.Left
            };

            btnAdd.Click += new RoutedEventHandler(btnAddSynchro_Click);
            toolbar.Children.Add(btnAdd);

            sp = new StackPanel() { Orientation = Orientation.Horizontal };

            sp.Children.Add(new TextBlock()
            {
                Text = "\uf00d",
                FontFamily = new FontFamily(new Uri("pack://application:,,,/AspenTech.AspenOperatorTraining.Localization;Component/FA.otf"), "./#Font Awesome 5 Free Solid"),
                FontSize = 20,
                Margin = new Thickness(2, 2, 10, 2),
            });

            sp.Children.Add(new TextBlock()
            {
                Text = AOTResource.MODULE_EDITOR_TAGS_DELETE_SEL_ROWS,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.Black)
            });

            Button btnDelete = new Button()
            {
                Name = "btnDeleteSynchro",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 5, 5, 5),
                Content = sp,
                Width = 100,
                HorizontalContentAlignment = HorizontalAlignment.Left
            };

            btnDelete.Click += new RoutedEventHandler(btnDeleteSynchro_Click);
            toolbar.Children.Add(btnDelete);

            sp = new StackPanel() { Orientation = Orientation.Horizontal };

            sp.Children.Add(new TextBlock()
            {
                Text = "\uf044",
                FontFamily = new FontFamily(new Uri("pack://application:,,,/AspenTech.AspenOperatorTraining.Localization;Component/FA.otf"), "./#Font Awesome 5 Free Solid"),
                FontSize = 20,
                Margin = new Thickness(2, 2, 10, 2),
            });

            sp.Children.Add(new TextBlock()
            {
                Text = "Edit",
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.Black)
            });

            Button btnEdit = new Button()
            {
                Name = "btnEditSynchro",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 5, 5, 5),
                Content = sp,
                Width = 100,
                HorizontalContentAlignment = HorizontalAlignment.Left
            };

            btnEdit.Click += new RoutedEventHandler(btnEditSynchro_Click);
            toolbar.Children.Add(btnEdit);

            sp = new StackPanel() { Orientation = Orientation.Horizontal };

            sp.Children.Add(new TextBlock()
            {
                Text = "\uf249",
                FontFamily = new FontFamily(new Uri("pack://application:,,,/AspenTech.AspenOperatorTraining.Localization;Component/FA.otf"), "./#Font Awesome 5 Free Solid"),
                FontSize = 20,
                Margin = new Thickness(2, 2, 10, 2),
            });

            sp.Children.Add(new TextBlock()
            {
                Text = "Make Master",
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.Black)
            });

            Button btnMaster = new Button()
            {
                Name = "btnMasterSynchro",
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 5, 5, 5),
                Content = sp,
                Width = 110,
                HorizontalContentAlignment = HorizontalAlignment.Left
            };

            btnMaster.Click += new RoutedEventHandler(btnMasterSynchro_Click);
            toolbar.Children.Add(btnMaster);

            // The toolbar gets no explicit row, so by the Grid default it sits in row 0.
            mainGrid.Children.Add(toolbar);
            Grid.SetRow(btnMaster, 0);

            #endregion

            // Only the bottom edge is drawn, which gives a 1-pixel line in row 2 between the
            // toolbar and the list.
            Border divider = new Border()
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(0, 0, 0, 1)
            };

            mainGrid.Children.Add(divider);
            Grid.SetRow(divider, 2);

            #region synchros grid

            //synchros layout
            Grid synchroGrid = new Grid();
            divider.Child = synchroGrid;

            // Column widths in pixels are 20, 2, star, 2, 20, 2 and 100; the star column takes
            // whatever width is left over.
            synchroGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(20, GridUnitType.Pixel) });
            synchroGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Pixel) });
            synchroGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            synchroGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Pixel) });
            synchroGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(20, GridUnitType.Pixel) });
            synchroGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Pixel) });
            synchroGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Pixel) });

            // Extended selection allows Shift and Ctrl multi-select, which Edit and Delete loop
            // over; Make Master refuses more than one selected item.
            SynchrosListBox = new ListBox()
            {
                SelectionMode = SelectionMode.Extended
            };

            // The binding goes through this tab's Project property rather than straight to the
            // collection, and it is OneWay because the list never writes back.
            Binding b = new Binding()
            {
                Path = new PropertyPath("Project.Synchros"),
                Source = this,
                Mode = BindingMode.OneWay
            };

            SynchrosListBox.SetBinding(ItemsControl.ItemsSourceProperty, b);

            mainGrid.Children.Add(SynchrosListBox);
            Grid.SetRow(SynchrosListBox, 4);

            #endregion

            #endregion

            // Both subscriptions attach to the collection instance that exists now. If
            // Project.Synchros were replaced later, the list would follow the binding, but these
            // handlers would stay on the old instance.
            Project.Synchros.PropertyChanged += new PropertyChangedEventHandler(Synchros_PropertyChanged);

            Project.Synchros.CollectionChanged += new NotifyCollectionChangedEventHandler(Synchros_CollectionChanged);

            Content = mainGrid;
        }

        /// <summary>
        /// Any add, remove or reset in the synchro list marks the project dirty; the event details
        /// are not inspected.
        /// </summary>
        private void Synchros_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetIsDirty();
        }

        /// <summary>
        /// Every property change reported by the collection first marks the project dirty; only a
        /// change named EditProjectCase goes on to open an edit screen.
        /// </summary>
        private void Synchros_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SetIsDirty();

            if (e.PropertyName == "EditProjectCase")
            {
                // The sender must be the SynchrosEditor collection itself; any other sender, or an
                // empty collection, ends the request.
                SynchrosEditor se = sender as SynchrosEditor;
                if (se == null || se.Count == 0)
                    return;

                // get the Synchro that was selected for editing
                Synchro ss = se.Where(s => s is SynchroEditor && (s as SynchroEditor).EditProjectCase).FirstOrDefault();
                // FirstOrDefault picked the first SynchroEditor with EditProjectCase set, so when
                // Edit flagged several entries only one is handled per notification. Its flag is
                // cleared next so that a later query moves on to the following one.
                if (ss == null)
                    return;

                (ss as SynchroEditor).EditProjectCase = false;

                // An entry with no stored file name has nothing to open, so the user is warned and
                // no screen is requested.
                if (String.IsNullOrEmpty(ss.Path))
                {
                    MessageBox.Show(
                        AOTResource.MESSAGE_MODULE_EDITOR_SYNCHRO,
                        AOTResource.PROGRAM_NAME,
                        MessageBoxButton.YesNoCancel,
                        MessageBoxImage.Exclamation);
                    return;
                }

                // form file path
                string fullPath = System.IO.Path.Combine(Project.TempFolderCommunicationsPath, ss.Path);
                // The stored Path is only a file name, joined to the same folder that
                // btnAddSynchro_Click copies into; for Path "Unit2.aot" the result is
                // TempFolderCommunicationsPath\Unit2.aot. A missing file ends the request without
                // any message.
                if (!System.IO.File.Exists(fullPath))
                    return;

                // get current opened application module view model
                var viewModel = DataContext as IAOTViewModel;
                // Without a view model in DataContext there is no name or id to pass, so nothing
                // is opened.
                if (viewModel == null)
                    return;

                // The parameter list is built in a fixed order: the full file path, then the view
                // model name, then its DataId as text.
                List<string> parameter = new List<string>();
                parameter.Add(fullPath);
                parameter.Add(viewModel.Name);
                parameter.Add(viewModel.DataId.ToString());

                //
                // open the synchro as a new Editor
                //
                AOTOpenPlugInScreenEventArgs eArg = new AOTOpenPlugInScreenEventArgs()
                {
                    ScreenType = "AOTEditScreen",
                    Parameter = parameter,
                    CommandParameter = "EditProjectFromSync"
                };

                // Publishing hands the request to whatever subscribes to AOTOpenPlugInScreenEvent;
                // this tab does not check any result.
                EventAggregator.GetEvent<AOTOpenPlugInScreenEvent>().Publish(eArg);

                (ss as SynchroEditor).EditProjectCase = false;
            }
        }

        /// <summary>
        /// Does nothing when DataContext is not an IAOTViewModel, so changes made before a view
        /// model is attached leave no dirty mark.
        /// </summary>
        private void SetIsDirty()
        {
            IAOTViewModel viewModel = DataContext as IAOTViewModel;
            if (viewModel != null)
            {
                viewModel.IsDirty = true;
            }
        }

        #region Handlers

        /// <summary>
        /// Lets the user pick a project file. Synchro files and duplicate names are rejected first;
        /// otherwise the file is copied into the communications folder and a new entry is added
        /// that records just its file name.
        /// </summary>
        void btnAddSynchro_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            dlg.Filter = "Aspen Operator Training files (*.aot)|*.aot|Bravoto files (*.iis)|*.iis|All files (*.*)|*.*";
            dlg.InitialDirectory = ApplicationSessionInformation.ProjectsPath;
            if (dlg.ShowDialog() == true)
            {
                // A synchro cannot contain another synchro, so a file detected as that type is
                // refused before anything is copied.
                if (IsSynchroFile(dlg.FileName))
                {
                    MessageBox.Show(
                        AOTResource.MESSAGE_CANNOT_ADD_SYNCRO_INTO_SYNCRO,
                        AOTResource.PROGRAM_NAME,
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);

                    return;
                }

                try
                {
                    //check for exsiting synchro
                    System.IO.FileInfo fi = new System.IO.FileInfo(dlg.FileName);
                    // Duplicates are matched on file name only, because every copy lands in one
                    // flat folder: C:\a\Plant.aot and D:\b\Plant.aot both become Plant.aot, so the
                    // second one is refused.
                    if (Project.Synchros.Where(s => s.Path == fi.Name).Count() > 0)
                    {
                        MessageBox.Show(
                            String.Format(AOTResource.MESSAGE_SYNCRO_EXISTS, fi.Name),
                            AOTResource.PROGRAM_NAME,
                            MessageBoxButton.OK,
                            MessageBoxImage.Exclamation);

                        return;
                    }

                    // The copy is made before the new entry is added. If the copy fails (for
                    // example, a file with that name is already in the folder), no entry is added.
                    if (!System.IO.Directory.Exists(Project.TempFolderCommunicationsPath))
                    {
                        System.IO.Directory.CreateDirectory(Project.TempFolderCommunicationsPath);
                    }
                    // File.Copy is called without overwrite, so an existing file of that name in
                    // the folder throws and is handled by the catch below.
                    string path = System.IO.Path.Combine(Project.TempFolderCommunicationsPath, fi.Name);
                    System.IO.File.Copy(dlg.FileName, path);
                    // AddNew supplies the entry. Its Path is set only after the stale-file check,
                    // so that check sees whatever Path AddNew gave it.
                    Synchro newSynchro = Project.Synchros.AddNew();
                    // If the new entry already has another path, the stale copy is removed so the
                    // file copied above takes its place.
                    if (!string.IsNullOrEmpty(newSynchro.Path) && newSynchro.Path != fi.Name)
                    {
                        string tagPath = System.IO.Path.Combine(Project.TempFolderCommunicationsPath, newSynchro.Path);
                        if (System.IO.File.Exists(tagPath))
                        {
                            System.IO.File.Delete(tagPath);
                        }
                    }
                    // Only the bare file name is stored, so the entry is resolved against
                    // TempFolderCommunicationsPath when it is opened for editing.
                    newSynchro.Path = fi.Name;
                }
                catch (Exception ex)
                {
                    // Failures are logged and shown to the user.
                    Injection.WriteLine(ex);
                    // A failure in folder creation, the copy or the entry setup is reported to the
                    // user through its exception message.
                    MessageBox.Show(
                        ex.Message,
                        AOTResource.PROGRAM_NAME,
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
                }
            }
        }
        /// <summary>
        /// True only when the file's detected type is ProjectTypes.Synchro; false when there is no
        /// project.
        /// </summary>
        private bool IsSynchroFile(string path)
        {
            return Project != null && Project.GetProjectTypes(path) == ProjectTypes.Synchro ? true : false;
        }

        /// <summary>
        /// Only raises the EditProjectCase flag on each selected SynchroEditor; the screen itself
        /// is opened by Synchros_PropertyChanged once that change is reported.
        /// </summary>
        void btnEditSynchro_Click(object sender, RoutedEventArgs e)
        {
            if (SynchrosListBox != null)
            {
                foreach (var synchro in SynchrosListBox.SelectedItems)
                {
                    SynchroEditor theSynchro = synchro as SynchroEditor;
                    if (theSynchro != null)
                    {
                        theSynchro.EditProjectCase = true;
                    }
                }
            }
        }

        /// <summary>
        /// Sets Delete = true on each selected SynchroEditor and leaves removal to whatever reacts
        /// to that flag; selected items of other types are skipped.
        /// </summary>
        void btnDeleteSynchro_Click(object sender, RoutedEventArgs e)
        {
            if (SynchrosListBox != null)
            {
                foreach (var synchro in SynchrosListBox.SelectedItems)
                {
                    SynchroEditor theSynchro = synchro as SynchroEditor;
                    if (theSynchro != null)
                    {
                        theSynchro.Delete = true;
                    }
                }
            }
        }

        /// <summary>
        /// Makes a single entry the master: selecting more than one is refused with a message, and
        /// selecting nothing does nothing.
        /// </summary>
        void btnMasterSynchro_Click(object sender, RoutedEventArgs e)
        {
            if (SynchrosListBox != null)
            {
                if (SynchrosListBox.SelectedItems.Count > 1)
                {
                    MessageBox.Show(
                        AOTResource.MODULE_EDITOR_SYNCHROS_CANNOT_SELECT_MULTISYNCHRO,
                        AOTResource.PROGRAM_NAME,
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);

                    return;
                }

                SynchroEditor theSynchro = SynchrosListBox.SelectedItem as SynchroEditor;
                if (theSynchro != null)
                {
                    SetIsDirty();

                    // Clearing IsMaster on every SynchroEditor in the list before setting the
                    // chosen one leaves at most one master among them; SetIsDirty has already run,
                    // before any flag changes.
                    foreach (var item in SynchrosListBox.Items)
                    {
                        SynchroEditor se = item as SynchroEditor;
                        if (se != null && se.IsMaster)
                            se.IsMaster = false;
                    }

                    theSynchro.IsMaster = true;
                }
            }
        }

        #endregion
    }
}
