using Communication.Server.FrontendProxy.Abstract;
using System.Net;

namespace Communication.Server.FrontendProxy.TCP
{
    /// <summary>
    /// Defines a TCP protocol for a frontend proxy.
    /// </summary>
    internal class FpTcpFactory : IProxyProtocol
    {
        public Listener CreateListener(ProxyListenerParameters p)
        {
            return new FpTcpListener(p.Proxy, p.Receiver);
        }

        public string DeriveListenerKey(object listener)
        {
            // A listener that is not an IPEndPoint throws InvalidCastException; null gives
            // "fp:tcp:".
            return $"fp:tcp:{((IPEndPoint)listener)?.ToString()}";
        }
    }
}
