using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace IS.Helper
{
    /// <summary>
    /// Folders and facts of the running session. The host may set each of them; until it does,
    /// the folders lie under the user's local application data.
    /// </summary>
    public static class ApplicationSessionInformation
    {
        private static readonly string _DataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IS");

        static ApplicationSessionInformation()
        {
            var entry = Assembly.GetEntryAssembly();
            ApplicationVersion = entry == null ? new Version(1, 0) : entry.GetName().Version;
            DisplayVersion = string.Format("{0}.{1}", ApplicationVersion.Major, ApplicationVersion.Minor);
            MainAppPath = AppDomain.CurrentDomain.BaseDirectory;
            ProjectsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            StorePath = _DataPath;
            TemporalProjectsFolderPath = Path.Combine(Path.GetTempPath(), "IS", "Projects");
            SessionPath = Path.Combine(_DataPath, "Sessions");
            SessionInformationFolderPath = Path.Combine(SessionPath, DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            ActionLogsFolderPath = Path.Combine(_DataPath, "ActionLogs");
            APDynamicsSnapshotsFolderPath = Path.Combine(_DataPath, "Snapshots", "APDynamics");
            HysysSnapshotsFolderPath = Path.Combine(_DataPath, "Snapshots", "Hysys");
            History = new History();
        }

        public static Version ApplicationVersion { get; set; }

        public static string DisplayVersion { get; set; }

        /// <summary>
        /// Folder of the program, ending with a separator.
        /// </summary>
        public static string MainAppPath { get; set; }

        public static string ProjectsPath { get; set; }

        /// <summary>
        /// Folder of the settings files.
        /// </summary>
        public static string StorePath { get; set; }

        public static string TemporalProjectsFolderPath { get; set; }

        /// <summary>
        /// Folder holding one folder per training session.
        /// </summary>
        public static string SessionPath { get; set; }

        /// <summary>
        /// Folder of this session, under SessionPath.
        /// </summary>
        public static string SessionInformationFolderPath { get; set; }

        public static string ActionLogsFolderPath { get; set; }

        public static string APDynamicsSnapshotsFolderPath { get; set; }

        public static string HysysSnapshotsFolderPath { get; set; }

        /// <summary>
        /// Set once the user has done work that should be kept.
        /// </summary>
        public static bool AnyJobMade { get; set; }

        /// <summary>
        /// Set by the host for an administrator, who may open every module.
        /// </summary>
        public static bool IsAdmin { get; set; }

        /// <summary>
        /// IDs of the modules the current user is licensed for, filled by the host.
        /// </summary>
        public static List<Guid> CurrentUser_LicensedModules { get; set; } = new List<Guid>();

        /// <summary>
        /// Files recently opened.
        /// </summary>
        public static History History { get; set; }
    }
}
