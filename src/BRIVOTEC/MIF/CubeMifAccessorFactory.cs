/*
 * Maps a runtime component to the accessor that can answer management queries about it, by
 * pattern-matching on the interfaces it implements. Null or unrecognised components throw.
 */
using System;
using BRIVOTEC.Consensus;
using BRIVOTEC.MIF.Abstract;
using BRIVOTEC.MIF.Accessors;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Abstract;
using MIF;

namespace BRIVOTEC.MIF
{
    public static class CubeMifAccessorFactory
    {
        public static IMIComponentAccessor GetAccessor(object component)
        {
            component = component ?? throw new ArgumentNullException(nameof(component));

            IMIComponentAccessor result;

            // Cases are tried top to bottom and the first match wins. An object implementing
            // several of these interfaces gets the accessor of the earliest case.
            switch (component)
            {
                case INetworkAdapter adapter:

                    result = new NetworkAdapterMIAccessor(adapter);
                    break;

                case IConsensusNode cnode:

                    result = new ConsensusNodeMIAccessor(cnode);
                    break;

                case INetworkNode node:

                    result = new NetworkNodeMIAccessor(node);
                    break;

                case IServiceCatalog catalog:

                    result = new ServiceCatalogMIAccessor(catalog);
                    break;

                default:
                    throw new NotSupportedException($"E4119-08: CUBE/MI component [{component}] accessor unavailable.");
            }

            return result;
        }
    }
}
