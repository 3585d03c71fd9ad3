/*
 * Exercises the row converters that turn split text fields into project entities. Each Convert
 * method fills its object and returns false, instead of throwing, when a row is too short or a
 * field does not parse. Alarm rows resolve their tag by name against the Tags collection given to
 * the alarm. Static points parse comma-separated X,Y lines and skip lines that do not fit.
 */
using System.Linq;
using IS.Core;
using Xunit;

namespace IS.Tests.Core
{
    /// <summary>
    /// Rows pasted or imported as text, turned into tags, alarms, streams and points.
    /// </summary>
    public class ImportTests
    {
        /// <summary>
        /// Eighteen fields in the order the tag converter reads them; the tests clone this row and
        /// break one field at a time.
        /// </summary>
        private static readonly string[] TagRow =
        {
            "FI-100", "Stream 1", "MassFlow", "True", "Flow", "kg/h", "0.5", "90", "10", "2",
            "False", "True", "True", "Threshold", "5", "85", "2", "Feed flow"
        };

        [Fact]
        public void TagRowFillsEveryColumn()
        {
            var tag = new Tag();

            Assert.True(tag.ConvertToTag(TagRow));

            Assert.Equal("FI-100", tag.Name);
            Assert.Equal("MassFlow", tag.HysysVar);
            Assert.True(tag.IsMaster);
            Assert.Equal(0.5, tag.LowLimit);
            Assert.Equal(90, tag.HighLimit);
            Assert.Equal(2, tag.NumDecimals);
            Assert.True(tag.Historify);
            Assert.Equal(PerformanceIndicatorTypes.Threshold, tag.PI_Type);
            Assert.Equal(5, tag.PI_ThresholdMin);
            Assert.Equal(85, tag.PI_ThresholdMax);
            Assert.Equal(2, tag.PI_WeightFactor);
            Assert.Equal("Feed flow", tag.Tooltip);
        }

        [Fact]
        public void TagRowIsRefusedWhenShortOrUnreadable()
        {
            // Sixteen of the eighteen fields are refused, so the converter needs more than
            // sixteen.
            Assert.False(new Tag().ConvertToTag(TagRow.Take(16).ToArray()));

            var badLimit = (string[])TagRow.Clone();
            // Index 7 is the high limit, 90 in the valid row.
            badLimit[7] = "high";
            Assert.False(new Tag().ConvertToTag(badLimit));

            var badType = (string[])TagRow.Clone();
            // Index 13 must name a PerformanceIndicatorTypes value; Average is refused.
            badType[13] = "Average";
            Assert.False(new Tag().ConvertToTag(badType));
        }

        [Fact]
        public void AlarmRowFindsItsTagByName()
        {
            var tags = new Tags();
            var tag = tags.AddNew();
            tag.Name = "TI-7";
            var alarm = new Alarm(tags);

            Assert.True(alarm.ConvertToAlarm(new[] { "TAH-7", "Area 1", "TI-7", "80", "C", "High", "Process", "1", "Too hot", "" }));

            // Same proves the alarm holds the collection's own tag object.
            Assert.Same(tag, alarm.Tag);
            Assert.Equal(80, alarm.Threshold);
            Assert.Equal(AlarmConditions.High, alarm.Condition);
            // The priority comes from the numeric field, cast to the enum.
            Assert.Equal((AlarmPriorities)1, alarm.Priority);
            // An unknown condition name refuses the whole row even though every other field is
            // valid.
            Assert.False(alarm.ConvertToAlarm(new[] { "TAH-7", "Area 1", "TI-7", "80", "C", "Sideways", "Process", "1", "Too hot", "" }));
            Assert.False(alarm.ConvertToAlarm(new[] { "too", "few" }));
        }

        [Fact]
        public void StreamRowNeedsNameTableAndType()
        {
            var stream = new SimStream();
            // Fields past the third are ignored.
            Assert.True(stream.ConvertToStream(new[] { "Feed", "Material", "Liquid", "ignored" }));
            Assert.Equal("Feed", stream.Name);
            Assert.Equal("Material", stream.StreamTableName);
            Assert.Equal("Liquid", stream.StreamType);
            Assert.False(new SimStream().ConvertToStream(new[] { "Feed", "Material" }));
        }

        [Fact]
        public void StaticPointsAreImportedAndExported()
        {
            var points = new StaticPoints();

            // Of the four lines only 1.5,2 and -1,1e3 are kept: a line without a comma and one
            // with three values are skipped, and 1e3 parses as 1000.
            points.Import("1.5,2\r\nbad line\r\n3,4,5\r\n-1,1e3\r\n");

            Assert.Equal(new[] { 1.5, -1 }, points.Select(p => p.X));
            Assert.Equal(new[] { 2.0, 1000 }, points.Select(p => p.Y));
            // Export writes each point as X,Y followed by Environment.NewLine, so 1e3 comes back
            // as 1000.
            Assert.Equal("1.5,2" + System.Environment.NewLine + "-1,1000" + System.Environment.NewLine, points.Export());
        }
    }
}
