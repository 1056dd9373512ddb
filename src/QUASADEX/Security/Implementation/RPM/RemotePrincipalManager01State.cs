/*
 * Adds the event-driven core of the remote principal manager: queued events and state changes go
 * through a private EventStateMachine that starts in the Initial state. Subclasses register
 * per-type handlers with AddHandler, queue events with QueueEvent, and change state with SetState.
 * The machine reports each transition back through the OnStateChanged hook and logs events or
 * transitions when ShowEvents or ShowState is set.
 */
using System;
using QUASADEX.Diagnostics;
using QUASADEX.Interfaces;

namespace QUASADEX.Security.Implementation.RPM
{
	internal abstract class RemotePrincipalManager01State : RemotePrincipalManager00Abstract
	{
		//=====================================================  DATA

		private readonly Machine _machine;

		#region Constructors
		protected RemotePrincipalManager01State(IHandle other) : base(other)
		{
			// The machine keeps a reference to this manager so that its logging hooks can read the
			// trace switches and call OnStateChanged.
			_machine = new Machine(this);
		}
		#endregion

		#region Protected Functions
		/// <summary>
		/// Sealed, so every queued event, including the waiters that CallerStatus and HostedStatus
		/// requeue through the callback, reaches the same machine.
		/// </summary>
		protected sealed override T QueueEvent<T>(T e)
		{
			_machine.QueueEvent(e);
			return e;
		}

		protected void AddHandler<T>(Action<T> a)
		{
			_machine.AddHandler(a);
		}
		#endregion

		#region Hooks
		protected virtual void OnStateChanged(StateBase sold, StateBase snew)
		{
			
		}
		#endregion

		#region Privates
		protected StateBase State => _machine.State;

		protected void SetState(StateBase snew)
		{
			_machine.SetState(snew);
		}

		/// <summary>
		/// With inside true, this throws when the machine is not processing, because IsProcessing
		/// false equals !true; with inside false, it throws while processing. The message reads
		/// "must be" or "must not be" to match.
		/// </summary>
		protected void ValidateEventProcessing(bool inside)
		{
			if(_machine.IsProcessing == !inside)
			{
				throw new InvalidOperationException("[" + this + "] must" + (inside ? "" : " not") + " be in event-processing.");
			}
		}
		#endregion

		#region Classes
		private class Machine : Common.EventStateMachine<object, StateBase>
		{
			private readonly RemotePrincipalManager01State _parent;

			public Machine(RemotePrincipalManager01State parent) : base(new RemotePrincipalManager00Abstract.Initial())
			{
				_parent = parent;
			}

			protected override void OnBeforeEventProcess(object e)
			{
				base.OnBeforeEventProcess(e);

				// Together with the matching line after processing, this brackets each event with
				// +++++ and ----- and shows the state at both points, so a transition made by the
				// handler appears between them.
				if(_parent.ShowEvents) Common.Log.Debug("[{0,-30}] state [{1,-40}] +++++ [{2}]", _parent, this.State, e);
			}

			protected override void OnAfterEventProcess(object e)
			{
				base.OnAfterEventProcess(e);

				if(_parent.ShowEvents) Common.Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}]", _parent, this.State, e);
			}

			protected override void OnAfterStateChange(StateBase sold, StateBase snew)
			{
				base.OnAfterStateChange(sold, snew);
				if(_parent.ShowEvents || _parent.ShowState)
				{
					Common.Log.Debug("[{0,-30}] state [{1,-40}] ====> [{2}]", _parent, sold, snew);
				}

				// The hook runs after the optional log line, whatever the trace flags are set to.
				_parent.OnStateChanged(sold, snew);
			}
		}
		#endregion
	}
}
