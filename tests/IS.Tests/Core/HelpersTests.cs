/*
 * Covers two lookup helpers: the simulator version converter in both directions, and the XML diff
 * helper that decides whether an editor property changed by comparing the attribute or sub-node
 * the property is stored in.
 */
using System.Collections.Generic;
using IS.Core;
using Xunit;

namespace IS.Tests.Core
{
    public class HelpersTests
    {
        [Fact]
        public void SimulatorVersionsAreMappedBothWays()
        {
            var versions = SimulatorVersionConvert.ConvertVersionNumberToVersion(new List<double> { 37.9, 37, 99, 25 });

            // Four numbers yield only two names, so numbers without a known version add no entry.
            Assert.Equal(new[] { "V11.0", "V7.3" }, versions);
            Assert.Equal("3700", SimulatorVersionConvert.InternalVersionConvert("V11.0"));
            Assert.Equal(string.Empty, SimulatorVersionConvert.InternalVersionConvert("V1.0"));
        }

        [Fact]
        public void XmlDiffComparesTheStoredAttributeOfAnEditorProperty()
        {
            var helper = new AOTXmlDataHelper();

            Assert.True(helper.IsDifferentPropertyValue("HysysTag", "<Shape Tag=\"a\"/>", "<Shape Tag=\"b\"/>"));
            // Text is compared on Content, so a change only in Tag counts as unchanged.
            Assert.False(helper.IsDifferentPropertyValue("Text", "<Shape Content=\"x\" Tag=\"a\"/>", "<Shape Content=\"x\" Tag=\"b\"/>"));
            // A non-XML old value counts as different while a non-XML new value does not, so
            // argument order matters.
            Assert.True(helper.IsDifferentPropertyValue("Text", "not xml", "<Shape Content=\"x\"/>"));
            Assert.False(helper.IsDifferentPropertyValue("Text", "<Shape Content=\"x\"/>", "not xml"));
            Assert.True(helper.IsDifferentSubNodeValue("ActionTag", "<S><IActions><A T=\"1\"/></IActions></S>", "<S><IActions><A T=\"2\"/></IActions></S>"));
        }
    }
}
