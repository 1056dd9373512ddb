namespace Communication.Server.FrontendProxy.Abstract
{
    /// <summary>
    /// Defines parameter set for listener creation method.
    /// </summary>
    public class ProxyListenerParameters
    {
        public IProxyCallback Proxy;
        public object Receiver;
        /// <summary>
        /// Passed through from the route; the TCP factory ignores it.
        /// </summary>
        public object Identity;
    }
}
