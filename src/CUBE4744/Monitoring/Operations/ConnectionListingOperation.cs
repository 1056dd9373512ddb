/*
 * Lists the network connections of a contingent's node: it opens the contingent named in the
 * request, waits for its node, maps each adapter connector to a ContingentConnectionResult, and
 * adds a record descriptor followed by the collection to Results.
 */
using System;
using System.Threading.Tasks;
using BRIVOTEC.Consensus.Client.Operations;
using DRATAVEL.Serialization;
using CUBE4744.Monitoring.Abstract;
using System.Linq;
using BRIVOTEC.Network.Abstract;
using CUBE4744.Monitoring.Data;
using QUASADEX.Database;

namespace CUBE4744.Monitoring.Operations
{
    internal class ConnectionListingOperation : ViewerOperation
    {
        protected override async Task Run()
        {
            IContingentEntry entry = ContingentManager.OpenContingent(this.Request.ContingentName);
                
            var cnode = await entry.GetNode();
                    
            var result = new ContingentConnectionCollection();

            result.Connections = cnode.Adapter.Connections.Select(ConvertConnection).ToList();
            
            Results.Add(RecordSetDescriptorFactory.GetDescriptor(typeof(ContingentConnectionResult)));
            Results.Add(result);
        }

        private ContingentConnectionResult ConvertConnection(IConnector connector)
        {
            var ret = new ContingentConnectionResult();

            // A missing RemoteEP gives a null EndPoint, which the serializer's null handling
            // leaves out of the JSON.
            ret.EndPoint = connector.RemoteEP?.ToString();
            ret.RemoteSAddress = connector.RemoteAddress.SAddress;

            return ret;
        }
    }
}
