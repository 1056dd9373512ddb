/*
 * Declares the one call through which callers register a listener-to-destination forwarding route.
 */
using Common;

namespace Communication.Interfaces
{
    /// <summary>
    /// Frontend proxy architecture.
    /// </summary>
    [ObjectFactory]
    public interface IFrontendProxy
    {
        void AddForwardingRoute(object listener, object destination, object protocol, double timeout, object identity);
    }
}
