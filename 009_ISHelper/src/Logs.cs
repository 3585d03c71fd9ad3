using System;
using System.Diagnostics;

namespace IS.Helper
{
    /// <summary>
    /// The application log: each line goes to the trace listeners with its time and kind.
    /// </summary>
    public class Logs
    {
        private static readonly Logs _CurrentLog = new Logs();

        public static Logs CurrentLog
        {
            get { return _CurrentLog; }
        }

        private readonly ApplicationStatus _ApplicationStatus = new ApplicationStatus();

        /// <summary>
        /// State shown in the shell's status bar.
        /// </summary>
        public ApplicationStatus ApplicationStatus
        {
            get { return _ApplicationStatus; }
        }

        public void AddNew(string message, LogType type = LogType.Info)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-8} {2}", DateTime.Now, type, message));
        }

        public void AddNewError(Exception e, string module = null)
        {
            AddNew(string.Format("{0} {1}", module, e), LogType.Error);
        }
    }
}
