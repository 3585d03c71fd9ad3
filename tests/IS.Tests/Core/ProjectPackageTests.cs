/*
 * Round-trips project packages. Pack writes a project.xml around the given sections, adds one
 * image into a folder and zips it as a .aot file. The tests load that file with
 * Project.LoadFromZip or probe its type with GetProjectTypes. NewProject sets the Globals, Tags
 * and Alarms sections by hand, because the object is created uninitialized. Each test instance
 * works in its own GUID-named temp folder, which Dispose deletes recursively.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using IS.Core;
using IS.Helper;
using Xunit;

namespace IS.Tests.Core
{
    /// <summary>
    /// Project packages (a zipped folder with project.xml and images) as the editor writes them
    /// and the parts load them. A Project's constructor builds WPF curve collections, so the
    /// projects here are made without it and given the sections their package holds.
    /// </summary>
    public class ProjectPackageTests : IDisposable
    {
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "is-package-tests", Guid.NewGuid().ToString());

        public ProjectPackageTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        private static Project NewProject()
        {
            var project = (Project)FormatterServices.GetUninitializedObject(typeof(Project));
            project.Globals = new Globals();
            project.Tags = new Tags();
            project.Alarms = new Alarms(project);
            return project;
        }

        /// <summary>
        /// Writes project.xml around the inner elements and zips the folder, as the editor saves.
        /// </summary>
        private string Pack(string name, string inner)
        {
            string source = Path.Combine(_Folder, name);
            Directory.CreateDirectory(Path.Combine(source, Project.ImagesFolderName));
            // The image name contains a space, so the test also shows such names survive zipping
            // and extraction.
            File.WriteAllText(Path.Combine(source, Project.ImagesFolderName, "pump 1.png"), "png");
            // The caller supplies the sections already serialized; only the XML declaration and
            // the Project root are added here.
            File.WriteAllText(Path.Combine(source, Project.XmlProjectFile), "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<Project>\r\n" + inner + "</Project>\r\n");
            string zip = Path.Combine(_Folder, name + ".aot");
            Compression.ZipDirectory(source, zip);
            return zip;
        }

        [Fact]
        public void PackageIsLoadedAndDisposeRemovesItsFolder()
        {
            var saved = NewProject();
            saved.Globals.CaseName = "plant.hsc";
            var pump = saved.Tags.AddNew();
            pump.Name = "FI-1";
            saved.Tags.AddNew().Name = "LI-2";
            var alarm = saved.Alarms.AddNew();
            alarm.Name = "Low flow";
            alarm.Tag = pump;
            // Serialize appends only inner content, so each section's wrapper element is written
            // around it in the order ProjectType, Globals, Tags, Alarms.
            var sb = new StringBuilder("<ProjectType Value=\"0\" />\r\n<Globals>");
            saved.Globals.Serialize(sb);
            sb.Append("</Globals>\r\n<Tags>");
            saved.Tags.Serialize(sb);
            sb.Append("</Tags>\r\n<Alarms>");
            saved.Alarms.Serialize(sb);
            sb.Append("</Alarms>\r\n");
            string zip = Pack("plant", sb.ToString());

            var project = NewProject();
            // LoadFromZip fills the given project and returns a node whose ProjectName child holds
            // the package's file name.
            var root = Project.LoadFromZip(zip, project, true);

            Assert.Equal("plant.aot", root["ProjectName"].InnerText);
            Assert.Equal(ProjectTypes.Normal, project.ProjectType);
            Assert.Equal("plant.hsc", project.Globals.CaseName);
            Assert.Equal(new[] { "FI-1", "LI-2" }, project.Tags.Select(t => t.Name));
            // The alarm's tag is resolved to the same object as the loaded FI-1, not left as a
            // separate copy.
            Assert.Same(project.Tags.First(), project.Alarms.Single().Tag);
            // The image is extracted under the project's temp images folder.
            Assert.True(File.Exists(Path.Combine(project.TempFolderImagesPath, "pump 1.png")));

            project.Dispose();
            // Disposing the project deletes its extraction folder.
            Assert.False(Directory.Exists(project.TempFolderPath));
        }

        [Fact]
        public void PackageTypeIsSynchroWhenItHoldsSynchros()
        {
            // Only ProjectType and Synchros are set on this uninitialized project before it
            // serializes itself.
            var synchro = (Project)FormatterServices.GetUninitializedObject(typeof(Project));
            synchro.ProjectType = ProjectTypes.Synchro;
            synchro.Synchros = new Synchros();
            synchro.Synchros.AddNew().Path = @"C:\cases\unit.aot";
            var sb = new StringBuilder();
            synchro.Serialize(sb);
            string notZip = Path.Combine(_Folder, "notes.aot");
            File.WriteAllText(notZip, "not a package");
            var probe = NewProject();

            // A package holding the synchro project reports Synchro; one with ProjectType 0 and
            // empty Globals reports Normal.
            Assert.Equal(ProjectTypes.Synchro, probe.GetProjectTypes(Pack("synchro", sb.ToString())));
            Assert.Equal(ProjectTypes.Normal, probe.GetProjectTypes(Pack("normal", "<ProjectType Value=\"0\" />\r\n<Globals />\r\n")));
            // Assert.Throws<Exception> requires the exact type, so a non-zip file must raise a
            // plain Exception with this exact message.
            Assert.Equal("Zip does not contain any data file.", Assert.Throws<Exception>(() => probe.GetProjectTypes(notZip)).Message);
        }
    }
}
