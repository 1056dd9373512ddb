/*
 * Tracks one node of a contingent group, local or remote, as a state machine whose states are the
 * nested classes at the end. Calls from the monitor and incoming messages move it forward under
 * _syncroot: setup, endpoint registration, certificate injection, meshing, recovery, join and
 * finally Operational. On entering most states, OnEnterState sends the matching request through
 * Node. A separate synchronization state and the LastRTS timestamp are kept alongside the main
 * state. Certificate checks query the node's certificate store, and GetStateSummary bundles the
 * flags into one ContingentGuardState. Subclasses supply IsLocal and the StartMeshing,
 * StartRecovery and StartJoin transitions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

using Common;
using Common.Stateful;

using BRIVOTEC.Network;
using BRIVOTEC.Diagnostics;

using BRIVOTEC.Consensus;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Network.Logical.Data;

using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Network.Physical.Elements;
using BRIVOTEC.Consensus.Abstract;

using ContingentNodeState = BRIVOTEC.Consensus.Data.Persistent.ContingentNodeState;

namespace BRIVOTEC.Contingent
{

	using BRIVOTEC.Consensus.Data.Persistent;

	internal abstract class ContingentNodeMonitor : StatefulObject, IContingentNodeMonitor
	{
		//
		// Private:
		//

		private readonly Lazy<Subject> _subject;
		private readonly SortedList<DateTime, CertificateSubjectStatus> _certificates;

		private readonly Dictionary<NetworkAddress, AdapterData> _bindings;
		private readonly HashSet<string> _servicenames;

		/// <summary>
		/// Holds a Lazy so the store lookup runs once on first read and is cached until
		/// InvalidateIsCertificateOutstanding replaces it.
		/// </summary>
		private Lazy<bool> _iscertificateoutstanding;

		private StatusMessage _laststatusrequest;

		private SynchronizationState _syncstate;

		private ServiceStatusMessage _ssr;
		private ServiceStatusMessage _ssq;

		//
		// Public:
		//

		public string Tag;

		public abstract bool IsLocal
		{
			get;
		}

		public abstract void StartMeshing();
		public abstract void StartRecovery();
		public abstract void StartJoin();
		//
		//	Properties:
		//

		public NetworkAddress Address { get; }

		public IEnumerable<AdapterData> Bindings
		=> GetBindings();

		public CertificateSubjectStatus CertificateStatus
		=> Monitor.CS.LookupSubjectStatus(Subject);

		protected ICertificateStore CS
		=> Node.CS;

		public ServiceEndpointDescriptor EndPoint { get; private set; }

		public GuardDisposition InitialDispositon { get; }

		public bool IsActive
		=> GetIsActive();

		public bool IsCertificateOutstanding
		=> _iscertificateoutstanding.Value;

		/// <summary>
		/// Only Connected and the two injection states count; a node in MeshingWait or any later
		/// state reports false.
		/// </summary>
		public bool IsConnected
		=> State is Connected || State is InjectionWait || State is InjectionReady;

		public bool IsInjectionReady
		=> State is InjectionReady;

		public bool IsStatusPending
		=> GetIsStatusPending();

		public bool IsServiceAssigned => EndPoint != null;

		public bool IsMember
		=> Monitor.GetIsMember(this);

		/// <summary>
		/// True only while in MeshingWait; after MeshingReady is entered this returns false again.
		/// </summary>
		public bool IsMeshed
		=> State is MeshingWait;

		public bool IsOperational
		=> State is Operational;

		public bool IsSynchronized
		=> SynchronizationState.Completed == Synchronization;

		public bool IsTimedOut
		=> GetIsTimedOut();

		public bool IsUnreachable
		=> State is Unreachable;

		public DateTime LastModified { get; private set; }

		public DateTime LastRTS { get; private set; }

		protected NetworkAddress LocalAddress => Node.Address;

		protected ContingentMonitor Monitor { get; }

		public string NetworkName => Address.NetworkName ?? Address.ToString();

		internal ConsensusNode Node => Monitor.Node;

		protected readonly object _syncroot = new object();

		public ContingentNodeState NodeState => GetNodeState();

		public ContingentNodeState NodeStateRemote { get; private set; }

		/// <summary>
		/// Reads the persisted state from the setup data, not the live state machine.
		/// </summary>
		public ContingentNodeState NodeStateInitial => SetupData?.State ?? 0; // Undefined

		public ContingentGuardState SSV
		=> GetStateSummary();

		protected ContingentMemberSetupData SetupData { get; private set; }

		public Subject Subject => _subject.Value;

		public SynchronizationState Synchronization => _syncstate;

		/// <summary>
		/// Looks for a certificate between the local address and this node's address;
		/// WasCertReceived checks the reverse pairing.
		/// </summary>
		public bool WasCertIssued => CS.Contains(LocalAddress, Address);

		public bool WasCertReceived => CS.Contains(Address, LocalAddress);

		public bool WasServiceStatusReceived => _ssr != null;

		public bool WasServiceStatusRequested => _ssq != null;

		public bool WasMeshingRequestReceived { get; private set; }

		public bool WasMeshingResponseReceived { get; private set; }

		public bool WasRecoveryPerformed { get; private set; }

		//
		// Construction:
		//

		public ContingentNodeMonitor(ContingentMonitor monitor, NetworkAddress address,
			GuardDisposition disposition)
		{
			Monitor = monitor ?? throw new ArgumentNullException();

			Address = address ?? throw new ArgumentNullException();
			InitialDispositon = disposition;

			_subject = new Lazy<Subject>(ValidateSubject);

			// SetSyncState asserts that _syncroot is held, so the lock is required here even
			// inside the constructor.
			lock (_syncroot)
			{
				// IsLocal is the subclass override, called before the subclass constructor body
				// runs, so it must not depend on fields set there. A local node needs no
				// synchronization with itself, so it starts as Completed.
				SetSyncState(IsLocal ? SynchronizationState.Completed : SynchronizationState.NotStarted);
				_certificates = new SortedList<DateTime, CertificateSubjectStatus>();

				_bindings = new Dictionary<NetworkAddress, AdapterData>();
				_servicenames = new HashSet<string>();

				InvalidateIsCertificateOutstanding();

				SetModified();
			}
		}

		//
		// Implementation:
		//

		protected override bool ShowState => ClassTrace.IsTraceEnabled(typeof(ContingentNodeMonitorStateTraceFlag));

		protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(ContingentNodeMonitorEventsTraceFlag));

		protected bool ShowWarnings => ClassTrace.IsTraceEnabled(typeof(ContingentNodeMonitorWarningsTraceFlag));

		//
		//	Diagnostic Support:
		//

		public override string ToString()
		{
			return "CNE" + (IsLocal ? "L" : "R")
				+ "(" + Monitor.LocalAddress.NetworkName + ", " + Address.NetworkName + ")";
		}

		public string DebugState => State.ToString();

		private void Trace(bool condition, string message)
		{
			if (condition)
			{
				Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();
			}
		}

		protected void Assert(bool condition) => DebugVerifier.Assert(condition);

		protected void ReportUnhandledCall(string methodname)
		{
			Warning(true, "W5233-02: contingent guard method " + methodname
				+ " had no effect in state [" + State + "].");
		}

		private void InvalidateIsCertificateOutstanding()
		{
			_iscertificateoutstanding = new Lazy<bool>(ValidateIsCertificateOutstanding);
		}

		/// <summary>
		/// Always false for the local node. For a remote node it is true when no certificate for
		/// its subject with the local subject is stored yet and the monitor would accept its public
		/// key.
		/// </summary>
		private bool ValidateIsCertificateOutstanding()
		{
			bool result = false;

			if (!IsLocal)
			{
				//
				//	Remote guard:
				//
				if (Monitor.CS.LookupCertificate(Subject, Monitor.LocalAddress.Certificate.Subject) == null)
				{
					result = Monitor.ShouldAcceptPublicKey(Address.PublicKey);
				}
			}

			return result;
		}

		private Subject ValidateSubject()
		{
			return new Subject(Address.NetworkName, Address.PublicKey);
		}

		/// <summary>
		/// Setting the same value again is a no-op, so only a real change traces and updates
		/// LastModified.
		/// </summary>
		private void SetSyncState(SynchronizationState snew)
		{
			DebugVerifier.Assert(System.Threading.Monitor.IsEntered(_syncroot));

			if (_syncstate != snew)
			{
				Trace(ShowState, "M4747-04: sync state [" + _syncstate + "] => [" + snew + "] ...");
				_syncstate = snew;
				SetModified();
			}
		}
		/// <summary>
		/// Each wait state sends its own request once on entry, so re-entering a state resends it.
		/// </summary>
		protected override void OnEnterState(StateBase snew)
		{
			base.OnEnterState(snew);

			if (State is Connecting)
			{
				Node.SendServiceStatusRequest(this);
			}
			else if (State is InjectionWait)
			{
				Node.SendInjectionRequest(this);
			}
			else if (State is MeshingWait)
			{
				DebugVerifier.Assert(!IsLocal);

				// Repeats the assertion so a local node never sends a meshing request, however the
				// assertion is handled.
				if (!IsLocal)
				{
					Node.SendMeshingRequest(this);
				}
			}
			else if (State is RecoveryWait)
			{
				DebugVerifier.Assert(!IsLocal);

				Node.SendRecoveryRequest(this);
			}
			else if (State is JoinWait)
			{
				DebugVerifier.Assert(!IsLocal);

				Node.SendJoinRequest(this);
			}

			// Operational is a separate check, so it is tested after any request above has been
			// sent for the state just entered.
			if (State is Operational)
			{
				//	Announce ready for leader election:
				TriggerEntryChanged();
			}
		}

		protected override void OnExitState(StateBase sold)
		{
			base.OnExitState(sold);

			if (sold is Unreachable)
			{
				Trace(true, LogSeverity.Warning, "M5233-11: leaving ["
					+ sold + "] state towards [" + State + "].");
			}
			else if (sold is RecoveryWait)
			{
				// True only when RecoveryWait is left for RecoveryReady; leaving it for
				// Unreachable, for example, sets false.
				WasRecoveryPerformed = State is RecoveryReady;
			}
		}

		private void TriggerEntryChanged()
		{
			// Runs the callback on a task, so Monitor.OnEntryChanged does not run on the caller's
			// thread while _syncroot is held by the SetState caller.
			System.Threading.Tasks.Task.Factory.StartNew(() => Monitor.OnEntryChanged(this));
		}
		//
		//	Monitor:
		//

		public void LoadMember(ContingentMemberSetupData data)
		{
			lock (_syncroot)
			{
				// Setup is accepted once, from Initial only; later calls just warn.
				if (State is Initial)
				{
					SetupData = data;
					switch (SetupData.State)
					{
					case ContingentNodeState.Decommissioned:
						SetState(new Decommissioned());
						break;

					default:
						// Local nodes stay in Initial here, and remote nodes go on to Lookup.
						if (!IsLocal)
						{
							//	Remote nodes:
							//	(Initiate certificate exchange)
							SetState(new Lookup());
						}
						break;
					}
				}
				else
				{
					ReportUnhandledCall("LoadMember");
				}
			}
		}

		public bool RegisterEndpoint(ServiceEndpointDescriptor sep)
		{
			bool result = false;
			lock (_syncroot)
			{
				// Bindings are keyed by adapter address, so a later binding for the same address
				// replaces the earlier one.
				foreach (AdapterData binding in sep.Bindings)
				{
					RegisterBinding(binding);
				}

				EndPoint = sep;

				if (!IsLocal)
				{
					// Depends on the enum order: from Initial or Lookup a remote node starts
					// connecting, but a node already at Connecting or beyond keeps its state.
					if (NodeState < ContingentNodeState.Connecting)
					{
						SetState(new Connecting());
					}
				}
			}

			return result;
		}

		public void RegisterService(string servicename)
		{
			lock (_syncroot)
			{
				_servicenames.Add(servicename);
			}
		}
		//
		//	Connecting:
		//

		public void ConnectStart()
		{
			lock (_syncroot)
			{
				// Also restarts from Unreachable. A local node skips the handshake and goes
				// straight to Connected.
				if (NodeState < ContingentNodeState.Connecting || IsUnreachable)
				{
					if (IsLocal)
					{
						SetState(new Connected());
					}
					else
					{
						SetState(new Connecting());
					}
				}
			}
		}

		public void ConnectConclude()
		{
			lock (_syncroot)
			{
				if (State is Connecting connecting)
				{
					SetState(new Connected());
				}
				else
				{
					ReportUnhandledCall("ConnectConclude");
				}
			}
		}

		public void ReceiveServiceStatusResponse(ServiceStatusMessage ssr)
		{
			DebugVerifier.Assert(ssr.IsResponse);

			lock (_syncroot)
			{
				_ssr = ssr;
			}
		}

		public void ReceiveServiceStatusRequest(ServiceStatusMessage ssq)
		{
			DebugVerifier.Assert(ssq.IsRequest);

			lock (_syncroot)
			{
				_ssq = ssq;
				// A request from a peer marked unreachable shows that it is reachable again, so
				// connecting restarts.
				if (IsUnreachable)
				{
					SetState(new Connecting());
				}
			}
		}

		public void ReceiveNodeState(ContingentNodeState rs)
		{
			lock (_syncroot)
			{
				NodeStateRemote = rs;
			}
		}
		//
		//	Injection:
		//

		public bool InjectionRequest()
		{
			bool result;
			lock (_syncroot)
			{
				if (State is Connected)
				{
					SetState(new InjectionWait());
					result = true;
				}
				else
				{
					ReportUnhandledCall("InjectionRequest");
					result = false;
				}
			}
			return result;
		}

		public void ReceiveInject()
		{
			lock (_syncroot)
			{
				// The local certificate for the peer is issued before any state check, so it
				// exists even when no transition follows.
				if (!WasCertIssued)
				{
					ContingentCertificateFactory.Issue(Node, Address, CertificateDisposition.NONE);
				}

				// The two checks run in order, so a single call can move Lookup to InjectionWait
				// and then to InjectionReady when the peer's certificate is already stored.
				if (State is Initial || State is Lookup || State is Connecting)
				{
					SetState(new InjectionWait());
				}

				if (State is InjectionWait && WasCertReceived)
				{
					SetState(new InjectionReady());
				}
			}
		}

		public void ReceiveCertificate()
		{
			lock (_syncroot)
			{
				// Unlike ReceiveInject, this also leaves Connected, because receiving a
				// certificate implies the peer has begun injection.
				if (State is Initial || State is Lookup || State is Connecting || State is Connected)
				{
					SetState(new InjectionWait());
				}

				if (State is InjectionWait && WasCertReceived)
				{
					SetState(new InjectionReady());
				}
			}
		}
		//
		//	Meshing:
		//

		public void ReceiveMeshing(StatusMessage status)
		{
			lock (_syncroot)
			{
				// Both flags stay set once set. A response that arrived before MeshingWait takes
				// effect only when another meshing message arrives while in that state.
				if (status.IsRequest)
				{
					WasMeshingRequestReceived = true;
				}
				else if (status.IsResponse)
				{
					WasMeshingResponseReceived = true;
				}

				if (State is MeshingWait && WasMeshingResponseReceived)
				{
					SetState(new MeshingReady());
				}
			}
		}
		//
		//	Recovery:
		//

		public void EndRecovery()
		{
			lock (_syncroot)
			{
				if (State is RecoveryWait rw)
				{
					SetState(new RecoveryReady());
				}
			}
		}
		//
		//	Joining:
		//
		public void ReceiveJoinResponse()
		{
			lock (_syncroot)
			{
				if (State is JoinWait jw)
				{
					SetState(new JoinReady());
				}
			}
		}
		//
		//	Synchronization:
		//

		public DateTime StartSynchronization(DateTime lastrts)
		{
			lock (_syncroot)
			{
				// Allowed only once, from NotStarted; a second call or a call on a local node
				// (which starts Completed) throws.
				if (Synchronization == SynchronizationState.NotStarted)
				{
					SetSyncState(SynchronizationState.Pending);
					LastRTS = lastrts;
				}
				else
				{
					throw new InvalidOperationException("E3959-07: synchronization was not started in state ["
						+ Synchronization + "].");
				}
			}
			return LastRTS;
		}

		public void SynchronizationReceived(SynchronizationData sdata)
		{
			lock (_syncroot)
			{
				// Data can arrive before StartSynchronization, so it starts the synchronization
				// implicitly.
				if (Synchronization == SynchronizationState.NotStarted)
				{
					SetSyncState(SynchronizationState.Pending);
				}

				if (SynchronizationState.Pending == Synchronization)
				{
					// LastRTS only moves forward: with LastRTS at t+5 s, data stamped t+3 s leaves
					// it unchanged.
					if (LastRTS < sdata.LastTimestamp)
					{
						LastRTS = sdata.LastTimestamp;
					}

					// Null and empty count alike. With two lost keys the state stays Pending while
					// LastRTS still advances.
					if ((sdata.LostConsensusKeys?.Length ?? 0) == 0)
					{
						SetSyncState(SynchronizationState.Completed);

						// Completing synchronization also finishes a pending recovery, the same
						// transition as EndRecovery.
						if (State is RecoveryWait)
						{
							SetState(new RecoveryReady());
						}
					}
				}
				else
				{
					Warning(true, "W5231-18: @SetLastRTS ignored in state "
						+ Synchronization + ".");
				}
			}
		}
		//
		//	Error Handling:
		//

		public void ReportFailed(Exception error)
		{
			lock (_syncroot)
			{
				Trace(ShowWarnings, LogSeverity.Error, "E5235-60: guard report failed:"
					+ " " + error.Message, error);

				// Only the first failure enters Unreachable, so repeated failures keep its
				// TimeEntered, and the 20-second timeout counts from the first failure.
				if (!IsUnreachable)
				{
					Warning(ShowWarnings, "W5233-10: CUBE contingent-node unreachable: "
							 + error.Message, error);

					SetState(new Unreachable(error));
				}
			}
		}

		public void SetOperational()
		{
			lock (_syncroot)
			{
				if (State is JoinReady)
				{
					SetState(new Operational());
				}
			}
		}

		public void SetStatusPending(StatusMessage message)
		{
			lock (_syncroot)
			{
				// Only the latest request is remembered; a newer one replaces the older one.
				_laststatusrequest = message;
			}
		}

		public bool ClearPending_STATUS(Message message)
		{
			bool result = false;

			lock (_syncroot)
			{
				StatusMessage request = _laststatusrequest;

				if (request != null)
				{
					// A reply clears the pending request only if its RequestTimestamp equals that
					// request's Timestamp; a stale reply leaves it pending and returns false.
					if (message.RequestTimestamp == request.Timestamp)
					{
						_laststatusrequest = null;
						result = true;
					}
				}
			}

			return result;
		}
		//
		//	Lazy Data:
		//

		private void RegisterBinding(AdapterData binding)
		{
			_bindings[binding.AdapterAddress] = binding;
		}

		private IEnumerable<AdapterData> GetBindings()
		{
			lock (_bindings)
			{
				// Returns a copy, so callers can enumerate it while bindings change.
				return _bindings.Values.ToList();
			}
		}
		//
		//	Status:
		//

		private void SendServiceStatusRequest()
		{
			var request = new ServiceStatusMessage
			{
				Recipient = Address
			};

			Node.SendToNetwork(request, ReceiveServiceStatusResponse);
		}

		/// <summary>
		/// Because of the yield break this is an iterator, so the lock and the state change run
		/// only when the returned sequence is enumerated.
		/// </summary>
		private IEnumerable<Message> ReceiveServiceStatusResponse(Message response)
		{
			lock (_syncroot)
			{
				if (State is Connecting)
				{
					// The local certificate must exist before the inject message, because that
					// message carries every certificate in the store.
					SetState(new InjectionWait());
					{
						//
						//	Issue local certificate prior to Status_INJECT:
						//
						if (!WasCertIssued) ContingentCertificateFactory.Issue(Node, Address, CertificateDisposition.NONE);
						SendStatusInject();
					}
				}
			}
			yield break;
		}

		private void SendStatusInject()
		{
			//
			//	Certificate Exchange
			//

			var request = new StatusMessage
			{
				Recipient = Address,
				Intent = StatusIntent.Injection,
				Certificates = CS.GetAllCertificates().ToArray()
			};

			// No reply handler is passed; the peer's answer arrives through ReceiveInject or
			// ReceiveCertificate.
			Node.SendToNetwork(request, null);
		}

		private bool GetIsTimedOut()
		{
			bool result;
			lock (_syncroot)
			{
				switch (State)
				{
				case Lookup l:
					// Entered Lookup at time t, the node counts as timed out after t+5 s;
					// Unreachable uses 20 s the same way.
					result = l.TimeEntered.AddSeconds(5) < DateTime.UtcNow;
					break;

				case Unreachable u:
					result = u.TimeEntered.AddSeconds(20) < DateTime.UtcNow;
					break;

				default:
					result = false;
					break;
				}
			}
			return result;
		}

		private bool GetIsStatusPending()
		{
			bool result = false;
			lock (_syncroot)
			{
				result = _laststatusrequest != null;
			}
			return result;
		}

		private bool GetIsServiceAssigned()
		{
			lock (_syncroot)
			{
				return _servicenames.Contains(Monitor.ContingentName);
			}
		}

		private bool GetIsActive()
		{
			return !(State is Initial) && !(State is Unreachable);
		}

		/// <summary>
		/// Reads State without taking _syncroot. Commissioned has no case and maps to Undefined.
		/// </summary>
		private ContingentNodeState GetNodeState()
		{
			var nodestate = ContingentNodeState.Undefined;
			switch (State)
			{
				case Initial _: nodestate = nodestate = ContingentNodeState.Initial; break;
				case Lookup _: nodestate = ContingentNodeState.Lookup; break;
				case Connecting _: nodestate = ContingentNodeState.Connecting; break;
				case Connected _: nodestate = ContingentNodeState.Connected; break;
				case InjectionWait _: nodestate = ContingentNodeState.Susceptible; break;
				case InjectionReady _: nodestate = ContingentNodeState.Certified; break;
				case MeshingWait _: nodestate = ContingentNodeState.Meshing; break;
				case MeshingReady _: nodestate = ContingentNodeState.Meshed; break;
				case RecoveryWait _: nodestate = ContingentNodeState.Recovering; break;
				case RecoveryReady _: nodestate = ContingentNodeState.Recovered; break;
				case JoinWait _: nodestate = ContingentNodeState.Joining; break;
				case JoinReady _: nodestate = ContingentNodeState.Joined; break;
				case Operational _: nodestate = ContingentNodeState.Operational; break;
				case Unreachable _: nodestate = ContingentNodeState.Unreachable; break;
				case Decommissioned _: nodestate = ContingentNodeState.Decommissioned; break;
			}

			return nodestate;
		}

		private ContingentGuardState GetStateSummary()
		{
			// Each property is read on its own, and several take the lock separately, so the
			// fields may reflect slightly different moments.
			var ssv = new ContingentGuardState
			{
				IsLocal = IsLocal,
				IsConnected = IsConnected,
				IsUnreachable = IsUnreachable,
				IsTimedOut = IsTimedOut,

				ServiceStatusReceived = WasServiceStatusReceived,
				ServiceStatusRequested = WasServiceStatusRequested,

				CertificateReceived = WasCertReceived,
				CertificateIssued = WasCertIssued,

				MeshingRequestReceived = WasMeshingRequestReceived,
				MeshingResponseReceived = WasMeshingResponseReceived,

				IsMember = IsMember,

				LS0 = SetupData?.State ?? 0,
				LS = NodeState,
				RS = NodeStateRemote
			};

			return ssv;
		}

		private void SetModified()
		{
			LastModified = UniqueTimeSource.GetUniqueTime();
		}

		private void TryCompleteConnect()
		{
			// Connecting completes here only after status messages have gone both ways, a request
			// received and a response received.
			if (State is Connecting && WasServiceStatusReceived && WasServiceStatusRequested)
			{
				SetState(new Connected());
			}
		}
		//
		//	States:
		//

		protected abstract class ContingentNodeStateBase : StateBase
		{
			public DateTime TimeEntered { get; }

			public ContingentNodeStateBase() : base()
			{
				// Taken in UTC when the state object is created, just before SetState, and used by
				// GetIsTimedOut.
				TimeEntered = DateTime.UtcNow;
			}
		}
		//
		//	State-Update:
		//

		private class Commissioned : ContingentNodeStateBase
		{
		}

		private class Lookup : ContingentNodeStateBase
		{
		}

		private class Connecting : ContingentNodeStateBase
		{
		}

		protected class Connected : ContingentNodeStateBase
		{
		}

		private class InjectionWait : ContingentNodeStateBase
		{
		}

		protected class InjectionReady : ContingentNodeStateBase
		{
		}

		protected class MeshingWait : ContingentNodeStateBase
		{
		}

		protected class MeshingReady : ContingentNodeStateBase
		{
		}

		protected class RecoveryWait : ContingentNodeStateBase
		{
		}

		protected class RecoveryReady : ContingentNodeStateBase
		{
		}

		protected class JoinWait : ContingentNodeStateBase
		{
		}

		protected class JoinReady : ContingentNodeStateBase
		{
		}

		private class Operational : ContingentNodeStateBase
		{
		}

		private class Unreachable : ContingentNodeStateBase
		{
			public Exception Error { get; }

			/// <summary>
			/// Keeps the failure that caused the state so it stays available while the node is
			/// unreachable.
			/// </summary>
			public Unreachable(Exception error) : base()
			{
				Error = error;
			}
		}

		private class Decommissioned : ContingentNodeStateBase
		{
		}
	}
}
