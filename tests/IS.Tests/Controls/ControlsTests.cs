/*
 * Checks two editor helpers through their results. A custom faceplate read from project XML keeps
 * its inner markup verbatim and raises a change notification. The grid paste converters, reached
 * by reflection because they are private static, turn clipboard text into tags and maps and leave
 * out incomplete pieces.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using IS.Core;
using IS.Controls;
using Xunit;

namespace IS.Tests.Controls
{
    public class ControlsTests
    {
        [Fact]
        public void CustomFacePlateKeepsTheRawXmlOfItsProjectNode()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<CustomFacePlate><Canvas Width=\"0.5\"><Rectangle X=\"0.1\" Fill=\"#FFFF0000\" /></Canvas></CustomFacePlate>");
            var facePlate = new FacePlate_Custom(null);
            string changed = null;
            facePlate.PropertyChanged += (s, e) => changed = e.PropertyName;

            facePlate.Deserialize(doc.DocumentElement);

            // Only the inner XML of the root node is kept, with its attribute values unchanged.
            Assert.Equal("<Canvas Width=\"0.5\"><Rectangle X=\"0.1\" Fill=\"#FFFF0000\" /></Canvas>", facePlate.FacePlateContent);
            // The handler keeps only the last raised name, so this shows FacePlateContent is
            // notified after deserializing.
            Assert.Equal("FacePlateContent", changed);
        }

        private static List<T> Paste<T>(string method, string text, out bool success)
        {
            // The second argument is an out parameter; Invoke writes its result back into the args
            // array, which is read after the call.
            var args = new object[] { text, false };
            var items = (List<T>)typeof(GridCommandHelper).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
            success = (bool)args[1];
            return items;
        }

        [Fact]
        public void PastedTagRowsAreKeptAndAShortRowIsRefused()
        {
            string row = "\tStream 1\tMassFlow\tTrue\tFlow\tkg/h\t0.5\t90\t10\t2\tFalse\tTrue\tTrue\tThreshold\t5\t85\t2\tFeed flow";
            bool success;

            // The third row has only three fields, so it is left out and success turns false,
            // while both full rows are kept.
            var tags = Paste<Tag>("ValidateTagAndConvert", "FI-1" + row + "\r\nFI-2" + row + "\r\nFI-3\tStream 1\tMassFlow\r\n", out success);

            Assert.False(success);
            Assert.Equal(new[] { "FI-1", "FI-2" }, tags.Select(t => t.Name));
            // Field index 7 of the row, 90, lands in HighLimit.
            Assert.Equal(90, tags[1].HighLimit);
        }

        [Fact]
        public void PastedMapsKeepTheirPointsAndACutBlockIsDropped()
        {
            string points = "\t\r\n<Points>\r\n<Point X=\"0\" Y=\"1.5\" />\r\n<Point X=\"10\" Y=\"3\" />\r\n";
            bool success;

            // Pump C has no closing Points tag, so its block is dropped.
            var maps = Paste<StaticVariable>("ValidateMapAndConvert", "Pump A" + points + "</Points>\r\nPump B" + points + "</Points>\r\nPump C" + points, out success);

            Assert.Equal(new[] { "Pump A", "Pump B" }, maps.Select(m => m.Name));
            // The second map's Y values, 1.5 and 3, show its points were read from the Point
            // attributes.
            Assert.Equal(new[] { 1.5, 3 }, maps[1].Points.Select(p => p.Y));
        }
    }
}
