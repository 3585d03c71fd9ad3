/*
 * Makes an updated copy of a project archive: the .aot file at CasePath is copied into a chosen
 * folder under a chosen name, unpacked, pointed at a chosen HYSYS case, stamped with a snapshot ID
 * and repacked. Button handlers drive the flow; updateProject checks the inputs and calls the
 * recursive update, which also handles nested archives. A static counter shared by every instance
 * of the dialog supplies the snapshot numbers, and SaveSnapshot and SaveABBIC change the title,
 * help topic and ID format.
 */
using AspenTech.AspenOperatorTraining.Localization;
using IS.Core;
using IS.Helper;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace IS.Runtime
{
    /// <summary>
    /// Interaction logic for wUpdateProject.xaml
    /// </summary>
    public partial class wUpdateProject : IS.Controls.GlassWindow
    {
        /// <summary>
        /// Next snapshot number, shared by every instance in the process. Each constructor takes
        /// the value and increments it, and Cancel decrements it, so a dialog that is opened,
        /// cancelled and opened again gets 100 both times.
        /// </summary>
        private static Int32 snapshotIDCounter = 100;

        #region DependencyProperty's

        internal static readonly DependencyProperty SaveSnapshotProperty =
         DependencyProperty.Register("SaveSnapshot", typeof(Boolean), typeof(wUpdateProject),
                    new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                        new PropertyChangedCallback(OnSaveSnapshotChanged)));

        internal static readonly DependencyProperty SaveSnapshotForABBProperty =
         DependencyProperty.Register("SaveSnapshotForABB", typeof(Boolean), typeof(wUpdateProject),
                    new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                        new PropertyChangedCallback(OnSaveSnapshotForABBChanged)));

        public static readonly DependencyProperty ProjectPathProperty =
           DependencyProperty.Register("ProjectPath", typeof(String), typeof(wUpdateProject),
               new UIPropertyMetadata(null));

        public static readonly DependencyProperty ProjectPathNameProperty =
           DependencyProperty.Register("ProjectPathName", typeof(String), typeof(wUpdateProject),
               new UIPropertyMetadata(null));

        public static readonly DependencyProperty HysysPathProperty =
           DependencyProperty.Register("HysysPath", typeof(String), typeof(wUpdateProject),
               new UIPropertyMetadata(null));

        public static readonly DependencyProperty SnapshotIDProperty =
           DependencyProperty.Register("SnapshotID", typeof(String), typeof(wUpdateProject),
               new UIPropertyMetadata(null));

        #endregion

        #region Constructor

        public wUpdateProject()
        {
            InitializeComponent();
            // Takes the next number, e.g. 100, and moves the counter to 101; the default file name
            // becomes "snapshot100".
            this.SnapshotID = snapshotIDCounter.ToString();
            snapshotIDCounter++;
            this.ProjectPathName = "snapshot" + this.SnapshotID;
            this.SaveSnapshotForABB = false;
            // Runs the SaveABBIC setter, which rebuilds SnapshotID from counter minus one; right
            // after the increment that is the number just taken, with no IC prefix.
            this.SaveABBIC = false;

            //Help provider.
            SetValue(AOTHelpProvider.HelpIdProperty, "26");
        }
        #endregion

        public string CasePath { get; set; }

        public bool OK_return { get; set; }

        #region Property's

        public Boolean SaveSnapshot
        {
            get
            {
                return (Boolean)GetValue(SaveSnapshotProperty);
            }
            set
            {
                SetValue(SaveSnapshotProperty, value);
            }
        }

        private static void OnSaveSnapshotChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((wUpdateProject)d).OnSaveSnapshotChange(e);
        }

        /// <summary>
        /// Keeps title and help topic in step with the mode: snapshot saving uses help id 24,
        /// project update uses 26, the id the constructor sets.
        /// </summary>
        internal void OnSaveSnapshotChange(DependencyPropertyChangedEventArgs e)
        {
            if (this.SaveSnapshot)
            {
                this.Title = "Aspen Operator Training - Save Snapshot";
                //Help provider.
                SetValue(AOTHelpProvider.HelpIdProperty, "24");//Snapshot
            }
            else
            {
                this.Title = "Aspen Operator Training - Update Project";
                //Help provider.
                SetValue(AOTHelpProvider.HelpIdProperty, "26");
            }
        }

        public Boolean SaveSnapshotForABB
        {
            get
            {
                return (Boolean)GetValue(SaveSnapshotForABBProperty);
            }
            set
            {
                SetValue(SaveSnapshotForABBProperty, value);
            }
        }

        private static void OnSaveSnapshotForABBChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private Boolean _SaveABBIC;
        /// <summary>
        /// Plain CLR property whose setter rewrites SnapshotID on every set. The number is read
        /// from the shared counter at that moment, so it matches the one this dialog took only
        /// while no other dialog has been created or cancelled since.
        /// </summary>
        public Boolean SaveABBIC
        {
            get
            {
                return this._SaveABBIC;
            }
            set
            {
                this._SaveABBIC = value;
                if (this._SaveABBIC)
                {
                    // Builds the ID from the number this dialog took, one below the counter, with
                    // an "IC" prefix when set.
                    this.SnapshotID = "IC" + (snapshotIDCounter - 1).ToString();
                }
                else
                {
                    this.SnapshotID = (snapshotIDCounter - 1).ToString();
                }
            }
        }

        public string ProjectPath
        {
            get { return (string)GetValue(ProjectPathProperty); }
            set { SetValue(ProjectPathProperty, value); }
        }

        public string ProjectPathName
        {
            get { return (string)GetValue(ProjectPathNameProperty); }
            set { SetValue(ProjectPathNameProperty, value); }
        }

        public string HysysPath
        {
            get { return (string)GetValue(HysysPathProperty); }
            set { SetValue(HysysPathProperty, value); }
        }

        public string SnapshotID
        {
            get { return (string)GetValue(SnapshotIDProperty); }
            set { SetValue(SnapshotIDProperty, value); }
        }

        #endregion Property's

        /// <summary>
        /// Works on a copy: the archive at CasePath is copied to ProjectPath\ProjectPathName.aot
        /// and only that copy is rewritten, leaving the source archive as it was.
        /// </summary>
        private void updateProject()
        {
            // All three fields must be filled and the HYSYS case must exist; CasePath is not
            // checked here, and a failure to copy it is reported by the catch below.
            if (string.IsNullOrEmpty(this.ProjectPath) ||
                string.IsNullOrEmpty(this.ProjectPathName) ||
                string.IsNullOrEmpty(this.HysysPath) ||
                !File.Exists(this.HysysPath))
            {
                System.Windows.MessageBox.Show("Please verify data entered. No action has been made.", 
                    AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            try
            {
                String nAotFile = Path.Combine(ProjectPath, ProjectPathName + ".aot");
                // Overwrite is on, so an existing file with the same name is replaced.
                File.Copy(CasePath, nAotFile, true);

                update(nAotFile, ApplicationSessionInformation.TemporalProjectsFolderPath, HysysPath, this.SnapshotID);

                System.Windows.MessageBox.Show("Done.",
                    AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(String.Format("An error has ocurred. Message: {0}", ex.Message),
                    AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Unpacks the archive at projectPath into a new folder under temp, edits it and zips the
        /// folder back over projectPath. If it holds an individual_communications folder, each file
        /// there is treated as a nested archive and updated by a recursive call that uses the outer
        /// folder as scratch space; otherwise the top-level project.xml is edited. The nested calls
        /// finish before the outer zip, so the repacked archive contains the rewritten inner
        /// archives.
        /// </summary>
        private void update(String projectPath, String temp, String hysys, String snapshot)
        {
            // Scratch folder named after the first five characters of a new GUID; it is deleted
            // after repacking.
            String tempFolder = Path.Combine(temp, Guid.NewGuid().ToString().Substring(0, 5));
            Compression.UnzipDirectory(projectPath, tempFolder);

            String[] files = Directory.GetFiles(tempFolder);
            String[] folders = Directory.GetDirectories(tempFolder);
            // Names are compared in lower case, so any casing matches; only the first matching
            // folder is processed.
            if (folders.Any(f => f.ToLower().EndsWith("individual_communications")))
            {
                foreach (var file in Directory.GetFiles(folders.FirstOrDefault(f => f.ToLower().EndsWith("individual_communications"))))
                {
                    update(file, tempFolder, hysys, snapshot);
                }
            }
            else
            {
                // Only files directly in the unpacked folder are searched; with no project.xml the
                // folder is repacked unchanged.
                var projectFile = files.FirstOrDefault(f => f.ToLower().EndsWith("project.xml"));
                if (!String.IsNullOrEmpty(projectFile))
                {
                    String content = "";
                    using (StreamReader reader = new StreamReader(projectFile))
                    {
                        content = reader.ReadToEnd();
                    }

                    // Case path, case name and the case file copy apply only when the XML has
                    // ConnectionType 0 or 30; the snapshot ID below is written for every project.
                    if (content.Contains("ConnectionType=\"0\"") || content.Contains("ConnectionType=\"30\""))
                    {
                        // The non-greedy match stops at the next quote, so only the attribute
                        // value is replaced; Replace changes every occurrence of the matched text,
                        // and a repeated match simply finds nothing left.
                        var pathExpresion = new Regex("CasePath=\".*?\"");
                        foreach (Match m in pathExpresion.Matches(content))
                        {
                            content = content.Replace(m.Value, String.Format("CasePath=\"{0}\"", hysys));
                        }

                        var fileExpresion = new Regex("CaseName=\".*?\"");
                        foreach (Match m in fileExpresion.Matches(content))
                        {
                            // CaseName gets only the file name, e.g. C:\Cases\plant.hsc gives
                            // plant.hsc, matching the copy placed beside project.xml below.
                            content = content.Replace(m.Value, String.Format("CaseName=\"{0}\"", new FileInfo(hysys).Name));
                        }

                        // Puts the HYSYS case into the archive folder, replacing any file of that
                        // name, so the repacked project carries it.
                        File.Copy(hysys, Path.Combine(tempFolder, new FileInfo(hysys).Name), true);
                    }

                    var snapshotExpresion = new Regex("OPCSnapshotID=\".*?\"");
                    foreach (Match m in snapshotExpresion.Matches(content))
                    {
                        content = content.Replace(m.Value, String.Format("OPCSnapshotID=\"{0}\"", snapshot));
                    }

                    using (StreamWriter writer = new StreamWriter(projectFile))
                    {
                        writer.Write(content);
                    }
                }
            }

            // Zips over the archive that was unpacked, then removes the scratch folder with
            // everything under it, nested scratch folders included.
            Compression.ZipDirectory(tempFolder, projectPath);
            Directory.Delete(tempFolder, true);
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.updateProject();
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            OK_return = false;
            // Gives back the number this dialog took so the next dialog reuses it; closing by
            // Update, OK or Select keeps the number used.
            snapshotIDCounter--;
            this.Close();
        }

        /// <summary>
        /// Checks only folder and file name, not the HYSYS path, then sets OK_return and closes
        /// without running the update.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.ProjectPath))
            {
                System.Windows.MessageBox.Show(AOTResource.MODULE_RUNTIME_WINDOW_UPDATEPROJECT_MESSAGE_NEW_FILE_PATH_EMPTY, 
                    AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (string.IsNullOrEmpty(this.ProjectPathName))
            {
                System.Windows.MessageBox.Show(AOTResource.MODULE_RUNTIME_WINDOW_UPDATEPROJECT_MESSAGE_NEW_FILE_NAME_EMPTY,
                    AOTResource.PROGRAM_NAME, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            OK_return = true;
            this.Close();
        }


        private void btnProjectPath_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.ProjectPath = folderBrowserDialog.SelectedPath;
            }
        }

        private void btnHysysPath_Click(object sender, RoutedEventArgs e)
        {
            // CheckFileExists is off, so a typed name that does not exist is accepted here and
            // rejected only by updateProject's File.Exists check.
            OpenFileDialog openFileDialog = new OpenFileDialog() 
            {
                CheckFileExists = false, InitialDirectory = ApplicationSessionInformation.ProjectsPath
            };
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                this.HysysPath = openFileDialog.FileName;
        }

        /// <summary>
        /// Closes without touching OK_return, so it keeps its earlier value.
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
