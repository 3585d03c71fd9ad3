using System;

namespace IS.Helper
{
    /// <summary>
    /// Kind of a log line. The callers spell the same kinds in several ways; each spelling is
    /// kept as another name of its kind.
    /// </summary>
    [Flags]
    public enum LogType
    {
        Info = 1,
        Warning = 2,
        Error = 4,
        Debug = 8,
        Event = 16,
        Status = 32,
        Production = 64,

        INFO = Info,
        INF = Info,
        Information = Info,
        INFORMATION = Info,
        Information1 = Info,
        Information2 = Info,
        Out_Information = Info,
        Notification = Info,
        Normal = Info,
        Hint = Info,
        TrackInfo = Info,
        SUCCESSFUL = Info,
        CONFIRMATION = Info,
        OPERATION_RESULT = Info,
        Activity = Info,

        WARNING = Warning,

        ERROR = Error,
        ERR = Error,
        Error2 = Error,
        Out_Error = Error,
        EXCEPTION = Error,
        Exception = Error,
        FATAL = Error,

        DEBUG = Debug,
        TRACE = Debug,
        Out_Trace = Debug,
        Verbose = Debug,
        EASYTODIAGNOSE = Debug,
        DATAVALUE = Debug,
        EXECUTION = Debug,
        SERIALIZATION = Debug,
        LOGFILE = Debug,
        CONSOLE_AND_FILE = Debug,

        EVENT = Event
    }
}
