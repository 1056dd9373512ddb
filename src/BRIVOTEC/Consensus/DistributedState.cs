/*
 * Runs one node's side of a consensus round for a single key, which ends in a master list naming
 * the nodes that hold it. Callers call Acquire, then any of the Receive methods, then Release to
 * collect the queued outgoing messages. Each Receive method locks _syncroot and records peer
 * tokens, failures and routes in _states. It then moves the state machine from Initial into
 * Congregate or ForwardAndWait, and on to Master, Secondary, Discarded or SynchronizeMaster. The
 * cycle proposal is cached in _cycle and dropped whenever routes or a peer's accepted cycle
 * change, so the next read proposes a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Factory;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Consensus.Repository;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;
using DRATAVEL.Data;
using Common;
using Common.Statistics;
using CongregationStates = BRIVOTEC.Consensus.Data.CongregationStates;

namespace BRIVOTEC.Consensus
{
	class DistributedState : IDistributedState
	{
		private static readonly AttachParameters[] NoAttachments = new AttachParameters[0];
		public static bool ShowCycles = false;
		/// <summary>
		/// ShowState and ShowMastering are read once when the type is initialized, so later changes
		/// to those trace flags do not affect them; ShowWinner below queries its flag on every
		/// access.
		/// </summary>
		public static bool ShowState = ClassTrace.IsTraceEnabled(typeof(ConsensusDSTraceFlag));
		public static bool ShowReports = false;
		public static bool ShowFailures = false;
		public static bool ShowWinnerDetails = false;
		public static bool ShowMastering = ClassTrace.IsTraceEnabled(typeof(ConsensusMasteringTraceFlag));

	public static bool ShowWinner
	{
		get
		{
			return ClassTrace.IsTraceEnabled(typeof(ConsensusWinnerTraceFlag));
		}
	}

	/// <summary>
	/// Guards _states, _waiters and the outgoing queue, and SendMessage asserts it is held. Monitor
	/// locks are reentrant, so helpers such as InstallState and CheckComplete can lock again while
	/// a Receive method already holds it.
	/// </summary>
	private readonly object _syncroot = new object();
	/// <summary>
	/// Returns a fresh array each time, so callers can keep it after OnEnterCompleted clears the
	/// collection.
	/// </summary>
	public AttachParameters[] AttachmentsPending
	{
		get
		{
			return this.ValidateAttachmentsPending();
		}
	}

	/// <summary>
	/// Rebuilt on demand: after InvalidateCycle sets _cycle to null, the next read runs a new
	/// proposal through ValidateCycle.
	/// </summary>
	public ICycle Cycle
	{
		get
		{
			return this.ValidateCycle();
		}
	}

	public DateTime Expires
	{
		get
		{
			return _expires;
		}
	}

	public bool IsExpired
	{
		get
		{
			// Every TTL here is 2 seconds, so a state entered at time t reports expired once the
			// clock passes t+2s.
			return this.Expires < DateTime.UtcNow;
		}
	}

	public MasterListJournal Journal
	{
		get;
		private set;
	}

	public ConsensusKey Key
	{
		get;
		private set;
	}

	public DateTime LastModifiedLocal
	{
		get;
		private set;
	}

	public DateTime LastModifiedMaster
	{
		get;
		private set;
	}

	public DateTime LastModifiedAttachment
	{
		get;
		private set;
	}

	public double LocalScore
	{
		get
		{
			return this.GetLocalScore();
		}
	}

	public MasterList MasterListExisting
	{
		get
		{
			return this.Journal.LastML;
		}
	}

	/// <summary>
	/// Null unless the current state carries a master list; MasterListExisting instead reads the
	/// journal's last entry.
	/// </summary>
	public MasterList MasterList
	{
		get
		{
			return (this.State as IConsensusStateWithMasterList)?.ML;
		}
	}

	public IConsensusNode Node
	{
		get;
		private set;
	}

	public int Redundancy
	{
		get
		{
			// Two members make up each master list, and the same value is passed to the cycle
			// proposal.
			return 2;
		}
	}

	public ReportCollection Reports
	{
		get;
		private set;
	}

	public RoutingRecord[] Routing
	{
		get
		{
			return this.ValidateRouting();
		}
	}

	protected NetworkAddress Self
	{
		get
		{
			return this.Node.Address;
		}
	}

	public CongregationState State
	{
		get;
		private set;
	}

	public IEnumerable<IStateOfANode> States
	{
		get
		{
			return _states.Values;
		}
	}

	/// <summary>
	/// Cached through a Lazy that InstallState replaces. Only Available entries contribute, so
	/// nodes recorded as Failure carry no token here.
	/// </summary>
	public CongregationToken[] Tokens
	{
		get
		{
			return _tokens.Value;
		}
	}

		public NetworkAddress[] Waiters
    {
        get
        {
            // Returns a copy, so callers cannot change the waiter set.
            return _waiters.ToArray();
        }
    }

	/// <summary>
	/// The key and node are required, while the journal is stored as given. A new instance starts
	/// in Initial and expires after DefaultTTL.
	/// </summary>
	public DistributedState(
		IConsensusNode node, 
		ConsensusKey key, 
		MasterListJournal journal)
	{
		this.Key = key ?? throw new ArgumentNullException();
		this.Node = node ?? throw new ArgumentNullException();
		this.Reports = new ReportCollection();
		this.Journal = journal;

		_waiters = new HashSet<NetworkAddress>();
		_forwardedto = new HashSet<NetworkAddress>();
		_states = new Dictionary<NetworkAddress, IStateOfANode>();
		_attachmentspending = new AttachmentCollection();
		_statuscheck = new HashSet<NetworkAddress>();

		this.State = new CongregationStates.Initial();
		this.UpdateExpiration(DefaultTTL);
	}

	public override string ToString()
	{
		// Used as the bracketed header of every trace line, padded to 30 characters.
		return "DS(" + this.Self.NetworkName + ","  + this.Key.To7String() + ")";
	}


	/// <summary>
	/// Logs only when condition is true; the overloads without a severity log at Debug, and Warning
	/// logs at Highlight.
	/// </summary>
	protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
	{
		if (condition)
		{
			Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
		}
	}

		protected void Trace(bool condition, string message)
		{
			if (condition)
			{
				Trace(condition, LogSeverity.Debug, message);
			}
		}

		protected void Trace(string message)
		{
			this.Trace(true, message);
		}

		protected void Warning(string message)
		{
			this.Warning(true, message);
		}

		protected void Warning(bool condition, string message, params object[] data)
		{
			if (condition)
			{
				Log.Create(LogSeverity.Highlight).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
			}
		}

	public string ToDebugString()
	{
		var builder = new StringBuilder();
		// Highest score first, so Failure entries, which score -1, come last.
		foreach (var candidate in _states.Values.OrderByDescending(e => e.Score))
		{
			builder.AppendLine(string.Format("*) {0,-10} {1} {2,-50} {3,10} {4,10} {5}", 
				candidate.Address.NetworkName,
				candidate.Address, 
				candidate, 
				candidate.RoutingVersion, 
				candidate.Score.ToString("0.000000"),
				candidate.Token.MasterListExisting));
		}

		return builder.ToString();
	}

	/// <summary>
	/// Set by Acquire and cleared by Release; the asserts check that the two calls alternate.
	/// </summary>
	private bool _wasacquired;
	private readonly HashSet<NetworkAddress> _waiters;
	/// <summary>
	/// Addresses an insert request has already gone to, so ForwardInsert never picks the same
	/// candidate twice.
	/// </summary>
	private readonly HashSet<NetworkAddress> _forwardedto;
	private readonly Dictionary<NetworkAddress, IStateOfANode> _states;
	private readonly AttachmentCollection _attachmentspending;
	/// <summary>
	/// Suspects already pinged; HashSet.Add returning false keeps each suspect to one ping for the
	/// lifetime of this instance.
	/// </summary>
	private readonly HashSet<NetworkAddress> _statuscheck;
	private Lazy<CongregationToken[]> _tokens;
	/// <summary>
	/// Counts received congregate messages; the 61st one raises an exception in ReceiveCongregate.
	/// </summary>
	private int _numberofcongregationmessages;
	private List<Message> _outgoingmessages;
	private DateTime _expires;
	private ICycle _cycle;
	private PerformanceEvent _perfe;

	/// <summary>
	/// Lifetimes in seconds, passed to UpdateExpiration.
	/// </summary>
	private const double DefaultTTL = 2.0;
	private const double InitialTTL = 2.0;
	private const double CongregateTTL = 2.0;
	private const double MasterTTL = 2.0;

	private void InvalidateTokens()
	{
		// Replaces the cache rather than clearing it, so the next Tokens read rebuilds the array
		// from the current _states.
		_tokens = new Lazy<CongregationToken[]>(this.ValidateTokens);
	}

	private CongregationToken[] ValidateTokens()
	{
		return _states.Values.OfType<Available>().Select(e => e.Token).ToArray();
	}

	/// <summary>
	/// Must come before any Receive call, with nothing left queued from an earlier round.
	/// </summary>
	public void Acquire()
	{
		DebugVerifier.Assert(!_wasacquired);
		DebugVerifier.Assert((_outgoingmessages?.Count ?? 0) == 0);
		_wasacquired = true;
	}



	public DateTime GetLastModified(NetworkAddress member)
	{
		lock (_syncroot)
		{
			if (_states.TryGetValue(member, out IStateOfANode state) && state is Available available)
			{
				return available.Token.LastModified;
			}
		}

		// A node that is unknown or recorded as failed yields the default DateTime.
		return new DateTime();
	}

	/// <summary>
	/// Null until CreateToken has installed a token for this node, which happens only when the node
	/// is a candidate in the current cycle.
	/// </summary>
	public CongregationToken GetOwnToken()
	{
		CongregationToken currenttoken = null;

		lock (_syncroot)
		{
			if (_states.TryGetValue(this.Node.Address, out IStateOfANode state) && state.Token is CongregationToken token)
			{
				currenttoken = token;
			}
		}

		return currenttoken;
	}

	/// <summary>
	/// Hands the queued messages to the caller and empties the queue; with nothing queued, it
	/// returns an empty list.
	/// </summary>
	public List<Message> Release()
	{
		lock (_syncroot)
		{
			DebugVerifier.Assert(_wasacquired);
			var m = _outgoingmessages ?? new List<Message>();
			_outgoingmessages = null;
			_wasacquired = false;
			return m;
		}
	}

	/// <summary>
	/// Attachments are captured in every state. If this node wins, they reach the master list
	/// through its token or through CollectAttachments.
	/// </summary>
	public void ReceiveInsert(InsertRequest insert)
	{
		lock (_syncroot)
		{
			this.CaptureAttachmentToBeIncluded(insert.Attachments);
			NetworkAddress sender = insert.Sender;
			bool isremote = !ReferenceEquals(sender, this.Node.Address);
			bool iscontingent = this.IsContingentMember(sender);

			// A remote sender becomes a waiter that is later sent the master list. It is also
			// marked as forwarded-to, so the insert is never sent back to it.
			if (isremote)
			{
				_waiters.Add(sender);
				_forwardedto.Add(sender);
				RoutingVector routing = insert.Routing;
				if (routing != null)
				{
					this.InstallRoute(sender, routing);
				}
			}

			if (this.State is CongregationStates.Initial || this.State is CongregationStates.ForwardAndWait)
			{
				this.Initiate(iscontingent);
			}
			else 
			{
				// Already congregating: the captured attachments are all this request contributes.
				if (this.State is CongregationStates.Congregate)
				{
					return;
				}

				if (this.State is CongregationStates.Master master)
				{
					this.ExtendMasterList(master, sender);
				}
				else if (this.State is CongregationStates.Secondary secondary)
				{
					// A secondary passes the request on to the master, the first member of its
					// list.
					this.ForwardInsert(secondary.ML.Members.First());
				}
				else if (this.State is CongregationStates.Discarded discarded)
				{
					// A node outside the master list answers with a replica so the sender learns
					// who holds the key.
					this.SendMasterReplica(discarded.ML, insert.Sender);
				}
				else
				{
					this.Warning("W3962-03: insert-request had no effect in state [" + this.State?.ToString() + "].");
				}
			}
		}
	}

	public void ReceiveCongregate(CongregateMessage congregate)
	{
		lock (_syncroot)
		{
			_numberofcongregationmessages++;
			// Guards against runaway relaying: for example, the 61st message logs the whole state
			// table and then throws.
			if (_numberofcongregationmessages > 60)
			{
				this.Warning("E3945-05: congregation message count limit exceeded:\n" + this.ToDebugString());
				throw new Exception("E3945-05: congregation message count limit exceeded.");
			}

			// Peer state is merged before Initiate so that the membership check uses a cycle
			// proposed with the new routes and tokens.
			this.CaptureRemoteState(congregate);
			this.Initiate(true);

			if (this.State is CongregationStates.Congregate)
			{
				// The cycle may just have been re-proposed, so the own token is rebuilt against
				// the current cycle ID before completion is checked.
				this.CreateToken();
				this.CheckComplete();

				// If no win moved the state on, the message is relayed in the same direction it
				// arrived from.
				if (this.State is CongregationStates.Congregate)
				{
					this.SendMessage(MessageFactory.CreateCongregate(this, congregate.Direction, this.Cycle));
				}
			}
		}
	}

	public void ReceiveMaster(MasterMessage master)
	{
		lock (_syncroot)
		{
			// Position in the list decides the role: 0 is master, a positive index is secondary,
			// and -1 means not a member.
			int index = master.List.IndexOf(this.Self);

			if (this.State is CongregationStates.Congregate)
			{
				if (index == 0)
				{
					this.Warning(true, "W3962-01: master received unexpectedly.", ObjectDebugFormatter.ToDebugString(master));
				}
				else if (0 < index)
				{
					this.SetState(new CongregationStates.Secondary(master));
				}
				else
				{
					this.SetState(new CongregationStates.Discarded(master));
				}
			}
			else if (this.State is CongregationStates.ForwardAndWait)
			{
				// This node stays outside the list, so every waiter that reached it gets a replica
				// before the node steps aside.
				if (index < 0)
				{
					foreach (var waiter in _waiters)
					{
						this.SendMasterReplica(master.List, waiter);
					}

					this.SetState(new CongregationStates.Discarded(master));
				}
				else
				{
					this.Warning("W3962-02: master received unexpectedly.");
				}
			}
			else if (this.State is CongregationStates.Secondary secondary)
			{
				// A secondary adopts the newer list and passes it on to its waiters.
				this.UpdateMasterList(secondary, master);
			}
			else
			{
				this.Trace(false, "W3948-04: master message [" + master + "] was not used in state [" + this.State?.ToString() + "].");
			}
		}
	}

	public void ReceiveReport(Report report)
	{
		lock (_syncroot)
		{
			this.Reports.AddReport(report);
			this.ApplyReports();
		}
	}

	public void UpdateLastModifiedAttachment(DateTime lastrts)
	{
		lock (_syncroot)
		{
			// Only moves forward; an older timestamp is ignored.
			if (this.LastModifiedAttachment < lastrts)
			{
				this.LastModifiedAttachment = lastrts;
			}
		}
	}

	/// <summary>
	/// Valid only while synchronizing. It switches to the Master state held by SynchronizeMaster
	/// and throws in any other state.
	/// </summary>
	public void SynchronizeComplete()
	{
		lock (_syncroot)
		{
			if (this.State is CongregationStates.SynchronizeMaster synchronize)
			{
				this.SetState(synchronize.MasterToBe);
			}
			else
			{
				throw new InvalidOperationException();
			}
		}
	}

	/// <summary>
	/// Nodes with no entry count as available, while any other non-Available entry, such as
	/// Failure, does not. It serves as the cycle proposal's IsAvailable, so reported failures drop
	/// out of new cycles.
	/// </summary>
	public bool CheckAvailable(NetworkAddress address)
	{
		bool isavailable = true;

		lock (_syncroot)
		{
			if (_states.TryGetValue(address, out IStateOfANode candidate))
			{
				isavailable = candidate is Available;
			}
		}

		return isavailable;
	}

	private void CaptureAttachmentToBeIncluded(IEnumerable<AttachParameters> attachments)
	{
		_attachmentspending.AddRange(attachments);
	}

	private void ClearAttachmentsPending()
	{
		_attachmentspending.Clear();
	}

	private AttachParameters[] ValidateAttachmentsPending()
	{
		return _attachmentspending.ToArray();
	}

	/// <summary>
	/// Merges the local pending attachments with those carried in every available peer's token;
	/// Union drops entries that compare equal.
	/// </summary>
	private AttachParameters[] CollectAttachments()
	{
		var missingattachments = States.OfType<Available>().SelectMany(s => s.Token.AttachmentsPending ?? NoAttachments);
		var allpending = this.AttachmentsPending.Union(missingattachments);
		return new AttachmentCollection(allpending).ToArray();
	}

	private RoutingRecord[] ValidateRouting()
	{
		// Lists cycle candidates this instance has no state for yet, so peers can learn their
		// routes.
		return this.Cycle.Candidates.Where(c => !_states.ContainsKey(c.Address)).Select(c => new RoutingRecord(c)).ToArray();
	}

	/// <summary>
	/// Null arrays count as empty. Reports go first and ApplyReports runs last, so failures named
	/// in the message become Failure entries after the tokens are installed.
	/// </summary>
	private void CaptureRemoteState(CongregateMessage congregate)
	{
		foreach (var report in congregate.Reports ?? new Report[0])
		{
			this.CaptureReport(report);
		}

		foreach (var routing in congregate.Routing ?? new RoutingRecord[0])
		{
			this.InstallRoute(routing.Address, routing.Routing);
		}

		foreach (var token in congregate.Tokens ?? new CongregationToken[0])
		{
			this.CaptureToken(token);
		}

		foreach (var waiter in congregate.Waiters ?? new NetworkAddress[0])
		{
			_waiters.Add(waiter);
		}

		this.ApplyReports();
	}

	private void CaptureToken(CongregationToken token)
	{
		// Compares the cycle IDs by reference. When a peer accepted a different cycle, the local
		// proposal is dropped, and the next one includes that cycle's members as required nodes.
		if (!ReferenceEquals(token.AcceptedCycle, this.Cycle.ID))
		{
			this.InvalidateCycle();
		}

		this.InstallToken(token);
		this.InstallRoute(token.Address, token.Routing);
	}

	private void InstallRoute(NetworkAddress address, RoutingVector routing)
	{
		// Drops the cycle only when the node reports that the route changed.
		if (this.Node.UpdateRemoteRoute(address, routing))
		{
			this.InvalidateCycle();
		}
	}

	private void InstallToken(CongregationToken token)
	{
		this.InstallState(new Available(token));
	}

	private void InstallState(IStateOfANode snew)
	{
		lock (_syncroot)
		{
			// Ignore previous state.
			_states.TryGetValue(snew.Address, out _);
			// Overwrites any earlier entry, so a Failure can replace an Available entry for the
			// same address and the other way round.
			_states[snew.Address] = snew;
		}

		this.InvalidateTokens();
	}

	/// <summary>
	/// Returns true only when this node won. An incomplete cycle, more than one accepted cycle, or
	/// a better-ranked peer all leave the state unchanged and return false.
	/// </summary>
	private bool CheckComplete()
	{
		bool completed = true;

		lock (_syncroot)
		{
			if (this.IsCycleComplete())
			{
				var states = States.OfType<Available>();
				var scycle = states.GroupBy(s => s.AcceptedCycle);

				// Proceed to winning if there's only one proposed cycle.
				if (1 == scycle.Count())
				{
					// For example, if A scores 0.9 and B scores 0.7 and both accepted the same
					// cycle, A ranks first: A wins, while B waits for A's master message.
					var aggregate = states.OrderBy(e => e, new ScoreComparer()).First();

					if (aggregate.Address.Equals(this.Node.Address))
					{
						this.WinCongregation();
					}
					else
					{
						completed = false;
					}
				}
				else
				{
					this.Trace(ShowCycles, "M3945-04: multiple cycles (" + scycle.Count() + ") exist:\n- " + string.Join("\n- ", scycle.Select(e => e.Key)) + "\n" + ConsensusCycleOperations.ToDebugString(this.Cycle, null, null));
					completed = false;
				}
			}
			else
			{
				this.Trace(ShowCycles, "M3946-01: incomplete cycle (" + this.Cycle?.ToString() + "):\n" + ConsensusCycleOperations.ToDebugString(this.Cycle, (a) => _states.ContainsKey(a), (a) => _states.TryGetValue(a, out IStateOfANode candidate) ? candidate.AcceptedCycle : null));
				completed = false;
			}
		}

		return completed;
	}

	private void CreateToken()
	{
		lock (_syncroot)
		{
			// A node that is not a candidate at position 0 creates no token.
			var selfcandidate = this.Cycle.GetCandidate(this.Node.Address, 0);

			if (selfcandidate != null)
			{
				// Snapshot of the local replica's age. OnEnterCompleted later compares it with the
				// master's to decide whether to pull replication.
				this.LastModifiedLocal = this.Node.Database.ReplicationStatus(this.Key.Bytes).LastModified;

				var token = new CongregationToken
				{
					Address = this.Node.Address,
					AcceptedCycle = this.Cycle.ID,
					Score = selfcandidate.Score,
					Routing = this.Node.Routing,
					MasterListExisting = this.MasterListExisting,
					AttachmentsPending = this.AttachmentsPending,
					TimeCreated = Security.TimestampFactory.GetNextTimestamp(),
					LastModified = this.LastModifiedLocal
				};

				this.InstallToken(token);
			}
		}
	}

	private bool IsContingentMember(NetworkAddress address)
	{
		return this.Node.Contingent.GetNodeGuard(address)?.IsMember ?? false;
	}

	/// <summary>
	/// Each new state triggers its own entry action. Congregate builds a token, ForwardAndWait
	/// forwards the insert, SynchronizeMaster starts node synchronization, and completed states run
	/// OnEnterCompleted.
	/// </summary>
	private void SetState(CongregationState snew)
	{
		this.Trace(ShowState, "M4754-09: state [" + this.State.ToString().PadRight(30) + "] to [" + snew + "] ...");
		this.State = snew;
		if (snew is CongregationStates.Congregate)
		{
			this.OnEnterCongregate();
		}
		else if (snew is CongregationStates.ForwardAndWait)
		{
			this.ForwardInsert();
		}
		else if (snew is CongregationStates.SynchronizeMaster)
		{
			this.Node.SynchronizeBegin(this);
		}
		else if (snew is ConsensusStateCompleted)
		{
			this.OnEnterCompleted(snew);
		}
	}

	private void OnEnterCongregate()
	{
		this.CreateToken();
		// When the newly created own token is the only entry, no peer has congregated yet, so this
		// node starts the exchange in both directions.
		if (1 == _states.Count)
		{
			this.TriggerCongregation();
		}
		this.UpdateExpiration(CongregateTTL);
		_perfe = new PerformanceEvent("CUBE.Unity.Congregation");
	}

	/// <summary>
	/// The master list now carries the attachments, so the pending set is cleared. The performance
	/// event from Congregate is reused if one exists; otherwise a new one is created, tagged with
	/// the outcome and disposed.
	/// </summary>
	private void OnEnterCompleted(CongregationState snew)
	{
		_perfe = _perfe ?? new PerformanceEvent("CUBE.Unity.Congregation");
		this.ClearAttachmentsPending();
		this.Node.CaptureMasterList(this);
		this.UpdateExpiration(MasterTTL);

		if (snew is CongregationStates.Secondary secondary)
		{
			this.LastModifiedMaster = secondary.LastModified;
			// For example, if the local LastModified is t1 and the master's is a later t2, the
			// local replica is behind and pulls replication.
			if (this.LastModifiedLocal < this.LastModifiedMaster)
			{
				this.Node.PullReplication(this);
			}
			_perfe.AddEventKey("CUBE.Unity.Congregation.Secondary");
		}
		else if (snew is CongregationStates.Master master)
		{
			this.NotifyListeners(master.ML);
			_perfe.AddEventKey("CUBE.Unity.Congregation.Master");
		}
		else
		{
			_perfe.AddEventKey("CUBE.Unity.Congregation." + snew.GetType().Name);
		}

		_perfe.Dispose();
		_perfe = null;
	}

	private void ForwardInsert()
	{
		// Sends to at most one node per call: the highest-scoring candidate not yet contacted. For
		// example, with A at 0.8 already contacted and B at 0.5, B is chosen. When every candidate
		// has been contacted, nothing is sent.
		foreach (var candidate in this.Cycle.Candidates.Where(c => !_forwardedto.Contains(c.Address)).OrderByDescending(c => c.Score).Take(1))
		{
			_forwardedto.Add(candidate.Address);
			this.SendMessage(MessageFactory.CreateInsertRequest(this.Node, this.Key, candidate.Address, this.AttachmentsPending));
		}
	}

	private void ForwardInsert(NetworkAddress destination)
	{
		_forwardedto.Add(destination);
		this.SendMessage(MessageFactory.CreateInsertRequest(this.Node, this.Key, destination, this.AttachmentsPending));
	}

	private void CaptureReport(Report report)
	{
		this.Reports.AddReport(report);
	}

	/// <summary>
	/// Turns each newly failed node into a Failure entry and pings each new suspect once. If
	/// anything new turned up, a forwarding node tries the next candidate, while a congregating
	/// node re-proposes the cycle without the failed nodes and restarts both directions.
	/// </summary>
	private void ApplyReports()
	{
		int unexplained = 0;

		foreach (var failed in Reports.Failed)
		{
			bool isreported = false;

			if (_states.TryGetValue(failed, out IStateOfANode state) && state is Failure)
			{
				isreported = true;
			}

			if (!isreported)
			{
				this.Trace(ShowFailures, "##### FAILURE of node " + failed + " ...");

				this.InstallState(new Failure(failed));

				unexplained++;
			}
		}

		foreach (var suspect in Reports.Suspect)
		{
			if (_statuscheck.Add(suspect))
			{
				this.SendMessage(new PingRequest
				{
					Sender = this.Node.Address,
					Recipient = suspect
				});

				unexplained++;
			}
		}

		if (0 < unexplained)
		{
			if (this.State is CongregationStates.ForwardAndWait)
			{
				this.ForwardInsert();
			}
			else if (this.State is CongregationStates.Congregate)
			{
				this.InvalidateCycle();
				this.TriggerCongregation();
			}
		}
	}

	private void InvalidateCycle()
	{
		_cycle = null;
	}

	private ICycle ValidateCycle()
	{
		if (_cycle == null)
		{
			// RequiredNodes holds every member of the cycles that available peers accepted, so a
			// new proposal keeps nodes others already agreed on.
			var parameters = new CycleParameters
			{
				Redundancy = this.Redundancy,
				IsAvailable = this.CheckAvailable,
				RequiredNodes = this.States.OfType<Available>().SelectMany(e => e.AcceptedCycle.Members).ToList()
			};

			_cycle = ConsensusCycleOperations.Propose(this.Node.RT, this.Key, parameters);
		}

		return _cycle;
	}

	private bool IsCycleComplete()
	{
		// Any entry counts as heard, including a Failure, so a failed member does not block
		// completion.
		return !this.Cycle.Members.Where(m => !_states.ContainsKey(m)).Any();
	}

	/// <summary>
	/// Initial picks its role from membership in the cycle. ForwardAndWait joins if a changed cycle
	/// now includes this node, and otherwise forwards again. Other states are left alone.
	/// </summary>
	private void Initiate(bool frommember)
	{
		var contained = this.Cycle.Contains(this.Node.Address);

		if (this.State is CongregationStates.Initial)
		{
			if (contained)
			{
				this.SetState(new CongregationStates.Congregate());
			}
			else
			{
				this.SetState(new CongregationStates.ForwardAndWait());
			}
		}
		else if (this.State is CongregationStates.ForwardAndWait)
		{
			if (contained)
			{
				this.SetState(new CongregationStates.Congregate());
			}
			else
			{
				this.ForwardInsert();
			}
		}
	}

	private void TriggerCongregation()
	{
		this.SendMessage(MessageFactory.CreateCongregate(this, CongregationDirection.Left, this.Cycle));
		this.SendMessage(MessageFactory.CreateCongregate(this, CongregationDirection.Right, this.Cycle));
	}

	private void WinCongregation()
	{
		// Item2 is true when a new master list was built; that choice raises the win log to
		// Highlight.
		var builder = false;
		var builtmasterlist = this.CreateMasterList();
		var builtfirstml = builtmasterlist.Item1;
		builder = builtmasterlist.Item2;
		this.Trace(ShowWinner, builder ? LogSeverity.Highlight : LogSeverity.Debug, "***** " + this.Node.Address + " WINS " + this.Cycle.Members.Length + "-cycle [" + builtfirstml + "] " + builtfirstml.Timestamp.ToString("O") + " *****" + (ShowWinnerDetails ? "\n" + this.ToDebugString() : ""));

		var master = new CongregationStates.Master(builtfirstml)
		{
			IsSynchronized = this.Journal.IsComplete
		};

		// As master, its own data counts as current, so both master and attachment times start
		// from the local snapshot.
		this.LastModifiedMaster = this.LastModifiedLocal;
		this.LastModifiedAttachment = this.LastModifiedMaster;

		CongregationState state = master;
		var previous = master.ML.Previous;
		if (previous != null)
		{
			NetworkAddress currentmaster = master.ML.Members.First();
			NetworkAddress previousmaster = previous.Members.First();
			if (!currentmaster.Equals(previousmaster))
			{
				this.Trace(ShowMastering, "M3848-05: master change " + previousmaster + " -> " + currentmaster + ", " + (!master.IsSynchronized ? "synchronize" : "ok") + " [" + master.ML +  "] previous [" + previous + "] ...");
			}

			// A changed list with an incomplete journal waits in SynchronizeMaster until
			// SynchronizeComplete. A first list with no predecessor goes straight to Master.
			if (!master.IsSynchronized)
			{
				state = new CongregationStates.SynchronizeMaster(master);
			}
		}

		this.SetState(state);
	}

	private void NotifyListeners(MasterList masterlist)
	{
		// All available peers plus the waiters, with duplicates removed by the set. The next
		// overload skips this node by reference comparison.
		var listeners = new HashSet<NetworkAddress>(this.States.OfType<Available>().Select(e => e.Address).Concat(_waiters));
		NotifyListeners(masterlist, listeners);
	}

	private void NotifyListeners(MasterList masterlist, IEnumerable<NetworkAddress> listeners)
	{
		foreach (var recipient in listeners.Where(e => !ReferenceEquals(e, this.Node.Address)))
		{
			SendMessage(MessageFactory.CreateMaster(this, recipient, masterlist, MasterDisposition.primary));
		}
	}

	private MasterList GetExistingMasterList()
	{
		// Picks the highest-sequenced list among the peers' existing lists; the result is null
		// when no peer reported one.
		MasterList targetml = this.States
			.OfType<Available>()
			.Select(e => e.Token.MasterListExisting)
			.OfType<MasterList>()
			.OrderByDescending(m => m.Sequence)
			.FirstOrDefault();

		return targetml;
	}

	private (MasterList, bool) CreateMasterList()
	{
		var targetml = this.GetExistingMasterList();
		var consensusmembers = States.
			OfType<Available>()
			.OrderBy(e => e, new ScoreComparer())
			.Select(e => e.Address)
			.Take(this.Redundancy)
			.ToArray();

		var attachments = this.CollectAttachments();

		MasterList built;
		bool issequenced;

		// The existing list is reused only when no attachments are pending and its members match.
		// For example, if the existing list is [A,B], the top two are A and B, and there are no
		// attachments, it is reused with false. If C outranks B, a new list [A,C] is built,
		// chained to the old one, with true.
		if (targetml != null && 
			0 == attachments.Length &&
			targetml.AreMembersEqual(consensusmembers))
		{
			built = targetml;
			issequenced = false;
		}
		else
		{
            var timestamp = Security.TimestampFactory.GetNextTimestamp();
			built = new MasterList(this.Key, consensusmembers, targetml, timestamp, attachments);
			issequenced = true;
		}

		return (built, issequenced);
	}

	private void SendMasterReplica(MasterList list, NetworkAddress recipient)
	{
		this.SendMessage(MessageFactory.CreateMaster(this, recipient, list, MasterDisposition.replica));
	}

	private void ExtendMasterList(CongregationStates.Master state, NetworkAddress requestor)
	{
		// With attachments pending, the master issues a new list with the same members chained to
		// the old one. It notifies the members and the requestor; otherwise only the requestor
		// gets the current list.
		if (0 < _attachmentspending.Count)
		{
			var oldmaster = state.ML;
			this.Trace(ShowMastering, "U3962-06: attachments are pending, extend master-list ...");
			var timestamp = Security.TimestampFactory.GetNextTimestamp();
			var newmaster = new MasterList(this.Key, oldmaster.Members, oldmaster, timestamp, _attachmentspending.ToArray());
			this.SetState(new CongregationStates.Master(newmaster));
			NotifyListeners(newmaster, newmaster.Members.Union(new[] { requestor }));
		}
		else
		{
			NotifyListeners(state.ML, new NetworkAddress[] { requestor });
		}
	}

	private void UpdateMasterList(CongregationStates.Secondary state, MasterMessage master)
	{
		this.Trace(ShowMastering, "M3962-08: master-list update in [" + this.State?.ToString() + "] set [" + master.List + "] ...");
		this.SetState(new CongregationStates.Secondary(master));
		this.NotifyListeners(master.List, _waiters);
	}

	private void UpdateExpiration(double ttl)
	{
		_expires = DateTime.UtcNow.AddSeconds(ttl);
	}

	private void SendMessage(Message message)
	{
		// Outgoing messages may be queued only under the lock. The queue is created on first use
		// and drained by Release.
		DebugVerifier.Assert(Monitor.IsEntered(_syncroot));
		_outgoingmessages = _outgoingmessages ?? new List<Message>();
		_outgoingmessages.Add(message);
	}

	private double GetLocalScore()
	{
		// Stays -1 until the round has completed and this node has its own entry.
		var localscore = -1.0;

		if (this.State is ConsensusStateCompleted)
		{
			if (_states.TryGetValue(this.Node.Address, out IStateOfANode state))
			{
				localscore = state.Score;
			}
		}

		return localscore;
	}

		/// <summary>
		/// Ranks higher scores first. Equal scores are ordered by string comparison of SAddress, so
		/// A at 0.5 and B at 0.5 always sort the same way.
		/// </summary>
		class ScoreComparer : IComparer<IStateOfANode>
	{
		public int Compare(IStateOfANode x, IStateOfANode y)
		{
			int output;

			if (x.Score > y.Score)
			{
				output = -1;
			}
			else if (x.Score < y.Score)
			{
				output = +1;
			}
			else
			{
				output = string.Compare(x.Address.SAddress, y.Address.SAddress);
			}

			return output;
		}
	}

	/// <summary>
	/// A peer whose token has been received; its properties read from that token, and State is not
	/// supported.
	/// </summary>
	class Available : IStateOfANode
	{
		public NetworkAddress Address
		{
			get
			{
				return this.Token.Address;
			}
		}

		public CycleIdentifier AcceptedCycle
		{
			get
			{
				return this.Token.AcceptedCycle;
			}
		}

		public bool IsDefect
		{
			get
			{
				return false;
			}
		}

		public long RoutingVersion
		{
			get
			{
				return this.Token.Routing.Version;
			}
		}

		public double Score
		{
			get
			{
				return this.Token.Score;
			}
		}

				public CongregationState State
        {
            get
            {
                throw new NotSupportedException();
            }
        }

		public CongregationToken Token
		{
			get;
		}

		public Available(CongregationToken token)
		{
			this.Token = token ?? throw new ArgumentNullException();
		}

		public override string ToString()
		{
			return GetType().Name + "(" + this.AcceptedCycle?.ToString() + ")";
		}
	}

	/// <summary>
	/// Marks a reported failed node. It has no token or accepted cycle and scores -1; it counts as
	/// heard for cycle completion but as unavailable for new proposals.
	/// </summary>
	class Failure : IStateOfANode
	{
		public NetworkAddress Address
		{
			get;
			private set;
		}

		public CycleIdentifier AcceptedCycle
		{
			get
			{
				return null;
			}
		}

		public long RoutingVersion
		{
			get
			{
				return 0;
			}
		}

		public CongregationToken[] RoutingStatus
		{
			get
			{
				return null;
			}
		}

		public double Score
		{
			get
			{
				return -1;
			}
		}

				public CongregationState State
		{
			get
			{
				return null;
			}
		}

		public CongregationToken Token
		{
			get
			{
				return null;
			}
		}

		public Failure(NetworkAddress address)
		{
			this.Address = address;
		}

		public override string ToString()
		{
			return GetType().Name;
		}
	}
}
}
