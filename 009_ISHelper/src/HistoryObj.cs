namespace IS.Helper
{
    /// <summary>
    /// A file recently opened and the part that opened it.
    /// </summary>
    public class HistoryObj
    {
        public enum HistoryType
        {
            FilePath,
            Runtime,
            Communication,
            OPC_HISTORY,
            Opc
        }

        public HistoryObj(string path, HistoryType type)
        {
            Path = path;
            Type = type;
        }

        public string Path { get; private set; }

        public HistoryType Type { get; private set; }
    }
}
