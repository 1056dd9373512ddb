using Common;

using QUASADEX;
using QUASADEX.Suite;

using QUASADEX.Types;
using QUASADEX.Commands.Parser;
using QUASADEX.Attributes;
using QUASADEX.Commands.Collection;

namespace QUASADEX.Commands.Network
{
    public abstract class SerializableNetworkEndPointDescriptor : NetworkEndPointDescriptor
    {
    }
}
