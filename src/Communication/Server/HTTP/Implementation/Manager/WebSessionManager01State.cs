/*
 * Adds a single event state machine to the manager. Events are queued to it and dispatched to
 * handlers registered by event type, and each state transition is logged and passed to
 * OnStateChanged. The constructor registers the four session event handlers, and derived
 * constructors add more, as the cache layer does with its purge event.
 */
using Common;
using System;

namespace Communication.Server.HTTP.Implementation.Manager
{
	#region State-base

	public abstract class WebSessionManager01State : WebSessionManager00Abstract
	{
		readonly Machine _machine;

		/// <summary>Override to capture state changes.</summary>
		protected virtual void OnStateChanged(
			StateBase sold,
			StateBase snew)
		{ }

		/// <summary>
		/// Returns the same event so that a caller can queue a waitable event and then wait on it.
		/// </summary>
		protected T QueueEvent<T>(
			T e)
		{
			_machine.QueueEvent(e);

			return e;
		}

		protected void AddHandler<T>(
			Action<T> a)
		{
			_machine.AddHandler(a);
		}

		protected StateBase State => _machine.State;

		protected void SetState(
			StateBase snew)
		{
			_machine.SetState(snew);
		}

		/// <summary>
		/// The handlers are bound as method groups of virtual methods, so the most derived
		/// overrides run even though registration happens in the base constructor.
		/// </summary>
		protected WebSessionManager01State()
		{
			_machine = new Machine(this);

			AddHandler<LookupEvent>(ProcessLookup);
			AddHandler<SessionAddEvent>(ProcessSessionAdd);
			AddHandler<SessionExpiredEvent>(ProcessSessionExpired);
			AddHandler<SessionRemoveEvent>(ProcessSessionRemove);
		}

		/// <summary>
		/// Pass true where the caller must be inside event processing and false where it must be
		/// outside. Throws InvalidOperationException when the machine's processing flag differs.
		/// </summary>
		protected void ValidateEventProcessing(
			bool inside)
		{
			if (_machine.IsProcessing != inside)
			{
				throw new InvalidOperationException("[" + this + "] must" + (inside ? "" : " not") + " be in event-processing.");
			}
		}

		class Machine : EventStateMachine<object, StateBase>
		{
			readonly WebSessionManager01State _parent;

			public Machine(
				WebSessionManager01State parent) : base(new Initial())
			{
				_parent = parent;
			}

			protected override void OnAfterEventProcess(
				object e)
			{
				base.OnAfterEventProcess(e);

				if (_parent.ShowEvents)
				{
					Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}]", _parent, this.State, e);
				}
			}

			protected override void OnAfterStateChange(
				StateBase sold,
				StateBase snew)
			{
				base.OnAfterStateChange(sold, snew);

				if (_parent.ShowEvents || _parent.ShowState)
				{
					Log.Debug("[{0,-30}] state [{1,-40}] ====> [{2}]", _parent, sold, snew);
				}

				// Called on every transition, after the base hook and the log line.
				_parent.OnStateChanged(sold, snew);
			}
		}
	}

	#endregion
}
