/*
 * Gives each identity entry a private event-driven state machine that starts in Initial, and
 * exposes State, SetState, AddHandler and QueueEvent to subclasses. The machine is built in this
 * constructor, and base constructors run first, so derived constructors can already register
 * handlers. Each state change is logged when tracing flags are set and then forwarded to the
 * OnStateChanged hook.
 */
using System;
using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Identity.Abstract;
using QUASADEX.Interfaces;

namespace QUASADEX.Identity.Implementation.IdentityEntry
{
	abstract class IdentityEntry01State : IdentityEntry00Abstract
	{
		protected StateBase State => _machine.State;
		protected virtual void OnStateChanged(StateBase sold,StateBase snew) {}

		protected void   SetState(StateBase snew) => _machine.SetState(snew);
		protected void AddHandler<E>(Action<E> a) => _machine.AddHandler<E>(a);

		/// <summary>
		/// Returns the same event it queued, so a caller can wait on it or read its fields
		/// afterwards.
		/// </summary>
		protected E QueueEvent<E>(E e)
		{
			_machine.QueueEvent(e);
			
			return e;
		}
		private readonly Machine  _machine;

        public IdentityEntry01State()
        {
            _machine = new Machine(this);
        }
        private class Machine : EventStateMachine<Object,IdentityEntry00Abstract.StateBase>
        {
            IdentityEntry01State _entry;

            public Machine(IdentityEntry01State entry) : base(new IdentityEntry00Abstract.Initial())
            {
                _entry = entry;
            }
            protected override void OnBeforeEventProcess(Object e)
            {
                base.OnBeforeEventProcess(e);
                // Event tracing is switched by the entry's ShowEvents flag, which the abstract
                // base initialises to false.
                if(_entry.ShowEvents) Log.Debug("[{0,-30}] state [{1,-40}] +++++ [{2}]",_entry,State,e);
            }
            protected override void OnAfterEventProcess(Object e)
            {
                base.OnAfterEventProcess(e);
                if(_entry.ShowEvents) Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}]",_entry,State,e);
            }
            protected override void OnAfterStateChange(StateBase sold,StateBase snew)
            {
                base.OnAfterStateChange(sold,snew);
                if(_entry.ShowEvents || _entry.ShowState) Log.Highlight("[{0,-30}] state [{1,-40}] ====> [{2}]",_entry,sold,snew);
                // The hook runs after the base machine has finished its own state-change handling
                // and after the log line is written.
                _entry.OnStateChanged(sold,snew);
            }
            protected override Boolean AreStatesEqual(StateBase sold,StateBase snew)
            {
                // States are compared by reference, so moving to a new instance of the same state
                // class still counts as a change.
                return ReferenceEquals(sold,snew);
            }
        }
	}
}
