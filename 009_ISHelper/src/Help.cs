namespace IS.Helper
{
    /// <summary>
    /// Prefix put before each item id published to the OPC server; none when null.
    /// </summary>
    public static class Help
    {
        public static string suffix;

        public static bool Is32BitProcess { get { return System.IntPtr.Size == 4; } }

        public static bool Is64BitProcess { get { return System.IntPtr.Size == 8; } }
    }
}
