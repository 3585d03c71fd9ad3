/*
 * Implements the copy, cut, paste, clear, delete and export commands for ISXamDataGrid. The Can*
 * methods decide whether a command is enabled from the selection, read-only fields and clipboard
 * contents, and the Do* methods carry the command out. Copy turns the selection into tab-separated
 * rows joined by CRLF, taking bound cell values through ToString and three named unbound fields
 * through GetUnboundCellValue. Paste and import go the other way: text is split into lines, each
 * line is parsed into a Tag, SimStream, Alarm, DynamicVariable or StaticVariable, and the result
 * is copied with BeReplaced into selected or newly added items. DoCut depends on the static
 * lastCopyFailed flag, which DoCopy sets, so the copy has to run before the clear.
 */
using AspenTech.AspenOperatorTraining.Infrastructure;
using AspenTech.AspenOperatorTraining.Localization;
using Infragistics.Windows.DataPresenter;
using IS.Core;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Xml;

namespace IS.Controls
{
    /// <summary>
    /// Stateless apart from lastCopyFailed; every method takes the grid it works on and reads its
    /// selection directly through the DataPresenterBase cast.
    /// </summary>
    public static class GridCommandHelper
    {
        /// <summary>
        /// Shared by every grid because it is static. DoCopy resets it to false and sets it only
        /// when both clipboard writes fail, and DoCut reads it right after its own DoCopy call to
        /// decide whether to clear.
        /// </summary>
        private static bool lastCopyFailed;

