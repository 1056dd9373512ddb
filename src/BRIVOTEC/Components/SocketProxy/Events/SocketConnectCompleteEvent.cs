/*
 * Carries the async connect result from the socket callback to the context, which ends the connect
 * while processing this event.
 */
namespace BRIVOTEC.Components.SocketProxy.Events
{
    #region using

    using BRIVOTEC.Components.SocketProxy.Abstract;
    using System;
    using Abstract;
    
    #endregion
    
    internal class SocketConnectCompleteEvent:
        SocketProxyTransferEvent
    {
        public SocketConnectCompleteEvent(SocketProxyContext context, IAsyncResult ar) : base(context, ar)
        {
        }
    }
}
