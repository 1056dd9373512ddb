/*
 * Gathers six component types in a private static array: the socket proxy forwarder and stub, the
 * user network node, the authenticated client and service, and the service publisher.
 */
using System;

using Common;

using BRIVOTEC.Components;
using BRIVOTEC.Components.SocketProxy;

namespace BRIVOTEC.Configuration
{
    public class BRIVOTEC_Components_ComponentTypeSet
    {

        public BRIVOTEC_Components_ComponentTypeSet()
        {
        }

        private readonly static Type[] _types = new Type[]
        {
            typeof(SocketProxyForwarder),
            typeof(SocketProxyStub),
            typeof(UserNetworkNode),
            typeof(AuthenticatedClient),
            typeof(AuthenticatedService),
            typeof(ServicePublisher)
        };
    }

}
