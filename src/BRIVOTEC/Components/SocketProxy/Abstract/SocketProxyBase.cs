/*
 * A state machine shared by socket proxies: a node on a network adapter that moves through Setup,
 * Ready, Stopping, Final or Failed as queued lifecycle events are processed. The constructor
 * registers handlers that hand each context event back to the SocketProxyContext it carries, so
 * every socket and relay step runs through this proxy's event queue. Adapter ticks become
 * TickEvents that also report whether a routing change happened since the previous tick. Incoming
 * messages are dispatched by type to virtual Receive methods. Disposal queues a DisposeEvent and
 * blocks until it completes, which from Ready means waiting through Stopping until cleanup
 * finishes.
 */
using System;
using System.Collections.Generic;
using BRIVOTEC.Components.Data;
using BRIVOTEC.Components.SocketProxy.Events;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Security;
using Common;
using Common.Buffering;
using Common.Stateful;

namespace BRIVOTEC.Components.SocketProxy.Abstract;

/// <summary>
/// Setup advances only on SetupCompleteEvent, and Stopping only on CleanupCompleteEvent or
/// ErrorEvent; nothing in this class queues those three, so they have to come from a subclass or a
/// context.
/// </summary>
public abstract class SocketProxyBase : StatefulObject, INetworkNode, IDisposable, ISocketProxyService
{
    #region Abstracts & Virtuals
    public abstract NetworkAddress Address { get; }
    #endregion

    #region Properties
    public INetworkAdapter Adapter { get; }
    /// <summary>
    /// Fixed for every proxy and reaches contexts through ISocketProxyService.BufferSize.
    /// </summary>
    public int BufferSize => 4096;
    public double ResolverRefreshInterval => 30;
    public string ServiceName { get; }
    #endregion

    #region Constructors

    #region IConstructors
    public SocketProxyBase(INetworkAdapter adapter, string servicename)
    {
        // A null adapter is rejected at once; servicename is stored unchecked and may be null.
        Adapter = adapter ?? throw new ArgumentNullException("adapter");
        ServiceName = servicename;

        _disposewaiters = new WaitableEventQueue<DisposeEvent>();

        AddHandler<SetupCompleteEvent>(ProcessSetupCompleted);
        AddHandler<CleanupCompleteEvent>(ProcessCleanupComplete);
        AddHandler<DisposeEvent>(ProcessDispose);
        AddHandler<ErrorEvent>(ProcessError);
        AddHandler<TickEvent>(ProcessTick);
        // Every handler from here down forwards the event to its own Context, so a context's
        // socket and relay methods are called only while this proxy processes its queue.
        AddHandler<SocketErrorEvent>((e) => e.Context.SocketError(e));
        AddHandler<SocketConnectStartEvent>((e) => e.Context.SocketConnectStart(e));
        AddHandler<SocketConnectCompleteEvent>((e) => e.Context.SocketConnectComplete(e));
        AddHandler<SocketWriteStartEvent>((e) => e.Context.SocketWriteStart(e));
        AddHandler<SocketWriteCompleteEvent>((e) => e.Context.SocketWriteComplete(e));
        AddHandler<SocketReadStartEvent>((e) => e.Context.SocketReadStart(e));
        AddHandler<SocketReadCompleteEvent>((e) => e.Context.SocketReadComplete(e));
        AddHandler<RelayConnectStartEvent>((e) => e.Context.RelayConnectStart(e));
        AddHandler<RelayWriteStartEvent>((e) => e.Context.RelayWriteStart(e));
        AddHandler<RelayWriteCompleteEvent>((e) => e.Context.RelayWriteComplete(e));
        AddHandler<RelayReadStartEvent>((e) => e.Context.RelayReadStart(e));
        AddHandler<RelayReadCompleteEvent>((e) => e.Context.RelayReadComplete(e));
        AddHandler<RelayClosedEvent>((e) => e.Context.RelayClosed(e));

        // These subscriptions are removed in Dispose only after the DisposeEvent completes, so
        // ticks and routing changes keep arriving while the proxy is Stopping.
        Adapter.Tick += OnAdapterTick;
        Adapter.RoutingChange += OnAdapterRoutingChange;
    }
    #endregion
    #endregion

