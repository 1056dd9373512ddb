/*
 * Concrete socket and relay events that contexts queue through their parent and receive back by
 * type; the relay read and write ones set ShouldDefer, while the others keep the default false.
 */
using System;
using BRIVOTEC.Components.SocketProxy.Abstract;
using BRIVOTEC.Components.SocketProxy.Events.Abstract;

namespace BRIVOTEC.Components.SocketProxy.Events;

/// <summary>
/// Reports a finished socket read through its IAsyncResult and is routed to the context's
/// SocketReadComplete.
/// </summary>
class SocketReadCompleteEvent : SocketProxyTransferEvent
{
    #region Constructors

    public SocketReadCompleteEvent(SocketProxyContext context, IAsyncResult ar)
        : base(context, ar) { }
    #endregion
}

/// <summary>
/// Carries only the context and reaches RelayConnectStart, which throws unless the context
/// overrides it.
/// </summary>
class RelayConnectStartEvent : SocketProxyContextEvent
{
    #region Constructors
    public RelayConnectStartEvent(SocketProxyContext context)
        : base(context) { }

    #endregion
}

/// <summary>
/// Buffer and Count travel unchanged to the context's RelayWriteStart; the buffer reference is
/// stored as given.
/// </summary>
class RelayWriteStartEvent : SocketProxyContextEvent
{
    #region Properties
    public override bool ShouldDefer => true;
    #endregion

    #region Fields
    public readonly byte[] Buffer;
    public readonly int Count;
    #endregion


    #region Constructors
    public RelayWriteStartEvent(SocketProxyContext rc, byte[] buffer, int count)
        : base(rc)
    {
        Buffer = buffer;
        Count = count;
    }
    #endregion
}

/// <summary>
/// Pairs the write's IAsyncResult with a count that reaches RelayWriteComplete unchanged.
/// </summary>
class RelayWriteCompleteEvent : SocketProxyTransferEvent
{
    #region Properties

    public override bool ShouldDefer => true;
    public int Count { get; }

    #endregion

    #region Constructors

    public RelayWriteCompleteEvent(SocketProxyContext context, IAsyncResult ar, int count)
        : base(context, ar)
    {
        Count = count;
    }

    #endregion
}

/// <summary>
/// Carries no data beyond its context and is routed to RelayReadStart.
/// </summary>
class RelayReadStartEvent : SocketProxyContextEvent
{
    #region Properties
    public override bool ShouldDefer => true;
    #endregion

    #region Constructors

    public RelayReadStartEvent(SocketProxyContext context)
        : base(context) { }

    #endregion
}

/// <summary>
/// The context's RelayReadComplete receives the read's IAsyncResult through AR.
/// </summary>
class RelayReadCompleteEvent : SocketProxyTransferEvent
{
    #region Properties
    public override bool ShouldDefer => true;
    #endregion

    #region Constructors
    public RelayReadCompleteEvent(SocketProxyContext context, IAsyncResult ar)
        : base(context, ar) { }

    #endregion
}

/// <summary>
/// Routed to RelayClosed, which throws NotImplementedException unless the context overrides it.
/// </summary>
class RelayClosedEvent : SocketProxyContextEvent
{
    #region Constructors
    public RelayClosedEvent(SocketProxyContext context)
        : base (context)
    {

    }
    #endregion
}
