namespace IS.Helper
{
    /// <summary>
    /// Tells the user a message through the log and the shell's status bar.
    /// </summary>
    public static class AOTMessageService
    {
        public static void HandleMessage(string message)
        {
            Logs.CurrentLog.AddNew(message, LogType.Warning);
            Logs.CurrentLog.ApplicationStatus.UpdateStatus(message);
        }
    }
}
