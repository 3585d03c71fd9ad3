using System.Linq;
using System.Text;
using System.Xml;
using IS.Core;
using Xunit;

namespace IS.Tests
{
    public class TagsTests
    {
        [Fact]
        public void TagsAreWrittenToXmlAndReadBack()
        {
            var tags = new Tags();
            var tag = tags.AddNew();
            tag.Name = "PT-1 <a & b>";
            tag.HysysVar = "FIC-100.PV";
            tag.LowLimit = 1.5;
            tag.HighLimit = 9.25;

            var sb = new StringBuilder();
            sb.Append("<Tags>");
            tags.Serialize(sb);
            sb.Append("</Tags>");
            var doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            var read = new Tags();
            read.Deserialize(doc.DocumentElement);

            var back = read.Single();
            Assert.Equal(tag.ID, back.ID);
            Assert.Equal("PT-1 <a & b>", back.Name);
            Assert.Equal("FIC-100.PV", back.HysysVar);
            Assert.Equal(1.5, back.LowLimit);
            Assert.Equal(9.25, back.HighLimit);
        }
    }
}
