/*
 * Exposes a fixed array of nineteen network types as an ITypeSet: status, host map and name bind
 * types, cluster and adapter stereo types, and network commands.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Network;
using QUASADEX.Commands.Network.Parameters;
using QUASADEX.Commands.Network.Results;
using QUASADEX.StereoTypes;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public class NetworkCommandTypeSet : ITypeSet {
        /// <summary>
        /// Returns the array field itself, so repeated calls on one instance hand back the same
        /// array object rather than a new sequence.
        /// </summary>
        public IEnumerable<Type> GetTypes() => _types;
        /// <summary>
        /// This is an instance field, unlike PlatformCommandTypeSet's static array, so each
        /// NetworkCommandTypeSet allocates its own array at construction.
        /// </summary>
        private readonly Type[] _types = new Type[] {
            typeof(NetworkStatus),
            typeof(NetworkNameBindResult),
            typeof(NetworkNameBindCollection),
            typeof(InternetNetworkStatus),
            typeof(NetworkPerformanceStatus),
            typeof(NetworkHostMapParameters),
            typeof(NetworkHostMapCollection),
            typeof(NetworkHostMapResult),
            typeof(CubeNetworkAdapterStereoType),
            typeof(CubeClusterNodeServiceStereoType),
            typeof(CubeClusterNodeRouteStereoType),
            typeof(NetworkStatusCommand),
            typeof(NetworkServiceBindCommand),
            typeof(NetworkManagerEndPointControlCommand),
            typeof(NetworkNameBindCommand),
            typeof(NetworkSetupCommand),
            typeof(NetworkResolveCommand),
            typeof(NetworkHostMapCommand),
            typeof(NetworkCheckCommand),
        };
    }
}
