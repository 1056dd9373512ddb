/*
 * Drives the manifest cache through one event state machine: events are queued, dispatched to
 * handlers registered by event type, and every state change is passed to OnStateChanged. Callers
 * waiting for readiness are parked and completed, with no error or with the stored error, once the
 * machine enters Ready or Unavailable. A wait request also starts loading when the cache is still
 * Initial.
 */
using System;

using Common;


namespace QUASADEX.Catalog.Implementation.ManifestCache
{
	internal abstract class ManifestCache01State: ManifestCache00
	{
		private class Machine: EventStateMachine<object, ManifestCacheState>
		{
			private readonly ManifestCache01State _parent;

			public Machine(ManifestCache01State parent): base(new Initial()) { _parent = parent; }

			/// <summary>
			/// Forwards each transition to the owner after the optional trace, so derived layers
			/// react through their OnStateChanged overrides.
			/// </summary>
			protected override void OnAfterStateChange(ManifestCacheState sold, ManifestCacheState snew) { base.OnAfterStateChange(sold, snew); if (_parent.ShowEvents) Log.Pimp("[{0,-30}] state [{1,-30}] ====> [{2}].", _parent, sold, snew);
				_parent.OnStateChanged(sold, snew);
			}
			protected override void OnBeforeEventProcess(object e) { base.OnBeforeEventProcess(e);
			}
			protected override void OnAfterEventProcess(object e) { base.OnAfterEventProcess(e);
				if (_parent.ShowEvents) Log.Debug("[{0,-30}] state [{1,-30}] ----- [{2}].", _parent, State, e);
			}
		}

		private readonly Machine             _machine;
		private readonly WaitableEventQueue<WaitReadyEvent> _readywaiters;

		protected sealed override ManifestCacheState State { get { return _machine.State; } }
		protected void SetState(ManifestCacheState snew) { _machine.SetState(snew); }
		protected T QueueEvent<T>(T e) { _machine.QueueEvent(e); return e; }
		protected void AddHandler<T>(Action<T> a) { _machine.AddHandler(a); }


		public ManifestCache01State(IExecutionTarget et): base(et)
		{
			_machine = new Machine(this);
			_readywaiters = new WaitableEventQueue<WaitReadyEvent>();
			AddHandler<WriteCacheEvent>(ProcessWriteCache);
			AddHandler<WaitReadyEvent>(ProcessWaitReady);
			AddHandler<StoreUnavailableEvent>(ProcessStoreUnavailable);
		}
		protected virtual void OnStateChanged(ManifestCacheState sold, ManifestCacheState snew) { if (snew is Ready) _readywaiters.Complete(null); else if (snew is Unavailable u) _readywaiters.Complete(u.Error); }
		/// <summary>
		/// Starts loading first, answers at once if the outcome is already known, and otherwise
		/// parks the request until OnStateChanged completes it.
		/// </summary>
		private void ProcessWaitReady(WaitReadyEvent e) { InitializeStore(); if (State is Ready) e.Complete(null); else if (State is Unavailable u) e.Complete(u.Error); else _readywaiters.Enqueue(e); }
		/// <summary>
		/// Keeps the first error: a later failure while already Unavailable does not replace the
		/// state.
		/// </summary>
		private void ProcessStoreUnavailable(StoreUnavailableEvent e) { if (!(State is Unavailable)) SetState(new Unavailable(e.Error)); }
		/// <summary>
		/// Only Initial moves to Loading, so repeated calls have no further effect.
		/// </summary>
		protected void InitializeStore() { if (State is Initial) SetState(new Loading()); }

		/// <summary>
		/// Throws when the machine's processing flag differs from inside; for example inside=false
		/// requires the caller to run outside event dispatch.
		/// </summary>
		protected void ValidateEventProcessing(bool inside) { if (_machine.IsProcessing != inside) throw new InvalidOperationException("E3190-03: [" + this + "] must" + (inside?"":" not") + " be in event-processing."); }
		protected void ReportUnhandledEvent(object e) { Log.Warning("E2490-24: [{0}] unhandled event [{1}] in state [{2}].", this, e, State); }
	}
}
