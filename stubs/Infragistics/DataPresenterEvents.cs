// Stand-in for the vendor data grid's event arguments (Infragistics.Windows.DataPresenter.Events).
using System;
using System.ComponentModel;

namespace Infragistics.Windows.DataPresenter.Events
{
    /// <summary>
    /// Derives from plain EventArgs in this stub, so it carries no Handled flag or Source, unlike
    /// the library's data presenter event arguments, which are routed event arguments.
    /// </summary>
    public class CellChangedEventArgs : EventArgs
    {
        public CellChangedEventArgs(Cell cell)
        {
            Cell = cell;
        }

        public Cell Cell { get; }
    }

    public class EditModeEndedEventArgs : EventArgs
    {
        public EditModeEndedEventArgs(Cell cell)
        {
            Cell = cell;
        }

        public Cell Cell { get; }
    }

    public class EditModeStartingEventArgs : CancelEventArgs
    {
        public EditModeStartingEventArgs(Cell cell)
        {
            Cell = cell;
        }

        public Cell Cell { get; }
    }

    public class RecordFilterChangingEventArgs : CancelEventArgs
    {
        public RecordFilterChangingEventArgs(RecordFilter newRecordFilter)
        {
            NewRecordFilter = newRecordFilter;
        }

        public RecordFilter NewRecordFilter { get; }
    }

    public class SelectedItemsChangingEventArgs : CancelEventArgs
    {
        public SelectedItemsChangingEventArgs(DataPresenterBase.SelectedItemHolder newSelection)
        {
            NewSelection = newSelection;
        }

        public DataPresenterBase.SelectedItemHolder NewSelection { get; }
    }

    public class InitializeRecordEventArgs : EventArgs
    {
        public InitializeRecordEventArgs(Record record)
        {
            Record = record;
        }

        public Record Record { get; }
    }

    public class FieldLayoutInitializingEventArgs : EventArgs
    {
        public FieldLayoutInitializingEventArgs(FieldLayout fieldLayout)
        {
            FieldLayout = fieldLayout;
        }

        public FieldLayout FieldLayout { get; }
    }
}
