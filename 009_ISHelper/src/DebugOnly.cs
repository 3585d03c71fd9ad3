using System.Diagnostics;

namespace IS.Helper
{
    /// <summary>
    /// Stops in the debugger, in debug builds with a debugger attached; does nothing otherwise.
    /// </summary>
    public static class DebugOnly
    {
        [Conditional("DEBUG")]
        public static void Break()
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        [Conditional("DEBUG")]
        public static void NotImplemented()
        {
            Break();
        }
    }
}
