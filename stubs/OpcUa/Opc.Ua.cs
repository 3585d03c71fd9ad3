// Stand-in for the OPC UA stack types (Opc.Ua) that the UA client library hands out: node ids,
// nodes, references, values and the user identity.
using System;

namespace Opc.Ua
{
    [Flags]
    public enum NodeClass
    {
        Unspecified = 0,
        Object = 1,
        Variable = 2,
        Method = 4
    }

    public class NodeId
    {
        public NodeId(ushort namespaceIndex, string identifier)
        {
            NamespaceIndex = namespaceIndex;
            Identifier = identifier;
        }

        public ushort NamespaceIndex { get; private set; }

        /// <summary>
        /// A string here; in the OPC UA stack Identifier is an object that may also be a number,
        /// Guid or byte array.
        /// </summary>
        public string Identifier { get; private set; }

        /// <summary>
        /// Parses "ns=2;s=name" (a plain name is namespace 0).
        /// </summary>
        public static NodeId Parse(string text)
        {
            ushort ns = 0;
            string id = text;
            if (text.StartsWith("ns=", StringComparison.Ordinal) && text.Contains(";s="))
            {
                int sep = text.IndexOf(";s=", StringComparison.Ordinal);
                ns = ushort.Parse(text.Substring(3, sep - 3));
                id = text.Substring(sep + 3);
            }
            return new NodeId(ns, id);
        }

        public override string ToString()
        {
            return string.Format("ns={0};s={1}", NamespaceIndex, Identifier);
        }
    }

    public class Node
    {
        public NodeId NodeId { get; set; }
    }

    public class VariableNode : Node
    {
    }

    public class LocalizedText
    {
        public LocalizedText(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }

    public class ReferenceDescription
    {
        public LocalizedText DisplayName { get; set; }

        public NodeId NodeId { get; set; }
    }

    public class DataValue
    {
        public object Value { get; set; }
    }

    public class WriteValue
    {
        public NodeId NodeId { get; set; }

        public DataValue Value { get; set; }
    }

    public class ServiceResult
    {
        public LocalizedText LocalizedText { get; set; }
    }

    public class UserIdentity
    {
        /// <summary>
        /// Arguments are ignored here; the OPC UA stack keeps them in a user name token.
        /// </summary>
        public UserIdentity(string userName, string password)
        {
        }
    }
}
