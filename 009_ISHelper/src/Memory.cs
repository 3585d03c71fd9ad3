using System;

namespace IS.Helper
{
    public static class Memory
    {
        /// <summary>
        /// Frees the memory left by a large load at once.
        /// </summary>
        public static void DoCleanUp()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
