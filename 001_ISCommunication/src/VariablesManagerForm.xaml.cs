/*
 * A user control around an Infragistics data grid that lists variables with their value, timestamp
 * and status. The user can type a new value only into the value cell, and only for a variable
 * whose status allows it. The constructor sets up grid behaviour and the edit handlers. Setting
 * Variables to a VariablesManager adds a flat field layout and a hierarchical one, and applying
 * the template attaches cell styles by field name. A finished edit of the value cell is passed as
 * a string to the variable's SetValue.
 */
using AspenTech.AspenOperatorTraining.Localization;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using IS.Helper;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IS.Communication
{
    /// <summary>
    /// Interaction logic for VariablesManagerForm.xaml
    /// </summary>
    public partial class VariablesManagerForm : UserControl
    {
        public static readonly DependencyProperty VariablesProperty = DependencyProperty.Register("Variables",
            typeof(Variables), typeof(VariablesManagerForm), new FrameworkPropertyMetadata(null, OnVariablesChanged));

        public Variables Variables
        {
            get { return (Variables)GetValue(VariablesProperty); }
            set { SetValue(VariablesProperty, value); }
        }

        public VariablesManagerForm()
        {
            InitializeComponent();
            this.InitDataGrid();
        }

        private static void OnVariablesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VariablesManagerForm)d).OnVariablesChange(e);
        }

        public void OnVariablesChange(DependencyPropertyChangedEventArgs e)
        {
            // Setting the property to null, or to the same instance, does nothing. Every other
            // change appends two more layouts to FieldLayouts and leaves the existing ones in
            // place.
            if (e.OldValue != e.NewValue && e.NewValue != null)
            {
                // Only a VariablesManager gets layouts. Any other type goes to
                // DebugOnly.NotImplemented and gets no fields from this method.
                if (this.Variables is VariablesManager)
                {
                    FieldLayout fl = this.CreateFieldLayout();
                    this.xdg.FieldLayouts.Add(fl);

                    FieldLayout flh = this.CreateHierarchicalFieldLayout();
                    this.xdg.FieldLayouts.Add(flh);
                }
                else
                {
                    DebugOnly.NotImplemented();
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Styles go only to the first layout, which is the flat one when the layouts were
            // added in order. Fields are matched by Name, so renaming a field in CreateFieldLayout
            // needs a matching change here. If no layout exists yet, only the record presenter
            // style below is set.
            if (this.xdg.FieldLayouts != null && this.xdg.FieldLayouts.Count > 0 && this.xdg.FieldLayouts[0] != null)
            {
                foreach (Field field in this.xdg.FieldLayouts[0].Fields)
                {
                    if (field.Name == "DisplayValue")
                    {
                        // FindResource throws when a key cannot be found, so each of these style
                        // keys must be defined in the control's resources or higher up.
                        field.CellValuePresenterStyle = (Style)this.FindResource("VariableManagerForm_DisplayValueStyle");
                    }
                    else if (field.Name == "Timestamp")
                    {
                        field.CellValuePresenterStyle = (Style)this.FindResource("VariableManagerForm_TimestampStyle");
                    }
                    else if (field.Name == "StatusError")
                    {
                        field.CellValuePresenterStyle = (Style)this.FindResource("VariableManagerForm_StatusErrorStyle");
                    }
                }
            }
            // This style is set whether or not any layout exists, and it applies through the
            // grid-wide settings.
            this.xdg.FieldLayoutSettings.DataRecordPresenterStyle = (Style)this.FindResource("VariableManagerForm_ExpandableStyle");
        }

        private void Xdg_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            if (e.Cell.Field.Name != "DisplayValue")
            {
                return;
            }

            Variable variable = e.Cell.Record.DataItem as Variable;
            // An edit ends with no change when the cell value is null or the record's item is not
            // a Variable.
            if (variable == null || e.Cell.Value == null)
            {
                return;
            }

            // ToString means SetValue always receives text, whatever type the cell holds; a
            // numeric 12.5, for example, arrives as the string form of 12.5.
            variable.SetValue(e.Cell.Value.ToString());
        }

        private void Xdg_EditModeStarting(object sender, EditModeStartingEventArgs e)
        {
            // Filter-row cells must stay editable so criteria can be typed into any column. This
            // check comes first because the DisplayValue rule below would otherwise block them.
            if (e.Cell.Record is FilterRecord)
            {
                e.Cancel = false;
                return;
            }

            if (e.Cell.Field.Name != "DisplayValue")
            {
                e.Cancel = true;
                return;
            }

            Variable variable = e.Cell.Record.DataItem as Variable;

            if (variable == null)
            {
                e.Cancel = true;
                return;
            }

            Boolean modifiable = false;
            // Only Good and Dirty variables accept a new value. Bad, NotFound and every other
            // status cancel the edit, so no write is attempted.
            switch (variable.Status)
            {
                case VariableStatus.Good:
                case VariableStatus.Dirty:
                    modifiable = true;
                    break;

                case VariableStatus.Bad:
                case VariableStatus.NotFound:
                    modifiable = false;
                    break;

                default:
                    modifiable = false;
                    break;
            }


            if (!modifiable)
            {
                e.Cancel = true;
                return;
            }

            e.Cancel = false;
        }

        private void InitDataGrid()
        {
            // These grid-wide defaults apply to both layouts unless a layout or a field overrides
            // them. The hierarchical layout overrides filtering, and the non-value fields override
            // editing.
            xdg.ContextMenuVisibility = Visibility.Collapsed;
            xdg.FieldSettings.AllowRecordFiltering = true;
            xdg.FieldSettings.CellClickAction = CellClickAction.SelectCell;
            xdg.FieldSettings.LabelClickAction = LabelClickAction.SortByMultipleFieldsTriState;
            xdg.FieldSettings.IsAutoEditModeEnabled = false;
            xdg.FieldSettings.AllowEdit = true;
            xdg.FieldSettings.ExpandableFieldRecordHeaderDisplayMode = ExpandableFieldRecordHeaderDisplayMode.NeverDisplayHeader;

            xdg.FieldLayoutSettings.FilterUIType = FilterUIType.FilterRecord;
            // With field generation off, the grid shows only the fields built in CreateFieldLayout
            // and CreateHierarchicalFieldLayout.
            xdg.FieldLayoutSettings.AutoGenerateFields = false;
            xdg.FieldLayoutSettings.HighlightAlternateRecords = true;
            xdg.FieldLayoutSettings.AllowAddNew = false;
            xdg.FieldLayoutSettings.AllowDelete = false;
            xdg.FieldLayoutSettings.RecordSelectorNumberType = RecordSelectorNumberType.None;
            xdg.FieldLayoutSettings.AllowClipboardOperations = AllowClipboardOperations.None;

            //want explicit OPC Write as this will be Simulator and/or User calculation values
            xdg.EditModeEnded += Xdg_EditModeEnded;
            xdg.EditModeStarting += Xdg_EditModeStarting;
        }

        /// <summary>
        /// Builds the top-level layout. Its value field leaves AllowEdit unset and so inherits the
        /// grid's AllowEdit of true. That makes it the only editable column, still subject to the
        /// status check in Xdg_EditModeStarting.
        /// </summary>
        private FieldLayout CreateFieldLayout()
        {
            FieldLayout fl = new FieldLayout();
            Field field = new Field();
            field.Name = "Name";
            field.Width = new FieldLength(200);
            field.Label = AOTResource.COMMUNICATION_FORM_VARIABLESMANAGERFORM_LABELS_NAME;
            field.Tag = "Name";
            field.AllowEdit = false;
            fl.Fields.Add(field);

            field = new Field();
            field.Width = new FieldLength(200);
            field.Label = AOTResource.COMMUNICATION_FORM_VARIABLESMANAGERFORM_LABELS_VALUE;
            field.Tag = "DisplayValue";
            field.Name = "DisplayValue";
            fl.Fields.Add(field);

            DateTimeField timeStampField = new DateTimeField();
            timeStampField.Width = new FieldLength(200);
            timeStampField.Label = AOTResource.COMMUNICATION_FORM_VARIABLESMANAGERFORM_LABELS_TIMESTAMP;
            timeStampField.Tag = "Timestamp";
            timeStampField.Name = "Timestamp";
            // Mask and Format both show the timestamp as day/month/year with 24-hour time to the
            // second and no milliseconds.
            timeStampField.Mask = "dd/MM/yyyy HH:mm:ss";
            timeStampField.Format = "dd/MM/yyyy HH:mm:ss";
            timeStampField.AllowEdit = false;
            fl.Fields.Add(timeStampField);

            field = new Field();
            field.Width = new FieldLength(200);
            field.Label = AOTResource.COMMUNICATION_FORM_VARIABLESMANAGERFORM_LABELS_STATUS;
            field.Tag = "StatusError";
            field.Name = "StatusError";
            field.AllowEdit = false;
            fl.Fields.Add(field);

            //This field is used to have an ExpandResource (special button to expand all with two or more fields) in all the records, because the others fields don't allow it for this reason
            //and the code is looking for an only ExpandResource for the Hierarchical fields
            field = new Field();
            field.Width = new FieldLength(200);
            field.Label = "Variables";
            field.Tag = "Variables";
            field.Name = "Variables";
            field.AllowEdit = false;
            fl.Fields.Add(field);

            return fl;
        }

        /// <summary>
        /// Builds the second layout, used for the hierarchical records. Unlike the flat layout, its
        /// value field is read-only and its name field is NameMaster.
        /// </summary>
        private FieldLayout CreateHierarchicalFieldLayout()
        {
            FieldLayout fl = new FieldLayout();
            Field field = new Field();
            field.Name = "NameMaster";
            field.Width = new FieldLength(200);
            field.Label = AOTResource.COMMUNICATION_FORM_VARIABLESMANAGERFORM_LABELS_NAME;
            field.Tag = "NameMaster";
            field.AllowEdit = false;
            fl.Fields.Add(field);

            field = new Field();
            field.Width = new FieldLength(200);
            field.Label = AOTResource.COMMUNICATION_FORM_VARIABLESMANAGERFORM_LABELS_VALUE;
            field.Tag = "DisplayValue";
            field.Name = "DisplayValue";
            field.AllowEdit = false;
            fl.Fields.Add(field);

            DateTimeField timeStampField = new DateTimeField();
            timeStampField.Width = new FieldLength(200);
            timeStampField.Label = AOTResource.COMMUNICATION_FORM_VARIABLESMANAGERFORM_LABELS_TIMESTAMP;
            timeStampField.Tag = "Timestamp";
            timeStampField.Name = "Timestamp";
            timeStampField.Mask = "dd/MM/yyyy HH:mm:ss";
            timeStampField.Format = "dd/MM/yyyy HH:mm:ss";
            timeStampField.AllowEdit = false;
            fl.Fields.Add(timeStampField);

            field = new Field();
            field.Width = new FieldLength(200);
            field.Label = AOTResource.COMMUNICATION_FORM_VARIABLESMANAGERFORM_LABELS_STATUS;
            field.Tag = "StatusError";
            field.Name = "StatusError";
            field.AllowEdit = false;
            fl.Fields.Add(field);

            // Switches off filtering for this layout only, overriding the grid-wide setting, and
            // places the labels in a separate header.
            fl.FieldSettings.AllowRecordFiltering = false;
            fl.Settings.LabelLocation = LabelLocation.SeparateHeader;
            return fl;
        }
    }
}
