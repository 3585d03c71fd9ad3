/*
 * Lets the user pick simulator data tables from a grid and imports their variables as project
 * tags. EstablishCommunication keeps or replaces the SimulatorHelper, stores the project and reads
 * the tables on a BackgroundWorker. The completion handler fills DataTables and only then opens
 * the window modally. OK or a row double-click imports the selected rows through a HYSYS or an ACM
 * path, chosen by the project's connection type, and then closes the window. Closing always asks
 * the helper to close the case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using IS.Helper;
using IS.Core;
using Infragistics.Windows.DataPresenter;
using Infragistics.Controls.Grids;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Selection;
using IS.Controls;

namespace IS.Editor
{
  public partial class ISDataTabelWindow : GlassWindow
  {
    /// <summary>
    /// Set by EstablishCommunication and read by both import paths, so an import relies on that
    /// call having run first.
    /// </summary>
    private Project _project;

    private SimulatorHelper _SimulatorHelper;

    public static readonly DependencyProperty DataTablesProperty = DependencyProperty.Register("DataTables", typeof(List<DataTableClass>), typeof(ISDataTabelWindow), new UIPropertyMetadata(null));       

    public List<DataTableClass> DataTables
    {
        get { return (List<DataTableClass>)GetValue(DataTablesProperty); }
        set { SetValue(DataTablesProperty, value); }
    }   

    private string module_name = string.Empty; 

    public ISDataTabelWindow()
    {          
      InitializeComponent();
      
      xdg.ContextMenuVisibility = System.Windows.Visibility.Hidden;

      // Help system
      SetValue(AOTHelpProvider.HelpIdProperty, "36");
    }

    public void EstablishCommunication(Project project)
    {
      // A new helper is made on first use, or when the connection type has changed since the last
      // call; otherwise the existing one is reused.
      if (_SimulatorHelper == null ||
        _SimulatorHelper.SimulatorConnectionTypes != project.Globals.ConnectionType)
      {        
        _SimulatorHelper = new SimulatorHelper(project);
      }

      _project = project;

      // The table read runs off the UI thread. A BackgroundWorker started from the UI thread
      // raises RunWorkerCompleted back on that thread, which is where the dialog is shown.
      var worker = new BackgroundWorker();
      worker.DoWork += new DoWorkEventHandler(workerThread_DoWork);
      worker.RunWorkerCompleted +=new RunWorkerCompletedEventHandler(workerThread_RunWorkerCompleted);
      worker.RunWorkerAsync();      
    }

    private void workerThread_DoWork(object sender, DoWorkEventArgs e)
    {
      e.Result = _SimulatorHelper.GetDataTablesFromCase(_project);
    }

    private void workerThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // If the worker threw, the error is logged and the dialog opens with an empty grid; a result
      // of the wrong type gives a null DataTables and an empty grid.
      if (e.Error != null)
        Logs.CurrentLog.AddNew(string.Format("{0,-6} {1,-8}", module_name, e.Error.ToString()), LogType.Error | LogType.Status | LogType.Production);
      DataTables = e.Error == null ? e.Result as List<DataTableClass> : null;

      // ShowDialog blocks until the window closes, but EstablishCommunication has already returned
      // by then.
      ShowDialog();
    }

    private void ImportTags()
    {
      // Nothing happens when no grid row is selected. Connection types other than HYSYS, Aspen
      // Dynamics and ACM also import nothing.
      if(xdg.SelectedItems == null || xdg.SelectedItems.Count() == 0 || xdg.SelectedItems.Records.Count == 0)
        return;
      if (_project.Globals.ConnectionType == ConnectionTypes.Hysys)
        ImportTagsFromHYSYS();
      else if (_project.Globals.ConnectionType == ConnectionTypes.AspenDynamics || _project.Globals.ConnectionType == ConnectionTypes.ACM)
        ImportTagsFromACM();      
    }

    private void ImportTagsFromHYSYS()
    {
      // EndUpdate sits in the finally block, so the tag collection leaves update mode even when
      // the import throws.
      _project.Tags.BeginUpdate();
      try
      {
        foreach (Record tRecord in xdg.SelectedItems.Records)
        {
          DataTableClass dtc = (tRecord as DataRecord).DataItem as DataTableClass;
          if (dtc != null)
          {
            // The case table is looked up by the selected row's name, and a null result skips that
            // row.
            object oCase = _SimulatorHelper.GetCaseDataTable(dtc.Name);
            if (oCase != null)
            {
              // Variables come from calling GetAllVarDefinitions by name on the case object; a
              // result that is not an object array skips the table.
              object[] arr = Invocation.Invoke(oCase, "GetAllVarDefinitions", new object[] { }) as object[];
              if (arr != null)
              {
                for (int index = 0; index < arr.Length; ++index)
                {
                  object variable = arr[index];
                  if (variable != null)
                  {
                    string tag = (string)Invocation.Get(variable, "Tag", typeof(string));
                    string description = (string)Invocation.Get(variable, "Description", typeof(string));
                    string unit = (string)Invocation.Get(variable, "Units", typeof(string));
                    // A variable is flagged as master only when its accessMode is 1. The tag
                    // string is passed both as the edit name and as the third argument.
                    int accessMode = (int)Invocation.Get(variable, "accessMode", typeof(int));
                    CreateTag(tag, dtc.Name, tag, description, unit, accessMode == 1);
                  }
                }
              }
            }
          }
        }
        (_project.Tags as TagsEditor).Validate();
        (_project.Tags as TagsEditor).EndImport();
      }
      catch (Exception ex)
      {
        // Any exception, including one rethrown by CreateTag, ends the whole import here. Validate
        // and EndImport are then skipped, and the error is only logged.
        Logs.CurrentLog.AddNew(string.Format("{0,-6} {1,-8}", module_name, ex.ToString()), LogType.Error | LogType.Status | LogType.Production);
      }
      finally
      {
        _project.Tags.EndUpdate();
      }
    }

    private void ImportTagsFromACM()
    {
      _project.Tags.BeginUpdate();
      try
      {
        foreach (Record tRecord in xdg.SelectedItems.Records)
        {
          DataTableClass dtc = (tRecord as DataRecord).DataItem as DataTableClass;
          if (dtc != null)
          {
            // Unlike the HYSYS path, this path reads variables from the list already held by the
            // row's DataTableClass. A row with no variables is skipped.
            if (dtc.Variables == null || dtc.Variables.Count == 0) continue;

            foreach (dynamic variable in dtc.Variables)
            {
              if (variable != null)
              {
                string sUnits = string.Empty;
                // Units and Description are each read dynamically in their own try block, so a
                // variable without them keeps an empty string. A value that is not a string gives
                // null.
                try { sUnits = variable.Units as string; }
                catch (Exception ex) { }

                string sDescription = string.Empty;
                try { sDescription = variable.Description as string; }
                catch (Exception ex) { }

                // Every variable on this path is created as master. Its Name becomes the edit name
                // and its Tag the third argument.
                CreateTag(variable.Name, dtc.Name, variable.Tag, sDescription, sUnits, true);
              }
            }
          }
        }
        (_project.Tags as TagsEditor).Validate();
        (_project.Tags as TagsEditor).EndImport();
      }
      catch (Exception ex)
      {
        Logs.CurrentLog.AddNew(string.Format("{0,-6} {1,-8}", module_name, ex.ToString()), LogType.Error | LogType.Status | LogType.Production);
      }
      finally
      {
        _project.Tags.EndUpdate();
      }
    }

    private void CreateTag(string editName, string dataTableName, string description, string type, string unit, bool isMaster)
    {
      try
      {
        // A duplicate, judged on the edit name and the third argument with Guid.Empty as the id,
        // is logged as a warning instead of being added.
        if (_project.Tags.IsDuplicated(Guid.Empty, editName, description) == false)
        {
          _project.Tags.AddNew(string.IsNullOrEmpty(editName), editName, "ProcessDataTable", dataTableName, description, isMaster, type, true, unit);
        }
        else
        {
          Logs.CurrentLog.AddNew(string.Format("{0,-8} cannot be imported because it already exists in the tags.", editName), LogType.Warning);
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }       

    private void DataRecordPresenter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // This imports the whole current selection, not only the double-clicked row, and then
        // closes the window.
        ImportTags();
        Close();
      }
      catch (Exception ex)
      {
        Injection.WriteLine(ex);
      }
    }
    #region Button event handlers - Ok bugtton Click
    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        ImportTags();
        Close();
      }
      catch (Exception ex)
      {
        Injection.WriteLine(ex);
      }
    }
    #endregion
        
    protected override void OnClosing(CancelEventArgs e)
    {
      // The case is closed on every close, whether it comes from OK, a double-click or the
      // window's own close button.
      _SimulatorHelper.CloseCase();
      base.OnClosing(e);
    }
  }

  /// <summary>
  /// Row item for the grid. The HYSYS path uses only Name, while the ACM path also reads Variables,
  /// which starts as an empty list.
  /// </summary>
  public class DataTableClass
  {
    public DataTableClass() { }

    public DataTableClass(string name)
    {
      Name = name;
    }

    public string Name { get; set; }

    public List<object> Variables { get; set; } = new List<object>();
  } 
}  
