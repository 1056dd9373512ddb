/*
 * Drives one consensus node through its life on a single event-processing loop inherited from
 * StatefulObject. Construction registers a handler per event type, and states advance in order:
 * Loading reads the database, then Injection exchanges certificates with peers, Recovery catches
 * up on lost keys, and Ready accepts consensus-key traffic, while Dispose leads through Shutdown
 * to Final. Incoming messages arrive through TransactAsync, are wrapped in a TransactEvent and
 * dispatched by type on the loop. Replications are queued and run one at a time. Changes to the
 * URN and routing table mark members for persistence, which PerformTasks writes to the database
 * after a short delay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Common;
using Common.Logging;
using Common.Stateful;
using Common.X509;
using BRIVOTEC.Consensus.Network;
using BRIVOTEC.Consensus.Database.Abstract;
using BRIVOTEC.Contingent;
using BRIVOTEC.Consensus.Factory;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Consensus.Messages.Abstract;
using BRIVOTEC.Consensus.Diagnostics;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Converters;
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Data.CongregationStates;
using BRIVOTEC.Consensus.Exceptions;
using BRIVOTEC.Consensus.Replication;
using BRIVOTEC.Diagnostics;
using DRATAVEL.Data;
using DRATAVEL.Exceptions;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Security;
using Serialization.BER;

namespace BRIVOTEC.Consensus
{
	/// <summary>
	/// Subclasses supply the network adapter, address, database, manifest, security provider and
	/// sending, while this class keeps the state machine and protocol handling. Most mutable fields
	/// are touched only from handlers on the event loop. The two dictionaries are also guarded by
	/// their own locks.
	/// </summary>
	public abstract class ConsensusNode
		: StatefulObject,
			  IConsensusNode,
			  BRIVOTEC.Network.INetworkNode,
			  BRIVOTEC.Network.INetworkNodeAsync
	{
		#region Construction

		/// <summary>
		/// _sequence is assigned first because Tag reads it, and the RefreshMonitor initializer
		/// copies Tag. Members that need Address, NetworkName or other abstract members are wrapped
		/// in Lazy, so nothing calls into the derived class before its constructor has run.
		/// </summary>
		public ConsensusNode() : base()
		{
			_sequence = ObjectNumberFactory.GetNextID();

			// Each Lazy calls its ValidateX factory on first access and then caches the result.
			// The certificate is issued once, and the certificate store and contingent monitor are
			// each created once, per node.
			_instancecert = new Lazy<CubeNetCertificate>(ValidateInstanceCertificate);
			_certificatestore = new Lazy<ICertificateStore>(ValidateCertificateStore);
			_monitor = new Lazy<ContingentMonitor>(ValidateContingentMonitor);
			_replqueue = new WaitableEventQueue<ReplicationBeginEvent>();
			_disposewaiters = new WaitableEventQueue<DisposeEvent>();
			_self = new Lazy<ILocalContingentNode>(ValidateSelf);
			_rt = new Lazy<ContingentRoutingTable>(ValidateRT);
			// DSM wraps DSR, so DSR has to exist before DSM is built.
			Timers = new TimerScheduler();
			DSR = new DistributedStateRepository(this);
			// Tag here is the node's sequence number as a string, so log output can be matched to
			// the node.
			RefreshMonitor = new RefreshMonitor() {
				Tag = Tag
			};
			DSM = new DistributedStateCache(DSR);
			Urn = new Urn();

			// Every event queued through QueueEvent is routed to one of these handlers by its
			// type. An event type with no entry here has no handler in this class.
			AddHandler<LoadDatabaseStartEvent>(ProcessLoadDatabaseStart);
			AddHandler<LoadDatabaseCompleteEvent>(ProcessLoadDatabaseComplete);
			AddHandler<ContingentSynchronizedEvent>(ProcessContingentSynchronized);
			AddHandler<NodeSetChangedEvent>(ProcessNodeSetChanged);
			AddHandler<NodeEntryChangedEvent>(ProcessNodeEntryChanged);
			AddHandler<ReplicationBeginEvent>(ProcessReplicationBegin);
			AddHandler<ReplicationCompleteEvent>(ProcessReplicationComplete);
			AddHandler<SynchronizeCompleteEvent>(ProcessSynchronizationComplete);
			AddHandler<ShutdownCompleteEvent>(ProcessShutdownComplete);
			AddHandler<ShutdownBeginEvent>(ProcessShutdownBegin);
			AddHandler<AssessmentEvent>(ProcessAssessment);
			AddHandler<TransactEvent>(ProcessTransact);
			AddHandler<DisposeEvent>(ProcessDispose);
		}

		#endregion

		#region public properties

		/// <summary>
		/// Builds a new ticket on each read, carrying only the user name, so callers never share
		/// one instance.
		/// </summary>
		public DRATAVEL.Security.IAuthorizationTicket AnonymousTicket
		{
			get {
				return new DRATAVEL.Security.AuthorizationTicket() {
					UserName = "anonymous",
				};
			}
		}

		/// <summary>
		/// Like AnonymousTicket, this returns a fresh ticket on every read, with only the user name
		/// set.
		/// </summary>
		public DRATAVEL.Security.IAuthorizationTicket SupervisorTicket
		{
			get {
				return new DRATAVEL.Security.AuthorizationTicket() {
					UserName = "supervisor",
				};
			}
		}

		/// <summary>
		/// CUBE network node certificate store.
		/// </summary>
		public BRIVOTEC.Security.ICertificateStore CS
			=> _certificatestore.Value;

		/// <summary>
		/// The first read builds the monitor and subscribes its change notifications, which turn
		/// into queued node events.
		/// </summary>
		public IContingentMonitor Contingent
			=> _monitor.Value;


		/// <summary>
		/// Distributed state aggregate cache.
		/// </summary>
		internal DistributedStateCache DSM
		{
			get;
		}

		/// <summary>
		/// Explicit interface implementation that exposes the internal cache only through its
		/// interface type.
		/// </summary>
		IDistributedStateCache IConsensusNode.DSM => DSM;

		public DistributedStateRepository DSR
		{
			get;
		}

		public bool EnableReplication
			=> true;

		public int ID
			=> _sequence;

		/// <summary>
		/// The setter does more than store the flag: if the node is Ready it moves to the Disabled
		/// state.
		/// </summary>
		public bool IsDisabled {
			get => _isdisabled;
			set => SetDisabled(value);
		}

		/// <summary>
		/// True only while the current state object is a Ready instance.
		/// </summary>
		public bool IsReady
			=> State is Ready;

		/// <summary>
		/// Stopped and Initial count as not started. Any other state, including Loading and
		/// Shutdown, counts as started.
		/// </summary>
		public bool IsStarted
			=> GetIsStarted();

		public BRIVOTEC.Security.Data.CubeNetCertificate InstanceCertificate
			=> _instancecert.Value;

		public BRIVOTEC.Security.Data.Subject InstanceSubject
			=> InstanceCertificate?.Subject;

		protected DRATAVEL.Network.INotificationManager NotifySink
			=> Notifications.NotifySink;

		/// <summary>
		/// Returns the instance key pair object itself, typed as object.
		/// </summary>
		public object PublicKey
			=> InstanceKeyPair;

		public IRefreshMonitor RefreshMonitor
		{
			get;
		}

		/// <summary>
		/// The routing vector comes from the URN, so it changes whenever consensus keys are
		/// inserted into or deleted from it.
		/// </summary>
		public RoutingVector Routing
			=> Urn.Routing;


		public IContingentRoutingTable RT
			=> _rt.Value;


		public ILocalContingentNode Self
			=> _self.Value;


		/// <summary>
		/// Set by LoadDatabase from Database.LoadNode, so it holds a value only after the Loading
		/// state has run.
		/// </summary>
		protected BRIVOTEC.Consensus.Data.Persistent.ConsensusNodeSetupData SetupData
		{
			get;
			private set;
		}

		/// <summary>
		/// Set when the node enters Ready, from the unique time source.
		/// </summary>
		public System.DateTime StartTime
		{
			get;
			private set;
		}

		protected TimerScheduler Timers
		{
			get;
		}

		internal Urn Urn
		{
			get;
		}

		/// <summary>
		/// Nothing in this class sets it after construction, so Dispose treats it as false.
		/// </summary>
		protected bool WasDisposed
		{
			get;
			private set;
		}
		#endregion

		/// <summary>
		/// Unique per instance from ObjectNumberFactory. Exposed both as ID and as the string Tag.
		/// </summary>
		int _sequence;
		/// <summary>
		/// Per-address cache of whether the manifest accepts the address's public key as a node
		/// signer. It is filled once per address under its own lock, because IsContingentNode can
		/// be called from outside the loop.
		/// </summary>
		readonly Dictionary<NetworkAddress, AddressStatus> _contingentnodelnas = new Dictionary<NetworkAddress, AddressStatus>();
		/// <summary>
		/// Maps each member address to the earliest UTC time its record may be persisted. Writing
		/// again to an address pushes that time forward, so bursts of changes collapse into one
		/// database write.
		/// </summary>
		readonly Dictionary<NetworkAddress, DateTime> _memberwdq = new Dictionary<NetworkAddress, DateTime>();
		readonly Lazy<CubeNetCertificate> _instancecert;
		readonly Lazy<ICertificateStore> _certificatestore;
		/// <summary>
		/// Pending replication requests, started one at a time by ReplicationFlush.
		/// </summary>
		readonly WaitableEventQueue<ReplicationBeginEvent> _replqueue;
		/// <summary>
		/// Holds the DisposeEvents that wait for the node to reach the Final state.
		/// </summary>
		readonly WaitableEventQueue<DisposeEvent> _disposewaiters;
		readonly Lazy<ContingentMonitor> _monitor;
		readonly Lazy<ILocalContingentNode> _self;

		readonly Lazy<ContingentRoutingTable> _rt;
		/// <summary>
		/// Backing field for IsDisabled. It is also read by TransactAsync and StartInjection.
		/// </summary>
		bool _isdisabled;
		/// <summary>
		/// Manual switch for IO tracing, combined by OR with the IO trace flag.
		/// </summary>
		bool _showio;
		/// <summary>
		/// True while an assessment timeout is pending, so repeated AssessmentSchedule calls set
		/// only one timer.
		/// </summary>
		bool _wasassessmentscheduled;
		/// <summary>
		/// True while ReplicationWork is in flight, which keeps replications strictly sequential.
		/// </summary>
		bool _isreplicating;

		public string Tag => _sequence.ToString();

		/// <summary>
		/// Raised from a deferred worker rather than inline, with null event args.
		/// </summary>
		public event EventHandler StateChanged;

		#region Debugging & Diagnostics

		public string DebugState
			=> State.ToString();

		/// <summary>
		/// Each ShowX property checks its own trace flag type on every read, so trace switches take
		/// effect without restarting the node.
		/// </summary>
		protected bool Verbose
			=> ClassTrace.IsTraceEnabled(typeof(BRIVOTECConsensusNodeVerboseTraceFlag));

		protected bool ShowWarnings
			=> ClassTrace.IsTraceEnabled(typeof(BRIVOTECConsensusNodeWarningsTraceFlag));

		protected bool ShowLoading
			=> ClassTrace.IsTraceEnabled(typeof(BRIVOTECConsensusNodeLoadingTraceFlag));

		protected bool ShowReplication
			=> ClassTrace.IsTraceEnabled(typeof(ConsensusNodeReplicationTraceFlag));

		protected bool ShowSecurity
			=> ClassTrace.IsTraceEnabled(typeof(BRIVOTECConsensusSecurityTraceFlag));

		protected bool ShowInjections
			=> ClassTrace.IsTraceEnabled(typeof(BRIVOTECConsensusInjectionTraceFlag));

		protected bool ShowNotifications
			=> ClassTrace.IsTraceEnabled(typeof(BRIVOTECConsensusNotificationsTraceFlag));

		protected bool ShowSynchronization
			=> ClassTrace.IsTraceEnabled(typeof(BRIVOTECConsensusSynchronizationTraceFlag));

		protected bool ShowTasks
			=> ClassTrace.IsTraceEnabled(typeof(BRIVOTECConsensusTasksTraceFlag));

		protected bool ShowURN
			=> ClassTrace.IsTraceEnabled(typeof(BRIVOTECConsensusUrnTraceFlag));

		/// <summary>
		/// Setting this to false does not switch tracing off while the trace flag is enabled.
		/// </summary>
		public bool ShowIO
		{
			get => _showio || ClassTrace.IsTraceEnabled(typeof(ConsensusNodeIOTraceFlag));
			set => _showio = value;
		}

		protected bool ShowResolver
			=> ClassTrace.IsTraceEnabled(typeof(BRIVOTECConsensusNodeResolverTraceFlag));

		/// <summary>
		/// The state and event overrides extend the base flags with node-specific trace flags.
		/// </summary>
		protected override bool ShowState
			=> base.ShowState || ClassTrace.IsTraceEnabled(typeof(BRIVOTECConsensusNodeStateTraceFlag));

		protected override bool ShowEvents
			=> base.ShowEvents || ClassTrace.IsTraceEnabled(typeof(BRIVOTECConsensusEventsTraceFlag));

		public override string ToString()
			=> "ConsensusNode(" + NetworkName + ")";

		/// <summary>
		/// Logs the message together with the debug text of any certificates carried by
		/// CertificateMessage or StatusMessage. The tag identifies the call site.
		/// </summary>
		protected void TraceIO(Message message, bool sending, string tag)
		{
			// Only received messages are logged, and network status messages are always skipped.
			if(ShowIO && !sending && !(message is NetworkStatusMessage)) {
				var certificates = Enumerable.Empty<CubeNetCertificate>();

				// Certificates are gathered from whichever of the two message kinds carries them.
				// A message of any other type logs an empty certificate list.
				if(message is CertificateMessage cm &&
						cm.Certificates is IEnumerable<CubeNetCertificate> ce) {
					certificates = certificates.Concat(ce);
				} else if(message is StatusMessage sm &&
						sm.Certificates is IEnumerable<CubeNetCertificate> cf) {
					certificates = certificates.Concat(cf);
				}

				// Requests are marked Q and responses R in the trace line.
				var q = message.IsRequest
						? "Q"
						: "R";

				Trace(ShowIO, LogSeverity.Debug,
						tag + ": " +
						(sending
								? "<___" + q
								: q + "___>") + " [" + message
						+ "]:",
						certificates.Select(c => c.ToDebugString()).ToSeparatorList("\n"), message.ToDebugString());
			}
		}

		protected void Trace(string message)
			=> Trace(true, message);

		/// <summary>
		/// Writes a highlighted log entry whose header pads this node's ToString to 30 characters,
		/// followed by the message and any data objects.
		/// </summary>
		protected void Highlight(string message, params object[] data)
			=> Log.Create(LogSeverity.Highlight)
			.WithHeader("[{0,-30}] {1}", this, message)
			.WithData(data)
			.Submit();

		/// <summary>
		/// Logs a warning with the current stack trace. The message itself is dropped.
		/// </summary>
		protected void ReportUnexpectedMessage(Message message)
			=> Warning(true,
					"W4747-06: message [" + message
					+ "] was unexpected and ignored.", Log.GetStackTrace());

		#endregion
		#region Validation / ValidateX()

		/// <summary>
		/// The routing table is tagged with the network name so its log output can be told apart
		/// from other nodes.
		/// </summary>
		private ContingentRoutingTable ValidateRT()
		{
			var rt = new ContingentRoutingTable();
			rt.Tag = Address.NetworkName;
			return rt;
		}

		/// <summary>
		/// Builds the store from the security provider and manifest, so both abstract members must
		/// be usable on first access to CS.
		/// </summary>
		CubeNetCertificateStore ValidateCertificateStore()
		{
			CubeNetCertificateStore cs = new ContingentServerCertificateStore(NetworkSecurity, Manifest);
			cs.Tag = NetworkName;
			return cs;
		}

		/// <summary>
		/// Forwards the monitor's NodeSetChanged and NodeEntryChanged notifications into the event
		/// queue. They are therefore handled on the loop, not on the thread that raised them.
		/// </summary>
		ContingentMonitor ValidateContingentMonitor()
		{
			ContingentMonitor c = new ContingentMonitor(this);
			c.Tag = NetworkName;
			// Both subscriptions queue events instead of acting directly, so monitor callbacks
			// never modify node state outside the loop.
			c.NodeSetChanged += (sender, args) => QueueEvent<NodeSetChangedEvent>(new NodeSetChangedEvent());
			c.NodeEntryChanged += (sender, args) => QueueEvent<NodeEntryChangedEvent>(new NodeEntryChangedEvent((IContingentNodeMonitor)sender));
			return c;
		}

		/// <summary>
		/// Asks the monitor for the guard of this node's own address with Self disposition, then
		/// casts it to the local node interface.
		/// </summary>
		ILocalContingentNode ValidateSelf()
			=> (ILocalContingentNode)Contingent.GetNodeGuard(Address, GuardDisposition.Self);

		/// <summary>
		/// Issues an ordinary certificate for this node's address through
		/// ContingentCertificateFactory. Lazy runs this once, on the first read of
		/// InstanceCertificate.
		/// </summary>
		CubeNetCertificate ValidateInstanceCertificate()
		{
			CubeNetCertificate c;
			c = ContingentCertificateFactory.Issue(this, Address, CertificateDisposition.Ordinary);
			Trace(Verbose, LogSeverity.Debug, "M5231-12: using certificate [" + c + "]:", c.ToDebugString());

			return c;
		}

		[Obsolete]
		private IContingentManifest ValidateManifest()
			=> ContingentManifestCache
				.Instance
				.LookupContingent(ContingentName)
				.Result;

		#endregion
		#region Dispose Protocol

		/// <summary>
		/// The disposing flag is ignored: disposal is turned into a DisposeEvent, and the real
		/// teardown happens when the Final state is entered.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only a caller off the processing loop blocks until disposal completes. On the loop,
			// waiting would stall the thread that must handle the DisposeEvent.
			if(!WasDisposed) {
				var e = QueueEvent<DisposeEvent>(new DisposeEvent());
				if(!IsProcessing)
					e.Wait();
			}
		}

		#endregion

		#region Transact() / TransactAsync()

		[Obsolete("R5211-19: DISABLED: synchronous call path is no longer supported.")]
		public IEnumerable<Message> Transact(Message input)
			=> throw new NotSupportedException("R5211-19: DISABLED: synchronous call path is no longer supported.");

		/// <summary>
		/// Caller side of message handling. It must run off the processing loop, because it awaits
		/// a TransactEvent that the loop completes. Each returned message goes through OnBeforeSend
		/// before the array is returned.
		/// </summary>
		public async Task<Message[]> TransactAsync(Message input)
		{
			// Awaiting from inside the loop would wait on an event that the same loop has to
			// process.
			EnsureNotProcessing();
			TraceIO(input, false, "M4058-19");
			Message[] result;

			// A disabled node answers a request with NodeUnavailable without queuing anything.
			// Responses sent to a disabled node are still processed.
			if(_isdisabled && input.IsRequest) {
				result = SendDisabledMessage(input);
			} else {
				// The base implementation returns null, so without an override the context carries
				// no access ticket.
				var ticket = GetMessageTicket(input);

				// The context is disposed only after the TransactEvent finishes, so Transact and
				// its handlers may use it until then.
				using(var context = new TransactContext(this, input, ticket)) {
					result = await QueueEvent<TransactEvent>(new TransactEvent(context)).Task;
				}
			}

			// Every outgoing message, including the disabled reply, goes through OnBeforeSend.
			foreach(var output in result) {
				OnBeforeSend(output);
			}

			return result;
		}

		/// <summary>
		/// Builds a single TransmissionStatusMessage with NodeUnavailable, addressed back to the
		/// sender and echoing the request's timestamp as RequestTimestamp.
		/// </summary>
		private Message[] SendDisabledMessage(Message input)
		{
			var err
					= new TransmissionStatusMessage() {
						Sender = Address,
						Recipient = input.Sender,
						Timestamp = UniqueTimeSource.GetUniqueTime(),
						RequestTimestamp = input.Timestamp,
						StatusCode = TransmissionStatusCode.NodeUnavailable,
					};

			Message[] output = new TransmissionStatusMessage[] { err };
			return output;
		}

		#endregion

		#region Public [Not Interface] Methods

		/// <summary>
		/// Start and Stop do nothing here. Any lifecycle action has to come from an override.
		/// </summary>
		public virtual void Start()
		{
		}

		public virtual void Stop()
		{
		}

		#endregion

		#region IConsensusNode Interface

		/// <summary>
		/// Applies a captured distributed state to the URN and refresh monitor before persisting
		/// it. A state with a master list adds its key and reports this node's index in that list.
		/// A Discarded state removes the key and reports the discard.
		/// </summary>
		void IConsensusNode.CaptureMasterList(IDistributedState ds)
		{
			/// Update URN and RT if we can ...
			if(ds.State is ConsensusStateWithMasterList s) {
				InsertUrn(ds.Key);
				RefreshMonitor.Captured(s.ML, ds.LocalScore, s.ML.IndexOf(Address));
			} else if(ds.State is Discarded) {
				DeleteUrn(ds.Key);
				RefreshMonitor.Discarded(ds.Key);
			}

			// The record is written to the repository whatever the state, including states that
			// are neither kind.
			DSR.Write(ds);
		}

		/// <summary>
		/// Writes attachments through the repository with an anonymous call context, because
		/// CreateCallContext is called without a ticket.
		/// </summary>
		public IEnumerable<AttachResult>
		CaptureAttachments(IDistributedState ds, IEnumerable<AttachParameters> attachments)
		{
			var cctx = CreateCallContext();
			var results = DSR.WriteAttachments(ds, cctx, attachments);
			return results;
		}

		/// <summary>
		/// Reads with an anonymous call context, unlike Receive_QUERY, which uses the sender's
		/// ticket.
		/// </summary>
		public IEnumerable<AttachResult>
		ReadAttachments(IDistributedState ds, QueryParameters query)
		{
			var cctx = CreateCallContext();
			var results = DSR.ReadAttachments(ds, cctx, query);
			return results;
		}

		/// <summary>
		/// Updates the routing table for a remote node and returns true only when the table reports
		/// a change. A null routing or this node's own address leaves the table alone and returns
		/// false.
		/// </summary>
		public bool UpdateRemoteRoute(NetworkAddress address, RoutingVector routing)
		{
			var updated = false;

			// Our own route is set by UpdateLocalRoute whenever the URN changes, never from a
			// remote report.
			if(routing != null) {
				/// Local routing is updated outside of transact ...
				if(!Address.Equals(address)) {
					updated = RT.UpdateRoute(address, routing);
				}
			}

			// A changed route marks the member for delayed persistence through the write queue.
			if(updated) {
				ContingentMemberSetModified(address);
			}

			return updated;
		}

		/// <summary>
		/// Queues a pull replication. SynchronizeMaster pulls with a master observer, Secondary
		/// pulls with a secondary observer, and any other state throws. The returned task completes
		/// when ReplicationComplete finishes the queued event.
		/// </summary>
		public virtual Task<ConsensusReplicationResult> PullReplication(IDistributedState ds)
		{
			if(EnableReplication) {
				IReplicationObserver observer;
				var replctx = CreateReplicationContext(ds);

				// The observer type is chosen by the record's consensus state.
				if(ds.State is SynchronizeMaster) {
					observer = new MasterPullObserver(replctx);
				} else if(ds.State is Secondary) {
					observer = new SecondaryPullObserver(replctx);
				} else {
					throw new InvalidOperationException("E5211-08: bad state [" + ds?.State + "].");
				}

				// With push false the event's AddressList holds only the first master-list member.
				var trigger = new ReplicationBeginEvent(ds, false)
									  .WithObserver(observer);
				// The event runs on the loop and is then parked in the replication queue, so the
				// task can outlive this call by much longer than the queuing.
				var task = QueueEvent(trigger).Task;

				return task;
			} else {
				Warning(true, "W4756-16: CUBE node PULL replication [" + ds + "] not enabled.");
				return Task.FromResult(new ConsensusReplicationResult());
			}
		}

		/// <summary>
		/// Queues a push replication to every master-list member after the first. Each observer
		/// receives that member's last-modified time from the record.
		/// </summary>
		public virtual Task
		PushReplication(IDistributedState ds)
		{
			Task task;

			if(EnableReplication) {
				var replctx = CreateReplicationContext(ds);
				// Skip(1) leaves out the first entry, so for a list [A, B, C] observers are built
				// for B and C only. The Select is lazy and is enumerated by WithObservers.
				var observers = replctx.MasterList.Members.Skip(1)
						.Select(m => new PushReplicationObserver(replctx, m, ds.GetLastModified(m)));
				var trigger = new ReplicationBeginEvent(ds, true)
									  .WithObservers(observers);
				task = QueueEvent(trigger).Task;
			} else {
				Warning(true, "W4756-15: CUBE node PUSH replication [" + ds + "] not enabled.");
				task = Task.FromResult(new ConsensusReplicationResult());
			}

			return task;
		}

		#endregion

		#region Overriddables

		public virtual void RegisterTicket(IContingentAccessTicket ticket)
		{
		}

		/// <summary>
		/// Dispatches a received message by its runtime type. KeyMessage is tested first, so its
		/// subtypes never reach the later branches. A failure report is forwarded into the state
		/// cache. Whatever the type, an assessment is then scheduled.
		/// </summary>
		protected virtual void Transact(TransactContext context)
		{
			var message = context.Input;

			/// Request handling ...
			if(message is KeyMessage key) {
				ReceiveKeyMessage(context, key);
			} else if(message is StatusMessage status) {
				Receive_STATUS(context, status);
			} else if(message is CertificateMessage cert) {
				Receive_CERTIFICATE(context, cert);
			} else if(message is SynchronizeMessage synch) {
				Receive_SYNCHRONIZE(context, synch);
			} else if(message is FailureMessage report) {
				// The cache's dispatch returns outgoing messages, which are added to the
				// transaction's output.
				context.Send(DSM.Dispatch(new Report(report)));
			} else if(message != null) {
				Trace("W3945-03: message [" + message + "] was not accepted.");
			}

			// Runs even for ignored messages, so every transaction leads to at most one pending
			// assessment.
			AssessmentSchedule();
		}

		/// <summary>
		/// Converts an access ticket into an authorization ticket first. A null access ticket
		/// yields an anonymous one.
		/// </summary>
		protected DRATAVEL.Network.Abstract.IFunctionCallContext CreateCallContext(IContingentAccessTicket ticket)
			=> CreateCallContext(CreateAuthorizationTicket(ticket));

		/// <summary>
		/// Implemented by subclasses. A null ticket is allowed by default.
		/// </summary>
		protected abstract DRATAVEL.Network.Abstract.IFunctionCallContext CreateCallContext(DRATAVEL.Security.IAuthorizationTicket ticket = null);

		/// <summary>
		/// The handler is copied to a local before the null check, so a concurrent unsubscribe
		/// cannot leave a null delegate to invoke.
		/// </summary>
		protected override void OnStateChanged(StateBase sold, StateBase snew)
		{
			base.OnStateChanged(sold, snew);
			var handler = StateChanged;
			if(handler != null) {
				// Running the handler on the deferred worker keeps subscriber code off the
				// state-change path.
				DeferredCompletionWorker.Instance.QueueWork(() => handler(this, null));
			}
		}

		/// <summary>
		/// Entering a state triggers its work. Loading starts the database load, Ready records the
		/// start time, Shutdown stops assessments and begins shutdown, and Final disposes the base
		/// object and releases dispose waiters.
		/// </summary>
		protected override void OnEnterState(StateBase snew)
		{
			base.OnEnterState(snew);

			// Queuing the load, rather than running it here, lets the state change finish before
			// LoadDatabase mutates the URN and routing table.
			if(snew is Loading) {
				QueueEvent<LoadDatabaseStartEvent>(new LoadDatabaseStartEvent());
			} else if(snew is Injection) {
				// Reading the property issues the instance certificate through its Lazy if it has
				// not been issued yet.
				var c = InstanceCertificate;

			} else if(snew is Ready) {
				StartTime = UniqueTimeSource.GetUniqueTime();
				Trace(ShowLoading, "M3960-02: ready " + Urn.Count + " consensus-keys active.");
			} else if(snew is Shutdown) {
				// The pending assessment timer is cancelled so no AssessmentEvent fires after
				// shutdown begins.
				Timers.CancelTimeout("assessment");
				QueueEvent<ShutdownBeginEvent>(new ShutdownBeginEvent());
			} else if(snew is Final) {
				// Base disposal comes first, then every queued DisposeEvent is completed so
				// blocked Dispose callers return.
				base.Dispose(true);
				/// Complete any waiters ...
				_disposewaiters.Complete(null);
			}
		}

		/// <summary>
		/// Only leaving Ready is reported, as a warning.
		/// </summary>
		protected override void OnExitState(StateBase sold)
		{
			base.OnExitState(sold);

			if(sold is Ready) {
				Warning(true, "W5232-03: @OnExitState leaving the [Ready] state ...");
			}
		}

		#endregion

		#region Event Handlers

		///
		/// We must do this asynchronously since we can't update
		/// the URN or RT collections in a transaction.
		///
		private void ProcessLoadDatabaseStart(LoadDatabaseStartEvent e)
		{
			// Any failure, or an unexpected state, becomes an ErrorEvent or an unhandled-event
			// report, and LoadDatabaseCompleteEvent is not queued. The node then stays in Loading.
			try {
				if(State is Loading) {
					LoadDatabase();
					QueueEvent<LoadDatabaseCompleteEvent>(new LoadDatabaseCompleteEvent());
				} else {
					ReportUnhandledEvent(e);
				}
			} catch(Exception error) {
				QueueEvent<ErrorEvent>(new ErrorEvent(error));
			}
		}

		private void ProcessLoadDatabaseComplete(LoadDatabaseCompleteEvent e)
		{
			// Reports loading to the refresh monitor with the final address and routing before
			// OnLoadingCompleted moves the node on, which by default means Injection.
			try {
				if(State is Loading) {
					RefreshMonitor.LoadingCompleted(Address, Routing);
					OnLoadingCompleted();
				} else {
					ReportUnhandledEvent(e);
				}
			} catch(Exception error) {
				QueueEvent<ErrorEvent>(new ErrorEvent(error));
			}
		}

		private void ProcessNodeSetChanged(NodeSetChangedEvent e)
		{
			OnNodeSetChanged();
		}

		private void ProcessNodeEntryChanged(NodeEntryChangedEvent e)
		{
			// A failing entry update is both logged and turned into an ErrorEvent.
			try {
				OnNodeEntryChanged(e.Entry);
			} catch(Exception error) {
				Warning(true, "W5214-04: node changed event processing error:", error);
				QueueEvent<ErrorEvent>(new ErrorEvent(error));
			}
		}

		/// <summary>
		/// Only Recovery advances to Ready on this event. In any other state it is reported as
		/// unhandled.
		/// </summary>
		private void ProcessContingentSynchronized(ContingentSynchronizedEvent e)
		{
			if(State is Recovery) {
				SetState(new Ready());
			} else {
				ReportUnhandledEvent(e);
			}
		}

		/// <summary>
		/// Runs the synchronous Transact on the loop and hands its output to the waiting
		/// TransactAsync through the event.
		/// </summary>
		private void ProcessTransact(TransactEvent e)
		{
			Exception error = null;
			var context = e.Parameters;

			// Result is set only on success. On failure the event completes with the exception
			// instead.
			try {
				Transact(context);
				e.Result = context.Output.ToArray();
			} catch(Exception ex) {
				error = ex;
			}

			e.Complete(error);
		}

		/// <summary>
		/// Puts the request in the replication queue and tries to start it. If the queue does not
		/// take the event, it completes at once, carrying any exception raised here.
		/// </summary>
		private void ProcessReplicationBegin(ReplicationBeginEvent e)
		{
			var queued = false;
			Exception error = null;

			try {
				// ReplicationFlush starts the event only if no other replication is running.
				queued = _replqueue.Enqueue(e);
				ReplicationFlush();
			} catch(Exception ex) {
				error = ex;
			}

			// A queued event is completed later by ReplicationComplete, not here.
			if(!queued) {
				e.Complete(error);
			}
		}

		private void ProcessReplicationComplete(ReplicationCompleteEvent e)
		{
			// The finished event is completed before the flag is cleared, and the next queued
			// replication starts right after.
			ReplicationComplete(e.Trigger, e.Error);
			_isreplicating = false;
			ReplicationFlush();
		}

		/// <summary>
		/// Only the first disposal, made outside Shutdown and Final, parks its event and moves the
		/// node to Shutdown. A DisposeEvent that arrives during Shutdown or after Final completes
		/// at once without waiting.
		/// </summary>
		private void ProcessDispose(DisposeEvent e)
		{
			var queued = false;

			if(!(State is Final) && !(State is Shutdown)) {
				queued = _disposewaiters.Enqueue(e);
				SetState(new Shutdown());
			}

			if(!queued) {
				e.Complete();
			}
		}

		/// <summary>
		/// Delegates to ShutdownWork, whose base version immediately queues ShutdownCompleteEvent.
		/// </summary>
		private void ProcessShutdownBegin(ShutdownBeginEvent e)
		{
			if(State is Shutdown) {
				ShutdownWork();
			} else {
				ReportUnhandledEvent(e);
			}
		}

		/// <summary>
		/// Shutdown is the only state that moves to Final. Entering Final releases the dispose
		/// waiters.
		/// </summary>
		private void ProcessShutdownComplete(ShutdownCompleteEvent e)
		{
			if(State is Shutdown) {
				SetState(new BRIVOTEC.Consensus.ConsensusNode.Final());
			} else {
				ReportUnhandledEvent(e);
			}
		}
		#endregion

		#region Management

		/// Call anytime URN changes
		private void UpdateLocalRoute()
		{
			// Publishes our current URN routing as our own route. Only a real change marks our
			// member record for persistence.
			if(RT.UpdateRoute(Address, Urn.Routing)) {
				ContingentMemberSetModified(Address);
			}
		}

		/// <summary>
		/// Urn.Insert returns false for a key that is already present, and then the routing update
		/// and debug capture are skipped.
		/// </summary>
		private void InsertUrn(ConsensusKey key)
		{
			if(Urn.Insert(key)) {
				Trace(ShowURN, LogSeverity.Debug,
						"M5211-01: URN insert " + key.To7String() + " now " + Urn.Count + " key(s).");
				UpdateLocalRoute();
				RoutingVectorDebugMonitor.Capture(this);
			}
		}

		/// <summary>
		/// Mirrors InsertUrn. Deleting an absent key does nothing.
		/// </summary>
		private void DeleteUrn(ConsensusKey key)
		{
			if(Urn.Delete(key)) {
				Trace(ShowURN, LogSeverity.Debug,
						"M5211-01: URN delete " + key.To7String());
				UpdateLocalRoute();
				RoutingVectorDebugMonitor.Capture(this);
			}
		}

		#endregion

		/// <summary>
		/// By default loading leads straight to Injection, or to Disabled when the node is
		/// disabled.
		/// </summary>
		protected virtual void OnLoadingCompleted()
			=> StartInjection();

		private bool GetIsStarted()
			=> !(State is Stopped) && !(State is Initial);

		/// <summary>
		/// Loads setup data, feeding each stored consensus key and contingent member to the two
		/// callbacks. It then adds our own address key and sets the URN version from the stored
		/// routing version. This runs only from Loading.
		/// </summary>
		private void LoadDatabase()
		{
			// The callbacks run during this call, so the URN already holds the stored keys when
			// our own key is inserted next.
			SetupData
					= Database.LoadNode(Address,
							LoadConsensusKeyFromDB, LoadContingentMemberFromDatabase);

			/// Insert our address as the first entry ...
			InsertUrn(BRIVOTEC.Consensus.Factory.ConsensusKeyFactory.FromNetworkAddress(Address));

			Trace(ShowLoading, "M3960-03: found "
					+ Urn.Count + " consensus key(s), routing-version " + SetupData.RoutingVersion + ":", new { SetupData }.ToDebugString());

			// The version is set after all inserts, so the stored routing version replaces any
			// version bump the inserts caused.
			Urn.Version = SetupData.RoutingVersion;
			RoutingVectorDebugMonitor.Check(this);
		}

		/// <summary>
		/// Inserts one stored key straight into the URN, without a routing update per key, and
		/// reports it to the refresh monitor. A duplicate is logged and skipped. A call outside
		/// Loading throws.
		/// </summary>
		private void LoadConsensusKeyFromDB(BRIVOTEC.Consensus.Data.Persistent.ConsensusKeySetupData masterdata)
		{
			if(State is Loading) {
				var h = masterdata.Key;
				if(Urn.Insert(h)) {
					Trace(ShowURN, LogSeverity.Debug,
							"M5211-01: URN insert " + h.To7String() + " now " + Urn.Count + " key(s).");
					RefreshMonitor.Detected(masterdata);
				} else {
					Warning(true, "W5212-04: duplicate consensus-key " + h + " ignored (duplicate).");
				}
			} else {
				throw new InvalidOperationException("E3957-02: loading not allowed in state [" + State + "].");
			}
		}

		/// <summary>
		/// Restores one stored member into its node guard. When both a network name and a public
		/// key are stored, the address is recomputed from them instead of using the stored one.
		/// </summary>
		private void LoadContingentMemberFromDatabase(BRIVOTEC.Consensus.Data.Persistent.ContingentMemberSetupData data)
		{
			CubeNetPublicKeyInfo t = null;

			Trace(true, LogSeverity.Debug, "Q5240-07: load contingent member "
					+ data.NetworkName.Quote() + " (" + data.LNA + "):",
					BERNode.Parse(data.SubjectPublicKeyInfo).ToPrettyString(), data.ToDebugString());

			// The raw key bytes are run through the security provider before use.
			if(data.SubjectPublicKeyInfo != null) {
				t = new RawPublicKeyInfo(data.SubjectPublicKeyInfo);
				t = NetworkSecurity.LoadPublicKey(t);
			}

			// Without both name and key, the stored LNA is used unchanged to find the guard.
			if(data.NetworkName != null && t != null) {
				data.LNA = NetworkAddressManager.ComputeAddress(data.NetworkName, t);
			}

			var member = Contingent.GetNodeGuard(data.LNA, GuardDisposition.KnownMember);
			member.LoadMember(data);
		}

		/// <summary>
		/// Turns the intent bit flags into booleans. For example, an intent of Injection|Join sets
		/// Injection and Join true and leaves Recovery and Meshing false.
		/// </summary>
		static StatusIndicators GetStatusIndicators(BRIVOTEC.Consensus.Messages.StatusMessage status)
			=> new StatusIndicators() {
				IsResponse = status.IsResponse,
				Injection = (status.Intent & StatusIntent.Injection) != 0,
				Recovery = (status.Intent & StatusIntent.Recovery) != 0,
				Meshing = (status.Intent & StatusIntent.Meshing) != 0,
				Join = (status.Intent & StatusIntent.Join) != 0,
			};

		/// <summary>
		/// Handles every STATUS message. Certificates are imported first, so the intent handlers
		/// can rely on them, and the sender's node state is recorded. Each intent flag then runs
		/// its own handler, so one message can carry several intents. Routing is applied only from
		/// known members.
		/// </summary>
		private void Receive_STATUS(TransactContext context, BRIVOTEC.Consensus.Messages.StatusMessage status)
		{
			var si = GetStatusIndicators(status);

			Trace(ShowInjections, LogSeverity.Debug, "M5209-05: ====> STATUS receive" + status.Intent + " in state ["
					+ State + "] ...",
					new {
						token = context.Node.Address, status, statusSOCMID = status.SOCMID, contingentSOCMID = Contingent.SOCMID, si
					}.ToDebugString(),
					Contingent.ToDebugString(rt: null));

			// A certificate that fails validation throws here, which aborts the whole transaction
			// before any intent is handled.
			ImportCertificates(status);

			context.Node.ReceiveNodeState(status.SenderNodeState);

			// The flags are checked in a fixed order: injection, recovery, meshing, join.
			if(si.Injection) {
				Receive_INJECTION(context, status);
			}

			if(si.Recovery) {
				Receive_RECOVERY(context, status);
			}

			if(si.Meshing) {
				Receive_MESHING(context, status);
			}

			// A join request is answered through SendToNetwork rather than the transaction output.
			// A join response only updates the node guard.
			if(si.Join) {
				if(si.IsResponse) {
					context.Node.ReceiveJoinResponse();
				} else {
					SendJoinResponse(context.Node, status);
				}
			}

			var routing = status.Routing;
			// Routing from a non-member is ignored.
			if(routing != null) {
				if(context.Node.IsMember) {
					UpdateRemoteRoute(status.Sender, routing);
				}
			}
		}

		protected virtual void OnNodeJoined(TransactContext context)
		{
		}

		protected virtual void OnBeforeSend(Message message)
		{
			TraceIO(message, true, "M4058-20");
		}

		/// <summary>
		/// Stores the flag, then adjusts state. Ready moves to Disabled when disabling. In other
		/// states only the flag changes, and StartInjection reads it later.
		/// </summary>
		private void SetDisabled(bool isdisabled)
		{
			_isdisabled = isdisabled;

			if(State is Ready) {
				if(isdisabled) {
					SetState(new Disabled());
				}
			} else if(State is Disabled) {
				if(!isdisabled) {
					throw new NotImplementedException("E4069-12: TODO: reenable node.");
				}
			}
		}

		#region Routing

		protected virtual void OnNodeSetChanged()
		{
			DebugVerifier.Assert(IsProcessing);
		}

		/// <summary>
		/// Any change to a node entry queues that member's record for persistence.
		/// </summary>
		protected virtual void OnNodeEntryChanged(IContingentNodeMonitor guard)
		{
			ContingentMemberSetModified(guard.Address);
		}
		#endregion

		#region Injection

		/// <summary>
		/// Builds a status message to one node, carrying our routing and the node's state. Meshing
		/// and injection intents include every certificate in our store. A join intent includes the
		/// contingent's SOCMID.
		/// </summary>
		protected BRIVOTEC.Consensus.Messages.StatusMessage CreateStatusMessage(IContingentNodeMonitor node, StatusIntent intent = StatusIntent.None)
		{
			var status = new BRIVOTEC.Consensus.Messages.StatusMessage();

			status.Timestamp = TimestampFactory.GetNextTimestamp();
			status.Recipient = node != null
					? node.Address
					: null;
			status.Sender = Address;
			status.SenderNodeState = node.NodeState;

			status.Intent = intent;

			// Certificates are added for Meshing or Injection even when other bits are also set.
			if((intent & StatusIntent.Meshing) != 0 ||
					(intent & StatusIntent.Injection) != 0) {
				status.Certificates = CS.GetAllCertificates().ToArray();
			}

			if((intent & StatusIntent.Join) != 0) {
				status.SOCMID = Contingent.SOCMID;
			}

			// Routing is always included, so every status message can update the receiver's
			// routing table.
			status.Routing = Routing;
			return status;
		}

		private void ImportCertificates(BRIVOTEC.Consensus.Messages.StatusMessage status)
		{
			// Only an array of certificates is imported. Any other collection type is skipped.
			if(status.Certificates is CubeNetCertificate[] certificates) {
				ImportCertificates(certificates);
			}
		}

		/// <summary>
		/// A null array imports nothing. The first rejected certificate throws and leaves the rest
		/// unimported.
		/// </summary>
		private void ImportCertificates(params CubeNetCertificate[] certificates)
		{
			if(certificates != null) {
				foreach(CubeNetCertificate c in certificates) {
					ImportCertificate(c);
				}
			}
		}

		/// <summary>
		/// Validates a certificate and registers it in the store, throwing BadCertificateException
		/// unless validation returns Validated.
		/// </summary>
		private void ImportCertificate(CubeNetCertificate certificate)
		{
			CertificateValidationResult r;

			if((r = NetworkSecurity.ValidateCertificate(certificate)) != CertificateValidationResult.Validated) {
				throw new BadCertificateException("E4068-13: certificate [" + certificate
						+ "] was not accepted (" + r + ").");
			}

			// RegisterCertificate returns true only for a newly added certificate, so re-imports
			// are not traced.
			if(CS.RegisterCertificate(certificate)) {
				Trace(ShowSecurity, LogSeverity.Debug,
						"M4747-08: certificate ["
						+ certificate.Subject + "] import:", certificate.ToDebugString());
			}
		}

		internal CubeNetCertificate IssueCertificate(Subject subject,
				CertificateDisposition disposition = CertificateDisposition.Ordinary)
		{
			DebugVerifier.Assert(false);

			/// Check for already existing ...
			var t = CS.LookupCertificate(subject, InstanceSubject);

			if(t == null || t.Disposition != disposition) {
				/// Check validate subject's public key ...
				if(!Manifest.IsAcceptableNodeSigner(subject.PublicKey)) {
					throw new ApplicationException("E5218-07: certificate subject [" + subject + "] was not acceptable.");
				}

				var c = NetworkSecurity.CreateCertificate(InstanceKeyPair,
						subject, disposition, null);
				Trace(true, LogSeverity.Highlight, "R4750-05: network-certificate for "
						+ subject.NetworkName + " issued.");
				CUBESecurityMonitor.Report(SecurityEventCode.NodeContingentCertIssued,
						c, this);

				CS.RegisterCertificate(c);
				t = c;
			}

			return t;
		}

		/// This should only be done on initial load ...
		private void IssuePeerCertificates()
		{
			var guards = Contingent.Nodes.Where(n => n.IsCertificateOutstanding);

			foreach(var guard in guards) {
				IssueCertificate(guard.Subject);
			}
		}

		#endregion

		#region Assessment

		/// <summary>
		/// Schedules one AssessmentEvent shortly after the call. Further calls before it fires are
		/// absorbed by the flag. This must be called on the loop.
		/// </summary>
		protected void AssessmentSchedule()
		{
			EnsureIsProcessing();

			if(!_wasassessmentscheduled) {
				_wasassessmentscheduled = true;
				// The timeout is named "assessment" so that entering Shutdown can cancel it by
				// name.
				Timers.SetTimeout("assessment", .1, () => QueueEvent<AssessmentEvent>(new AssessmentEvent()));
			}
		}

		/// <summary>
		/// The flag is cleared before the work runs, so an AssessmentSchedule made during the work
		/// sets a new timer.
		/// </summary>
		private void ProcessAssessment(AssessmentEvent e)
		{
			_wasassessmentscheduled = false;
			AssessmentWork();
		}

		/// <summary>
		/// Lets the assessor compute node actions, then advances state from our own node state.
		/// From Injection, a Recovered node moves to Recovery. From Injection or Recovery, an
		/// Operational node moves to Ready.
		/// </summary>
		private void AssessmentWork()
		{
			EnsureIsProcessing();
			var a = new ContingentAssessor(this);
			a.ComputeActions();

			// The two checks use separate conditions, so each state change depends on
			// Self.NodeState after ComputeActions.
			if(State is Injection && Self.NodeState == BRIVOTEC.Consensus.Data.Persistent.ContingentNodeState.Recovered) {
				SetState(new Recovery());
			}

			if((State is Injection || State is Recovery) && Self.NodeState == BRIVOTEC.Consensus.Data.Persistent.ContingentNodeState.Operational) {
				SetState(new Ready());
			}
		}

		private void AssessmentWork001()
		{
			Trace(true, LogSeverity.Debug, "R5233-07: @AssessmentWork in [" + State + "] ...",
					Contingent.ToDebugString(rt: null));

			var nodes = Contingent.Nodes.ToArray();

			foreach(var e in nodes) {
				if(e.IsTimedOut) {
					e.ReportFailed(new TimeoutException("E5233-10: timeout out in state " + e.DebugState + "."));
				}
			}

			if(nodes.All(e => e.IsLocal || e.IsConnected || e.IsUnreachable)) {
				Self.StartInjection();
				/// if Meshing is called immediately, before the next receive, we don't get the meshing messages ..
				InjectionBegin();
			}

			if(nodes.All(e => e.IsInjectionReady)) {
				///
				/// Ready for Meshing UPGRADE ...
				///
				foreach(var guard in nodes.Where(g => !g.IsLocal && g.IsInjectionReady)) {
					var message = CreateStatusMessage(guard, StatusIntent.Meshing);
					SendToNetwork(message);
				}
			}
		}

		#endregion

		/// <summary>
		/// Thin pass-through to the monitor, with Unspecified disposition by default.
		/// </summary>
		internal IContingentNodeMonitor GetNodeGuard(NetworkAddress address, GuardDisposition disposition = GuardDisposition.Unspecified)
			=> Contingent.GetNodeGuard(address, disposition);

		/// <summary>
		/// Answers whether an address's public key is an accepted node signer. The manifest is
		/// asked only on the first call for each address, and later calls reuse the cached answer.
		/// </summary>
		internal bool IsContingentNode(NetworkAddress address)
		{
			lock(_contingentnodelnas) {
				AddressStatus s;

				// On a miss, the manifest decision is computed, logged once and cached under the
				// lock.
				if(!_contingentnodelnas.TryGetValue(address, out s)) {
					s = new AddressStatus() {
						LastUpdated = DateTime.UtcNow,
						IsNodeSigner = Manifest.IsAcceptableNodeSigner(address.PublicKey)
					};

					Trace(true, LogSeverity.Information,
							"R5218-02: CUBE contingent " + ContingentName + " node "
							+ address.ToPrintableString() + " public key "
							+ address.PublicKey?.KeyIdentifier?.To7String()
							+ ((s.IsNodeSigner) ? "" : " NOT") + " accepted.",
							 address.PublicKey?.KeyCertificate?.ToPrintableString(), address.PublicKey.ToDebugString(),
							Log.GetStackTrace());

					_contingentnodelnas.Add(address, s);
				}

				// The cached status keeps its first answer, so a later manifest change is not
				// reflected for that address.
				return s.IsNodeSigner;
			}
		}

		#region Service Status Protocol

		/// <summary>
		/// The request carries only a recipient. Sender and timestamp are left to SendToNetwork.
		/// </summary>
		internal void SendServiceStatusRequest(IContingentNodeMonitor guard)
		{
			var msg = new ServiceStatusMessage();
			msg.Recipient = guard.Address;
			SendToNetwork(msg);
		}

		/// <summary>
		/// Always replies with a ServiceStatusMessage that echoes the request timestamp and
		/// schedules an assessment, even when no node guard matched the sender. It always returns
		/// true.
		/// </summary>
		protected bool ReceiveServiceStatusRequest(TransactContext context, ServiceStatusMessage request)
		{
			var node = context.Node;
			var from = request.Sender;

			/// We expect this to be contingent node check message ...
			if(node != null) {
				node.ReceiveServiceStatusRequest(request);
			} else {
				Trace(true, LogSeverity.Debug,
						"R5246-11: CUBE service status from "
						+ NetworkAddressConverter.ToDisplayString(from)
						+ " (" + from + ") was not accepted.");
			}

			// The reply goes into the transaction output, not straight to the network.
			var m = new ServiceStatusMessage();
			m.RequestTimestamp = request.Timestamp;
			m.Recipient = from;
			m.Sender = Address;
			context.Send(m);
			AssessmentSchedule();
			return true;
		}

		#endregion

		#region Injection Protocol

		private void InjectionBegin()
		{
			/// We don't need to send requests to nodes that have sent us Cert's previously
			/// since they are all by now, positively, registered with the other nodes.
			/// Meshing will ensure all get the proper set ...
			foreach(var node in Contingent.Nodes
					.Where(e => !e.IsLocal && e.IsConnected && !e.WasCertReceived)) {
				node.InjectionRequest();
			}
		}

		/// <summary>
		/// Builds an injection status, which carries all our certificates, and sends it straight to
		/// the network.
		/// </summary>
		internal void SendInjectionRequest(IContingentNodeMonitor guard)
		{
			var message = CreateStatusMessage(guard, StatusIntent.Injection);
			SendToNetwork(message);
		}

		/// <summary>
		/// Picks the state from the disabled flag: Injection normally, Disabled when disabled.
		/// </summary>
		protected void StartInjection()
		{
			if(!_isdisabled) {
				SetState(new Injection());
			} else {
				SetState(new Disabled());
			}
		}

		/// <summary>
		/// Answers an injection request with every certificate in our store. If the guard rejects
		/// the injection, a CertificateRejected failure report is sent instead, with the pruned
		/// exception message.
		/// </summary>
		private void Receive_INJECTION(TransactContext context, BRIVOTEC.Consensus.Messages.StatusMessage status)
		{
			Message response;
			var node = context.Node;

			DebugVerifier.Assert((status.Intent & StatusIntent.Injection) != 0);

			// The guard is updated before the reply is built, so a failing ReceiveInject means no
			// certificates are sent.
			try {
				node.ReceiveInject();
				var m = new CertificateMessage();
				m.RequestTimestamp = status.Timestamp;
				m.Recipient = node.Address;
				m.Sender = Address;
				m.Certificates = CS.GetAllCertificates().ToArray();
				response = m;
			} catch(Exception ex) {
				ex = ex.PruneToSignificant();
				Warning(true, "W4745-02: injection request from " + node.Address.NetworkName + " failed:", ex);
				response = MessageFactory.CreateFailureReport(this,
						status,
						FailureReasonCode.CertificateRejected,
						ex.Message);
			}

			context.Send(response);
		}

		private BRIVOTEC.Consensus.Messages.CertificateMessage AcceptInjection001(IContingentNodeMonitor node, StatusMessage status)
		{
			var subject = node.Subject;
			var cs = new List<CubeNetCertificate>();
			var nc = IssueCertificate(subject, CertificateDisposition.Ordinary);
			cs.Add(nc);

			cs.Add(CS.LookupSubjectCertificate(InstanceSubject));
			cs.AddRange(CS.GetPeerCertificates(InstanceSubject));
			var r = new BRIVOTEC.Consensus.Messages.CertificateMessage();
			r.RequestTimestamp = status.Timestamp;
			r.Recipient = node.Address;
			r.Sender = Address;
			r.Certificates = cs.ToArray();
			Trace(true, LogSeverity.Debug, "M4061-02: CUBE consensus NODE certificate for [" + subject + "] signer ["
					+ InstanceSubject + "] created:", r.ToDebugString());
			node.ReceiveInject();
			return r;
		}

		/// <summary>
		/// Imports every certificate first. If one is rejected, the guard is not told the
		/// certificates arrived.
		/// </summary>
		private void Receive_CERTIFICATE(TransactContext context, BRIVOTEC.Consensus.Messages.CertificateMessage message)
		{
			ImportCertificates(message.Certificates);
			context.Node.ReceiveCertificate();
		}

		private void StartMeshingIfAppropriate(TransactContext context)
		{
			var ready = true;
			var guards = new List<IContingentNodeMonitor>();

			foreach(var guard in Contingent.Nodes.Where(e => !e.IsLocal)) {
				if(guard.IsInjectionReady) {
					guards.Add(guard);
				} else {
					ready = false;
					break;
				}
			}

			if(ready && guards.Any()) {
				Trace(true, LogSeverity.Information, "M5231-02: ***** READY for MESHING clique "
						+ Contingent.SOCMID.To7String() + " *****");
				foreach(var guard in guards) {
					SendStatusMesh(context, guard);
				}
			}
		}
		#endregion

		#region Meshing Protocol

		/// <summary>
		/// Sends a meshing status with all our certificates. Here the certificates and intent are
		/// set after CreateStatusMessage rather than passed to it.
		/// </summary>
		internal void SendMeshingRequest(ContingentNodeMonitor guard)
		{
			var certs = CS.GetAllCertificates().ToArray();
			var msg = CreateStatusMessage(guard);
			msg.Certificates = certs;
			msg.Intent = StatusIntent.Meshing;
			SendToNetwork(msg);
		}

		/// <summary>
		/// The guard records the meshing status whether it is a request or a response. Only a
		/// request gets a reply, which stops two nodes from bouncing meshing messages forever.
		/// </summary>
		private void Receive_MESHING(TransactContext context, BRIVOTEC.Consensus.Messages.StatusMessage status)
		{
			context.Node.ReceiveMeshing(status);

			if(status.IsRequest) {
				var s = CreateStatusMessage(context.Node);
				s.Certificates = CS.GetAllCertificates().ToArray();
				s.RequestTimestamp = status.Timestamp;
				s.Intent = StatusIntent.Meshing;
				context.Send(s);
			}
		}

		private void SendStatusMesh(TransactContext context, IContingentNodeMonitor recipient)
		{
			var message = CreateStatusMessage(recipient);
			message.Certificates = CS.GetAllCertificates().ToArray();
			message.Intent = StatusIntent.Meshing;
			context.Send(message);
		}

		private bool IsMeshingComplete()
		{
			/// Check that we have received mesh statuses from all other nodes, at least once ...
			return Contingent
					.Nodes
					.Where(e => !e.IsLocal).All(e => e.IsMeshed);
		}
		#endregion

		#region Recovery Protocol

		/// <summary>
		/// Asks a node for everything after the last recorded timestamp for it, so the peer answers
		/// with keys changed after that point.
		/// </summary>
		internal void SendRecoveryRequest(IContingentNodeMonitor node)
		{
			var status = CreateStatusMessage(node);
			status.Intent = StatusIntent.Recovery;
			status.LastRTS = node.LastRTS;
			SendToNetwork(status);
		}

		/// <summary>
		/// Copies the timestamp and lost keys from the message. A missing list becomes an empty
		/// array so callers can iterate it safely.
		/// </summary>
		private SynchronizationData ValidateSynchronization(SynchronizeMessage message)
		{
			var result = new SynchronizationData();
			result.LastTimestamp = message.Last;
			result.LostConsensusKeys = message.Lost ?? new BRIVOTEC.Consensus.Data.ConsensusKey[0];
			return result;
		}

		/// <summary>
		/// Logs each lost key without applying it, then hands the data to the guard, which decides
		/// whether the node counts as synchronized.
		/// </summary>
		private void ApplySynchronization(IContingentNodeMonitor node, SynchronizationData data)
		{
			var applied = 0;

			foreach(var key in data.LostConsensusKeys) {
				Trace(true, LogSeverity.Debug,
						"R5236-03: @ApplySynchronization: ignore delete from [" + node + "].");
			}

			// The guard's IsSynchronized, read next, reflects the data just received.
			node.SynchronizationReceived(data);

			if(!node.IsSynchronized) {
				Trace(ShowSynchronization, "M5216-09: SSSSS apply " + Address.NetworkName + " <- "
						+ node.Address.NetworkName + " applied " + applied
						+ " of " + data.LostConsensusKeys.Length + ", now " + Urn.Count + " keys in urn.");
			} else {
				Trace(ShowSynchronization, "M5216-10: SSSSS ready " + Address.NetworkName + " <- "
						+ node.Address.NetworkName + " completed.");
			}
		}

		/// Caller must be set in a [NodeMonitor_Actions] transaction.
		private void Receive_RECOVERY(TransactContext context, StatusMessage status)
		{
			SynchronizationData data;
			SynchronizeMessage resultMessage;
			var guard = context.Node;

			DebugVerifier.Assert((status.Intent & StatusIntent.Recovery) != 0);

			// Reads from the database what the peer lost after its LastRTS. The reply always
			// carries the result, even when it is empty.
			data = Database.Synchronize(Address, guard.Address, status.LastRTS);

			// An empty list means the peer is up to date, so its recovery ends here. Otherwise the
			// peer is expected to ask again.
			if(data.LostConsensusKeys.Any()) {
				Trace(ShowSynchronization, "M5216-10: RRRRR synch " + Address.NetworkName
						+ " -> " + status.Sender.NetworkName + " after " + status.LastRTS.ToString("O")
						+ " push " + data.LostConsensusKeys.Length + " lost key(s) ...");
			} else {
				Trace(ShowSynchronization, "M5216-11: RRRRR ready " + Address.NetworkName
						+ " -> " + status.Sender.NetworkName + " after " + status.LastRTS.ToString("O")
						+ " completed.");
				guard.EndRecovery();
			}

			// The reply carries our routing, the last timestamp and the lost keys, and echoes the
			// request timestamp.
			resultMessage = new SynchronizeMessage();
			resultMessage.RequestTimestamp = status.Timestamp;
			resultMessage.Recipient = guard.Address;
			resultMessage.Sender = Address;
			resultMessage.Last = data.LastTimestamp;
			resultMessage.Lost = data.LostConsensusKeys;
			resultMessage.Routing = Routing;
			context.Send(resultMessage);
		}

		private void TryEnterOperational()
		{
			if(State is Recovery
					&& Contingent.Members.All(e => e.IsOperational)
					&& ContingentValidator.IsContingentComplete(Manifest, Contingent.Members)) {
				SetState(new Ready());
			}
		}

		private bool IsRecoveryCompleted()
		{
			return Contingent
					.Members
					.Where(e => !e.IsLocal).All(e => e.IsOperational);
		}

		/// <summary>
		/// In Recovery this applies the data and asks the same node again until its guard reports
		/// it synchronized, which drives a request-and-reply loop. In Ready it answers with a
		/// status carrying our routing. In any other state it warns and ignores the message.
		/// </summary>
		private void Receive_SYNCHRONIZE(TransactContext context, SynchronizeMessage message)
		{
			BRIVOTEC.Consensus.Messages.StatusMessage response = null;
			var node = context.Node;

			if(State is Recovery) {
				var sr = ValidateSynchronization(message);

				if(sr != null) {
					ApplySynchronization(node, sr);
				} else {
					Warning(true, "W4747-05: synchronization data missing or invalid.");
				}

				// Repeating the recovery request after each reply is what pulls the remaining data
				// page by page.
				if(!node.IsSynchronized) {
					SendRecoveryRequest(context.Node);
				}
			} else if(State is Ready) {
				// CreateStatusMessage already sets Routing, so the line after it writes the same
				// value again.
				response = CreateStatusMessage(node);
				response.Routing = Routing;
			} else {
				Warning(true, "W4770-14: @Receive_SYNCHRONIZE not in state [" + State + "].");
				ReportUnexpectedMessage(message);
			}

			if(response != null) {
				context.Send(response);
			}
		}

		#endregion

		#region Join Protocol

		/// <summary>
		/// A Join intent makes CreateStatusMessage include our SOCMID.
		/// </summary>
		internal void SendJoinRequest(IContingentNodeMonitor node)
		{
			var status = CreateStatusMessage(node, StatusIntent.Join);
			SendToNetwork(status);
		}

		/// <summary>
		/// The response echoes the request timestamp and sends the SOCMID. It goes straight to the
		/// network, not into the transaction output.
		/// </summary>
		private void SendJoinResponse(IContingentNodeMonitor node, BRIVOTEC.Consensus.Messages.StatusMessage request)
		{
			var response = CreateStatusMessage(node);
			response.RequestTimestamp = request.Timestamp;
			response.Intent = StatusIntent.Join;
			response.SOCMID = Contingent.SOCMID;
			SendToNetwork(response);
		}
		#endregion

		#region KeyMessage Specializations

		///
		/// Develop a lock for not only the specified consensus token,
		/// but any token that is needed to execute this transaction.
		///
		/// Since we are in the transport thread, we cannot call back
		/// to that thread, so perform a queue service to the node,
		/// and wait for it (or an asynchronous completion).
		///
		private void ReceiveKeyMessage(TransactContext context, KeyMessage message)
		{
			// A missing key throws ArgumentException, which fails the whole transaction.
			CheckArgument(message.Key != null, "E4082-01: message [" + message + "] consensus-key required.");

			// Key messages are handled only in Ready. Any other state gets a NodeUnavailable
			// failure report.
			if(State is Ready) {
				// The state record is fetched from the cache first, then locked with Acquire for
				// the length of the handling.
				var ds = DSM.Acquire(message.Key);

				try {
					// Acquire sits inside the try, so Release runs even if Acquire or a handler
					// throws.
					ds.Acquire();

					if(message is InsertRequest i) {
						ds.ReceiveInsert(i);
					} else if(message is CongregateMessage g) {
						ds.ReceiveCongregate(g);
					} else if(message is MasterMessage u) {
						ReceiveMaster(context, ds, u);
					} else if(message is QueryMessage q) {
						Receive_QUERY(context, ds, q);
					} else if(message is AttachMessage a) {
						Receive_ATTACH(context, ds, a);
					} else if(message is SubscribeMessage s) {
						Receive_SUBSCRIBE(context, ds, s);
					} else {
						throw new InvalidOperationException("E3964-05: message [" + message + "] unexpected.");
					}
				} finally {
					// Release returns the messages the record produced, and they are added to the
					// output even when handling failed.
					context.Send(ds.Release());
				}
			} else {
				Warning(true,
						"W3954-01: CUBE consensus node is not ready, message [" + message + "] rejected.");
				context.Send(MessageFactory.CreateFailureReport(
						this,
						message,
						FailureReasonCode.NodeUnavailable,
						"E3948-06: CUBE node " + Address.ToPrintableString() + " is not ready."));
			}
		}

		/// This runs in the distributed state borrower thread ...
		private void ReceiveMaster(TransactContext context, IDistributedState ds, MasterMessage master)
		{
			// The record processes the master message first, then the routing table is updated for
			// each listed member.
			ds.ReceiveMaster(master);

			/// We need to update the RT ...
			var routing = master.Routing;
			if(routing != null) {
				// routing[i] belongs to master.List.Members[i], so the two arrays must line up.
				// For example, members [A, B] with routing [rA, rB] update A with rA and B with
				// rB. Our own entry is skipped inside UpdateRemoteRoute.
				DebugVerifier.Assert(master.List.Members.Length == routing.Length);
				foreach(var i in Enumerable.Range(0, routing.Length)) {
					UpdateRemoteRoute(master.List.Members[i], routing[i]);
				}
			}
		}

		/// <summary>
		/// Reads attachments under the sender's ticket and answers with a query response built from
		/// the results.
		/// </summary>
		private void Receive_QUERY(TransactContext context, IDistributedState ds, QueryMessage request)
		{
			var parameters = request.Parameters;
			var cctx = CreateCallContext(context.Ticket);
			var results = DSR.ReadAttachments(ds, cctx, parameters);
			var response = MessageFactory.CreateQueryResponse(request, results);
			context.Send(response);
		}

		private void Receive_ATTACH(TransactContext context, IDistributedState ds, AttachMessage request)
		{
			// Only a record in the Master state accepts attachments. Any other state throws, and
			// the transaction fails.
			if(!(ds.State is Master)) {
				throw new VerificationException("E4081-10: CUBE message ATTACH was not accepted in [" + ds.State + "] state.");
			}

			var response = new AttachMessage();
			response.RequestTimestamp = request.Timestamp;
			response.Recipient = request.Sender;
			response.Sender = request.Recipient;
			response.Key = ds.Key;
			var cctx = CreateCallContext(context.Ticket);
			// Results are materialized with ToList so the write happens once and Max can read
			// them.
			response.Results = DSR.WriteAttachments(ds, cctx, request.Radicals).ToList();
			// The newest update time among the written attachments becomes the record's
			// last-modified attachment time before replication starts.
			var latest = response.Results.Max(e => e.UpdateTime);
			/// Need to make sure this is the latest stov ...
			ds.UpdateLastModifiedAttachment(latest);

			///
			/// Issue the replication and have it update the global latest stov ...
			///
			PushReplication(ds);
			context.Send(response);
		}

		/// <summary>
		/// Forwards a subscribe or unsubscribe for the key's stream, registers the key, sender and
		/// ticket with the notification mapper, and confirms to the sender. A missing ticket
		/// throws.
		/// </summary>
		private void Receive_SUBSCRIBE(TransactContext context, IDistributedState ds, SubscribeMessage subscribe)
		{
			var key = subscribe.Key;
			var log = subscribe.Sender;
			var ticket = context.Ticket;
			CheckArgument(ticket != null, "E5239-04: contingent ticket required.");

			var t = new SubscribeRequest();
			// Enable adds the key's stream key, and otherwise the same key is removed.
			if(subscribe.Enable) {
				t.Add = new StreamKeySet()
						.WithStreamKey(key.Bytes);
			} else {
				t.Remove = new StreamKeySet()
						.WithStreamKey(key.Bytes);
			}

			var cctx = CreateCallContext(ticket);
			var response = CUBEFunctionDriver.Subscribe(cctx, t);

			/// Register the subscription (and ticket) ...
			Notifications.Register(key, log, ticket);
			// The confirmation echoes the request timestamp and key, with our address as sender.
			var m = new SubscribeMessage();
			m.RequestTimestamp = subscribe.Timestamp;
			m.Sender = Address;
			m.Recipient = log;
			m.Key = subscribe.Key;
			context.Send(m);
		}

		#endregion

		#region Replication

		/// <summary>
		/// These hooks run on the loop just before all observers start, and when an observer
		/// finishes. The base versions do nothing.
		/// </summary>
		protected virtual void OnObserverStart(IReplicationObserver observer)
		{
		}

		protected virtual void OnObserverComplete(IReplicationObserver observer)
		{
		}

		/// <summary>
		/// Runs the observers of one replication together, with a 5000 ms limit. Whatever the
		/// outcome, it queues ReplicationCompleteEvent, which completes the caller's task and
		/// starts the next queued replication.
		/// </summary>
		private async void ReplicationWork(ReplicationBeginEvent e)
		{
			Exception error = null;
			ConsensusReplicationResult result = null;

			try {
				Trace(ShowReplication, "M4755-53: CUBE replication " + (e.Push
						? "PUSH" : "PULL") + " start ...");

				// Every observer's start hook runs before any observer starts.
				foreach(var observer in e.Observers) {
					OnObserverStart(observer);
				}

				// All observers start at once, and their combined task is raced against the delay.
				IEnumerable<Task<ConsensusReplicationResult>> tasks =
						e.Observers.Select(o => o.Start());
				Task<ConsensusReplicationResult[]> observers = Task.WhenAll(tasks);
				// If the delay finishes first, a TimeoutException is thrown, and the queued
				// completion event carries that error.
				Task delay = Task.Delay(5000);
				Task winner = await Task.WhenAny(observers, delay);

				if(winner == delay) {
					throw new TimeoutException("E5237-05: FATAL: replication timeout.");
				}

				// After WhenAll completes, Result is already available and does not block.
				ConsensusReplicationResult[] results = observers.Result;
				result = ReplicationResultsAggregate(results);
			} catch(Exception ex) {
				Warning(true, "W5205-14: CUBE replication failed: " + ex.Message, ex);
				error = ex;
			}

			// Runs after an await, so it can run off the loop. Queuing brings the completion back
			// onto it.
			QueueEvent(new ReplicationCompleteEvent(e, result, error));
		}

		/// <summary>
		/// Uses the first observer's result as the result of the whole replication.
		/// </summary>
		private ConsensusReplicationResult ReplicationResultsAggregate(ConsensusReplicationResult[] results)
			=> results.First();

		/// <summary>
		/// Logs the outcome, then completes the begin event on a separate task, so a caller
		/// awaiting PullReplication or PushReplication resumes off the loop.
		/// </summary>
		private void ReplicationComplete(ReplicationBeginEvent e, Exception error)
		{
			// Pruning keeps the significant inner exception for the log and for the completed
			// task.
			error = error?.PruneToSignificant();

			if(error != null) {
				Warning(true, "M4755-03: CUBE replication " + (e.Push ? "PUSH" : "PULL")
						+ " failed: " + error.Message, error);
			} else {
				Trace(Verbose, "W4755-04: CUBE replication [" + e.ML
						+ "] completed " + e.Result.NumberOfRecords + " record(s):", e.Result.ToDebugString());
			}

			/// Wake them up, don't block this thread ...
			Task.Factory.StartNew(() => e.Complete(error));
		}

		/// <summary>
		/// Starts the next queued replication only while none is running.
		/// ProcessReplicationComplete clears the flag and calls this again.
		/// </summary>
		private void ReplicationFlush()
		{
			// The flag is set before ReplicationWork starts, so a reentrant flush cannot start a
			// second replication.
			if(!_isreplicating && 0 < _replqueue.Count) {
				var e = _replqueue.Dequeue();
				_isreplicating = true;
				ReplicationWork(e);
			}
		}

		#endregion

		#region Key Lifecycle Management (Balancing, Refresh)
		///
		/// For each key that is due a refresh insert, tell
		/// the consensus node that it is their turn to issue one.
		///
		private void BalancingTrigger()
		{
			EnsureIsProcessing();

			// Each key the refresh monitor reports as due gets an insert request with no
			// attachments, addressed from this node.
			foreach(var key in RefreshMonitor.GetNextConsensusKeysToRefresh()) {
				Trace(ShowTasks, "M3961-04: trigger refresh insert " + key + " ...");
				Message t = BRIVOTEC.Consensus.Factory.MessageFactory.CreateInsertRequest(this, key, Address, new AttachParameters[0]);
				SendToNetwork(t);
			}
		}

		/// Synchronize a distributed state record.
		public async void SynchronizeBegin(IDistributedState ds)
		{
			// Waits for the pull. A failure is only logged, so the completion event below is
			// queued in every case.
			try {
				await PullReplication(ds);
			} catch(Exception ex) {
				Warning(true, "W5211-17: CUBE master [" + ds + "] synchronization error (not handled):", ex);
			}

			// The record is finished on the loop through ProcessSynchronizationComplete, because
			// this method resumes on an arbitrary thread.
			QueueEvent(new SynchronizeCompleteEvent(ds));
		}

		/// <summary>
		/// Locks the record, marks its synchronization complete, and sends every message its
		/// release produces directly to the network.
		/// </summary>
		private void ProcessSynchronizationComplete(SynchronizeCompleteEvent e)
		{
			var oldds = e.DS;
			IEnumerable<Message> msgs;

			try {
				// Acquire is inside the try, so Release still runs and its messages are sent if
				// SynchronizeComplete throws.
				oldds.Acquire();
				oldds.SynchronizeComplete();
			} finally {
				msgs = oldds.Release();
			}

			foreach(var m in msgs) {
				SendToNetwork(m);
			}
		}

		#endregion

		#region Member Database Management

		/// <summary>
		/// Sets the member's due time to half a second from now, replacing any earlier due time.
		/// Three changes 0.2 s apart therefore give one write 0.5 s after the last change.
		/// </summary>
		private void ContingentMemberSetModified(NetworkAddress address)
		{
			lock(_memberwdq) {
				// The lock is needed because UpdateRemoteRoute and monitor callbacks can reach
				// this from outside the loop.
				_memberwdq[address] = DateTime.UtcNow.AddSeconds(0.5);
			}
		}

		/// <summary>
		/// Persists every member whose due time has passed, as measured at entry. Entries are
		/// removed under the lock and written outside it, so database calls never hold the lock.
		/// </summary>
		private void ContingentMembersToDatabase()
		{
			var t = DateTime.UtcNow;

			EnsureIsProcessing();

			IEnumerable<NetworkAddress> s;

			// ToList takes a snapshot, so the dictionary can be changed safely while it is being
			// read.
			lock(_memberwdq) {
				s = _memberwdq
						.Where(p => p.Value <= t)
						.Select(p => p.Key).ToList();

				foreach(var l in s) {
					_memberwdq.Remove(l);
				}
			}

			// An address with no guard is skipped by ContingentMemberRegister and is not written.
			foreach(var a in s) {
				ContingentMemberRegister(a);
			}
		}

		private void ContingentMemberRegister(NetworkAddress address)
		{
			var guard = GetNodeGuard(address);

			if(guard != null) {
				ContingentMemberRegister(guard);
			}
		}

		/// <summary>
		/// Writes the guard's address, last-modified time and node state, plus the routing version
		/// and key count when the routing table knows a route for it.
		/// </summary>
		private void ContingentMemberRegister(IContingentNodeMonitor guard)
		{
			var data = new BRIVOTEC.Consensus.Data.Persistent.ContingentMemberSetupData();
			data.LNA = guard.Address;
			data.LastModified = guard.LastModified;
			data.State = guard.NodeState;
			// Without a route, the version and key count keep their default values.
			var r = RT.GetRoute(data.LNA);
			if(r != null) {
				data.RoutingVersion = r.Version;
				data.NumberOfKeys = r.Quotient;
			}

			Database.ContingentMemberRegister(Address, data);
			Trace(Verbose, LogSeverity.Debug,
					"M5235-03: CUBE contingent node " + guard.NetworkName + " state persisted:", data.ToDebugString());
		}
		#endregion
		#region Notifications

		/// <summary>
		/// The notification carries only the recipient and the key.
		/// </summary>
		internal void SendNotification(NetworkAddress recipient, ConsensusKey key)
		{
			var m = new NotificationMessage();
			m.Recipient = recipient;
			m.Key = key;
			Trace(ShowNotifications, "R5238-51: key " + key.To7String() + " notification to " + recipient.ToPrintableString(), m.ToDebugString());
			SendToNetwork(m);
		}
		#endregion

		/// <summary>
		/// Maps an access ticket to an authenticated authorization ticket: user name, key
		/// identifier, and a Base32 session id from the ticket key. A null ticket gives an
		/// unauthenticated anonymous ticket. The origin is always this node's ToString.
		/// </summary>
		protected DRATAVEL.Security.IAuthorizationTicket CreateAuthorizationTicket(IContingentAccessTicket ticket)
		{
			var atcxt = new DRATAVEL.Security.AuthorizationTicket();
			atcxt.Origin = ToString();

			if(ticket != null) {
				atcxt.UserName = ticket.UserName;
				atcxt.AuthenticationMethod = "access-ticket";
				atcxt.KeyIdentifier = ticket.UserKey.KeyIdentifier;
				atcxt.SessionIdentifier = ticket.TicketKey.ToBase32();
				atcxt.IsAuthenticated = true;
			} else {
				atcxt.UserName = "anonymous";
			}

			return atcxt;
		}

		#region Action Processor

		/// <summary>
		/// Periodic work, which must run on the loop: cache tasks, then refresh-insert triggers,
		/// then persisting members whose delay has passed.
		/// </summary>
		public void PerformTasks()
		{
			EnsureIsProcessing();
			DSM.PerformTasks();
			BalancingTrigger();
			ContingentMembersToDatabase();
		}
		#endregion
		#region Shutdown

		/// <summary>
		/// The base version attaches no access ticket to requests, so their calls run anonymously.
		/// </summary>
		protected virtual IContingentAccessTicket GetMessageTicket(Message request)
			=> null;

		/// <summary>
		/// Subclasses can override this to do cleanup, but something must still queue
		/// ShutdownCompleteEvent for the node to reach Final.
		/// </summary>
		protected virtual void ShutdownWork()
			=> QueueEvent(new ShutdownCompleteEvent());

		#endregion

		#region Security Management

		/// <summary>
		/// Throws ArgumentException with the given message, or with a default text when the message
		/// is null.
		/// </summary>
		protected void CheckArgument(bool condition, string message)
		{
			if(!condition) {
				message = message ?? "E4082-02: argument check failed.";
				throw new ArgumentException(message);
			}
		}

		#endregion

		#region Utilities

		private DateTime ComputeLastRTS(DateTime lastrts)
			=> (lastrts < SetupData.LastRTS) ? SetupData.LastRTS : lastrts;

		#endregion

		#region ObjectState declarations

		/// <summary>
		/// Base of all node states. It records the UTC time of construction, which is the moment
		/// each new state object is created by SetState.
		/// </summary>
		protected abstract class NodeState
			: StatefulObject.StateBase
		{
			public System.DateTime TimeEntered
			{
				get;
				set;
			}

			public NodeState()
			{
				TimeEntered = DateTime.UtcNow;
			}
		}

		protected abstract class Setup
			: NodeState
		{
			protected Setup()
			{
			}
		}

		protected class Loading
			: NodeState
		{
			public Loading()
			{
			}
		}

		protected class Injection
			: NodeState
		{
			public Injection()
			{
			}
		}

		protected class Recovery
			: NodeState
		{
			public Recovery()
			{
			}
		}

		protected class Ready
			: NodeState
		{
			public Ready()
			{
			}
		}

		protected class Disabled
			: NodeState
		{
			public Disabled()
			{
			}
		}

		/// <summary>
		/// Stopped derives from Disabled, so an `is Disabled` check is also true in Stopped, for
		/// example in SetDisabled.
		/// </summary>
		protected class Stopped
			: Disabled
		{
			public Stopped()
			{
			}
		}

		/// <summary>
		/// Entered on dispose. It stays until ShutdownCompleteEvent moves the node to Final.
		/// </summary>
		protected class Shutdown
			: NodeState
		{
			public Shutdown()
			{
			}
		}

		#endregion

		#region Event Declarations

		protected class StartEvent
			: StatefulObject.EventBase
		{
			public StartEvent()
			{
			}
		}

		protected class StopEvent
			: StatefulObject.EventBase
		{
			public StopEvent()
			{
			}
		}

		/// <summary>
		/// Queued on entry to Loading. It triggers LoadDatabase and then LoadDatabaseCompleteEvent.
		/// </summary>
		protected class LoadDatabaseStartEvent
			: StatefulObject.EventBase
		{
			public LoadDatabaseStartEvent()
			{
			}
		}

		protected class LoadDatabaseCompleteEvent
			: StatefulObject.EventBase
		{
			public LoadDatabaseCompleteEvent()
			{
			}
		}

		class AssessmentEvent
			: StatefulObject.EventBase
		{
			public AssessmentEvent()
			{
			}
		}

		protected class ContingentSynchronizedEvent
			: StatefulObject.EventBase
		{
			public ContingentSynchronizedEvent()
			{
			}
		}

		protected class NodeSetChangedEvent
			: StatefulObject.EventBase
		{
			public NodeSetChangedEvent()
			{
			}
		}

		protected class NodeEntryChangedEvent
			: StatefulObject.EventBase
		{
			public IContingentNodeMonitor Entry
			{
				get;
			}

			public NodeEntryChangedEvent(IContingentNodeMonitor sender)
			{
				Entry = sender;
			}
		}

		protected class MemberCaptureEvent
			: StatefulObject.EventBase
		{
			public NetworkAddress Address
			{
				get;
			}

			public MemberCaptureEvent(NetworkAddress address)
			{
				Address = address;
			}
		}

		/// <summary>
		/// Carries the transaction context in and the output message array back to TransactAsync.
		/// </summary>
		protected class TransactEvent
			: StatefulObject.WaitableEventTaskBase<TransactContext, Message[]>
		{
			public TransactEvent(TransactContext parameters)
				: base(parameters)
			{
			}
		}

		/// <summary>
		/// Describes one queued replication: its direction, master list, master last-modified time,
		/// target addresses and observers. Its task gets the result that ReplicationCompleteEvent
		/// stores.
		/// </summary>
		protected class ReplicationBeginEvent
			: StatefulObject.WaitableEventTaskBase<ConsensusReplicationResult>
		{
			public NetworkAddress[] AddressList
			{
				get;
			}

			public DateTime LastModifiedMaster
			{
				get;
			}

			public MasterList ML
			{
				get;
			}

			public HashSet<IReplicationObserver> Observers
			{
				get;
			}

			public bool Push
			{
				get;
			}

			/// <summary>
			/// A record without a master list cannot be replicated, so construction throws
			/// ArgumentNullException.
			/// </summary>
			public ReplicationBeginEvent(IDistributedState ds, bool push)
			{
				Push = push;
				ML = ds.MasterList ?? throw new ArgumentNullException();
				LastModifiedMaster = ds.LastModifiedMaster;
				Observers = new HashSet<IReplicationObserver>();
				// Push targets every member after the first, and pull targets only the first. For
				// the list [A, B, C], push gives [B, C] and pull gives [A].
				AddressList = ML.Members.Skip(push ? 1 : 0).Take(push ? int.MaxValue : 1).ToArray();
			}

			public ReplicationBeginEvent WithObserver(IReplicationObserver observer)
			{
				Observers.Add(observer);
				return this;
			}

			/// <summary>
			/// The observers are kept in a HashSet, so adding the same observer instance twice
			/// keeps one.
			/// </summary>
			public ReplicationBeginEvent WithObservers(IEnumerable<IReplicationObserver> observers)
			{
				foreach(var observer in observers) {
					Observers.Add(observer);
				}

				return this;
			}
		}

		/// <summary>
		/// Queued when ReplicationWork finishes. It carries the original event and any error back
		/// to the loop.
		/// </summary>
		protected class ReplicationCompleteEvent
			: StatefulObject.EventBase
		{
			public ReplicationBeginEvent Trigger
			{
				get;
			}

			public Exception Error
			{
				get;
			}

			/// <summary>
			/// Storing the result on the trigger here is what gives the completed task its value.
			/// </summary>
			public ReplicationCompleteEvent(ReplicationBeginEvent trigger, ConsensusReplicationResult result, Exception error)
			{
				Trigger = trigger;
				Trigger.Result = result;
				Error = error;
			}
		}

		/// <summary>
		/// Completed with no value, either at once or when the node reaches Final.
		/// </summary>
		protected class DisposeEvent
			: StatefulObject.WaitableEventTaskBase<int>
		{
			public DisposeEvent()
			{
			}
		}

		protected class ShutdownBeginEvent
			: StatefulObject.EventBase
		{
			public ShutdownBeginEvent()
			{
			}
		}

		protected class ShutdownCompleteEvent
			: StatefulObject.EventBase
		{
			public ShutdownCompleteEvent()
			{
			}
		}

		/// <summary>
		/// Queued when loading or node-entry handling throws. It carries the exception.
		/// </summary>
		protected class ErrorEvent
			: StatefulObject.EventBase
		{
			public Exception Error
			{
				get;
			}

			public ErrorEvent(Exception error)
			{
				Error = error;
			}
		}

		#endregion

		/// <summary>
		/// Flags decoded from a status message's Intent, plus whether the message is a response.
		/// </summary>
		private class StatusIndicators
		{
			public bool IsResponse;
			public bool Injection;
			public bool Recovery;
			public bool Meshing;
			public bool Join;
		}
		/// <summary>
		/// Cached result of the node-signer check for one address, with the UTC time it was
		/// computed.
		/// </summary>
		private class AddressStatus
		{
			public DateTime LastUpdated;
			public bool IsNodeSigner;
		}

		#region ICntingesntNode Abstracts

		/// <summary>
		/// These abstract members are supplied by each concrete node. Several are read by the Lazy
		/// factories, so they must work once construction has finished.
		/// </summary>
		public abstract BRIVOTEC.Network.INetworkAdapter Adapter
		{
			get;
		}

		public abstract NetworkAddress Address
		{
			get;
		}

		public abstract string ContingentName
		{
			get;
		}

		public abstract BRIVOTEC.Consensus.Database.Abstract.IBRIVOTECDA Database
		{
			get;
		}

		internal abstract CubeNetPublicKeyInfo InstanceKeyPair
		{
			get;
		}

		public abstract IContingentManifest Manifest
		{
			get;
		}

		public abstract string NetworkName
		{
			get;
		}

		public abstract ISecurityProvider NetworkSecurity
		{
			get;
		}

		protected abstract ContingentNotificationMapper Notifications
		{
			get;
		}

		/// <summary>
		/// All direct network sends go through here. The optional handler receives the reply.
		/// </summary>
		public abstract void SendToNetwork(Message message, ResponseHandler responsehandler = null);

		/// <summary>
		/// Supplies the master list and other inputs that replication observers use.
		/// </summary>
		protected abstract IReplicationContext CreateReplicationContext(IDistributedState ds);

		#endregion
		/// <summary>
		/// Carries the record whose pull synchronization has ended, so the loop can finish it.
		/// </summary>
		class SynchronizeCompleteEvent
			: StatefulObject.EventBase
		{
			public IDistributedState DS
			{
				get;
			}

			public SynchronizeCompleteEvent(IDistributedState ds)
			{
				DS = ds;
			}
		}
	}
}
