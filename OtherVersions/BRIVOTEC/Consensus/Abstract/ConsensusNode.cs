/*
 * Runs one node of a consensus group as a state machine that answers each incoming message with a
 * list of outgoing messages. The public Transact wraps each input in a TransactContext and
 * dispatches it by message type. Status, certificate and synchronize exchanges move the node
 * through loading, injection, recovery and readiness. Key messages are served only once the node
 * is Ready. State changes, database loading, node-set changes and replication are driven by events
 * queued with QueueEvent, while replication requests are queued and run one at a time. Subclasses
 * supply the address, database, key pair, security provider, call contexts and raw network
 * sending.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common;
using Common.Stateful;
using BRIVOTEC.Consensus.Contingent;
using BRIVOTEC.Consensus.Exceptions;
using BRIVOTEC.Consensus.Replication;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Data.Persistent;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Consensus.Messages.Abstract;
using BRIVOTEC.Consensus.Factory;
using BRIVOTEC.Consensus.Database.Abstract;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Security.Store;
using DRATAVEL.Data;
using DRATAVEL.Security;
using DRATAVEL.Network.Abstract;

namespace BRIVOTEC.Consensus.Abstract
{
  /// <summary>
  /// Base class for a node. Its certificate store, contingent monitor, self monitor and instance
  /// certificate are built lazily from members that the subclass must provide.
  /// </summary>
  public abstract class ConsensusNode
      : StatefulObject
      , IConsensusNode
      , INetworkNode
  {
    protected abstract class NodeState : StateBase
    {
        /// <summary>
        /// Set once when the state object is created; every transition here passes a new instance
        /// to SetState, so this is the time that state was entered.
        /// </summary>
        public DateTime TimeEntered { get; set; }

        public NodeState()
        {
            TimeEntered = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// CreateStatusMessage treats any Setup-derived state like Injection, announcing injection
    /// intent and sending the instance certificate.
    /// </summary>
    protected abstract class Setup : NodeState
    {
        protected Setup() { }
    }

    /// <summary>
    /// States used here: entering Loading starts the database load, a finished load moves to
    /// Injection, a completed certificate exchange moves a member to Recovery, and a
    /// ContingentSynchronizedEvent moves Recovery to Ready. Ready can move to Disabled through
    /// IsDisabled.
    /// </summary>
    protected class Inactive : NodeState { }
    protected class Loading : NodeState { }
    protected class Injection : NodeState { }
    protected class Recovery : NodeState { }
    protected class Ready : NodeState { }
    protected class Disabled : NodeState { }

    protected class LoadDatabaseStartEvent : EventBase { }
    protected class LoadDatabaseCompleteEvent : EventBase { }
    protected class ContingentSynchronizedEvent : EventBase { }
    protected class NodeSetChangedEvent : EventBase { }

    /// <summary>
    /// A replication request whose waitable task completes when ReplicationComplete calls Complete.
    /// Its Result is filled in by ReplicationCompleteEvent.
    /// </summary>
    protected class ReplicationEvent
      : WaitableEventTaskBase<ConsensusReplicationResult>
    {
      public NetworkAddress[] AddressList { get; }
      public DateTime LastModifiedMaster { get; }
      public MasterList ML { get; }
      public HashSet<IReplicationObserver> Observers { get; }
      public bool Push { get; }

      public ReplicationEvent(
          IDistributedState ds,
          bool push
        )
      {
        this.Push = push;

        // A distributed state without a master list cannot be replicated, so construction fails
        // with ArgumentNullException.
        this.ML = ds.MasterList
          ?? throw new ArgumentNullException();

        this.LastModifiedMaster = ds.LastModifiedMaster;
        this.Observers = new HashSet<IReplicationObserver>();
        // Push targets every master-list member after the first, and pull targets only the first.
        // With members [A, B, C], push gives [B, C] and pull gives [A].
        this.AddressList = this.ML.Members.Skip(this.Push ? 1 : 0)
          .Take(this.Push ? int.MaxValue : 1)
          .ToArray();
      }

      public ReplicationEvent WithObserver(
          IReplicationObserver observer
        )
      {
        // Observers sit in a HashSet, so adding an observer that is already present changes
        // nothing and it is not started twice.
        this.Observers.Add(observer);
        return this;
      }

      public ReplicationEvent WithObservers(
          IEnumerable<IReplicationObserver> observers
        )
      {
        foreach (IReplicationObserver observer in observers)
          this.Observers.Add(observer);
        return this;
      }
    }

    protected class ReplicationCompleteEvent : EventBase
    {
      public ReplicationEvent Trigger { get; }
      public Exception Error { get; }

      /// <summary>
      /// Writing the result into the trigger here means it is in place before ReplicationComplete
      /// traces e.Result. On failure the result passed in is null.
      /// </summary>
      public ReplicationCompleteEvent(
          ReplicationEvent trigger,
          ConsensusReplicationResult result,
          Exception error
        )
      {
        this.Trigger = trigger;
        this.Trigger.Result = result;
        this.Error = error;
      }
    }

    protected class ErrorEvent : EventBase
    {
      public Exception Error { get; }

      public ErrorEvent(
          Exception error
        )
      {
        this.Error = error;
      }
    }

    /// <summary>
    /// Collects the replies produced while one input message is handled. Dispose does nothing, so
    /// the using block in Transact only scopes the object.
    /// </summary>
    protected sealed class TransactContext
      : IDisposable
    {
      private readonly List<Message> _output;

      public Message Input { get; }

      /// <summary>
      /// Exposes the live list, not a copy, so anything sent before Output is enumerated is
      /// included.
      /// </summary>
      public IEnumerable<Message> Output => _output;

      public IContingentNodeMonitor Node { get; }

      public IContingentAccessTicket Ticket { get; }

      public TransactContext(
          Message input,
          IContingentNodeMonitor node,
          IContingentAccessTicket ticket
        )
      {
        this.Input = input;
        this.Ticket = ticket;
        // Input and Ticket may be null, but a null node monitor is rejected. Handlers read
        // context.Node without checking it.
        this.Node = node ?? throw new ArgumentNullException("node");
        _output = new List<Message>();
      }

      public void Dispose()
      {
      }

      public void Send(Message message)
      {
        _output.Add(message);
      }

      public void Send(IEnumerable<Message> messages)
      {
        _output.AddRange(messages);
      }
    }  //  TransactContext class

    #region CUBENODE APP-RESP

    /// <summary>
    /// Checks the concrete message type in a fixed order; the first match wins. A FailureMessage is
    /// turned into a Report, dispatched through DSM, and whatever that returns is sent. Any other
    /// non-null message is only traced, so it produces no reply.
    /// </summary>
    protected virtual void Transact(
        TransactContext context
      )
    {
      Message input = context.Input;

      // NOTE: This methods performs the Node logic for
      // the given input message and accumulates response
      // messages to be returned by Transact.

      if ((object)input is KeyMessage)
        ReceiveKeyMessage(context, (KeyMessage)input);
      else if ((object)input is StatusMessage)
        Receive_STATUS(context, (StatusMessage)input);
      else if ((object)input is CertificateMessage)
        Receive_CERTIFICATE(context, (CertificateMessage)input);
      else if ((object)input is SynchronizeMessage)
        Receive_SYNCHRONIZE(context, (SynchronizeMessage)input);
      else if ((object)input is FailureMessage)
        context.Send(DSM.Dispatch(new Report((FailureMessage)input)));
      else if (input is not null)
        Trace("W3945-03: message [" + input + "] was not accepted.");
    }  //  Transact();


    /// <summary>
    /// The lazy fields defer reading abstract members such as Address, ContingentName and Security
    /// until after the subclass constructor has run.
    /// </summary>
    public ConsensusNode()
    {
      _sequence = ObjectNumberFactory.GetNextID();
      _instancecert = new Lazy<Certificate>(ValidateInstanceCertificate);
      _certificatestore = new Lazy<ICertificateStore>(ValidateCertificateStore);
      _monitor = new Lazy<ContingentMonitor>(ValidateContingentMonitor);
      _replqueue = new WaitableEventQueue<ReplicationEvent>();
      _self = new Lazy<IContingentNodeMonitor>(ValidateSelf);

      // DSR is passed this node and DSM is built over DSR, so DSR must be created first.
      this.DSR = new DistributedStateRepository(this);
      this.RefreshMonitor = new RefreshMonitor() { Tag = Tag };
      this.DSM = new DistributedStateCache(this.DSR);
      this.RT = new ContingentRoutingTable() { Tag = Tag };
      this.Urn = new Urn();

      // Binds each event type to its handler. ErrorEvent is queued in several places but gets no
      // handler here.
      AddHandler<LoadDatabaseStartEvent>(ProcessLoadDatabaseStart);
      AddHandler<LoadDatabaseCompleteEvent>(ProcessLoadDatabaseComplete);
      AddHandler<ContingentSynchronizedEvent>(ProcessContingentSynchronized);
      AddHandler<NodeSetChangedEvent>(ProcessNodeSetChanged);
      AddHandler<ReplicationEvent>(ProcessReplication);
      AddHandler<ReplicationCompleteEvent>(ProcessReplicationComplete);
    }  //  ConsensusNode ctor

    /// <summary>
    /// Derived from the per-object sequence number and stamped onto the refresh monitor, routing
    /// table, certificate store and contingent monitor to tell node instances apart.
    /// </summary>
    public string Tag => _sequence.ToString();
    public string DebugState => State.ToString();

    protected bool Verbose => false;
    protected bool ShowLoading => false;
    protected bool ShowReplication => ClassTrace.IsTraceEnabled(typeof(BRIVOTEC.Diagnostics.ConsensusNodeReplicationTraceFlag));
    protected bool ShowSecurity => ClassTrace.IsTraceEnabled(typeof(BRIVOTEC.Diagnostics.BRIVOTECConsensusSecurityTraceFlag));
    protected bool ShowSynchronization => false;
    protected bool ShowTasks => false;

    public bool ShowIO
    {
      set => _showio = value;
      // Setting true forces I/O tracing on; otherwise it follows the I/O trace flag.
      get => _showio || ClassTrace.IsTraceEnabled(typeof(BRIVOTEC.Diagnostics.ConsensusNodeIOTraceFlag));
    }

    protected bool ShowServiceResolver => false;
    protected override bool ShowState => ClassTrace.IsTraceEnabled(typeof(BRIVOTEC.Diagnostics.ConsensusNodeStateTraceFlag));

    public override string ToString() => this.GetType().Name + "(" + _sequence + ")";

    protected void TraceIO(
        Message message,
        bool sending,
        string tag
      )
    {
      // Only received messages are traced, and network status messages never are. An "@" in the
      // line marks a message that carries authentication data.
      if (this.ShowIO &&
        sending == false &&
        message is not NetworkStatusMessage)
      {
        string ios = sending ? "<____" : "____>";
        string auth = message.AuthenticationData is not null ? "@" : " ";
        Trace(ShowIO, tag + ": " + ios + " " + auth + " [" + message + "]:", ObjectDebugFormatter.ToDebugString(message));
      }
    }

    /// <summary>
    /// Forwards to the base Trace with the enabled flag always true, so these messages are not
    /// filtered by any Show flag.
    /// </summary>
    protected void Trace(
      string message
    ) => base.Trace(true, message);

    protected void Highlight(
        string message,
        params object[] data
      )
    {
      Log.Create(LogSeverity.Highlight)
        .WithHeader("[{0,-30}] {1}", this, message)
        .WithData(data)
        .Submit();
    }  //  Highlight();

    protected void ReportUnexpectedMessage(
        Message message
      )
    {
      Warning(true, "W4747-06: message ["+ message + "] was unexpected and ignored.", Log.GetStackTrace());
    }  //  ReportUnexpectedMessage();
    #endregion  //  APP-RESP


    #region ABSTRACT

    public abstract NetworkAddress Address { get; }

    public abstract string ContingentName { get; }

    public abstract BRIVOTEC.Consensus.Database.Abstract.IBRIVOTECDA Database { get; }

    /// <summary>
    /// Signs every certificate this node creates and also serves as PublicKey when the instance
    /// subject is built.
    /// </summary>
    protected abstract object InstanceKeyPair { get; }

    public abstract string NetworkName { get; }

    protected abstract ISecurityProvider Security { get; }

    protected abstract IFunctionCallContext CreateCallContext(IAuthorizationTicket ticket = null);

    /// <summary>
    /// Sends a message outside the Transact reply path. In this class only BalancingTrigger uses
    /// it.
    /// </summary>
    protected abstract void SendToNetwork(Message message);

    protected abstract IReplicationContext CreateReplicationContext(IDistributedState ds);

    #endregion  //  ABSTRACT


    #region PROPERTIES

    public BRIVOTEC.Consensus.Data.ContingentManifest Manifest { get; }

    public BRIVOTEC.Security.Abstract.ICertificateStore CS => _certificatestore.Value;

    public bool EnableReplication => true;

    public IContingentMonitor Contingent => _monitor.Value;

    public int ID => _sequence;

    /// <summary>
    /// Reads true in every state except Ready, including Loading and Recovery. Setting it goes
    /// through SetDisabled.
    /// </summary>
    public bool IsDisabled { set => SetDisabled(isdisabled: value); get => !(State is Ready); }

    public bool IsReady => State is Ready;

    public Certificate InstanceCertificate => _instancecert.Value;

    public Subject InstanceSubject => InstanceCertificate?.Subject;

    public object PublicKey => InstanceKeyPair;

    public IRefreshMonitor RefreshMonitor { get; }

    public RoutingVector Routing => Urn.Routing;

    public IContingentRoutingTable RT { get; }

    /// <summary>
    /// First access registers the contingent service on this node's own monitor (see ValidateSelf).
    /// </summary>
    protected IContingentNodeMonitor Self => _self.Value;

    /// <summary>
    /// Assigned when the database load starts. RecoveryInitiate and ComputeLastRTS read LastRTS, so
    /// they depend on loading having run.
    /// </summary>
    protected BRIVOTEC.Consensus.Data.Persistent.ConsensusNodeSetupData SetupData { get; private set; }

    /// <summary>
    /// Dispatches failure reports, acquires distributed states for key messages and has
    /// PerformTasks run on it. It is built over DSR in the constructor.
    /// </summary>
    internal DistributedStateCache DSM { get; }

    public DistributedStateRepository DSR { get; }

    internal Urn Urn { get; }

    /// <summary>
    /// Raised through the deferred completion worker, not inline (see OnStateChanged).
    /// </summary>
    public event EventHandler StateChanged;
    #endregion  //  PROPERTIES


    #region METHODS

    #region MESSAGES

    /// <summary>
    /// Handles one message and returns the replies. Input must not be null, because input.Sender is
    /// read to acquire the sender's monitor.
    /// </summary>
    public IEnumerable<Message> Transact(
        Message input
      )
    {
      TraceIO(input, false, "M4058-19");

      TransactContext txctx;
      IEnumerable<Message> output;
      IContingentAccessTicket actticket;

      IContingentNodeMonitor actcheck = this.Contingent.AcquireMonitor(input.Sender);
      actticket = GetMessageTicket(input);

      using (txctx = new TransactContext(input, actcheck, actticket))
      {
        Transact(txctx);
        output = txctx.Output;
      }

      // Each reply passes through OnBeforeSend before it is returned, so status requests are
      // marked pending on the recipient before the caller can deliver them.
      foreach (Message message in output)
        OnBeforeSend(message);
      return output;
    }  //  Transact()

    /// <summary>
    /// Default is no ticket, which CreateAuthorizationTicket turns into an anonymous authorization.
    /// </summary>
    protected virtual IContingentAccessTicket GetMessageTicket(Message request) => null;

    /// <summary>
    /// Keeps the local key set and refresh monitor in line with a captured state. A state carrying
    /// a master list adds its key and reports this node's index in that list. A Discarded state
    /// removes the key. The state is written to DSR in every case.
    /// </summary>
    public void CaptureMasterList(BRIVOTEC.Consensus.Abstract.IDistributedState ds)
    {
      if ((object)ds.State is BRIVOTEC.Consensus.Data.ConsensusStateWithMasterList cswml)
      {
        InsertUrn(ds.Key);
        RefreshMonitor.Captured(cswml.ML, ds.LocalScore, cswml.ML.IndexOf(Address));
      }
      else if ((object)ds.State is BRIVOTEC.Consensus.Data.CongregationStates.Discarded)
      {
        DeleteUrn(ds.Key);
        RefreshMonitor.Discarded(ds.Key);
      }

      DSR.Write(ds);
    }  //  CaptureMasterList()

    public IEnumerable<AttachResult> CaptureAttachments(
        BRIVOTEC.Consensus.Abstract.IDistributedState ds,
        IEnumerable<AttachParameters> attachments
      )
    {
      // The cast picks the abstract overload with a null authorization ticket, not the anonymous
      // ticket that CreateAuthorizationTicket would build.
      IFunctionCallContext callctx = CreateCallContext((IAuthorizationTicket)null);
      IEnumerable<AttachResult> res = DSR.WriteAttachments(ds, callctx, attachments);
      return res;
    }  //  CaptureAttachments()

    public IEnumerable<AttachResult> ReadAttachments(
        BRIVOTEC.Consensus.Abstract.IDistributedState ds,
        DRATAVEL.Data.QueryParameters query
      )
    {
      IFunctionCallContext callctx = CreateCallContext((IAuthorizationTicket)null);
      IEnumerable<AttachResult> result = DSR.ReadAttachments(ds, callctx, query);
      return result;
    }  //  ReadAttachments()

    /// <summary>
    /// Ignores a null routing and this node's own address, so the node's own route is changed only
    /// through InsertUrn, DeleteUrn and entering Ready. Returns what RT.UpdateRoute reports.
    /// </summary>
    public bool UpdateRemoteRoute(
        NetworkAddress address,
        RoutingVector routing
      )
    {
      bool updated = false;
      if (routing is not null && !this.Address.Equals(address))
        updated = RT.UpdateRoute(address, routing);
      return updated;
    }

    /// <summary>
    /// Queues a pull from the first master-list member. The returned task finishes when the
    /// replication-complete event for it is handled.
    /// </summary>
    public virtual Task<ConsensusReplicationResult> PullReplication(IDistributedState ds)
    {
      if (EnableReplication)
      {
        ReplicationEvent replevt;
        IReplicationContext replctx = CreateReplicationContext(ds);
        replevt = new ReplicationEvent(ds, push: false)
              .WithObserver(new PullReplicationObserver(replctx));
        return QueueEvent(replevt).Task;
      }
      else
      {
        Warning(true, "W4756-16: CUBE node PULL replication [" + ds + "] not enabled.");
        return Task.FromResult(new ConsensusReplicationResult());
      }
    }

    public virtual Task PushReplication(IDistributedState ds)
    {
      if (EnableReplication)
      {
        IReplicationContext replctx = CreateReplicationContext(ds);
        IEnumerable<IReplicationObserver> observers;
        ReplicationEvent replevt;
        // Builds one push observer per member after the first, each given that member's
        // last-modified time, which matches the event's push AddressList.
        observers = replctx.MasterList.Members
              .Skip(1)
              .Select(m => new PushReplicationObserver(
                replctx,
                m,
                ds.GetLastModified(m)));
        replevt = new ReplicationEvent(ds, push: true)
              .WithObservers(observers);
        return QueueEvent(replevt).Task;
      }
      else
      {
        Warning(true, "W4756-15: CUBE node PUSH replication [" + ds + "] not enabled.");
        return Task.FromResult(new ConsensusReplicationResult());
      }
    }

    protected virtual void OnNodeJoined(TransactContext context)
    {
    }

    /// <summary>
    /// A status with a non-None intent is recorded as pending on the recipient's monitor.
    /// CERTIFICATE and SYNCHRONIZE replies are later accepted only if ClearPending_STATUS matches
    /// them against that record.
    /// </summary>
    protected virtual void OnBeforeSend(
        Message message
      )
    {
      StatusMessage status;
      IContingentNodeMonitor node;

      if ((object)message is StatusMessage
        && ((status = (StatusMessage)message).Intent != StatusIntent.None)
        && ((node = this.Contingent.AcquireMonitor(message.Recipient)) is not null)
      )
      {
        node.SetStatusPending(status);
      }

      TraceIO(message, true, "M4058-20");
    }

    /// <summary>
    /// Fills only the timestamp and addresses; Intent keeps its default. A null node leaves
    /// Recipient null.
    /// </summary>
    protected StatusMessage CreateStatusMessageBare(IContingentNodeMonitor node)
    {
      StatusMessage status = new StatusMessage();
      status.Timestamp = TimestampFactory.GetNextTimestamp();
      status.Recipient = node?.Address;
      status.Sender = Address;
      return status;
    }  //  CreateStatusMessageBare()

    /// <summary>
    /// Chooses the intent from the node state. In Setup or Injection it asks for injection with the
    /// instance certificate. In Recovery or Ready a member gets no intent plus our routing, while a
    /// non-member gets an injection request. Other states send no intent. In Recovery or Ready the
    /// node argument must not be null.
    /// </summary>
    protected StatusMessage CreateStatusMessage(IContingentNodeMonitor node, DateTime lastrts = default(DateTime))
    {
      StatusMessage status = CreateStatusMessageBare(node);

      if ((State is Setup) || (State is Injection))
      {
        status.Intent = StatusIntent.Injection;
        status.Certificate = InstanceCertificate;
      }
      else if ((State is Recovery) || (State is Ready))
      {
        if (node.IsMember)
        {
          status.Intent = StatusIntent.None;
          status.Routing = Urn.Routing;
        }
        else
        {
          status.Intent = StatusIntent.Injection;
          status.Certificate = InstanceCertificate;
        }
      }
      else
      {
        status.Intent = StatusIntent.None;
      }

      return status;
    }  //  CreateStatusMessage()

    #endregion  //  MESSAGES


    #region STATE

    protected override void OnStateChanged(StateBase sold, StateBase snew)
    {
      base.OnStateChanged(sold, snew);
      // The handler is copied first and then invoked on the deferred worker, so subscribers run
      // outside the state-change call.
      EventHandler handler = StateChanged;
      if (handler is not null)
        DeferredCompletionWorker.Instance.QueueWork(
          () => handler(this, null));
    }

    protected override void OnExitState(StateBase sold)
    {
      base.OnExitState(sold);

      // Leaving Ready clears synchronization progress, so a later recovery restarts
      // synchronization.
      if ((object)sold is Ready)
      {
        this.Contingent.ResetSynchronization();
      }
    }

    protected override void OnEnterState(StateBase snew)
    {
      base.OnEnterState(snew);

      if ((object)snew is Loading)
      {
        // Loading is driven by events: entering it queues the start event instead of loading
        // inline.
        QueueEvent(new LoadDatabaseStartEvent());
      }
      else if ((object)snew is Ready)
      {
        // Publishes this node's current routing as its own route once it is ready.
        RT.UpdateRoute(Address, Urn.Routing);
        Trace(ShowLoading, "M3960-02: ready " + Urn.Count + " consensus-keys active.");
      }
    }  //  OnEnterState()

    /// <summary>
    /// Only Ready to Disabled is supported. Re-enabling from Disabled throws
    /// NotImplementedException, and any other state ignores the request.
    /// </summary>
    private void SetDisabled(bool isdisabled)
    {
      if (State is Ready)
      {
        if (isdisabled)
          SetState(new Disabled());
      }
      else if (State is Disabled)
      {
        if (!isdisabled)
          throw new NotImplementedException("E4069-12: TODO: reenable node.");
      }
    }  //  SetDisabled()

    protected virtual void OnNodeSetChanged()
    {
      // Node-set changes must be handled on the event-processing path; ValidateContingentMonitor
      // queues them as events for this reason.
      DebugVerifier.Assert(IsProcessing);
    }  //  OnNodeSetChanged()
    #endregion  //  STATE

    #region EVENT-HANDLERS

    private void ProcessLoadDatabaseStart(
        LoadDatabaseStartEvent e
      )
    {
      try
      {
        if (State is Loading)
        {
          // LoadNode is given LoadConsensusKeyFromDB as a callback for the stored keys and returns
          // the node's setup data, including the last master timestamp.
          SetupData = Database.LoadNode(Address, LoadConsensusKeyFromDB);
          Trace(ShowLoading, "M3960-03: found " + Urn.Count
            + " consensus-keys, last master-timestamp " + SetupData.LastRTS.ToString("O") + ".");
          QueueEvent(new LoadDatabaseCompleteEvent());
        }
        else ReportUnhandledEvent(e);
      }
      catch (Exception error)
      {
        // Failures become an ErrorEvent instead of escaping the handler, so the node stays in
        // Loading.
        QueueEvent(new ErrorEvent(error));
      }
    }  //  ProcessLoadDatabaseStart()

    private void ProcessLoadDatabaseComplete(
        LoadDatabaseCompleteEvent e
      )
    {
      try
      {
        if (State is Loading)
        {
          // Adds this node's own key after the stored keys. Because it goes through InsertUrn, the
          // routing table gets the complete routing in one update.
          InsertUrn(ConsensusKeyFactory.FromNetworkAddress(Address));  //  Insert self-node.
          RefreshMonitor.LoadingCompleted(Address, Routing);
          // The default moves to Injection; subclasses may override OnLoadingCompleted.
          OnLoadingCompleted();
        }
        else ReportUnhandledEvent(e);
      }
      catch (Exception error)
      {
        QueueEvent(new ErrorEvent(error));
      }
    }  //  ProcessLoadDatabaseComplete()

    private void ProcessNodeSetChanged(
        NodeSetChangedEvent e
      )
    {
      OnNodeSetChanged();
    }  //  ProcessNodeSetChanged()

    private void ProcessContingentSynchronized(
        ContingentSynchronizedEvent e
      )
    {
      // Only Recovery moves to Ready; in any other state the event is reported as unhandled.
      if (State is Recovery)
      {
        SetState(new Ready());
      }
      else ReportUnhandledEvent(e);
    }  //  ProcessContingentSynchronized()

    private void ProcessReplication(
        ReplicationEvent e
      )
    {
      bool queued = false;
      Exception error = null;

      try
      {
        // Enqueue and flush. If either throws, the event is completed with the error so a waiter
        // on the returned task is not left hanging.
        _replqueue.Enqueue(e);
        ReplicationFlush();
        queued = true;
      }
      catch (Exception x) { error = x; }

      if (!queued)
        e.Complete(error);
    }  //  ProcessReplication()

    private void ProcessReplicationComplete(
        ReplicationCompleteEvent e
      )
    {
      // Completes the finished request, clears the busy flag, then flushes so the next queued
      // replication can start.
      ReplicationComplete(e.Trigger, e.Error);
      _isreplicating = false;
      ReplicationFlush();
    }  //  ProcessReplicationComplete()
    #endregion  //  EVENT-HANDLERS

    #region DELEGATES

    private void CertificateSubjectChanged(object sender, CertificateStoreEventArgs args)
    {
      // When a certificate subject changes, the contingent monitor is repopulated from the change
      // status and then revalidated against the whole store.
      Contingent.Populate(args.Status);
      Contingent.Revalidate(CS);
    }

    private void InsertUrn(
        BRIVOTEC.Consensus.Data.ConsensusKey key
      )
    {
      // The route is republished only when the key set actually changed. Inserting a key that is
      // already present leaves RT untouched.
      if (this.Urn.Insert(key))
      {
        RT.UpdateRoute(Address, this.Urn.Routing);
      }
    }  //  InsertUrn();

    private void DeleteUrn(
        BRIVOTEC.Consensus.Data.ConsensusKey key
      )
    {
      if (this.Urn.Delete(key))
      {
        RT.UpdateRoute(Address, this.Urn.Routing);
      }
    }  //  DeleteUrn()
    #endregion  //  DELEGATES

    #region EVENT-HANDLERS

    protected virtual void OnLoadingCompleted() => SetState(new Injection());

    /// <summary>
    /// Callback for each stored key during loading. Keys go into Urn directly, so no route update
    /// happens per key, and only newly inserted keys are reported to the refresh monitor. Outside
    /// Loading it throws.
    /// </summary>
    private void LoadConsensusKeyFromDB(
        BRIVOTEC.Consensus.Data.Persistent.ConsensusKeySetupData masterdata
      )
    {
      if (this.State is Loading)
      {
        if (this.Urn.Insert(masterdata.Key))
        {
          this.RefreshMonitor.Detected(masterdata);
        }
      }
      else throw new InvalidOperationException("E3957-02: loading not allowed in state [" + this.State + "].");
    }  //  LoadConsensusKeyFromDB()

    #endregion  //  EVENT-HANDLERS

    #region CUBENODE-PROCESSING

    // NOTE: The sender of the STATUS message includes its own
    // certificate unless it requests INJECTION, plus the
    // certificates of other nodes it knows about.  These are
    // imported before the intent of the message is processed.
    private void Receive_STATUS(
        TransactContext context,
        StatusMessage status
      )
    {
      // Intent is a flag set, so one status can carry several intents, such as Recovery with
      // Meshing from RecoveryInitiate.
      bool injection = (status.Intent & StatusIntent.Injection) != 0;
      bool recovery = (status.Intent & StatusIntent.Recovery) != 0;
      bool meshing = (status.Intent & StatusIntent.Meshing) != 0;

      Certificate cert;
      // For an injection request the sender's certificate is handled in Receive_INJECTION instead.
      // A certificate that fails validation throws out of Transact.
      if (!injection && ((cert = status.Certificate) is not null))
        ImportCertificate(cert);

      if (status.OtherCertificates is not null)
        foreach (Certificate t in status.OtherCertificates)
          ImportCertificate(t);

      if (injection)
        Receive_INJECTION(context, status);

      if (recovery)
        Receive_RECOVERY(context, status);

      UpdateRemoteRoute(status.Sender, status.Routing);

      // A plain status with no intent from a node that is neither a member nor service-assigned
      // triggers OnNodeJoined.
      if (!context.Node.IsMember && !context.Node.IsServiceAssigned && status.Intent == StatusIntent.None)
        OnNodeJoined(context);
    }  //  Receive_STATUS();



    // NOTE: The sender of the INJECTION STATUS message is REQUIRED
    // to send its certificate. Without it we cannot reply with
    // a CERTIFICATE message since we have no basis to trust the
    // sender.

    void Receive_INJECTION(
        TransactContext context,
        StatusMessage status
      )
    {
      // NOTE: This method processes the sender's injection
      // request and sends a response containing the node's
      // certificate and other join information.

      Message respmsg;
      IContingentNodeMonitor monnode = context.Node;
      DebugVerifier.Assert((status.Intent & StatusIntent.Injection) != 0);
      // A missing certificate or any failure while accepting becomes a CertificateRejected failure
      // report to the sender instead of an exception.
      try
      {
        Certificate cert = status.Certificate;

        if (cert is not null)
        {
          ImportCertificate(cert);
          respmsg = AcceptInjection(monnode, status);
        }
        else throw new ArgumentException("E3956-13: injection certificate required.");
      }
      catch (Exception x)
      {
        x = x.PruneToSignificant();
        Warning(true, "W4745-02: injection requestion failed:", x);
        respmsg = MessageFactory.CreateFailureReport(this,
          status.Sender,
          FailureReasonCode.CertificateRejected,
          x.Message);
      }
      context.Send(respmsg);
    }  //  Receive_INJECTION()

    CertificateMessage AcceptInjection(IContingentNodeMonitor node, StatusMessage status)
    {
      // The certificate is issued for the subject known to the sender's monitor, not for anything
      // taken from the message.
      Subject subject = node.Subject;

      List<Certificate> rawcerts = new List<Certificate>();

      // The reply carries a fresh node certificate for the sender, our own instance certificate,
      // and our peer certificates.
      Certificate nodecert = IssueCertificate(subject, CertificateDisposition.ENTITY_CCP2_NODEREADY);
      rawcerts.Add(nodecert);
      rawcerts.Add(CS.LookupSubjectCertificate(InstanceSubject));
      rawcerts.AddRange(CS.GetPeerCertificates(InstanceSubject));

      // RequestTimestamp echoes the status timestamp so the sender can match this reply to its
      // pending status.
      var response = new CertificateMessage()
      {
        RequestTimestamp = status.Timestamp,
        Recipient = node.Address,
        Sender = Address,
        Certificates = rawcerts.ToArray(),
      };

      Trace(ShowSecurity, "M4061-02: CUBE consensus NODE certificate for [" + subject
        + "] signer [" + InstanceSubject + "] created:", ObjectDebugFormatter.ToDebugString(response));

      return response;
    }

    private void Receive_CERTIFICATE(TransactContext context, CertificateMessage message)
    {
      IContingentNodeMonitor node = context.Node;
      // Replies that do not match a pending status are reported as unexpected, and their
      // certificates are not imported.
      if (node.ClearPending_STATUS(message))
      {
        // A null certificate array counts as empty. Each certificate is loaded through the
        // security provider before it is validated and registered.
        foreach (Certificate t in message.Certificates ?? new Certificate[0])
          ImportCertificate(Security.LoadCertificate(t));

        // Acts only after every outstanding status exchange has been answered. Revalidate runs
        // again after IssuePeerCertificates, so the monitor also sees the certificates just
        // issued.
        if (!this.Contingent.IsStatusPending)
        {
          this.Contingent.Revalidate(CS);
          IssuePeerCertificates();
          this.Contingent.Revalidate(CS);

          if (this.State is Injection)
          {
            this.Trace(ShowState, "M4749-08: CUBE node " + Address + " contingent INJECTION completed ...");

            // Injection moves to Recovery only when this node has become a member; otherwise it
            // stays in Injection.
            if (Self.IsMember)
            {
              SetState(new Recovery());
            }
          }
        }

        if ((this.State is Recovery) || (this.State is Ready))
          RecoveryInitiate(context);
      }
      else ReportUnexpectedMessage(message);
    }  //  Receive_CERTIFICATE

    private void IssuePeerCertificates()
    {
      // IssueCertificate reuses an existing certificate with the same disposition, so this issues
      // only to members that lack one.
      foreach (IContingentNodeMonitor node in this.Contingent.Nodes.Where(n => n.IsMember))
        IssueCertificate(node.Subject, CertificateDisposition.ENTITY_CCP2_NODEREADY);
    }  //  IssuePeerCertificates()

    protected void RecoveryInitiate(TransactContext context)
    {
      DebugVerifier.Assert(this.State is not Injection);

      IEnumerable<Message> messages;
      DateTime lastrts = SetupData.LastRTS;

      // ToArray fixes which nodes are selected before StartSynchronization changes them. The
      // Select stays lazy until context.Send, whose AddRange enumerates it immediately, and that
      // is when each node starts synchronizing.
      messages = this.Contingent.Nodes
        .Where(n => n.ShouldSynchronizationBeStarted())
        .ToArray()
        .Select(node =>
        {
          node.StartSynchronization(lastrts);

          StatusMessage m = CreateStatusMessageBare(node);
          m.Intent = StatusIntent.Recovery;
          m.LastRTS = lastrts;
          m.Certificate = CS.LookupSubjectCertificate(InstanceSubject);
          // Meshing asks the peer to send its own certificate back in the SYNCHRONIZE reply (see
          // Receive_RECOVERY).
          m.Intent |= StatusIntent.Meshing;
          m.OtherCertificates = CS.GetPeerCertificates(InstanceSubject);

          Trace(ShowSynchronization,
            "SSSSS start " + node.Address + " after " + lastrts.ToString("O"));

          return m;
        });

      context.Send(messages);
    }  //  RecoveryInitiate();

    /// <summary>
    /// Never returns null. A missing Lost list becomes empty.
    /// </summary>
    SynchronizationData ValidateSynchronization(SynchronizeMessage message)
    {
      SynchronizationData sd = new SynchronizationData();
      sd.LastTimestamp = message.Last;
      sd.LostConsensusKeys = message.Lost ?? new ConsensusKey[0];
      return sd;
    }  //  ValidateSynchronization();

    void ApplySynchronization(
        IContingentNodeMonitor node,
        SynchronizationData synd
      )
    {
      int restored = 0;
      // Records the peer's last timestamp on its monitor before the lost keys are removed.
      node.SetLastRTS(synd);

      // Counts only keys that were actually present. For example, three lost keys of which two are
      // held gives "apply 2 of 3".
      foreach (ConsensusKey ck in synd.LostConsensusKeys)
      {
        if (Urn.Delete(ck))
        {
          DSR.Loose(ck);
          RefreshMonitor.Lost(ck);
          restored++;
        }
      }

      Trace(ShowSynchronization, "SSSSS apply " + restored + " of " + synd.LostConsensusKeys.Length + " from " + node.Address + ", now " + Urn.Count + " keys in urn.");
    }

    /// <summary>
    /// This method processes a recovery StatusMessage by collecting data to synchronize
    /// the sender and replying with a SynchronizeMessage.
    /// </summary>
    void Receive_RECOVERY(TransactContext context, StatusMessage status)
    {
      IContingentNodeMonitor node = context.Node;
      DebugVerifier.Assert((status.Intent & StatusIntent.Recovery) != 0);

      // Asks the database which keys the sender lost since its given timestamp, as seen from this
      // node.
      SynchronizationData synd = Database.Synchronize(Address, node.Address, status.LastRTS);

      SynchronizeMessage response = new SynchronizeMessage();
      response.RequestTimestamp = status.Timestamp;
      response.Recipient = node.Address;
      response.Sender = Address;
      response.Last = synd.LastTimestamp;
      response.Lost = synd.LostConsensusKeys;

      if ((status.Intent & StatusIntent.Meshing) != 0)
        response.Certificate = CS.LookupSubjectCertificate(InstanceSubject);

      response.Routing = Routing;

      context.Send(response);
    }  //  Receive_RECOVERY();

    void Receive_SYNCHRONIZE(TransactContext context, SynchronizeMessage message)
    {
      StatusMessage stmresp = null;
      IContingentNodeMonitor node = context.Node;

      // Replies that do not match a pending status are reported as unexpected and get no reply.
      if (node.ClearPending_STATUS(message))
      {
        if (State is Recovery)
        {
          Certificate cert = message.Certificate;

          if (cert is not null)
          {
            ImportCertificate(cert);
          }

          SynchronizationData synd = ValidateSynchronization(message);
          if (synd is not null)
            ApplySynchronization(node, synd);
          else
            Warning(true, "W4747-05: synchronization data missing or invalid.");

          UpdateRemoteRoute(message.Sender, message.Routing);

          // When the whole contingent is synchronized, the node moves toward Ready through an
          // event. Otherwise, once no status is pending, a new recovery round starts with the
          // nodes that still need synchronization.
          if (this.Contingent.IsSynchronized)
          {
            QueueEvent(new ContingentSynchronizedEvent());
          }
          else if (!this.Contingent.IsStatusPending)
          {
            RecoveryInitiate(context);
          }

          // The reply to this peer depends on its own progress. Completed sends a plain status
          // with routing. Pending asks for the next batch after the later of the peer's last
          // timestamp and our stored one.
          switch (node.Synchronization)
          {
            case SynchronizationState.Completed:
              stmresp = CreateStatusMessageBare(node);
              stmresp.Routing = Routing;
              break;

            case SynchronizationState.Pending:
              Trace(ShowSynchronization,
                "SSSSS continue " + node.Address + " after " + node.LastRTS.ToString("O"));

              stmresp = CreateStatusMessageBare(node);
              stmresp.Intent = StatusIntent.Recovery;
              stmresp.LastRTS = ComputeLastRTS(node.LastRTS);
              break;

            default:
              Warning(true, "W4069-13: message [" + message + "] was not replied.");
              break;
          }  //  switch
        }
        else if (State is Ready)
        {
          // Already Ready, so only routing is sent back.
          stmresp = CreateStatusMessageBare(node);
          stmresp.Routing = Routing;
        }
        else
        {
          Warning(true, "W4770-14: @Receive_SYNCHRONIZE not in state [" + State + "].");
          ReportUnexpectedMessage(message);
        }
      }
      else ReportUnexpectedMessage(message);

      if (stmresp is not null)
        context.Send(stmresp);
    }


    #region KEY-PROCESSING

    /// <summary>
    /// Key messages are served only in Ready; in any other state a NodeUnavailable failure report
    /// is returned. A null key throws ArgumentException before the state is checked.
    /// </summary>
    void ReceiveKeyMessage(TransactContext context, KeyMessage message)
    {
      // Contigency check for our sanity.
      CheckArgument(
        (object)message.Key != null,
        $"E4082-01: message [{message}] consensus-key required."
        );

      // Actual node message processing.
      if (State is Ready)
      {
        // DSM.Acquire returns the state for the key, and ds.Acquire is called on it before any
        // handling.
        IDistributedState ds = DSM.Acquire(message.Key);
        try
        {
          ds.Acquire();

          if ((object)message is InsertRequest)
          {
            ds.ReceiveInsert((InsertRequest)message);
          }
          else if ((object)message is CongregateMessage)
          {
            ds.ReceiveCongregate((CongregateMessage)message);
          }
          else if ((object)message is MasterMessage)
          {
            Receive_MASTER(context, ds, (MasterMessage)message);
          }
          else if ((object)message is QueryMessage)
          {
            Receive_QUERY(context, ds, (QueryMessage)message);
          }
          else if ((object)message is AttachMessage)
          {
            Receive_ATTACH(context, ds, (AttachMessage)message);
          }
          else
          {
            throw new InvalidOperationException($"E3964-05: message [{message}] unexpected.");
          }
        }
        finally
        {
          // Release runs in finally, so messages the state has produced are sent even when a
          // handler throws. The exception still propagates out of Transact.
          context.Send(ds.Release());
        }
      }
      else
      {
        Trace($"W3954-01: CUBE consensus node is not ready, message [{message}] rejected.");
        context.Send(
          MessageFactory.CreateFailureReport(
            this,
            message.Sender,
            FailureReasonCode.NodeUnavailable,
            $"E3948-06: CUBE node {Address} is not ready."
            )
          );
      }  //  if State is Ready
    }  //  ReceiveKeyMessage()


    void Receive_MASTER(TransactContext context, IDistributedState ds, MasterMessage master)
    {
      ds.ReceiveMaster(master);
    }  //  Receive_MASTER()

    void Receive_QUERY(TransactContext context, IDistributedState ds, QueryMessage request)
    {
      QueryParameters qp = request.Parameters;

      // Reads run under an authorization built from the message ticket, or an anonymous one when
      // there is none.
      IFunctionCallContext callctx =
        CreateCallContext(context.Ticket);

      IEnumerable<AttachResult> results =
        DSR.ReadAttachments(ds, callctx, qp);

      QueryMessage response =
        MessageFactory.CreateQueryResponse(request, results);

      context.Send(response);
    }  //  Receive_QUERY()

    void Receive_ATTACH(TransactContext context, IDistributedState ds, AttachMessage request)
    {
      // Attachments are written only on the state that is master for the key.
      if (ds.State is not CongregationStates.Master)
        throw new Diagnostics.VerificationException("E4081-10: CUBE message ATTACH was not accepted in [" + State + "] state.");

      DateTime timestamp;

      AttachMessage response =
        new AttachMessage();
      response.RequestTimestamp = request.Timestamp;
      response.Recipient = request.Sender;
      // The reply goes back to the requester from the address the request was sent to.
      response.Sender = request.Recipient;
      response.Key = ds.Key;

      IFunctionCallContext callctx =
        CreateCallContext(context.Ticket);

      response.Results = DSR.WriteAttachments(ds, callctx, request.Radicals).ToList();

      // The latest update time among the written results becomes the state's attachment timestamp.
      // An empty result list makes Max throw.
      timestamp = response.Results.Max(e => e.UpdateTime);
      ds.UpdateLastModifiedAttachment(timestamp);

      // The push is queued but not awaited, so the ATTACH reply does not wait for replication.
      PushReplication(ds);

      context.Send(response);
    }  //  Receive_ATTACH()
    #endregion  //  KEY-PROCESSING
    #endregion  //  CUBENODE-PROCESSING

    #region REPLICATION

    protected virtual void OnObserverStart(IReplicationObserver observer) { }

    protected virtual void OnObserverComplete(IReplicationObserver observer) { }

    async Task<ConsensusReplicationResult> ReplicationStart(ReplicationEvent e)
    {
      Trace(ShowReplication, "M4755-53: CUBE replication " + (e.Push ? "PUSH" : "PULL") + " start ...");

      foreach (IReplicationObserver obs in e.Observers)
        OnObserverStart(obs);

      // All observers start together. For a push with no observers the array is empty.
      ConsensusReplicationResult[] results = await Task.WhenAll(e.Observers.Select(o => o.Start()));
      ConsensusReplicationResult result = ReplicationResultsAggregate(results);

      return result;
    }  //  ReplicationStart();

    /// <summary>
    /// Chooses the replication result to report.
    /// </summary>
    /// <param name="results">list of ConsensusReplicationResult to choose from.</param>
    /// <returns>the first ConsensusReplicationResult.</returns>
    ConsensusReplicationResult ReplicationResultsAggregate(ConsensusReplicationResult[] results)
    {
      // An empty array makes First throw inside the async ReplicationStart, so the failure reaches
      // ReplicationEnd as a faulted task.
      return results.First();
    }

    void ReplicationEnd(ReplicationEvent e, Task<ConsensusReplicationResult> t)
    {
      Exception error = null;
      ConsensusReplicationResult result = null;

      // Runs on the task continuation. The result or error is sent back to the event path through
      // ReplicationCompleteEvent rather than handled here.
      if (t.Exception is Exception x)
      {
        error = x;
      }
      else
      {
        result = t.Result;
      }

      QueueEvent(new ReplicationCompleteEvent(e, result, error));
    }  //  ReplicationEnd();

    void ReplicationComplete(ReplicationEvent e, Exception error)
    {
      if (error is not null)
      {
        error = error.PruneToSignificant();
        Warning(true, "M4755-03: CUBE replication " + (e.Push ? "PUSH" : "PULL") + " failed: " + error.Message, error);
      }
      else
      {
        Trace(Verbose,
          "W4755-04: CUBE replication [" + e.ML + "] completed "
            + e.Result.NumberOfRecords + " record(s):",
            ObjectDebugFormatter.ToDebugString(e.Result));
      }

      // Completes the waitable task returned by PullReplication or PushReplication, with the error
      // or without one.
      e.Complete(error);
    }  //  ReplicationComplete()

    void ReplicationFlush()
    {
      // Only one replication runs at a time. The next one starts only when
      // ProcessReplicationComplete runs for the previous one.
      if (!_isreplicating && 0 < _replqueue.Count)
      {
        ReplicationEvent e;

        e = _replqueue.Dequeue();
        _isreplicating = true;

        try
        {
          // ReplicationStart is async, so its own failures arrive through the task. The catch
          // covers a failure to start it or to attach the continuation, and still releases the
          // busy flag through a completion event.
          ReplicationStart(e)
            .ContinueWith(t => ReplicationEnd(e, t));
        }
        catch (Exception x)
        {
          QueueEvent(new ReplicationCompleteEvent(e, null, x));
        }
      }
    }  //  ReplicationFlush()

    #endregion  //  REPLICATION

    #region MESSAGES

    protected IFunctionCallContext CreateCallContext(IContingentAccessTicket ticket)
      => CreateCallContext(CreateAuthorizationTicket(ticket));

    /// <summary>
    /// A null ticket yields a ticket whose user name is "anonymous". Otherwise the user name and
    /// key identifier come from the access ticket and the origin is this node.
    /// </summary>
    protected IAuthorizationTicket CreateAuthorizationTicket(IContingentAccessTicket ticket)
    {
      var at = new AuthorizationTicket();

      if (ticket is not null)
      {
          at.UserName = ticket.UserName;
          at.AuthenticationMethod = "access-ticket";
          at.KeyIdentifier = ticket.UserKey.KeyIdentifier;
          at.Origin = ToString();
          at.SessionIdentifier = "R4767-07:TODO:session-id";
      }
      else
      {
        at.UserName = "anonymous";
      }

      return at;
    }  //  CreateAuthorizationTicket()

    #endregion  //  MESSAGES

    #region THREADING

    private void BalancingTrigger()
    {
      Message insreq;
      // For each key the refresh monitor reports as due, an insert request without attachments is
      // sent straight to the network rather than returned as a reply.
      IEnumerable<ConsensusKey> refresh = RefreshMonitor.GetNextConsensusKeysToRefresh();

      foreach (ConsensusKey ck in refresh)
      {
        Trace(ShowTasks, "M3961-04: trigger refresh insert " + ck + " ...");

        insreq = MessageFactory.CreateInsertRequest(this, ck, Address,
          new AttachParameters[0]);
        SendToNetwork(insreq);
      }
    }

    public void PerformTasks()
    {
      // Runs DSM's pending work before triggering refresh inserts.
      DSM.PerformTasks();
      BalancingTrigger();
    }
    #endregion  //  THREADING

    #region ROUTING

    /// <summary>
    /// Checks if the provided condition is true, otherwise throws an ArgumentException with the given message or a default message.
    /// This method is useful for validating function arguments and maintaining code contracts.
    /// </summary>
    /// <param name="condition">The boolean condition to check. If this condition is false, an exception will be thrown.</param>
    /// <param name="message">The message to include in the exception if the condition is false. Defaults to "E4082-02: argument check failed."</param>
    /// <exception cref="ArgumentException">Thrown when the given condition is false.</exception>
    protected void CheckArgument(bool condition, string message)
    {
      if (!condition)
      {
        // A null message falls back to the default text, so the exception message is never null.
        message = message ?? "E4082-02: argument check failed.";
        throw new ArgumentException(message);
      }
    }

    #endregion  //  ROUTING

    private Certificate IssueCertificate(Subject subject,
      CertificateDisposition disposition = CertificateDisposition.ENTITY_CCP2_NODEREADY)
    {
      Certificate cert, issued;

      // Looks for a certificate already issued to this subject by our instance subject. It is
      // reused only if its disposition matches; otherwise a new one is created, reported and
      // registered.
      issued = CS.LookupCertificate(subject, InstanceSubject);

      if ((issued is null) || (issued.Disposition != disposition))
      {
        cert = Security.CreateCertificate(
          InstanceKeyPair,
          subject,
          disposition);
        CUBESecurityMonitor.Report(SecurityEventCode.NodeContingentCertIssued, cert, this);
        CS.RegisterCertificate(cert);

        issued = cert;
      }

      return issued;
    }

    /// <summary>
    /// Returns the later of the two timestamps, so a peer is never asked for data older than our
    /// stored point. For example, a peer at 10:00 with ours at 10:05 gives 10:05.
    /// </summary>
    private DateTime ComputeLastRTS(DateTime lastrts)
      => lastrts < SetupData.LastRTS ? SetupData.LastRTS : lastrts;

    #endregion  //  METHODS


    #region INSTANCE-DATA

    private readonly Lazy<ICertificateStore> _certificatestore;
    private readonly WaitableEventQueue<ReplicationEvent> _replqueue;
    private bool _isreplicating;
    private readonly Lazy<IContingentNodeMonitor> _self;
    private readonly Lazy<ContingentMonitor> _monitor;
    private readonly Lazy<Certificate> _instancecert;
    private int _sequence;
    private bool _showio;
    #endregion  // INSTANCE-DATA

    #region VALIDATION

    private CertificateStore ValidateCertificateStore()
    {
      var cs = new CertificateStore() { Tag = Tag };
      // Subscribes before the store is returned, so every later subject change reaches the
      // contingent monitor.
      cs.SubjectChanged += CertificateSubjectChanged;
      return cs;
    }

    private ContingentMonitor ValidateContingentMonitor()
    {
      var monitor = new ContingentMonitor(ContingentName, Address) { Tag = Tag };
      // Node-set changes are queued as events, so OnNodeSetChanged runs on the processing path its
      // assertion expects.
      monitor.NodeSetChanged +=
        (sender, args) => QueueEvent(new NodeSetChangedEvent());
      return monitor;
    }

    private IContingentNodeMonitor ValidateSelf()
    {
      IContingentNodeMonitor self = Contingent.AcquireMonitor(Address);
      self.RegisterService(ContingentName);
      return self;
    }

    private Certificate ValidateInstanceCertificate()
    {
      Subject instsub;
      Certificate instcert;

      // The instance subject is built from the network name and the key pair. The certificate is
      // signed with that same key pair and registered in CS, which creates the store if it does
      // not exist yet.
      instsub = Security.CreateSubject(NetworkName, PublicKey);
      instcert = Security.CreateCertificate(InstanceKeyPair, instsub,
          CertificateDisposition.ENTITY_CCP2_NODEREADY);
      Trace(ShowSecurity, "M4060-02: instance certificate [" + instcert
        + "] created:", ObjectDebugFormatter.ToDebugString(instcert));
      CS.RegisterCertificate(instcert);
      return instcert;
    }
    #endregion  //  VALIDATION

    #region CERTIFICATE-MANAGEMENT

    private bool ImportCertificate(
        Certificate certificate
      )
    {
      bool imported;

      // Validate the certificate.
      {
        CertificateValidationResult cvres =
          Security.ValidateCertificate(certificate);

        // Any result other than VALID throws BadCertificateException; nothing is registered in
        // that case.
        if (cvres != CertificateValidationResult.VALID)
          throw new BadCertificateException("E4068-13: certificate [" + certificate
            + "] was not accepted (" + cvres.ToString() + ").");
      }

      // Returns true only when the store accepted the certificate as new, and traces only in that
      // case.
      if (imported = CS.RegisterCertificate(certificate))
        Trace(ShowSecurity, "M4747-08: certificate [" + certificate.Subject + "] import:",
          ObjectDebugFormatter.ToDebugString(certificate));
      return imported;
    }

    #endregion  //  CERTIFICATE-MANAGEMENT
  }  //  ConsensusNode class
}  //  BRIVOTEC.Consensus.Abstract namespace
