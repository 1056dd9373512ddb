/*
 * Implements a network adapter base class that does its work by queuing events to handlers
 * registered in the constructor. Public calls such as Start, Stop, Bind, Dispatch and
 * GetAdapterBindings wrap their request in an event, and waitable events are completed by their
 * handler. The adapter moves from Initial to Ready on the first Start or Bind, then to Stopping,
 * and then back to Initial or on to Final. A one-shot timer queues a TickEvent while the adapter
 * is Ready. Each dispatched message becomes a MessageContext tracked in _contexts, and ContextRun
 * acts on each MPAction the context returns. Asynchronous steps queue the context again so that it
 * resumes on the event queue.
 */
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Infrastructure;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Diagnostics;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Processing;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Elements;
using BRIVOTEC.Network.Routing;
using BRIVOTEC.Network.Services;
using BRIVOTEC.Security;
using Common;
using Common.Stateful;
using Common.Statistics;
using Common.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;


namespace BRIVOTEC.Network.Logical
{
public abstract partial class NetworkAdapter:
    StatefulObject,
    INetworkAdapter,
    IDisposable,
    IServiceProvider,
    INetworkAdapterAsync,
    INetworkAdapterDiagnostics,
    INetworkManagementNode,
    INetworkAdapterAccessControl
{
public CubeNetACL                     ACL { get; }
/// <summary>
/// Returns an array copy taken under the _contexts lock, so callers can enumerate it while contexts
/// are added or closed on other threads.
/// </summary>
public  IEnumerable<IMessageContext>  ActiveContexts => GetActiveContexts();
/// <summary>
/// The manager is created on first access through ValidateAuthenticationManager, and OnEnterFinal
/// disposes it only if it was created.
/// </summary>
protected virtual IAuthenticationManager  AuthMgr => _authmgr.Value;
/// <summary>
/// Null in this class, so ContextToRoute finds no connector and fails every routed context.
/// GetService also returns null for IConnectionManager unless a derived adapter overrides this.
/// </summary>
protected virtual IConnectionManager?           CM => null;
public IEnumerable<ILogicalDestination>          Entries => NRT.Entries;
public int                                         ID { get; }
/// <summary>
/// The table is built on first use from the LocalAddress current at that moment, so a derived
/// adapter must have LocalAddress set before anything touches routing.
/// </summary>
internal NetworkRoutingTable                      NRT => _addressmap.Value;
public virtual IEnumerable<string> PhysicalEndpoints => Array.Empty<string>();
public abstract IEnumerable<IConnector>  Connections { get; }
protected abstract bool                  IsConnectionPending { get; }
public abstract NetworkAddress           LocalAddress { get; set; }
public abstract string                   NetworkName { get; set; }
/// <summary>
/// The getter falls back to NetworkAddressManager.Security until a provider is assigned. The setter
/// queues a SecurityEvent and blocks until ProcessSecurity has handled it, and that handler accepts
/// a provider only in the Initial state.
/// </summary>
public ISecurityProvider                     Security { get => _explicitsecurity ?? NetworkAddressManager.Security; set => QueueEvent(new SecurityEvent(value)).WaitAndValidate(); }
protected object                             SyncRoot => _syncroot;
/// <summary>
/// Never null because it falls back to the ID text, while INetworkManagementNode.Label returns only
/// the explicitly assigned value, which may be null.
/// </summary>
public string                                     Tag { get => _tagassigned ?? ID.ToString(); set => _tagassigned = value; }                                             
/// <summary>
/// Each accessor locks _syncroot so that subscriptions from different threads cannot lose each
/// other's delegate combine.
/// </summary>
public event EventHandler                ConnectionChange { add { lock (_syncroot) { _connectionchange += value; } } remove { lock (_syncroot) { _connectionchange -= value; } } }
public event EventHandler                   RoutingChange { add { lock (_syncroot) {    _routingchange += value; } } remove { lock (_syncroot) {    _routingchange -= value; } } }
public event EventHandler                            Tick { add { lock (_syncroot) {             _tick += value; } } remove { lock (_syncroot) {             _tick -= value; } } }
public bool                                ShowConnectorFrames { get; set; }
private readonly object _syncroot = new object();
/// <summary>
/// The handlers registered here decide what every queued event does. The timer is created with no
/// due time, so no tick fires until entering Ready calls ScheduleTick(true).
/// </summary>
public NetworkAdapter()
{
    ID = ObjectNumberFactory.GetNextID();
    ACL = new CubeNetACL();

    _stopwaiters = new();
    _readywaiters = new();

    // Lazy<T> with only a factory uses its default thread-safe mode, so each factory runs at most
    // once even when several threads touch NRT or AuthMgr.
    _addressmap = new (ValidateNetworkRoutingTable);
    _authmgr = new (ValidateAuthenticationManager);
    _routewaiters = new();
    _contexts = new();

    AddHandler<BindEvent>(ProcessBind);
    AddHandler<StartEvent>(ProcessStart);
    AddHandler<SecurityEvent>(ProcessSecurity);
    AddHandler<DispatchEvent>(ProcessDispatch);
    AddHandler<AdapterBindingQueryEvent>(ProcessAdapterBindingQuery);
    // MessageContext is itself an event type, so queuing a context again resumes it in ContextRun
    // through ProcessContext.
    AddHandler<MessageContext>(ProcessContext);
    AddHandler<RoutingEvent>(ProcessRouting);
    AddHandler<DiscardEvent>(ProcessDiscard);
    AddHandler<ReportEvent>(ProcessReport);
    AddHandler<TickEvent>(ProcessTick);
    AddHandler<StopEvent>(ProcessStop);
    AddHandler<StoppedEvent>(ProcessStopped);
    // The callback runs on a thread-pool thread and only queues a TickEvent. The tick work itself
    // runs later in ProcessTick.
    _periodictimer = new Timer(e => QueueEvent(new TickEvent()));
}
protected override bool          ShowEvents => ClassTrace.IsTraceEnabled(typeof(NetworkAdapterEventsTraceFlag));
protected override bool           ShowState => ClassTrace.IsTraceEnabled(typeof(NetworkAdapterStateTraceFlag));
protected bool                  ShowVerbose => ClassTrace.IsTraceEnabled(typeof(NetworkAdapterVerboseTraceFlag));
/// <summary>
/// Warnings are shown when either the warnings flag or the verbose flag is enabled.
/// </summary>
protected bool                 ShowWarnings => ShowVerbose||ClassTrace.IsTraceEnabled(typeof(NetworkAdapterWarningsTraceFlag));
protected bool                       ShowIO => ClassTrace.IsTraceEnabled(typeof(NetworkAdapterIOTraceFlag));
protected bool               ShowConnection => ClassTrace.IsTraceEnabled(typeof(NetworkAdapterConnectionTraceFlag));
protected bool                     ShowBind => ClassTrace.IsTraceEnabled(typeof(NetworkAdapterBindTraceFlag));
protected bool                ShowDiscarded => ClassTrace.IsTraceEnabled(typeof(NetworkAdapterDiscardedTraceFlag));
protected bool                  ShowCleanup => ShowVerbose;
protected bool                  ShowContext => ClassTrace.IsTraceEnabled(typeof(NetworkAdapterContextTraceFlag));

/// <summary>
/// Because Tag is never null, the parentheses are always added, for example "MyAdapter(17)" when no
/// tag was assigned and the ID is 17.
/// </summary>
public override string ToString() => GetType().Name + (Tag != null ? ("(" + Tag + ")") : null);
protected void Warning(string message, params object[] data) => base.Warning(true, message, data);
/// <summary>
/// Tick events arrive once per poll interval, so they are kept out of the event trace.
/// </summary>
protected override bool ShouldShowEvent(object e) { return !(e is TickEvent); }
/// <summary>
/// Only records the disposal and queues a stop. ProcessStopped reads _wasdisposed to go to Final
/// instead of Initial, and base.Dispose runs only when Final is entered.
/// </summary>
protected override void Dispose(bool disposing)
{
    _wasdisposed = true;
    QueueEvent(new StopEvent());
}
/// <summary>
/// Answers only the four service types listed. Any other type returns null, and so does
/// IConnectionManager while CM is not overridden.
/// </summary>
public virtual object GetService(Type stype)
{
    if (stype == typeof(INetworkAdapter)) return this;
    if (stype == typeof(IConnectionManager)) return CM;
    if (stype == typeof(ISecurityProvider)) return Security;
    if (stype == typeof(IAuthenticationManager)) return AuthMgr;
    return null;
}
string INetworkManagementNode.Label => _tagassigned;
public void Start() => QueueEvent(new StartEvent()).Wait();
public void Stop() => QueueEvent(new StopEvent()).Wait();
/// <summary>
/// When the caller is already on the processing path, it calls BindHandler directly instead of
/// queuing an event that could only run after the current one finishes. That direct path skips
/// InitializeIf and the Ready check done in ProcessBind.
/// </summary>
public void Bind(object argument, BindAction action = BindAction.Bind)
{
    BindEvent e = new (argument, action);
    if (IsProcessing) BindHandler(e);
    else QueueEvent(e).WaitAndValidate();
}
/// <summary>
/// Returns the queued event's task without waiting. ProcessBind completes it, unless BindHandler
/// returns true and completes it later itself.
/// </summary>
public Task BindAsync(object argument, BindAction action = BindAction.Bind)
{
    BindEvent e = new (argument, action);
    return QueueEvent(e).Task;
}
/// <summary>
/// The context is created and registered in _contexts on the caller's thread, and then queued. The
/// method returns before any routing or delivery has happened.
/// </summary>
public void Dispatch(Message message, object source = null)
{
    MessageContext context = ContextCreate(message, source);
    QueueEvent(context);
}
public IEnumerable<AdapterData> GetAdapterBindings(BindScope scope)
{
    AdapterBindingQueryEvent e = new (scope);
    // Follows the same direct-or-queued split as Bind. The result is the list built in
    // ProcessAdapterBindingQuery.
    if (IsProcessing) ProcessAdapterBindingQuery(e);
    else e = QueueEvent(e).WaitAndValidate();
    return e.Result;
}
public bool IsRouteAvailable(NetworkAddress address)
{
    // Passing false looks up without creating, so an address with no entry reports no available
    // route.
    LogicalEntry? entry = NRT.GetEntry(address, false);
    return entry?.IsAvailable ?? false;
}
public bool IsLocalAddress(NetworkAddress lna)
{
    bool result = false;
    LogicalEntry? entry = NRT.GetEntry(lna, false);
    // An address counts as local only if it has an entry whose metric is zero. An unknown address
    // is not local.
    if (entry != null) result = (entry.Metric == 0);
    return result;
}
/// <summary>
/// Carries out the side effects of each state change. Entering Stopping queues StoppedEvent at once
/// unless a derived OnEnterStopping returns false, and in that case other code must queue it later.
/// </summary>
protected override void OnEnterState(StateBase snew)
{
    base.OnEnterState(snew);
    if (snew is Ready)
    {
        ComponentRegistry.Instance.Register(this);
        OnEnterReady();
        _readywaiters.Complete(null);
        // Starts the one-shot timer. ProcessTick rearms it after every tick while the adapter
        // stays Ready.
        ScheduleTick(true);
    }
    else
    if (snew is Stopping)
    {
        if (OnEnterStopping())
        {
            QueueEvent(new StoppedEvent());
        }
        else
        {
            // Asynchronous routine initiated in other class, not from OnEnterStopping() will
            // later trigger StoppedEvent to offer ability initiate closing or disposal.
        }
    }
    else if (snew is Initial)
    {
        // Returning to Initial after Stopping completes the Stop requests held in _stopwaiters by
        // ProcessStop.
        _stopwaiters.Complete(null);
    }
    else if (snew is Final)
    {
        OnEnterFinal();
        // The base disposal runs here rather than in Dispose, so teardown happens only after the
        // stop sequence has reached Final.
        base.Dispose(true);
    }
}
/// <summary>
/// Moves to Ready only from Initial. In Stopping or Final it does nothing, and the callers then
/// fail their state check.
/// </summary>
void InitializeIf()
{
    if (State is Initial)
    {
        SetState(new Ready());
    }
}
protected virtual void OnEnterReady() { }
protected virtual bool OnEnterStopping() => true;
/// <summary>
/// The timer is disabled when leaving Ready. A tick that is already queued does not rearm it,
/// because ProcessTick reschedules only in Ready.
/// </summary>
protected override void OnExitState(StateBase sold)
{
    base.OnExitState(sold);
    if (sold is Ready)
    {
        ScheduleTick(false);
    }
}
/// <summary>
/// Anyone still waiting for Ready receives ObjectDisposedException, while stop waiters complete
/// normally.
/// </summary>
protected virtual void OnEnterFinal()
{
    _periodictimer.Dispose();
    ComponentRegistry.Instance.UnRegister(this);
    ObjectDisposedException odx = new (GetType().Name);
    _readywaiters.Complete(odx);
    _stopwaiters.Complete(null);
    if (_authmgr.IsValueCreated) _authmgr.Value.Dispose();
}
#region Event processing

/// <summary>
/// Starting while Ready simply completes. Starting during Stopping finds the state unchanged and
/// completes the event with an InvalidOperationException.
/// </summary>
private void ProcessStart(StartEvent e)
{
    bool waiting = false;
    Exception x = null;
    try
    {
        InitializeIf();
        if (State is not Ready) throw new InvalidOperationException("E4852-14: cannot start in state [" + State + "].");
    }
    catch (Exception exception)
    {
        x = exception;
    }
    if (!waiting) e.Complete(x);
}
private void ProcessBind(BindEvent e)
{
    bool waiting = false;
    Exception x = null;
    try
    {
        InitializeIf();
        // BindHandler returns true when it will complete the event itself later. The base
        // implementation always returns false, so the event is completed below.
        if (State is Ready) waiting = BindHandler(e);
        else throw new InvalidOperationException("E4033-10: network adapter is not ready.");
    }
    catch (Exception exception)
    {
        x = exception;
    }
    // The bind log is written at Warning severity when the bind failed, and at Information
    // otherwise.
    if (ShowBind)
    Log.Create(x == null ? LogSeverity.Information : LogSeverity.Warning)
    .WithHeader("[{0,-30}] M4032-08: bind ({1,-10}: {2})", this, e.Action, e.Argument)
    .Submit();
    if (!waiting) e.Complete(x);
}
/// <summary>
/// A null provider or a repeat of the current provider is ignored without error. Any assignment
/// outside Initial fails the event.
/// </summary>
private void ProcessSecurity(SecurityEvent e)
{
    Exception x = null;
    try
    {
        if (State is Initial)
        {
            if (e.Provider != null && _explicitsecurity != e.Provider)
            {
                _explicitsecurity = e.Provider;
                Trace(ShowVerbose, "M4074-03: using custom security [" + _explicitsecurity + "].");
            }
        }
        else
        {
            throw new InvalidOperationException("E4049-07: security cannot be assigned in state [" + State + "].");
        }

    }
    catch (Exception exception)
    {
        x = exception;
    }
    e.Complete(x);
}
/// <summary>
/// Discarding comes first, because it may dispatch a status reply built from the context. Closing
/// then removes the context from _contexts and disposes it.
/// </summary>
private void ProcessDiscard(DiscardEvent e) { ContextDiscard(e.Context); ContextClose(e.Context); }
/// <summary>
/// Creates a context and runs it inside this handler, instead of queuing it as Dispatch does.
/// </summary>
private void ProcessDispatch(DispatchEvent e) => ProcessContext(ContextCreate(e.Message, e.Source));
/// <summary>
/// Every queued MessageContext resumes here. If ContextRun throws, the context is marked failed and
/// queued again, so its failure is acted on in a later run.
/// </summary>
private void ProcessContext(MessageContext context)
{
    try
    {
        ContextRun(context);
    }
    catch (Exception x)
    {
        Warning(ShowWarnings, "W4028-08: CUBE.NET message context [" + context + "] processing error [" + x.GetType().Name + "]:", x);
        // Successful is passed as the service status. ContextDiscard turns that into RequestFailed
        // when the failure happened in the Execute state.
        context.SetFailed(x, ServiceStatusCode.Successful);
        QueueEvent(context);
    }
}
/// <summary>
/// Only a LogicalEntry subject is accepted, and it is turned into a RoutingEvent. Because
/// ReportEvent is not waitable, a rejected subject is only logged.
/// </summary>
private void ProcessReport(ReportEvent e)
{
    try
    {
        LogicalEntry? entry = e.Subject as LogicalEntry;
        if (entry != null)
        {
            QueueEvent(new RoutingEvent(e.Subject));
        }
        else
        {
            throw new NotSupportedException("E3987-06: report argument [" + e.Subject + "] was not accepted.");
        }
    }
    catch (Exception x)
    {
        Warning("W3987-07: report processing error:", x);
    }
}
/// <summary>
/// Only an entry that has become available wakes route waiters. RoutingChange is raised for every
/// routing event, including one whose sender is not an entry.
/// </summary>
private void ProcessRouting(RoutingEvent e)
{
    try
    {
        if (e.Sender is LogicalEntry entry)
        {
            if (entry.IsAvailable) ContextRouteWaitersSatisfy(entry);
        }
        _routingchange?.Invoke(this, null);
    }
    catch (Exception x)
    {
        Warning("W3987-09: routing change handler error:\n" + x.ToSummaryString(), x);
    }
}
private void ProcessAdapterBindingQuery(AdapterBindingQueryEvent e)
{
    Exception x = null;
    try
    {
        // AdapterBindingQuery is an iterator, so the unsupported-scope exception surfaces only on
        // enumeration. ToList forces it here, inside the try, so it reaches e.Complete.
        e.Result = AdapterBindingQuery(e.Scope).ToList();
    }
    catch (Exception exception)
    {
        x = exception;
    }
    e.Complete(x);
}
/// <summary>
/// _tickerror makes only the first failure in a run of failing ticks log a warning. For example,
/// three failing ticks in a row log once, and a successful tick resets the run.
/// </summary>
private void ProcessTick(TickEvent e)
{
    try
    {
        OnTick();
        _tickerror = null;
    }
    catch (Exception x)
    {
        base.Warning(_tickerror == null, "W4072-05: adapter tick error [" + x.GetType().Name + "]:", x);
        _tickerror = x;
    }
    finally
    {
        // The timer has no period, so it must be rearmed after every tick. The finally block does
        // that even when OnTick throws.
        if (State is Ready) ScheduleTick(true);
    }
}
/// <summary>
/// Stop from Initial goes straight to Final, which disposes the adapter even when it was never
/// started. From Ready or Stopping the event is held in _stopwaiters until Initial or Final is
/// reached, and other states are reported as unhandled.
/// </summary>
private void ProcessStop(StopEvent e)
{
    bool waiting = false;
    try
    {
        if (State is Initial)
        {
            SetState(new Final());
        }
        else if (State is Ready)
        {
            waiting = _stopwaiters.Enqueue(e);
            SetState(new Stopping());
        }
        else if (State is Stopping)
        {
            // Structured to handle StopEvent on state exit from ready - the request was substituted with
            // dispose SetFinish() call or such that queued the StopEvent that is now processed.
            waiting = _stopwaiters.Enqueue(e);
        }
        else
        {
            ReportUnhandledEvent(e);
        }
    }
    catch (Exception x)
    {
        Warning("W4072-06: stop exception in state [" + State + "], ignored:", x);
    }
    if (!waiting) e.Complete(null);
}
/// <summary>
/// After a Dispose the adapter ends in Final. Otherwise it returns to Initial and can be started or
/// bound again.
/// </summary>
private void ProcessStopped(StoppedEvent e)
{
    if (State is Stopping)
    {
        if (_wasdisposed) SetState(new Final());
        else              SetState(new Initial());
    }
    else
    {
        ReportUnhandledEvent(e);
    }
}

#endregion // Event processing
#region Helpers

private NetworkAddress ValidateAddress(NetworkAddress address)
{
    return NetworkAddressManager.ValidateAddress(address);
}
/// <summary>
/// The table's Reported notifications are turned into queued RoutingEvents, so reactions to routing
/// changes run on the event queue.
/// </summary>
private NetworkRoutingTable ValidateNetworkRoutingTable()
{
    NetworkRoutingTable routingtable = new (LocalAddress);
    routingtable.Reported += new EventHandler(OnRoutingChanged);
    return routingtable;
}
private IAuthenticationManager ValidateAuthenticationManager() => new Services.AuthenticationManager(this);
/// <summary>
/// Accepts only an INetworkNode. Bind creates the address entry if needed and throws
/// BindingExistsException when the entry rejects the route. Unbinding a node whose address has no
/// entry does nothing, and a false result means ProcessBind completes the event.
/// </summary>
protected virtual bool BindHandler(BindEvent e)
{
    object argument = e.Argument;
    BindAction action = e.Action;
    DebugVerifier.Assert(this.IsProcessing);

    // Set up routing for this adapter along with its service capabilities:
    if (argument is INetworkNode node)
    {
        switch (action)
        {
        case BindAction.Bind:
        {
            LogicalEntry entry = NRT.GetEntry(node.Address, true);
            if (entry.AddRoute(new LocalNodeRoute(this, node)))
            {
                Trace(ShowVerbose, "M3968-01: node " + node.Address + " added [" + node + "].");
            }
            else
            {
                throw new BindingExistsException("E4028-02: binding request for [" + node + "] was not accepted.");
            }
            break;
        }
        case BindAction.Unbind:
        {
            LogicalEntry entry = NRT.GetEntry(node.Address, false);
            if (entry != null)
            {
                if (entry.RemoveRoute(new LocalNodeRoute(this, node)))
                {
                    Trace(ShowVerbose, "M3977-04: node [" + node + "] removed.");
                }
            }
            break;
        }
        default: throw new NotSupportedException(
            "E3965-02: bind action [" + action + "] was not supported on [" + node + "].");
        }
    }
    else
    {
        throw new NotSupportedException("E3965-03: bind action [" + action + "] argument [" + argument + "] was not accepted.");
    }
    return false;
}
private void OnRoutingChanged(object sender, EventArgs e)
{
    QueueEvent(new RoutingEvent(sender));
}
/// <summary>
/// Locks _contexts because Dispatch calls this from any thread, including the thread-pool work in
/// ContextToNodeWork.
/// </summary>
private MessageContext ContextCreate(Message message, object source)
{
    MessageContext context = new (this, message, source);
    lock (_contexts)
    {
        Trace(ShowContext, "M4032-09: aaaaa " + context);
        _contexts.Add(context);
    }
    return context;
}
/// <summary>
/// Keeps running the context while the chosen action says to go on. Continue, Register and
/// MessageToRoute loop again at once. Waiting, node, connector, discard and close actions end the
/// loop, and later work resumes it by queuing the context.
/// </summary>
private void ContextRun(MessageContext context)
{
    bool proceed;
    bool showdebug = false;
    do
    {
        proceed = false;
        Trace(ShowContext || showdebug, "M4032-09: ^^^^^ " + context + " ...");
        // The diagnostic report and IO trace happen only in the Convey state. The trace marks Q
        // when RequestTimestamp is unset and R otherwise, marks A when authentication data is
        // present, and prints the last four digits of the timestamp ticks.
        if (context.State == MPState.Convey)
        {
            Message      message = context.Message;
            ILogicalRoute route  = context.Route;
            NetworkDiagnosticMonitor.Report(this, message);
            Trace(
                ShowIO || showdebug, LogSeverity.Information,
                "M4028-13: <---- (" + message.Sender.ToPrintableString().PadRight(12) +
                " => " + message.Recipient.ToPrintableString().PadRight(12) + ") " +
                (message.RequestTimestamp == default ? "Q" : "R") + 
                (message.AuthenticationData != null ? "A" : " ") + " " +
                message.Hop + " " + (message.Timestamp.Ticks % 10000).ToString("D4") + " " +
                message.ToString().PadRight(48) + " [" + route + "] ...");
        }
        MPAction action = context.Run();
        Trace(ShowContext || showdebug, "M4044-03: ===== " + context.ToString().PadRight(70) + " ====> " + action + " ...");
        switch (action)
        {
        case MPAction.Continue:       proceed = true;  break;
        case MPAction.Register:       proceed = ContextRegister(context); break;
        case MPAction.RecipientWait:  ContextRouteWait(context);  break;
        case MPAction.RouteWait:      ContextRouteWait(context);  break;
        case MPAction.Authenticate:   ContextAuthentication(context); break;
        case MPAction.MessageWait:    ContextMessageWait(context); break;
        case MPAction.MessageToRoute: proceed = ContextToRoute(context);  break;
        case MPAction.MessageToNode:  proceed = ContextToNode(context);  break;
        case MPAction.SendToConnector:  ContextToConnector(context);  break;
        // The discard runs as its own event after this run has ended, not inline.
        case MPAction.Discard: QueueEvent(new DiscardEvent(context)); break; 
        case MPAction.Close: ContextClose(context);  break;
        // An action this switch does not know is treated as a failure, and the context is
        // discarded.
        default: context.SetFailed(new NotSupportedException("E4044-04: context action [" + action + "] was not accepted."), ServiceStatusCode.Successful);
            QueueEvent(new DiscardEvent(context));  break;
        }
    } while (proceed);
}
/// <summary>
/// Runs as async void, so an exception from AuthenticationWait is recorded on the context rather
/// than thrown. In either case the context is queued again to resume.
/// </summary>
async void ContextAuthentication(MessageContext context)
{
    try
    {
        await context.AuthenticationWait();
    }
    catch(Exception x)
    {
        context.SetFailed(x, ServiceStatusCode.Successful);
    }
    QueueEvent(context);
}
/// <summary>
/// Assigns a timestamp if the message has none. A context whose origin is a NetworkAddress teaches
/// the table a route back through that origin at one more hop, for example hop 2 giving a route
/// value of 3. Otherwise the sender must already be known. Errors fail the context, and the method
/// always returns true so the next run sees the result.
/// </summary>
bool ContextRegister(MessageContext context)
{
    Message m = context.Message;
    try
    {
        m.Timestamp = (m.Timestamp == default) ? TimestampFactory.GetNextTimestamp() : m.Timestamp;
        NetworkAddress    address = ValidateAddress(m.Sender);
        LogicalEntry      sender;
        if (context.Origin is NetworkAddress origin)
        {
            sender = NRT.GetEntry(address, true);
            sender.AddRoute(new RemoteAdapterRoute(origin, m.Hop + 1));
        }
        else
        {
            sender = NRT.GetEntry(address, false);
            if (sender == null)
            {
                if (m is TransmissionStatusMessage)
                {
                    // A status message may arrive after its original sender is no longer
                    // a known destination; it is then attributed to the local address.
                    sender = NRT.GetEntry(LocalAddress, true);
                    
                }
                else throw new NetworkAddressUnknownException("E4006-02: message sender " + address + " route unavailable.");
            }
        }
        context.AssignSender(sender);
        ContextRecipient(context);
    }
    catch(Exception x)
    {
        context.SetFailed(x, ServiceStatusCode.Successful);
    }
    return true; // Proceed with next state
}
/// <summary>
/// There are three outcomes: a known recipient is assigned, a pending connection leaves the
/// recipient pending, or no route throws. A throw is caught in ContextRegister.
/// </summary>
void ContextRecipient(MessageContext context)
{
    NetworkAddress    address  = ValidateAddress(context.Message.Recipient);
    LogicalEntry recipient = NRT.GetEntry(address, false);
    
    // If destination is neither local nor remote registered, then remote route waiting condition is assumed
    // to be established for the sender adapter configured to process the message. Otherwise, as well,
    // when scope of routing has changed and this context can be reconsidered, another state action that
    // lead to the ContextRecipient() retry will be initiate. Regardless, Destination Hold is asserted as a
    // condition for route wait that may be resolved later.
    if (recipient != null)
    {
        context.AssignRecipient(recipient);
    }
    else
    if (IsConnectionPending)
    {
        context.SetRecipientPending();
    }
    else
    {
        throw new RouteUnavailableException("E4046-08: CUBE destination " + address.ToPrintableString() + " route unavailable.");
    }
}
/// <summary>
/// _routewaiters is a HashSet, so parking the same context twice keeps one copy. It is used without
/// a lock from handlers on the event queue.
/// </summary>
void ContextRouteWait(MessageContext context)
{
    _routewaiters.Add(context);
}
/// <summary>
/// Iterates over a copy so that satisfied contexts can be removed during the loop. A RecipientWait
/// context receives the entry, a Routing context is just requeued, and contexts in any other state
/// stay parked.
/// </summary>
void ContextRouteWaitersSatisfy(LogicalEntry entry)
{
    NetworkAddress address = entry.DestinationAddress;
    foreach (MessageContext mc in _routewaiters.Where(c => c.RecipientAddress == address).ToList())
    {
        bool satisfied = false;
        switch (mc.State)
        {
        // Delivery waiting has completed:
        case MPState.RecipientWait:
            mc.AssignRecipient(entry);
            satisfied = true;
            break;
        case MPState.Routing:
            satisfied = true;
            break;
        }
        if (satisfied)
        {
            _routewaiters.Remove(mc);
            QueueEvent(mc);
        }
    }
}
/// <summary>
/// For a RelayMessage, the context resumes once the body has finished writing. For any other
/// message type, nothing here queues the context again.
/// </summary>
void ContextMessageWait(MessageContext context)
{
    if (context.Message is RelayMessage message)
    {
        message.Body.EnableSpooling();
        message.Body.OnWritingCompleted += (sender, args) =>
        {
            context.SetMessageReady();
            QueueEvent(context);
        };
    }
}
/// <summary>
/// Returns false so that ContextRun stops. The node call runs on the thread pool, off the event
/// queue.
/// </summary>
bool ContextToNode(MessageContext context)
{
    ThreadPool.QueueUserWorkItem(ContextToNodeWork, context);
    return false;
}
/// <summary>
/// Prefers the node's async interface. Each message the node returns is dispatched as a new
/// context, and the original context is then marked completed or failed and queued to resume.
/// </summary>
async void ContextToNodeWork(object argument)
{
    DebugVerifier.Assert(!IsProcessing);

    MessageContext  context = (MessageContext)argument;
    Message         incoming = context.Message;
    INetworkNode?   node = context.Node;
    //
    // Since these routing transaction steps are reentrant for all local adapters,
    // code from node interface wrap need to live -here- rather than in layers above
    // or in adapters being reentrant to all nodes (both NVTs and APIs).
    try
    {
        if (node is INetworkNodeAsync asyncnode)
        {
            // Outside of the API consumer's node interface implementation, response messages
            // normally result in transmission by the (this) adapter that created the message
            // instance in the first place. API consumer may also have created instance o the
            // message (such as EMA), but this is not likely the typical case... Other local
            // message sources are to be also considered...
            foreach (Message outgoing in await asyncnode.TransactAsync(incoming))
            {
                // This is CUBE.Gateway.GatewayNode.MonitorAsync() for instance, async!
                Dispatch(outgoing);
            }
        }
        else
        {
            foreach (Message outgoing in node!.Transact(incoming))
            {
                // This is CUBE.Gateway.MediaInterface.HandleInbound() for instance, sync
                Dispatch(outgoing);
            }
        }
        context.SetCompleted();
    }
    catch (Exception x)
    {
        x = x.PruneToSignificant();
        Warning(ShowWarnings, "W4744-22: CUBE network ADAPTER node [" + node + "] context failed [" + x.GetType().Name + "]:", x);
        context.SetFailed(x, ServiceStatusCode.Successful);
    }
    QueueEvent(context);
}
bool ContextToRoute(MessageContext context)
{
    // The connector is chosen by the route's adapter address. When none is found, the context
    // fails with ConnectorUnavailableException. Returning true lets the next run act on either
    // result.
    IConnector? connector = CM?.Select(context.Route.AdapterAddress);
    if (connector != null)
    {
        context.AssignConnector(connector);
    }
    else
    {
        context.SetFailed(new ConnectorUnavailableException("R4033-02: connector for " + context.Route.AdapterAddress + " unavailable."), ServiceStatusCode.Successful);
    }
    return true;
}
/// <summary>
/// Runs as async void. The send's outcome is recorded on the context, which is then queued again so
/// that ContextRun resumes it.
/// </summary>
async void ContextToConnector(MessageContext context)
{
    try
    {
        await context.Connector.Dispatch(context.Message);
        context.SetCompleted();
    }
    catch (Exception x)
    {
        context.SetFailed(x, ServiceStatusCode.Successful);
    }
    QueueEvent(context);
}
/// <summary>
/// A reply is built only when the failed message is not itself a status response and the sender
/// entry is available, so status messages never cause further status messages. Execute failures get
/// a ServiceStatusMessage, and other failures get a TransmissionStatusMessage.
/// </summary>
void ContextDiscard(MessageContext context)
{
    Message? reply = null;
    Message  m = context.Message;
    bool srsb = IsStatusResponse(m);
    bool sra  = context.Sender?.IsAvailable ?? false;
    if (!srsb & sra)
    {
        TransmissionStatusCode code;
        switch (context.FailedInState)
        {
        case MPState.Execute:
            ServiceStatusCode sc = context.ServiceStatus;
            // A Successful status left on a failed context becomes RequestFailed, so the reply
            // always reports a failure.
            sc = (sc == ServiceStatusCode.Successful) ? ServiceStatusCode.RequestFailed : sc;
            reply = new ServiceStatusMessage(){StatusCode = sc, ErrorMessage = context.Error?.Message};
            break;
        default:
            code = TranslateExceptionToTransmissionStatusCode(context.Error);
            Warning(ShowWarnings, "M5097-06: CUBE context [" + context + "] transmission failed (" + context.State + ", " + code + "):", context.Error);
            new PerformanceEvent("CUBE.Network.Transmission.Error", "CUBE.Network.Transmission.Error." + code).Dispose();
            reply = new TransmissionStatusMessage() {StatusCode = code, ReasonText = context.Error?.Message};
            break;
        }
    }
    if (reply != null)
    {
        // Swapping sender and recipient and copying the original timestamp into RequestTimestamp
        // makes ContextRun trace the reply as R rather than Q.
        reply.Sender = m.Recipient;
        reply.Recipient = m.Sender;
        reply.RequestTimestamp = m.Timestamp;
        Warning(ShowDiscarded, "W3988-05: CUBE context [" + context + "]"
            + (context.Error != null ? " error [" + context.Error.GetType().Name + "]" : "")
            + "\n discarding in state [" + context.FailedInState + "] with indication [" + reply + "]:", context.Error);
        Dispatch(reply);
    }
    else
    {
        Warning(ShowDiscarded, "W3988-65: CUBE context [" + context + "] discarded silently in state [" + context.FailedInState + "]"
            + (context.Error != null ? " error [" + context.Error.GetType().Name + "]" : "")
            + ":", context.Error);
    }
}
/// <summary>
/// Maps only the two exception kinds shown. Null or any other exception, including one derived from
/// neither, gives UnspecifiedFailure, because type patterns never match null.
/// </summary>
TransmissionStatusCode TranslateExceptionToTransmissionStatusCode(Exception? error)
{
    TransmissionStatusCode code;
    switch (error)
    {
    case RouteUnavailableException:
    {
        Warning("E5244-01: CUBE adapter route unavailable: " + error.Message, error, Log.GetStackTrace());
        code = TransmissionStatusCode.RouteUnavailable;
        break;
    }
    case NotSupportedException:
    {
        Warning("W5239-05: CUBE adapter unsupported:", error, Log.GetStackTrace());
        code = TransmissionStatusCode.RequestNotSupported;
        break;
    }
    default: code = TransmissionStatusCode.UnspecifiedFailure; break;
    }
    return code;
}
/// <summary>
/// Removal is guarded by the lock. The context is disposed even when it was not in the set.
/// </summary>
void ContextClose(MessageContext context)
{
    lock (_contexts)
    {
        if (_contexts.Remove(context))
        {
            Trace(ShowContext, "M4044-05: uuuuu " + context);
        }
    }
    context.Dispose();
}
bool IsStatusResponse(Message message) =>
    message.IsResponse && ((message is TransmissionStatusMessage) || (message is ServiceStatusMessage));
void SendTransmissionStatus(Message original, TransmissionStatusCode code, string? reasontext = null)
{
    // IMPORTANT: no timestamp yet available
    Message reply = NetworkMessageFactory.CreateTransmissionStatusMessage(this, original, code, reasontext);
    Dispatch(reply);
}
/// <summary>
/// An iterator that yields one AdapterData for LocalAddress. Local scope uses listener endpoints,
/// Default and Public use public endpoints, and both endpoint lists are empty in this class.
/// </summary>
protected virtual IEnumerable<AdapterData> AdapterBindingQuery(BindScope scope)
{
    OrderedSet<string> endpoints = new ();

    switch (scope)
    {
    case BindScope.Local:
        endpoints.AddRange(GetListenerEndpoints());
        break;
    case BindScope.Default:
    case BindScope.Public:
        endpoints.AddRange(GetPublicEndpoints());
        break;
    default:
        throw new NotSupportedException(
            "R4029-03: adapter binding scope " + scope + " was not supported.");
    }
    yield return new AdapterData()
    {
        AdapterAddress = LocalAddress, PhysicalEndpoints  = endpoints.ToList(), NetworkName = LocalAddress.NetworkName, IsLocal = true };
}
protected virtual IEnumerable<string> GetListenerEndpoints() { yield break; }
protected virtual IEnumerable<string> GetPublicEndpoints() { yield break; }
/// <summary>
/// Takes a snapshot under the lock and acts outside it. Only Routing contexts past their timeout
/// are failed, for example a context stamped at 10:00:00 with a 30-second timeout fails at the
/// first tick after 10:00:30. Ticks then run subscribers and expire routes.
/// </summary>
protected virtual void OnTick()
{
    // Context messages cleanup and expiry on CUBE network adapter:

    DateTime now = DateTime.UtcNow;
    List<MessageContext> timedout; 
    lock (_contexts)
    {
        timedout = _contexts.Where(c => c.Timestamp.AddSeconds(c.RouteWaitTimeout) < now).ToList();
    }
    foreach (MessageContext context in timedout)
    {
        switch (context.State)
        {
        case MPState.Routing:
            context.SetFailed(new RouteUnavailableException("E4046-04: timeout waiting for route (" + context.RouteWaitTimeout + ")."), ServiceStatusCode.Successful);
            QueueEvent(context);
            break;
        }
    }
    _tick?.Invoke(this, null);
    // Cleanup of nonstandard address extensions:
    NRT.ExpireRoutes();
}
void ScheduleTick(bool enable)
{
    // Arms a single callback after PollInterval milliseconds, because the period of -1 means no
    // repeat. A due time of -1 stops the timer.
    _periodictimer.Change(enable ? PollInterval : -1, -1);
}
/// <summary>
/// Exceptions from subscribers are logged and not passed to the caller.
/// </summary>
protected void TriggerConnectionChange()
{
    try
    {
        _connectionchange?.Invoke(this, null);
    }
    catch (Exception x)
    {
        Warning(true, "W5169-06: connect change event exception:", x);
    }
}
IEnumerable<IMessageContext> GetActiveContexts() 
{ 
    lock (_contexts) return _contexts.ToArray(); 
}
#endregion // Helpers
#region Types

protected sealed class Ready: StateBase { }
protected sealed class Stopping: StateBase { }
protected class StartEvent: WaitableEventTaskBase<int> { }
protected class BindEvent: WaitableEventTaskBase<int>
{
    public BindEvent(object argument, BindAction action) { Argument = argument; Action = action; }
    public BindAction                                      Action { get; }
    public object                                        Argument { get; }
}
protected abstract class MessageEvent: EventBase {  public MessageEvent(Message message) => Message = message; public Message Message { get; } }
protected class DispatchEvent: MessageEvent {  public DispatchEvent(Message message, object source): base(message) =>  Source = source; public object Source { get; } }
class DiscardEvent:            MessageEvent {  public DiscardEvent(MessageContext context) : base(context.Message) => Context = context; public Exception Error => Context.Error; public MessageContext Context { get; } }
class ReportEvent: EventBase { public ReportEvent(object subject) => Subject = subject; public object Subject { get; } public override string ToString() => base.ToString() + "(" + Subject + ")"; }
class RoutingEvent: EventBase { public RoutingEvent(object sender) => Sender = sender; public override string ToString() => base.ToString() + "(" + Sender + ")"; public object Sender; }
class SecurityEvent: WaitableEventBase { public SecurityEvent(ISecurityProvider provider) => Provider = provider; public ISecurityProvider Provider { get; } }
class AdapterBindingQueryEvent: WaitableEventBase
{
    public AdapterBindingQueryEvent(BindScope scope) => Scope = scope;
    public IEnumerable<AdapterData> Result;
    public BindScope                Scope { get; }
}
class TickEvent: EventBase { }
class StopEvent: WaitableEventTaskBase<int> { }
class StoppedEvent: EventBase { }
/// <summary>
/// Ticks come at most once per second, and the gap grows by the time each tick spends in its
/// handler before it rearms the timer.
/// </summary>
const int PollInterval = 1000;

readonly Lazy<NetworkRoutingTable>         _addressmap;
readonly Lazy<IAuthenticationManager> _authmgr;
/// <summary>
/// Every context from ContextCreate until ContextClose. It is locked because contexts are created
/// on callers' threads.
/// </summary>
readonly HashSet<MessageContext>      _contexts;
/// <summary>
/// Contexts parked by ContextRouteWait until ContextRouteWaitersSatisfy queues them again.
/// </summary>
readonly HashSet<MessageContext>      _routewaiters;
readonly WaitableEventQueue<WaitableEvent>  _readywaiters;
readonly WaitableEventQueue<WaitableEvent>  _stopwaiters;
ISecurityProvider  _explicitsecurity;
Timer              _periodictimer;
EventHandler?      _connectionchange;
EventHandler?      _routingchange;
Exception?         _tickerror;
string?            _tagassigned;
EventHandler?      _tick;
/// <summary>
/// Set by Dispose and read in ProcessStopped to decide between Final and Initial.
/// </summary>
bool               _wasdisposed;
#endregion // Types
}
}
