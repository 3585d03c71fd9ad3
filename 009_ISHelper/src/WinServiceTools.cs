/*
 * Starts a named Windows service through ServiceController and logs any exception as an error
 * instead of passing it to the caller. An unknown service name or a failed start ends up in the
 * log.
 */
using System;
using System.ServiceProcess;

namespace IS.Helper
{
    /// <summary>
    /// Starts a Windows service unless it already runs; waits up to timeout ms when above 0.
    /// </summary>
    public static class WinServiceTools
    {
        public static void StartService(string serviceName, int timeout)
        {
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    // A service that is already running or starting is left alone, so calling this
                    // twice does not try to start it again.
                    if (service.Status == ServiceControllerStatus.Running || service.Status == ServiceControllerStatus.StartPending)
                        return;
                    service.Start();
                    // With a timeout of 0 or below, the call returns as soon as the start is
                    // requested. Otherwise WaitForStatus waits up to that many milliseconds: 5000
                    // waits up to five seconds, and a timeout there is logged by the catch.
                    if (timeout > 0)
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeout));
                }
            }
            catch (Exception ex)
            {
                Logs.CurrentLog.AddNew(string.Format("Service '{0}' could not be started: {1}", serviceName, ex.Message), LogType.Error);
            }
        }
    }
}