    #region Tracing
    protected override bool ShowState => ClassTrace.IsTraceEnabled(typeof(SocketProxyStateTraceFlag));
    protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(SocketProxyEventsTraceFlag));
    protected bool ShowIO => ClassTrace.IsTraceEnabled(typeof(SocketProxyMessageTraceFlag));
    protected static bool ShowWarnings => ClassTrace.IsTraceEnabled(typeof(SocketProxyWarningsTraceFlag));
    #endregion

    #region Methods

    #region Private

    /// <summary>
    /// Routing changes are coalesced into the next tick: two RoutingChange events between ticks
    /// give one TickEvent with RoutingChanged true, and the tick after that reports false unless
    /// another change occurs.
    /// </summary>
    protected void OnAdapterTick(object sender, EventArgs e)
    {
        QueueEvent(new TickEvent { RoutingChanged = _routingchanged });
        _routingchanged = false;
    }
    private void ProcessTick(TickEvent e) => OnTick(e);
    /// <summary>
    /// A failure during Setup leaves the proxy Failed with the error kept in the state; a failure
    /// while Stopping skips the rest of cleanup and goes to Final, which also releases any parked
    /// dispose callers.
    /// </summary>
    private void ProcessError(ErrorEvent e)
    {
        Warning(ShowWarnings, "W4051-09: component [" + this + "] in state [" + State + "] failed [" + e.Error?.GetType()?.Name + "]:", e.Error);

        if (State is Setup)
            SetState(new Failed(e.Error));
        else if (State is Stopping)
            SetState(new Final());
        else
            ReportUnhandledEvent(e);
    }
    protected virtual void OnAdapterRoutingChange(object sender, EventArgs e) => _routingchanged = true;
    #endregion

    #region INetworkNode

    /// <summary>
    /// Because this is an iterator, none of the dispatch below runs until the caller enumerates the
    /// returned sequence.
    /// </summary>
    IEnumerable<Message> INetworkNode.Transact(Message message)
    {
        bool handled = false;
        Trace(ShowIO, "M3970-05: ====> [" + message + "] ...");

        // Dispatch is by runtime type; any other message type, or a Receive override that returns
        // false, leaves handled false and produces the warning below.
        if (message is RelayMessage relay)
            handled = ReceiveRelay(relay);
        else
        if (message is TransmissionStatusMessage status)
            handled = ReceiveTransmissionStatus(status);
        else
        if (message is NetworkStatusMessage nes)
        {
            if (nes.IsRequest)
                handled = ReceiveNetworkStatusRequest(nes);
            else
                handled = ReceiveNetworkStatusResponse(nes);
        }

        if (!handled)
            Warning(ShowWarnings, "W3970-04: component [" + this + "] message [" + message + "] was not used.");

        // The sequence is always empty, so no reply message is ever returned from here.
        yield break;
    }
    #endregion

    #region ISocketProxyService

    /// <summary>
    /// Explicit implementations hand the protected base members to contexts, which see the proxy
    /// only through ISocketProxyService.
    /// </summary>
    bool ISocketProxyService.IsProcessing => base.IsProcessing;
    void ISocketProxyService.Send(Message message) => Send(message);
    E ISocketProxyService.QueueEvent<E>(E e) => base.QueueEvent(e);
    #endregion

    #region Protected
    /// <summary>
    /// Entering Stopping starts cleanup by queuing CleanupBeginEvent; entering Final completes
    /// every DisposeEvent parked in _disposewaiters with no error, unblocking their Dispose
    /// callers.
    /// </summary>
    protected override void OnEnterState(StateBase snew)
    {
        base.OnEnterState(snew);

        if (snew is Stopping)
            QueueEvent(new CleanupBeginEvent());
        else
            if (snew is Final)
            _disposewaiters.Complete(null);
    }
    /// <summary>
    /// Tick events are kept out of the event trace so they don't crowd out the events that change
    /// state.
    /// </summary>
    protected override bool ShouldShowEvent(object e)
    {
        if (e is TickEvent)
            return false;
        return base.ShouldShowEvent(e);
    }
    protected override void Dispose(bool disposing)
    {
        // Blocks the caller until ProcessDispose, or a later move to Final, completes the event;
        // only then are the adapter handlers detached.
        QueueEvent(new DisposeEvent()).WaitAndValidate();
        Adapter.Tick -= OnAdapterTick;
        Adapter.RoutingChange -= OnAdapterRoutingChange;
        base.Dispose(disposing);
    }
    /// <summary>
    /// Hook for periodic work; e.RoutingChanged says whether the adapter reported a routing change
    /// since the last tick.
    /// </summary>
    protected virtual void OnTick(TickEvent e) { }
    /// <summary>
    /// Each default returns false, which makes Transact log the message as unused until a subclass
    /// overrides it.
    /// </summary>
    protected virtual bool ReceiveTransmissionStatus(TransmissionStatusMessage status) => false;
    protected virtual bool ReceiveRelay(RelayMessage relay) => false;
    protected virtual bool ReceiveNetworkStatusResponse(NetworkStatusMessage nes) => false;
    protected virtual bool ReceiveNetworkStatusRequest(NetworkStatusMessage nes) => false;
    protected virtual void Send(Message message)
    {
        Trace(ShowIO, "M4052-01: <==== [" + message + "] ...");
        // Every outbound message goes straight to the adapter's Dispatch with null as the second
        // argument.
        Adapter.Dispatch(message, null);
    }
    /// <summary>
    /// Passes true as the condition, so these warnings skip the ShowWarnings check used elsewhere.
    /// </summary>
    protected void Warning(string message, params object[] data) => Warning(true, message, data);
    #endregion

    #region Abstract Implementations

    /// <summary>
    /// Non-deferred dispose requests complete here at once; a proxy that is Stopping parks the
    /// request until Final is reached.
    /// </summary>
    protected void ProcessDispose(DisposeEvent e)
    {
        bool defer = false;
        Exception error = null;

        try
        {
            // Ready starts an orderly stop, while Initial and Setup go straight to Final because
            // no cleanup phase is entered from them.
            if (State is Ready)
                SetState(new Stopping());
            else
            if (State is Initial)
                SetState(new Final());
            else
            if (State is Setup)
                SetState(new Final());

            //
            // service is already stopping, or failed
            //
            if (State is Stopping)
            {
                // Completed later by OnEnterState when CleanupCompleteEvent or ErrorEvent moves
                // the proxy to Final; several concurrent Dispose calls all queue here.
                _disposewaiters.Enqueue(e);
                defer = true;
            }
            else
            if (!(State is Failed))
                ReportUnhandledEvent(e);
        }
        catch (Exception x)
        {
            // Exceptions from the state change are caught so they reach the waiting Dispose caller
            // through e.Complete instead of escaping the handler.
            error = x;
        }

        if (!defer)
            e.Complete(error);
    }

    /// <summary>
    /// A late CleanupCompleteEvent after Final is ignored; in any state other than Stopping or
    /// Final it is reported as unhandled.
    /// </summary>
    private void ProcessCleanupComplete(CleanupCompleteEvent e)
    {
        if (State is Stopping)
            SetState(new Final());
        else
        if (State is Final)
            return;
        else
            ReportUnhandledEvent(e);
    }

    /// <summary>
    /// Only Setup can become Ready; a SetupCompleteEvent in any other state is reported as
    /// unhandled.
    /// </summary>
    private void ProcessSetupCompleted(SetupCompleteEvent e)
    {
        if (State is Setup)
            SetState(new Ready());
        else
            ReportUnhandledEvent(e);
    }
    #endregion

    #endregion

    #region Sub-Classes

    protected class Setup : StateBase { }
    protected class Ready : StateBase { }
    protected class Stopping : StateBase { }
    /// <summary>
    /// Terminal error state recording the exception and the UTC time it was entered.
    /// </summary>
    protected class Failed : StateBase
    {
        public Exception Error { get; }
        public DateTime TimeEntered { get; }

        public Failed(Exception error)
        {
            Error = error;
            TimeEntered = DateTime.UtcNow;
        }
    }

    protected class StartEvent : EventBase { }
    protected class SetupBeginEvent : EventBase { }
    protected class SetupCompleteEvent : EventBase { }
    protected class CleanupBeginEvent : EventBase { }
    protected class CleanupCompleteEvent : EventBase { }
    protected class StopEvent : WaitableEventBase { }
    protected class ErrorEvent : EventBase
    {
        public Exception Error { get; }

        public ErrorEvent(Exception error)
        {
            Error = error;
        }
    }

    /// <summary>
    /// RoutingChanged is filled from _routingchanged by OnAdapterTick.
    /// </summary>
    protected class TickEvent : EventBase
    {
        public bool RoutingChanged;
    }

    /// <summary>
    /// Waitable so Dispose can block on it until ProcessDispose or the move to Final completes it.
    /// </summary>
    protected class DisposeEvent : WaitableEventBase { }
    #endregion

    #region Fields
    /// <summary>
    /// Holds DisposeEvents that arrived while Stopping; emptied with a null error when Final is
    /// entered.
    /// </summary>
    private readonly WaitableEventQueue<DisposeEvent> _disposewaiters;
    /// <summary>
    /// Set by any RoutingChange and cleared after each tick is queued.
    /// </summary>
    private bool _routingchanged;
    #endregion
}


