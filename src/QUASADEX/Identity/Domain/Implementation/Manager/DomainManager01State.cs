/*
 * Gives the domain manager an event-driven state machine. Subclasses queue events, register one
 * handler per event type and set states, all through the private Machine. Machine logs around each
 * event when the flags are on and forwards every state change to OnStateChanged. The constructor
 * registers ProcessStrategy, so StrategyEvent is handled from the moment the manager exists.
 */
#region Imports

using System;
using System.Diagnostics;
using Common;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;

#endregion Imports

namespace QUASADEX.Identity.Domain.Implementation.Manager
	{
	internal abstract class	DomainManager01State : DomainManager00Abstract
		{
		#region State machine implementation
		private	class			Machine : EventStateMachine<object, ManagerState>
			{
			private readonly	DomainManager01State				_parent;
			/// <summary>
			/// The machine begins in Initial.
			/// </summary>
			public				Machine(DomainManager01State parent) : base(new Initial())
				{
				_parent											= parent;
				}
			protected override	void								OnBeforeEventProcess(object e)
				{
				base.OnBeforeEventProcess(e);
				if (_parent.ShowEvents)
					{
					Log.Debug("[{0,-30}] state [{1,-40}] +++++ [{2}] ...", _parent, State, e);
					}
				}
			protected override	void								OnAfterStateChange(ManagerState sold, ManagerState snew)
				{
				base.OnAfterStateChange(sold, snew);
				if (_parent.ShowEvents || _parent.ShowState)
					{
					Log.Pimp("[{0,-30}] state [{1,-40}] ====> [{2}] ...", _parent, sold, snew);
					}
				// Runs after the base transition and the logging, so overrides see the transition
				// already made.
				_parent.OnStateChanged(sold, snew);
				}
			protected override	void								OnAfterEventProcess(object e)
				{
				base.OnAfterEventProcess(e);
				if (_parent.ShowEvents)
					{
					Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}].", _parent, State, e);
					}
				}																																		}
		private				Machine								_machine;
		#endregion State machine implementation
		#region Supporting methods
		protected virtual void OnStateChanged(ManagerState sold, ManagerState snew)
			{
			}
		/// <summary>
		/// Returns the event it was given, so a caller can chain a wait, as in QueueEvent(new
		/// GetDomainStatusEvent()).WaitAndValidate().
		/// </summary>
		protected			E									QueueEvent<E>(E e)
			{
			_machine.QueueEvent(e);
			return e;
			}
		protected void AddHandler<E>(Action<E> a)
			{
			_machine.AddHandler(a);
			}
		protected			bool								IsProcessing						=> _machine.IsProcessing;
		protected			void								SetState							(ManagerState snew)
			{
			_machine.SetState(snew);
			}
		#endregion Supporting methods
		#region Constructor 
		protected DomainManager01State(IExecutionTarget et)
			: base(et)
			{
			// The machine must exist before AddHandler, which delegates to it.
			_machine = new Machine(this);
			AddHandler<StrategyEvent>(ProcessStrategy);
			}
		#endregion Constructor

		/// <summary>
		/// Throws when the caller's position does not match: inside true demands running within
		/// event processing, false demands running outside it.
		/// </summary>
		protected			void								ValidateEventProcessing(bool inside)
			{
			if (_machine.IsProcessing != inside)
				{
	            throw new InvalidOperationException("E2489-32: [" + this + "] must" + (inside ? "" : " not") + " be in event-processing.");
				}
			}
		}
	}
