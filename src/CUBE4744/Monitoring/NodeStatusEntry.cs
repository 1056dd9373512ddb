/*
 * Holds a node's status as a lazily started query that is re-armed after each completion. The
 * first read of Status starts ValidateStatus through the Lazy, and reads made while it runs share
 * the same task. When the query finishes or fails, the finally block installs a fresh Lazy, so the
 * next read queries the node again.
 */
using BRIVOTEC.Network;
using BRIVOTEC.Consensus.Client.Operations;
using BRIVOTEC.Network.Abstract;
using System.Threading.Tasks;
using DRATAVEL.Data;
using System.Linq;
using System;

namespace CUBE4744.Monitoring
{
    internal class NodeStatusEntry
    {
        Lazy<Task<StatusResponse>> _status;



        public NetworkAddress Address { get; }

        public NodeStatusCollection Parent { get; }

        public Task<StatusResponse> Status => _status.Value;



        public NodeStatusEntry(NodeStatusCollection parent, NetworkAddress address) : base()
        {
            this.Parent = parent;
            this.Address = address;
            InvalidateStatus();
        }



        private void InvalidateStatus()
        {
            _status = new Lazy<Task<StatusResponse>>(ValidateStatus);
        }

        private async Task<StatusResponse> ValidateStatus()
        {
            StatusOperation status = new StatusOperation();

            status.Destination = Address;

            try
            {
                await Parent.Viewer.Execute(status);

                // Null when the node sent no response.
                var result = status.Responses.FirstOrDefault();

                return result;
            }
            finally
            {
                InvalidateStatus();
            }
        }
    }
}
