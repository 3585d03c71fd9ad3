/*
 * Round-trips each project entity through XML. Parse wraps whatever a Serialize method appends to
 * a StringBuilder in the named root element, then loads the result with XmlDocument so malformed
 * output fails at that point. It returns the root for Deserialize to read. Several tests put &, <,
 * > and quotes into names, paths and tooltips, and these values only come back if writing escapes
 * them and reading unescapes them. Other tests feed hand-written XML with older attributes, and
 * check that IDs and an alarm's tag reference resolve to the existing objects.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using IS.Core;
using Xunit;

namespace IS.Tests.Core
{
    /// <summary>
    /// The project's entities written to project XML and read back.
    /// </summary>
    public class ProjectXmlTests
    {
        private static XmlElement Parse(string root, Action<StringBuilder> serialize)
        {
            var sb = new StringBuilder();
            // Serialize methods append only the inner elements, so the wrapper named by the caller
            // is added around them.
            sb.Append("<" + root + ">");
            serialize(sb);
            sb.Append("</" + root + ">");
            var doc = new XmlDocument();
            // LoadXml throws XmlException if any written value was left unescaped, so malformed
            // output fails here before any assertion.
            doc.LoadXml(sb.ToString());
            return doc.DocumentElement;
        }

        [Fact]
        public void TagsAreWrittenAndReadBack()
        {
            var tags = new Tags();
            var tag = tags.AddNew();
            // The name holds <, > and &, which must be escaped in the written attribute.
            tag.Name = "PT-1 <a & b>";
            tag.PAR1 = "Table";
            tag.PAR2 = "Stream 1";
            tag.HysysVar = "Pressure";
            tag.LowLimit = 1.5;
            tag.HighLimit = 9.25;
            tag.PI_Type = PerformanceIndicatorTypes.Threshold;
            tag.PI_ThresholdType = ThresholdTypes.Max;

            var read = new Tags();
            read.Deserialize(Parse("Tags", tags.Serialize));

            var back = read.Single();
            // The ID is written and read back, so the read tag keeps its identity.
            Assert.Equal(tag.ID, back.ID);
            Assert.Equal("PT-1 <a & b>", back.Name);
            // Key lowercases PAR1, PAR2 and HysysVar and joins them with underscores: Table,
            // Stream 1 and Pressure give table_stream 1_pressure.
            Assert.Equal("table_stream 1_pressure", back.Key);
            Assert.Equal(1.5, back.LowLimit);
            Assert.Equal(9.25, back.HighLimit);
            Assert.Equal(PerformanceIndicatorTypes.Threshold, back.PI_Type);
            Assert.Equal(ThresholdTypes.Max, back.PI_ThresholdType);
        }

        [Fact]
        public void AlarmsAreWrittenAndReadBackWithTheirTag()
        {
            var tags = new Tags();
            var tag = tags.AddNew();
            tag.Name = "TI-7";
            var alarm = new Alarm(tags) { Name = "High \"temp\"", Tag = tag, Threshold = 80.5, Condition = AlarmConditions.High, Priority = AlarmPriorities.Critical };

            var sb = new StringBuilder();
            // An Alarm writes its own element, so its output is loaded directly without Parse.
            alarm.Serialize(sb);
            var doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            // The reader gets the same Tags collection, so the tag reference can be resolved back
            // to the existing object.
            var back = new Alarm(tags);
            back.Deserialize(doc.DocumentElement);

            Assert.Equal(alarm.ID, back.ID);
            Assert.Equal("High \"temp\"", back.Name);
            // Same proves the tag is looked up in the collection rather than rebuilt.
            Assert.Same(tag, back.Tag);
            Assert.Equal(80.5, back.Threshold);
            Assert.Equal(AlarmConditions.High, back.Condition);
            Assert.Equal(AlarmPriorities.Critical, back.Priority);
        }

        [Fact]
        public void StreamsAreWrittenAndReadBack()
        {
            var streams = new SimStreams();
            var stream = streams.AddNew();
            stream.Name = "Feed & recycle";
            stream.StreamTableName = "Material";
            stream.StreamType = "Vapour";
            stream.NumDecimals = 3;

            var read = new SimStreams();
            read.Deserialize(Parse("SimStreams", streams.Serialize));

            var back = read.Single();
            Assert.Equal(stream.ID, back.ID);
            Assert.Equal("Feed & recycle", back.Name);
            Assert.Equal("Material", back.StreamTableName);
            Assert.Equal(3, back.NumDecimals);
        }

        [Fact]
        public void OldStreamNameFillsAnEmptyName()
        {
            var doc = new XmlDocument();
            // Hand-written XML with an empty Name and the older StreamName attribute.
            doc.LoadXml("<Stream ID=\"" + Guid.NewGuid() + "\" Name=\"\" StreamName=\"Old\" StreamTableName=\"T\" StreamType=\"S\"/>");
            var stream = new SimStream();
            stream.Deserialize(doc.DocumentElement);
            // StreamName fills the empty Name.
            Assert.Equal("Old", stream.Name);
        }

        [Fact]
        public void SynchrosAreWrittenAndReadBack()
        {
            var synchros = new Synchros();
            var synchro = synchros.AddNew();
            synchro.Path = @"C:\cases\unit.zip";
            synchro.IsMaster = true;

            var read = new Synchros();
            read.Deserialize(Parse("Synchros", synchros.Serialize));

            var back = read.Single();
            Assert.Equal(@"C:\cases\unit.zip", back.Path);
            Assert.True(back.IsMaster);
        }

        [Fact]
        public void TextWithSpecialCharactersIsWrittenAndReadBack()
        {
            var synchros = new Synchros();
            // The & in the path must be escaped when written.
            synchros.AddNew().Path = @"C:\R&D\unit.zip";
            var parameters = new Params();
            // The Params structure is filled directly through its ps and paramss lists.
            var section = new section_param { section = "Main & \"1\"" };
            section.paramss.Add(new param { name = "Gain", description = "P < 1", value = "a & b" });
            parameters.ps.Add(section);
            var tags = new Tags();
            tags.AddNew().Tooltip = "Tank \"A\" & B";
            var streams = new SimStreams();
            streams.AddNew().Tooltip = "Feed & recycle";
            var globals = new Globals();
            globals.OPCGroup = "Group \"A\" <1>";

            var readSynchros = new Synchros();
            readSynchros.Deserialize(Parse("Synchros", synchros.Serialize));
            var readParams = new Params();
            readParams.Deserialize(Parse("SectionsParams", parameters.Serialize));
            var readTags = new Tags();
            readTags.Deserialize(Parse("Tags", tags.Serialize));
            var readStreams = new SimStreams();
            readStreams.Deserialize(Parse("SimStreams", streams.Serialize));
            var readGlobals = new Globals();
            readGlobals.Deserialize(Parse("Globals", globals.Serialize));

            // Every value comes back exactly as set, so the escaping is undone on read.
            Assert.Equal(@"C:\R&D\unit.zip", readSynchros.Single().Path);
            Assert.Equal("Main & \"1\"", readParams.ps.Single().section);
            Assert.Equal("P < 1", readParams.ps.Single().paramss.Single().description);
            Assert.Equal("a & b", readParams.ps.Single().paramss.Single().value);
            Assert.Equal("Tank \"A\" & B", readTags.Single().Tooltip);
            Assert.Equal("Feed & recycle", readStreams.Single().Tooltip);
            Assert.Equal("Group \"A\" <1>", readGlobals.OPCGroup);
        }

        [Fact]
        public void ActionAndTransitionTagNamesWithSpecialCharactersStayWellFormed()
        {
            var tags = new Tags();
            var tag = tags.AddNew();
            // A tag name containing & and < is referenced from both an action and a transition.
            tag.Name = "R&D <1>";
            var actions = new Actions();
            actions.AddNew().ActionTag = tag;
            var transitions = new Transitions();
            transitions.AddNew().TransitionTag = tag;

            // Two levels below the wrapper sits the single item's element, which carries the
            // TagName attribute.
            var action = Parse("Action", actions.Serialize).FirstChild.FirstChild;
            var transition = Parse("Transition", transitions.Serialize).FirstChild.FirstChild;

            // Reading the attribute back unescaped shows it was written escaped and the document
            // loaded.
            Assert.Equal("R&D <1>", action.Attributes["TagName"].Value);
            Assert.Equal("R&D <1>", transition.Attributes["TagName"].Value);
        }

        [Fact]
        public void GlobalsAreWrittenAndReadBack()
        {
            var globals = new Globals();
            globals.CaseName = "Unit & 1";
            globals.Acceleration = 2.5;
            globals.OPCServerType = OPCServerTypes.OPCUA;

            var read = new Globals();
            read.Deserialize(Parse("Globals", globals.Serialize));

            Assert.Equal("Unit & 1", read.CaseName);
            Assert.Equal(2.5, read.Acceleration);
            // The enum value survives the round trip as well as the text and number.
            Assert.Equal(OPCServerTypes.OPCUA, read.OPCServerType);
        }

        [Fact]
        public void OlderServerTypeAttributeIsRead()
        {
            var doc = new XmlDocument();
            // Older files store the server type in a ServerType attribute with the value Xml.
            doc.LoadXml("<Globals><Global ServerType=\"Xml\"/></Globals>");
            var globals = new Globals();
            globals.Deserialize(doc.DocumentElement);
            // Xml is read as OPCXMLDA.
            Assert.Equal(OPCServerTypes.OPCXMLDA, globals.OPCServerType);
        }

        [Fact]
        public void StaticPointsAreWrittenAndReadBack()
        {
            var points = new StaticPoints();
            // Import gives the point its own ID, and the round trip must carry that ID along.
            points.Import("1.25,-3\r\n");

            var read = new StaticPoints();
            read.Deserialize(Parse("Points", points.Serialize));

            var back = read.Single();
            Assert.Equal(points.Single().ID, back.ID);
            Assert.Equal(1.25, back.X);
            Assert.Equal(-3, back.Y);
        }
    }
}
