/*
 * Contract for types that write their state into a supplied StringBuilder and read it back from an
 * XmlNode.
 */
using System.Text;
using System.Xml;

namespace IS.Core
{
    public interface IISSerializable
    {
        void Serialize(StringBuilder sb);
        void Deserialize(XmlNode node);
    }
}
