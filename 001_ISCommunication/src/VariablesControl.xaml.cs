/*
 * Shows a Variables collection in an Infragistics data grid (xdg) and sends edited values back to
 * each row's variable. The constructor sets the grid-wide behavior once. Each time the Variables
 * property changes, OnVariablesChange picks one of two column layouts by the collection's runtime
 * type and adds it to the grid. Both layout builders take column widths from
 * ConfigurationData.CurrentConfiguration and labels from AOTResource. When a cell leaves edit
 * mode, Xdg_EditModeEnded filters on the field name and hands the cell text to the row's Variable.
 */
using IS.Communication;
using IS.Controls;
using IS.Helper;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using AspenTech.AspenOperatorTraining.Localization;

namespace IS.Communication
{
    /// <summary>
    /// Interaction logic for VariablesControl.xaml
    /// </summary>
    public partial class VariablesControl : UserControl
    {
        /// <summary>
        /// Defaults to null. WPF runs OnVariablesChanged only when the effective value really
        /// changes, so assigning the same collection again adds no second layout.
        /// </summary>
        public static readonly DependencyProperty VariablesProperty = DependencyProperty.Register("Variables", typeof(Variables), typeof(VariablesControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnVariablesChanged));

        public Variables Variables
        {
            get { return (Variables)GetValue(VariablesProperty); }
            set { SetValue(VariablesProperty, value); }
        }

