namespace IS.Helper
{
    /// <summary>
    /// Prefix put before each item id published to the OPC server; none when null.
    /// </summary>
    public static class Help
    {
        public static string suffix;
    }
}
