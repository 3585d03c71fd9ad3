using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using IS.Core;
using IS.OpcServerShared;
using Xunit;

namespace IS.Tests.Core
{
    public class HelpersTests
    {
        [Fact]
        public void SimulatorVersionsAreMappedBothWays()
        {
            var versions = SimulatorVersionConvert.ConvertVersionNumberToVersion(new List<double> { 37.9, 37, 99, 25 });

            Assert.Equal(new[] { "V11.0", "V7.3" }, versions);
            Assert.Equal("3700", SimulatorVersionConvert.InternalVersionConvert("V11.0"));
            Assert.Equal(string.Empty, SimulatorVersionConvert.InternalVersionConvert("V1.0"));
        }

        [Fact]
        public void XmlDiffComparesTheStoredAttributeOfAnEditorProperty()
        {
            var helper = new AOTXmlDataHelper();

            Assert.True(helper.IsDifferentPropertyValue("HysysTag", "<Shape Tag=\"a\"/>", "<Shape Tag=\"b\"/>"));
            Assert.False(helper.IsDifferentPropertyValue("Text", "<Shape Content=\"x\" Tag=\"a\"/>", "<Shape Content=\"x\" Tag=\"b\"/>"));
            Assert.True(helper.IsDifferentPropertyValue("Text", "not xml", "<Shape Content=\"x\"/>"));
            Assert.False(helper.IsDifferentPropertyValue("Text", "<Shape Content=\"x\"/>", "not xml"));
            Assert.True(helper.IsDifferentSubNodeValue("ActionTag", "<S><IActions><A T=\"1\"/></IActions></S>", "<S><IActions><A T=\"2\"/></IActions></S>"));
        }

        [Fact]
        public void OpcServerItemsCrossTheContract()
        {
            var items = new OpcServerItemDefs
            {
                new OpcServerItemDef { ID = "tank_level", Value = 12.5, Handle = 7, Quality = 192, Access = 3 },
                new OpcServerItemDef { ID = "pump_on", Value = true, Value_ToSave = false },
                new OpcServerItemDef { ID = "mode", Value = "AUTO" }
            };
            var serializer = new DataContractSerializer(typeof(OpcServerItemDefs));
            var stream = new MemoryStream();

            serializer.WriteObject(stream, items);
            stream.Position = 0;
            var back = (OpcServerItemDefs)serializer.ReadObject(stream);

            Assert.Equal(3, back.Count);
            Assert.Equal(12.5, back[0].Value);
            Assert.Equal(7, back[0].Handle);
            Assert.Equal((short)3, back[0].Access);
            Assert.Equal(true, back[1].Value);
            Assert.Equal(false, back[1].Value_ToSave);
            Assert.Equal("AUTO", back[2].Value);
        }
    }
}
