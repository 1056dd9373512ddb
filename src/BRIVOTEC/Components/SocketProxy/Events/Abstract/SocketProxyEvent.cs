/*
 * Base event types for the socket proxy: each event carries the context that raised it, which the
 * proxy's handlers use to route it back, plus a ShouldDefer flag, an IAsyncResult for transfer
 * events, or a typed client for forwarder events.
 */
using System;
using BRIVOTEC.Components.SocketProxy.Abstract;

namespace BRIVOTEC.Components.SocketProxy.Events.Abstract;

abstract class SocketProxyContextEvent
{
    #region Constructors
    public SocketProxyContextEvent(SocketProxyContext context)
    {
        Context = context;
    }
    #endregion

    #region Properties
    public SocketProxyContext Context { get; }
    /// <summary>
    /// False by default; the relay read and write events override it to true.
    /// </summary>
    public virtual bool ShouldDefer => false;
    #endregion
    #region Overrides

    /// <summary>
    /// Trace output shows only the event type's name, not its context or payload.
    /// </summary>
    override public string ToString() => GetType().Name;
    #endregion
}

abstract class SocketProxyTransferEvent : SocketProxyContextEvent
{
    #region Fields
    /// <summary>
    /// The IAsyncResult of the asynchronous transfer that this event reports.
    /// </summary>
    public readonly IAsyncResult AR;
    #endregion

    #region Constructors
    protected SocketProxyTransferEvent(SocketProxyContext context, IAsyncResult ar)
        : base(context) => AR = ar;

    #endregion
}

abstract class ForwarderEvent : SocketProxyContextEvent
{
    #region Properties

    public ForwarderContext Client { get; }
    #endregion

    #region Constructors

    /// <summary>
    /// Client is the same object passed to the base as Context, kept with its ForwarderContext
    /// type.
    /// </summary>
    public ForwarderEvent(ForwarderContext client)
        : base(client) => Client = client;

    #endregion
}
