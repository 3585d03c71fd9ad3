/*
 * Tests the OPC DA and UA servers built from a communication's variables. The DA test runs a
 * Server inside a second AppDomain whose configuration file names the DAServerAccess endpoint. In
 * that domain an ItemStore hosts the service that the Server writes to. ServerRun returns plain
 * strings, so only those cross back into the test domain. The second test starts both servers in
 * the test's own domain, where no endpoint is configured, and reads their failures from a trace
 * listener.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IS.Communication;
using IS.OpcServer;
using OpcBridge;
using Xunit;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;

namespace IS.Tests.OpcServer
{
    public class OpcServerTests
    {
        /// <summary>
        /// The server reaches the bridge through the named endpoint "DAServerAccess", so it runs in
        /// a domain whose configuration names it (an http binding, which Mono runs).
        /// </summary>
        [Fact]
        public void DaServer_SendsVariablesWithAccessFromStatus_AndSavesClientWrites()
        {
            // Port 0 lets the system pick a free port. The port is read back and the listener
            // stopped so the service host can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, string.Format(
                "<configuration><system.serviceModel><client><endpoint name=\"DAServerAccess\" address=\"http://localhost:{0}/DAServerAccess\" " +
                "binding=\"basicHttpBinding\" contract=\"IS.OpcServerShared.IServerAccessChn\" /></client></system.serviceModel></configuration>", port));
            // The new domain shares the test's base directory, so it loads the same assemblies,
            // but it reads its WCF client settings from the generated file.
            var domain = AppDomain.CreateDomain("OpcServer", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                var run = (ServerRun)domain.CreateInstanceAndUnwrap(typeof(ServerRun).Assembly.FullName, typeof(ServerRun).FullName);
                string[] result = run.Run(port);

                // Each item reads ID|Access|Quality|Value. ' TI-1 ' arrives trimmed, Read and
                // Invalid both give access 1, ReadWrite gives 3, and the last entry is the client
                // write saved on FV-1.
                Assert.Equal(new[] { "TI-1|1|192|5", "FV-1|3|192|1", "XV-1|1|192|0", "saved 7.5" }, result);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        /// <summary>
        /// This domain's configuration names no endpoint, so opening the channel fails at start.
        /// </summary>
        [Fact]
        public void AServiceStartThatFailsIsLogged()
        {
            var communication = new CommunicationBase(null) { Name = "Plant", Variables = new Variables() };
            communication.Variables.Add(new Variable { ID = Guid.NewGuid(), Name = "TI-1", HysysVar = "a", Value = 5.0, Status = VariableStatus.Read });
            string exe = Path.GetTempFileName();
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log);
            // Trace.Listeners is process-wide, so the listener is removed in finally and does not
            // reach other tests.
            Trace.Listeners.Add(listener);
            try
            {
                // Both starts are expected to log their failure and return rather than throw,
                // since the assertions follow them.
                new Server(exe, communication, "", "", "", "", true).StartDAService();
                new UAServer(exe, communication, true).StartUAService();
                listener.Flush();

                Assert.Contains("OPC Server service could not be started", log.ToString());
                Assert.Contains("OPC UA service start error", log.ToString());
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                File.Delete(exe);
            }
        }

        /// <summary>
        /// MarshalByRefObject makes CreateInstanceAndUnwrap return a proxy, so Run executes inside
        /// the configured domain and only its string array comes back.
        /// </summary>
        public class ServerRun : MarshalByRefObject
        {
            public string[] Run(int port)
            {
                var store = new ItemStore();
                // The service host is opened at the configured address before the Server starts,
                // so the server's channel has an endpoint to reach.
                var host = store.Open(string.Format("http://localhost:{0}/DAServerAccess", port));
                var communication = new CommunicationBase(null) { Name = "Plant", Variables = new Variables() };
                communication.Variables.Add(new Variable { ID = Guid.NewGuid(), Name = " TI-1 ", HysysVar = "a", Value = 5.0, Status = VariableStatus.Read });
                var valve = new Variable { ID = Guid.NewGuid(), Name = "FV-1", HysysVar = "b", Value = 1.0, Status = VariableStatus.ReadWrite };
                communication.Variables.Add(valve);
                communication.Variables.Add(new Variable { ID = Guid.NewGuid(), Name = "XV-1", HysysVar = "c", Value = 0.0, Status = VariableStatus.Invalid });
                string exe = Path.GetTempFileName();
                var server = new Server(exe, communication, "", "", "", "", true);
                try
                {
                    server.StartDAService();
                    // Waits up to 100 × 100 ms = 10 s for all three variables to reach the store.
                    for (int i = 0; i < 100 && store.ReadAll().Count < 3; i++)
                        Thread.Sleep(100);
                    var read = store.ReadAll();
                    var items = new[] { "TI-1", "FV-1", "XV-1" }.Select(id => read.FirstOrDefault(d => d.ID == id))
                        .Select(d => d == null ? "missing" : string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}|{3}", d.ID, d.Access, d.Quality, d.Value)).ToList();

                    // This is a write from the client side. The loop waits up to 10 s for it to
                    // show up as FV-1's Value_ToSave.
                    store.Write("FV-1", 7.5);
                    for (int i = 0; i < 100 && valve.Value_ToSave == null; i++)
                        Thread.Sleep(100);
                    // InvariantCulture keeps the decimal point a '.', which matches the expected
                    // 'saved 7.5'.
                    items.Add(string.Format(CultureInfo.InvariantCulture, "saved {0}", valve.Value_ToSave));
                    return items.ToArray();
                }
                finally
                {
                    server.Dispose();
                    host.Abort();
                    File.Delete(exe);
                }
            }
        }
    }
}
