using System;
using System.Xml;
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

            Assert.Equal("<Canvas Width=\"0.5\"><Rectangle X=\"0.1\" Fill=\"#FFFF0000\" /></Canvas>", facePlate.FacePlateContent);
            Assert.Equal("FacePlateContent", changed);
        }

        [Fact]
        public void TagMatchSettingsSurviveTheSettingsFileAndOldFilesKeepDefaultSuffixes()
        {
            var matches = new ControllerTagMatches { Header = "{0}_{1}:", SP = "SetPoint", mode = "MD" };

            var back = (ControllerTagMatches)XmlSerializeHelper.Deserialize(typeof(ControllerTagMatches), XmlSerializeHelper.Serializer(typeof(ControllerTagMatches), matches));

            Assert.Equal("{0}_{1}:", back.Header);
            Assert.Equal("SetPoint", back.SP);
            Assert.Equal("MD", back.mode);
            Assert.Equal("HHAS", back.HHAS);

            var old = (ValveTagMatches)XmlSerializeHelper.Deserialize(typeof(ValveTagMatches), "<ValveTagMatches><OP>OUT</OP></ValveTagMatches>");

            Assert.Equal("OUT", old.OP);
            Assert.Equal("{0}.", old.Header);
            Assert.Equal("FR", old.FR);
            Assert.Equal("open", old.open);
        }

        [Fact]
        public void XmlSerializeHelperGivesNullForUnreadableXmlAndThrowsForUnserializableTypes()
        {
            Assert.Null(XmlSerializeHelper.Deserialize(typeof(ValveTagMatches), "<ValveTagMatches><OP>"));
            Assert.Null(XmlSerializeHelper.Deserialize(typeof(ValveTagMatches), "<Other />"));
            Assert.Null(XmlSerializeHelper.Deserialize(typeof(ValveTagMatches), null));
            Assert.Throws<InvalidOperationException>(() => XmlSerializeHelper.Serializer(typeof(PlotValueRange), new PlotValueRange(0, 1)));
        }

        [Fact]
        public void PlotZoomRangeIsValidOnlyWhenItIncreases()
        {
            Assert.True(new PlotValueRange(10, 20).IsValid);
            Assert.Equal(10, new PlotValueRange(10, 20).Length);
            Assert.False(new PlotValueRange(20, 10).IsValid);
            Assert.False(new PlotValueRange(10, 10).IsValid);
            Assert.False(new PlotValueRange(double.NaN, 10).IsValid);
        }
    }
}
