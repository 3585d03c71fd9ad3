/*
 * Checks the validation the editable collections run as items change. Duplicate names, compared
 * ignoring case, and inverted limits set HasError, and removing the cause clears the flag on every
 * item involved. BeginUpdate and EndUpdate suspend these checks, and setting Delete to true
 * removes an item from its collection. IsDuplicated can also copy an incoming tag onto an existing
 * tag with the same name.
 */
using System.Linq;
using System.Runtime.Serialization;
using IS.Core;
using Xunit;

namespace IS.Tests.Core
{
    /// <summary>
    /// The live checks the collections run while the user edits.
    /// </summary>
    public class ValidationTests
    {
        [Fact]
        public void DuplicateTagNamesIgnoringCaseAreFlaggedUntilOneIsRenamed()
        {
            var tags = new Tags();
            var first = tags.AddNew();
            first.Name = "pt-1";
            var second = tags.AddNew();
            second.Name = "PT-1";

            // Both items of a duplicate pair are flagged, not just the later one.
            Assert.True(first.HasError);
            Assert.True(second.HasError);

            // Renaming one item also re-checks the other, which clears the first item's flag.
            second.Name = "PT-2";

            Assert.False(first.HasError);
            Assert.False(second.HasError);
        }

        [Fact]
        public void InvertedLimitsAreFlagged()
        {
            var tags = new Tags();
            var tag = tags.AddNew();
            tag.Name = "LI-1";
            tag.HighLimit = 5;
            // A low limit of 10 above a high limit of 5 is inverted.
            tag.LowLimit = 10;

            Assert.True(tag.HasError);

            // Raising the high limit to 20 puts it above the low limit of 10, which clears the
            // error.
            tag.HighLimit = 20;

            Assert.False(tag.HasError);
        }

        [Fact]
        public void NoCheckRunsBetweenBeginAndEndUpdate()
        {
            var tags = new Tags();
            tags.AddNew().Name = "A";
            var second = tags.AddNew();
            second.Name = "B";

            tags.BeginUpdate();
            // Inside the update block, the rename to "a", a case-insensitive duplicate of "A", is
            // not checked.
            second.Name = "a";
            tags.EndUpdate();

            // EndUpdate does not re-check either, so the flag stays false until the next edit.
            Assert.False(second.HasError);
            // The next assignment runs the check and flags the duplicate.
            second.Name = "A";
            Assert.True(second.HasError);
        }

        [Fact]
        public void SettingDeleteRemovesTheItem()
        {
            var tags = new Tags();
            var tag = tags.AddNew();
            tag.Name = "X";
            var streams = new SimStreams();
            var stream = streams.AddNew();
            var synchros = new Synchros();
            var synchro = synchros.AddNew();
            var points = new StaticPoints();
            points.Import("1,2\r\n");

            // Each collection type removes the item when Delete is set to true; the point is
            // reached through Single because Import created it.
            tag.Delete = true;
            stream.Delete = true;
            synchro.Delete = true;
            points.Single().Delete = true;

            Assert.Empty(tags);
            Assert.Empty(streams);
            Assert.Empty(synchros);
            Assert.Empty(points);
        }

        [Fact]
        public void DuplicateStreamNamesAreFlagged()
        {
            var streams = new SimStreams();
            streams.AddNew().Name = "Feed";
            var second = streams.AddNew();
            second.Name = "FEED";

            Assert.True(second.HasError);
        }

        [Fact]
        public void DuplicateAlarmNamesIgnoringCaseAreFlaggedUntilOneIsRenamed()
        {
            // The project is uninitialized and given only Tags before Alarms is built on it.
            var project = (Project)FormatterServices.GetUninitializedObject(typeof(Project));
            project.Tags = new Tags();
            var alarms = new Alarms(project);
            var first = alarms.AddNew();
            first.Name = "High level";
            var second = alarms.AddNew();
            second.Name = "HIGH LEVEL";

            Assert.True(first.HasError);
            Assert.True(second.HasError);

            second.Name = "Low level";

            Assert.False(first.HasError);
            Assert.False(second.HasError);
        }

        [Fact]
        public void BlankTagNameStaysFlaggedWhenAnotherTagIsRenamed()
        {
            var tags = new Tags();
            var blank = tags.AddNew();
            // A tag whose name was never set is flagged from the start.
            tags.AddNew().Name = "PT-1";

            Assert.True(blank.HasError);

            var renamed = tags.AddNew();
            renamed.Name = "PT-2";
            // Clearing a name that was valid must also set the error, not only names left blank
            // when the tag was created.
            renamed.Name = "";

            Assert.True(renamed.HasError);
        }

        [Fact]
        public void OverridingADuplicateTagKeepsItsId()
        {
            var tags = new Tags();
            var existing = tags.AddNew();
            existing.Name = "FI-1";
            var id = existing.ID;
            var incoming = new Tag { Name = "fi-1", HysysVar = "Flow", HighLimit = 7 };

            // With the override flag, IsDuplicated matches FI-1 ignoring case and copies the
            // incoming HysysVar and HighLimit onto the existing tag while keeping its ID.
            Assert.True(tags.IsDuplicated(incoming, true));

            Assert.Equal(id, existing.ID);
            Assert.Equal("Flow", existing.HysysVar);
            Assert.Equal(7, existing.HighLimit);
            // Called without the flag, a name that matches no existing tag reports no duplicate.
            Assert.False(tags.IsDuplicated(new Tag { Name = "FI-2", HysysVar = "Level" }));
        }
    }
}
