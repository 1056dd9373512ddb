/*
 * Lowest state layer: a private event state machine, starting in its Initial state, through which
 * subclasses queue events, register typed handlers and change state. Map and lookup credential
 * events are wired here to overridable handlers. Each processed event or state change may be
 * logged, and after a state change the OnStateChanged hook runs.
 */
using System;
using Common;
using Security.Interfaces;
using QUASADEX.StereoTypes;


namespace QUASADEX.Security.Implementation.AuthenticationManager
{
	internal abstract class AuthenticationManager01State : AuthenticationManager00Abstract
	// =================================================================================
	{
		private readonly Machine _machine;

		protected virtual void OnStateChanged(StateBase sold, StateBase snew)
		{
			// Empty, derived types may override.
		}

		protected sealed override StateBase State => _machine.State;

		protected void SetState(StateBase snew)
		{
			_machine.SetState(snew);
		}

		/// <summary>
		/// Returns the same event so a caller can queue it and wait on it in one expression.
		/// </summary>
		protected T QueueEvent<T>(T e)
		{
			_machine.QueueEvent(e);
			return e;
		}

		protected void AddHandler<E>(Action<E> a)
		{
			_machine.AddHandler(a);
		}

		protected override bool IsProcessing => _machine.IsProcessing;

		protected AuthenticationManager01State(IExecutionTarget et)
			: base(et)
		{
			_machine = new Machine(this);

			// Derived constructors run after this one, so their handlers are added once the
			// machine exists.
			AddHandler<MapCredentialEvent>(ProcessMapCredential);
			AddHandler<LookupCredentialEvent>(ProcessLookupCredential);
		}

		// ==========================================================================
		// V000

		protected void ValidateEventProcessing(bool inside)
		{
			// Throws when the caller's position differs from the expected one, for example a
			// blocking lookup made from inside an event handler.
			if (_machine.IsProcessing != inside)
				throw new InvalidOperationException("[" + this + "] must" + (inside ? null : " not") + " be in event-processing.");
		}
		// -------------------------------------------------------------------------
		private class Machine : EventStateMachine<object, StateBase>
		{
			private readonly AuthenticationManager01State	_parent;

			public Machine(AuthenticationManager01State parent)
				: base(new Initial())
			{
				_parent = parent;
			}

			protected override void OnAfterEventProcess(object e)
			{
				base.OnAfterEventProcess(e);
				if (_parent.ShowEvents)
					Log.Debug("[{0,-30}] state [{1,-40}] event [{2}]", _parent, State, e);
			}

			protected override void OnAfterStateChange(StateBase sold, StateBase snew)
			{
				base.OnAfterStateChange(sold, snew);
				if (_parent.ShowEvents || _parent.ShowState)
					Log.Pimp("[{0,-30}] state [{1,-40}] ====> [{2}]", _parent, sold, snew);
				_parent.OnStateChanged(sold, snew);
			}
		}
		// -------------------------------------------------------------------------
	}
}