/// <summary>
/// Base for the objects that carry out socket and relay steps; each raises events through its
/// Parent and receives them back via the matching method below.
/// </summary>
abstract class SocketProxyContext : ISocketProxyContext
{
    #region Abstracts & Virtuals
    public abstract void SocketWriteStart(SocketWriteStartEvent e);
    public abstract void SocketWriteComplete(SocketWriteCompleteEvent e);
    public abstract void SocketReadStart(SocketReadStartEvent e);
    public abstract void SocketReadComplete(SocketReadCompleteEvent e);
    public abstract void RelayWriteStart(RelayWriteStartEvent e);
    public abstract void RelayWriteComplete(RelayWriteCompleteEvent e);
    public abstract void RelayReadStart(RelayReadStartEvent e);
    public abstract void RelayReadComplete(RelayReadCompleteEvent e);
    #endregion

    #region Properties

    protected ISocketProxyService Parent { get; }
    #endregion

    #region Constructors

    #region IConstructors
    /// <summary>
    /// The parent is stored unchecked; QueueEvent fails if it is null.
    /// </summary>
    public SocketProxyContext(ISocketProxyService parent)
    {
        Parent = parent;
    }
    #endregion
    #endregion
    #region Methods
    #region Inherited

    #region IDisposable

    /// <summary>
    /// Standard dispose pattern: subclasses release resources by overriding Dispose(bool), which
    /// does nothing by default.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion
    #endregion

