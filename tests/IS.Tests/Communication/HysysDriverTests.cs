/*
 * Drives the HYSYS communication class end to end against a COM simulation reached through the
 * HysysCom assembly. Each test writes a two-row case file into a fresh temp folder, builds a
 * Project without running its constructor, and hands that project to CommunicationHysys. The tests
 * then start and stop the integrator. They poll the case object, read by reflection from the
 * driver's private simCase field, until values or simulated time reach the expected state. Dispose
 * releases the driver before deleting the folder, because the project uses that same folder as its
 * temp folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using IS.Communication;
using IS.Core;
using Xunit;

namespace IS.Tests.Communication
{
    /// <summary>
    /// The HYSYS driver, created as the runtime creates it, against the simulator's stand-in
    /// (found by its ProgID, as the start loads it) on a case the test writes.
    /// </summary>
    public class HysysDriverTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own GUID-named folder
        /// and case file.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "is-hysys-tests", Guid.NewGuid().ToString("N"));
        private CommunicationHysys _Hysys;

        public HysysDriverTests()
        {
            Directory.CreateDirectory(_Folder);
            // Loading the assembly first makes its types available to the driver's lookup. If the
            // assembly is missing, Assembly.Load throws and the constructor fails before the test
            // body runs.
            Assembly.Load("HysysCom");
        }

        public void Dispose()
        {
            // Disposing the driver disposes its project, which removes the project's temp folder.
            if (_Hysys != null) _Hysys.Dispose();
            // The existence check is needed because disposing the driver may already have removed
            // this folder through the project's temp folder.
            if (Directory.Exists(_Folder)) Directory.Delete(_Folder, true);
        }

        private CommunicationHysys Open(bool stepByStep = false)
        {
            // Each row is tab-separated into table, variable, flag and start value. FI-1 carries
            // True and TI-1 carries False, and the first test expects these to surface as
            // ReadWrite and Read.
            File.WriteAllLines(Path.Combine(_Folder, "plant.hsc"), new[] { "Feeds\tFI-1\tTrue\t12.5", "Feeds\tTI-1\tFalse\t80" });
            // GetUninitializedObject skips Project's constructor, so every member the driver needs
            // is set by hand below; anything not set stays null or default.
            var project = (Project)FormatterServices.GetUninitializedObject(typeof(Project));
            // Step-by-step mode with 30 steps is what StepByStepCaseAdvancesWhileRunning relies on
            // when it checks that time stops on multiples of 30.
            project.Globals = new Globals { ConnectionType = ConnectionTypes.Hysys, CasePath = _Folder, CaseName = "plant.hsc", ExecuteStepByStep = stepByStep, ExecuteStepByStep_Steps = 30 };
            project.Tags = new Tags();
            project.Alarms = new Alarms(project);
            project.TempFolderPath = _Folder;
            project.OriginalZipPath = Path.Combine(_Folder, "plant.aot");
            foreach (var name in new[] { "FI-1", "TI-1" })
                project.Tags.Add(new Tag { Name = name, PAR2 = "Feeds", HysysVar = name });
            // Keeping the driver in _Hysys lets Dispose release it even when an assertion fails
            // mid-test.
            return _Hysys = new CommunicationHysys(project, true);
        }

        /// <summary>
        /// The stand-in's case the driver has open.
        /// </summary>
        private static dynamic Case(CommunicationHysys hysys)
        {
            // If the field were renamed, GetField would return null and GetValue would throw
            // NullReferenceException rather than return a case.
            return typeof(CommunicationHysys).GetField("simCase", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hysys);
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 50 ms for up to 30 seconds, then asserts the condition once more, so a
            // timeout fails the test instead of silently passing.
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(30)) Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public void RunningCaseIsReadIntoTheVariablesAndWrittenFromThem()
        {
            var hysys = Open();
            var flow = hysys.Variables.Single(v => v.Name == "FI-1");
            var temperature = hysys.Variables.Single(v => v.Name == "TI-1");
            Assert.Equal(new[] { VariableStatus.ReadWrite, VariableStatus.Read }, new[] { flow.Status, temperature.Status });

            hysys.StartIntegrator();
            Assert.True(hysys.IsIntegratorRunning);
            // Equals here compares boxed objects, so the variable must hold the double 80.0; a
            // boxed int 80 would not match.
            WaitFor(() => Equals(temperature.Value, 80.0));
            // Writing Value_ToSave on the writable variable is expected to reach the case's FI-1
            // while the integrator runs.
            flow.Value_ToSave = 20.0;
            WaitFor(() => (double)Case(hysys).DataTables.Item("Feeds").VarDefinitions.Item("FI-1").Variable.Value == 20.0);

            hysys.StopIntegrator();
            Assert.False(hysys.IsIntegratorRunning);
        }

        [Fact]
        public void StepByStepCaseAdvancesWhileRunning()
        {
            var hysys = Open(stepByStep: true);
            dynamic integrator = Case(hysys).Solver.Integrator;

            hysys.StartIntegrator();
            // Reaching a CurrentTime of 60 or more shows the integrator kept advancing while
            // running.
            WaitFor(() => (double)integrator.CurrentTime >= 60);
            hysys.StopIntegrator();

            // After stopping, time must sit on a multiple of 30, such as 60 or 90 but never 75.
            Assert.Equal(0, (double)integrator.CurrentTime % 30);
        }

        [Fact]
        public void SnapshotIsSavedToAFileAndRestoresAMovedValue()
        {
            var hysys = Open();
            var flow = hysys.Variables.Single(v => v.Name == "FI-1");
            string folder = Path.Combine(_Folder, "Manual");

            // The snapshot is taken while FI-1 still holds the case's starting 12.5.
            Assert.True(hysys.SaveSnapshot(folder, "Run1", 7));
            flow.Value_ToSave = 20.0;
            // Calling Writer directly, with no integrator running, pushes the 20.0 into the case
            // so the reload has a change to undo.
            hysys.Writer(null, CancellationToken.None);
            // The saved file name joins the name, the number and the case name with @@ inside the
            // given folder: Run1, 7 and plant.hsc give Run1@@7@@plant.hsc.
            hysys.LoadSnapshot(Path.Combine(folder, "Run1@@7@@plant.hsc"));

            // Both the driver's variable and the case itself must be back at 12.5.
            Assert.Equal(12.5, flow.Value);
            Assert.Equal(12.5, (double)Case(hysys).DataTables.Item("Feeds").VarDefinitions.Item("FI-1").Variable.Value);
        }
    }
}
