/*
 * Concrete session base that ties the session identifier, manifest and manager callbacks into the
 * event loop. The constructor accepts only a 32-byte identifier and assigns a sequence number
 * shared across all sessions. Public methods and manager callbacks only queue events; Upgrade,
 * Downgrade and Synchronize without a completion callback block until their event finishes.
 * Loading runs in order: PrepareForLoad moves Initial to LoadPending, then AddedToManager loads
 * "$manifest" and leads to Ready with that manifest or to ManifestNotFound.
 */
using System;
using Common;
using Communication.Interfaces;
using Communication.Diagnostics;
using Communication.Server.HTTP.Implementation.Session.WebSession00Abstract;
using Security;
using Security.Interfaces;

namespace Communication.Server.HTTP.Implementation.Session
{
    public abstract class WebSession0Z :
        WebSession07Synchronization,
        IWebBrowserSession,
        IWebBrowserSessionToManager
    {
        /// <summary>
        /// Shared by every instance; the interlocked increment gives each constructed session a
        /// distinct number.
        /// </summary>
        private static int _sequencecounter = 0;
        private readonly int _sequence;
        private readonly byte[] _sessionid;
        private readonly object _lockobj = new object();
        private SessionManifest _manifest;

        public int RefreshSessionTrigger = 60*10;
        public bool ExpirationChanged { get; set; }

    #region IWebBrowserSession Members

        // Immutable, thread-agnostic:
        public override string ID => _sessionid.ToBase32();
        public bool IsActive => State is IIdleSessionState;
        public bool IsPairing => State is PairingSessionState;
        /// <summary>
        /// The identifier is fixed at construction, so the setter always throws.
        /// </summary>
        public override byte[] SessionIdentifier { get { return _sessionid.CloneBuffer(); } set { throw new NotSupportedException(); } }
        protected override int Sequence => _sequence;
        protected override IWebBrowserSession Session => this;
        public virtual string PairingInitiatorUPN => null;
        public override object PhysicalAddress => Manifest?.ClientAddress;
        public sealed override SessionManifest Manifest => _manifest;

    #endregion

        protected WebSession0Z(IWebSessionManager manager, byte[] id) 
            : base(manager)
        {
            // Exactly 32 bytes are accepted; null or any other length is rejected.
            if (id == null || id.Length != 32)
                throw new ArgumentException("E2860-01: WEB session session identifier bytes were not accepted.");

            _sequence = System.Threading.Interlocked.Increment(ref _sequencecounter);
            _sessionid = id;

            AddHandler<AddedToManagerEvent>(ProcessAddedToManager);
            AddHandler<PrepareForLoadEvent>(ProcessPrepareForLoad);
            AddHandler<AttachEvent>(ProcessAttach);
            AddHandler<ManifestEvent>(ProcessManifest);
            AddHandler<PersistSessionEvent>(ProcessPersistSession);

            Trace("ctor.");
        }

        protected void Trace(string format, params object[] args)
        {
            if (ClassTrace.IsTraceEnabled(typeof(WebSessionTraceFlag)))
                Log.Debug("[" + ToString() + "] " + format, args);
        }

        public virtual void Upgrade(string upn, object autharg)
        {
            // Blocks the caller until the upgrade event completes; a request parked behind a
            // running install waits until that install finishes.
            QueueEvent(new UpgradeEvent(upn, autharg)).WaitAndValidate();
        }
        public virtual void Downgrade()
        {
            QueueEvent(new DowngradeEvent()).Wait().ValidateSuccess();
        }

        public event EventHandler StateChanged;

        #region IWebBrowserSession
        public HostProfile Host { get; set; }
        public string LocalUPN { get; protected set; }
        public ISecurityPrincipal ClientIdentity => Principal;
        public string LocalAlias { get; protected set; }
        public string ExpirationStatus => null;
        /// <summary>
        /// Manifests go through ManifestEvent; anything else becomes an AttachEvent, which by
        /// default throws NotSupportedException from OnAttachService.
        /// </summary>
        public virtual void Attach(object service)
        {
            if (service is SessionManifest manifest)
            {
                QueueEvent(new ManifestEvent(manifest));
            }
            else
            {
                QueueEvent(new AttachEvent(service));
            }
        }
        public virtual void ReportPersisted(SessionManifest manifest)
        {
            // NOP
        }
        #endregion

        #region IWebBrowserSessionToManager

        void IWebBrowserSessionToManager.SessionAdded()
        {
            QueueEvent(new AddedToManagerEvent());
        }
        bool IWebBrowserSessionToManager.SessionExpired()
        {
            QueueEvent(new ExpiredEvent());
            // Always reports false after queuing the expiry event.
            return false;
        }
        void IWebBrowserSessionToManager.PrepareForLoad()
        {
            QueueEvent(new PrepareForLoadEvent());
        }
        void IWebBrowserSessionToManager.Unload()
        {
            QueueEvent(new UnloadEvent());
        }

        #endregion

        public void SetBlank()
        {
            SetState(new BlankSessionState());
        }

        public void Synchronize(Action action, Action completion = null)
        {
            var e = new SynchronizeEvent(action);

            if (completion != null)
            {
                // The callback is attached before queuing, so a quick completion still reaches it.
                e.OnComplete += (sender, args) => completion();
            }
            
            e = QueueEvent(e);

            // With a completion callback the caller returns at once; without one it blocks until
            // the action has run.
            if (completion == null)
            {
                e.WaitAndValidate();
            }
        }

        protected override void OnTriggerStateChanged()
        {
            StateChanged?.Invoke(this, null);
        }

        protected override object LoadItem(string key)
        {
            return Manager.LoadItem(this, key);
        }
        protected override void PersistItem(string key, object item)
        {
            Manager.PersistItem(this, key, item);
        }

        private void ProcessAddedToManager(AddedToManagerEvent e)
        {
            if (State is LoadPendingSessionState)
            {
                LoadSessionManifest();
            }
        }
        /// <summary>
        /// The manifest is stored only in AcceptManifest state, but the state transition below runs
        /// regardless, so an unaccepted manifest still moves LoadPending or ManifestNotFound to
        /// Ready.
        /// </summary>
        private void ProcessManifest(ManifestEvent e)
        {
            if (State is AcceptManifestSessionState)
            {
                _manifest = e.Manifest;
            }
            else
                ReportUnhandledEvent(e);

            if (State is LoadPendingSessionState)
            {
                SetState(new ReadySessionState());
            }
            else if (State is ManifestNotFoundSessionState)
            {
                SetState(new ReadySessionState());
            }
        }
        private void ProcessPrepareForLoad(PrepareForLoadEvent e)
        {
            if (State is InitialSessionState)
            {
                SetState(new LoadPendingSessionState()); // install manifest and other persistent items
            }
        }
        private void ProcessAttach(AttachEvent e)
        {
            OnAttachService(e.Service);
        }

        /// <summary>
        /// A blank session is persisted and becomes Ready; a persist failure is queued as a
        /// PersistErrorEvent rather than thrown. Other states do nothing.
        /// </summary>
        private void ProcessPersistSession(PersistSessionEvent e)
        {
            if (State is BlankSessionState)
            {
                try
                {
                    Manager.Persist(this);
                    SetState(new ReadySessionState());
                }
                catch (Exception x)
                {
                    QueueEvent(new PersistErrorEvent(x));
                }
            }
            else if (State is ManifestNotFoundSessionState)
            {
                return;
            }
        }

        /// <summary>
        /// Reads the manifest directly from the manager. A manifest is handed back through a queued
        /// ManifestEvent, null leads to ManifestNotFound, and any other type throws.
        /// </summary>
        private void LoadSessionManifest()
        {
            var m = Manager.LoadItem(this, "$manifest");
            SessionManifest manifest = m switch
            {
                SessionManifest manifest1 => manifest1,
                null => null,
                _ => throw new ArgumentException("E2625-05: WEB session expected manifest, got [" + m + "].")
            };

            if (manifest == null)
            {
                SetState(new ManifestNotFoundSessionState());
            }
            else
            {
                QueueEvent(new ManifestEvent(manifest));
            }
        }

        /// <summary>
        /// By default no service can be attached; derived sessions override this to accept the ones
        /// they support.
        /// </summary>
        protected virtual void OnAttachService(object service)
        {
            throw new NotSupportedException("E2625-03: WEB session [" + this + "] cannot attach [" + service + "].");
        }
    }
}
