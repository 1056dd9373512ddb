/*
 * Serializes shared and exclusive locking of one path through a per-path state machine whose
 * handlers run on queued events. A request creates a LockHandle and a LockWaiter; the enqueue
 * event puts the handle in a first-come queue, and FlushQueue moves compatible heads into the
 * active set and queues a grant. A grant in a non-default domain first escalates: it takes a
 * distributed lock on the collection's master repository and pulls from it, and when the last
 * holder leaves, de-escalation pushes back and releases that lock. Handles complete a task on
 * grant or cancel, and OnTick releases those that time out or expire.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

using System.Data;
using System.Data.Common;

using DORLERIA.Diagnostics;

using Common;
using Common.Stateful;

using DORLERIA.Collections;
using DORLERIA.Collections.Data;

using DORLERIA.Repositories;
using DORLERIA.FileSystems;
using DORLERIA.Interfaces;


namespace DORLERIA.Collections.Locking
{
	///**********************************************************************/
	///// <summary>
	///// LockEntry is borked single thread operation
	///// </summary>
	internal class LockEntry: StatefulObject, ILockEntry
	{
		///**********************************************************************/
		public LockEntry(LockManager manager, IEnumerable<string> path)
		{
			Manager = manager ?? throw new ArgumentNullException(nameof(manager));
			// The path is enumerated once into Segments; Path and the token prefix both derive
			// from that array.
			Segments = path.ToArray();
			Path = Segments.ToPath();
			// Each handle token on this entry ends with this prefix, a hash of the path, so tokens
			// from different paths differ in their suffix.
			TokenPrefix = Path.ToSHA256().To20String();
			_waiters = new LockWaiterQueue();
			_active = new HashSet<LockHandle>();
			_tokenmap = new Dictionary<string, LockHandle>();
			_escalating = new Queue<LockHandle>();

			// Registers one handler per event type; the async escalation and de-escalation methods
			// only queue these events and never set the state themselves.
			AddHandler<EnqueueHandleEvent>(ProcessEnqueueHandle);
			AddHandler<GrantLockEvent>(ProcessGrantLock);
			AddHandler<EscalationCompletedEvent>(ProcessEscalationCompleted);
			AddHandler<EscalationNotPossibleEvent>(ProcessEscalationNotPossible);
			AddHandler<DeescalationCompletedEvent>(ProcessDeescalationCompleted);
			AddHandler<ReleaseLockEvent>(ProcessReleaseLock);
			AddHandler<ErrorEvent>(ProcessError);
		}
		///**********************************************************************/
		public override string ToString() => GetType().Name;
		///**********************************************************************/
		#region Implementation

		protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(DORLERIALockEventsTraceFlag));

		private bool ShowLocks => ClassTrace.IsTraceEnabled(typeof(DORLERIALockEntryTraceFlag));

		private bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIALockVerboseTraceFlag));

		/// <summary>
		/// DLM tracing is on when either verbose tracing or the DLM-specific flag is enabled.
		/// </summary>
		private bool ShowDLM => Verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIALockDLMTraceFlag));

		private void TraceLock(string prefix, LockHandle next)
		{
			if ( ShowLocks )
			{
				var status = next.IsExclusive ? LogSeverity.Debug : LogSeverity.Debug;
				Log.Create(status)
					.WithHeader($"M4325-02: LOCK {prefix} <{next.Token}> {Path.Quote()} ({(next.IsExclusive ? "exclusive" : "shared")}).")
					.Submit();
			}
		}

		///**********************************************************************/
	    private void Check(bool condition, string message = null)
	    {
		    // Guards internal invariants, such as being inside event processing, by throwing
		    // ApplicationException when the condition is false.
		    if ( !condition )
		        throw new ApplicationException(message ?? "M4612-13: lock entry check error.");
	    }
	    ///**********************************************************************/
		protected override void OnEnterState(StateBase snew)
	    {
		    // Entering Idle disposes any collected distributed lock handles and grants queued
		    // waiters; entering Escalating starts EscalateLock, and entering Deescalating starts
		    // DeescalateLock with the held escalation result.
		    base.OnEnterState(snew);
		    if ( snew is Idle )
		    {
			    // Distributed lock handles gathered by AddLockWaste are disposed on the deferred
			    // worker, off the event-processing path, after the entry has gone idle.
			    var disposal = DetachLockWaste();

			    if ( disposal != null )
				    DeferredCompletionWorker.Instance.QueueWork(() => disposal.Dispose());

			    // Waiters that queued during an acquisition, escalation or de-escalation get their
			    // chance once the entry is idle again.
			    FlushQueue();
		    }
		    else if ( State is Escalating )
				EscalateLock();
		    else if ( State is Deescalating deesc )
				DeescalateLock(deesc.Escalator);
		}
	    ///**********************************************************************/
	    private void ProcessEnqueueHandle(EnqueueHandleEvent e)
	    {
		    // The first enqueue moves the entry out of Initial so the request is accepted by the
		    // check below.
		    if ( State is Initial )
				SetState(new Idle());

		    // Every state except Initial and Failed derives from AcceptWaiter, so in Failed the
		    // request is reported as unhandled instead of being queued.
		    if ( State is AcceptWaiter )
		    {
				// The token is registered before the handle joins the queue; a token already in
				// the map makes Dictionary.Add throw.
				lock ( _tokenmap )
				    _tokenmap.Add(e.Handle.Token, e.Handle);

			    lock ( _syncroot )
				    _waiters.Add(e.Handle);

			    // Flushing is tried only when idle, or when both the current acquisition and the
			    // new request are shared; otherwise the request waits for a release, and while
			    // escalating or de-escalating it waits until Idle is entered.
			    if ( State is Idle || (State is Acquired oa && !oa.Exclusive && !e.Handle.IsExclusive) )
				    FlushQueue();
		    }
		    else
			    ReportUnhandledEvent(e);
		}
		///**********************************************************************/
		private void ProcessGrantLock(GrantLockEvent e)
	    {
		    // Handles granted by FlushQueue arrive here; a domain above the default needs the
		    // distributed lock first, so the handle is parked, while default-domain grants are
		    // signalled at once.
		    var handle = e.Handle;

			try
		    {
			    if ( default(LockDomain) < handle.Domain )
			    {
				    if ( State is Acquired oa )
				    {
					    // An acquisition that already escalated holds the distributed lock, so the
					    // grant is signalled at once.
					    if ( oa.Deescalate != null )
						    SignalHandle(handle, true);
					    else
					    {
						    // The first such grant parks the handle and moves to Escalating, which
						    // starts EscalateLock and keeps this Acquired state to return to.
						    _escalating.Enqueue(handle);
						    SetState(new Escalating(oa));
					    }
				    }
				    else if ( State is Escalating )
				    {
					    // Further grants during escalation are parked too and are signalled
					    // together when it completes or fails.
					    _escalating.Enqueue(handle);
				    }
				    else
					    throw new InvalidOperationException($"E4613-11: cannot escalate in state [{State}].");
			    }
			    else
				    SignalHandle(e.Handle, true);
		    }
		    catch ( Exception x )
		    {
			    // A failed grant cancels the handle, completing its Start task as cancelled, while
			    // it remains in the active set until a release or expiry removes it.
			    Warning(true, $"W4683-09: lock grant failed: {x.Message}", x);
			    SignalHandle(e.Handle, false);
		    }
		}
		///**********************************************************************/
		private void ProcessEscalationCompleted(EscalationCompletedEvent e)
	    {
		    // The Acquired state saved when escalation began is restored, now carrying the
		    // escalation result.
		    if ( State is Escalating esc )
				EscalationComplete(esc.Previous, e);
		    else
				ReportUnhandledEvent(e);
		}
		///**********************************************************************/
		private void ProcessEscalationNotPossible(EscalationNotPossibleEvent e)
	    {
		    // When escalation is not possible, the previous acquisition is restored without a
		    // result, so parked handles are granted with no distributed lock and the next
		    // non-default grant will try to escalate again.
		    if ( State is Escalating esc )
				EscalationComplete(esc.Previous, null);
		    else
				ReportUnhandledEvent(e);
	    }
		///**********************************************************************/
		private void ProcessDeescalationCompleted(DeescalationCompletedEvent e)
	    {
		    if ( State is Deescalating )
				SetState(new Idle());
		    else
				ReportUnhandledEvent(e);
		}
	    ///**********************************************************************/
		private void ProcessReleaseLock(ReleaseLockEvent e)
	    {
		    // In Acquired the handle leaves the active set, or the queue if still waiting; in
		    // other states only a waiting handle can be removed and cancelled, and an active
		    // handle released while escalating or de-escalating is reported as unhandled.
		    if ( State is Acquired oa )
				ReleaseOne(oa, e.Handle);
		    else if ( RemoveWaiter(e.Handle) )
				SignalHandle(e.Handle, false);
		    else
				ReportUnhandledEvent(e);
	    }
	    ///**********************************************************************/
		private void ProcessError(ErrorEvent e)
	    {
		    // An error during escalation cancels the parked handles and resumes the previous
		    // acquisition, so later releases are still handled; the cancelled handles leave the
		    // active set, so the path does not stay locked by them.
		    if ( State is Escalating esc )
		    {
			    // Restored before the loop, so the state change made by ReleaseOne when the last
			    // handle leaves is the one that remains; this previous acquisition holds no
			    // escalation result, so that change is to Idle.
			    SetState(esc.Previous);
			    while ( 0 < _escalating.Count )
			    {
				    var handle = _escalating.Dequeue();
				    SignalHandle(handle, false);
				    ReleaseOne(esc.Previous, handle);
			    }
		    }
		    else if ( !(State is Failed) )
		    {
			    // Any other error moves the entry to Failed, where later enqueue requests are
			    // reported rather than queued; a further error while Failed is ignored.
			    Warning(true, $"E5127-01: ### FATAL ### lock entry error in state [{State}]:", e.Error);
					SetState(new Failed(e.Error));
		    }
	    }
	    #endregion
		#region ILockEntry

		///**********************************************************************/
		///// <summary>
		///// Get all the lock handles held by this lock entry.
		///// </summary>
		///// <returns>A sequence of handles held by this lock entry.</returns>
		public IEnumerable<ILockHandle> GetAllHandles()
	    {
		    // Returns a snapshot of waiters in queue order followed by active handles, copied
		    // under the lock so later changes do not affect it.
		    lock ( _syncroot )
			    return _waiters.Concat(_active).ToList();
	    }
		///**********************************************************************/
		///// <summary>
		///// Get a new waiter for a lock being requested by a client.
		///// </summary>
		///// <param name="parameters">The lock attributes</param>
		///// <returns>A waiter representing the pending lock request.</returns>
		///// <remarks>
		///// The handle represents the prospective lock rather than an acquired
		///// one.  To see whether the request was granted, check <see cref="LockHandle.WasAcquired">
		///// handle.WasAcquired</see> after awaiting the <see cref="LockHandle.Start"/> method.
		///// </remarks>
		public ILockWaiter GetWaiter(LockParameters parameters)
		{
			// The token and the timeout clock are fixed here at creation, not at Start; the handle
			// joins the queue only when the enqueue event is processed.
			var handle = new LockHandle(this, parameters);

			QueueEvent(new EnqueueHandleEvent(handle));

		    ILockWaiter waiter = new LockWaiter(handle);

			return waiter;
	    }
		///**********************************************************************/
		///// <summary>
		///// Returns one or more active handles matching a specified token.
		///// </summary>
		///// <param name="token">
		///// If a value is specified it is used to exactly
		///// match a valid active lock handle, otherwise all active handles
		///// are returned.
		///// </param>
		///// <returns>
		///// A possibly empty list of active handles matching a token argument.
		///// </returns>
		public IEnumerable<ILockHandle> QueryActive(string token = null)
	    {
		    IEnumerable<ILockHandle> handles;

		    // Both locks are taken, _syncroot first, so the active set and token map are read
		    // consistently.
		    lock ( _syncroot )
		    lock ( _tokenmap )
		    {
			    if ( token == null )
			    {
				    handles = _active.ToList();
			    }
			    else if ( _tokenmap.TryGetValue(token, out LockHandle handle) && _active.Contains(handle) )
			    {
				    handles = new ILockHandle[] { handle };
			    }
			    else
			    {
				    handles = new ILockHandle[0];
			    }
		    }
		    return handles;
	    }
		///**********************************************************************/
		#endregion
		#region IEntryPeriodicTask

		///**********************************************************************/
		///// <summary>
		///// Perform lock maintenance tasks for this lock entry.
		///// </summary>
		public void OnTick()
	    {
		    // Collects waiters past the acquisition timeout and active handles past their
		    // expiration, then releases them outside the lock; Release only queues an event.
		    var expired = new List<LockHandle>();

		    lock ( _syncroot )
				expired.AddRange(_waiters.Where(e => e.IsWaitTimeout).Concat(_active.Where(e => e.IsExpired)));

			if ( expired.Any() )
		    {
			    foreach ( var handle in expired )
				    Release(handle);
		    }
	    }

		#endregion
		#region IKeyValuePairLock

		///*************************************************************************/
		///// <summary>
		///// Releases a specified lock.
		///// </summary>
		///// <param name="argument">The lock handle to be released.</param>
		public void Release(ILockHandle argument)
		{
			// Only handles created by a LockEntry are accepted; the release itself happens later,
			// when the queued event is processed.
			if ( argument is LockHandle handle )
				QueueEvent(new ReleaseLockEvent(handle));
			else
				throw new ArgumentException("E4613-07: bad handle.");
		}
		///*************************************************************************/
		///// <summary>
		///// Releases a lock, given the lock token.
		///// </summary>
		///// <param name="token">The lock token to be released.</param>
		public void Release(string token)
		{
			LockHandle handle = null;

			lock ( _tokenmap )
				_tokenmap.TryGetValue(token, out handle);

			// Tokens leave the map once a release is processed, so a later release of the same
			// token only logs a warning.
			if ( handle != null )
				Release(handle);
			else
				Warning(true, $"W4613-06: invalid handle specified to release.");
		}

		///**********************************************************************/
		private bool RemoveWaiter(LockHandle handle)
	    {
		    // A request cancelled while the entry escalates or de-escalates leaves the queue too.
		    bool removed;
		    lock ( _syncroot )
			    removed = _waiters.Remove(handle);
		    // The token map is cleaned too, so a later release by token warns instead of finding a
		    // stale handle.
		    if ( removed )
			    lock ( _tokenmap )
				    _tokenmap.Remove(handle.Token);
		    return removed;
	    }
		///**********************************************************************/
		private bool RemoveActive(LockHandle handle)
	    {
		    lock ( _syncroot )
			    return _active.Remove(handle);
	    }
	    ///**********************************************************************/
		private void ReleaseOne(Acquired acquired, LockHandle handle)
	    {
		    // The token is removed first, whether the handle turns out to be active or waiting.
		    lock ( _tokenmap )
			    _tokenmap.Remove(handle.Token);

		    if ( RemoveActive(handle) )
		    {
			    // Any release clears the exclusive flag; an exclusive holder is always alone and
			    // shared holders are only granted when no exclusive one is active, so the
			    // remaining holders are shared.
			    _isexclusive = false;

				Manager.ReportLock(handle, false);

			    TraceLock("-----", handle);

				// The entry leaves Acquired only when the last active handle goes: to Deescalating
				// if an escalation result is held, otherwise to Idle.
				if ( _active.Count == 0 )
			    {
					// Determine if the lock entry is idle or if de-escalation is required.
				    var deesc = acquired.Deescalate;

					if ( deesc != null )
						SetState(new Deescalating(deesc));
				    else
						SetState(new Idle());
				}
			}
		    else
		    {
			    // A handle that is not active may still be waiting; it is dequeued and cancelled.
			    RemoveWaiter(handle);

			    SignalHandle(handle, false);
		    }
	    }

		///**********************************************************************/
		private async void EscalateLock()
		{
			Check(_replctx == null);
			try
			{
				// Runs as async void started from OnEnterState; every outcome returns as a queued
				// event, so state changes stay within event processing.
				var colentry = Manager.Collections.OpenCollection(Segments, true);

				// Escalation needs an opened collection whose file system replicates and which has
				// a master repository; otherwise it is reported as not possible and grants proceed
				// locally.
				if ( colentry != null && colentry.FS is IFileSystemReplication replication && colentry.MasterRepository is IRepositoryLocator rmaster )
				{
					rmaster.GetRepositoryService(out IDistributedLockingService dlm, colentry.Security);

					// Path relative to the collection, for example segments a, b, c under a
					// collection presented at a give b, c.
					var relpath = Segments.Skip(colentry.PresentationPath.Length);
					var anchor = ComputeDlmAnchor(colentry, relpath);

					// The distributed lock takes its exclusivity from the entry's current
					// exclusive flag.
					var lhandle = dlm.OpenHandle(anchor, _isexclusive);

					Trace(ShowDLM, $"M4612-11: acquiring DLM lock ...");
					await lhandle.Acquire();
					// The acquired handle is also added to the set disposed when the entry next
					// enters Idle.
					AddLockWaste(lhandle);

					Trace(ShowDLM, $"M4613-03: pull master replication ...");
					// Master changes are pulled only after the distributed lock is held, and
					// before any parked handle is granted.
					await replication.PullAsync(rmaster);

					QueueEvent(new EscalationCompletedEvent(replication, rmaster, lhandle));
				}
				else
				{
					Warning(true, $"W5126-07: lock escalation not possible, continue.");
					QueueEvent(new EscalationNotPossibleEvent());
				}
			}
			catch ( Exception x )
			{
				// Any failure, including one during the pull, becomes an ErrorEvent, which cancels
				// the parked handles and restores the previous acquisition.
				var error = x.PruneToSignificant();
				Warning(true, $"W4612-12: lock escalation failed: {error.Message}", error);

				QueueEvent(new ErrorEvent(error));
			}
		}
		///**********************************************************************/
		private void EscalationComplete(Acquired acquired, EscalationCompletedEvent e)
		{
			// An acquisition reaches escalation only while it holds no result, so a second result
			// breaks this invariant and throws.
			Check(acquired.Deescalate == null);

			acquired.Deescalate = e;
			// Re-entering the saved Acquired object keeps its exclusive flag; OnEnterState takes
			// no action for Acquired.
			SetState(acquired);

			// All handles parked during escalation are granted in arrival order.
			while ( 0 < _escalating.Count )
				SignalHandle(_escalating.Dequeue(), true);
		}
		///**********************************************************************/
		private async void DeescalateLock(EscalationCompletedEvent e)
		{
			// Pushes local changes to the master and then disposes the distributed lock; errors
			// are only logged, and the completion event is queued either way so the entry does not
			// stay in Deescalating.
			try
			{
				Trace(ShowDLM, $"M4613-12: push master replication ...");

				await e.Replication.PushAsync(e.Repository);

				Trace(ShowDLM, $"M4613-12: release DLM handle ...");
				e.DlmHandle.Dispose();
			}
			catch ( Exception x )
			{
				var error = x.PruneToSignificant();
				Warning(true, $"E5127-04: descalate error [{error.GetType().Name}]:", error);
			}

			QueueEvent(new DeescalationCompletedEvent());
		}
		///**********************************************************************/
		private void FlushQueue()
		{
			// Must run during event processing, because it changes state and queues grant events.
			Check(IsProcessing);

			while ( true )
			{
				bool doit = false;
				LockHandle head;

				// Grants from the head only, in arrival order: an exclusive head needs no active
				// holders and a shared head needs no exclusive one; with one shared holder and
				// queue X then S, X blocks, so S waits too.
				lock ( _syncroot )
			    {
				    if ( (head = _waiters.FirstOrDefault()) == null )
					    return;
				    else if ( head.IsExclusive )
				    {
					    if ( _active.Count == 0 )
						    doit = true;
				    }
				    else
				    {
					    if ( !_isexclusive )
							doit = true;
				    }
				}

			    if ( doit )
			    {
				    lock ( _syncroot )
				    {
					    _waiters.RemoveHead();
					    _active.Add(head);
					    _isexclusive = head.IsExclusive;
				    }

				    // Only the first grant from Idle creates an Acquired state; later shared
				    // grants join it, and its Exclusive flag stays as first set.
				    if ( State is Idle )
						SetState(new Acquired(head.IsExclusive));

					TraceLock("+++++", head);

					Manager.ReportLock(head, true);

					// Signalling happens in ProcessGrantLock, where the need for escalation is
					// decided.
					QueueEvent(new GrantLockEvent(head));
			    }
			    else
					return;
			}
		}
	    ///**********************************************************************/
		private void AddLockWaste(IDistributedLockHandle lhandle)
	    {
		    lock ( _syncroot )
		    {
				// The disposal context is created on first use.
				_lockwaste = _lockwaste ?? new DisposalContext(true);
			    _lockwaste.AddDisposal(lhandle);
		    }
	    }
		///**********************************************************************/
		private DisposalContext DetachLockWaste()
		{
			// Hands the collected handles to the caller and clears the field, so the next
			// AddLockWaste starts a new context.
			var disposal = _lockwaste;
			_lockwaste = null;
			return disposal;
		}
		///**********************************************************************/
		private byte[] ComputeDlmAnchor(ICollectionManagerEntry colentry, IEnumerable<string> relpath)
		{
			var collection = $"{colentry.CollectionURI}";
			// For collection URI u and segments b, c the anchor is the SHA-256 of u/b/c; with no
			// segments it is the hash of u/.
			var relative = $"/{(relpath == null ? null : string.Join("/", relpath))}";
			var anchor = (collection + relative).ToSHA256();
			return anchor;
		}
	    ///**********************************************************************/
		private async Task PushAfter()
		{
			Check(_replctx != null);
			try
			{
				await _replctx.Replication.PushAsync(_replctx.Repository);
			}
			catch ( Exception x )
			{
				Warning(true, $"W4613-05: DLM push problem: {x.Message}", x);
			}
			finally
			{
				_replctx = null;
			}
		}
		///**********************************************************************/
		private void SignalHandle(LockHandle handle, bool active)
		{
			handle.Signal(active);
		}
	    #endregion
	    ///**********************************************************************/
		internal LockManager Manager { get; }
		internal string TokenPrefix { get; }
		internal string[] Segments { get; }

		public string Path { get; }

		/// <summary>
		/// Lock object held around the waiter queue, the active set and the disposal context; the
		/// token map is locked on itself.
		/// </summary>
		private readonly object _syncroot = new object();
		private readonly Dictionary<string,LockHandle> _tokenmap;
		private readonly HashSet<LockHandle> _active;
		private readonly LockWaiterQueue _waiters;
		/// <summary>
		/// Handles granted while escalation is pending; each is signalled when escalation
		/// completes, or cancelled if it fails.
		/// </summary>
		private readonly Queue<LockHandle> _escalating;
		/// <summary>
		/// True while the most recently granted handle is exclusive; any release clears it.
		/// </summary>
		private bool _isexclusive;

		private DisposalContext _lockwaste;

		///**********************************************************************/
		#region StatefulObject.StateBase

		///**********************************************************************/
		private abstract class AcceptWaiter : StateBase
		{
			///**********************************************************************/
			protected AcceptWaiter()
			{}
		}
		///**********************************************************************/
		private class Idle: AcceptWaiter
		{}
		///**********************************************************************/
		private class Acquired: AcceptWaiter
		{
			public Acquired(bool exclusive) { Exclusive = exclusive; }

			public override string ToString() => base.ToString() + "(" + (Exclusive ? "X" : "S") + ")";

			public bool Exclusive { get; }
			/// <summary>
			/// Non-null means the distributed lock is held, which must be pushed and released when
			/// the last handle of this acquisition leaves.
			/// </summary>
			public EscalationCompletedEvent Deescalate { get; set; }
		}
		///**********************************************************************/
		private class Escalating: AcceptWaiter
		{
			/// <summary>
			/// Keeps the acquisition to return to once escalation ends.
			/// </summary>
			public Escalating(Acquired previous) { Previous = previous; }
			public Acquired Previous { get; }
		}
		///**********************************************************************/
		private class Deescalating: AcceptWaiter
		{
			public Deescalating(EscalationCompletedEvent e) { Escalator = e; }
			public EscalationCompletedEvent Escalator { get; }
		}
		///**********************************************************************/
		private class Failed: StateBase
		{
			/// <summary>
			/// No handler moves the entry out of this state, and it is not an AcceptWaiter, so new
			/// requests are no longer queued.
			/// </summary>
			public Failed(Exception error) { Error = error; }
			public Exception Error { get; }
		}

		#endregion
		#region StatefulObject.EventBase

		///**********************************************************************/
		private abstract class HandleEvent: EventBase
		{
			public HandleEvent(LockHandle handle) { Handle = handle; }
			public LockHandle Handle { get; }
		}
		///**********************************************************************/
		private class EnqueueHandleEvent: HandleEvent
		{
			public EnqueueHandleEvent(LockHandle handle) : base(handle)
			{}
		}
		///**********************************************************************/
		private class GrantLockEvent: HandleEvent
		{
			public GrantLockEvent(LockHandle handle) : base(handle)
			{}
		}
		///**********************************************************************/
		private class EscalationCompletedEvent: EventBase
		{
			/// <summary>
			/// Carries what de-escalation needs: the replication to push, the master to push to,
			/// and the distributed lock to dispose.
			/// </summary>
			public EscalationCompletedEvent(IFileSystemReplication replication, IRepositoryLocator rmaster, IDistributedLockHandle lhandle)
			{
				Replication = replication;
				Repository = rmaster;
				DlmHandle = lhandle;
			}

			public IFileSystemReplication Replication { get; }
			public IRepositoryLocator Repository { get; }
			public IDistributedLockHandle DlmHandle { get; }
		}
		///**********************************************************************/
		private class EscalationNotPossibleEvent: EventBase
		{}
		///**********************************************************************/
		private class DeescalationCompletedEvent: EventBase
		{}
		///**********************************************************************/
		private class ReleaseLockEvent: HandleEvent
		{
			public ReleaseLockEvent(LockHandle handle) : base(handle)
			{}
		}
		///**********************************************************************/
		private class ErrorEvent: EventBase
		{
			public ErrorEvent(Exception error) { Error = error; }
			public Exception Error { get; }
		}
		///**********************************************************************/
		private class ReplContext
		{
			public ReplContext(IFileSystemReplication replication, IRepositoryLocator rmaster)
			{
				Replication = replication;
				Repository = rmaster;
			}
			public IFileSystemReplication Replication { get; }
			public IRepositoryLocator Repository { get; }
		}

	    private ReplContext _replctx;
	    #endregion
	}

	///**********************************************************************/
	///// <summary>
	///// LockHandle is a single instance object that is a visible representative
	///// of a requested lock.
	///// </summary>
	internal class LockHandle: ILockHandle, IDisposable
	{
		public LockEntry Entry { get; }
		/// <summary>
		/// Seconds a handle may wait for a grant before OnTick releases it.
		/// </summary>
		public const double AcquisitionTimeout = 5.0;

		/// <summary>
		/// Shared by all handles; Interlocked.Increment gives each one a distinct ID.
		/// </summary>
		private static int _seed;

		///**********************************************************************/
		public LockHandle(LockEntry entry, LockParameters parameters)
		{
			Entry = entry ?? throw new ArgumentNullException(nameof(entry));
			// A null parameters argument throws ArgumentNullException.
			Parameters = parameters?.Clone() ?? throw new ArgumentNullException(nameof(parameters));

			SyncRoot = new object();
			ID = Interlocked.Increment(ref _seed);
			CompletionSource = new TaskCompletionSource<ILockHandle>();

			// The acquisition clock and the expiry are both measured from creation; with no
			// Timeout given, the handle expires 30 seconds later.
			Timestamp = UniqueTimeSource.GetUniqueTime();
			AcquisitionStartTime = Timestamp;
			ExpirationTime = Timestamp + Timeout;

			// The base-36 timestamp is reversed and upper-cased, so abc12 becomes 21CBA, then
			// joined by a dash to the entry's prefix.
			Token = new string(Timestamp.EncodeBase36().ToCharArray().Reverse().ToArray()).ToUpper() + "-" + Entry.TokenPrefix;
		}
		///**********************************************************************/
		public override string ToString() => GetType().Name + "(" + ID + ")";
		///**********************************************************************/
		#region Implementation

		private bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIALockHandleTraceFlag));
		///**********************************************************************/
		[Conditional("DEBUG")]
		private void Trace(bool condition, string message, params object[] data)
		{
			if ( condition )
				Log.CreateDebug()
					.WithHeader("[{0,-30}] {1}", this, message)
					.WithData(data)
					.Submit();
		}
		///**********************************************************************/
		private void Check(bool condition, string message = null)
	    {
		    if ( !condition )
		        throw new ApplicationException(message ?? "M4331-03: lock handle check error.");
	    }
	    ///**********************************************************************/
		private void SetState(LockState snew)
		{
			// The task completes with the handle on Active and as cancelled on Cancelled; Signal
			// moves only from Initial or Waiting, so the task is completed at most once.
			if ( snew != State )
			{
				Trace(Verbose, $"M4331-04: state [{State.ToString().PadRight(16)}] ----> [{snew}]");
				State = snew;
				switch ( State )
				{
					case LockState.Active:
						CompletionSource.SetResult(this);
				        break;
					case LockState.Cancelled:
						CompletionSource.SetCanceled();
				        break;
				}
			}
		}
		#endregion
		///**********************************************************************/
		#region ILockHandle

		///**********************************************************************/
		///// <summary>
		///// Releases the lock held by this handle.
		///// </summary>
		public void Dispose()
		{
			Release();
			GC.SuppressFinalize(this);
		}
		///**********************************************************************/
		///// <summary>
		///// Begins waiting for the lock and returns the task that completes when
		///// the lock is granted or cancelled.
		///// </summary>
		public Task<ILockHandle> Start()
		{
			lock ( SyncRoot )
			{
				Trace(Verbose, "@Start ...");
				// Start moves only Initial to Waiting; calling it again, or after a grant, returns
				// the same task.
				if ( State == LockState.Initial )
					SetState(LockState.Waiting);
			}
			return CompletionSource.Task;
		}
		///**********************************************************************/
		///// <summary>
		///// Grants or cancels a pending lock request.
		///// </summary>
		public void Signal(bool active)
		{
			lock ( SyncRoot )
			{
				Trace(Verbose, $"@Signal {active} ...");
				// A grant or cancel arriving before Start is still applied, so Start may return a
				// task that has already completed.
				if ( State == LockState.Waiting || State == LockState.Initial )
				{
					if ( active )
						SetState(LockState.Active);
					else
						SetState(LockState.Cancelled);
				}
			}
		}
		///**********************************************************************/
		///// <summary>
		///// Releases an active lock and notifies the owning lock entry.
		///// </summary>
		public void Release()
		{
			var released = false;

			Trace(Verbose, "@Release ...");
			lock ( SyncRoot )
			{
				// Only an active handle is released; releasing twice, or releasing a waiting
				// handle, does nothing here.
				if ( State == LockState.Active )
				{
					SetState(LockState.Released);
					released = true;
				}
			}

			// The entry is notified outside the lock, so SyncRoot is not held while queuing the
			// release event.
			if ( released )
				Entry.Release(this);
		}
		///**********************************************************************/
		///// <summary>
		///// Retrieves the time at which lock acquisition started.
		///// </summary>
		public DateTime AcquisitionStartTime { get; }

		///**********************************************************************/
		///// <summary>
		///// Retrieves the collection manager associated with a handle.
		///// </summary>
		public ICollectionManager Collections => Entry.Manager.Collections;

		///**********************************************************************/
		///// <summary>
		///// Retrieves the completion code for the Task associated with this handle.
		///// </summary>
		private TaskCompletionSource<ILockHandle> CompletionSource { get; }

		///**********************************************************************/
		///// <summary>
		///// Retrieves the domain to which the lock applies.
		///// </summary>
		public LockDomain Domain => Parameters.Domain;

		///**********************************************************************/
		///// <summary>
		///// Retrieves the expiration time of this handle.
		///// </summary>
		public DateTime ExpirationTime { get; }

		///**********************************************************************/
		///// <summary>
		///// Retrieves the handle's unique identifier.
		///// </summary>
		private int ID { get; }

		///**********************************************************************/
		///// <summary>
		///// Retrieves the status of the wait timeout.
		///// </summary>
		public bool IsWaitTimeout => !WasAcquired && DateTime.UtcNow > AcquisitionStartTime + TimeSpan.FromSeconds(AcquisitionTimeout);

		///**********************************************************************/
		///// <summary>
		///// Retrieves the exclusivity of lock ownership.
		///// </summary>
		public bool IsExclusive => Parameters.Exclusive;

		///**********************************************************************/
		///// <summary>
		///// Retrieves the expiration status of the handle.
		///// </summary>
		public bool IsExpired => DateTime.UtcNow > ExpirationTime;

		///**********************************************************************/
		///// <summary>
		///// Retrieves the name of the process owning the lock.
		///// </summary>
		public string Owner => Parameters.Owner;

		///**********************************************************************/
		///// <summary>
		///// Retrieve lock parameters.
		///// </summary>
		protected LockParameters Parameters {get;}

		///**********************************************************************/
		///// <summary>
		///// An instance used for object locking.
		///// </summary>
		private object SyncRoot { get; }

		///**********************************************************************/
		///// <summary>
		///// Retrieves the lock handle state.
		///// </summary>
		public LockState State { get; private set; }

		///**********************************************************************/
		///// <summary>
		///// String token used to identify lock handle.
		///// </summary>
		public string Token { get; }

		///**********************************************************************/
		///// <summary>
		///// The time at which the handle was created.
		///// </summary>
		private DateTime Timestamp { get; }

		///**********************************************************************/
		///// <summary>
		///// Lock timeout value.
		///// </summary>
		private TimeSpan Timeout => Parameters.Timeout ?? new TimeSpan(0,0,30);

		///**********************************************************************/
		///// <summary>
		///// Retrieves the current status of the handle based on the state.
		///// </summary>
		public bool WasAcquired => State == LockState.Active;
		///**********************************************************************/
		#endregion
	}
	///**********************************************************************/
	///// <summary>
	///// LockWaiter represents the intent to create a lock and will control the
	///// status produced by the lock handle.
	///// </summary>
	internal class LockWaiter: ILockWaiter
	{
		///**********************************************************************/
		public LockWaiter(LockHandle handle)
		{
			_handle = handle ?? throw new ArgumentNullException(nameof(handle));
		}
		///**********************************************************************/
		#region ILockWaiter

		///**********************************************************************/
		public Task<ILockHandle> GetHandle() => _handle.Start();
		///**********************************************************************/
		public void Cancel()
		{
			// An acquired handle releases normally; otherwise it is cancelled first, completing
			// its task, and the entry then removes it from the queue or active set when the event
			// is processed.
			if ( _handle.WasAcquired )
				_handle.Release();
			else
			{
				// Cancelling before queuing the release means a grant that races with it finds the
				// handle no longer waiting and leaves it cancelled.
				_handle.Signal(false);
				_handle.Entry.Release(_handle);
			}
		}

		#endregion
		///**********************************************************************/
		private readonly LockHandle _handle;
	}
	///**********************************************************************/
	///// <summary>
	///// Definitive queue/set thing that manages same-thread synchronized sequence of waiting lock references.
	///// </summary>
	internal class LockWaiterQueue: IEnumerable<LockHandle>
	{
		///**********************************************************************/
		public LockWaiterQueue()
		{
			// The list keeps arrival order, while the set rejects duplicates and answers
			// membership without scanning.
			_queue = new List<LockHandle>();
			_set = new HashSet<LockHandle>();
		}
		///**********************************************************************/
		IEnumerator<LockHandle> IEnumerable<LockHandle>.GetEnumerator() => _queue.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => _queue.GetEnumerator();
		///**********************************************************************/
		public void Add(LockHandle handle)
		{
			// A handle already queued is not added a second time.
			if ( _set.Add(handle) )
				_queue.Add(handle);
		}
		///**********************************************************************/
		public LockHandle PeekHead() => _queue.First();
		///**********************************************************************/
		public void RemoveHead()
		{
			// Removing the head of an empty queue throws InvalidOperationException.
			if ( 0 < _queue.Count )
			{
				var head = _queue[0];
				_queue.RemoveAt(0);
				_set.Remove(head);
			}
			else
				throw new InvalidOperationException("E4613-07: invalid lock handle.");
		}
		///**********************************************************************/
		public bool Remove(LockHandle handle)
		{
			var removed = false;

			// Checking the set first avoids scanning the list for a handle that is not queued.
			if ( _set.Remove(handle) )
			{
				_queue.Remove(handle);
				removed = true;
			}
			return removed;
		}

		public int Count
		{
			get => _queue.Count;
		}
		///**********************************************************************/
		private readonly List<LockHandle> _queue;
		private readonly HashSet<LockHandle> _set;
	}
}
