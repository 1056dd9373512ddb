/*
 * Queued to start the next asynchronous read from the context's socket stream into a pooled
 * buffer.
 */
namespace BRIVOTEC.Components.SocketProxy.Events
{
    #region using

    using BRIVOTEC.Components.SocketProxy.Abstract;
    using Abstract;

    #endregion

    internal class SocketReadStartEvent
        : SocketProxyContextEvent
    {
        public SocketReadStartEvent(SocketProxyContext context) : base(context)
        {
        }
    }
}
