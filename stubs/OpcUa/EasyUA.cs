// Stand-in for the OPC UA client library (Advosol.EasyUA): sessions to in-process servers, one
// per endpoint URL (opc.tcp://, http:// or https://...), each holding variable nodes in namespace
// 2 under one root object. A server starts on the first session to it; a node comes into being
// when a client first reads it (holding 0). Clients browse, read and write nodes.
using System;
using System.Collections.Generic;
using System.Linq;
using Opc.Ua;

namespace Advosol.EasyUA
{
    public class UaClient
    {
        public const ushort NamespaceIndex = 2;

        internal static readonly Dictionary<string, Dictionary<string, object>> Servers = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);

        public static string UaAppConfigFileAutoCreate { get; set; }

        public UaClient(object owner)
        {
        }

        public bool CertificateDomainMustMatch { get; set; }

        public void LoadConfiguration()
        {
        }

        public Session CreateSession(string url, bool secure, string name)
        {
            return new Session(url);
        }
    }

    public class StatusCheckEventArgs : EventArgs
    {
        public ServiceResult Status { get; set; }

        public string CurrentState { get; set; }

        public DateTime CurrentTime { get; set; }
    }

    public delegate void StatusChangeEventHandler(Session session, StatusCheckEventArgs e);

    public delegate int NotifyUntrustedCertificateEventHandler(string subjectName);

    public class Session : IDisposable
    {
        private readonly string _Url;
        private Dictionary<string, object> _Nodes;

        internal Session(string url)
        {
            _Url = url;
        }

        public int ReconnectPeriod { get; set; }

        public int SessionTimeout { get; set; }

        public bool NamespaceIndexManagement { get; set; }

        public event StatusChangeEventHandler StatusChange;

        public event NotifyUntrustedCertificateEventHandler NotifyUntrustedCertificate;

        internal Dictionary<string, object> Nodes
        {
            get
            {
                if (_Nodes == null) throw new InvalidOperationException("Session not connected.");
                return _Nodes;
            }
        }

        public void Connect(UserIdentity user)
        {
            Uri uri;
            // Any well-formed opc.tcp, http or https URL connects here with no network traffic; a
            // real client fails when no server answers at the endpoint.
            if (!Uri.TryCreate(_Url, UriKind.Absolute, out uri) || (uri.Scheme != "opc.tcp" && uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                throw new InvalidOperationException(string.Format("No server at '{0}'.", _Url));
            lock (UaClient.Servers)
            {
                if (!UaClient.Servers.TryGetValue(_Url, out _Nodes))
                    UaClient.Servers.Add(_Url, _Nodes = new Dictionary<string, object>());
            }
            if (StatusChange != null)
                StatusChange(this, new StatusCheckEventArgs { CurrentState = "Connected", CurrentTime = DateTime.Now });
        }

        public Browser CreateBrowser()
        {
            return new Browser(this);
        }

        public Node ReadNode(string nodeId)
        {
            return ReadNode(NodeId.Parse(nodeId));
        }

        public Node ReadNode(NodeId nodeId)
        {
            var nodes = Nodes;
            lock (nodes)
            {
                if (nodeId.NamespaceIndex != UaClient.NamespaceIndex || string.IsNullOrEmpty(nodeId.Identifier)) return null;
                // An unknown identifier is added holding 0.0 when read, whereas an OPC UA server
                // answers such a read with BadNodeIdUnknown.
                if (!nodes.ContainsKey(nodeId.Identifier)) nodes.Add(nodeId.Identifier, 0.0);
            }
            return new VariableNode { NodeId = nodeId };
        }

        public DataValue ReadValue(NodeId nodeId)
        {
            var nodes = Nodes;
            lock (nodes)
            {
                object value;
                if (nodeId == null || !nodes.TryGetValue(nodeId.Identifier, out value))
                    throw new ArgumentException(string.Format("Unknown node '{0}'.", nodeId));
                return new DataValue { Value = value };
            }
        }

        public WriteValue MakeWriteValue(VariableNode node, object value)
        {
            if (node == null) throw new ArgumentNullException("node");
            return new WriteValue { NodeId = node.NodeId, Value = new DataValue { Value = value } };
        }

        public void WriteAttribute(WriteValue value)
        {
            var nodes = Nodes;
            lock (nodes)
            {
                if (!nodes.ContainsKey(value.NodeId.Identifier))
                    throw new ArgumentException(string.Format("Unknown node '{0}'.", value.NodeId));
                nodes[value.NodeId.Identifier] = value.Value.Value;
            }
        }

        public void Close()
        {
            _Nodes = null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class Browser
    {
        private readonly Session _Session;

        internal Browser(Session session)
        {
            _Session = session;
            ServerRootNode = new NodeId(0, "Objects");
        }

        public NodeId ServerRootNode { get; private set; }

        /// <summary>
        /// The root holds the "Server" object and the object of the server's variables.
        /// </summary>
        public List<ReferenceDescription> Browse(NodeId node, NodeClass mask)
        {
            var nodes = _Session.Nodes;
            if (node.Identifier != ServerRootNode.Identifier) return new List<ReferenceDescription>();
            return new List<ReferenceDescription>
            {
                new ReferenceDescription { DisplayName = new LocalizedText("Server"), NodeId = new NodeId(0, "Server") },
                new ReferenceDescription { DisplayName = new LocalizedText("Variables"), NodeId = new NodeId(UaClient.NamespaceIndex, "Variables") }
            };
        }
    }
}
