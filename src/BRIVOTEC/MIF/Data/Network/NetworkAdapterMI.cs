/*
 * Flat summary of a network adapter: address, buffer pool bytes used and concrete type name.
 */
using Common;

namespace BRIVOTEC.MIF.Data.Network
{
    public class NetworkAdapterMI
    {
        public string LocalAddress;
        public int BufferPoolUsage;
        public string Implementation;
    }
}