        /// <summary>
        /// Enabled for any selection, whether records, cells or fields; read-only fields do not
        /// matter here because copying leaves the grid unchanged.
        /// </summary>
        internal static bool CanCopy(ISXamDataGrid xdg)
        {
            if (xdg.HasSelection)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Clear and cut share CheckCommand, so both are disabled as soon as any affected cell
        /// belongs to a read-only field.
        /// </summary>
        internal static bool CanClear(ISXamDataGrid xdg)
        {
            return CheckCommand(xdg);
        }
        internal static bool CanCut(ISXamDataGrid xdg)
        {
            return CheckCommand(xdg);
        }

        /// <summary>
        /// When the grid is not ready, or it has neither a record nor a cell selected, only the
        /// clipboard is checked. With records or cells selected, every field touched must be
        /// writable, and the clipboard text is not checked at all. IsReadOnly is nullable, and a
        /// null value counts as writable.
        /// </summary>
        internal static bool CanPaste(ISXamDataGrid xdg)
        {
            if (xdg.IsReady)
            {
                if (!xdg.IsRecordSelected && !xdg.IsCellSelected)
                {
                    return CanBePaste(xdg);
                }
                //copy fields to records
                if (xdg.IsRecordSelected)
                {
                    // A record selection is refused if any cell of any selected record sits in a
                    // read-only field.
                    foreach (Record rec in ((DataPresenterBase)xdg).SelectedItems.Records)
                    {
                        foreach (Cell cell in ((DataRecord)rec).Cells)
                        {
                            if (cell.Field.IsReadOnly != null)
                            {
                                if (cell.Field.IsReadOnly.Value == true)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    // Reached only when every cell of every selected record is writable.
                    return true;
                }
                else if (xdg.IsCellSelected)
                {
                    //copy cells to cells
                    foreach (Cell cell in ((DataPresenterBase)xdg).SelectedItems.Cells)
                    {
                        if (cell.Field.IsReadOnly != null)
                        {
                            if (cell.Field.IsReadOnly.Value == true)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }
            else
            {
                return CanBePaste(xdg);
            }
            return false;
        }

        /// <summary>
        /// True only when the clipboard holds a data object that lists the plain-text format; the
        /// grid argument is not consulted.
        /// </summary>
        private static bool CanBePaste(ISXamDataGrid xdg)
        {
            IDataObject idata = Clipboard.GetDataObject();
            if (idata == null)
            {
                return false;
            }
            string[] formats = idata.GetFormats();
            if (formats == null || formats.Length == 0)
            {
                return false;
            }
            return formats.Contains(DataFormats.Text);
        }

        /// <summary>
        /// Delete needs whole records selected; a selection made only of cells keeps the command
        /// disabled even though DoDelete can handle cells.
        /// </summary>
        internal static bool CanDelete(ISXamDataGrid xdg)
        {
            if (xdg.HasSelection && xdg.IsRecordSelected)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Column selection is built from selected cells, so at least one cell must be selected.
        /// </summary>
        internal static bool CanSelectColumn(ISXamDataGrid xdg)
        {
            if (xdg.HasSelection && xdg.IsCellSelected)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Requires a selection. A record selection checks every cell of every selected record, a
        /// cell selection checks only the selected cells, and a selection of neither kind, such as
        /// fields only, returns false. Any field whose IsReadOnly has the value true disables the
        /// command.
        /// </summary>
        private static bool CheckCommand(ISXamDataGrid xdg)
        {
            if (xdg.HasSelection)
            {
                if (xdg.IsRecordSelected)
                {
                    foreach (Record rec in ((DataPresenterBase)xdg).SelectedItems.Records)
                    {
                        foreach (Cell cell in ((DataRecord)rec).Cells)
                        {
                            if (cell.Field.IsReadOnly != null)
                            {
                                if (cell.Field.IsReadOnly.Value == true)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    return true;
                }
                else if (xdg.IsCellSelected)
                {
                    foreach (Cell cell in ((DataPresenterBase)xdg).SelectedItems.Cells)
                    {
                        if (cell.Field.IsReadOnly != null)
                        {
                            if (cell.Field.IsReadOnly.Value == true)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Picks one text layout from the selection: selected fields give whole columns under a
        /// header row, cells alone give a grid of cell values, and records alone give whole rows.
        /// Fields are tested first and win even when cells or records are also selected. When no
        /// branch fits, or the text is empty, an empty data object is still written, so the
        /// clipboard ends up without text.
        /// </summary>
        internal static void DoCopy(ISXamDataGrid xdg)
        {
            DataPresenterBase.SelectedItemHolder selItems = ((DataPresenterBase)xdg).SelectedItems;

            DataObject dataObj = new DataObject();
            // Clearing happens before the new text is built, so text from an earlier copy does not
            // remain after this one.
            Clipboard.Clear();

            if (selItems.Fields != null && selItems.Fields.Count > 0)//copy column to grid
            {
                // Column copy covers every record in the grid for the selected fields, not only
                // the selected records.
                string text = GetSelColumnsContent(xdg);
                if (!string.IsNullOrEmpty(text))
                {
                    dataObj.SetData(DataFormats.Text, text);
                }
            }
            else if (xdg.IsCellSelected && !xdg.IsRecordSelected)//cell
            {
                // The cell branch needs cells without records; a mixed selection of both reaches
                // none of these branches.
                string text = GetSelectedCellContext(xdg);
                if (!string.IsNullOrEmpty(text))
                {
                    dataObj.SetData(DataFormats.Text, text);
                }
            }
            else if (xdg.IsRecordSelected && !xdg.IsCellSelected)//record
            {
                string headers = string.Empty;
                // Headers are added only when the whole grid is selected. GetAllHeadersText
                // returns null or "" when it finds no header, and then only the row text is used.
                if (xdg.IsAllSelected)
                {
                    headers = GetAllHeadersText(xdg);
                }
                string text = GetSelectedRecordsText(xdg);
                if (string.IsNullOrEmpty(headers))
                {
                    dataObj.SetData(DataFormats.Text, text);
                }
                else
                {
                    // Example: headers "Name\tUnit" and one row "T1\tkg" give
                    // "Name\tUnit\r\nT1\tkg".
                    dataObj.SetData(DataFormats.Text, headers + "\r\n" + text);
                }
            }
            // Reset before the write, so DoCut sees only the outcome of this copy.
            lastCopyFailed = false;
            try
            {
                // Passing true asks the clipboard to keep the data after the application exits.
                Clipboard.SetDataObject(dataObj, true);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                try
                { Clipboard.SetDataObject(dataObj, true); }
                catch { lastCopyFailed = true; }
            }
        }
        /// <summary>
        /// Copies whole columns: one header line from the selected visible fields, then one body
        /// line for every record in the grid. Example with fields Name and Value over two records:
        /// "Name\tValue\r\nT1\t5\r\nT2\t7". Unbound fields without a known header are left out of
        /// the header line. When no header is found at all, the result starts with "\r\n".
        /// </summary>
        private static string GetSelColumnsContent(ISXamDataGrid xdg)
        {
            string headerText = string.Empty;
            string bodyText = string.Empty;
            bool isFirstLine = true;

            foreach (Field item in ((DataPresenterBase)xdg).SelectedItems.Fields)//column include Unbound data
            {
                if (item.Visibility == Visibility.Visible)
                {
                    string itemValue = string.Empty;
                    // Bound fields always yield their label, so only unbound fields can drop out
                    // of the header line.
                    if (GetUnboundFieldHeader(xdg, item, ref itemValue))
                    {
                        if (string.IsNullOrEmpty(headerText))
                        {
                            headerText = itemValue;
                        }
                        else
                        {
                            headerText += "\t" + itemValue;
                        }
                    }
                }
            }
            // Walks the grid's Records collection rather than the selection, so each column is
            // copied in full.
            foreach (Record item in ((DataPresenterBase)xdg).Records)
            {
                if (isFirstLine)
                {
                    // isFirstLine avoids a leading CRLF before the first body line.
                    bodyText = GetSameRecordCellsContent(xdg, item, ((DataPresenterBase)xdg).SelectedItems.Fields);
                    isFirstLine = false;
                }
                else
                {
                    bodyText += "\r\n" + GetSameRecordCellsContent(xdg, item, ((DataPresenterBase)xdg).SelectedItems.Fields);
                }
            }
            // The separator is added even when the body is empty, so a grid with no records gives
            // the header line followed by CRLF.
            return headerText + "\r\n" + bodyText;
        }

        /// <summary>
        /// Builds one tab-joined line for a single record, limited to the given fields and in their
        /// order. Hidden fields are skipped, bound values use ToString with null written as empty,
        /// and unbound cells count only when GetUnboundCellValue knows the field. The cast assumes
        /// the record is a DataRecord.
        /// </summary>
        private static string GetSameRecordCellsContent(ISXamDataGrid xdg, Record record, SelectedFieldCollection fields)
        {
            //SUT-82377 AOT : Nullreference exception when cutting on property grid cell.
            var arrText = new List<string>();

            foreach (Field field in fields)
            {
                if (field.Visibility != Visibility.Visible)
                {
                    continue;
                }
                // The indexer looks the cell up by field. A null cell is skipped instead of being
                // written as an empty column, so a line can hold fewer values than the header.
                Cell cell = (record as DataRecord).Cells[field];
                if (cell != null)
                {
                    if (field.BindingType == BindingType.Unbound)
                    {
                        string tmpCell = string.Empty;
                        if (GetUnboundCellValue(xdg, cell, ref tmpCell))
                        {
                            arrText.Add(tmpCell);
                        }
                    }
                    else
                    {
                        // A null value still takes a column as "", which keeps later values
                        // aligned with their headers.
                        arrText.Add(cell.Value == null ? string.Empty : cell.Value.ToString());
                    }
                }
            }

            return string.Join("\t", arrText);
        }

        /// <summary>
        /// Lays the selected cells out as rows: consecutive cells from the same record are joined
        /// with tabs, and a change of record starts a new line. Example: cells A1 and B1 from
        /// record 1 followed by A2 from record 2 give "A1\tB1\r\nA2". Order follows the selection
        /// collection, so cells that alternate between records produce one line per change.
        /// </summary>
        private static string GetSelectedCellContext(ISXamDataGrid xdg)
        {
            bool firstRow = true;
            DataRecord firstRecord = null;
            List<string> row = new List<string>();
            List<string> valueText = new List<string>();
            foreach (Cell cell in ((DataPresenterBase)xdg).SelectedItems.Cells)
            {
                // firstRow is true only when this cell's record differs from the record of the
                // last kept cell. The first cell keeps firstRow false because firstRecord is still
                // null.
                if (firstRecord == null || firstRecord == cell.Record) firstRow = false;
                else firstRow = true;
                string tmpCell = string.Empty;

                if (cell.Field.BindingType == BindingType.Unbound)
                {
                    // An unbound cell with no known value is dropped. The continue also skips the
                    // firstRecord update, so the next cell is compared against the record of the
                    // last kept cell.
                    if (!GetUnboundCellValue(xdg, cell, ref tmpCell))
                        continue;
                }
                else
                    tmpCell = (cell.Value == null ? string.Empty : cell.Value.ToString());

                // On a record change the finished row is flushed into valueText, and a new row
                // starts with this cell.
                if (firstRow)
                {
                    string val = string.Join("\t", row);
                    valueText.Add(val);
                    row.Clear();
                    row.Add(tmpCell);
                }
                else
                {
                    row.Add(tmpCell);
                }

                // Remembered only after the cell is stored, so only cells that were kept drive
                // line breaks.
                firstRecord = cell.Record;
            }
            string tmp = string.Empty;
            // With a single record no line was ever flushed, so the open row is the whole result.
            // Otherwise the flushed lines are joined and the last open row is appended.
            if (valueText.Count == 0)
            {
                tmp = string.Join("\t", row);
            }
            else
            {
                tmp = string.Join("\r\n", valueText);
                if (row.Count != 0)
                {
                    string strLast = string.Join("\t", row);
                    tmp += "\r\n" + strLast;
                }
            }
            return tmp;
        }

        /// <summary>
        /// Builds the tab-separated header line from the first field layout only, in field order,
        /// skipping hidden fields and unbound fields without a known header. Returns "" when the
        /// grid has no layouts and null when no header is collected, because headerText starts as
        /// null.
        /// </summary>
        public static string GetAllHeadersText(ISXamDataGrid xdg)
        {
            if (((DataPresenterBase)xdg).FieldLayouts.Count == 0) return "";
            string headerText = null;
            foreach (Field item in ((DataPresenterBase)xdg).FieldLayouts[0].Fields)
            {
                if (item.Visibility == Visibility.Visible)
                {
                    string itemValue = string.Empty;
                    if (GetUnboundFieldHeader(xdg, item, ref itemValue))
                    {
                        if (string.IsNullOrEmpty(headerText))
                        {
                            headerText = itemValue;
                        }
                        else
                        {
                            headerText += "\t" + itemValue;
                        }
                    }
                }
            }
            return headerText;
        }


        /// <summary>
        /// Turns each selected record into one tab-joined line of its visible cells, then joins the
        /// lines with CRLF. An unbound cell with no known value is skipped, so that row is one
        /// column shorter. Example: records [T1, kg] and [T2, m] give "T1\tkg\r\nT2\tm"; an empty
        /// selection gives "".
        /// </summary>
        private static string GetSelectedRecordsText(ISXamDataGrid xdg)
        {
            List<List<string>> records = new List<List<string>>();
            foreach (DataRecord record in ((DataPresenterBase)xdg).SelectedItems.Records)
            {
                List<string> row = new List<string>();
                foreach (Cell cell in record.Cells)//SUT-82370 all cells
                {
                    if (cell.Field.Visibility == Visibility.Visible)
                    {
                        string tmpCell = string.Empty;
                        if (cell.Field.BindingType == BindingType.Unbound)
                        {
                            if (!GetUnboundCellValue(xdg, cell, ref tmpCell))
                                continue;
                        }
                        else
                            tmpCell = (cell.Value == null ? string.Empty : cell.Value.ToString());

                        row.Add(tmpCell);
                    }
                }
                // A record with no visible cells still adds an empty row, which becomes a blank
                // line in the text.
                records.Add(row);
            }
            string text = "";
            foreach (List<string> item in records)
            {
                string strValue = string.Join("\t", item);
                if (string.IsNullOrEmpty(text))
                {
                    text = strValue + "\r\n";
                }
                else
                {
                    text += strValue + "\r\n";
                }
            }
            // Every line is followed by CRLF, and only the final pair is removed here, so the
            // result matches joining the lines with CRLF.
            if (text.EndsWith("\r\n"))
                text = text.Remove(text.Length - 2);
            return text;
        }

        /// <summary>
        /// Routes paste by selection. For the Default grid type, the grid's own Paste command
        /// handles record selections. For other types, a record selection overwrites the selected
        /// items from the clipboard through DoPasteRecordToSel. Cell selections always go to the
        /// built-in command, and with nothing selected the clipboard rows are appended as new items
        /// through DoPasteRecord.
        /// </summary>
        internal static void DoPaste(ISXamDataGrid xdg)
        {
            DataPresenterBase.SelectedItemHolder selItems = ((DataPresenterBase)xdg).SelectedItems;
            try
            {
                if (xdg.IsRecordSelected)
                {
                    if (xdg.GridItemType == ISXamDataGrid.ItemType.Default)
                    {
                        ((DataPresenterBase)xdg).ExecuteCommand(DataPresenterCommands.Paste);
                    }
                    else
                    {
                        // Typed grids paste by parsing text into model objects, not by setting
                        // cell values, so each item's own conversion rules apply.
                        DoPasteRecordToSel(xdg, selItems);
                    }
                }
                else if (xdg.IsCellSelected)
                {
                    if (xdg.GridItemType == ISXamDataGrid.ItemType.Default)
                    {
                        ((DataPresenterBase)xdg).ExecuteCommand(DataPresenterCommands.Paste);
                    }
                    else
                    {
                        ((DataPresenterBase)xdg).ExecuteCommand(DataPresenterCommands.Paste);
                    }
                }
                else
                {
                    DoPasteRecord(xdg);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static void DoPasteCells(ISXamDataGrid xdg, DataPresenterBase.SelectedItemHolder selItems)
        {
            try
            {
                string strPaste = Clipboard.GetText();
                if (string.IsNullOrEmpty(strPaste))
                {
                    return;
                }

                if (!ValidateAndPasteToSelCells(xdg, strPaste, selItems))
                {
                    MessageBox.Show(AOTResource.MESSAGE_DATAGRID_PASTE_ERROR, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static bool ValidateAndPasteToSelCells(ISXamDataGrid xdg, string context, DataPresenterBase.SelectedItemHolder selItems)
        {
            bool success = false;
            if (((DataPresenterBase)xdg).SelectedItems.Cells != null && ((DataPresenterBase)xdg).SelectedItems.Cells.Count > 0)
            {
                foreach (Cell cell in ((DataPresenterBase)xdg).SelectedItems.Cells)
                {
                    if (!cell.IsUnbound)
                    {
                        cell.Value = "";
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Reads the clipboard text and hands it to ValidateAndPasteToSel. Empty text leaves
        /// everything unchanged. A false result, meaning a line failed to parse or the grid type
        /// has no case there, shows the paste-error message.
        /// </summary>
        private static void DoPasteRecordToSel(ISXamDataGrid xdg, DataPresenterBase.SelectedItemHolder selItems)
        {
            try
            {
                string strPaste = Clipboard.GetText();
                if (string.IsNullOrEmpty(strPaste))
                {
                    return;
                }

                if (!ValidateAndPasteToSel(xdg, strPaste, selItems))
                {
                    MessageBox.Show(AOTResource.MESSAGE_DATAGRID_PASTE_ERROR, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Overwrites the selected records in selection order: parsed item i goes into selected
        /// record i. When more items are parsed than records are selected, the remainder are added
        /// to the data source as new items. Example: two selected tag rows and three pasted lines
        /// give two overwritten tags and one new tag. With fewer items than selected records, the
        /// remaining records stay unchanged. Grid types without a case, such as Stream, leave
        /// success false.
        /// </summary>
        private static bool ValidateAndPasteToSel(ISXamDataGrid xdg, string context, DataPresenterBase.SelectedItemHolder selItems)
        {
            bool success = false;

            switch (xdg.GridItemType)
            {
                case ISXamDataGrid.ItemType.Tag:

                    // success is false if any line failed to parse, but the lines that did parse
                    // are still pasted.
                    List<Tag> tags = ValidateTagAndConvert(context, ref success);
                    if (tags.Count > selItems.Records.Count)
                    {
                        for (int i = 0; i < selItems.Records.Count; i++)
                        {
                            // The selected record's DataItem is overwritten in place, so the grid
                            // keeps the same row objects.
                            DoPasteTag((selItems.Records[i] as DataRecord).DataItem, tags[i]);
                        }
                        for (int i = selItems.Records.Count; i < tags.Count; i++)
                        {
                            // The data source is cast to Tags on each pass. If it is not a Tags
                            // collection, the extra items are dropped without notice.
                            var itemSource = ((DataPresenterBase)xdg).DataSource as Tags;
                            if (itemSource != null)
                            {
                                // New tags are checked against the data source by ID, Name and
                                // HysysVar. A duplicate is logged as a warning and skipped, while
                                // the overwrite loop above does no such check.
                                if (itemSource.IsDuplicated(tags[i].ID, tags[i].Name, tags[i].HysysVar))
                                {
                                    Logs.CurrentLog.AddNew(string.Format("{0,-8} cannot be imported because it already exists in the tags.", tags[i].Name), LogType.Warning);
                                    continue;
                                }
                                // AddNew(true) creates the item in the collection first, and
                                // BeReplaced then fills it from the pasted tag.
                                DoPasteTag(itemSource.AddNew(true), tags[i]);
                            }
                        }
                    }
                    else
                    {
                        // Here tags.Count is at most the number of selected records, so every
                        // index has a record.
                        for (int i = 0; i < tags.Count; i++)
                        {
                            DoPasteTag((selItems.Records[i] as DataRecord).DataItem, tags[i]);
                        }
                    }
                    break;

                case ISXamDataGrid.ItemType.Alarm:
                    // Alarms are parsed against the project's tags, which the Alarm constructor
                    // receives.
                    List<Alarm> alarms = ValidateAlarmAndConvert(context, ref success, xdg._project.Tags);
                    if (alarms.Count > selItems.Records.Count)
                    {
                        for (int i = 0; i < selItems.Records.Count; i++)
                        {
                            DoPasteAlarm((selItems.Records[i] as DataRecord).DataItem, alarms[i]);
                        }
                        // Unlike tags, extra alarms are added with no duplicate check.
                        for (int i = selItems.Records.Count; i < alarms.Count; i++)
                        {
                            var itemSource = ((DataPresenterBase)xdg).DataSource as Alarms;
                            if (itemSource != null)
                            {
                                DoPasteAlarm(itemSource.AddNew(true), alarms[i]);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < alarms.Count; i++)
                        {
                            DoPasteAlarm((selItems.Records[i] as DataRecord).DataItem, alarms[i]);
                        }
                    }
                    break;

                case ISXamDataGrid.ItemType.TrendCurve:
                    // Trend items are also parsed against the project's tags.
                    List<DynamicVariable> trends = ValidateTrendAndConvert(context, ref success, xdg._project.Tags);
                    if (trends.Count > selItems.Records.Count)
                    {
                        for (int i = 0; i < selItems.Records.Count; i++)
                        {
                            DoPasteTrend((selItems.Records[i] as DataRecord).DataItem, trends[i]);
                        }
                        for (int i = selItems.Records.Count; i < trends.Count; i++)
                        {
                            var itemSource = ((DataPresenterBase)xdg).DataSource as ObservableCollection<DynamicVariable>;
                            if (itemSource != null)
                            {
                                // A new DynamicVariable is built against the project's tags and
                                // added to the collection before BeReplaced fills it.
                                DynamicVariable obj = new DynamicVariable(xdg._project.Tags);
                                itemSource.Add(obj);
                                DoPasteTrend(obj, trends[i]);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < trends.Count; i++)
                        {
                            DoPasteTrend((selItems.Records[i] as DataRecord).DataItem, trends[i]);
                        }
                    }
                    break;

                case ISXamDataGrid.ItemType.MapCurve:
                    // Map parsing needs no tag collection; its lines carry a name and an XML
                    // points block.
                    List<StaticVariable> maps = ValidateMapAndConvert(context, ref success);
                    if (maps.Count > selItems.Records.Count)
                    {
                        for (int i = 0; i < selItems.Records.Count; i++)
                        {
                            DoPasteMap((selItems.Records[i] as DataRecord).DataItem, maps[i]);
                        }
                        for (int i = selItems.Records.Count; i < maps.Count; i++)
                        {
                            var itemSource = ((DataPresenterBase)xdg).DataSource as StaticVariables;
                            if (itemSource != null)
                            {
                                // Extra maps come from AddNewStaticVariable on a StaticVariables
                                // source; any other source type drops them.
                                DoPasteMap(itemSource.AddNewStaticVariable(), maps[i]);
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < maps.Count; i++)
                        {
                            DoPasteMap((selItems.Records[i] as DataRecord).DataItem, maps[i]);
                        }
                    }
                    break;

            }
            return success;
        }

        /// <summary>
        /// Appends clipboard rows as new items when nothing is selected; an empty clipboard does
        /// nothing. One trailing CRLF is removed before parsing.
        /// </summary>
        private static void DoPasteRecord(ISXamDataGrid xdg)
        {
            try
            {
                string strPaste = Clipboard.GetText();
                if (string.IsNullOrEmpty(strPaste))
                {
                    return;
                }
                //SUT-71830  An empty row is created after paste from prop to tag
                if (strPaste.EndsWith("\r\n"))
                    strPaste = strPaste.Remove(strPaste.Length - 2);

                // A false result means at least one line failed to parse; the valid lines were
                // already added when the message appears.
                if (!ValidateAndPaste(xdg, strPaste))
                {
                    MessageBox.Show(AOTResource.MESSAGE_DATAGRID_PASTE_ERROR, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Parses the text for the grid's item type and adds one new item per parsed line, filling
        /// it with BeReplaced. With isInsert, new tags, streams and alarms are moved to just after
        /// the last selected record, while trend and map items are always appended at the end.
        /// success comes from the parser and is false when any line failed, but the lines that
        /// parsed are still added.
        /// </summary>
        private static bool ValidateAndPaste(ISXamDataGrid xdg, string context, bool isInsert = false)
        {
            bool success = false;

            ISXamDataGrid.ItemType itemType = xdg.GridItemType;
            int idxInsert = 0;
            int addedCount = 0;
            if (isInsert == true)
            {
                // isInsert needs at least one selected record; the index of the last record in the
                // selection is the anchor for insertion.
                idxInsert = xdg.SelectedItems.Records[xdg.SelectedItems.Records.Count - 1].Index;
            }

            switch (itemType)
            {
                case ISXamDataGrid.ItemType.Tag:
                    // Nothing is added for a tag line that failed to parse, so the number of new
                    // rows can be smaller than the number of lines.
                    List<Tag> tags = ValidateTagAndConvert(context, ref success);
                    for (int i = 0; i < tags.Count; i++)
                    {
                        var itemSource = ((DataPresenterBase)xdg).DataSource as Tags;
                        if (itemSource != null)
                        {
                            //replace duplicated tag
                            if (itemSource.IsDuplicated(tags[i], true))
                            {
                                // When IsDuplicated(tag, true) reports a match, the line is logged
                                // as replaced and no new tag is created. addedCount does not grow,
                                // so the next inserted tag takes the free position.
                                Logs.CurrentLog.AddNew(string.Format("{0,-8} is replaced.", tags[i].Name), LogType.Warning);
                                continue;
                            }

                            // AddNew receives whether the pasted name is empty.
                            Tag newAddedTag = itemSource.AddNew(string.IsNullOrEmpty(tags[i].Name));
                            if (isInsert == true)
                            {
                                // Each new tag goes directly after the previous one. Example: with
                                // the last selected index 4 and three new tags, they are moved to
                                // 5, 6 and 7.
                                itemSource.Move(itemSource.IndexOf(newAddedTag), idxInsert + addedCount + 1);
                                addedCount++;
                            }
                            DoPasteTag(newAddedTag, tags[i]);
                        }
                    }
                    break;
                case ISXamDataGrid.ItemType.Stream:
                    List<SimStream> streams = ValidateStreamAndConvert(context, ref success);
                    for (int i = 0; i < streams.Count; i++)
                    {
                        var itemSource = ((DataPresenterBase)xdg).DataSource as SimStreams;
                        if (itemSource != null)
                        {
                            SimStream stream = itemSource.AddNew(string.IsNullOrEmpty(streams[i].Name));
                            if (isInsert == true)
                            {
                                // Streams use i instead of a counter; this gives the same
                                // positions because no stream line is skipped in this loop.
                                itemSource.Move(itemSource.IndexOf(stream), idxInsert + i + 1);
                            }
                            DoPasteStream(stream, streams[i]);
                        }
                    }
                    break;

                case ISXamDataGrid.ItemType.Alarm:
                    List<Alarm> alarms = ValidateAlarmAndConvert(context, ref success, xdg._project.Tags);
                    for (int i = 0; i < alarms.Count; i++)
                    {
                        var itemSource = ((DataPresenterBase)xdg).DataSource as Alarms;
                        if (itemSource != null)
                        {
                            //replace duplicated alarm
                            if (itemSource.IsDuplicated(alarms[i].ID, alarms[i], true))
                            {
                                Logs.CurrentLog.AddNew(string.Format("{0,-8} is replaced.", alarms[i].Name), LogType.Warning);
                                continue;
                            }

                            Alarm alarm = itemSource.AddNew(string.IsNullOrEmpty(alarms[i].Name));
                            if (isInsert == true)
                            {
                                // Same placement rule as tags: each new alarm goes after the
                                // previously inserted one.
                                itemSource.Move(itemSource.IndexOf(alarm), idxInsert + addedCount + 1);
                                addedCount++;
                            }
                            DoPasteAlarm(alarm, alarms[i]);
                        }
                    }
                    break;

                case ISXamDataGrid.ItemType.TrendCurve:
                    List<DynamicVariable> trends = ValidateTrendAndConvert(context, ref success, xdg._project.Tags);
                    for (int i = 0; i < trends.Count; i++)
                    {
                        var itemSource = ((DataPresenterBase)xdg).DataSource as ObservableCollection<DynamicVariable>;
                        if (itemSource != null)
                        {
                            DynamicVariable variable = new DynamicVariable(xdg._project.Tags);
                            itemSource.Add(variable);
                            DoPasteTrend(variable, trends[i]);
                        }
                    }
                    break;

                case ISXamDataGrid.ItemType.MapCurve:
                    List<StaticVariable> maps = ValidateMapAndConvert(context, ref success);
                    for (int i = 0; i < maps.Count; i++)
                    {
                        // The map case looks for an ObservableCollection of StaticVariable. A
                        // source of any other type adds nothing, but success still reports the
                        // parse result.
                        var itemSource = ((DataPresenterBase)xdg).DataSource as ObservableCollection<StaticVariable>;
                        if (itemSource != null)
                        {
                            StaticVariable variable = new StaticVariable();
                            itemSource.Add(variable);
                            DoPasteMap(variable, maps[i]);
                        }
                    }
                    break;

            }
            return success;
        }

        /// <summary>
        /// Splits the text into CRLF lines and each line into values on tab or comma, then lets
        /// Tag.ConvertToTag parse them. Empty lines are skipped, so "T1\tA\r\n\r\nT2,B" yields two
        /// tags. A comma inside a value splits it as well. A failing line sets success to false but
        /// does not stop the rest. success is set to true first, so every call starts with a fresh
        /// result.
        /// </summary>
        private static List<Tag> ValidateTagAndConvert(string context, ref bool success)
        {
            success = true;
            List<Tag> tags = new List<Tag>();
            String[] lines = Regex.Split(context, "\r\n");
            if (lines == null || lines.Length == 0)
            {
                return tags;
            }
            String[] values = lines[0].Split(new char[] { '\t', ',' });
            if (values == null || values.Length == 0)
            {
                return tags;
            }

            foreach (var line in lines)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    values = line.Split(new char[] { '\t', ',' });

                    Tag tag = new Tag();

                    // A failed conversion sets success to false and leaves that line out of the
                    // list.
                    if (!tag.ConvertToTag(values))
                    {
                        success = false;
                    }
                    else
                    {
                        tags.Add(tag);
                    }
                }
            }

            return tags;
        }
        /// <summary>
        /// Copies the pasted tag into the target with BeReplaced. Nothing happens if either
        /// argument is null or the target is not a Tag.
        /// </summary>
        private static void DoPasteTag(object dataItem, Tag pasteTag)
        {
            if (dataItem == null || pasteTag == null)
                return;
            Tag tag = dataItem as Tag;
            if (tag != null)
            {
                tag.BeReplaced(pasteTag);
            }
        }

        /// <summary>
        /// Stream parsing mirrors tag parsing: CRLF lines, tab-or-comma values,
        /// SimStream.ConvertToStream per line, blank lines skipped, and failures recorded without
        /// stopping.
        /// </summary>
        private static List<SimStream> ValidateStreamAndConvert(string context, ref bool success)
        {
            success = true;
            List<SimStream> streams = new List<SimStream>();
            String[] lines = Regex.Split(context, "\r\n");
            if (lines == null || lines.Length == 0)
            {
                return streams;
            }
            String[] values = lines[0].Split(new char[] { '\t', ',' });
            if (values == null || values.Length == 0)
            {
                return streams;
            }

            foreach (var line in lines)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    values = line.Split(new char[] { '\t', ',' });

                    SimStream stream = new SimStream();

                    if (!stream.ConvertToStream(values))
                    {
                        success = false;
                    }
                    else
                    {
                        streams.Add(stream);
                    }
                }
            }

            return streams;
        }
        /// <summary>
        /// Copies into the target stream with BeReplaced; null arguments or a non-stream target are
        /// ignored.
        /// </summary>
        private static void DoPasteStream(object dataItem, SimStream pasteStream)
        {
            if (dataItem == null || pasteStream == null)
                return;
            SimStream stream = dataItem as SimStream;
            if (stream != null)
            {
                stream.BeReplaced(pasteStream);
            }
        }

        /// <summary>
        /// Alarm parsing splits on tab only, so commas stay inside values. Each Alarm is built
        /// against the given tags. A null tags collection yields an empty list with success left
        /// true, so callers show no error and paste nothing.
        /// </summary>
        private static List<Alarm> ValidateAlarmAndConvert(string context, ref bool success, Tags tags)
        {
            success = true;
            List<Alarm> alarms = new List<Alarm>();
            if (tags == null)
            {
                return alarms;
            }
            String[] lines = Regex.Split(context, "\r\n");
            if (lines == null || lines.Length == 0)
            {
                return alarms;
            }
            String[] values = lines[0].Split(new char[] { '\t' });
            if (values == null || values.Length == 0)
            {
                return alarms;
            }

            foreach (var line in lines)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    values = line.Split(new char[] { '\t' });

                    Alarm alarm = new Alarm(tags);
                    // A failing alarm line sets success to false and continues with the next line.
                    if (!alarm.ConvertToAlarm(values))
                    {
                        success = false;
                        continue;
                    }
                    alarms.Add(alarm);
                }
            }

            return alarms;
        }
        /// <summary>
        /// Copies into the target alarm with BeReplaced; null arguments or a non-alarm target are
        /// ignored.
        /// </summary>
        private static void DoPasteAlarm(object dataItem, Alarm pasteAlarm)
        {
            if (dataItem == null || pasteAlarm == null)
                return;
            Alarm alarm = dataItem as Alarm;
            if (alarm != null)
            {
                alarm.BeReplaced(pasteAlarm);
                return;
            }
        }

        /// <summary>
        /// Trend parsing splits on tab only and builds each DynamicVariable against the given tags.
        /// Failed lines set success to false and are skipped.
        /// </summary>
        private static List<DynamicVariable> ValidateTrendAndConvert(string context, ref bool success, IS.Core.Tags tags)
        {
            success = true;
            String[] lines = Regex.Split(context, "\r\n");
            if (lines == null || lines.Length == 0)
            {
                return null;
            }
            String[] values = lines[0].Split(new char[] { '\t' });
            if (values == null || values.Length == 0)
            {
                return null;
            }
            List<DynamicVariable> variables = new List<DynamicVariable>();
            foreach (var line in lines)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    values = line.Split(new char[] { '\t' });

                    DynamicVariable variable = new DynamicVariable(tags);
                    if (!variable.ConvertToVariable(values))
                    {
                        success = false;
                        continue;
                    }
                    variables.Add(variable);
                }
            }

            return variables;
        }
        /// <summary>
        /// Copies into the target DynamicVariable with BeReplaced; null arguments or another item
        /// type are ignored.
        /// </summary>
        private static void DoPasteTrend(object dataItem, DynamicVariable pasteDynamicVariable)
        {
            if (dataItem == null || pasteDynamicVariable == null)
                return;
            DynamicVariable variable = dataItem as DynamicVariable;
            if (variable != null)
            {
                variable.BeReplaced(pasteDynamicVariable);
                return;
            }
        }

        /// <summary>
        /// Parses map-curve text made of a name line followed by an XML points block. Any line that
        /// starts with neither "&lt;Point" nor "&lt;/Points&gt;" begins a new variable with that
        /// name. Lines starting with "&lt;Point", which includes an opening "&lt;Points&gt;" line,
        /// are collected, and "&lt;/Points&gt;" closes the block, which is then parsed into the
        /// variable's Points before the variable is added. A name line with no points block
        /// produces no item. Example: "M1\t", "&lt;Points&gt;", "&lt;Point .../&gt;",
        /// "&lt;/Points&gt;" give one variable named "M1".
        /// </summary>
        private static List<StaticVariable> ValidateMapAndConvert(string context, ref bool success)
        {
            success = true;
            String[] lines = Regex.Split(context, "\r\n");
            if (lines == null || lines.Length == 0)
            {
                return new List<StaticVariable>();
            }

            List<StaticVariable> variables = new List<StaticVariable>();
            List<string> strPoints = new List<string>();
            StaticVariable variable = null;
            foreach (var line in lines)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    if (!line.StartsWith("<Point") && !line.StartsWith("</Points>"))
                    {
                        variable = new StaticVariable();
                        // Clearing here drops points from an unclosed block before the new name
                        // line.
                        strPoints.Clear();
                        string newName = line;//SUT-75459 AOT Copy from variablea EditorName Title and past on variable b Editor Name Title is pasted with an extra tab
                        // Only one trailing tab is removed; any other trailing whitespace stays in
                        // the name.
                        if (newName.EndsWith("\t"))
                        {
                            newName = newName.Remove(newName.Length - 1);
                        }
                        variable.Name = newName;
                    }
                    else if (line.StartsWith("<Point"))
                    {
                        // Point lines are kept verbatim, so the XML must arrive one element per
                        // line for the prefix checks to work.
                        strPoints.Add(line);
                    }
                    else if (line.StartsWith("</Points>"))
                    {
                        strPoints.Add(line);
                        // The collected lines are joined with CRLF behind an XML declaration so
                        // XmlDocument can load them; DocumentElement is then the outermost
                        // collected element.
                        string tmp = ("<?xml version=\"1.0\" encoding=\"UTF - 8\"?>" + (string.Join("\r\n", strPoints)));
                        XmlDocument xmldoc = new XmlDocument();
                        // With a null XmlResolver, loading does not fetch external resources named
                        // in the text.
                        xmldoc.XmlResolver = null;
                        xmldoc.LoadXml(tmp);
                        XmlElement element = xmldoc.DocumentElement;
                        // If a points block arrives before any name line, a nameless variable is
                        // created for it.
                        if (variable == null)
                        {
                            variable = new StaticVariable();
                        }
                        if (variable.Points != null)
                        {
                            variable.Points.Deserialize(element);
                        }
                        // A variable is added only when its points block closes.
                        variables.Add(variable);
                    }
                    else
                    {
                        return new List<StaticVariable>();
                    }
                }
            }
            return variables;
        }
        /// <summary>
        /// Copies into the target StaticVariable with BeReplaced; null arguments or another item
        /// type are ignored.
        /// </summary>
        private static void DoPasteMap(object dataItem, StaticVariable pasteStaticVariable)
        {
            if (dataItem == null || pasteStaticVariable == null)
                return;
            StaticVariable variable = dataItem as StaticVariable;
            if (variable != null)
            {
                variable.BeReplaced(pasteStaticVariable);
                return;
            }
        }

        /// <summary>
        /// Selects the owning record of each selected cell, then runs DeleteSelectedDataRecords, so
        /// a cell selection removes whole rows.
        /// </summary>
        internal static void DoDelete(ISXamDataGrid xdg)
        {
            if (xdg.SelectedItems.Cells != null && xdg.SelectedItems.Cells.Count > 0)
            {
                foreach (Cell item in ((DataPresenterBase)xdg).SelectedItems.Cells)
                {
                    item.Record.IsSelected = true;
                }
            }

            ((DataPresenterBase)xdg).ExecuteCommand(DataPresenterCommands.DeleteSelectedDataRecords);
        }

        /// <summary>
        /// Empties the collection behind a ListCollectionView data source, choosing the collection
        /// type from GridItemType; any other grid type loses its data source altogether. A data
        /// source that is not a ListCollectionView is left untouched, and a source collection of an
        /// unexpected type is not cleared.
        /// </summary>
        internal static void DeleteAllRecords(ISXamDataGrid xdg)
        {
            var view = ((DataPresenterBase)xdg).DataSource as ListCollectionView;
            if (view == null)
            {
                return;
            }
            if (xdg.GridItemType == ISXamDataGrid.ItemType.Tag)
            {
                Tags tags = view.SourceCollection as Tags;
                if (tags != null)
                {
                    tags.Clear();
                }
            }
            else if (xdg.GridItemType == ISXamDataGrid.ItemType.Alarm)
            {
                Alarms alarms = view.SourceCollection as Alarms;
                if (alarms != null)
                {
                    alarms.Clear();
                }
            }
            else if (xdg.GridItemType == ISXamDataGrid.ItemType.TrendCurve || xdg.GridItemType == ISXamDataGrid.ItemType.MapCurve)
            {
                // Trend and map grids both expect a Variables source collection.
                Variables trends = view.SourceCollection as Variables;
                if (trends != null)
                {
                    trends.Clear();
                }
            }
            else
            {
                ((DataPresenterBase)xdg).DataSource = null;
            }
        }
        /// <summary>
        /// A record selection clears each item's content through the typed DoClear overload, and a
        /// cell selection then runs the grid's ClearCellContents. Both run when records and cells
        /// are selected together.
        /// </summary>
        internal static void DoClear(ISXamDataGrid xdg)
        {
            DataPresenterBase.SelectedItemHolder selItems = ((DataPresenterBase)xdg).SelectedItems;
            try
            {
                if (selItems.Records != null && selItems.Records.Count > 0)
                {
                    DoClear(xdg, selItems, xdg.GridItemType);
                }
                if (selItems.Cells != null && selItems.Cells.Count > 0) //only if user selects some cell.
                {
                    ((DataPresenterBase)xdg).ExecuteCommand(DataPresenterCommands.ClearCellContents);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Clears the items behind the selected records by calling Clear on each Tag, Alarm,
        /// DynamicVariable or StaticVariable, so the records stay in the grid but lose their
        /// content. If the first selected record is not a DataRecord or has no data item, nothing
        /// is cleared. For other grid types, the grid's ClearCellContents command runs once for
        /// each selected record that has a data item.
        /// </summary>
        private static void DoClear(ISXamDataGrid xdg, DataPresenterBase.SelectedItemHolder selItems, ISXamDataGrid.ItemType itemtype)
        {
            try
            {
                DataRecord record = selItems.Records[0] as DataRecord;
                if (record == null || record.DataItem == null)
                    return;
                Type itemType = record.DataItem.GetType();
                for (int i = 0; i < selItems.Records.Count; i++)
                {
                    // Records after the first are cast without a check; a null data item is
                    // skipped.
                    object obj = (selItems.Records[i] as DataRecord).DataItem;
                    if (obj != null)
                    {
                        if (itemtype == ISXamDataGrid.ItemType.Tag)
                        {
                            Tag tag = obj as Tag;
                            if (tag != null)
                            {
                                tag.Clear();
                            }
                        }
                        else if (itemtype == ISXamDataGrid.ItemType.Alarm)
                        {
                            Alarm alarm = obj as Alarm;
                            if (alarm != null)
                            {
                                alarm.Clear();
                            }
                        }
                        else if (itemtype == ISXamDataGrid.ItemType.TrendCurve)
                        {
                            DynamicVariable variable = obj as DynamicVariable;
                            if (variable != null)
                            {
                                variable.Clear();
                            }
                        }
                        else if (itemtype == ISXamDataGrid.ItemType.MapCurve)
                        {
                            StaticVariable variable = obj as StaticVariable;
                            if (variable != null)
                            {
                                variable.Clear();
                            }
                        }
                        else
                        {
                            ((DataPresenterBase)xdg).ExecuteCommand(DataPresenterCommands.ClearCellContents);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Copies before clearing, so the clipboard holds the values as they were. If the
        /// clipboard write fails, nothing is cleared.
        /// </summary>
        internal static void DoCut(ISXamDataGrid xdg)
        {
            DoCopy(xdg);
            // The clear is skipped only when both clipboard writes failed; a copy that produced no
            // text still counts as success.
            if (lastCopyFailed)
            {
                return;
            }
            DoClear(xdg);
        }

        /// <summary>
        /// Adds the field of each selected cell to the selected fields. A following DoCopy then
        /// takes the whole-column branch, because it checks Fields first.
        /// </summary>
        internal static void DoSelectColumn(ISXamDataGrid xdg)
        {
            foreach (Cell cell in ((DataPresenterBase)xdg).SelectedItems.Cells)
            {
                ((DataPresenterBase)xdg).SelectedItems.Fields.Add(cell.Field);
            }
        }

        private static bool AddNewRecord(ISXamDataGrid xdg)
        {
            if (xdg.GridItemType == ISXamDataGrid.ItemType.Tag)
            {
                var view = ((DataPresenterBase)xdg).DataSource as ListCollectionView;
                if (view == null)
                {
                    return false;
                }
                Tags tags = view.SourceCollection as Tags;
                if (tags != null)
                {
                    tags.AddNew(true);
                    return true;
                }
            }
            else if (xdg.GridItemType == ISXamDataGrid.ItemType.Alarm)
            {
                var view = ((DataPresenterBase)xdg).DataSource as ListCollectionView;
                if (view == null)
                {
                    return false;
                }
                Alarms alarms = view.SourceCollection as Alarms;
                if (alarms != null)
                {
                    alarms.AddNew(true);
                    return true;
                }
            }
            else if (xdg.GridItemType == ISXamDataGrid.ItemType.TrendCurve)
            {
                DynamicVariables variables = ((DataPresenterBase)xdg).DataSource as DynamicVariables;
                if (variables == null)
                {
                    return false;
                }
                variables.AddNew();
                return true;
            }
            else if (xdg.GridItemType == ISXamDataGrid.ItemType.MapCurve)
            {
                StaticVariables variables = ((DataPresenterBase)xdg).DataSource as StaticVariables;
                if (variables == null)
                {
                    return false;
                }
                variables.AddNew();
                return true;
            }

            return false;
        }

        /// <summary>
        /// 0 - selected records, or all records when none is selected; 1 - all records; 2 - selected records only
        /// </summary>
        public static string GetExportRecordsText(ISXamDataGrid xdg, int exportMode)
        {
            // records stays null for any exportMode other than 0, 1 or 2, and the method then
            // returns "".
            List<List<string>> records = null;
            if (exportMode == 0)
            {
                // Mode 0 falls back to every record when the selection is empty, so it never
                // returns the no-selection message.
                if (((DataPresenterBase)xdg).SelectedItems.Records == null || ((DataPresenterBase)xdg).SelectedItems.Records.Count == 0)
                {
                    records = GetExportAllRecords(xdg);
                }
                else
                {
                    records = GetExportSelectedRecords(xdg);
                }
            }
            else if (exportMode == 1)
            {
                records = GetExportAllRecords(xdg);
            }
            else if (exportMode == 2)
            {
                if (((DataPresenterBase)xdg).SelectedItems.Records == null || ((DataPresenterBase)xdg).SelectedItems.Records.Count == 0)
                {
                    // In mode 2 with nothing selected, Tag and Alarm grids return a localized
                    // message string in place of data, so a caller must tell the two apart. Other
                    // grid types go on with the empty selection and get "".
                    if (xdg.GridItemType == ISXamDataGrid.ItemType.Tag)
                    {
                        return AOTResource.MESSAGE_EDITOR_NO_SELECTED_TAGS_EXPORT;
                    }
                    else if (xdg.GridItemType == ISXamDataGrid.ItemType.Alarm)
                    {
                        return AOTResource.MESSAGE_EDITOR_NO_SELECTED_ALARMS_EXPORT;
                    }
                }
                records = GetExportSelectedRecords(xdg);
            }
            if (records == null)
            {
                return "";
            }
            string text = "";
            // Rows are joined with tabs and CRLF, and the trailing CRLF is removed. Example: rows
            // [T1, kg] and [T2, m] give "T1\tkg\r\nT2\tm".
            foreach (List<string> item in records)
            {
                string strValue = string.Join("\t", item);
                if (string.IsNullOrEmpty(text))
                {
                    text = strValue + "\r\n";
                }
                else
                {
                    text += strValue + "\r\n";
                }
            }
            if (text.EndsWith("\r\n"))
                text = text.Remove(text.Length - 2);
            return text;
        }
        /// <summary>
        /// Builds one list of visible cell texts per record in the grid, using the same rules as
        /// GetSelectedRecordsText: null values become "" and unknown unbound cells are dropped.
        /// </summary>
        private static List<List<string>> GetExportAllRecords(ISXamDataGrid xdg)
        {
            List<List<string>> records = new List<List<string>>();
            foreach (DataRecord record in ((DataPresenterBase)xdg).Records)
            {
                List<string> row = new List<string>();
                foreach (Cell cell in record.Cells)
                {
                    if (cell.Field.Visibility == Visibility.Visible)
                    {
                        string tmpCell = string.Empty;
                        if (cell.Field.BindingType == BindingType.Unbound)
                        {
                            if (!GetUnboundCellValue(xdg, cell, ref tmpCell))
                                continue;
                        }
                        else
                            tmpCell = (cell.Value == null ? string.Empty : cell.Value.ToString());

                        row.Add(tmpCell);
                    }
                }
                records.Add(row);
            }
            return records;
        }

        /// <summary>
        /// Same as GetExportAllRecords but only over the selected records, in selection order.
        /// </summary>
        private static List<List<string>> GetExportSelectedRecords(ISXamDataGrid xdg)
        {
            List<List<string>> records = new List<List<string>>();
            foreach (DataRecord record in ((DataPresenterBase)xdg).SelectedItems.Records)
            {
                List<string> row = new List<string>();
                foreach (Cell cell in record.Cells)
                {
                    if (cell.Field.Visibility == Visibility.Visible)
                    {
                        string tmpCell = string.Empty;
                        if (cell.Field.BindingType == BindingType.Unbound)
                        {
                            if (!GetUnboundCellValue(xdg, cell, ref tmpCell))
                                continue;
                        }
                        else
                            tmpCell = (cell.Value == null ? string.Empty : cell.Value.ToString());

                        row.Add(tmpCell);
                    }
                }
                records.Add(row);
            }
            return records;
        }

        /// <summary>
        /// Supplies text for the three unbound fields the grids know: PI_Definition on Tag grids,
        /// Editor on MapCurve grids as PointsString, and Color on TrendCurve grids as ColorString.
        /// Returns false for any other field or when the record's item is not of the expected type,
        /// and callers then leave the cell out of the row.
        /// </summary>
        private static bool GetUnboundCellValue(ISXamDataGrid xdg, Cell cell, ref string cellValue)
        {
            if (xdg.GridItemType == ISXamDataGrid.ItemType.Tag)
            {
                if (cell.Field.Name == "PI_Definition")  //PI_Definition is unbounddata.
                {
                    Tag tag = cell.Record.DataItem as Tag;
                    if (tag != null)
                    {
                        cellValue = tag.PI_Definition;
                        return true;
                    }
                }
            }
            else if (xdg.GridItemType == ISXamDataGrid.ItemType.MapCurve)
            {
                if (cell.Field.Name == "Editor")
                {
                    StaticVariable point = cell.Record.DataItem as StaticVariable;
                    if (point != null)
                    {
                        cellValue = point.PointsString;
                        return true;
                    }
                }
            }
            else if (xdg.GridItemType == ISXamDataGrid.ItemType.TrendCurve)
            {
                if (cell.Field.Name == "Color")
                {
                    DynamicVariable point = cell.Record.DataItem as DynamicVariable;
                    if (point != null)
                    {
                        cellValue = point.ColorString;
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Bound fields use their Label text. The same three unbound fields use the object in
        /// Field.Tag as their header, and only when it is set. Anything else returns false and gets
        /// no header column.
        /// </summary>
        private static bool GetUnboundFieldHeader(ISXamDataGrid xdg, Field field, ref string headerValue)
        {
            if (field.BindingType != BindingType.Unbound)
            {
                headerValue = field.Label.ToString();
                return true;
            }

            if (xdg.GridItemType == ISXamDataGrid.ItemType.Tag)
            {
                if (field.Name == "PI_Definition" && field.Tag != null)  //PI_Definition is unbounddata.
                {
                    headerValue = field.Tag.ToString();
                    return true;
                }
            }
            else if (xdg.GridItemType == ISXamDataGrid.ItemType.MapCurve)
            {
                if (field.Name == "Editor" && field.Tag != null)
                {
                    headerValue = field.Tag.ToString();
                    return true;
                }
            }
            else if (xdg.GridItemType == ISXamDataGrid.ItemType.TrendCurve)
            {
                if (field.Name == "Color" && field.Tag != null)
                {
                    headerValue = field.Tag.ToString();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Public entry for importing text. One trailing CRLF is removed, the text is parsed and
        /// added through ValidateAndPaste, optionally after the last selected record, and a false
        /// result shows the paste-error message before it is returned.
        /// </summary>
        public static bool ImportToRecords(ISXamDataGrid xdg, string sPasteData, bool isInsert)
        {
            try
            {
                //SUT-71830  An empty row is created after paste from prop to tag. If I remove \r\n, I can't add all items.
                if (sPasteData.EndsWith("\r\n"))
                    sPasteData = sPasteData.Remove(sPasteData.Length - 2);

                var bRet = ValidateAndPaste(xdg, sPasteData, isInsert);
                if (!bRet)
                {
                    MessageBox.Show(AOTResource.MESSAGE_DATAGRID_PASTE_ERROR, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                return bRet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static MemoryStream ConvertToStream(string value)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(value));
        }

        private static string GetSerializeXml(ISXamDataGrid xdg)
        {
            if (((DataPresenterBase)xdg).SelectedItems.Count() == 0)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            //<SelectedItems><Tag>blabla</Tag><Tag>bliblibli</Tag></SelectedItems>

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("SelectedItems");
            doc.AppendChild(root);

            foreach (Record record in ((DataPresenterBase)xdg).SelectedItems.Records)
            {
                object obj1 = ((DataRecord)record).DataItem;
                string temp = XmlSerializeHelper.Serializer(obj1.GetType(), obj1);
                XmlDocument tempDoc = new XmlDocument();
                tempDoc.LoadXml(temp);

                var node = doc.ImportNode(tempDoc.DocumentElement, true);
                doc.DocumentElement.AppendChild(node);
            }
            return doc.InnerXml;
        }
    }
}
