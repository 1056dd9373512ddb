namespace Communication.Server.FrontendProxy.Abstract
{
    /// <summary>
    /// Defines tools for handling a protocol in a frontend proxy.
    /// </summary>
    public interface IProxyProtocol
    {
        /// <summary>
        /// Routes that give an equal key share one listener.
        /// </summary>
        string DeriveListenerKey(object listener);

        Listener CreateListener(ProxyListenerParameters parameters);
    }
}
