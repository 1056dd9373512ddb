/*
 * Queued by a context to begin its asynchronous outbound TCP connect during event processing.
 */
namespace BRIVOTEC.Components.SocketProxy.Events
{
    #region using

    using BRIVOTEC.Components.SocketProxy.Abstract;
    using Abstract;
    
    #endregion
    
    internal class SocketConnectStartEvent:
        SocketProxyContextEvent
    {
        public SocketConnectStartEvent(SocketProxyContext context) : base(context)
        {
        }
    }
}
