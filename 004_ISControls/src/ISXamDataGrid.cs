/*
 * Extends the Infragistics XamDataGrid with editing and filtering defaults, a right-click
 * selection policy, Enter-as-Tab navigation, and a default context menu bound to class-level
 * routed commands. The static constructor registers the command bindings and key gestures once for
 * the type. Each command handler casts the sender back to ISXamDataGrid; copy, paste, delete, cut,
 * clear and select-column are handed to GridCommandHelper, while select-all is handled in place.
 * When a field layout initializes, the grid builds the menu and applies styles found through
 * FindResource. HasSelection, IsReady and the related flags decide which commands may run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Helpers;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Input;
using Infragistics.Windows.Selection;
using System.Windows.Media.Imaging;
using AspenTech.AspenOperatorTraining.Localization;
using IS.Core;
using IS.Helper;

namespace IS.Controls
{
    public class ISXamDataGrid : XamDataGrid
    {
        /// <summary>
        /// Kind of content the grid holds; kept in GridItemType and set through the three-argument
        /// constructor.
        /// </summary>
        public enum ItemType
        {
            Tag,
            Alarm,
            TrendCurve,
            MapCurve,
            Stream,
            Default
        }

        /// <summary>
        /// Stays Default unless the three-argument constructor supplies a value.
        /// </summary>
        public ItemType GridItemType { get; set; } = ItemType.Default;
        /// <summary>
        /// Empty by default; only the three-argument constructor sets it.
        /// </summary>
        public string CanPastedDataFormat { get; set; } = string.Empty;
        /// <summary>
        /// Null unless a project is passed to the three-argument constructor.
        /// </summary>
        public Project _project;

        /// <summary>
        /// Sets grid defaults. These must be in place before any data binding triggers
        /// FieldLayoutInitializing.
        /// </summary>
        public ISXamDataGrid()
        {
            GroupByAreaLocation = GroupByAreaLocation.None;
            FieldSettings.AllowRecordFiltering = true;
            // OnPreviewMouseRightButtonDown checks this value: with EditCell, a right-click on an
            // unselected record selects only the cell, not the whole record.
            FieldSettings.CellClickAction = CellClickAction.EditCell;
            FieldSettings.LabelClickAction = LabelClickAction.SelectField;
            FieldSettings.IsAutoEditModeEnabled = true;
            // New filter cells match by substring unless the user picks another operator.
            FieldSettings.FilterOperatorDefaultValue = Infragistics.Windows.Controls.ComparisonOperator.Contains;
            FieldSettings.LabelTextWrapping = TextWrapping.WrapWithOverflow;
            FieldLayoutSettings.FilterUIType = FilterUIType.LabelIcons;
            // With auto-generation off, callers must define every field themselves, or no columns
            // appear.
            FieldLayoutSettings.AutoGenerateFields = false;
            FieldLayoutSettings.HighlightAlternateRecords = true;
            FieldLayoutSettings.AllowDelete = true;
            // Record selector numbers follow the data item's index in the source, not the display
            // position.
            FieldLayoutSettings.RecordSelectorNumberType = RecordSelectorNumberType.DataItemIndex;
            FieldLayoutSettings.AllowClipboardOperations = AllowClipboardOperations.All;
            // Copied data includes the field labels as a header row.
            FieldLayoutSettings.CopyFieldLabelsToClipboard = true;
            ////先声明再实现
            this.FieldLayoutInitializing += new EventHandler<FieldLayoutInitializingEventArgs>(ISXamDataGrid_FieldLayoutInitializing);
        }
        /// <summary> 
        /// Field布局初始化事件 
        /// 添加默认的右键菜单 
        /// </summary> 
        void ISXamDataGrid_FieldLayoutInitializing(object sender, FieldLayoutInitializingEventArgs e)
        {
            //新建一个默认的上下文菜单 
            BuildDefalutContextMenu();
            // FindResource throws if the key is missing from every reachable resource dictionary;
            // c is null if the resource is not a Style.
            var c = this.FindResource("CellValuePresenterStyle") as Style;

            // Only the first field layout gets the cell style; fields of child layouts keep their
            // defaults.
            if (this.FieldLayouts != null && this.FieldLayouts.Count > 0 && this.FieldLayouts[0] != null)
            {
                foreach (var field in this.FieldLayouts[0].Fields)
                {
                    field.Settings.CellValuePresenterStyle = c;
                }
            }

            // Replaces the grid's own Style on every layout initialization, overriding any style
            // set earlier by the caller.
            Style = this.FindResource("XamDataGridStyle") as Style;
            this.FieldLayoutSettings.DataRecordCellAreaStyle = this.FindResource("DataRecordCellAreaStyle") as Style;
            if (UserSelectAllHeaderPrefixAreaStyle == true)
            {
                ////设置字段布局的偏移边距（使得第一个单元格边距从列表边框起始）
                FieldLayoutSettings.HeaderPrefixAreaStyle = this.FindResource("HeaderPrefixAreaStyle") as Style;
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the defaults and the layout handler are set
        /// before these values.
        /// </summary>
        public ISXamDataGrid(ItemType itemtype, string pasteFormat, Project project = null) : this()
        {
            this.GridItemType = itemtype;
            this.CanPastedDataFormat = pasteFormat;
            _project = project;
        }

        /// <summary> 
        /// 静态构造中注册命令绑定与快捷键
        /// </summary> 
        static ISXamDataGrid()
        {
            // Class bindings apply to every ISXamDataGrid instance and are registered once, when
            // the type is first used.
            CommandManager.RegisterClassCommandBinding(typeof(ISXamDataGrid),
                new CommandBinding(CopyCommand, CopyCommand_Executed, CopyCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(ISXamDataGrid),
                new CommandBinding(PasteCommand, PasteCommand_Executed, PasteCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(ISXamDataGrid),
                new CommandBinding(ApplicationCommands.Delete, DeleteCommand_Executed, DeleteCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(ISXamDataGrid),
                new CommandBinding(CutCommand, CutCommand_Executed, CutCommand_CanExecute));

            CommandManager.RegisterClassCommandBinding(typeof(ISXamDataGrid),
                new CommandBinding(ClearCommand, ClearCommand_Executed, ClearCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(ISXamDataGrid),
                new CommandBinding(SelectAllCommand, SelectAllCommand_Executed, SelectAllCommand_CanExecute));
            CommandManager.RegisterClassCommandBinding(typeof(ISXamDataGrid),
                new CommandBinding(SelectColumnCommand, SelectColumnCommand_Executed, SelectColumnCommand_CanExecute));

            // Clear and SelectColumn get no key gesture and are reached only through the menu;
            // Delete uses the plain Delete key.
            CommandManager.RegisterClassInputBinding(typeof(ISXamDataGrid),
                new InputBinding(CopyCommand,
                    new KeyGesture(Key.C, ModifierKeys.Control)));
            CommandManager.RegisterClassInputBinding(typeof(ISXamDataGrid),
                new InputBinding(PasteCommand,
                    new KeyGesture(Key.V, ModifierKeys.Control)));
            CommandManager.RegisterClassInputBinding(typeof(ISXamDataGrid),
                new InputBinding(ApplicationCommands.Delete,
                    new KeyGesture(Key.Delete)));
            CommandManager.RegisterClassInputBinding(typeof(ISXamDataGrid),
                new InputBinding(CutCommand,
                    new KeyGesture(Key.X, ModifierKeys.Control)));

            CommandManager.RegisterClassInputBinding(typeof(ISXamDataGrid),
                new InputBinding(SelectAllCommand,
                    new KeyGesture(Key.A, ModifierKeys.Control)));
            //注册类事件处理，数据行默认不提供上下文菜单，清除其不能响应上下文处理事件 
            EventManager.RegisterClassHandler(typeof(DataRecordPresenter), FrameworkElement.ContextMenuOpeningEvent, new ContextMenuEventHandler(OnCellContextMenuOpening));
        }
        /// <summary>
        /// Marks the event handled for header and filter rows so no context menu opens there; other
        /// rows fall through to the grid's menu. The direct cast relies on the registration being
        /// for DataRecordPresenter only.
        /// </summary>
        private static void OnCellContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            DataRecordPresenter rowPresenter = sender as DataRecordPresenter;
            if (rowPresenter.IsFilterRecord || rowPresenter.IsHeaderRecord)
            {
                e.Handled = true;
                return;
            }
        }

        #region Default ContexMenu and Commands
        /// <summary> 
        /// 默认的上下文菜单 
        /// </summary> 
        public System.Windows.Controls.ContextMenu DefaultContextMenu
        {
            // Only stores the menu; it becomes the grid's ContextMenu only through
            // BuildDefalutContextMenu.
            get { return _defaultContextMenu; }
            set
            {
                // Setting the same instance again is ignored.
                if (_defaultContextMenu == value)
                    return;
                _defaultContextMenu = value;
            }
        }
        /// <summary> 
        /// 菜单是否可见 
        /// </summary> 
        public Visibility ContextMenuVisibility
        {
            get { return (Visibility)GetValue(ContextMenuVisibilityProperty); }
            set { base.SetValue(ContextMenuVisibilityProperty, value); }
        }
        /// <summary> 
        /// 是否添加第一列偏移面板样式 
        /// 在<see cref="ISXamDataGrid_FieldLayoutInitializing"/>中使用 
        /// </summary> 
        public bool UserSelectAllHeaderPrefixAreaStyle
        {
            get { return (bool)GetValue(UserSelectAllHeaderPrefixAreaStyleProperty); }
            set { SetValue(UserSelectAllHeaderPrefixAreaStyleProperty, value); }
        }

        private System.Windows.Controls.ContextMenu _defaultContextMenu;
        /// <summary>
        /// Defaults to Visible; any other value set before a layout initializes makes
        /// BuildDefalutContextMenu skip building and assigning the menu.
        /// </summary>
        public static readonly DependencyProperty ContextMenuVisibilityProperty = DependencyProperty.Register("ContextMenuVisibility", typeof(Visibility), typeof(ISXamDataGrid), new FrameworkPropertyMetadata(Visibility.Visible));
        /// <summary>
        /// Defaults to true, so the header prefix style is applied unless turned off.
        /// </summary>
        public static readonly DependencyProperty UserSelectAllHeaderPrefixAreaStyleProperty = DependencyProperty.Register("UserSelectAllHeaderPrefixAreaStyle", typeof(bool), typeof(ISXamDataGrid), new FrameworkPropertyMetadata(true));
        /// <summary>
        /// The commands are static and shared by all grids. Each menu item's CommandTarget routes
        /// the command to the grid that owns the menu.
        /// </summary>
        public static RoutedCommand ClearCommand = new RoutedCommand();
        public static RoutedCommand SelectAllCommand = new RoutedCommand();
        public static RoutedCommand PasteCommand = new RoutedCommand();
        public static RoutedCommand CopyCommand = new RoutedCommand();
        public static RoutedCommand CutCommand = new RoutedCommand();
        public static RoutedCommand SelectColumnCommand = new RoutedCommand();
        /// <summary> 
        /// 当前表格是否已被选中单元格或行或字段等。 
        /// </summary> 
        public bool HasSelection
        {
            // Requires IsReady, so a grid with no data source or no records reports no selection.
            // For example, three records with one selected cell gives true, and an empty source
            // gives false.
            get
            {
                if (IsReady)
                {
                    if (Records.Count == 0)
                        return false;
                    if (SelectedItems == null)
                        return false;
                    if (SelectedItems.Count() > 0)
                        return true;
                }
                return false;
            }
        }
        /// <summary> 
        /// 当前表格是否有选中的单元格 
        /// </summary> 
        public bool IsCellSelected
        {
            get
            {
                // HasSelection is checked first, which keeps the Cells access from running when
                // there is no data.
                if (HasSelection && SelectedItems.Cells != null && SelectedItems.Cells.Count > 0)
                    return true;
                return false;
            }
        }
        /// <summary> 
        /// 当前表格是否有选中的行 
        /// </summary> 
        public bool IsRecordSelected
        {
            get
            {
                // Same order as IsCellSelected, but for whole records.
                if (HasSelection && SelectedItems.Records != null && SelectedItems.Records.Count > 0)
                    return true;
                return false;
            }
        }

        /// <summary> 
        /// 当前表格是否已全部选中（选择所有的行）。 
        /// </summary> 
        public bool IsAllSelected
        {
            // Returns true when the selected record count equals Records.Count, or when every
            // visible, non-expandable field of the default layout is selected. For example, with
            // five records and five selected it returns true; with two selected but all three
            // visible fields selected it also returns true. It returns false with no field layouts
            // and does not check IsReady.
            get
            {
                if (FieldLayouts.Count > 0)
                {
                    if (SelectedItems.Records.Count == Records.Count)
                        return true;
                    //得到所有可显示的最上层列 
                    var fields = DefaultFieldLayout.Fields.Where(f => f.IsExpandableResolved == false);
                    if (fields != null)
                    {
                        foreach (var field in fields)
                        {
                            if (field.Visibility == Visibility.Visible)
                                if (!SelectedItems.Fields.Contains(field))
                                    return false;
                        }
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary> 
        /// 当前表格可有编辑 
        /// </summary> 
        public bool IsReady
        {
            get
            {
                // Editing commands need a data source and at least one record; SelectAll's
                // CanExecute uses this directly.
                return DataSource != null && Records != null && Records.Count > 0;
            }
        }
        /// <summary> 
        /// 同时处理右键选中与上下文菜单打开处理 
        /// </summary> 
        /// <param name="e"></param> 
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // Selects the clicked cell or row before the base handler opens the context menu, so
            // menu commands act on what was clicked.
            var originalSource = e.OriginalSource as DependencyObject;
            if (originalSource == null)
                return;
            //判断是否单击单元格 
            CellValuePresenter cellValuePresenter = Utilities.GetAncestorFromType(originalSource, typeof(CellValuePresenter), true) as CellValuePresenter;
            if (cellValuePresenter != null)
            {
                //如果单元格正编辑中，则展开编辑器菜单 
                if (cellValuePresenter.Editor != null && cellValuePresenter.Editor.IsInEditMode)
                {
                    // Returns without calling the base handler, leaving the right-click to the
                    // editor in edit mode.
                    return;
                }
                //ctrl & shift 
                if (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Control
                    && System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Shift)
                    if (!cellValuePresenter.IsSelected
                        && !cellValuePresenter.Record.IsSelected
                        && !cellValuePresenter.IsFieldSelected)
                    {
                        SelectedItems.Records.Clear();
                        SelectedItems.Cells.Clear();
                    }
                // With the constructor's EditCell setting, the else branch runs and selects only
                // the cell; SelectCell selects and activates the whole record instead.
                if (!cellValuePresenter.Record.IsSelected)
                {
                    if (FieldSettings.CellClickAction == CellClickAction.SelectCell)
                    {
                        cellValuePresenter.Record.IsSelected = true;
                        cellValuePresenter.Record.IsActive = true;
                    }
                    else
                    {
                        cellValuePresenter.IsSelected = true;
                        cellValuePresenter.IsActive = true;
                    }
                }
            }
            else
            {
                //如果单击行 
                DataRecordPresenter rowPresenter = Utilities.GetAncestorFromType(originalSource, typeof(DataRecordPresenter), true) as DataRecordPresenter;
                if (rowPresenter != null)
                {
                    if (rowPresenter.Record != null)
                    {
                        if (rowPresenter.IsHeaderRecord || rowPresenter.IsFilterRecord)
                            return;
                        //如果该行未被选中 
                        if (SelectedItems.Records == null)
                        {
                            rowPresenter.Record.IsSelected = true;
                            rowPresenter.IsActive = true;
                        }
                        else
                            if (!SelectedItems.Records.Contains(rowPresenter.Record))
                            {
                                if (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Control
                                    && System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Shift)
                                    SelectedItems.Records.Clear();
                                rowPresenter.Record.IsSelected = true;
                                rowPresenter.IsActive = true;
                            }
                    }
                }
                else
                {
                    // A click outside any row clears records, cells and the active item; selected
                    // fields are kept.
                    SelectedItems.Records.Clear();
                    SelectedItems.Cells.Clear();
                    ActiveDataItem = null;
                }
            }
            base.OnPreviewMouseRightButtonDown(e);
        }
        #endregion Default ContexMenu and Commands

        #region Key Handle
        /// <summary> 
        /// 屏蔽回车换行，按tab键向后切换或者按shift+ enter向前切换， 
        /// 在DataGrid的PreviewKeyDown事件中处理，用来屏蔽InfragisticsDataGrid中回车换行效果 
        /// </summary> 
        /// <param name="e"></param> 
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Only a bare Enter is redirected; Shift+Enter and other combinations pass through
            // unchanged.
            if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None)
            {
                // Queued on the dispatcher so the tab move runs after the base grid has finished
                // handling the key; e is not marked handled, so the base still sees Enter.
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    ExecuteCommand(DataPresenterCommands.CellNextByTab);
                }));
            }
            base.OnPreviewKeyDown(e);
        }
        #endregion Key Handle

        #region Private Command

        /// <summary>
        /// Runs on every FieldLayoutInitializing, so each layout change builds a new menu and
        /// replaces the current ContextMenu.
        /// </summary>
        private void BuildDefalutContextMenu()
        {
            // Returns before touching _defaultContextMenu or ContextMenu, so an existing menu
            // stays in place.
            if (ContextMenuVisibility != Visibility.Visible)
                return;
            _defaultContextMenu = new ContextMenu();
            // Order of items here is the order shown: select all, select column, edit commands,
            // then clear, with separators between groups.
            _defaultContextMenu.Items.Add(new MenuItem()
            {
                Header = AOTResource.MODULE_EDITOR_CONTEXTMENU_SELECTALL,//@@Res
                InputGestureText = "Ctrl+A",
                Command = SelectAllCommand,
                CommandTarget = this
            });
            _defaultContextMenu.Items.Add(new Separator());
            _defaultContextMenu.Items.Add(new MenuItem()
            {
                Header = AOTResource.MODULE_EDITOR_CONTEXTMENU_SELECTCOLUMN,//@@Res
                InputGestureText = string.Empty,
                Command = SelectColumnCommand,
                CommandTarget = this
            });
        
            _defaultContextMenu.Items.Add(new Separator());
            _defaultContextMenu.Items.Add(new MenuItem()
            {
                Header = AOTResource.MODULE_EDITOR_CONTEXTMENU_CUT,//@@Res
                InputGestureText = "Ctrl+X",
                Command = CutCommand,
                CommandTarget = this,
                Icon = GetContextItemIcon("Cut16.ico")
            });
            _defaultContextMenu.Items.Add(new MenuItem()
            {
                Header = AOTResource.MODULE_EDITOR_CONTEXTMENU_COPY,//@@Res
                InputGestureText = "Ctrl+C",
                Command = CopyCommand,
                CommandTarget = this,
                Icon = GetContextItemIcon("Copy16.ico")
            });
            _defaultContextMenu.Items.Add(new MenuItem()
            {
                Header = AOTResource.MODULE_EDITOR_CONTEXTMENU_PASTE,//@@Res
                InputGestureText = "Ctrl+V",
                Command = PasteCommand,
                CommandTarget = this,
                Icon = GetContextItemIcon("Paste16.ico")
            });
            _defaultContextMenu.Items.Add(new MenuItem()
            {
                Header = AOTResource.MODULE_EDITOR_CONTEXTMENU_DELETE,//@@Res
                InputGestureText = "Del",
                Command = ApplicationCommands.Delete,
                CommandTarget = this,
                Icon = GetContextItemIcon("Delete16.ico")
            });
           
            _defaultContextMenu.Items.Add(new Separator());
            _defaultContextMenu.Items.Add(new MenuItem()
            {
                Header = AOTResource.MODULE_EDITOR_CONTEXTMENU_CLEAR,//@@Res
                InputGestureText = string.Empty,
                Command = ClearCommand,
                CommandTarget = this,
                Icon = GetContextItemIcon("Clear16.ico")
            });

            // Assigning the menu here makes it the menu the grid shows on right-click.
            this.ContextMenu = _defaultContextMenu;
        }
        private static System.Windows.Controls.Image GetContextItemIcon(string strImage)
        {
            Image img = new Image();
            // Builds a pack URI into this assembly's resources, so each icon must be compiled into
            // the assembly under Images/.
            string bmpPrefix = "pack://application:,,,/" + typeof(ISXamDataGrid).Assembly.FullName + ";component" + "/Images/";
            img.Source = new BitmapImage(new Uri(bmpPrefix + strImage));

            return img;
        }
        /// <summary> 
        /// CopyCommand执行事件处理 
        /// </summary> 
        protected static void CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Class bindings make the sender the grid itself, so the cast succeeds; the helper
            // does the work.
            GridCommandHelper.DoCopy(sender as ISXamDataGrid);
        }
        /// <summary> 
        /// CopyCommand是否可执行判断 
        /// </summary> 
        protected static void CopyCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ISXamDataGrid grid = sender as ISXamDataGrid;
            e.CanExecute = GridCommandHelper.CanCopy(grid);
        }
        /// <summary> 
        /// PasteCommand执行事件处理 
        /// </summary> 
        protected static void PasteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridCommandHelper.DoPaste(sender as ISXamDataGrid);
        }
        /// <summary> 
        /// PasteCommand是否可执行判断 
        /// </summary> 
        protected static void PasteCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ISXamDataGrid grid = sender as ISXamDataGrid;
            e.CanExecute = GridCommandHelper.CanPaste(grid);
        }

        /// <summary> 
        /// DeleteCommand执行事件处理 
        /// </summary> 
        protected static void DeleteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridCommandHelper.DoDelete(sender as ISXamDataGrid);
        }
        /// <summary> 
        /// DeleteCommand是否可执行判断 
        /// </summary> 
        protected static void DeleteCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ISXamDataGrid grid = sender as ISXamDataGrid;
            e.CanExecute = GridCommandHelper.CanDelete(grid);
        }
        
        /// <summary> 
        /// CutCommand执行事件处理 
        /// </summary> 
        protected static void CutCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridCommandHelper.DoCut(sender as ISXamDataGrid);
        }
        /// <summary> 
        /// CutCommand是否可执行判断 
        /// </summary> 
        protected static void CutCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ISXamDataGrid grid = sender as ISXamDataGrid;
            e.CanExecute = GridCommandHelper.CanCut(grid);
        }

        /// <summary> 
        /// ClearCommand执行事件处理 
        /// </summary> 
        protected static void ClearCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridCommandHelper.DoClear(sender as ISXamDataGrid);
        }
        /// <summary> 
        /// ClearCommand是否可执行判断 
        /// </summary> 
        protected static void ClearCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ISXamDataGrid grid = sender as ISXamDataGrid;
            e.CanExecute = GridCommandHelper.CanClear(grid);
        }
        /// <summary> 
        /// SelectAllCommand执行事件处理 
        /// </summary> 
        protected static void SelectAllCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Acts as a toggle: when everything is already selected, it clears cells, records and
            // fields; otherwise it adds every record to the selection.
            ISXamDataGrid grid = sender as ISXamDataGrid;
            if (grid.IsReady)
            {
                if (grid.IsAllSelected)
                {
                    grid.SelectedItems.Cells.Clear();
                    grid.SelectedItems.Records.Clear();
                    grid.SelectedItems.Fields.Clear();
                }
                else
                {
                    grid.SelectedItems.Records.AddRange(grid.Records.ToArray());
                }
            }
        }
        /// <summary> 
        /// SelectAllCommand是否可执行判断 
        /// </summary> 
        protected static void SelectAllCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ISXamDataGrid grid = sender as ISXamDataGrid;
            // Select-all is available whenever the grid has a data source with records, whatever
            // is currently selected.
            e.CanExecute = grid.IsReady;
        }

        /// <summary> 
        /// SelectColumnCommand执行事件处理 
        /// </summary> 
        protected static void SelectColumnCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridCommandHelper.DoSelectColumn(sender as ISXamDataGrid);
        }
        /// <summary> 
        /// SelectColumnCommand是否可执行判断 
        /// </summary> 
        protected static void SelectColumnCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ISXamDataGrid grid = sender as ISXamDataGrid;
            e.CanExecute = GridCommandHelper.CanSelectColumn(grid);
        }

        #endregion Private Command
    }
}
