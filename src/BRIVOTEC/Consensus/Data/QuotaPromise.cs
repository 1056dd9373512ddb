/*
 * Wraps the endpoint descriptor of a quota provider.
 */
using BRIVOTEC.Consensus.Data.Persistent;
using BRIVOTEC.Network.Logical.Data;

namespace BRIVOTEC.Consensus.Data
{
    public class QuotaPromise
    {
        public ServiceEndpointDescriptor Provider;
    }
}
