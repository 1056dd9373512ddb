/*
 * Drives the store through a single event-driven state machine: public calls and internal steps
 * are queued as events, handlers registered by event type react to the current state, and every
 * state change calls back into `OnStateChanged`. States run from `Initial` through the connecting
 * states (`Loaded` and the states added by derived layers) to `Connected`, with `Failed` on the
 * first reported error and `Final` after disposal. Derived classes chain `OnStateChanged` to start
 * their own work, such as loading or releasing connect waiters. Dispose requests are parked in a
 * queue and completed only when the machine reaches `Final`, after which the machine itself is
 * shut down.
 */
namespace DORLERIA.Implementation.FileStore
    {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Common;
    using Common.Diagnostics;
    using global::Security.Interfaces.Protection;

    public abstract partial class FileStore01State
        : FileStore00Abstract
        {
        /// <summary>
        /// Owns the current state and the event queue; handlers and `OnStateChanged` run from its
        /// event processing, not from the caller's thread.
        /// </summary>
        private readonly Machine _machine;
        /// <summary>
        /// Dispose events waiting for the `Final` state; each is completed once that state is
        /// entered.
        /// </summary>
        private readonly Queue<WaitableEvent> _disposewaiters;

        [DebuggerHidden]
        protected void AddHandler<T>( Action<T> a )
            {
            this._machine.AddHandler<T>( a );
            }

        /// <summary>
        /// Returns the same event so callers can chain a wait on it, as in
        /// `QueueEvent(e).WaitAndValidate()`.
        /// </summary>
        [DebuggerHidden]
        protected T QueueEvent<T>( T e )
            {
            this._machine.QueueEvent( e );
            return e;
            }

        [DebuggerHidden]
        protected StateBase State
            {
            get { return this._machine.State; }
            }

        [DebuggerHidden]
        protected void SetState( StateBase snew )
            {
            this._machine.SetState( snew );
            }

        [DebuggerHidden]
        public bool IsProcessing
            {
            get { return this._machine.IsProcessing; }
            }

        /// <summary>
        /// The queue must exist before the machine is built, because the machine calls back into
        /// this object; derived constructors add their handlers after these three.
        /// </summary>
        [DebuggerHidden]
        protected FileStore01State()
            {
            this._disposewaiters = new Queue<WaitableEvent>();
            this._machine = new Machine( this );

            this.AddHandler<ValidateEvent>( this.ProcessValidate );
            this.AddHandler<DisposeEvent>( this.ProcessDispose );
            this.AddHandler<ErrorEvent>( this.ProcessError );
            }

        /// <summary>
        /// Runs after every transition. On entering `Final`, the waiters are completed before the
        /// machine is disposed, so their completion does not depend on the machine still running.
        /// </summary>
        [DebuggerHidden]
        protected virtual void OnStateChanged( StateBase sold, StateBase snew )
            {
            if( snew is Connected )
                {
                this.OnConnected();
                }

            if( snew is Final )
                {
                // finalize (from dispose) was completed
                this.CompleteWaiters( this._disposewaiters );

                // now (after waiters are completed) shutdown machine thread and message loop.
                this._machine.Dispose();
                }
            }

        /// <summary>
        /// Only queues the request; the returned call does not mean the store is already disposed.
        /// </summary>
        [DebuggerHidden]
        public void Dispose()
            {
            this.QueueEvent( new DisposeEvent() );
            }

        /// <summary>
        /// Moving to `Final` triggers `OnStateChanged`, which completes the parked dispose waiters
        /// and disposes the machine.
        /// </summary>
        [DebuggerHidden]
        protected virtual void Dispose( bool disposing )
            {
            this.SetState( new Final() );
            }

        /// <summary>
        /// Base rule: only `Loaded` (including its subclasses) advances to `Connected`; any other
        /// state just logs the event as unhandled.
        /// </summary>
        [DebuggerHidden]
        protected virtual void ProcessValidate( ValidateEvent e )
            {
            if( this.State is Loaded )
                {
                this.SetState( new Connected() );
                }
            else //unhanded, ignore
                {
                this.ReportUnhandledEvent(e);
                }
            }

        /// <summary>
        /// A dispose that arrives after `Final` fails with `ObjectDisposedException` instead of
        /// waiting forever; any earlier one is parked until `Final` is reached.
        /// </summary>
        [DebuggerHidden]
        private void ProcessDispose( DisposeEvent e )
            {
            var state = this.State;
            if( state is Final )
                {
                e.Complete( new ObjectDisposedException( this.ToString() ) );
                }
            else
                {
                this._disposewaiters.Enqueue( e );

                // Re-entering `Disposing` produces a state change notification without changing
                // the state kind.
                if( state is Disposing )
                    {
                    // noop, to cause notification
                    this.SetState( new Disposing() );
                    }
                }
            }

        /// <summary>
        /// The error is logged every time, but only the first one moves the store to `Failed`, so
        /// `Failed.Error` keeps the first failure and later errors are only logged.
        /// </summary>
        [DebuggerHidden]
        private void ProcessError( ErrorEvent e )
            {
            Log.CreateError().WithHeader( "[{0}] error in state [{1}]:\n{2}", this, this.State, e.Error.ToSummaryString() ).Submit();

            if( !( this.State is Failed ) )
                {
                this.SetState( new Failed( e.Error ) );
                }
            }

        [DebuggerHidden]
        protected virtual void OnConnected()
            {
            }

        /// <summary>
        /// Always throws; the inner exception is the stored failure when the state is `Failed` and
        /// null otherwise.
        /// </summary>
        [DebuggerHidden]
        protected void ThrowFailedError()
            {
            Exception error = null;
            var failed = this.State as Failed;
            if( failed != null )
                {
                error = failed.Error;
                }
            throw new Exceptions.FileStoreException( "E2024-06: file store [" + this + "] was unavailable.", error );
            }

        [DebuggerHidden]
        protected void ReportUnhandledEvent( object e )
            {
            Log.Warning( "[{0}] state [{1}] event [{2}] unhandled.", this, this.State, e );
            }

        /// <summary>
        /// Drains the queue, completing every waiter with the same error; a null error completes
        /// them all as successful.
        /// </summary>
        [DebuggerHidden]
        protected void CompleteWaiters( Queue<WaitableEvent> q, Exception error = null )
            {
            while( q.Any() )
                {
                q.Dequeue().Complete( error );
                }
            }

        protected abstract class StateBase
            {
            [DebuggerHidden]
            public override string ToString()
                {
                return this.GetType().Name;
                }
            }

        /// <summary>
        /// Leaving any state derived from this one (for example `CredentialSet` to `Loading`, or
        /// `Loaded` to `Connected`) is what `FileStore03Security` uses to release connect waiters.
        /// </summary>
        protected abstract class Connecting
            : StateBase
            {
            }

        /// <summary>
        /// Marks the state reached when a store is loaded for the first time.
        /// </summary>
        protected interface IFirstTime
            {
            }

        /// <summary>
        /// Marks a connecting state that holds the credential to connect with.
        /// </summary>
        protected interface ICredentialAvailable
            {
            }

        protected abstract class Closing
            : StateBase
            {
            }

        protected class Initial
            : StateBase
            {
            [DebuggerHidden]
            public Initial()
                {
                }
            }

        protected class Connected
            : StateBase
            {
            [DebuggerHidden]
            public Connected()
                {
                }
            }

        /// <summary>
        /// Derives from `Connecting`, so a loaded store still counts as connecting until validation
        /// moves it to `Connected`.
        /// </summary>
        protected class Loaded
            : Connecting
            {
            [DebuggerHidden]
            public Loaded()
                {
                }
            }

        class Disposing
            : Closing
            {
            [DebuggerHidden]
            public Disposing()
                {
                }
            }

        /// <summary>
        /// Holds the error that caused the failure; later errors do not replace it.
        /// </summary>
        protected class Failed
            : StateBase
            {
            public readonly Exception Error;

            [DebuggerHidden]
            public Failed( Exception error )
                {
                this.Error = error;
                }
            }

        /// <summary>
        /// Terminal state; reaching it completes the dispose waiters and shuts the machine down.
        /// </summary>
        protected sealed class Final
            : StateBase
            {
            [DebuggerHidden]
            public Final()
                {
                }
            }

        class DisposeEvent
            : WaitableEvent
            {
            [DebuggerHidden]
            public DisposeEvent()
                {
                }
            }

        /// <summary>
        /// Bridges the generic state machine to this store: it starts in `Initial`, logs events
        /// when `ShowEvents` is on, and forwards each transition to `OnStateChanged`.
        /// </summary>
        class Machine
            : EventStateMachine<object,StateBase>
            {
            readonly FileStore01State _parent;

            public Machine( FileStore01State parent ) : base( new Initial() )
                {
                this._parent = parent;
                }
            protected override void OnBeforeEventProcess( object e )
                {
                base.OnBeforeEventProcess( e );

                if( this._parent.ShowEvents )
                    {
                    Log.Debug( "[{0,-30}] state [{1,-40}] +++++ [{2}].", this._parent, this.State, e );
                    }
                }

            protected override void OnAfterEventProcess( object e )
                {
                base.OnAfterEventProcess( e );

                if( this._parent.ShowEvents )
                    {
                    Log.Debug( "[{0,-30}] state [{1,-40}] ----- [{2}].", this._parent, this.State, e );
                    }
                }
            /// <summary>
            /// The parent is notified before the transition is logged, so work started in
            /// `OnStateChanged`, such as queued events, comes ahead of the log line.
            /// </summary>
            protected override void OnAfterStateChange( StateBase sold, StateBase snew )
                {
                base.OnAfterStateChange( sold, snew );

                // notify parent basic event handler.
                this._parent.OnStateChanged( sold, snew );

                if( this._parent.ShowState || this._parent.ShowEvents )
                    {
                    Log.Debug( "[{0,-30}] state [{1,-40}] ====> [{2}].", this._parent, sold, snew );
                    }
                }
            }


        }
    }
