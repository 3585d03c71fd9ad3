using System;
using System.IO;
using System.Linq;
using AspenTech.AspenOperatorTraining.Infrastructure;
using IS.Helper;
using IS.Tools.HistoricalData;
using Microsoft.Practices.Composite.Events;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IS.Tests.HistoricalData
{
    /// <summary>
    /// The history viewer's model on a session folder made by the test:
    /// SessionPath\S1\HistoricalData\Plant1\*.txt.
    /// </summary>
    public class HistoricalDataViewModelTests : IDisposable
    {
        private readonly string _SessionPath = Path.Combine(Path.GetTempPath(), "IS-history-" + Guid.NewGuid().ToString("N"));
        private readonly AOTHistoricalDataViewModel _ViewModel;

        public HistoricalDataViewModelTests()
        {
            ApplicationSessionInformation.SessionPath = _SessionPath;
            _ViewModel = new AOTHistoricalDataViewModel(null, new EventAggregator());
        }

        public void Dispose()
        {
            _ViewModel.RunCommand("Close", null);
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

        private const string Flow = "0:3f2504e0-4f89-11d3-9a0c-0305e82c3301\n1:FIC101\n6:kg/h\n100:202601011200000000,12.5\n100:202601011200010000,12.75\n";

        [Fact]
        public void SessionFolderIsScannedIntoFoldersAndFilesNamedByTheirNameLine()
        {
            var flow = Write("Plant1", "flow.txt", Flow);
            var level = Write("Plant1", "LIC200.txt", "0:5b0c1f7e-0000-4000-8000-000000000001\n1:LIC200\n100:202601011200000000,40\n");

            _ViewModel.RunCommand("InitializeFolder", null);

            var session = Assert.Single(_ViewModel.Folders);
            Assert.Equal("S1", session.Name);
            var group = Assert.Single(session);
            Assert.Equal("Plant1", group.Name);
            var files = group.Files.OrderBy(f => f.Name).ToList();
            Assert.Equal(new[] { "FIC101", "LIC200" }, files.Select(f => f.Name));
            Assert.Equal(new[] { flow, level }, files.Select(f => f.Path));
        }

        [Fact]
        public void ListedFileIsReadBackThroughItsListName()
        {
            Write("Plant1", "flow.txt", Flow);
            Write("Plant1", "LIC200.txt", "1:LIC200\n");
            _ViewModel.RunCommand("InitializeFolder", null);

            var list = new CommandGeneralParameter();
            _ViewModel.RunCommand("GetHistoryList", list);
            var tree = (JObject)list.Result;
            Assert.Equal("file", (string)tree["S1"]["Plant1"]["FIC101"]["type"]);

            var data = new CommandGeneralParameter { Parameter = "{\"S1\":{\"Plant1\":{\"FIC101\":{}}}}" };
            _ViewModel.RunCommand("GetHistoryData", data);
            Assert.Equal(Flow, data.Result);
        }

        [Fact]
        public void FileWithoutNameLineIsNotListedAndItsEmptyGroupIsDropped()
        {
            Write("Plant1", "flow.txt", Flow);
            Write("Plant2", "bad.txt", "0:5b0c1f7e-0000-4000-8000-000000000001\n1 LIC200\n100:202601011200000000,40\n");

            _ViewModel.RunCommand("InitializeFolder", null);

            var group = Assert.Single(Assert.Single(_ViewModel.Folders));
            Assert.Equal("Plant1", group.Name);
        }

        [Fact]
        public void UnknownNameIsAnsweredAsMissingFile()
        {
            Write("Plant1", "flow.txt", Flow);

            var data = new CommandGeneralParameter { Parameter = "{\"S1\":{\"Plant1\":{\"PIC9\":{}}}}" };
            _ViewModel.RunCommand("GetHistoryData", data);

            Assert.StartsWith("No file", (string)data.Result);
        }
    }
}
