using Common;
using Cube.Consensus;
using Cube.Interface.Certificates;
using Cube.Interface.Network;
using Cube.Interface.Synchronization;
using Cube.Interface.Routing;

namespace Cube.Interface.Consensus
{
    /* --------------------------------------------------------------------- */
    ///
    /// IRoutingEntry
    ///
    /// <summary>
    /// Intended for local holding of generic entries to be used in
    /// routing tables.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IRoutingEntry : IObjectWithAddress {
        /// <summary>
        /// Generation increases with each update of the entry.
        /// </summary>
        long Generation{ get; }

        long NumberOfKeys { get; }

        /// <summary>
        /// BitWeights and Seed feed the routing vector computation.
        /// </summary>
        int[] BitWeights { get; }

        byte[] Seed { get; }
        
        /// <summary>
        /// The only settable property.
        /// </summary>
        INodeServiceCertificate Certificate { get; set; }
    }
}
