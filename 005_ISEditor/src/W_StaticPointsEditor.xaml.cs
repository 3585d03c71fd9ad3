/*
 * Provides a window for editing the StaticPoints collection held in its Points dependency
 * property. The Add, Import and Export buttons each do nothing while Points is null. Import reads
 * a chosen CSV file into one string and hands it to Points.Import. Export writes the string from
 * Points.Export to a chosen file. Any exception in import or export is shown to the user, added to
 * the current log and passed to Injection.WriteLine instead of propagating.
 */
using System;
using System.Text;
using System.Windows;
using System.IO;
using Microsoft.Win32;
using IS.Helper;
using IS.Core;
using AspenTech.AspenOperatorTraining.Localization;


namespace IS.Editor
{
    /// <summary>
    /// Interaction logic for W_StaticPointsEditor.xaml
    /// </summary>
    /// 
    public partial class W_StaticPointsEditor
    {
        /// <summary>
        /// Suggested file name in the export dialog; while it stays empty the dialog opens without
        /// a proposed name.
        /// </summary>
        public string CuvesName = string.Empty;

        public W_StaticPointsEditor()
        {
            InitializeComponent();

            this.SetValue(AOTHelpProvider.HelpIdProperty, "19");  
        }


        public StaticPoints Points
        {
            get { return (StaticPoints)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }
        /// <summary>
        /// The default value is null, so the window does nothing useful until Points is assigned,
        /// which is why every handler tests it first.
        /// </summary>
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(StaticPoints), typeof(W_StaticPointsEditor), new UIPropertyMetadata(null));

        // Add new point
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (Points != null)
                Points.AddNew();
        }

        // OK button
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Only closes the window; this handler does nothing with Points.
            Close();
        }

        // Import previously saved file
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Points == null)
                    return;

                // CheckFileExists is false, so the dialog accepts a name that does not exist, and
                // the File.Exists test below then returns silently.
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    CheckFileExists = false,
                    Filter = "CSV files (*.csv) | *.csv",
                    InitialDirectory = ApplicationSessionInformation.ProjectsPath
                };

                if (openFileDialog.ShowDialog() == true)
                {
                    if (!File.Exists(openFileDialog.FileName))
                        return;

                    using (StreamReader reader = new StreamReader(openFileDialog.FileName, Encoding.Default))
                    {
                        StringBuilder sb = new StringBuilder();
                        String line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // AppendLine rebuilds every line with Environment.NewLine and always
                            // adds a trailing newline, so "a,b" without a final break becomes
                            // "a,b\r\n" on Windows.
                            sb.AppendLine(line.ToString());
                        }
                        // The whole file goes to Import in one call, so anything Import throws
                        // lands in the catch below.
                        Points.Import(sb.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the window stays open after a failed import.
                MessageBox.Show(ex.Message, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
                Logs.CurrentLog.AddNew(ex.Message, LogType.Error);
                Injection.WriteLine(ex);
            }
            
        }

        // Export to new file
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Points == null)
                    return;

                var sfd = new SaveFileDialog
                {
                    CheckFileExists = false,
                    Filter = "CSV files (*.csv) | *.csv",
                    InitialDirectory = ApplicationSessionInformation.ProjectsPath,
                    OverwritePrompt = true,
                    FileName = CuvesName
                }; 

                if (sfd.ShowDialog() == true)
                {
                    var pointsSettings = Points.Export();
                    // Returning here, after the user has confirmed a name, means no file is
                    // created for an empty export.
                    if (string.IsNullOrEmpty(pointsSettings))
                    {
                        MessageBox.Show(AOTResource.MESSAGE_EDITOR_EMPTYPOINT, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // The user has already been asked about overwriting, so an existing file at
                    // that path is replaced.
                    using (var writer = new StreamWriter(sfd.FileName))
                    {
                        writer.Write(pointsSettings);
                    }

                    // Reached only after the write succeeds, so the log records only saved files.
                    Logs.CurrentLog.AddNew($"Static variable file saved as: {sfd.FileName}", LogType.Info);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
                Logs.CurrentLog.AddNew(ex.Message, LogType.Error);
                Injection.WriteLine(ex);
            }
        }
    }

   
}
