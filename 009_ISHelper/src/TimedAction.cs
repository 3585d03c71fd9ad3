using System;
using System.Windows.Threading;

namespace IS.Helper
{
    public static class TimedAction
    {
        /// <summary>
        /// Runs the action once, after the delay, on the dispatcher of the calling thread.
        /// </summary>
        public static void ExecuteWithDelay(Action action, TimeSpan delay)
        {
            var timer = new DispatcherTimer { Interval = delay };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }
    }
}
