// Stand-in for the OPC DA/UA bridge services behind IServerAccessChn: holds the items the
// simulator side sets, lets OPC clients read them and write the writable ones, and hands
// those writes back as the items to save.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using IS.OpcServerShared;

namespace OpcBridge
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ItemStore : IServerAccessChn
    {
        private const short OPC_WRITEABLE = 2;
        private readonly Dictionary<string, OpcServerItemDef> _Items = new Dictionary<string, OpcServerItemDef>();
        private readonly Dictionary<string, object> _ToSave = new Dictionary<string, object>();

        public IEnumerable<int> SetItemValues(OpcServerItemDefs items)
        {
            lock (_Items)
            {
                foreach (var item in items)
                    _Items[item.ID] = item;
                return items.Select(i => i.Handle).ToList();
            }
        }

        public IList<OpcServerItemDef> GetItemValuesToSave()
        {
            lock (_Items)
            {
                var result = _ToSave.Select(w => new OpcServerItemDef { ID = w.Key, Handle = _Items[w.Key].Handle, Value_ToSave = w.Value }).ToList();
                _ToSave.Clear();
                return result;
            }
        }

        public bool IsRunning()
        {
            return true;
        }

        public List<OpcServerItemDef> ReadAll()
        {
            lock (_Items)
                return _Items.Values.ToList();
        }

        /// <summary>
        /// An OPC client write: refused unless the item exists and its access rights allow writing.
        /// </summary>
        public bool Write(string id, object value)
        {
            lock (_Items)
            {
                OpcServerItemDef item;
                if (!_Items.TryGetValue(id, out item) || (item.Access & OPC_WRITEABLE) == 0)
                    return false;
                _ToSave[id] = value;
                return true;
            }
        }

        /// <summary>
        /// Serves the store at address: net.pipe://localhost/Name as the services do, or http:// (which Mono can run).
        /// </summary>
        public ServiceHost Open(string address)
        {
            var host = new ServiceHost(this);
            var binding = address.StartsWith("net.pipe:", StringComparison.OrdinalIgnoreCase) ? (System.ServiceModel.Channels.Binding)new NetNamedPipeBinding() : new BasicHttpBinding();
            host.AddServiceEndpoint(typeof(IServerAccessChn), binding, address);
            host.Open();
            return host;
        }
    }
}
