using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml;
using Advosol.EasyUA;
using APDynamicsCom;
using IS.Communication;
using IS.Core;
using IS.Editor;
using IS.Helper;
using OPCDA.NET;
using Siemens.Simit.CS.CSAPI;
using Xunit;
using ConfigurationData = IS.Communication.ConfigurationData;
using Variable = IS.Communication.Variable;

namespace IS.Tests.Communication
{
    /// <summary>
    /// Each driver as the runtime creates it, against its stand-in: the test plays the simulator
    /// (an OPC DA client of the same stand-in server, or the stand-in's own objects). A Project's
    /// constructor builds WPF curve collections, so the projects are made without it. The synchro
    /// manager is left out: it loads its members with Project.LoadFromZip(string), which runs that
    /// constructor, and it holds a WPF Window. So is the OPC DA bridge (CommunicationOPCServer): it
    /// reaches its service over net.pipe, which Mono's WCF does not run.
    /// </summary>
    public class DriverTests : IDisposable
    {
        private static readonly Lazy<ServiceHost> _Simit = new Lazy<ServiceHost>(Siemens.Simit.CS.CSAPI.ControlSystemServer.Start);
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "is-driver-tests", Guid.NewGuid().ToString("N"));

        public DriverTests()
        {
            Directory.CreateDirectory(Path.Combine(_Folder, "project"));
            ConfigurationData.CurrentConfiguration.ThreadReadDelay = 100;
            ApplicationSessionInformation.MainAppPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        private T NewProject<T>(ConnectionTypes type, string server, params string[] items) where T : Project
        {
            var project = (T)FormatterServices.GetUninitializedObject(typeof(T));
            project.Globals = new Globals { ConnectionType = type, OPCIPAddress = "127.0.0.1", OPCServerName = server };
            project.Tags = new Tags();
            foreach (string item in items)
                project.Tags.Add(new Tag { Name = item, HysysVar = item });
            project.Alarms = new Alarms(project);
            project.TempFolderPath = Path.Combine(_Folder, "project");
            project.OriginalZipPath = Path.Combine(_Folder, "plant.aot");
            return project;
        }

        /// <summary>
        /// The simulator's side of the OPC DA server the driver reads.
        /// </summary>
        private static OpcGroup Simulator(string server, params string[] items)
        {
            var opc = new OPCDA.NET.OpcServer();
            opc.Connect("localhost", server);
            var group = opc.AddGroup("simulator", true, 100);
            group.AddItems(items);
            return group;
        }

        private static object Item(OpcGroup simulator, string item)
        {
            int[] errors;
            return simulator.Read(new[] { item }, out errors)[0];
        }

        private static void Set(OpcGroup simulator, string item, object value)
        {
            simulator.Write(new[] { item }, new[] { value });
        }

        private static Variable Var(CommunicationBase driver, string item)
        {
            return driver.Variables.First(v => v.HysysVar == item);
        }

        private static void WaitFor(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(40), "Timed out: " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// While the driver runs: a simulator value reaches the variable, a Value_ToSave the simulator.
        /// </summary>
        private static void Exchanges(CommunicationBase driver, OpcGroup simulator, string read, string write)
        {
            Set(simulator, read, 2.5);
            WaitFor(() => Equals(Var(driver, read).Value, 2.5), read + " read");
            Var(driver, write).Value_ToSave = 7.0;
            WaitFor(() => Equals(Item(simulator, write), 7.0), write + " written");
        }

        /// <summary>
        /// Saved at 5, moved to 9, loaded: the driver reads 5 again.
        /// </summary>
        private void SnapshotRestores(CommunicationBase driver, OpcGroup simulator, string item)
        {
            Set(simulator, item, 5.0);
            Assert.True(driver.SaveSnapshot(_Folder, "snap", "1"));
            Set(simulator, item, 9.0);
            driver.LoadSnapshot(Path.Combine(_Folder, "snap@@1@@x"));
            WaitFor(() => Equals(Var(driver, item).Value, 5.0), item + " restored");
        }

        [Fact]
        public void OpcDa_ExchangesValues_AndTheIndexSkipsTheUnreadValue()
        {
            var project = NewProject<Project>(ConnectionTypes.OPC, "Test.OpcDa", "TI-1", "FV-1");
            var tag = project.Tags.First();
            tag.PI_IsPartOf = true;
            tag.PI_Type = PerformanceIndicatorTypes.Integrate;
            tag.PI_WeightFactor = 1;
            var simulator = Simulator("Test.OpcDa", "TI-1", "FV-1");
            var driver = new CommunicationOpc(project, true);
            try
            {
                driver.StartIntegrator();
                Assert.True(driver.IsIntegratorRunning);
                Exchanges(driver, simulator, "TI-1", "FV-1");
                Assert.True(driver.PerformanceIndexManager.Values.Single().IndexContribution >= 0);
                driver.StopIntegrator();
                Assert.False(driver.IsIntegratorRunning);
            }
            finally
            {
                driver.Dispose();
            }
        }

        [Fact]
        public void OpcUa_AtTheDefaultAddress_ExchangesValues()
        {
            var project = NewProject<Project>(ConnectionTypes.OPC, null, "TI-1", "FV-1");
            project.Globals.OPCServerType = OPCServerTypes.OPCUA;
            var simulator = new UaClient(this).CreateSession(project.Globals.OPCUAServerAddress, false, "simulator");
            simulator.Connect(null);
            var driver = new CommunicationOpcUA(project, true);
            try
            {
                driver.StartIntegrator();
                var ti = (Opc.Ua.VariableNode)simulator.ReadNode("ns=2;s=TI-1");
                simulator.WriteAttribute(simulator.MakeWriteValue(ti, 2.5));
                WaitFor(() => Equals(Var(driver, "TI-1").Value, 2.5), "TI-1 read");
                Var(driver, "FV-1").Value_ToSave = 7.0;
                WaitFor(() => Equals(simulator.ReadValue(Opc.Ua.NodeId.Parse("ns=2;s=FV-1")).Value, 7.0), "FV-1 written");
                driver.StopIntegrator();
                Assert.False(driver.IsIntegratorRunning);
            }
            finally
            {
                driver.Dispose();
            }
        }

        /// <summary>
        /// DeltaV's and JSSim's SaveSnapshot warn with a WPF MessageBox, which Mono cannot load:
        /// their snapshots are followed through the code only.
        /// </summary>
        [Fact]
        public void DeltaV_RunsAndStops()
        {
            var project = NewProject<Project>(ConnectionTypes.DeltaV, "Test.DeltaV", "TI-1", "FV-1");
            project.Globals.DeltaV_Workstation = "WS1";
            var simulator = Simulator("Test.DeltaV", "TI-1", "FV-1", "WS1/CONT/SIM_FACTOR");
            var driver = new CommunicationDeltaV(project);
            try
            {
                driver.StartIntegrator();
                Assert.Equal(1.0, Convert.ToDouble(Item(simulator, "WS1/CONT/SIM_FACTOR")));
                Exchanges(driver, simulator, "TI-1", "FV-1");
                driver.StopIntegrator();
                Assert.Equal(0.0, Convert.ToDouble(Item(simulator, "WS1/CONT/SIM_FACTOR")));
            }
            finally
            {
                driver.Dispose();
            }
        }

        [Fact]
        public void JSSim_RunsAndStops()
        {
            var project = NewProject<Project>(ConnectionTypes.JSSim, "Test.JSSim", "TI-1", "FV-1");
            project.Globals.ExecuteStepByStep_Running = true;
            var simulator = Simulator("Test.JSSim", "TI-1", "FV-1");
            var driver = new CommunicationJSSim(project);
            try
            {
                driver.StartIntegrator();
                WaitFor(() => Equals(Var(driver, "SCR.SimControl/CurrentStateTxt").Value, "RUNNING"), "running");
                Exchanges(driver, simulator, "TI-1", "FV-1");
                driver.StopIntegrator();
                Assert.False(driver.IsIntegratorRunning);
            }
            finally
            {
                driver.Dispose();
            }
        }

        /// <summary>
        /// An IC saved while the simulator is stopped is carried out when written, not on a later
        /// read, so the load that follows finds it.
        /// </summary>
        [Fact]
        public void PCXSim_KeepsAnICSavedWhileStopped_AndRuns()
        {
            var project = NewProject<Project>(ConnectionTypes.PCXSim, "Test.PCXSim", "TI-1", "FV-1");
            var simulator = Simulator("Test.PCXSim", "TI-1", "FV-1");
            var driver = new CommunicationPCXSim(project);
            try
            {
                SnapshotRestores(driver, simulator, "TI-1");
                driver.StartIntegrator();
                Exchanges(driver, simulator, "TI-1", "FV-1");
                driver.StopIntegrator();
                Assert.False(driver.IsIntegratorRunning);
            }
            finally
            {
                driver.Dispose();
            }
        }

        /// <summary>
        /// Driven by StartIntegrator alone, a step-by-step link sends a new step each time the
        /// simulator has seen the last one, and none once stopped.
        /// </summary>
        private static void StepsUntilStopped(CommunicationBase driver, Func<bool> stepped, System.Action seen)
        {
            try
            {
                driver.StartIntegrator();
                for (int i = 0; i < 3; i++)
                {
                    WaitFor(stepped, "step " + i);
                    seen();
                }
                driver.StopIntegrator();
                Thread.Sleep(500);
                seen();
                Thread.Sleep(500);
                Assert.False(stepped(), "stepped after stop");
            }
            finally
            {
                driver.Dispose();
            }
        }

        [Fact]
        public void JSSim_And_PCXSim_StepByStep_TakeTheirSteps()
        {
            var jssim = NewProject<Project>(ConnectionTypes.JSSim, "Test.JSSimSteps", "TI-1");
            jssim.Globals.ExecuteStepByStep = true;
            jssim.Globals.ExecuteStepByStep_Steps = 2;
            var jssimServer = Simulator("Test.JSSimSteps", "SCR.SimControl/SimTimeUtcTxt");
            Func<object> time = () => Item(jssimServer, "SCR.SimControl/SimTimeUtcTxt");
            object last = null;
            StepsUntilStopped(new CommunicationJSSim(jssim), () => !Equals(time(), last), () => last = time());

            var pcxsim = NewProject<Project>(ConnectionTypes.PCXSim, "Test.PCXSimSteps", "TI-1");
            pcxsim.Globals.ExecuteStepByStep = true;
            pcxsim.Globals.ExecuteStepByStep_Steps = 5;
            var pcxsimServer = Simulator("Test.PCXSimSteps", "PCXSIM.CONTROL.SIMCMD.DELTAT");
            StepsUntilStopped(new CommunicationPCXSim(pcxsim), () => Equals(Convert.ToDouble(Item(pcxsimServer, "PCXSIM.CONTROL.SIMCMD.DELTAT")), 5.0),
                () => Set(pcxsimServer, "PCXSIM.CONTROL.SIMCMD.DELTAT", 0.0));
        }

        /// <summary>
        /// The case's process data table holds a computed TI1 and a fixed FV1. A value set while
        /// the case is closed in the simulator is written once it is open again. With the
        /// simulator left open, the read/write loop and the snapshot recorder still end with the
        /// driver.
        /// </summary>
        [Fact]
        public void AcmAd_RunsRestoresASnapshot_AndItsLoopEndsWithIt()
        {
            var project = NewProject<Project>(ConnectionTypes.ACM, null);
            foreach (string tag in new[] { "TI1", "FV1" })
                project.Tags.Add(new Tag { Name = tag, HysysVar = tag, PAR1 = "ProcessDataTable", PAR2 = "Form1" });
            project.Globals.CaseName = "plant.acmf";
            project.Globals.LeaveHysysOpened = true;
            File.WriteAllLines(Path.Combine(project.TempFolderPath, "plant.acmf"), new[] { "Form1\tB1.T\tTI1\tFree\t3.5", "Form1\tB1.F\tFV1\tFixed\t1" });
            var driver = new CommunicationAPDynamics(project, true);
            var app = (ModelerApplication)typeof(CommunicationAPDynamics).GetField("appACM", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(driver);
            Func<string, FlowsheetVariable> value = path => app.Simulation.Flowsheet.Resolve(path);
            try
            {
                driver.StartIntegrator();
                Assert.True(driver.IsIntegratorRunning);
                WaitFor(() => Equals(Var(driver, "TI1").Value, 3.5), "TI1 read");
                Var(driver, "FV1").Value_ToSave = 6.0;
                WaitFor(() => value("B1.F").Value == 6.0, "FV1 written");

                value("B1.T").Value = 5;
                Assert.True(driver.SaveSnapshot(_Folder, "snap", "1"));
                value("B1.T").Value = 9;
                WaitFor(() => Equals(Var(driver, "TI1").Value, 9.0), "TI1 moved");
                driver.LoadSnapshot(Path.Combine(_Folder, "snap@@1@@x"));
                Assert.Equal(5.0, Var(driver, "TI1").Value);
                Assert.False(driver.IsIntegratorRunning);
                string document = app.ActiveDocument;
                app.CloseDocument(false);
                Var(driver, "FV1").Value_ToSave = 4.0;
                driver.Writer(null, CancellationToken.None);
                app.OpenDocument(document);

                driver.StartIntegrator();
                value("B1.T").Value = 7;
                WaitFor(() => Equals(Var(driver, "TI1").Value, 7.0), "TI1 read again");
                WaitFor(() => value("B1.F").Value == 4.0, "FV1 written once the case is open");
            }
            finally
            {
                driver.Dispose();
            }
            var loop = (CancellationTokenSource)typeof(CommunicationAPDynamics).GetField("_integratorLoop", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(driver);
            Assert.True(loop.IsCancellationRequested);
            var recorder = typeof(APDynamicsSnapshotManager).GetField("worker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(driver.ACMSnapshotManager);
            Assert.True(((CancellationTokenSource)typeof(JobPool).GetField("_Cancel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(recorder)).IsCancellationRequested);
        }

        /// <summary>
        /// The driver DLL is found in additionaldrivers beside the program; values go through OPC DA.
        /// </summary>
        [Fact]
        public void External_CallsItsDriverAndExchangesValues()
        {
            var project = NewProject<Project>(ConnectionTypes.External, "Test.Ext", "TI-1", "FV-1");
            project.Globals.External_Module_Name = "ExtDriver";
            var simulator = Simulator("Test.Ext", "TI-1", "FV-1");
            var driver = new CommunicationExt(project);
            try
            {
                driver.StartIntegrator();
                Exchanges(driver, simulator, "TI-1", "FV-1");
                driver.StopIntegrator();
                Assert.True(driver.SaveSnapshot(_Folder, "snap", "1"));
                Assert.Single(Directory.GetFiles(_Folder, "snap@@*.abb"));
            }
            finally
            {
                driver.Dispose();
            }
        }

        [Fact]
        public void ABB_RunsAndRestoresASnapshot()
        {
            var project = NewProject<Project>(ConnectionTypes.ABB, "Test.ABB", "TI-1", "FV-1");
            var simulator = Simulator("Test.ABB", "TI-1", "FV-1");
            var driver = new CommunicationABB(project);
            try
            {
                driver.StartIntegrator();
                Exchanges(driver, simulator, "TI-1", "FV-1");
                SnapshotRestores(driver, simulator, "TI-1");
                driver.StopIntegrator();
                Assert.False(driver.IsIntegratorRunning);
            }
            finally
            {
                driver.Dispose();
            }
        }

        /// <summary>
        /// A snapshot that Simit refuses (its simulation closed) is not reported saved. The project
        /// is closed with the driver, from the initialised state a stopped run leaves.
        /// </summary>
        [Fact]
        public void Simit_RunsAndRestoresASnapshot()
        {
            Assert.NotNull(_Simit.Value);
            var project = NewProject<Project>(ConnectionTypes.Simit, "Test.Simit", "TI-1", "FV-1");
            project.Globals.Simi_File = Path.Combine(_Folder, "plant.simit");
            project.Globals.CloseSimitProject = true;
            var simulator = Simulator("Test.Simit", "TI-1", "FV-1");
            var driver = new CommunicationSimit(project);
            try
            {
                var result = ControlSystemResult.OK;
                string error = null;
                ((IControlSystem)_Simit.Value.SingletonInstance).SimClose(CommunicationSimit.ClientID, ref result, ref error);
                Assert.False(driver.SaveSnapshot(_Folder, "closed", "1"));
                driver.StartIntegrator();
                Exchanges(driver, simulator, "TI-1", "FV-1");
                SnapshotRestores(driver, simulator, "TI-1");
                driver.StopIntegrator();
                Assert.False(driver.IsIntegratorRunning);
            }
            finally
            {
                driver.Dispose();
            }
        }

        /// <summary>
        /// With no Simit service at its address when the program has just started (no channel
        /// yet), the driver is left unconnected and is still disposed.
        /// </summary>
        [Fact]
        public void Simit_WithoutAService_IsStillDisposed()
        {
            SIMITClient.proxy = null;
            var project = NewProject<Project>(ConnectionTypes.Simit, "Test.SimitGone", "TI-1");
            project.Globals.OPCIPAddress = "127.0.0.2";
            var driver = new CommunicationSimit(project);
            Assert.False(driver._isLoadSuccess);
            driver.Dispose();
        }

        /// <summary>
        /// A VMGSim project as the editor's globals page leaves it (case file chosen, OPC address
        /// and server name typed), saved and opened: it runs its own cycle only (the OPC base starts
        /// none), and a snapshot restores.
        /// </summary>
        [Fact]
        public void VMGSim_FromTheEditor_RunsOneCycleAndRestoresASnapshot()
        {
            string cases = Path.Combine(_Folder, "cases");
            Directory.CreateDirectory(cases);
            File.WriteAllText(Path.Combine(cases, "plant.vmg"), "/Integrator.RealTime = 0");
            var editor = NewProject<ProjectEditor>(ConnectionTypes.VMGSim, "Test.VMGSim", "TI-1", "FV-1");
            editor.SetNewCaseFile(Path.Combine(cases, "plant.vmg"));
            var saved = new StringBuilder();
            editor.Globals.Serialize(saved);
            var project = NewProject<Project>(ConnectionTypes.OPC, null, "TI-1", "FV-1");
            var xml = new XmlDocument();
            xml.LoadXml("<Globals>" + saved + "</Globals>");
            project.Globals.Deserialize(xml.DocumentElement);
            // The ProgID is looked up in the loaded assemblies: load the stand-in's.
            Assert.NotNull(typeof(VMGSimCom.VMGSimApplication));

            var simulator = Simulator("Test.VMGSim", "TI-1", "FV-1");
            var driver = new CommunicationVMGSim(project, true);
            try
            {
                Assert.True(driver._isLoadSuccess);
                driver.StartIntegrator();
                Exchanges(driver, simulator, "TI-1", "FV-1");
                Assert.Null(typeof(CommunicationOpc).GetField("_integratorLoop", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(driver));
                driver.StopIntegrator();
                SnapshotRestores(driver, simulator, "TI-1");
            }
            finally
            {
                driver.Dispose();
            }
        }
    }
}
