namespace IS.OpcServerShared
{
    /// <summary>
    /// OPC DA item access rights sent with each item definition.
    /// </summary>
    public enum OPCAccessRights : short
    {
        OPC_READABLE = 1
    }
}
