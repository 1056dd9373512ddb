using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Identity.Abstract;
using QUASADEX.Interfaces;

namespace QUASADEX.Identity.Implementation.IdentityEntry
{
    /// <summary>
    /// Base of the layered identity entry: states and events for the event state machine, plus
    /// waiting for readiness.
    /// </summary>
    abstract class IdentityEntry00Abstract : IIdentityEntry
    {
        protected         Boolean ShowState = false;
        protected         Boolean ShowEvents = false;

        protected IdentityEntry00Abstract() {}

        /// <summary>
        /// Null also appears in ToString, which then shows empty parentheses.
        /// </summary>
        public abstract String                    KeyID { get; } // Null on internal identity entry.
        public abstract IPrincipalHandle        Principal { get; }
        protected abstract IIdentityManagerToEntry Parent { get; }
        protected abstract Boolean               IsReady { get; }

        public abstract IEnumerable<IPrincipalHandle> GetHandles();

        public override String ToString() { return GetType().Name+"("+KeyID?.To7String()+")"; }

		// States and Events, See class EventStateMachine
		//
        protected abstract class StateBase { public override String ToString() { return GetType().Name;} }

        // This state indicates that the object is not doing anything, however it has a live handle bound for
        // the client.
        protected abstract class IdleState : StateBase
        {
        }
        // BoundState
        //
        // This state indicates that the identity entry is monitoring a valid live internal
        // handle issued in IDLE state.
        //
        protected abstract class BoundState : IdleState
        {
            public readonly IPrincipalHandle          Handle;

            public BoundState(IPrincipalHandle h)
            {
                Handle = h;
            }
        }
        // Initial
        //
        // This is the default IdentityEntry state, all class are created in this state, to support client calls initiated
        // by the key manager referencing this class.
        //
        protected class Initial : StateBase
        {
            public Initial() {}
        }
        // Failed
        //
        // State representing an error condition -- the exception is transmitted thru a wait event to all callers.
        //
        protected class FailedState : IdleState
        {
            public ErrorEvent            E;

            public FailedState(ErrorEvent e)
            {
                E = e;
            }
        }

        // The base class for all events, these are position less corresponding to call-backs or internal path control. Events
        // are assigned to state within the IdmleStateMachine. Events can cause failure in different ways. For example, a wait
        // on a fundamental event that does not complete is an error vs a state change from the machine. It can indicate no state
        // change related to the event was made, or it could be part of the expected processing of the class. Sometimes those 
        // same events are expected when initiated by clients, and could be termed a more-graceful-failure on a well formed request.
        //
        protected abstract class Event { public override String ToString() { return GetType().Name;} }

        // IdentityEntryWaitableEvent
        //
        // This class represents a wait object for a callers request from the key manager.
        //
        protected abstract class IdentityEntryWaitableEvent : WaitableEvent
        {
            public override string ToString()
            {
                return GetType().Name;
            }
        }
        // PrincipalEvent
        //
        // Base class for all events setup with a handle bound to a session
        protected abstract class PrincipalEvent : Event
        {         
            public readonly IPrincipalHandle            H;
            public PrincipalEvent(IPrincipalHandle handle)
            {
                H = handle;
            }
        }
        // Update-entry wait event is triggered during requests sent to this class to perform status updates
        // this allows callers within the manager the ability to wait for an IFC to end with completion of a
        // request or on a session state change or disconnect. If true for the caller on a derive class, the
        // state change and event complete processing will the return in a state stacked response if the result
        // was acceptable. This means the response to the caller took into account the state as idle-bound when
        // the update request started if one was different than the entry idle state at that condition. During
        // update, all acceptable completion states back to the caller are updated and any state differences 
        // are accounted from a stack including the first transformation of the state when the waiter was queued.
        //
        protected class WaitReadyEvent : IdentityEntryWaitableEvent
        {
            public WaitReadyEvent()
            {
            }
        }
        // ErrorEvent
        //
        // Issued when any exception event is received on this class instance.
        //
        protected class ErrorEvent : Event
        {
            public readonly Exception     Error;

            public ErrorEvent(Exception error)
            {
                Error = error;
            }
        }
    }
}
