/*
 * Unit tests for the editor's name checks on tags, streams and alarms, table row cloning, case
 * file replacement, synchro deletion and the simulator case helper. Each test gets its own
 * temporary folder, which the constructor creates and Dispose deletes with its contents.
 * NewProject points a project's temp, communications and zip paths into that folder. Tests that
 * touch files first build the folder contents, then call one editor method, then compare the
 * folder's file names and the project's Globals.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using IS.Core;
using IS.Editor;
using IS.Helper;
using Xunit;

namespace IS.Tests.Editor
{
    /// <summary>
    /// The editor's settings, checks, case files and simulator case helpers. A Project's
    /// constructor builds WPF curve collections, so the projects here are made without it.
    /// </summary>
    public class EditorTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own GUID-named folder
        /// and sees no other test's files.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "is-editor-tests", Guid.NewGuid().ToString());

        public EditorTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        /// <summary>
        /// GetUninitializedObject runs neither constructors nor field initializers, so every member
        /// not set here keeps its default. The CaseName "plant.case" matches the file that the
        /// Hysys import test writes.
        /// </summary>
        private T NewProject<T>(ConnectionTypes connection) where T : Project
        {
            var project = (T)FormatterServices.GetUninitializedObject(typeof(T));
            project.Globals = new Globals() { ConnectionType = connection, CaseName = "plant.case" };
            project.TempFolderPath = _Folder;
            project.TempFolderCommunicationsPath = Path.Combine(_Folder, "individual_communications");
            project.OriginalZipPath = Path.Combine(_Folder, "plant.aot");
            return project;
        }

        [Fact]
        public void ImportedTagsWithTheSameNameAreFlaggedAfterTheImport()
        {
            var tags = new TagsEditor();
            foreach (var name in new[] { "FI-1", "PI-2", "FI-1" })
            {
                // imported = true marks the tags as coming from an import, and EndImport is
                // expected to clear that mark on every tag.
                tags.Add(new TagEditor() { Name = name, imported = true });
            }

            tags.Validate();
            tags.EndImport();

            // Both FI-1 entries are flagged, not only the second one, while PI-2 stays clear.
            Assert.Equal(new[] { true, false, true }, tags.Select(t => t.HasError));
            Assert.DoesNotContain(tags, t => t.imported);
        }

        [Fact]
        public void TagCheckNeverClearsAFlag()
        {
            var tags = new TagsEditor();
            tags.Add(new TagEditor() { Name = "TI-1", HasError = true });
            tags.Add(new TagEditor() { Name = "TI-2" });

            // The tag check only adds flags: TI-1 keeps the HasError set before the check,
            // although its name is unique.
            tags.Validate();

            Assert.Equal(new[] { true, false }, tags.Select(t => t.HasError));
        }

        [Fact]
        public void StreamsWithTheSameNameAreFlagged()
        {
            var streams = new EditorStreams();
            foreach (var name in new[] { "Feed", "Product", "Feed" })
            {
                streams.Add(new SimStream() { Name = name });
            }

            streams.Validate();

            Assert.Equal(new[] { true, false, true }, streams.Select(s => s.HasError));
        }

        [Fact]
        public void AlarmCheckClearsTheFlagOfAnAlarmWhoseNameIsUniqueAgain()
        {
            var project = NewProject<Project>(ConnectionTypes.OPC);
            var alarms = new AlarmsEditor(project);
            // All five alarms start flagged, so the second Validate has to clear flags, unlike the
            // tag check.
            foreach (var name in new[] { "HI-1", "HI-1", "pt-1", "PT-1", "" })
            {
                alarms.Add(new Alarm(project.Tags) { Name = name, HasError = true });
            }
            alarms.Validate();

            // Renaming the second HI-1 leaves HI-1 and LO-1 each unique, so both are expected to
            // lose their flags.
            alarms[1].Name = "LO-1";
            alarms.Validate();

            // A blank name and names that differ only in case stay flagged.
            Assert.Equal(new[] { false, false, true, true, true }, alarms.Select(a => a.HasError));
        }

        [Fact]
        public void CopiedTableRowStaysReadOnly()
        {
            var row = new ISEditorTableRow(null) { Name = "Feed", Units = 2, ReadOnly = true };

            var copy = row.Clone(null);

            Assert.True(copy.ReadOnly);
            Assert.Equal("Feed", copy.Name);
        }

        [Fact]
        public void NewCaseFileReplacesTheCaseFilesInTheTempFolder()
        {
            var project = NewProject<ProjectEditor>(ConnectionTypes.Hysys);
            File.WriteAllText(Path.Combine(_Folder, "old.hsc"), "old case");
            File.WriteAllText(Path.Combine(_Folder, "project.xml"), "<Project />");
            // The '&' in the folder name is what makes CasePath come back XML-escaped as &amp;.
            var source = Path.Combine(_Folder, "cases & runs");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "new.dynf"), "new case");

            project.SetNewCaseFile(Path.Combine(source, "new.dynf"));

            // GetFiles is not recursive, so the copy in the source folder is not counted. The test
            // expects old.hsc to be gone, new.dynf to be copied in and project.xml to be left
            // alone.
            Assert.Equal(new[] { "new.dynf", "project.xml" }, Directory.GetFiles(_Folder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("new.dynf", project.Globals.CaseName);
            Assert.Equal(Path.Combine(_Folder, "cases &amp; runs"), project.Globals.CasePath);
        }

        [Fact]
        public void MissingCaseFileLeavesNoCase()
        {
            var project = NewProject<ProjectEditor>(ConnectionTypes.Hysys);
            File.WriteAllText(Path.Combine(_Folder, "old.usc"), "old case");

            // The old case is expected to be removed even though the new path does not exist, and
            // Globals loses the CaseName set in NewProject.
            project.SetNewCaseFile(Path.Combine(_Folder, "none.hsc"));

            Assert.Empty(Directory.GetFiles(_Folder));
            Assert.Null(project.Globals.CaseName);
            Assert.Null(project.Globals.CasePath);
        }

        [Fact]
        public void DeletedSynchroTakesItsFileWithIt()
        {
            var project = NewProject<Project>(ConnectionTypes.Hysys);
            var synchros = new SynchrosEditor(project);
            var kept = synchros.AddNew();
            var deleted = synchros.AddNew();
            kept.Path = "unit1.aot";
            deleted.Path = "unit2.aot";
            File.WriteAllText(Path.Combine(project.TempFolderCommunicationsPath, "unit1.aot"), "1");
            File.WriteAllText(Path.Combine(project.TempFolderCommunicationsPath, "unit2.aot"), "2");

            // Setting Delete, with no call to a remove method, is expected to drop the synchro
            // from the collection and delete unit2.aot from the communications folder.
            deleted.Delete = true;

            Assert.Same(kept, synchros.Single());
            Assert.IsType<SynchroEditor>(kept);
            Assert.Equal(new[] { "unit1.aot" }, Directory.GetFiles(project.TempFolderCommunicationsPath).Select(Path.GetFileName));
        }

        [Fact]
        public void HysysCaseImportListsTheTablesAndReadsTheVariablesOfOne()
        {
            // The simulator's stand-in, loaded as the start loads it and found by its ProgID.
            Assembly.Load("HysysCom");
            var project = NewProject<Project>(ConnectionTypes.Hysys);
            // Each row is tab-separated: table, tag, a True/False flag, a value, then optional
            // units and description. The Products row has no units or description.
            File.WriteAllLines(Path.Combine(_Folder, "plant.case"), new[]
            {
                "Feeds\tFI-1\tTrue\t12.5\tkg/h\tFeed flow",
                "Products\tPI-2\tTrue\t3",
                "Feeds\tTI-1\tFalse\t80\tC\tFeed temperature",
                "Spare\tLI-9\tmaybe\t1"
            });
            var helper = new SimulatorHelper(project);

            // Tables come in first-seen order. Spare, whose only row has the flag 'maybe', is not
            // listed.
            Assert.Equal(new[] { "Feeds", "Products" }, helper.GetDataTablesFromCase(project).Select(t => t.Name));
            // Read as the data table import window reads the variables of a chosen table.
            var variables = (object[])Invocation.Invoke(helper.GetCaseDataTable("Feeds"), "GetAllVarDefinitions", new object[] { });
            // The expected strings tie the flag True to accessMode 3 and False to 1. Invocation
            // reads each field by name from the definitions that the table returns.
            Assert.Equal(new[] { "FI-1 Feed flow kg/h 3", "TI-1 Feed temperature C 1" }, variables.Select(v => string.Join(" ",
                Invocation.Get(v, "Tag", typeof(string)), Invocation.Get(v, "Description", typeof(string)), Invocation.Get(v, "Units", typeof(string)), (int)Invocation.Get(v, "accessMode", typeof(int)))));
            Assert.Null(helper.GetCaseDataTable("Spare"));
            // CloseCase runs before Dispose deletes the folder that holds plant.case.
            helper.CloseCase();
        }

        [Fact]
        public void ConnectionWithoutACaseHelperReadsNothing()
        {
            var project = NewProject<Project>(ConnectionTypes.OPC);
            var helper = new SimulatorHelper(project);

            // With an OPC connection there is no case to read: GetDataTablesFromCase gives no
            // tables, OpenSimulatorCase answers false, and the helper reports the project's
            // connection type.
            Assert.Empty(helper.GetDataTablesFromCase(project));
            Assert.False(helper.OpenSimulatorCase(project));
            Assert.Equal(ConnectionTypes.OPC, helper.SimulatorConnectionTypes);
        }
    }
}
