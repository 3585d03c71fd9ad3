/*
 * Lets the user pick boundary streams read from the simulator and adds them to the project as
 * streams. EstablishCommunication keeps or rebuilds the SimulatorHelper, stores the project and
 * reads the streams on a BackgroundWorker. Its completion handler fills Streams and then opens the
 * window modally. OK or a row double-click imports the selection and closes the window, and
 * closing always tells the helper to kill the simulator for the project.
 */
using IS.Controls;
using Infragistics.Windows.DataPresenter;
using IS.Core;
using IS.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IS.Editor
{
  /// <summary>
  /// Interaction logic for ISStreamImportWindow.xaml
  /// </summary>
  public partial class ISStreamImportWindow : GlassWindow
  {    
        public static readonly DependencyProperty StreamsProperty = DependencyProperty.Register("Streams", typeof(List<SimStreamClass>), typeof(ISStreamImportWindow), new UIPropertyMetadata(null));    

        public List<SimStreamClass> Streams
        {
            get { return (List<SimStreamClass>)GetValue(StreamsProperty); }
            set { SetValue(StreamsProperty, value); }
        }

        private Project _project; 

        private SimulatorHelper _SimulatorHelper;

        private string module_name = string.Empty;

        public ISStreamImportWindow()
        {            
            InitializeComponent();  

            xdg.ContextMenuVisibility = System.Windows.Visibility.Hidden;

            // Help system
            SetValue(AOTHelpProvider.HelpIdProperty, "42");
        }

        public void EstablishCommunication(Project project)
        {
            // The helper is reused unless it is missing or was made for a different connection
            // type.
            if (_SimulatorHelper == null ||
              _SimulatorHelper.SimulatorConnectionTypes != project.Globals.ConnectionType)
            {               
                _SimulatorHelper = new SimulatorHelper(project);
            }

            _project = project;        

            var worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(workerThread_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerThread_RunWorkerCompleted);
            worker.RunWorkerAsync();
        }

        private void workerThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Any exception thrown here reaches the completion handler as e.Error instead of
            // escaping the worker.
            e.Result = _SimulatorHelper.GetBoundaryStreamsFromCase(_project);
        }

        private void workerThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception in the worker is logged, and the dialog then opens with an empty
            // list.
            if (e.Error != null)
            {
                Injection.WriteLine(e.Error);
                Streams = new List<SimStreamClass>();
            }
            else
            {
                // A result that is not a List<SimStreamClass> leaves Streams null.
                Streams = e.Result as List<SimStreamClass>;
            }

            // The window opens only after the read has finished, whether it succeeded or not.
            ShowDialog();           
        }

        private void ImportStreams()
        {
          // Nothing is imported when the grid has no selected rows.
          if (xdg.SelectedItems == null || xdg.SelectedItems.Any() == false || xdg.SelectedItems.Records.Count == 0)
            return;

          _project.SimStreams.BeginUpdate();
          List<SimStreamClass> streamsToProcess = new List<SimStreamClass>();
          try
          {
            // Selected rows whose name already exists among the project's streams are dropped
            // before any stream is created.
            foreach (Record record in xdg.SelectedItems.Records)
            {
              SimStreamClass cl = (record as DataRecord).DataItem as SimStreamClass;
              if (cl != null)
              {
                if (_project.SimStreams.ContainStream(cl.Name) == false)
                {
                  streamsToProcess.Add(cl);
                }
              }
            }
            // Streams are added only after the whole selection has been checked. An exception is
            // logged, and EndUpdate in the finally block still ends the update.
            foreach (SimStream ss in CreateProjectStreams(streamsToProcess))
            {
              _project.SimStreams.AddNew(ss, true);
            }
          }
          catch (Exception ex)
          {
            Logs.CurrentLog.AddNew(string.Format("{0,-6} {1,-8}", module_name, ex.ToString()), LogType.Error | LogType.Status | LogType.Production);
          }
          finally
          {
            _project.SimStreams.EndUpdate();
          }
        }

        private List<SimStream> CreateProjectStreams(List<SimStreamClass> StreamList)
        {
            List<SimStream> SimStreamList = new List<SimStream>();
           
            foreach (SimStreamClass tSimStream in StreamList)
            {
              // Each new stream gets fixed settings, including the link table name, zero decimals
              // and no history. Its type is copied from the row's Type.
              SimStream ss = new EditorStream()
              {
                Name = tSimStream.Name,
                StreamTableName = "AOT_StreamLinkTable",
                StreamType = tSimStream.Type,
                NumDecimals = 0,
                Historify = false,
                PI_IsPartOf = false,
                Tooltip = "",
              };

              SimStreamList.Add(ss);
            }            

            return SimStreamList;
        }

        #region Button event handlers - Ok bugtton Click     
        private void DataRecordPresenter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // This imports the whole current selection, not only the double-clicked row.
                ImportStreams();
                Close();
            }
            catch (Exception ex)
            {
                Injection.WriteLine(ex);
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ImportStreams();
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
            // Every close, by any route, kills the simulator through the helper.
            _SimulatorHelper.KillSimulator(_project);
            
            base.OnClosing(e);
        }
    }

  /// <summary>
  /// Grid row item. Both constructors set Type to Inlet Stream, which CreateProjectStreams copies
  /// into StreamType unless it was changed.
  /// </summary>
  public class SimStreamClass
  {
    public string Name { get; set; }

    public string Type { get; set; }

    public SimStreamClass()
    {
      Type = "Inlet Stream";
    }

    public SimStreamClass(string name)
    {
      Name = name;
      Type = "Inlet Stream";
    }
  }
}
