namespace IS.Communication
{
    /// <summary>
    /// Access to a variable on its source; the numbers are the OPC access rights (1 read, 2 write,
    /// 3 both). Good, Dirty and Bad are the grids' names for them; NotFound is set by no driver.
    /// </summary>
    public enum VariableStatus
    {
        Invalid = 0,
        Read = 1,
        Write = 2,
        ReadWrite = 3,
        Good = ReadWrite,
        Dirty = Write,
        Bad = Invalid,
        NotFound = 4
    }

    public enum AlarmStatuses
    {
        NoAlarm,
        NotAcknowledged,
        Acknowledged,
        Inactive
    }
}
