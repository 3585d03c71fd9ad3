/*
 * Shows a checkable grid of SelectTagClassBase items and, when OK is pressed, hands the ticked
 * ones to subscribers of CreateSelectedTagEvent. The caller's FieldLayout gets a leading IsChecked
 * checkbox field, and the grid's data source is bound to DataTables. Assigning DataTables
 * subscribes to each item's PropertyChanged, so an IsChecked change re-raises AllMembersAreChecked
 * for a select-all control to bind to. OnApplyTemplate then applies a style to the screen column
 * of that layout.
 */
using IS.Controls;
using IS.Core;
using IS.Helper;
using Infragistics.Windows.DataPresenter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using Unity;

namespace IS.Editor
{
    public partial class ISTagsSelectWindow : GlassWindow, INotifyPropertyChanged
    {
        public static readonly DependencyProperty DataTablesProperty =
            DependencyProperty.Register("DataTables",
            typeof(IEnumerable), typeof(ISTagsSelectWindow),
            new UIPropertyMetadata(OnDataTablesChanged));

        /// <summary>
        /// Holds the ticked items gathered by btnOk_Click, in grid record order.
        /// </summary>
        protected List<SelectTagClassBase> SelectItemList;

        public event CreateSelectedTagHandler CreateSelectedTagEvent;

        public IEnumerable DataTables
        {
            get { return (IEnumerable)GetValue(DataTablesProperty); }
            set { SetValue(DataTablesProperty, value); }
        }

        static void OnDataTablesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ISTagsSelectWindow)d).OnDataTablesChange(e);
        }

        /// <summary>
        /// Subscribes once per assignment, to the items present at that moment; items that are not
        /// SelectTagClassBase are skipped.
        /// </summary>
        private void OnDataTablesChange(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                foreach (var item in (e.NewValue as IEnumerable))
                {
                    var tagForSelect = item as SelectTagClassBase;
                    if (tagForSelect != null)
                        tagForSelect.PropertyChanged += new PropertyChangedEventHandler(Tag_PropertyChanged);
                }
            }
        }

        private void Tag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                OnPropertyChanged("AllMembersAreChecked");
            }
        }

        public ISTagsSelectWindow(FieldLayout fieldLayout)
            : base()
        {
            InitializeComponent();
            // fl refers to the caller's own FieldLayout, so the checkbox field is inserted into
            // that object; passing the same layout to a second window would insert a second field.
            FieldLayout fl = fieldLayout;

            // The tick of each row, which btnOk_Click reads.
            fl.Fields.Insert(0, new CheckBoxField() { Name = "IsChecked", Label = "" });
            xdg.FieldLayouts.Add(fl);
            xdg.ContextMenuVisibility = Visibility.Collapsed;
            xdg.UserSelectAllHeaderPrefixAreaStyle = false;
            // set default window help id in here
            SetValue(AOTHelpProvider.HelpIdProperty, "37");
            xdg.SetBinding(XamDataGrid.DataSourceProperty, new Binding()
            {
                Path = new PropertyPath("DataTables"),
                Source = this,
                Mode = BindingMode.OneWay
            });

        }

        /// <summary>
        /// Every item in DataTables must be a SelectTagClassBase, since both loops cast each item
        /// to that type.
        /// </summary>
        public bool? AllMembersAreChecked
        {
            get
            {
                // The loop stops at the first unticked item and returns false; when no item is
                // unticked, including when DataTables is empty, it returns true. For ticks true,
                // false, true, the loop ends at the second item with false.
                bool? areAllMembersChecked = null;
                bool hadUnchecked = false;
                foreach (SelectTagClassBase member in DataTables)
                {
                    if (member.IsChecked)
                        areAllMembersChecked = null;
                    else
                    {
                        areAllMembersChecked = false;
                        hadUnchecked = true;
                        break;
                    }
                }
                if (!hadUnchecked)
                    areAllMembersChecked = true;


                return areAllMembersChecked;
            }
            set
            {
                // A null from a tri-state checkbox changes nothing. True or false is copied onto
                // every item, and items that report IsChecked raise AllMembersAreChecked again
                // through Tag_PropertyChanged.
                if (!value.HasValue)
                    return;

                foreach (SelectTagClassBase member in DataTables)
                    member.IsChecked = value.Value;
            }
        }

        public override void OnApplyTemplate()
        {
            if (xdg.FieldLayouts != null &&
                xdg.FieldLayouts.Count > 0 &&
                xdg.FieldLayouts[0] != null)
            {
                foreach (var item in xdg.FieldLayouts[0].Fields)
                {
                    // The field named CurrentScreenString gets the screensStyle editor style;
                    // FindResource throws if that resource cannot be found.
                    if (item.Name == "CurrentScreenString")
                    {
                        (item as Infragistics.Windows.DataPresenter.ComboBoxField).EditorStyle = (Style)FindResource("screensStyle");
                    }
                }
            }

            base.OnApplyTemplate();
        }
    

    /// <summary>
    /// Collects the ticked rows in grid order, raises CreateSelectedTagEvent only when at least one
    /// row is ticked, and closes the window either way. If anything throws, the error is logged and
    /// the window stays open.
    /// </summary>
    private void btnOk_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (xdg != null && xdg.Records != null && xdg.Records.Count > 0)
                {
                    SelectItemList = new List<SelectTagClassBase>();
                    foreach (var record in xdg.Records)
                    {
                        var dataRecord = record as DataRecord;
                        var item = dataRecord.DataItem as SelectTagClassBase;
                        if (item != null && item.IsChecked == true)
                        {
                            SelectItemList.Add(item);
                        }

                    }
                }

                if (CreateSelectedTagEvent != null && SelectItemList != null && SelectItemList.Count > 0)
                {
                    CreateSelectedTagEvent(SelectItemList);
                }

                Close();
            }
            catch (Exception if_ex)
            {
                Injection.WriteLine(if_ex);
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        #endregion
    }
}
