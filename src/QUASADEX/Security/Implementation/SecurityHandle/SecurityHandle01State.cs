/*
 * Supplies the state machine behind a security handle: a private EventStateMachine, starting in
 * Initial, holds the current state that State exposes, runs the handlers registered through
 * AddHandler for queued events, and calls OnStateChanged after each transition. Events and
 * transitions are logged only when ShowEvents is on.
 */
using System;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Results;
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Security.Extensions;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Passwords;
using Common;

namespace QUASADEX.Security.Implementation.SecurityHandle
{
	internal abstract class SecurityHandle01State : SecurityHandle00Abstract
	{
		//=====================================================  DATA

		private readonly Machine _machine;

		#region Constructors
		protected SecurityHandle01State(IExecutionTarget et) : base(et)
		{
			_machine = new Machine(this);
		}
		#endregion

		#region Abstract functions

		/// <summary>
		/// Sealed, so every reader of State, ReportUnhandledEvent included, sees the machine's
		/// current state.
		/// </summary>
		protected override sealed StateBase State
		{
			get { return _machine.State; }
		}

		#endregion

		#region Handlers

		protected void AddHandler<E>(Action<E> a)
		{
			_machine.AddHandler<E>(a);
		}

		/// <summary>
		/// Receives only the previous state, not the new one.
		/// </summary>
		protected virtual void OnStateChanged(StateBase sold)
		{
		}

		#endregion

		#region Machine functions
		/// <summary>
		/// Returns its argument, so an event can be queued and kept in one expression.
		/// </summary>
		protected T QueueEvent<T>(T e)
		{
			_machine.QueueEvent(e);
			return e;
		}

		protected void SetState(StateBase snew)
		{
			_machine.SetState(snew);
		}

		protected bool IsEventProcessing
		{
			get { return _machine.IsProcessing; }
		}

		#endregion

		#region Machine

		private class Machine : Common.EventStateMachine<object, StateBase>
		{
			private readonly SecurityHandle01State _parent;

			public Machine(SecurityHandle01State parent) : base(new SecurityHandle00Abstract.Initial())
			{
				_parent = parent;
			}

			protected override void OnAfterEventProcess(object e)
			{
				base.OnAfterEventProcess(e);

				// Logged only after processing, so it shows the state the event left behind.
				if(_parent.ShowEvents) Log.Debug("[{0,-30}] state [{1,-40}] event [{2}].", _parent, this.State, e);
			}

			protected override void OnAfterStateChange(StateBase sold, StateBase snew)
			{
				base.OnAfterStateChange(sold, snew);
				if(_parent.ShowEvents) Log.Highlight("[{0,-30}] state [{1,-40}] ====> [{2}].", _parent, sold, snew);

				_parent.OnStateChanged(sold);
			}
		}
		#endregion
	}
}
