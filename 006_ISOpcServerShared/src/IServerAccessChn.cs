/*
 * WCF service contract: clients send batches of item values, fetch the items whose values are to
 * be saved, and ask whether the server is running.
 */
using System.ServiceModel;
using System.Collections.Generic;

namespace IS.OpcServerShared
{
    [ServiceContract]
    public interface IServerAccessChn
    {
        [OperationContract]
        IEnumerable<int> SetItemValues(OpcServerItemDefs items);

        [OperationContract]
        IList<OpcServerItemDef> GetItemValuesToSave();

        [OperationContract]
        bool IsRunning();
    }
}
