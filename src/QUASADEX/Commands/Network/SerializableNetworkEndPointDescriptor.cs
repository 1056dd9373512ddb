/*
 * Empty abstract layer between NetworkEndPointDescriptor and descriptors with serialized fields.
 */
using Common;

using QUASADEX;

using QUASADEX.Commands.Parser;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Network
{
    public abstract class SerializableNetworkEndPointDescriptor : NetworkEndPointDescriptor
    {
    }
}
