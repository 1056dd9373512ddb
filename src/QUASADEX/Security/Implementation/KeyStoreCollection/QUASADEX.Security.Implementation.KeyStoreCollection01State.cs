/*
 * Attaches a single event state machine to the collection. The constructor creates the machine in
 * the Initial state and registers each abstract Process method for its event type. Every
 * transition is logged when tracing is on and then passed to OnStateChanged. Entering
 * Disconnecting runs OnDisconnect, which here moves straight to Final, and entering Final reports
 * the handle as shut down to its execution target.
 */
using System;
using Common;

namespace QUASADEX.Security.Implementation.KeyStoreCollection
{
	public abstract class KeyStoreCollection01State : KeyStoreCollection00Abstract
	{
		private readonly Machine _machine;

		/// <summary>
		/// Returns the same event so that a caller can queue it and then wait on it.
		/// </summary>
		protected T QueueEvent<T>(T e) { _machine.QueueEvent(e); return e; }

		protected void AddHandler<T>(Action<T> a) { _machine.AddHandler(a); }

		/// <summary>
		/// Mapping: Connected gives connected, Initial gives pending, and every other state,
		/// including Acquiring, Disconnecting and Failed, gives closed.
		/// </summary>
		protected StateBase State { get { return _machine.State; } }

		protected void SetState(StateBase snew) { _machine.SetState(snew); }

		public override ObjectState GetObjectState()
		{
			if (this.State is Connected) return ObjectState.connected;
			if (this.State is Initial) return ObjectState.pending;
			return ObjectState.closed;
		}

		protected KeyStoreCollection01State(IExecutionTarget et)
			: base(et)
		{
			// The machine must exist before the AddHandler calls below, which forward to it.
			_machine = new Machine(this);
			this.AddHandler<AcquireManagerEvent>(ProcessAcquireManager);
			this.AddHandler<ConnectManagerEvent>(ProcessConnectManager);
			this.AddHandler<ConnectEvent>(ProcessConnect);
			this.AddHandler<OpenEvent>(ProcessOpen);
			this.AddHandler<AcquireIdentityEvent>(ProcessAcquireIdentity);
			this.AddHandler<DisconnectEvent>(ProcessDisconnect);
			this.AddHandler<DisconnectCompletedEvent>(ProcessDisconnectCompleted);
		}

		protected virtual void OnStateChanged(StateBase sold)
		{
			// Overrides in derived layers call this first, then react to their own states.
			if (this.State is Disconnecting)
			{
				this.OnDisconnect();
			}
			else if (this.State is Final)
			{
				//	remove root reference and allow garbage-collection
				if (this.Target is QUASADEX.Interfaces.IExecutionTargetHandles eth)
				{
					eth.ReportHandleWasShutdown(this);
				}
			}
		}

		protected override void ProcessDisconnectCompleted(DisconnectCompletedEvent e)
		{
			if (this.State is Disconnecting)
			{
				// The Disconnecting guard means a late completion after Final is only logged.
				this.SetState(new Final());
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		protected override void OnDisconnect()
		{
			// Because this override jumps to Final, Disconnecting lasts only while the transition
			// runs, unless a subclass overrides it again.
			this.SetState(new Final());
		}

		protected void ReportUnhandledEvent(Object e)
		{
			Log.Warning("[{0}] unhandled event [{1}] in state [{2}].", this, e, State);
		}

		protected void ValidateEventProcessing(Boolean inside)
		{
			// OpenHandle passes true and must run inside a handler; the background acquisition
			// passes false. For example, a mismatch with inside false throws "must not be in
			// event-processing".
			if (_machine.IsProcessing != inside) throw new InvalidOperationException("E2159-13: must" + (inside ? "" : " not") + " be in event-processing.");
		}

		private class Machine : EventStateMachine<Object, StateBase>
		{
			private readonly KeyStoreCollection01State _parent;

			/// <summary>
			/// The machine starts in Initial, which GetObjectState reports as pending.
			/// </summary>
			public Machine(KeyStoreCollection01State parent) : base(new Initial()) { _parent = parent; }

			protected override void OnAfterEventProcess(object e)
			{
				base.OnAfterEventProcess(e);
				if (_parent.ShowEvents)
				{
					Log.Debug("[{0,-30}] state [{1,-30}] event [{2}]", _parent, base.State, e);
				}
			}

			protected override void OnAfterStateChange(StateBase sold, StateBase snew)
			{
				base.OnAfterStateChange(sold, snew);
				if (_parent.ShowEvents || _parent.ShowState)
				{
					Log.Pimp("[{0,-30}] state [{1,-30}] ====> [{2}]", _parent, sold, snew);
				}

				// Runs after logging, so the log shows the transition before any follow-up events
				// or state changes that the hook triggers.
				_parent.OnStateChanged(sold);
			}
		}
	}
}
