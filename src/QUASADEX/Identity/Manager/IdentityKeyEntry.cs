/*
 * Tracks one key identifier's best principal handle as an event-driven state machine. Public calls
 * such as RegisterHandle, RegisterCertificate, Requery and Wait only queue events. The handlers
 * registered in the constructor then move the entry between Initial, bound (AnonymousName or
 * TrustedName) and failed states. A bound state owns one reference to its handle. OnStateChanged
 * closes that handle when the state is replaced, updates the entry's trusted name with the parent,
 * and releases waiters on idle. A certificate either loads a new handle through its factory or
 * updates the current principal, depending on key-store priority.
 */
using QUASADEX.Exceptions;
using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Comparers;
using QUASADEX.Extensions;
using QUASADEX.Identity.Abstract;
using QUASADEX.Identity.Implementation.IdentityEntry;
using QUASADEX.Interfaces;
using QUASADEX.Security;
using QUASADEX.Trust;

using Common;

using Security;

using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Threading.Tasks;

namespace QUASADEX.Identity.Manager
{
    internal class IdentityKeyEntry : IdentityEntry
    {
        #region State

        /// <summary>
        /// The principal handle is bound but its name is not trusted.
        /// </summary>
        protected class AnonymousName : BoundState
        {
            public AnonymousName(IPrincipalHandle h) : base(h)
            {
            }
        }

        /// <summary>
        /// A bound state whose handle name is trusted. OnStateChanged registers this Name with the
        /// parent as the entry's name.
        /// </summary>
        protected class TrustedName : BoundState
        {
            public string Name => Handle.Name;

            public TrustedName(IPrincipalHandle h) : base(h)
            {
            }
        }

        #endregion

        #region Events

        private class RegisterHandleEvent : PrincipalEvent
        {
            public RegisterHandleEvent(IPrincipalHandle handle) : base(handle)
            {
            }
        }

        private class TrustExplicitSetEvent : Event
        {
            public TrustExplicitSetEvent(TrustStatement s)
            {
            }
        }

        private class CertificateRegisterEvent : Event
        {
            public readonly IKeyStoreHandle Store;
            public readonly global::Security.ICertificate Certificate;
            /// <summary>
            /// Called only by ProcessCertificateLoad, inside an execution context, to build the
            /// handle for the certificate.
            /// </summary>
            public readonly Func<IPrincipalHandle> Factory;

            public CertificateRegisterEvent(IKeyStoreHandle store, global::Security.ICertificate cert, Func<IPrincipalHandle> factory)
            {
                Store = store;
                Certificate = cert;
                Factory = factory;
            }
        }

        private class CertificateLoadEvent : Event
        {
            public readonly CertificateRegisterEvent Previous;

            public CertificateLoadEvent(CertificateRegisterEvent e)
            {
                Previous = e;
            }
        }

