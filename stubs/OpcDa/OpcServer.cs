// Stand-in for the OPC DA client library (OPCDA.NET): an in-process server per host and ProgID
// that holds item values. A server starts on the first connect to it; an item comes into being
// when a client adds it (holding 0). Clients add, read and write items through a group.
// Results are HRESULTs: 0 = S_OK. The simulators behind the servers save and restore the items of
// the servers on their host (SaveHost, Restore).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ABBLink")]
[assembly: InternalsVisibleTo("Siemens.Simit.CS.CSAPI")]
[assembly: InternalsVisibleTo("VMGSimCom")]

namespace OPCDA.NET
{
    public class OpcServer
    {
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int E_UNKNOWNITEMID = unchecked((int)0xC0040007);

        private static readonly Dictionary<string, ServerItems> _Servers = new Dictionary<string, ServerItems>(StringComparer.OrdinalIgnoreCase);

        internal ServerItems Items { get; private set; }

        public bool IsConnected { get { return Items != null; } }

        private static string Key(string host, string progId)
        {
            // This machine is reached by any of its names.
            bool local = string.IsNullOrEmpty(host) || host == "127.0.0.1" || host.Equals("localhost", StringComparison.OrdinalIgnoreCase)
                || host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase);
            return string.Format("{0}/{1}", local ? "localhost" : host, progId);
        }

        private static ServerItems GetServer(string host, string progId)
        {
            lock (_Servers)
            {
                ServerItems items;
                if (!_Servers.TryGetValue(Key(host, progId), out items))
                    _Servers.Add(Key(host, progId), items = new ServerItems());
                return items;
            }
        }

        public int Connect(string host, string progId)
        {
            if (string.IsNullOrEmpty(progId)) return E_FAIL;
            Items = GetServer(host, progId);
            return 0;
        }

        public OpcGroup AddGroup(string name, bool active, int updateRate)
        {
            if (!IsConnected) throw new InvalidOperationException("Not connected.");
            return new OpcGroup(this);
        }

        public void Disconnect()
        {
            Items = null;
        }

        /// <summary>
        /// For the simulators behind the servers (ABBLink, Simit, VMGSimCom): the items of every
        /// server on a host, copied by server.
        /// </summary>
        internal static Dictionary<string, Dictionary<string, object>> SaveHost(string host)
        {
            lock (_Servers)
            {
                return _Servers.Where(s => s.Key.StartsWith(Key(host, ""), StringComparison.OrdinalIgnoreCase))
                    .ToDictionary(s => s.Key, s => { lock (s.Value) return new Dictionary<string, object>(s.Value); });
            }
        }

        /// <summary>
        /// Puts back the item values SaveHost copied.
        /// </summary>
        internal static void Restore(Dictionary<string, Dictionary<string, object>> saved)
        {
            foreach (var server in saved)
            {
                ServerItems items;
                lock (_Servers) items = _Servers[server.Key];
                lock (items)
                {
                    foreach (var item in server.Value) items[item.Key] = item.Value;
                }
            }
        }
    }

    public class OpcGroup
    {
        private readonly OpcServer _Server;
        private readonly HashSet<string> _Added = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        internal OpcGroup(OpcServer server)
        {
            _Server = server;
        }

        private ServerItems Items
        {
            get
            {
                var items = _Server.Items;
                if (items == null) throw new InvalidOperationException("Not connected.");
                return items;
            }
        }

        public int[] AddItems(string[] itemIds)
        {
            var items = Items;
            lock (items)
            {
                return itemIds.Select(id =>
                {
                    if (string.IsNullOrEmpty(id)) return OpcServer.E_UNKNOWNITEMID;
                    if (!items.ContainsKey(id)) items.Add(id, 0.0);
                    _Added.Add(id);
                    return 0;
                }).ToArray();
            }
        }

        public object[] Read(string[] itemIds, out int[] errors)
        {
            var items = Items;
            lock (items)
            {
                items.Scan();
                errors = itemIds.Select(id => _Added.Contains(id) ? 0 : OpcServer.E_UNKNOWNITEMID).ToArray();
                return itemIds.Select(id => _Added.Contains(id) ? items[id] : null).ToArray();
            }
        }

        public int[] Write(string[] itemIds, object[] values)
        {
            var items = Items;
            lock (items)
            {
                var errors = new int[itemIds.Length];
                for (int i = 0; i < itemIds.Length; i++)
                {
                    if (_Added.Contains(itemIds[i])) items[itemIds[i]] = values[i];
                    else errors[i] = OpcServer.E_UNKNOWNITEMID;
                }
                items.Scan();
                return errors;
            }
        }
    }
}