        /// <summary>
        /// Static callback required by the dependency property metadata. It forwards to the
        /// instance method on the control whose property changed.
        /// </summary>
        static void OnVariablesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VariablesControl)d).OnVariablesChange(e);
        }

        /// <summary>
        /// Reads the new value through the Variables property rather than e.NewValue; both hold the
        /// same object while the callback runs.
        /// </summary>
        public void OnVariablesChange(DependencyPropertyChangedEventArgs e)
        {
            FieldLayout fl = null;
            // Hysys and APDynamics collections share one layout, and OPC and OPC UA share the
            // other. A null value matches no type and falls to the last branch, so no layout is
            // added.
            if (Variables is VariablesHysys || Variables is VariablesAPDynamics)
            {
                fl = this.CreateHysysFieldLayout();
            }
            else if (Variables is VariablesOpc || Variables is VariablesOpcUA)
            {
                fl = this.CreateOPCFieldLayout();
            }
            else
            {
                // Reached for null or any other Variables subtype. fl stays null, so the grid gets
                // no new layout.
                DebugOnly.NotImplemented();
            }

            // A layout is added each time Variables changes to a handled type. Its fields bind to
            // data item properties by Name.
            if (fl != null)
                xdg.FieldLayouts.Add(fl);
            // Repeats the constructor's setting after every change of collection.
            xdg.ContextMenuVisibility = Visibility.Collapsed;
        }

        public VariablesControl()
        {
            // Must run first, because xdg is created by the XAML.
            InitializeComponent();
            xdg.ContextMenuVisibility = Visibility.Collapsed;
            // Field-level settings here are defaults; a Field's own AllowEdit or Settings
            // overrides them. Fields that leave AllowEdit unset (DisplayValue, Historify)
            // therefore stay editable through the AllowEdit = true below.
            xdg.FieldSettings.AllowRecordFiltering = true;
            xdg.FieldSettings.CellClickAction = CellClickAction.SelectCell;
            xdg.FieldSettings.LabelClickAction = LabelClickAction.SortByMultipleFieldsTriState;
            // A cell does not enter edit mode just by becoming active, so selecting a cell with a
            // click does not start an edit.
            xdg.FieldSettings.IsAutoEditModeEnabled = false;
            xdg.FieldSettings.AllowEdit = true;
            xdg.FieldSettings.AllowFixing = AllowFieldFixing.NearOrFar;
            xdg.FieldLayoutSettings.FilterUIType = FilterUIType.FilterRecord;
            // Columns come only from the layouts built below; data item properties without a
            // matching Field are not shown.
            xdg.FieldLayoutSettings.AutoGenerateFields = false;
            xdg.FieldLayoutSettings.HighlightAlternateRecords = true;
            xdg.FieldLayoutSettings.AllowAddNew = false;
            xdg.FieldLayoutSettings.AllowDelete = false;
            // Row numbers follow each item's index in the source collection, so a variable keeps
            // its number when the grid is sorted or filtered.
            xdg.FieldLayoutSettings.RecordSelectorNumberType = RecordSelectorNumberType.DataItemIndex;
            xdg.FieldLayoutSettings.AllowClipboardOperations = AllowClipboardOperations.None;
            xdg.FieldLayoutSettings.FixedFieldUIType = FixedFieldUIType.Button;

            // This is the only path in this control by which a value edit reaches a Variable.
            xdg.EditModeEnded += Xdg_EditModeEnded;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Example: with a VariablesOpc collection, a user types 12.5 into a Value cell. The name
        /// check passes, DataItem is cast to Variable, and SetValue receives "12.5". An edit in
        /// Historify or any other column returns at the name check without calling SetValue.
        /// </summary>
        private void Xdg_EditModeEnded(object sender, EditModeEndedEventArgs e)
        {
            try
            {
                // Write-back keys on the field Name, so these strings must stay equal to the Names
                // given to the value fields in the layouts (DisplayValue, and Value for OPC).
                // Renaming those fields silently stops edits from reaching the variable.
                if (e.Cell.Field.Name != "DisplayValue" && e.Cell.Field.Name != "Value") return;

                // Returns quietly when the record is not backed by a Variable, such as a filter
                // record.
                Variable v = e.Cell.Record.DataItem as Variable;
                if (v == null) return;

                    // A cleared cell (null) is skipped, so the variable keeps its old value. Any
                    // other value is converted with ToString before being passed on.
                    if (e.Cell.Value != null)
                        v.SetValue(e.Cell.Value.ToString());

            }
            catch (System.Exception ex)
            {
                // Failures in the cast or in SetValue are logged here and not rethrown, so the
                // grid keeps running.
                Injection.WriteLine(ex);
            }

        }

        /// <summary>
        /// Builds the eleven columns used for Hysys and APDynamics variables. Field Name is the
        /// binding key to the data item property, and Tag repeats it.
        /// </summary>
        private FieldLayout CreateHysysFieldLayout()
        {
            FieldLayout fl = new FieldLayout();
            Field f;
            // Zero width plus Collapsed keeps ID bound but hidden.
            f = new Field { Name = "ID", Width = new FieldLength(0), Label = "ID", Tag = "ID", Visibility = System.Windows.Visibility.Collapsed };
            fl.Fields.Add(f);
            // Pinned to the near edge so the variable name stays visible while the other columns
            // scroll.
            f = new Field { Name = "Name", Width = new FieldLength(ConfigurationData.CurrentConfiguration.HysysVariableWidths.Name), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_HYSYS_LABELS_NAME, Tag = "Name", FixedLocation = FixedFieldLocation.FixedToNearEdge };
            f.AllowEdit = false;
            fl.Fields.Add(f);
            // Leaves AllowEdit unset, so the cell inherits the grid's AllowEdit = true. Its Name
            // must match the check in Xdg_EditModeEnded.
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.HysysVariableWidths.DisplayValue), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_HYSYS_LABELS_VALUE, Tag = "DisplayValue", Name = "DisplayValue" };
            fl.Fields.Add(f);
            // Mask and Format both use day-first order, a 24-hour clock and seconds, so input and
            // display agree.
            var df = new DateTimeField { Width = new FieldLength(ConfigurationData.CurrentConfiguration.HysysVariableWidths.Timestamp), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_HYSYS_LABELS_TIMESTAMP, Tag = "Timestamp", Name = "Timestamp", Mask = "dd/MM/yyyy HH:mm:ss", Format = "dd/MM/yyyy HH:mm:ss" };
            df.AllowEdit = false;
            fl.Fields.Add(df);
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.HysysVariableWidths.IsMaster), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_HYSYS_LABELS_IS_MASTER, Tag = "IsMaster", Name = "IsMaster" };
            f.AllowEdit = false;
            fl.Fields.Add(f);
            // This one FieldSettings instance is given to both Historify and DefaultValue, so
            // changing it changes both columns.
            FieldSettings fs = new FieldSettings();
            fs.CellClickAction = CellClickAction.SelectRecord;
            // Historify sets no AllowEdit, so it stays editable. However, Xdg_EditModeEnded
            // ignores edits in this column.
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.HysysVariableWidths.Historify), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_HYSYS_LABELS_HISTORIFY, Tag = "Historify", Name = "Historify", Settings = fs };
            fl.Fields.Add(f);
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.HysysVariableWidths.PAR2), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_HYSYS_LABELS_PAR2, Tag = "PAR2", Name = "PAR2" };
            f.AllowEdit = false;
            fl.Fields.Add(f);
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.HysysVariableWidths.HysysVar), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_HYSYS_LABELS_HYSYSVAR, Tag = "HysysVar", Name = "HysysVar" };
            f.AllowEdit = false;
            fl.Fields.Add(f);
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.HysysVariableWidths.HysysVarType), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_HYSYS_LABELS_HYSYSVARTYPE, Tag = "HysysVarType", Name = "HysysVarType" };
            f.AllowEdit = false;
            fl.Fields.Add(f);
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.HysysVariableWidths.HysysVarUnit), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_HYSYS_LABELS_HYSYSVARUNIT, Tag = "HysysVarUnit", Name = "HysysVarUnit" };
            f.AllowEdit = false;
            fl.Fields.Add(f);
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.HysysVariableWidths.IsConstant), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_HYSYS_LABELS_ISCONTANT, Tag = "IsConstant", Name = "IsConstant" };
            f.AllowEdit = false;
            fl.Fields.Add(f);
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.HysysVariableWidths.DefaultValue), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_HYSYS_LABELS_DEFAULTVALUE, Tag = "DefaultValue", Name = "DefaultValue" };
            f.AllowEdit = false;
            f.Settings = fs;
            fl.Fields.Add(f);

            return fl;
        }

        /// <summary>
        /// Builds the OPC and OPC UA columns. It differs from the Hysys layout in that the value
        /// column is bound to "Value" and StatusError replaces PAR2, giving twelve columns.
        /// </summary>
        private FieldLayout CreateOPCFieldLayout()
        {
            FieldLayout fl = new FieldLayout();
            Field f;
            f = new Field { Name = "ID", Width = new FieldLength(0), Label = "ID", Tag = "ID", Visibility = Visibility.Collapsed };
            fl.Fields.Add(f);
            f = new Field { Name = "Name", Width = new FieldLength(ConfigurationData.CurrentConfiguration.OPCVariableWidths.Name), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_OPC_LABELS_NAME, Tag = "Name", FixedLocation = FixedFieldLocation.FixedToNearEdge };
            f.AllowEdit = false;
            fl.Fields.Add(f);
            // The width still comes from the DisplayValue setting, but the field binds to Value.
            // Xdg_EditModeEnded accepts that name as well.
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.OPCVariableWidths.DisplayValue), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_OPC_LABELS_VALUE, Tag = "Value", Name = "Value" };
            f.AllowEdit = true;
            fl.Fields.Add(f);
            var df = new DateTimeField { Width = new FieldLength(ConfigurationData.CurrentConfiguration.OPCVariableWidths.Timestamp), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_OPC_LABELS_TIMESTAMP, Tag = "Timestamp", Name = "Timestamp", Mask = "dd/MM/yyyy HH:mm:ss", Format = "dd/MM/yyyy HH:mm:ss" };
            df.AllowEdit = false;
            fl.Fields.Add(df);
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.OPCVariableWidths.IsMaster), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_OPC_LABELS_IS_MASTER, Tag = "IsMaster", Name = "IsMaster" };
            f.AllowEdit = false;
            fl.Fields.Add(f);
            // As in the Hysys layout, this instance is shared by Historify and DefaultValue.
            FieldSettings fs = new FieldSettings();
            fs.CellClickAction = CellClickAction.SelectRecord;
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.OPCVariableWidths.Historify), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_OPC_LABELS_HISTORIFY, Tag = "Historify", Name = "Historify", Settings = fs };
            fl.Fields.Add(f);
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.OPCVariableWidths.StatusError), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_OPC_LABELS_STATUSERROR, Tag = "StatusError", Name = "StatusError" };
            f.AllowEdit = false;
            fl.Fields.Add(f);
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.OPCVariableWidths.HysysVar), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_OPC_LABELS_HYSYSVAR, Tag = "HysysVar", Name = "HysysVar" };
            f.AllowEdit = false;
            fl.Fields.Add(f);
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.OPCVariableWidths.HysysVarType), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_OPC_LABELS_HYSYSVARTYPE, Tag = "HysysVarType", Name = "HysysVarType" };
            f.AllowEdit = false;
            fl.Fields.Add(f);
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.OPCVariableWidths.HysysVarUnit), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_OPC_LABELS_HYSYSVARUNIT, Tag = "HysysVarUnit", Name = "HysysVarUnit" };
            f.AllowEdit = false;
            fl.Fields.Add(f);
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.OPCVariableWidths.IsConstant), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_OPC_LABELS_ISCONTANT, Tag = "IsConstant", Name = "IsConstant" };
            f.AllowEdit = false;
            fl.Fields.Add(f);
            f = new Field { Width = new FieldLength(ConfigurationData.CurrentConfiguration.OPCVariableWidths.DefaultValue), Label = AOTResource.COMMUNICATION_FORM_VARIABLESCONTROL_OPC_LABELS_DEFAULTVALUE, Tag = "DefaultValue", Name = "DefaultValue" };
            f.AllowEdit = false;
            f.Settings = fs;
            fl.Fields.Add(f);

            return fl;
        }

    }
}