    #region Private

    /// <summary>
    /// Calls to this method, including their argument expressions, are dropped from builds without
    /// DEBUG defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    protected void Trace(bool condition, string message)
    {
        if (condition)
            Log.Create(LogSeverity.Information).WithHeader("[{0,-30}] {1}", this, message).Submit();
    }
    protected void Warning(bool condition, string message, params object[] data)
    {
        if (condition)
            Log.Create(LogSeverity.Warning).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
    }
    #endregion

    #region Protected

    protected virtual bool ShowIO => ClassTrace.IsTraceEnabled(typeof(SocketProxyIOTraceFlag));
    /// <summary>
    /// Always false, so any output guarded by it never appears.
    /// </summary>
    protected bool ShowVerbose => false;
    protected virtual void Dispose(bool disposing) { }
    #endregion

    #region Public
    #region Stubs
    /// <summary>
    /// SocketError is ignored by default, but the four stubs below throw NotImplementedException
    /// unless a subclass overrides the one its events use.
    /// </summary>
    public virtual void SocketError(SocketErrorEvent e) { }
    public virtual void SocketConnectStart(SocketConnectStartEvent e) => throw new NotImplementedException();
    public virtual void SocketConnectComplete(SocketConnectCompleteEvent e) => throw new NotImplementedException();
    public virtual void RelayConnectStart(RelayConnectStartEvent e) => throw new NotImplementedException();
    public virtual void RelayClosed(RelayClosedEvent e) => throw new NotImplementedException();
    #endregion
    #region Inherited
    /// <summary>
    /// By default a context reports no relay streams.
    /// </summary>
    public virtual IEnumerable<object> GetRelayStreams()
    {
        yield break;
    }

    #endregion
    #region Protected

    /// <summary>
    /// Routes the event into the parent's queue and returns what the parent returns, so the proxy
    /// handler later calls back into this context.
    /// </summary>
    protected T QueueEvent<T>(T e)
    {
        e = Parent.QueueEvent(e);

        return e;
    }
    #endregion
    #endregion
    #endregion
}
