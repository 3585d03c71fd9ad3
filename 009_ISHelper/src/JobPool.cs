using System;
using System.Threading;
using System.Threading.Tasks;

namespace IS.Helper
{
    /// <summary>
    /// Runs named jobs again and again in the background, each after its interval, with at most
    /// threadCount jobs running at once, until disposed.
    /// </summary>
    public class JobPool : IDisposable
    {
        /// <summary>
        /// Handed to each run of a job; a run may set NextInterval (ms) to change the wait before
        /// the next one.
        /// </summary>
        public class JobArguments
        {
            public int? NextInterval { get; set; }
        }

        private readonly CancellationTokenSource _Cancel = new CancellationTokenSource();
        private readonly SemaphoreSlim _Slots;

        public JobPool(string name, int threadCount)
        {
            _Slots = new SemaphoreSlim(Math.Max(1, threadCount));
        }

        public void StartBackgroundJob(string jobName, int intervalMs, Action<JobArguments> job)
        {
            var token = _Cancel.Token;
            Task.Factory.StartNew(() =>
            {
                int interval = intervalMs;
                while (!token.IsCancellationRequested)
                {
                    if (token.WaitHandle.WaitOne(Math.Max(0, interval)))
                        break;
                    var args = new JobArguments();
                    _Slots.Wait(token);
                    try
                    {
                        job(args);
                    }
                    catch (Exception ex)
                    {
                        Logs.CurrentLog.AddNewError(ex, jobName);
                    }
                    finally
                    {
                        _Slots.Release();
                    }
                    interval = args.NextInterval ?? intervalMs;
                }
            }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public void Dispose()
        {
            _Cancel.Cancel();
        }
    }
}
