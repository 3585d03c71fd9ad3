/*
 * Builds the curves tab of the editor, with an upper area for the project's trends and a lower
 * area for its maps, each showing a list on the left and a detail panel on the right. Picking a
 * list entry sets CurrentTrend or CurrentMap, and their change callbacks hook the selection's
 * events and refill DynamicVariableCollection or StaticVariableCollection, the two grid sources.
 * Paired collection-changed handlers copy adds and removes between each grid source and the
 * selected item's own variable list, and Contains checks stop the echo. Variable property changes
 * open dialogs, delete rows, flag duplicate names and set the view model's IsDirty flag.
 * OnApplyTemplate then attaches resource styles to the grids' button columns.
 */
using IS.Controls;
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using IS.Core;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Microsoft.Practices.Composite.Presentation.Commands;
using System.Windows.Media;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace IS.Editor
{
    /// <summary>
    /// Tab page whose whole visual tree is built in code by Init during construction. The two
    /// dependency properties, CurrentTrend and CurrentMap, are the shared state that the list
    /// boxes, the detail panels and the grid-source collections all hang off.
    /// </summary>
    public class ISEditorTabItemCurves : ISEditorTabItemBase
    {
        /// <summary>
        /// Kept as a member only so that OnApplyTemplate can look up its item template again once
        /// resources are reachable. It is created in InitTrendAreaLeftPart.
        /// </summary>
        private ListBox _ListBox_Trends
        {
            get;
            set;
        }

        /// <summary>
        /// Map counterpart of _ListBox_Trends. It is created in InitMapAreaLeftPart and its item
        /// template is looked up again in OnApplyTemplate.
        /// </summary>
        private ListBox _ListBox_Maps
        {
            get;
            set;
        }

        /// <summary>
        /// Grid of the selected trend's variables, created in InitTrendAreaRightPart.
        /// XdgTrend_CellChanged and OnApplyTemplate read it directly, so both depend on the
        /// constructor having run Init first.
        /// </summary>
        ISXamDataGrid xdgTrend;
        /// <summary>
        /// Grid of the selected map's static curves, created in InitMapAreaRightPart.
        /// OnApplyTemplate reads its first field layout to attach button styles.
        /// </summary>
        ISXamDataGrid xdgMap;

        /// <summary>
        /// The base constructor must receive the project before Init runs, because Init binds to
        /// Project.Trends, Project.Maps and Project.Tags, subscribes to their events and passes
        /// Project to the trend grid.
        /// </summary>
        public ISEditorTabItemCurves(Project project): base(project)
        {
            Init();
            this.SetValue(AOTHelpProvider.HelpIdProperty, "4");
        }

        #region ================ 曲线 ===============

        /// <summary>
        /// Source of xdgTrend, created once in InitTrendAreaRightPart and afterwards only cleared
        /// and refilled. This auto property raises no change notice, so the grid binding sees only
        /// the instance that exists when it resolves. Replacing the instance would not reach the
        /// grid.
        /// </summary>
        public ObservableCollection<DynamicVariable> DynamicVariableCollection
        {
            get;
            set;
        }

        /// <summary>
        /// Two-way bound to the trend list's SelectedItem, so selecting a row sets it. The detail
        /// panel binds through paths such as CurrentTrend.Name and CurrentTrend.Background, and its
        /// visibility follows this value through CurvesRightPanelVisibilityConverter.
        /// </summary>
        public TrendCurve CurrentTrend
        {
            get { return (TrendCurve)GetValue(CurrentTrendProperty); }
            set { SetValue(CurrentTrendProperty, value); }
        }

        public static readonly DependencyProperty CurrentTrendProperty =
            DependencyProperty.Register("CurrentTrend", typeof(TrendCurve), typeof(ISEditorTabItemCurves),
            new FrameworkPropertyMetadata((TrendCurve)null,
                new PropertyChangedCallback(OnCurrentTrendChanged)));

        /// <summary>
        /// Static dependency-property callback. It casts the owner back to this class and forwards
        /// the change to the instance method OnCurrentTrendChange.
        /// </summary>
        private static void OnCurrentTrendChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ISEditorTabItemCurves ISEditorTabItemCurves = (ISEditorTabItemCurves)d;

            ISEditorTabItemCurves.OnCurrentTrendChange(e);
        }

        /// <summary>
        /// When the new value is null nothing happens, so DynamicVariableCollection keeps whatever
        /// it held before. Otherwise the method hooks the trend, its variables and its variable
        /// list first, and then refills the grid source from the trend.
        /// </summary>
        public void OnCurrentTrendChange(DependencyPropertyChangedEventArgs e)
        {
            //  创建当前项目的右侧控件的信息集合
            if (CurrentTrend != null)
            {
                // Property changes on the trend itself only lead to the view model being marked
                // dirty, through CurrentTrend_PropertyChanged.
                CurrentTrend.PropertyChanged += new PropertyChangedEventHandler(CurrentTrend_PropertyChanged);

                foreach (Variable Variable in CurrentTrend.Variables)
                {
                    DynamicVariable dynamicvariable = Variable as DynamicVariable;

                    dynamicvariable.PropertyChanged += new PropertyChangedEventHandler(dv_PropertyChanged);
                }

                // Adds and removes made directly on the trend's list, for example by
                // Window_CreateSelectedTagEvent, reach the grid through this subscription and
                // SyncDynamicVariableCollection.
                CurrentTrend.Variables.CollectionChanged += new NotifyCollectionChangedEventHandler(DynamicVariables_CollectionChanged);

                // The refill does not write back into CurrentTrend.Variables. The Clear raises a
                // Reset, which SyncCurrentTrendVariables ignores, and every item it adds is
                // already contained in the trend's list, so the Contains check skips it.
                InitDynamicVariableCollection();
            }
        }

        /// <summary>
        /// Trend-side half of the two-way mirror. Example: the selection window adds a variable to
        /// CurrentTrend.Variables. This handler hooks it and calls SyncDynamicVariableCollection,
        /// which adds it to DynamicVariableCollection. That fires
        /// DynamicVariableCollection_CollectionChanged, whose SyncCurrentTrendVariables finds the
        /// item already present and stops, and the duplicate-name flags are then rechecked.
        /// </summary>
        private void DynamicVariables_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //  1. 若是添加动态变量，则注册此变量的属性变化通知
            if (e.NewItems != null)
            {
                foreach (object Object in e.NewItems)
                {
                    if (Object is DynamicVariable)
                    {
                        (Object as DynamicVariable).PropertyChanged += new PropertyChangedEventHandler(dv_PropertyChanged);
                    }
                }
            }

            //  2. 同步动态变量数组
            SyncDynamicVariableCollection(e);
        }

        /// <summary>
        /// Handles every property change of a trend variable. Only the OpenColor, Delete and Name
        /// notifications get extra work. A notification from a non-DynamicVariable sender is
        /// dropped before the dirty flag is set.
        /// </summary>
        void dv_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //  创建当前项目的右侧控件的信息集合
            DynamicVariable dynamicvariable = sender as DynamicVariable;

            if (dynamicvariable == null)
            {
                return;
            }

            // OpenColor works as a request flag set from the grid's colour column. Only a change
            // to true opens the picker.
            if (e.PropertyName == "OpenColor" && dynamicvariable.OpenColor)
            {
                // The flag is cleared before the dialog opens, so it reads false again and a later
                // request can set it to true once more.
                dynamicvariable.OpenColor = false;

                // The picker receives the project's temp images folder path.
                WBrushPicker wBrushPicker = new WBrushPicker(Project.TempFolderImagesPath);

                // A variable that has no colour yet opens the picker without a preset brush.
                if (dynamicvariable.Color != null)
                {
                    wBrushPicker.SetBrush(dynamicvariable.Color);
                }

                // ShowDialog blocks here until the picker closes. The picker's SelectedBrush is
                // then written back to the variable.
                wBrushPicker.ShowDialog();

                dynamicvariable.Color = wBrushPicker.SelectedBrush;
            }
            else if (e.PropertyName == "Delete")
            {
                // Removing the row from the grid source starts the mirror. The Remove action leads
                // SyncCurrentTrendVariables to take the variable out of CurrentTrend.Variables,
                // and the resulting trend-side notification finds it already gone from
                // DynamicVariableCollection.
                if (DynamicVariableCollection != null && DynamicVariableCollection.Contains(dynamicvariable))
                {
                    DynamicVariableCollection.Remove(dynamicvariable);
                }
            }
            else if (e.PropertyName == "Name")
            {
                // With no variables there is nothing to compare. This return also skips the dirty
                // flag at the end of the handler.
                if (DynamicVariableCollection == null || DynamicVariableCollection.Count == 0)
                {
                    return;
                }

                // The renamed variable counts itself, so a unique name gives 1. Example: with
                // names Flow, FLOW and Level, renaming Level to flow gives a count of 3 and sets
                // HasError.
                if (GetSameNameCountInDynamicVariableCollection(dynamicvariable.Name) > 1)
                {
                    dynamicvariable.HasError = true;
                }
                else
                {
                    dynamicvariable.HasError = false;
                }

                // The whole collection is rechecked so that flags on the other variables follow
                // the rename. Example: Flow and flow are both flagged; renaming the second one to
                // Level drops the count for Flow to 1 and clears its flag. With n variables this
                // does n times n name comparisons.
                foreach (DynamicVariable item in DynamicVariableCollection)
                {
                    if (GetSameNameCountInDynamicVariableCollection(item.Name) > 1)
                    {
                        item.HasError = true;
                    }
                    else
                    {
                        // Only variables that currently carry the flag are written, so variables
                        // already clear are left untouched.
                        if (item.HasError)
                        {
                            item.HasError = false;
                        }
                    }
                }
            }

            // Every notification that gets past the early returns ends here. That includes
            // notifications for property names not handled above.
            IAOTViewModel viewModel = this.DataContext as IAOTViewModel;

            if (viewModel != null)
            {
                viewModel.IsDirty = true;
            }
        }

        /// <summary>
        /// Counts the entries in DynamicVariableCollection whose name matches, including the
        /// variable being checked. Callers therefore treat a result above 1 as a duplicate. The
        /// collection must not be null.
        /// </summary>
        private Int32 GetSameNameCountInDynamicVariableCollection(String name)
        {
            Int32 sameNameCount = 0;

            for (Int32 i = 0; i < DynamicVariableCollection.Count; i++)
            {
                // Names compare case-insensitively with the invariant culture, and null and empty
                // names count as equal. Example: null, "" and "" give a count of 3 for any of
                // them.
                if (String.Equals(DynamicVariableCollection[i].Name, name, StringComparison.InvariantCultureIgnoreCase) || 
                    (String.IsNullOrEmpty(DynamicVariableCollection[i].Name) && String.IsNullOrEmpty(name)))
                {
                    sameNameCount++;
                }
            }

            return sameNameCount;
        }

        #endregion

        #region ================ 地图 ===============

        /// <summary>
        /// Source of xdgMap, created once in InitMapAreaRightPart and only cleared and refilled
        /// afterwards. Like DynamicVariableCollection it raises no change notice, so the grid keeps
        /// the instance it bound to first.
        /// </summary>
        public ObservableCollection<StaticVariable> StaticVariableCollection
        {
            get;
            set;
        }

        /// <summary>
        /// Two-way bound to the map list's SelectedItem. The map detail panel binds through
        /// CurrentMap.Name, CurrentMap.Background and the two OperationPoint paths.
        /// </summary>
        public MapCurve CurrentMap
        {
            get { return (MapCurve)GetValue(CurrentMapProperty); }
            set { SetValue(CurrentMapProperty, value); }
        }

        public static readonly DependencyProperty CurrentMapProperty =
            DependencyProperty.Register("CurrentMap", typeof(MapCurve), typeof(ISEditorTabItemCurves),
            new FrameworkPropertyMetadata((MapCurve)null,
                new PropertyChangedCallback(OnCurrentMapChanged)));

        /// <summary>
        /// Static callback that forwards the change to the instance method OnCurrentMapChange.
        /// </summary>
        private static void OnCurrentMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ISEditorTabItemCurves ISEditorTabItemCurves = (ISEditorTabItemCurves)d;

            ISEditorTabItemCurves.OnCurrentMapChange(e);
        }

        /// <summary>
        /// Mirrors OnCurrentTrendChange for maps. A null map leaves StaticVariableCollection as it
        /// was; otherwise the map and its curves are hooked, and then the grid source is refilled.
        /// </summary>
        public void OnCurrentMapChange(DependencyPropertyChangedEventArgs e)
        {
            //  创建当前项目的右侧控件的信息集合
            if (CurrentMap != null)
            {
                CurrentMap.PropertyChanged += new PropertyChangedEventHandler(CurrentMap_PropertyChanged);

                foreach (Variable item in CurrentMap.StaticVariables)
                {
                    // Each site in this class that subscribes sv_PropertyChanged removes an equal
                    // delegate first. Delegates with the same target and method compare equal, so
                    // a static variable carries this handler at most once however often its map is
                    // selected again.
                    item.PropertyChanged -= new PropertyChangedEventHandler(sv_PropertyChanged);
                    item.PropertyChanged += new PropertyChangedEventHandler(sv_PropertyChanged);
                }

                // Curves added on the map's own list reach the grid source through this
                // subscription.
                CurrentMap.StaticVariables.CollectionChanged += new NotifyCollectionChangedEventHandler(StaticVariables_CollectionChanged);

                InitStaticVariableCollection();
            }
        }

        /// <summary>
        /// Only notifications that carry new items go on. Removals and Resets on the map's list
        /// stop at this guard, so SyncStaticVariableCollection below only ever sees Add actions
        /// from here.
        /// </summary>
        private void StaticVariables_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e == null || e.NewItems == null)
            {
                return;
            }

            //  1. 若是添加静态变量，则注册此变量的属性变化通知
            foreach (Object Object in e.NewItems)
            {
                if (Object is StaticVariable)
                {
                    (Object as StaticVariable).PropertyChanged -= new PropertyChangedEventHandler(sv_PropertyChanged);
                    (Object as StaticVariable).PropertyChanged += new PropertyChangedEventHandler(sv_PropertyChanged);
                }
            }

            //  2. 同步静态变量数组
            SyncStaticVariableCollection(e);
        }

        /// <summary>
        /// Handles every property change of a static map curve. Open shows the points editor,
        /// Delete removes the row, and Name rechecks duplicate flags; other names only set the
        /// dirty flag.
        /// </summary>
        void sv_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //  创建当前项目的右侧控件的信息集合
            StaticVariable staticvariable = sender as StaticVariable;

            if (staticvariable == null)
            {
                return;
            }

            if (e.PropertyName == "Open")
            {
                // The editor receives the curve's Points object and name and is shown modally. Its
                // title is the localized static-points title formatted with the curve name.
                W_StaticPointsEditor wStaticPointsEditor = new W_StaticPointsEditor();

                wStaticPointsEditor.Title = String.Format(AOTResource.MODULE_EDITOR_STATIC_POINTS_WINDOW_TITLE, staticvariable.Name);
                wStaticPointsEditor.Points = staticvariable.Points;
                wStaticPointsEditor.CuvesName = staticvariable.Name;
                wStaticPointsEditor.ShowDialog();
            }
            else if (e.PropertyName == "Delete")
            {
                // Removing the row from the grid source makes SyncCurrentMapVariables take the
                // curve out of CurrentMap.StaticVariables.
                if (StaticVariableCollection != null && StaticVariableCollection.Contains(staticvariable))
                {
                    StaticVariableCollection.Remove(staticvariable);
                }
            }
            else if (e.PropertyName == "Name")
            {
                // An empty collection returns before the dirty flag is set, just as in the trend
                // handler.
                if (StaticVariableCollection == null || StaticVariableCollection.Count == 0)
                {
                    return;
                }

                // Same self-inclusive count as for trends. Example: with names A, a and B, the
                // first two count 2 and are flagged, while B counts 1.
                if (GetSameNameCountInStaticVariableCollection(staticvariable.Name) > 1)
                {
                    staticvariable.HasError = true;
                }
                else
                {
                    staticvariable.HasError = false;
                }

                // Full recheck, so a rename that breaks up a duplicate pair also clears the flag
                // on the remaining partner.
                foreach (StaticVariable item in StaticVariableCollection)
                {
                    if (GetSameNameCountInStaticVariableCollection(item.Name) > 1)
                    {
                        item.HasError = true;
                    }
                    else
                    {
                        if (item.HasError)
                        {
                            item.HasError = false;
                        }
                    }
                }
            }
            // Reached by every non-null static sender except an empty-collection rename.
            IAOTViewModel viewModel = this.DataContext as IAOTViewModel;

            if (viewModel != null)
            {
                viewModel.IsDirty = true;
            }
        }

        /// <summary>
        /// Counts the entries in StaticVariableCollection whose name matches case-insensitively,
        /// including the curve itself, with null and empty names treated as the same name. Callers
        /// flag results above 1.
        /// </summary>
        private Int32 GetSameNameCountInStaticVariableCollection(String name)
        {
            Int32 sameNameCount = 0;

            for (Int32 i = 0; i < StaticVariableCollection.Count; i++)
            {
                if (String.Equals(StaticVariableCollection[i].Name, name, StringComparison.InvariantCultureIgnoreCase) ||
                    (String.IsNullOrEmpty(StaticVariableCollection[i].Name) && String.IsNullOrEmpty(name)))
                {
                    sameNameCount++;
                }
            }

            return sameNameCount;
        }

        #endregion

        #region ================ 初始化 ===============

        /// <summary>
        /// Builds the whole tab once. It sets the header and disables renaming and the close
        /// button, then lays out the trend and map areas in a three-row grid, and assigns that grid
        /// as Content last.
        /// </summary>
        private void Init()
        {
            //  设置此tab的名称
            this.Header = AOTResource.MODULE_EDITOR_CURVES_TITLE;
            CanRename = false;
            IsCloseButtonVisible = false;

            //  设置显示的内容的区域
            Grid mainGrid = new Grid() { Background = Brushes.Transparent };

            //  创建这个区域中的行
            //  1. 曲线的行
            RowDefinition rowDefinition = new RowDefinition();
            // The two 0.5-star rows share what is left after the fixed 10-pixel gap. Example: with
            // 610 pixels of height, each area gets 300.
            rowDefinition.Height = new GridLength(0.5, GridUnitType.Star);
            mainGrid.RowDefinitions.Add(rowDefinition);

            //  2. 空白区域的行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(10);
            mainGrid.RowDefinitions.Add(rowDefinition);

            //  3. 地图的行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(0.5, GridUnitType.Star);
            mainGrid.RowDefinitions.Add(rowDefinition);

            //  初始化曲线区
            InitTrendArea(mainGrid);

            //  初始化地图区
            InitInitMapArea(mainGrid);

            //  取得这个区域作为此Tab的内容
            this.Content = mainGrid;
        }

        #endregion

        #region ================ 初始化曲线区 ===============

        /// <summary>
        /// Puts a titled group box in row 0 of the main grid and splits it into a list column and a
        /// detail column with a 10-pixel gap between them.
        /// </summary>
        private void InitTrendArea(Grid maingrid)
        {
            GroupBox groupbox_trends = new GroupBox() { Header = AOTResource.MODULE_EDITOR_CURVES_TRENDS_TITLE };

            Grid grid_trends = new Grid();

            groupbox_trends.Content = grid_trends;

            //  将这个区添加到父级控件中
            maingrid.Children.Add(groupbox_trends);

            Grid.SetRow(groupbox_trends, 0);

            //  设置此区域的列
            //  1. 列表区所占的列
            ColumnDefinition columnDefinition = new ColumnDefinition();
            // Example: with 1010 pixels of width the fixed column takes 10, and the remaining 1000
            // split 200 to the list and 800 to the details.
            columnDefinition.Width = new GridLength(0.2, GridUnitType.Star);
            grid_trends.ColumnDefinitions.Add(columnDefinition);

            //  2. 分割线所占的列
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(10);
            grid_trends.ColumnDefinitions.Add(columnDefinition);

            //  3. 右侧详细信息所占的列
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.8, GridUnitType.Star);
            grid_trends.ColumnDefinitions.Add(columnDefinition);

            //  初始化曲线区-左侧区域
            InitTrendAreaLeftPart(grid_trends);

            //  初始化曲线区-右侧详细信息的区域
            InitTrendAreaRightPart(grid_trends);
        }

        /// <summary>
        /// Left side of the trend area: the trend list and the button for adding a trend, framed by
        /// a 2-pixel right border that draws the divider line.
        /// </summary>
        private void InitTrendAreaLeftPart(Grid grid_trends)
        {
            //  创建这个区域并且添加到对应的父级元素中去
            Border leftArea = new Border()
            {
                BorderBrush = Brushes.LightGray,
                BorderThickness = new Thickness(0, 0, 2, 0),
                Margin = new Thickness(10, 0, 0, 0)
            };

            Grid leftGrid = new Grid();

            leftArea.Child = leftGrid;

            grid_trends.Children.Add(leftArea);
            Grid.SetColumn(leftArea, 0);

            //  创建左侧区域的行
            //  1.
            RowDefinition rowDefinition = new RowDefinition();
            // Row 0 is an Auto row with no child placed in it, so it takes no height. The list
            // fills star row 2, and the add button sits in Auto row 4 below a 5-pixel spacer.
            rowDefinition.Height = GridLength.Auto;
            leftGrid.RowDefinitions.Add(rowDefinition);

            //  2.
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(5);
            leftGrid.RowDefinitions.Add(rowDefinition);

            //  3.
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(1, GridUnitType.Star);
            leftGrid.RowDefinitions.Add(rowDefinition);

            //  4.
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(5);
            leftGrid.RowDefinitions.Add(rowDefinition);

            //  5.
            rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            leftGrid.RowDefinitions.Add(rowDefinition);

            //  初始化曲线区-左侧区域-曲线列表
            #region 

            _ListBox_Trends = new ListBox();

            // TryFindResource returns null when the key cannot be reached yet. OnApplyTemplate
            // runs the same lookup again once the tab sits in the visual tree.
            _ListBox_Trends.ItemTemplate = TryFindResource("CurveTemplateForListBox") as DataTemplate;

            leftGrid.Children.Add(_ListBox_Trends);

            Grid.SetRow(_ListBox_Trends, 2);

            // The list shows Project.Trends. The binding source is the project object, not the
            // DataContext.
            Binding binding = new Binding();
            binding.Path = new PropertyPath("Trends");
            binding.Source = this.Project;
            binding.Mode = BindingMode.TwoWay;
            _ListBox_Trends.SetBinding(ItemsControl.ItemsSourceProperty, binding);

            // This two-way SelectedItem binding is the entry point for the whole trend detail
            // flow, because setting CurrentTrend triggers OnCurrentTrendChanged.
            binding = new Binding();
            binding.Path = new PropertyPath("CurrentTrend");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            _ListBox_Trends.SetBinding(Selector.SelectedItemProperty, binding);

            // Both subscriptions only set the view model's dirty flag. Additions of new trends are
            // reported through the CollectionChanged handler.
            Project.Trends.PropertyChanged += new PropertyChangedEventHandler(Trends_PropertyChanged);
            Project.Trends.CollectionChanged += new NotifyCollectionChangedEventHandler(Trends_CollectionChanged);

            #endregion

            //  初始化曲线区-左侧区域-添加曲线按钮
            #region 

            Button btnAddTrend = new Button();
            btnAddTrend.Content = AOTResource.MODULE_EDITOR_CURVES_TRENDS_ADDNEW;
            btnAddTrend.HorizontalAlignment = HorizontalAlignment.Left;
            btnAddTrend.MinHeight = 24;
            // The button asks Project.Trends to add a new trend; it does not select the new trend.
            btnAddTrend.Click += new RoutedEventHandler(btnAddTrend_Click);

            leftGrid.Children.Add(btnAddTrend);

            Grid.SetRow(btnAddTrend, 4);

            #endregion
        }

        /// <summary>
        /// Marks the edit dirty on any add, remove or reset that Project.Trends reports. When the
        /// DataContext is not an IAOTViewModel, nothing happens.
        /// </summary>
        void Trends_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IAOTViewModel viewModel = this.DataContext as IAOTViewModel;

            if (viewModel != null)
            {
                viewModel.IsDirty = true;
            }
        }

        /// <summary>
        /// Marks the edit dirty whenever the selected trend reports a property change, such as the
        /// name typed into the detail panel.
        /// </summary>
        void CurrentTrend_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IAOTViewModel viewModel = this.DataContext as IAOTViewModel;

            if (viewModel != null)
            {
                viewModel.IsDirty = true;
            }
        }

        /// <summary>
        /// Marks the edit dirty when the Project.Trends object itself reports a property change.
        /// </summary>
        void Trends_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IAOTViewModel viewModel = this.DataContext as IAOTViewModel;

            if (viewModel != null)
            {
                viewModel.IsDirty = true;
            }
        }

        /// <summary>
        /// Builds the trend detail panel in column 2: rows for name, background and the variables
        /// grid, with the grid filling the last star row across all four columns.
        /// </summary>
        private void InitTrendAreaRightPart(Grid grid_trends)
        {
            Grid grid_right = new Grid();
            grid_right.Margin = new Thickness(0, 0.5, 0, 0.5);
            // The panel's visibility is derived from CurrentTrend through
            // CurvesRightPanelVisibilityConverter. The binding is one-way, so the panel never
            // writes back to the selection.
            Binding binding = new Binding();
            binding.Path = new PropertyPath("CurrentTrend");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            binding.Converter = new CurvesRightPanelVisibilityConverter();
            grid_right.SetBinding(FrameworkElement.VisibilityProperty, binding);

            //  将这个区添加到父级控件中
            grid_trends.Children.Add(grid_right);

            Grid.SetColumn(grid_right, 2);

            //  设置此区域的行
            #region ==

            //  1. 空白行
            RowDefinition rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(5);
            grid_right.RowDefinitions.Add(rowDefinition);

            //  2. 名称显示行所占的行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            grid_right.RowDefinitions.Add(rowDefinition);

            //  3. 空白行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(5);
            grid_right.RowDefinitions.Add(rowDefinition);

            //  4. 背景色设置行所占的行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            grid_right.RowDefinitions.Add(rowDefinition);

            //  5. 空白行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(5);
            grid_right.RowDefinitions.Add(rowDefinition);

            //  6. 列表区域所占的行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(1, GridUnitType.Star);
            grid_right.RowDefinitions.Add(rowDefinition);

            #endregion
            
            //  设置此区域的列
            #region ==

            //  1. 名称标签所占的列
            ColumnDefinition columnDefinition = new ColumnDefinition();
            // The 0.25, 0.25 and 0.5 star columns share the width left after the 5-pixel gap.
            // Example: 805 pixels give 200 for the label, 200 for the editor and 400 of empty
            // space.
            columnDefinition.Width = new GridLength(0.25, GridUnitType.Star);
            grid_right.ColumnDefinitions.Add(columnDefinition);

            //  2.  空白区
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(5);
            grid_right.ColumnDefinitions.Add(columnDefinition);

            //  3. 名称输入框所占的列
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.25, GridUnitType.Star);
            grid_right.ColumnDefinitions.Add(columnDefinition);

            //  4. 剩余空白所占的列
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.5, GridUnitType.Star);
            grid_right.ColumnDefinitions.Add(columnDefinition);

            #endregion


            //  名称
            #region

            Label lblName = new Label();
            lblName.Content = AOTResource.MODULE_EDITOR_CURVES_GRAPHIC_NAME;
            lblName.VerticalAlignment = VerticalAlignment.Center;
            grid_right.Children.Add(lblName);
            Grid.SetRow(lblName, 1);
            Grid.SetColumn(lblName, 0);

            // Because UpdateSourceTrigger is PropertyChanged, each keystroke is written to
            // CurrentTrend.Name at once instead of when focus leaves the editor.
            XamTextEditor tbxName = new XamTextEditor();
            binding = new Binding();
            binding.Path = new PropertyPath("CurrentTrend.Name");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            tbxName.SetBinding(ValueEditor.TextProperty, binding);
            grid_right.Children.Add(tbxName);
            Grid.SetRow(tbxName, 1);
            Grid.SetColumn(tbxName, 2);

            #endregion

            //  背景色
            #region

            lblName = new Label();
            lblName.Content = AOTResource.MODULE_EDITOR_CURVES_GRAPHIC_BACKGROUND;
            lblName.VerticalAlignment = VerticalAlignment.Center;
            grid_right.Children.Add(lblName);
            Grid.SetRow(lblName, 3);
            Grid.SetColumn(lblName, 0);

            // The button's Background is bound two-way to the trend's background, so the button
            // shows the current brush. Clicking it opens the picker through
            // btnTrendChangeBackground_Click.
            Button btnBkg = new Button();
            btnBkg.Content = "...";
            btnBkg.HorizontalAlignment = HorizontalAlignment.Left;
            btnBkg.Width = 30;
            binding = new Binding();
            binding.Path = new PropertyPath("CurrentTrend.Background");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            btnBkg.SetBinding(Button.BackgroundProperty, binding);
            btnBkg.Click += new RoutedEventHandler(btnTrendChangeBackground_Click);
            grid_right.Children.Add(btnBkg);
            Grid.SetRow(btnBkg, 3);
            Grid.SetColumn(btnBkg, 2);

            #endregion

            // Inside the DockPanel the add button is docked to the bottom first, and the grid,
            // added last, fills the remaining space because LastChildFill is true.
            DockPanel panel = new DockPanel();
            panel.LastChildFill = true;

            //  变量列表
            #region

            Button btnAddVariable = new Button();
            btnAddVariable.Content = AOTResource.MODULE_EDITOR_CURVES_ADDNEW_VARIABLE;
            btnAddVariable.HorizontalAlignment = HorizontalAlignment.Left;
            btnAddVariable.Margin = new Thickness(0, 5, 0, 0);
            btnAddVariable.MinHeight = 24;
            btnAddVariable.Click += new RoutedEventHandler(btnAddTrendVariable_Click);
            panel.Children.Add(btnAddVariable);
            DockPanel.SetDock(btnAddVariable, Dock.Bottom);

            // The grid receives the TrendCurve item type, the full type name of DynamicVariable
            // and the project.
            xdgTrend = new ISXamDataGrid(ISXamDataGrid.ItemType.TrendCurve, typeof(DynamicVariable).ToString(), Project);
            xdgTrend.FieldSettings.AllowRecordFiltering = false;
            // Record selectors show the data item index of each row rather than its visible
            // position.
            xdgTrend.FieldLayoutSettings.RecordSelectorNumberType = RecordSelectorNumberType.DataItemIndex;

            // The explicit layout is added before the data source is bound, so rows use these
            // fields.
            FieldLayout layout_trend = CreateTrendFieldLayout();
            xdgTrend.FieldLayouts.Add(layout_trend);

            // New rows entered in the add-record row at the bottom are added to
            // DynamicVariableCollection, and from there they are copied into
            // CurrentTrend.Variables.
            xdgTrend.FieldLayoutSettings.AllowAddNew = true;
            xdgTrend.FieldLayoutSettings.AddNewRecordLocation = AddNewRecordLocation.OnBottom;

            // The collection is created and hooked before the binding below reads it. After this
            // point only its contents change.
            DynamicVariableCollection = new ObservableCollection<DynamicVariable>();
            DynamicVariableCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(DynamicVariableCollection_CollectionChanged);

            binding = new Binding();
            binding.Path = new PropertyPath("DynamicVariableCollection");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            xdgTrend.SetBinding(DataPresenterBase.DataSourceProperty, binding);

            // Combo box cells commit their value through XdgTrend_CellChanged.
            xdgTrend.CellChanged += new EventHandler<CellChangedEventArgs>(XdgTrend_CellChanged);

            panel.Children.Add(xdgTrend);
            grid_right.Children.Add(panel);
            Grid.SetRow(panel, 5);
            Grid.SetColumnSpan(panel, 4);

            #endregion
        }

        /// <summary>
        /// A value picked in a combo box cell, such as Style, is committed at once by ending edit
        /// mode and accepting the change, instead of waiting for the cell to lose focus. Other
        /// fields keep the default edit behaviour.
        /// </summary>
        private void XdgTrend_CellChanged(object sender, CellChangedEventArgs e)
        {
            if (e.Cell.Field is ComboBoxField)
            {
                xdgTrend.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            }
        }

        /// <summary>
        /// Column set of the trend variables grid. The Field names are looked up again in
        /// OnApplyTemplate, where Tag, Color and Delete receive resource styles, so renaming a
        /// field here breaks those styles.
        /// </summary>
        private FieldLayout CreateTrendFieldLayout()
        {
            FieldLayout layout = new FieldLayout();

            //  ID
            #region
            Field itemField = new Field();
            itemField.Name = "ID";
            // The ID field has zero width and is collapsed, so it is part of the layout but never
            // shown.
            itemField.Width = new FieldLength(0);
            itemField.Label = "ID";
            itemField.Tag = "ID";
            itemField.Visibility = Visibility.Collapsed;
            layout.Fields.Add(itemField);
            #endregion

            //  操作列
            #region
            itemField = new Field();
            // Unbound 25-pixel column without a data value. OnApplyTemplate gives it
            // DelButtonStyle by matching the name Delete.
            itemField.BindingType = Infragistics.Windows.DataPresenter.BindingType.Unbound;
            itemField.Width = new FieldLength(25);
            itemField.Name = "Delete";
            itemField.AllowRecordFiltering = false;
            itemField.Label = "";
            itemField.AllowResize = false;
            layout.Fields.Add(itemField);
            #endregion

            //  变量名称
            #region
            itemField = new Field();
            itemField.Name = "Name";
            itemField.Width = new FieldLength(0.2, FieldLengthUnitType.Star);
            itemField.Label = AOTResource.MODULE_EDITOR_CURVES_VARIABLE_NAME;
            itemField.Tag = "Name";
            layout.Fields.Add(itemField);
            #endregion

            //  变量
            #region
            itemField = new TemplateField();
            itemField.Width = new FieldLength(0.2, FieldLengthUnitType.Star);
            itemField.Label = AOTResource.MODULE_EDITOR_CURVES_TAG;
            itemField.Tag = "Tag";
            itemField.Name = "Tag";
            layout.Fields.Add(itemField);
            #endregion

            //  分组名称
            #region
            itemField = new Field();
            itemField.Width = new FieldLength(0.2, FieldLengthUnitType.Star);
            itemField.Label = AOTResource.MODULE_EDITOR_CURVES_GROUP_NAME;
            itemField.Tag = "GroupName";
            itemField.Name = "GroupName";
            layout.Fields.Add(itemField);
            #endregion

            //  刻度最小值
            #region
            itemField = new Field();
            itemField.Width = new FieldLength(0.1, FieldLengthUnitType.Star);
            itemField.Label = AOTResource.MODULE_EDITOR_CURVES_MIN_SCALE;
            itemField.Tag = "MinScale";
            itemField.Name = "MinScale";
            layout.Fields.Add(itemField);
            #endregion

            //  刻度最大值
            #region
            itemField = new Field();
            itemField.Width = new FieldLength(0.1, FieldLengthUnitType.Star);
            itemField.Label = AOTResource.MODULE_EDITOR_CURVES_MAX_SCALE;
            itemField.Tag = "MaxScale";
            itemField.Name = "MaxScale";
            layout.Fields.Add(itemField);
            #endregion

            //  曲线样式
            #region
            ComboBoxField comboboxField = new ComboBoxField();
            comboboxField.Width = new FieldLength(0.2, FieldLengthUnitType.Star);
            comboboxField.Label = AOTResource.MODULE_EDITOR_CURVES_STYLE;
            comboboxField.Tag = "Style";
            comboboxField.Name = "Style";
            // The combo box lists the enum's member names as strings, in declaration order.
            comboboxField.ItemsSource = Enum.GetNames(typeof(cChartDashStyle));
            layout.Fields.Add(comboboxField);
            #endregion

            //  颜色
            #region
            itemField = new Field();
            // Unbound colour column. It receives TrendVariableColorButtonStyle in OnApplyTemplate.
            itemField.BindingType = Infragistics.Windows.DataPresenter.BindingType.Unbound;
            itemField.Width = new FieldLength(25);
            itemField.Name = "Color";
            itemField.Label = "";
            itemField.Tag = "Color";
            itemField.AllowRecordFiltering = false;
            itemField.AllowResize = false;
            layout.Fields.Add(itemField);
            #endregion

            return layout;
        }

        /// <summary>
        /// Column set for the tag selection window. It is built fresh for each opening of the
        /// window, and the field names are matched against the properties of the
        /// SelectTagForTrendClass rows produced by InitDataTable.
        /// </summary>
        private FieldLayout CreateSelectTagWindowFieldLayout()
        {
            FieldLayout layout = new FieldLayout();

            #region

            //  ID
            Field itemField = new Field();
            // Hidden, zero-width ID column, as in the trend layout.
            itemField.Name = "TagID";
            itemField.Width = new FieldLength(0);
            itemField.Label = "ID";
            itemField.Tag = "ID";
            itemField.Visibility = Visibility.Collapsed;
            layout.Fields.Add(itemField);

            //  变量
            itemField = new Field();
            itemField.Name = "TagName";
            itemField.Label = AOTResource.MODULE_EDITOR_ALARMS_LABELS_TAG;
            itemField.Tag = "Tag";
            layout.Fields.Add(itemField);

            //  分组名称
            itemField = new Field();
            itemField.Name = "GroupName";
            itemField.Label = AOTResource.MODULE_EDITOR_CURVES_GROUP_NAME;
            itemField.Tag = "GroupName";
            layout.Fields.Add(itemField);

            //  刻度最小值
            itemField = new Field();
            itemField.Width = new FieldLength(0.1, FieldLengthUnitType.Star);
            itemField.Label = AOTResource.MODULE_EDITOR_CURVES_MIN_SCALE;
            itemField.Tag = "MinScale";
            itemField.Name = "MinScale";
            layout.Fields.Add(itemField);

            //  刻度最大值
            itemField = new Field();
            itemField.Width = new FieldLength(0.1, FieldLengthUnitType.Star);
            itemField.Label = AOTResource.MODULE_EDITOR_CURVES_MAX_SCALE;
            itemField.Tag = "MaxScale";
            itemField.Name = "MaxScale";
            layout.Fields.Add(itemField);

            //  曲线样式
            ComboBoxField comboboxField = new ComboBoxField();
            comboboxField.Width = new FieldLength(0.2, FieldLengthUnitType.Star);
            comboboxField.Label = AOTResource.MODULE_EDITOR_CURVES_STYLE;
            comboboxField.Tag = "Style";
            comboboxField.Name = "Style";
            comboboxField.ItemsSource = Enum.GetNames(typeof(cChartDashStyle));
            layout.Fields.Add(comboboxField);


            #endregion

            return layout;
        }

        /// <summary>
        /// Wraps each project tag in a SelectTagForTrendClass row for the selection window. A null
        /// or empty tag list gives an empty list, never null.
        /// </summary>
        private List<SelectTagForTrendClass> InitDataTable(Tags tags)
        {
            List<SelectTagForTrendClass> SelectTagForTrendClassArr = new List<SelectTagForTrendClass>();

            try
            {
                if (tags == null || tags.Count == 0)
                {
                    return SelectTagForTrendClassArr;
                }

                foreach (var item in tags)
                {
                    SelectTagForTrendClassArr.Add(new SelectTagForTrendClass(item));
                }

                return SelectTagForTrendClassArr;

            }
            catch (Exception ex)
            {
                // Any exception is passed to Injection.WriteLine, and the rows built up to that
                // point are still returned.
                Injection.WriteLine(ex);

                return SelectTagForTrendClassArr;
            }

        }

        /// <summary>
        /// 创建动态变量集合
        /// </summary>
        private void InitDynamicVariableCollection()
        {
            // Called only from OnCurrentTrendChange after its null check, so CurrentTrend is set
            // here. Clear raises a Reset, which carries no new items and is ignored by
            // SyncCurrentTrendVariables, so the previous trend's list is not emptied.
            if (CurrentTrend.Variables != null)
            {
                DynamicVariableCollection.Clear();

                foreach (Variable var in CurrentTrend.Variables)
                {
                    // Variables that are not DynamicVariable are skipped and do not appear in the
                    // grid.
                    DynamicVariable DynamicVariable = var as DynamicVariable;

                    if (DynamicVariable != null)
                    {
                        DynamicVariableCollection.Add(DynamicVariable);
                    }
                }
            }
        }

        /// <summary>
        /// Grid-side half of the trend mirror. It hooks new variables, pushes adds and removes into
        /// CurrentTrend.Variables, and then rechecks duplicate names, because both adding and
        /// removing can change the counts.
        /// </summary>
        private void DynamicVariableCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //  1. 若是添加动态变量，则注册此变量的属性变化通知
            if (e.NewItems != null)
            {
                foreach (Object Object in e.NewItems)
                {
                    if (Object is DynamicVariable)
                    {
                        (Object as DynamicVariable).PropertyChanged += new PropertyChangedEventHandler(dv_PropertyChanged);
                    }
                }
            }

            //  2. 同步当前曲线
            SyncCurrentTrendVariables(e);

            //  3. 重新检查所有的变量
            foreach (DynamicVariable item in DynamicVariableCollection)
            {
                if (GetSameNameCountInDynamicVariableCollection(item.Name) > 1)
                {
                    item.HasError = true;
                }
                else
                {
                    if (item.HasError)
                    {
                        item.HasError = false;
                    }
                }
            }
        }

        /// <summary>
        /// Copies grid-side changes into CurrentTrend.Variables. Only Add and Remove are handled;
        /// Reset, Replace and Move do nothing, which is what keeps InitDynamicVariableCollection's
        /// Clear from touching the trend.
        /// </summary>
        private void SyncCurrentTrendVariables(NotifyCollectionChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Object Object in e.NewItems)
                {
                    DynamicVariable item = Object as DynamicVariable;

                    // The Contains checks stop the mirror from looping: each side adds an item
                    // only when it is missing.
                    if (item != null && !CurrentTrend.Variables.Contains(item))
                    {
                        CurrentTrend.Variables.Add(item);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (Object Object in e.OldItems)
                {
                    DynamicVariable item = Object as DynamicVariable;

                    if (item != null && CurrentTrend.Variables.Contains(item))
                    {
                        CurrentTrend.Variables.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Copies trend-side adds and removes into DynamicVariableCollection, with the same
        /// Contains guards and the same handling of actions as SyncCurrentTrendVariables.
        /// </summary>
        private void SyncDynamicVariableCollection(NotifyCollectionChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Object Object in e.NewItems)
                {
                    DynamicVariable item = Object as DynamicVariable;

                    if (item != null && !DynamicVariableCollection.Contains(item))
                    {
                        DynamicVariableCollection.Add(item);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (Object Object in e.OldItems)
                {
                    DynamicVariable item = Object as DynamicVariable;

                    if (item != null && DynamicVariableCollection.Contains(item))
                    {
                        DynamicVariableCollection.Remove(item);
                    }
                }
            }
        }

        #endregion

        #region ================ 初始化地图区 ===============

        /// <summary>
        /// Map counterpart of InitTrendArea. It goes in row 2 of the main grid and uses the same
        /// 0.2, 10-pixel and 0.8 column split.
        /// </summary>
        private void InitInitMapArea(Grid grid)
        {
            GroupBox groupbox_Maps = new GroupBox() { Header = AOTResource.MODULE_EDITOR_CURVES_MAPS_TITLE };

            Grid grid_maps = new Grid();

            groupbox_Maps.Content = grid_maps;

            //  将这个区添加到父级控件中
            grid.Children.Add(groupbox_Maps);

            Grid.SetRow(groupbox_Maps, 2);

            //  设置此区域的列
            //  1. 列表区所占的列
            ColumnDefinition columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.2, GridUnitType.Star);
            grid_maps.ColumnDefinitions.Add(columnDefinition);

            //  2. 分割线所占的列
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(10);
            grid_maps.ColumnDefinitions.Add(columnDefinition);

            //  3. 右侧详细信息所占的列
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.8, GridUnitType.Star);
            grid_maps.ColumnDefinitions.Add(columnDefinition);

            //  初始化地图区-左侧区域
            InitMapAreaLeftPart(grid_maps);

            //  初始化地图区-右侧详细信息的区域
            InitMapAreaRightPart(grid_maps);
        }

        /// <summary>
        /// Left side of the map area: the map list and the add-map button, with the same five-row
        /// layout as the trend side.
        /// </summary>
        private void InitMapAreaLeftPart(Grid grid_maps)
        {
            //  创建这个区域并且添加到对应的父级元素中去
            Border leftArea = new Border()
            {
                BorderBrush = Brushes.LightGray,
                BorderThickness = new Thickness(0, 0, 2, 0),
                Margin = new Thickness(10, 0, 0, 0)
            };

            Grid leftGrid = new Grid();

            leftArea.Child = leftGrid;

            grid_maps.Children.Add(leftArea);
            Grid.SetColumn(leftArea, 0);

            //  创建左侧区域的行
            //  1.
            RowDefinition rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            leftGrid.RowDefinitions.Add(rowDefinition);

            //  2.
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(5);
            leftGrid.RowDefinitions.Add(rowDefinition);

            //  3.
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(1, GridUnitType.Star);
            leftGrid.RowDefinitions.Add(rowDefinition);

            //  4.
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(5);
            leftGrid.RowDefinitions.Add(rowDefinition);

            //  5.
            rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            leftGrid.RowDefinitions.Add(rowDefinition);

            //  初始化地图区-左侧区域-地图列表
            #region 

            _ListBox_Maps = new ListBox();

            // Same item template key as the trend list, looked up again in OnApplyTemplate.
            _ListBox_Maps.ItemTemplate = TryFindResource("CurveTemplateForListBox") as DataTemplate;

            leftGrid.Children.Add(_ListBox_Maps);

            Grid.SetRow(_ListBox_Maps, 2);

            Binding binding = new Binding();
            binding.Path = new PropertyPath("Maps");
            binding.Source = this.Project;
            binding.Mode = BindingMode.TwoWay;
            _ListBox_Maps.SetBinding(ItemsControl.ItemsSourceProperty, binding);

            // The two-way SelectedItem binding drives CurrentMap and through it
            // OnCurrentMapChange.
            binding = new Binding();
            binding.Path = new PropertyPath("CurrentMap");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            _ListBox_Maps.SetBinding(Selector.SelectedItemProperty, binding);


            // Both subscriptions only set the dirty flag. They stay attached for the lifetime of
            // this tab.
            Project.Maps.PropertyChanged += new PropertyChangedEventHandler(Maps_PropertyChanged);
            Project.Maps.CollectionChanged += new NotifyCollectionChangedEventHandler(Maps_CollectionChanged);

            #endregion

            //  初始化地图区-左侧区域-添加地图按钮
            #region 

            Button btnAddMap = new Button();
            btnAddMap.Content = AOTResource.MODULE_EDITOR_CURVES_MAPS_ADDNEW;
            btnAddMap.HorizontalAlignment = HorizontalAlignment.Left;
            btnAddMap.MinHeight = 24;
            btnAddMap.Click += new RoutedEventHandler(btnAddMap_Click);

            leftGrid.Children.Add(btnAddMap);

            Grid.SetRow(btnAddMap, 4);

            #endregion
        }

        /// <summary>
        /// Marks the edit dirty on any change that Project.Maps reports through CollectionChanged.
        /// </summary>
        void Maps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IAOTViewModel viewModel = this.DataContext as IAOTViewModel;

            if (viewModel != null)
            {
                viewModel.IsDirty = true;
            }
        }

        /// <summary>
        /// Marks the edit dirty when the Project.Maps object reports a property change.
        /// </summary>
        void Maps_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IAOTViewModel viewModel = this.DataContext as IAOTViewModel;

            if (viewModel != null)
            {
                viewModel.IsDirty = true;
            }
        }

        /// <summary>
        /// Marks the edit dirty when the selected map reports a property change, such as its name
        /// or operation points.
        /// </summary>
        void CurrentMap_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IAOTViewModel viewModel = this.DataContext as IAOTViewModel;

            if (viewModel != null)
            {
                viewModel.IsDirty = true;
            }
        }

        /// <summary>
        /// Builds the map detail panel. The twelve rows hold name, background, X and Y operation
        /// points, a bold caption and the curves grid, with 5-pixel spacers between them (2 pixels
        /// before the caption). Visibility follows CurrentMap through the same converter the trend
        /// panel uses.
        /// </summary>
        private void InitMapAreaRightPart(Grid grid_maps)
        {
            Grid grid_right = new Grid();
            grid_right.Margin = new Thickness(0, 0.5, 0, 0.5);
            Binding binding = new Binding();
            binding.Path = new PropertyPath("CurrentMap");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            binding.Converter = new CurvesRightPanelVisibilityConverter();
            grid_right.SetBinding(FrameworkElement.VisibilityProperty, binding);

            //  将这个区添加到父级控件中
            grid_maps.Children.Add(grid_right);

            Grid.SetColumn(grid_right, 2);

            //  设置此区域的行
            #region ==

            //  1. 空白行
            RowDefinition rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(5);
            grid_right.RowDefinitions.Add(rowDefinition);

            //  2. 名称显示行所占的行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            grid_right.RowDefinitions.Add(rowDefinition);

            //  3. 空白行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(5);
            grid_right.RowDefinitions.Add(rowDefinition);

            //  4. 背景色设置行所占的行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            grid_right.RowDefinitions.Add(rowDefinition);

            //  5. 空白行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(5);
            grid_right.RowDefinitions.Add(rowDefinition);

            //  6. X标签所占的行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            grid_right.RowDefinitions.Add(rowDefinition);

            //  7. 空白行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(5);
            grid_right.RowDefinitions.Add(rowDefinition);

            //  8. Y标签所占的行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            grid_right.RowDefinitions.Add(rowDefinition);

            //  9. 空白行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(2);
            grid_right.RowDefinitions.Add(rowDefinition);

            //  10. 标题行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(1, GridUnitType.Auto);
            grid_right.RowDefinitions.Add(rowDefinition);

            //  11. 空白行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(5);
            grid_right.RowDefinitions.Add(rowDefinition);

            //  12. 列表区域所占的行
            rowDefinition = new RowDefinition();
            rowDefinition.Height = new GridLength(1, GridUnitType.Star);
            grid_right.RowDefinitions.Add(rowDefinition);

            #endregion

            //  设置此区域的列
            #region ==

            //  1. 名称标签所占的列
            ColumnDefinition columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.25, GridUnitType.Star);
            grid_right.ColumnDefinitions.Add(columnDefinition);

            //  2.  空白区
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(5);
            grid_right.ColumnDefinitions.Add(columnDefinition);

            //  3. 名称输入框所占的列
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.25, GridUnitType.Star);
            grid_right.ColumnDefinitions.Add(columnDefinition);

            //  4. 剩余空白所占的列
            columnDefinition = new ColumnDefinition();
            columnDefinition.Width = new GridLength(0.5, GridUnitType.Star);
            grid_right.ColumnDefinitions.Add(columnDefinition);

            #endregion


            //  名称
            #region

            Label lblName = new Label();
            lblName.Content = AOTResource.MODULE_EDITOR_CURVES_GRAPHIC_NAME;
            lblName.VerticalAlignment = VerticalAlignment.Center;
            grid_right.Children.Add(lblName);
            Grid.SetRow(lblName, 1);
            Grid.SetColumn(lblName, 0);

            XamTextEditor tbxName = new XamTextEditor();
            binding = new Binding();
            binding.Path = new PropertyPath("CurrentMap.Name");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            tbxName.SetBinding(ValueEditor.TextProperty, binding);
            grid_right.Children.Add(tbxName);
            Grid.SetRow(tbxName, 1);
            Grid.SetColumn(tbxName, 2);

            #endregion

            //  背景色
            #region

            lblName = new Label();
            lblName.Content = AOTResource.MODULE_EDITOR_CURVES_GRAPHIC_BACKGROUND;
            lblName.VerticalAlignment = VerticalAlignment.Center;
            grid_right.Children.Add(lblName);
            Grid.SetRow(lblName, 3);
            Grid.SetColumn(lblName, 0);

            Button btnBkg = new Button();
            btnBkg.Content = "...";
            btnBkg.HorizontalAlignment = HorizontalAlignment.Left;
            btnBkg.Width = 30;
            binding = new Binding();
            binding.Path = new PropertyPath("CurrentMap.Background");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            btnBkg.SetBinding(Button.BackgroundProperty, binding);
            btnBkg.Click += new RoutedEventHandler(btnMapChangeBackground_Click);
            grid_right.Children.Add(btnBkg);
            Grid.SetRow(btnBkg, 3);
            Grid.SetColumn(btnBkg, 2);

            #endregion

            //  X标签
            #region


            lblName = new Label();
            lblName.Content = AOTResource.MODULE_EDITOR_CURVES_OP_POINT_X;
            lblName.VerticalAlignment = VerticalAlignment.Center;
            grid_right.Children.Add(lblName);
            Grid.SetRow(lblName, 5);
            Grid.SetColumn(lblName, 0);

            // The combo box lists Project.Tags, and its selected tag is bound two-way to
            // CurrentMap.OperationPointX.
            AOTComboBoxTag comboBoxTag = new AOTComboBoxTag();
            comboBoxTag.ItemsSource = Project.Tags;
            binding = new Binding();
            binding.Path = new PropertyPath("CurrentMap.OperationPointX");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            comboBoxTag.SetBinding(Selector.SelectedItemProperty, binding);
            grid_right.Children.Add(comboBoxTag);
            Grid.SetRow(comboBoxTag, 5);
            Grid.SetColumn(comboBoxTag, 2);

            #endregion
            #region

            lblName = new Label();
            lblName.Content = AOTResource.MODULE_EDITOR_CURVES_OP_POINT_Y;
            lblName.VerticalAlignment = VerticalAlignment.Center;
            grid_right.Children.Add(lblName);
            Grid.SetRow(lblName, 7);
            Grid.SetColumn(lblName, 0);

            // A separate combo box over the same tag list, bound two-way to
            // CurrentMap.OperationPointY.
            comboBoxTag = new AOTComboBoxTag();
            comboBoxTag.ItemsSource = Project.Tags;
            binding = new Binding();
            binding.Path = new PropertyPath("CurrentMap.OperationPointY");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            comboBoxTag.SetBinding(Selector.SelectedItemProperty, binding);
            grid_right.Children.Add(comboBoxTag);
            Grid.SetRow(comboBoxTag, 7);
            Grid.SetColumn(comboBoxTag, 2);

            #endregion

            //  变量列表标签
            #region

            lblName = new Label();
            // Caption for the curves grid, spanning all four columns of row 9.
            lblName.Content = AOTResource.MODULE_EDITOR_CURVES_STATIC_CURVES;
            lblName.FontWeight = FontWeights.Bold;
            lblName.VerticalAlignment = VerticalAlignment.Center;
            lblName.FontSize = 13;
            grid_right.Children.Add(lblName);
            Grid.SetRow(lblName, 9);
            Grid.SetColumnSpan(lblName, 4);

            #endregion

            //  变量列表
            #region
            DockPanel panel = new DockPanel();
            panel.LastChildFill = true;

            Button btnAddVariable = new Button();
            btnAddVariable.Content = AOTResource.MODULE_EDITOR_CURVES_CURVE_ADDNEW;
            btnAddVariable.HorizontalAlignment = HorizontalAlignment.Left;
            btnAddVariable.Margin = new Thickness(0, 5, 0, 0);
            btnAddVariable.MinHeight = 24;
            // The button asks the selected map to add a static variable. The new curve reaches the
            // grid through StaticVariables_CollectionChanged.
            btnAddVariable.Click += new RoutedEventHandler(btnAddMapStaticVariable_Click);
            panel.Children.Add(btnAddVariable);
            DockPanel.SetDock(btnAddVariable, Dock.Bottom);

            // The map grid is given only the item type and the type name of StaticVariable,
            // without the project.
            xdgMap = new ISXamDataGrid(ISXamDataGrid.ItemType.MapCurve, typeof(StaticVariable).ToString());
            // Clicking a cell selects the whole record.
            xdgMap.FieldSettings.CellClickAction = CellClickAction.SelectRecord;
            xdgMap.FieldSettings.AllowRecordFiltering = false;
            xdgMap.FieldLayoutSettings.RecordSelectorNumberType = RecordSelectorNumberType.DataItemIndex;

            // Column set of the map grid: an unbound Delete column, the curve name filling the
            // width, and an unbound Editor column. OnApplyTemplate matches Delete and Editor by
            // name.
            FieldLayout layout_Map = new FieldLayout();

            //  操作列
            #region
            Field itemField = new Field();
            itemField.BindingType = Infragistics.Windows.DataPresenter.BindingType.Unbound;
            itemField.Width = new FieldLength(25);
            itemField.AllowRecordFiltering = false;
            itemField.Name = "Delete";
            itemField.Label = "";
            itemField.AllowResize = false;
            layout_Map.Fields.Add(itemField);
            #endregion

            //  变量名称
            #region
            itemField = new Field();
            itemField.Name = "Name";
            itemField.Width = new FieldLength(1, FieldLengthUnitType.Star);
            itemField.Label = AOTResource.MODULE_EDITOR_CURVES_CURVE_NAME;
            itemField.Tag = "Name";
            layout_Map.Fields.Add(itemField);
            #endregion

            #region
            itemField = new Field();
            itemField.BindingType = Infragistics.Windows.DataPresenter.BindingType.Unbound;
            itemField.Width = new FieldLength(25);
            itemField.Name = "Editor";
            itemField.Label = "";
            itemField.AllowRecordFiltering = false;
            itemField.AllowResize = false;
            layout_Map.Fields.Add(itemField);
            #endregion

            xdgMap.FieldLayouts.Add(layout_Map);

            // New rows entered at the bottom go into StaticVariableCollection and from there into
            // CurrentMap.StaticVariables.
            xdgMap.FieldLayoutSettings.AllowAddNew = true;
            xdgMap.FieldLayoutSettings.AddNewRecordLocation = AddNewRecordLocation.OnBottom;

            // Created and hooked before the grid binding below reads it.
            StaticVariableCollection = new ObservableCollection<StaticVariable>();
            StaticVariableCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(StaticVariableCollection_CollectionChanged);

            binding = new Binding();
            binding.Path = new PropertyPath("StaticVariableCollection");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            xdgMap.SetBinding(DataPresenterBase.DataSourceProperty, binding);

            panel.Children.Add(xdgMap);
            grid_right.Children.Add(panel);
            Grid.SetRow(panel, 11);
            Grid.SetColumnSpan(panel, 4);
            #endregion
        }

        /// <summary>
        /// Called only from OnCurrentMapChange with a non-null map. Clear raises a Reset that
        /// SyncCurrentMapVariables ignores, so the map's own list is not emptied, and each re-added
        /// curve is already contained in it.
        /// </summary>
        private void InitStaticVariableCollection()
        {
            if (CurrentMap.StaticVariables != null)
            {
                StaticVariableCollection.Clear();

                foreach (Variable var in CurrentMap.StaticVariables)
                {
                    StaticVariable StaticVariable = var as StaticVariable;

                    if (StaticVariable != null)
                    {
                        StaticVariableCollection.Add(StaticVariable);
                    }
                }
            }
        }

        /// <summary>
        /// Grid-side half of the map mirror. It hooks new curves once, pushes adds and removes into
        /// CurrentMap.StaticVariables, and then rechecks duplicate names across the whole
        /// collection.
        /// </summary>
        private void StaticVariableCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //  1. 若是添加静态变量，则为当前地图注册变量的属性变化通知
            if (e.NewItems != null)
            {
                foreach (Object Object in e.NewItems)
                {
                    if (Object is StaticVariable)
                    {
                        (Object as StaticVariable).PropertyChanged -= new PropertyChangedEventHandler(sv_PropertyChanged);
                        (Object as StaticVariable).PropertyChanged += new PropertyChangedEventHandler(sv_PropertyChanged);
                    }
                }
            }

            //  2. 同步当前地图
            SyncCurrentMapVariables(e);

            //  3. 重新检查所有的变量
            foreach (StaticVariable item in StaticVariableCollection)
            {
                if (GetSameNameCountInStaticVariableCollection(item.Name) > 1)
                {
                    item.HasError = true;
                }
                else
                {
                    if (item.HasError)
                    {
                        item.HasError = false;
                    }
                }
            }
        }

        /// <summary>
        /// Copies grid-side adds and removes into CurrentMap.StaticVariables. Other actions do
        /// nothing, and Contains checks stop the echo back from StaticVariables_CollectionChanged.
        /// </summary>
        private void SyncCurrentMapVariables(NotifyCollectionChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Object Object in e.NewItems)
                {
                    StaticVariable item = Object as StaticVariable;

                    if (item != null && !CurrentMap.StaticVariables.Contains(item))
                    {
                        CurrentMap.StaticVariables.Add(item);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (Object Object in e.OldItems)
                {
                    StaticVariable item = Object as StaticVariable;

                    if (item != null && CurrentMap.StaticVariables.Contains(item))
                    {
                        CurrentMap.StaticVariables.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Copies map-side additions into StaticVariableCollection. The Remove branch is reached
        /// only if a caller passes a Remove action, because StaticVariables_CollectionChanged
        /// returns earlier on notifications without new items.
        /// </summary>
        private void SyncStaticVariableCollection(NotifyCollectionChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Object Object in e.NewItems)
                {
                    StaticVariable item = Object as StaticVariable;

                    if (item != null && !StaticVariableCollection.Contains(item))
                    {
                        StaticVariableCollection.Add(item);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (Object Object in e.OldItems)
                {
                    StaticVariable item = Object as StaticVariable;

                    if (item != null && StaticVariableCollection.Contains(item))
                    {
                        StaticVariableCollection.Remove(item);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Styles and templates are attached here, once the tab has a template and the resource
        /// lookup reaches its ancestors, rather than when the layouts are built. FindResource
        /// throws if a key is missing, while TryFindResource for the list templates returns null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            //  曲线
            if (xdgTrend.FieldLayouts != null && xdgTrend.FieldLayouts.Count > 0 && xdgTrend.FieldLayouts[0] != null)
            {
                foreach (Field field in xdgTrend.FieldLayouts[0].Fields)
                {
                    // The Tag field is the TemplateField created in CreateTrendFieldLayout, so the
                    // cast holds for this layout.
                    if(field.Name == "Tag")
                    {
                        (field as TemplateField).DisplayTemplate = FindResource("TagsTemplate") as DataTemplate;
                        field.CellValuePresenterStyle = FindResource("TagsCellStyle") as Style;
                    }
                    else if (field.Name == "Color")
                    {
                        field.CellValuePresenterStyle = FindResource("TrendVariableColorButtonStyle") as Style;
                    }
                    else if (field.Name == "Delete")
                    {
                        field.CellValuePresenterStyle = FindResource("DelButtonStyle") as Style;
                    }
                }
            }

            //  地图
            if (xdgMap.FieldLayouts != null && xdgMap.FieldLayouts.Count > 0 && xdgMap.FieldLayouts[0] != null)
            {
                foreach (Field field in xdgMap.FieldLayouts[0].Fields)
                {
                    if (field.Name == "Editor")
                    {
                        field.CellValuePresenterStyle = FindResource("MapCurveEditorButtonStyle") as Style;
                    }
                    else if (field.Name == "Delete")
                    {
                        field.CellValuePresenterStyle = FindResource("DelButtonStyle") as Style;
                    }
                }
            }

            // Runs the list template lookup from construction again now that the tab's resources
            // are reachable.
            if (_ListBox_Trends != null)
            {
                _ListBox_Trends.ItemTemplate = TryFindResource("CurveTemplateForListBox") as DataTemplate;
            }
            if (_ListBox_Maps != null)
            {
                _ListBox_Maps.ItemTemplate = TryFindResource("CurveTemplateForListBox") as DataTemplate;
            }

            // The base implementation runs after the styles are set.
            base.OnApplyTemplate();
        }

        #region =========== 按钮的命令 =============

        /// <summary>
        /// Adds a trend to the project. Selecting it is left to the user.
        /// </summary>
        private void btnAddTrend_Click(object sender, RoutedEventArgs e)
        {
            Project.Trends.AddNew();
        }

        /// <summary>
        /// Opens the brush picker preset with the trend's background and writes the picker's
        /// SelectedBrush back once the dialog closes. The two-way binding then repaints the button.
        /// </summary>
        private void btnTrendChangeBackground_Click(object sender, RoutedEventArgs e)
        {
            WBrushPicker menu = new WBrushPicker(Project.TempFolderImagesPath);

            if (CurrentTrend.Background != null)
            {
                menu.SetBrush(CurrentTrend.Background);
            }

            menu.ShowDialog();

            CurrentTrend.Background = menu.SelectedBrush;
        }

        /// <summary>
        /// Opens the tag selection window with a fresh column layout and one row per project tag.
        /// Checked rows come back through Window_CreateSelectedTagEvent while the dialog is open.
        /// </summary>
        private void btnAddTrendVariable_Click(object sender, RoutedEventArgs e)
        {
            ISTagsSelectWindow window = new ISTagsSelectWindow(CreateSelectTagWindowFieldLayout());
            window.DataTables = InitDataTable(Project.Tags);
            window.CreateSelectedTagEvent += Window_CreateSelectedTagEvent;
            window.ShowDialog();
        }

        /// <summary>
        /// Turns each checked selection row into a new DynamicVariable for the selected trend. A
        /// null list or no selected trend returns before anything changes, including the dirty
        /// flag.
        /// </summary>
        private void Window_CreateSelectedTagEvent(List<SelectTagClassBase> selectItemList)
        {
            if (selectItemList == null)
            {
                return;
            }

            if (CurrentTrend == null)
            {
                return;
            }

            foreach (SelectTagClassBase item in selectItemList)
            {
                SelectTagForTrendClass SelectTagForTrendClassTemp = item as SelectTagForTrendClass;

                if (SelectTagForTrendClassTemp != null && SelectTagForTrendClassTemp.IsChecked)
                {
                    // The new variable gets the project's tags and copies name, group, scale
                    // range, style and tag from the selection row.
                    DynamicVariable TempDynamicVariable = new DynamicVariable(Project.Tags);
                    TempDynamicVariable.Name = SelectTagForTrendClassTemp.TagName;
                    TempDynamicVariable.GroupName = SelectTagForTrendClassTemp.GroupName;
                    TempDynamicVariable.MinScale = SelectTagForTrendClassTemp.MinScale;
                    TempDynamicVariable.MaxScale = SelectTagForTrendClassTemp.MaxScale;
                    TempDynamicVariable.Style = SelectTagForTrendClassTemp.Style;
                    TempDynamicVariable.Tag = SelectTagForTrendClassTemp.Tag;

                    // Adding to the trend's own list, not to the grid source, lets
                    // DynamicVariables_CollectionChanged hook the variable and copy it into the
                    // grid, where the duplicate-name flags are rechecked.
                    CurrentTrend.Variables.Add(TempDynamicVariable);
                }
            }

            // The dirty flag is set whenever the list and trend exist, even if no row was checked.
            IAOTViewModel viewModel = this.DataContext as IAOTViewModel;

            if (viewModel != null)
            {
                viewModel.IsDirty = true;
            }
        }

        /// <summary>
        /// Adds a map to the project. The map list shows it through its binding to Project.Maps.
        /// </summary>
        private void btnAddMap_Click(object sender, RoutedEventArgs e)
        {
            Project.Maps.AddNew();
        }

        /// <summary>
        /// Same picker flow as for trends, reading and writing CurrentMap.Background.
        /// </summary>
        private void btnMapChangeBackground_Click(object sender, RoutedEventArgs e)
        {
            WBrushPicker menu = new WBrushPicker(Project.TempFolderImagesPath);

            if (CurrentMap.Background != null)
            {
                menu.SetBrush(CurrentMap.Background);
            }

            menu.ShowDialog();

            CurrentMap.Background = menu.SelectedBrush;
        }

        /// <summary>
        /// Does nothing when no map is selected. Otherwise the map adds the curve itself, and the
        /// mirror handlers copy it into the grid.
        /// </summary>
        private void btnAddMapStaticVariable_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentMap != null)
            {
                CurrentMap.AddStaticVariable();
            }
        }

        #endregion
    }
}