        private class RequeryEvent : Event
        {
            public RequeryEvent()
            {
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The entry's key identifier.
        /// </summary>
        private readonly string _keyid;

        public override string KeyID => _keyid;

        public IPrincipalHandle LocalHandle { get; private set; }

        /// <summary>
        /// True for both AnonymousName and TrustedName, because both derive from BoundState.
        /// </summary>
        protected override bool IsReady => State is IdentityEntry00Abstract.BoundState;

        /// <summary>
        /// Null in any state that is not bound, such as Initial or failed.
        /// </summary>
        public override IPrincipalHandle Principal => (State as IdentityEntry00Abstract.BoundState)?.Handle;

        public TrustStatement ExplicitTrust { get; private set; }
        
        protected bool IsTrustedName => State is TrustedName;

        #endregion

        #region Constructors

        public IdentityKeyEntry(IIdentityManagerToEntry parent, string keyid) : base(parent)
        {
            _keyid = keyid;

            // Each event type gets one handler. Events queued by the public methods are dispatched
            // to these handlers.
            AddHandler<RegisterHandleEvent>(ProcessRegisterHandle);
            AddHandler<CertificateRegisterEvent>(ProcessCertificateRegister);
            AddHandler<CertificateLoadEvent>(ProcessCertificateLoad);
            AddHandler<RequeryEvent>(ProcessRequery);
            AddHandler<IdentityEntry00Abstract.ErrorEvent>(ProcessError);
        }

        public IdentityKeyEntry(IdentityManager parent, IPrincipalHandle handle) : this(parent, handle.KeyID)
        {
            InitializeHandle(handle);
        }

        #endregion

        #region Methods

        public void RegisterHandle(IPrincipalHandle handle)
        {
            Contract.Assert(handle != null);
            Contract.Assert(!handle.IsClosed);

            // The extra reference keeps the handle open until ProcessRegisterHandle runs. Its
            // finally block closes it again.
            handle.AddRef();

            QueueEvent(new RegisterHandleEvent(handle));
        }

        public void RegisterCertificate(IKeyStoreHandle ks, global::Security.ICertificate cert, Func<IPrincipalHandle> factory)
        {
            if (!ks.IsClosed)
            {
                QueueEvent(new CertificateRegisterEvent(ks, cert, factory));
            }
        }

        public void SetExplicitTrust(TrustStatement s)
        {
            QueueEvent(new TrustExplicitSetEvent(s));
        }
        #endregion

        #region Methods - Extensions

        public override IEnumerable<IPrincipalHandle> GetHandles()
        {
            foreach (var handle in new[] { Principal }.Where(p => p != null))
            {
                yield return handle;
            }
        }
        #endregion

        #region Methods - Requery

        public void Requery()
        {
            // Queues the event from a pool task, so the caller does not wait on QueueEvent.
            // IdentityKeyDictionary.RequeryAll calls this while it holds its own lock.
            new Task(() => QueueEvent(new RequeryEvent())).Start();
        }
        #endregion

        #region Methods - Wait

        public bool Wait()
        {
            // Blocks until the queued WaitReadyEvent completes. The result then reports whether a
            // principal ended up bound.
            QueueEvent(new WaitReadyEvent()).WaitAndValidate();

            return Principal != null;
        }

        #endregion

        #region Overloads

        protected override void OnStateChanged(StateBase sold, StateBase snew)
        {
            base.OnStateChanged(sold, snew);

            string name = (sold as TrustedName)?.Name;
            string alias = (snew as TrustedName)?.Name;

            // For example, a change from TrustedName "a" to AnonymousName unregisters "a" and
            // registers nothing.
            if (!Equals(alias, name))
            {
                if (name != null) Parent.SetEntryName(name, this, false);
                if (alias != null) Parent.SetEntryName(alias, this, true);
            }

            if (snew is IdleState)
            {
                // Waiters are released once the entry goes idle.
                CompleteWaiters();
            }

            if (sold is BoundState bound)
            {
                // Drops the reference the old bound state took in InitializeHandle. When a handle
                // is re-initialized, the new state has already added its own reference.
                bound.Handle.Close();
            }
        }
        #endregion

        #region Logic

        private void ProcessRegisterHandle(RegisterHandleEvent e)
        {
            var argument = e.H;

            try
            {
                AccumulateHandle(argument);
            }
            finally
            {
                // Balances the AddRef taken before the event was queued. AccumulateHandle keeps
                // its own reference only if it binds the handle.
                argument.Close();
            }
        }

        private void ProcessRequery(RequeryEvent e)
        {
            if (IsReady)
            {
                // A requery only refreshes a principal that is bound. Otherwise the event does
                // nothing.
                Principal.Refresh(PrincipalRefreshOption.Requery);
            }
        }

        private void ProcessError(ErrorEvent e)
        {
            Log.Forward("E2361-10: identity [{0}] received error event:\n{1}", this, e.Error.ToSummaryString());

            // A failed state lets a later certificate registration retry the load, as
            // ProcessCertificateRegister shows.
            SetState(new FailedState(e));
        }

        private void ProcessCertificateLoad(CertificateLoadEvent e)
        {
            IPrincipalHandle o;

            // The factory runs inside a context created from the parent's target, and that context
            // is disposed after the handle is queued.
            using (var ec = Parent.Target.CreateContext())
            {
                try
                {
                    o = e.Previous.Factory();
                    // Adds a reference for the RegisterHandleEvent, which ProcessRegisterHandle
                    // later closes.
                    o.AddRef();

                    QueueEvent(new RegisterHandleEvent(o));
                }
                catch (Exception x)
                {
                    QueueEvent(new ErrorEvent(x));
                }
            }
        }

        private void ProcessCertificateRegister(CertificateRegisterEvent e)
        {
            try
            {
                // With no usable principal, the certificate is always loaded into a new handle.
                if (State is Initial || State is FailedState)
                {
                    QueueEvent(new CertificateLoadEvent(e));
                }
                else if (KeyStoreQualifierComparer.IsPriorityHigher(e.Store.Locator?.Kind, Principal.KeyStore.Locator.Kind))
                {
                    QueueEvent(new CertificateLoadEvent(e));
                }
                else
                {
                    // The current store has equal or higher priority, so the certificate only
                    // updates the existing principal.
                    Principal.UpdateCertificate(e.Store, e.Certificate);
                }
            }
            catch(Exception x)
            {
                QueueEvent(new ErrorEvent(x));
            }
        }

        private void AccumulateHandle(IPrincipalHandle argument)
        {
            if (State is Initial)
            {
                // we need to set the state.
                InitializeHandle(argument);
                
                // Reapplies any explicit trust on top of the parent trust that InitializeHandle
                // set.
                if (ExplicitTrust != null)
                {
                    Principal.SetTrust(ExplicitTrust);
                }
            }
            else if (Principal.ID == argument.ID)
            {
                // The same principal is rebound only when its trusted-name status changed, which
                // in turn switches between TrustedName and AnonymousName.
                if (IsTrustedName != argument.IsTrustedName)
                {
                    InitializeHandle(argument);
                }
                else
                {
                    // nothing doing ...
                }
            }
            else
            {
                // A remote handle replaces a key-store or remote principal, and the replaced
                // principal is kept as LocalHandle.
                if ((Principal is IKeyStorePrincipalHandle || Principal is IRemotePrincipalHandle) && argument is IRemotePrincipalHandle)
                {
                    LocalHandle = Principal;
                    InitializeHandle(argument);
                }
                else if (!Principal.HasPrivateKey && argument.HasPrivateKey)
                {
                    // Otherwise a handle with a private key wins over one without. Every other
                    // combination keeps the current principal.
                    InitializeHandle(argument);
                }
                else
                {
                    // nothing doing ...
                }
            }
        }

        private void InitializeHandle(IPrincipalHandle handle)
        {
            Contract.Assert(!handle.IsClosed);

            // The parent's trust is applied before the name check below reads IsTrustedName.
            handle.SetTrust(Parent.Trust);

            // This reference belongs to the new bound state, and OnStateChanged closes it when
            // that state is replaced.
            handle.AddRef();

            // at this point we need to checkin on whether the name is trusted or not.
            if (handle.IsTrustedName)
            {
                SetState(new TrustedName(handle));
            }
            else
            {
                SetState(new AnonymousName(handle));
            }
        }

        #endregion
    }

}
