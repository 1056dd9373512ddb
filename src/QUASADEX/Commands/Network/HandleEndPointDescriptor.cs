
/*
 * Network end point descriptor that carries one untyped handle object.
 */
namespace QUASADEX.Commands.Network
{
    public class HandleEndPointDescriptor : NetworkEndPointDescriptor
    {
        public object Handle;
    }
}
