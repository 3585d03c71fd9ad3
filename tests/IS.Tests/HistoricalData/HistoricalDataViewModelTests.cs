/*
 * Tests the history viewer's view model against session folders under a temporary SessionPath. The
 * folders are filled either by hand through Write or by a HistoricalDataManager recording a
 * communication's variables. The model is driven only through RunCommand: InitializeFolder scans
 * the folders into Folders, GetHistoryList and GetHistoryData answer through a
 * CommandGeneralParameter's Result, and Dispose runs Close before deleting the folder. Listed
 * flattens Folders into sorted file names. Some tests poll it, because a file written after
 * InitializeFolder reaches the model only through its watching.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AspenTech.AspenOperatorTraining.Infrastructure;
using IS.Communication;
using IS.Helper;
using IS.Tools.HistoricalData;
using Microsoft.Practices.Composite.Events;
using Newtonsoft.Json.Linq;
using Xunit;
using Variable = IS.Communication.Variable;
using Variables = IS.Communication.Variables;

namespace IS.Tests.HistoricalData
{
    /// <summary>
    /// The history viewer's model on a session folder made by the test:
    /// SessionPath\S1\HistoricalData\Plant1\*.txt.
    /// </summary>
    [Collection("Session folders")]
    public class HistoricalDataViewModelTests : IDisposable
    {
        private readonly string _SessionPath = Path.Combine(Path.GetTempPath(), "IS-history-" + Guid.NewGuid().ToString("N"));
        private readonly AOTHistoricalDataViewModel _ViewModel;

        public HistoricalDataViewModelTests()
        {
            // SessionPath is static. The test collection keeps these tests from running in
            // parallel, and each test points SessionPath at its own folder before building the
            // view model.
            ApplicationSessionInformation.SessionPath = _SessionPath;
            _ViewModel = new AOTHistoricalDataViewModel(null, new EventAggregator());
        }

        public void Dispose()
        {
            _ViewModel.RunCommand("Close", null);
            // Errors from the deletion are ignored, so a file still held open does not fail a test
            // whose assertions already ran.
            try { Directory.Delete(_SessionPath, true); } catch (IOException) { }
        }

        private string Write(string group, string file, string text)
        {
            var folder = Path.Combine(_SessionPath, "S1", "HistoricalData", group);
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, file);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        private string[] Listed()
        {
            return _ViewModel.Folders.SelectMany(s => s).SelectMany(g => g.Files).Select(f => f.Name).OrderBy(n => n).ToArray();
        }

        private string Read(string name)
        {
            // The parameter nests session, group and file name, the same shape as the result of
            // GetHistoryList.
            var data = new CommandGeneralParameter { Parameter = "{\"S1\":{\"Plant1\":{\"" + name + "\":{}}}}" };
            _ViewModel.RunCommand("GetHistoryData", data);
            return (string)data.Result;
        }

        [Fact]
        public void RecordedHistoryIsListedAndReadUnderTagNamesAlsoWhenRecordedWhileWatching()
        {
            // The manager records under this folder, so its files land in S1, where the view model
            // looks.
            ApplicationSessionInformation.SessionInformationFolderPath = Path.Combine(_SessionPath, "S1");
            var flow = new Variable { ID = Guid.NewGuid(), Name = "FIC-101", PAR1 = "U1", HysysVar = "FIC101.PV", Value = 12.5, Historify = true };
            var level = new Variable { ID = Guid.NewGuid(), Name = "LIC-200", PAR1 = "U1", HysysVar = "LIC200.PV", Value = 40.0 };
            var communication = new CommunicationBase(null) { Name = "Plant1", Variables = new Variables() };
            communication.Variables.Add(flow);
            communication.Variables.Add(level);
            // Only flow has Historify set, so the first Record is expected to write a file for
            // FIC-101 alone.
            var history = new HistoricalDataManager(communication) { HistoricalDataRecordEvery = 3600000, Historify = true };
            history.Record();

            _ViewModel.RunCommand("InitializeFolder", null);
            Assert.Equal(new[] { "FIC-101" }, Listed());

            level.Historify = true;
            history.Record();
            history.Dispose();
            // LIC-200's file is written after InitializeFolder, so it can appear only through the
            // model's watching. The loop gives it up to 30 s.
            var watch = Stopwatch.StartNew();
            while (!Listed().Contains("LIC-200") && watch.Elapsed < TimeSpan.FromSeconds(30))
                Thread.Sleep(50);
            Assert.Equal(new[] { "FIC-101", "LIC-200" }, Listed());

            var list = new CommandGeneralParameter();
            _ViewModel.RunCommand("GetHistoryList", list);
            Assert.Equal("file", (string)((JObject)list.Result)["S1"]["Plant1"]["LIC-200"]["type"]);
            // The two Record calls are expected to give FIC-101 two data lines that start with
            // '100:'.
            Assert.Equal(2, Read("FIC-101").Split('\n').Count(l => l.StartsWith("100:")));
            Assert.Contains("1:LIC-200", Read("LIC-200"));
        }

        [Fact]
        public void TagWhoseNameIsNoFileNameIsListedUnderItsFileAndRead()
        {
            ApplicationSessionInformation.SessionInformationFolderPath = Path.Combine(_SessionPath, "S1");
            var flow = new Variable { ID = Guid.NewGuid(), Name = "FIC:101/PV", PAR1 = "U1", HysysVar = "FIC101.PV", Value = 12.5, Historify = true };
            var communication = new CommunicationBase(null) { Name = "Plant1", Variables = new Variables() };
            communication.Variables.Add(flow);
            var history = new HistoricalDataManager(communication) { HistoricalDataRecordEvery = 3600000, Historify = true };
            history.Record();
            history.Dispose();

            _ViewModel.RunCommand("InitializeFolder", null);

            // The tag name holds ':' and '/', so the listed entry is the file's name, not the tag.
            // Reading by that entry still returns the '1:' line that carries the tag name.
            Assert.Contains("1:FIC:101/PV", Read(Assert.Single(Listed())));
        }

        [Fact]
        public void HistoryListIsGivenAfterAListedFileIsWrittenAgain()
        {
            var path = Write("Plant1", "FIC-101.txt", "1:FIC-101\n100:202601011200000000,12.5\n");
            _ViewModel.RunCommand("InitializeFolder", null);

            // The file is deleted and written again after the scan. The loop waits up to 30 s for
            // a second listed entry before asking for the list.
            System.IO.File.Delete(path);
            Write("Plant1", "FIC-101.txt", "1:FIC-101\n100:202601011300000000,13.5\n");
            var watch = Stopwatch.StartNew();
            while (Listed().Length < 2 && watch.Elapsed < TimeSpan.FromSeconds(30))
                Thread.Sleep(50);

            var list = new CommandGeneralParameter();
            _ViewModel.RunCommand("GetHistoryList", list);
            Assert.Equal("file", (string)((JObject)list.Result)["S1"]["Plant1"]["FIC-101"]["type"]);
        }

        [Fact]
        public void FileWithoutNameLineIsNotListedAndItsEmptyGroupIsDropped()
        {
            Write("Plant1", "FIC-101.txt", "1:FIC-101\n100:202601011200000000,12.5\n");
            // The second line reads '1 LIC-200' with a space, so this file has no '1:' name line.
            Write("Plant2", "LIC-200.txt", "0:5b0c1f7e-0000-4000-8000-000000000001\n1 LIC-200\n100:202601011200000000,40\n");

            _ViewModel.RunCommand("InitializeFolder", null);

            // The model is expected to hold one session with one group. Plant2, left with no
            // listed file, is not kept.
            var group = Assert.Single(Assert.Single(_ViewModel.Folders));
            Assert.Equal("Plant1", group.Name);
        }

        [Fact]
        public void UnknownNameIsAnsweredAsMissingFile()
        {
            Write("Plant1", "FIC-101.txt", "1:FIC-101\n");

            // No InitializeFolder ran here. A name with no file is answered with text, and no
            // exception is thrown.
            Assert.StartsWith("No file", Read("PIC-9"));
        }
    }
}
