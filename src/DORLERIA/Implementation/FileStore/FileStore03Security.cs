/*
 * Adds credentials and the connect handshake. `Connect` accepts null or an `ISecurityPrincipal`,
 * queues a `ConnectEvent` and blocks until that event completes. From `Initial`, the handler
 * stores the credential, may move to `CredentialSet`, and queues a validation that starts loading.
 * Connect events are held in `_connectwaiters` and released the next time the state leaves a
 * connecting state, or with the error when the store fails.
 */
namespace DORLERIA.Implementation.FileStore
    {
    using System;
    using System.Diagnostics;

    using Common;

    using global::Security;
    using Diagnostics;

    public abstract class FileStore03Security
        : FileStore02Load
        {
        /// <summary>
        /// Connect events waiting for the handshake to move on; shared between `ProcessConnect`,
        /// which adds to it, and `OnStateChanged`, which completes it.
        /// </summary>
        private readonly WaitableEventQueue<ConnectEvent> _connectwaiters;
        private ISecurityPrincipal _credential;

        public override object Credential
            {
            get
                {
                return this._credential;
                }
            }

        [DebuggerHidden]
        protected FileStore03Security()
            {
            this._connectwaiters = new WaitableEventQueue<ConnectEvent>();

            this.AddHandler<ConnectEvent>( this.ProcessConnect );
            }
        /// <summary>
        /// Any credential that is not null and not an `ISecurityPrincipal` is rejected on the
        /// caller's thread before anything is queued.
        /// </summary>
        public override void Connect( object credential )
            {
            ConnectEvent ce;

            var principal = credential as ISecurityPrincipal;
            if( credential == null )
                {
                ce = new ConnectEvent( null );
                }
            else
                {
                if( principal != null )
                    {
                    ce = new ConnectEvent( principal );
                    }
                else
                    {
                    throw new ArgumentException( "E2490-25: file store [" + this + "] cannot use [" + credential + "] as a credential." );
                    }
                }
            // Blocks the caller until the handler or a later state change completes the event.
            this.QueueEvent( ce ).WaitAndValidate();
            }

        /// <summary>
        /// The base is called first, so the load triggered on entering `Loading` is already queued
        /// when the waiters are released.
        /// </summary>
        protected override void OnStateChanged( StateBase sold, StateBase snew )
            {
            base.OnStateChanged( sold, snew );

            if( snew is Failed )
                {
                this._connectwaiters.Complete( ((Failed)snew).Error );
                }
            else
                {
                // The old state, not the new one, decides: for example, `CredentialSet` to
                // `Loading` releases the waiters with success, while `Initial` to `Loading` does
                // not.
                if( sold is Connecting )
                    {
                    this._connectwaiters.Complete( null );
                    } 
                }
            }

        /// <summary>
        /// Any exception thrown here, including the one for states that are not allowed, completes
        /// the event with that error instead of leaving its caller blocked.
        /// </summary>
        private void ProcessConnect( ConnectEvent e )
            {
            try
                {
                if( this.State is Initial )
                    {
                    // When this returns false, the store stays in `Initial`, and the queued
                    // validation still moves it to `Loading` through the `Initial` branch.
                    if( this.AssignCredential( e ) )
                        {
                        SetState( new CredentialSet( e ) );
                        }

                    this.QueueEvent( new ValidateEvent() );

                    // Enqueued after the state change, so the `Initial` to `CredentialSet`
                    // transition does not release this event.
                    this._connectwaiters.Enqueue( e );

                    }
                else if( this.State is Connecting )
                    {
                    this._connectwaiters.Enqueue( e );
                    }
                else if( this.State is Connected )
                    {
                    // An already connected store completes a repeated connect at once.
                    e.Complete( null );
                    }
                else
                    {
                    throw new
                        InvalidOperationException( "[" + this + "] cannot set credential in state [" + this.State+"].");
                    }
                }
            catch( Exception error )
                {
                e.Complete( error );
                }
            }

        /// <summary>
        /// The credential is stored even when it is rejected, so `Credential` reflects the last
        /// connect attempt.
        /// </summary>
        private bool AssignCredential(ConnectEvent e)
            {
            this._credential = e.Credential;

            if( this.ProtectionRequired && null == this._credential )
                {
                return false;
                }
            return true;
            }

        /// <summary>
        /// Connecting state that keeps the connect event whose credential was accepted; its marker
        /// interface is what lets validation start loading.
        /// </summary>
        class CredentialSet
            : Connecting
            , ICredentialAvailable
            {
            public readonly ConnectEvent E;

            public CredentialSet( ConnectEvent e )
                {
                this.E = e;
                }
            }
        }
    }
