/*
 * A locator that names one network address holding the content.
 */
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;

namespace BRIVOTEC.Storage.Data
{
    public class StorageContentLocator : IContentLocator
    {
        public NetworkAddress Location;
    }
}
