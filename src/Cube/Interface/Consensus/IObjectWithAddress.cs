/*
 * Declares the address contract shared by nodes and routing entries, a serializer pair that maps
 * master lists to and from bytes, and the delegate for consensus events.
 */
using Common;
using Cube.Interface.Network;

namespace Cube.Interface.Consensus
{
    /* --------------------------------------------------------------------- */
    ///
    /// IObjectWithAddress
    ///
    /// <summary>
    /// An object that has a network address.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public interface IObjectWithAddress {
        Address Address { get; }
    }

    /* --------------------------------------------------------------------- */
    ///
    /// IMasterListSerializer
    ///
    /// <summary>
    /// Serializes and deserializes master lists.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    [ObjectFactory]
    public interface IMasterListSerializer {
        /// <summary>
        /// Serialize and Deserialize are inverse in shape, IMasterList to bytes and back.
        /// </summary>
        byte[] Serialize(IMasterList ml);

        IMasterList Deserialize(byte[] data);
    }

    public delegate void NodeConsensusEventHandler(object sender, NodeConsensusEventArgs args);
}
