using QUASADEX.Commands.Operation;
using QUASADEX.Commands.Symbol;

namespace QUASADEX.Commands.Network
{
    public class HandleEndPointDescriptor : NetworkEndPointDescriptor
    {
        public object Handle;
    }
}
