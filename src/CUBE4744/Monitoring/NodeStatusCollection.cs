/*
 * Caches one NodeStatusEntry per network address for a viewer and creates an entry on its first
 * request. GetEntry does the lookup and the insert under a lock on the dictionary, so concurrent
 * callers asking for the same address get the same entry. Nothing in this class removes entries.
 */
using BRIVOTEC.Network;
using BRIVOTEC.Consensus.Client.Operations;
using BRIVOTEC.Network.Abstract;
using System.Collections.Generic;
using DRATAVEL.Data;

namespace CUBE4744.Monitoring
{
    internal class NodeStatusCollection
    {
        Dictionary<NetworkAddress, NodeStatusEntry> _nodestatus;


        public ContingentViewer Viewer { get; }

        
        
        public NodeStatusCollection(ContingentViewer viewer) : base()
        {
            this.Viewer = viewer;
            _nodestatus = new Dictionary<NetworkAddress, NodeStatusEntry>();
        }



        public NodeStatusEntry GetEntry(NetworkAddress address)
        {
            NodeStatusEntry nentry;

            lock (_nodestatus) 
            {
                if (!_nodestatus.TryGetValue(address, out nentry))
                {
                    nentry = new NodeStatusEntry(this, address);
                    _nodestatus.Add(address, nentry);
                }
            }

            return nentry;
        }

    }
}
