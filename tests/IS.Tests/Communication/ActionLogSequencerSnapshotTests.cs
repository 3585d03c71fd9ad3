/*
 * Tests action logs, XML sequences, snapshot file naming, OPC server snapshots, pending writes and
 * historical data files against a fresh temporary folder. Communications are built directly,
 * mostly with a null project, from hand-made variables matched by ID. Several tests set static
 * ApplicationSessionInformation folder paths before acting, so they rely on not running alongside
 * other tests that set the same statics. xUnit makes one instance per test, so each test gets its
 * own folder, created in the constructor and deleted with all its contents in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using IS.Communication;
using IS.Core;
using IS.Helper;
using Xunit;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;

namespace IS.Tests.Communication
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, which keeps the static folder paths set
    /// here from being changed mid-test.
    /// </summary>
    [Collection("Session folders")]
    public class ActionLogSequencerSnapshotTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance's folder name is
        /// unique.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "is-comm-tests", Guid.NewGuid().ToString("N"));

        public ActionLogSequencerSnapshotTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        /// <summary>
        /// Variables is given a new collection because the tests add to it right after
        /// construction.
        /// </summary>
        private static CommunicationBase NewCommunication(params Variable[] variables)
        {
            var communication = new CommunicationBase(null) { Name = "Plant", Variables = new Variables() };
            foreach (var v in variables)
                communication.Variables.Add(v);
            return communication;
        }

        private static Variable NewVariable(string name, object value)
        {
            // HysysVar is set to the same text as Name, and a fresh ID lets log entries and
            // sequence tags point at this one variable.
            return new Variable { ID = Guid.NewGuid(), Name = name, HysysVar = name, Value = value };
        }

        /// <summary>
        /// Finished is subscribed before Start so a sequence that ends at once still sets the
        /// event; the wait fails the test after 20 s.
        /// </summary>
        private static void RunToEnd(Sequencer sequencer)
        {
            var finished = new ManualResetEventSlim();
            sequencer.Finished += (s, e) => finished.Set();
            sequencer.Start();
            Assert.True(finished.Wait(TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public void ActionLogIsSavedReadBackAndReplayedAsASequence()
        {
            // Save writes into this folder, where the files are counted below.
            ApplicationSessionInformation.ActionLogsFolderPath = _Folder;
            var valve = NewVariable("FV-1", 0.0);
            var start = new DateTime(2026, 1, 1, 8, 0, 0);
            var log = new ActionLogVariables { InitialTimestamp = start };
            // The action times are offsets from InitialTimestamp: 100 ms and 300 ms after start
            // come back as Time 100.0 and 300.0.
            log.AddActions(new[]
            {
                new ActionLogVariableDate(valve.ID, start.AddMilliseconds(100), 3.5),
                new ActionLogVariableDate(valve.ID, start.AddMilliseconds(300), 7)
            });

            // Two saves under the same name give two .txt files, so a save does not overwrite an
            // earlier one.
            log.Save("Plant/A");
            log.Save("Plant/A");
            var files = Directory.GetFiles(_Folder, "*.txt");
            Assert.Equal(2, files.Length);

            var read = ActionLogVariables.Deserialize(files.First());
            Assert.Equal(new[] { 100.0, 300.0 }, read.Select(a => a.Time));
            // The integer 7 is read back as the double 7.0.
            Assert.Equal(new[] { 3.5, 7.0 }, read.Select(a => a.Value));
            Assert.All(read, a => Assert.Equal(valve.ID, a.VariableID));

            RunToEnd(read.ConvertToSequence(NewCommunication(valve)));
            // Replay ends with the last logged value in Value_ToSave, the pending write, not in
            // Value.
            Assert.Equal(7.0, valve.Value_ToSave);

            // A communication without the logged variable's ID makes the conversion throw exactly
            // Exception, since Assert.Throws matches the exact type; a missing file deserializes
            // to null.
            Assert.Throws<Exception>(() => read.ConvertToSequence(NewCommunication(NewVariable("Other", 0.0))));
            Assert.Null(ActionLogVariables.Deserialize(Path.Combine(_Folder, "missing.txt")));
        }

        [Fact]
        public void XmlSequenceWritesValuesAndWaitsForATagCondition()
        {
            var valve = NewVariable("FV-1", 0.0);
            var level = NewVariable("LI-1", 0.0);
            string path = Path.Combine(_Folder, "sequence.xml");
            // Placeholders 0 to 4 are node IDs chained by Connections, 5 and 6 the valve and level
            // IDs: start, a 0.05 s wait, write 42.5, wait on LI-1 against 10, write 1.
            File.WriteAllText(path, string.Format(@"<Sequence><Controls>
  <ActionStart ID='{0}'/>
  <Connection SourceID='{0}' SinkID='{1}'/>
  <Transition ID='{1}'><T Type='0' WaitTime='0.05'/></Transition>
  <Connection SourceID='{1}' SinkID='{2}'/>
  <Action ID='{2}'><Items><I Tag='{5}' TagValue='42.5'/></Items></Action>
  <Connection SourceID='{2}' SinkID='{3}'/>
  <Transition ID='{3}'><T Type='5'><C Tag='{6}' TagValue='10' Condition='0' LogicCondition='0'/></T></Transition>
  <Connection SourceID='{3}' SinkID='{4}'/>
  <Action ID='{4}'><Items><I Tag='{5}' TagValue='1'/></Items></Action>
</Controls></Sequence>", Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), valve.ID, level.ID));

            var sequencer = new Sequencer(NewCommunication(valve, level), path);
            var finished = new ManualResetEventSlim();
            sequencer.Finished += (s, e) => finished.Set();
            sequencer.Start();

            // SpinUntil only waits up to 10 s without failing; the assertion after it reports the
            // failure.
            SpinWait.SpinUntil(() => Equals(valve.Value_ToSave, 42.5), TimeSpan.FromSeconds(10));
            Assert.Equal(42.5, valve.Value_ToSave);
            // With LI-1 still at 0 the type 5 transition holds the sequence, so it must not finish
            // within 300 ms.
            Assert.False(finished.Wait(300));

            // At 12 the transition passes and the last action writes 1.0.
            level.Value = 12.0;
            Assert.True(finished.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal(1.0, valve.Value_ToSave);
        }

        [Fact]
        public void SnapshotMarkerPathsPointAtTheCommunicationsOwnFile()
        {
            var communication = NewCommunication();
            // The private method is reached by its name; a renamed method leaves find null and the
            // invoke throws.
            var find = typeof(CommunicationBase).GetMethod("LoadSnapshot_FindRightFile", BindingFlags.Instance | BindingFlags.NonPublic);
            Func<string, string, string> findRightFile = (p, e) => (string)find.Invoke(communication, new object[] { p, e });

            // With three "@@" parts the last part is swapped for the communication's Name and the
            // extension: "Other" becomes "Plant".
            Assert.Equal("run@@7@@Plant.jssim", findRightFile("run@@7@@Other.jssim", "jssim"));
            Assert.Equal("run@@Plant.opc", findRightFile("run@@Other.opc", "opc"));
            // No marker, or an empty extension, gives null; four parts come back unchanged.
            Assert.Null(findRightFile("run.opc", "opc"));
            Assert.Null(findRightFile("run@@x", ""));
            Assert.Equal("a@@b@@c@@d", findRightFile("a@@b@@c@@d", "opc"));
        }

        /// <summary>
        /// A case file without an extension names the link; when that name's snapshot folder is
        /// there from an earlier session, this session gets a folder of its own.
        /// </summary>
        [Fact]
        public void CaseWithoutAnExtensionGetsASnapshotFolderOfItsOwn()
        {
            // A "plant" folder already exists, so the session is expected to take "plant-1".
            ApplicationSessionInformation.APDynamicsSnapshotsFolderPath = Path.Combine(_Folder, "Snapshots");
            Directory.CreateDirectory(Path.Combine(_Folder, "Snapshots", "plant"));
            // GetUninitializedObject skips Project's constructor, so only the members set on the
            // next lines are filled.
            var project = (Project)FormatterServices.GetUninitializedObject(typeof(Project));
            project.Globals = new Globals { ConnectionType = ConnectionTypes.OPC, CasePath = _Folder, CaseName = "plant" };
            project.Tags = new Tags();
            project.Alarms = new Alarms(project);

            var communication = new CommunicationBase(project, false);

            Assert.Equal(Path.Combine(_Folder, "Snapshots", "plant-1", "Manual"), communication.SnapshotPath_Manual);
        }

        [Fact]
        public void OpcServerSnapshotRestoresTheSavedValues()
        {
            var flow = NewVariable("FI-1", 3.25);
            var mode = NewVariable("MODE", "auto");
            var server = new CommunicationOPCServer(null) { Name = "Plant", Variables = new Variables() };
            server.Variables.Add(flow);
            server.Variables.Add(mode);

            Assert.True(server.SaveSnapshot(_Folder, "snap", "1"));
            // The file is named after the prefix and the server's Name.
            Assert.True(File.Exists(Path.Combine(_Folder, "snap@@Plant.opc")));

            flow.Value = 9.0;
            mode.Value = "manual";
            // The load path names "Unit2", yet the values come back from the "Plant" file saved
            // above.
            server.LoadSnapshot(Path.Combine(_Folder, "snap@@Unit2.opc"));

            Assert.Equal(3.25, flow.Value);
            Assert.Equal("auto", mode.Value);
        }

        [Fact]
        public void XmlSequenceWithoutAStartActionFinishesAtOnce()
        {
            string path = Path.Combine(_Folder, "sequence.xml");
            File.WriteAllText(path, "<Sequence><Controls/></Sequence>");

            // An empty Controls element has no start action, so Finished must fire or RunToEnd
            // fails after 20 s.
            RunToEnd(new Sequencer(NewCommunication(), path));
        }

        /// <summary>
        /// A snapshot entry whose variable is gone is passed over; the entries after it are restored.
        /// </summary>
        [Fact]
        public void OpcUaServerSnapshotSkipsAVariableItNoLongerHas()
        {
            var saved = new CommunicationOPCUAServer(null) { Name = "Plant", Variables = new Variables() };
            // GONE comes first in the saved file, so the restore must go past its missing entry to
            // reach FI-1.
            saved.Variables.Add(NewVariable("GONE", 1.0));
            saved.Variables.Add(NewVariable("FI-1", 3.25));
            Assert.True(saved.SaveSnapshot(_Folder, "snap", "1"));

            var flow = NewVariable("FI-1", 9.0);
            var server = new CommunicationOPCUAServer(null) { Name = "Plant", Variables = new Variables() };
            server.Variables.Add(flow);
            server.LoadSnapshot(Path.Combine(_Folder, "snap@@Unit2.opc"));

            Assert.Equal(3.25, flow.Value);
        }

        /// <summary>
        /// Pending values beyond Int32 or not numeric (text typed before the first read) are not the
        /// -32768 drop marker: they, and the values after them, are taken on the same write pass.
        /// </summary>
        [Fact]
        public void OpcServersTakeEveryPendingValueOnAWritePass()
        {
            // Both server kinds get the same checks; Variables is replaced for each.
            foreach (CommunicationBase server in new CommunicationBase[] { new CommunicationOPCServer(null), new CommunicationOPCUAServer(null) })
            {
                var flow = NewVariable("FI-1", 0.0);
                var pressure = NewVariable("PI-1", 0.0);
                var level = NewVariable("LI-1", 0.0);
                server.Variables = new Variables();
                server.Variables.Add(flow);
                server.Variables.Add(pressure);
                server.Variables.Add(level);
                // 1e10 is above Int32.MaxValue, 2,147,483,647.
                flow.Value_ToSave = 1e10;
                pressure.Value_ToSave = "12.5 bar";
                level.Value_ToSave = 2.5;

                // A single call with no cancellation must take all three pending values.
                server.Writer(null, CancellationToken.None);

                Assert.Equal(new object[] { 1e10, "12.5 bar", 2.5 }, new[] { flow.Value, pressure.Value, level.Value });
                // A value once written clears its Value_ToSave.
                Assert.Null(pressure.Value_ToSave);
            }
        }

        [Fact]
        public void HistoricalDataIsWrittenInTheHistoryViewersLayout()
        {
            // Files are expected under Session1/HistoricalData/<communication Name>.
            ApplicationSessionInformation.SessionInformationFolderPath = Path.Combine(_Folder, "Session1");
            var flow = NewVariable("FI-1", 3.25);
            flow.Historify = true;
            var text = NewVariable("MODE", "auto");
            text.Historify = true;
            var communication = NewCommunication(flow, text, NewVariable("TI-1", 1.0));
            // Points are added only by the two direct Record calls below.
            var history = new HistoricalDataManager(communication) { HistoricalDataRecordEvery = 3600000, Historify = true };

            history.Record();
            flow.Value = 4.5;
            history.Record();
            history.Dispose();

            // Only FI-1 gets a file: MODE is historified but holds text, and TI-1 is not
            // historified.
            var files = Directory.GetFiles(Path.Combine(_Folder, "Session1", "HistoricalData", "Plant"), "*.txt");
            var lines = File.ReadAllLines(Assert.Single(files));
            Assert.Equal("FI-1.txt", Path.GetFileName(files[0]));
            // The header holds "0:" with the ID, then "1:" with the name; each point line is
            // "100:" then an 18-character timestamp, a comma and the value.
            Assert.Equal("0:" + flow.ID, lines[0]);
            Assert.Equal("1:FI-1", lines[1]);
            var points = lines.Where(l => l.StartsWith("100:")).Select(l => l.Substring(4).Split(',')).ToList();
            Assert.Equal(new[] { "3.25", "4.5" }, points.Select(p => p[1]));
            Assert.All(points, p => Assert.Equal(18, p[0].Length));
        }
    }
}
