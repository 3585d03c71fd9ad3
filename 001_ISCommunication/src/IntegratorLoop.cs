using System;
using System.Threading;
using System.Threading.Tasks;
using IS.Helper;

namespace IS.Communication
{
    /// <summary>
    /// Runs Reader, Writer and AlarmChecker of a communication, one after the other, every
    /// ThreadReadDelay ms until the returned source is cancelled; a step-by-step communication
    /// executes its next step first.
    /// </summary>
    internal static class IntegratorLoop
    {
        public static CancellationTokenSource Start(CommunicationBase communication)
        {
            var cts = new CancellationTokenSource();
            var ct = cts.Token;
            Task.Factory.StartNew(() =>
            {
                var args = new JobPool.JobArguments();
                while (!ct.IsCancellationRequested)
                {
                    if (!communication._stopThreads)
                    {
                        // A step-by-step communication advances one step per cycle, as the
                        // manager steps its members.
                        if (communication.IsStepByStepCommunication)
                        {
                            try
                            {
                                communication.ExecuteNextStep();
                            }
                            catch (Exception ex)
                            {
                                Injection.WriteLine(ex);
                            }
                        }
                        communication.Reader(args, ct);
                        communication.Writer(args, ct);
                        if (communication.Alarms != null)
                            communication.AlarmChecker(args, ct);
                    }
                    ct.WaitHandle.WaitOne(communication.ThreadReadDelay());
                }
            }, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            return cts;
        }
    }
}
