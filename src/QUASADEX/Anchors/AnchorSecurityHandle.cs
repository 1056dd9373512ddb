/*
 * Keeps the encryption key context for one anchor, identified by its digest bytes, and moves it
 * through a state machine of queued events. Each event type gets a handler registered in the
 * constructor and is posted through QueueEvent. Opening the anchor queues the waiting
 * OpenAnchorEvent and leaves Initial for Working. Storage is then opened on a background task, the
 * attachments are queried, and the owner's attachment is decoded into a key context, ending in
 * Ready, NotFound or Failed, which completes every waiter. From NotFound, Create generates a key
 * and grants it to the owner, while access-control changes rewrite the attachments through
 * AnchorSecurityApplicator. Background work never sets state itself; it posts result events that
 * the handlers turn into transitions.
 */
using QUASADEX.Anchors;
using QUASADEX.Anchors.Abstract;
using QUASADEX.Anchors.Attachments;
using QUASADEX.Anchors.Events;
using QUASADEX.Attributes;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Protection;
using QUASADEX.Commands.Security.Results;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Security;
using QUASADEX.Security.Implementation.SecurityHandle;
using QUASADEX.Serialization;
using SecurityHandle00Abstract = QUASADEX.Security.Implementation.SecurityHandle.SecurityHandle00Abstract;
using Common;
using Cube.Exceptions;
using Cube.Interface;
using Security;
using Security.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QUASADEX.Anchors
{
  [HtmlConverter("EncryptionResultToHtmlConverter")]
  class AnchorSecurityHandle: SecurityHandle, IAnchorSecurityHandle, IAnchorSecurityContext
    {
        /// <summary>
        /// OpenAnchorEvents that arrived while the handle was pending; CompleteWaiters drains them
        /// once a terminal state is reached.
        /// </summary>
        private readonly WaitableEventQueue<OpenAnchorEvent> _queue;
        /// <summary>
        /// Collects, in arrival order, every exception reported through
        /// AttachmentDecodingFailedEvent.
        /// </summary>
        private readonly List<Exception> _attachmentdecodingerrors;
        private readonly Lazy<ParticipantCollection> _attachments;
        /// <summary>
        /// Filled on first read by TryLoadAnchorData, which reads through Provider, so the first
        /// read must come after StorageOpenedEvent has set Provider. A null result, including one
        /// caused by an exception caught inside the loader, is cached for the handle's lifetime.
        /// </summary>
        private readonly Lazy<DORLERIA.Interfaces.AnchorData> _adata;
        /// <summary>
        /// Built on first read from Collection and whatever Provider holds at that moment, so it
        /// too must not be touched before storage is opened.
        /// </summary>
        private readonly Lazy<AnchorSecurityQuery> _query;
        /// <summary>
        /// Set only once, from the actor of the OpenAnchorEvent that moves the handle out of
        /// Initial.
        /// </summary>
        private IPrincipalHandle _owner;
        public override IPrincipalHandle Owner => _owner;
        public byte[] Anchor { get; }
        protected DORLERIA.Interfaces.AnchorData AnchorData => _adata.Value;
        protected ParticipantCollection Collection => _attachments.Value;

        /// <summary>
        /// Key creation is offered only after the lookup has concluded that no key exists;
        /// ProcessCreateKey enforces the same condition.
        /// </summary>
        public override bool CanCreate => State is SecurityHandle00Abstract.NotFound;

        /// <summary>
        /// Holds exactly one entry, the MIME type of the KeyExchange1675ContentType.
        /// </summary>
        public static string[] AttachmentContentTypes => Enumerable.Select<ContentType, string>(new ContentType[] { new QUASADEX.ContentTypes.Security.KeyExchange1675ContentType() }, e => e.GetMimeType()).ToArray();

        /// <summary>
        /// Readable only in Ready. NotFound throws AnchorSecurityUnavailableException, so callers
        /// can tell "no key exists" from every other state, which throws InvalidOperationException
        /// naming the state.
        /// </summary>
        protected IEncryptionKeyContext KeyContext
        {
            get
            {
                switch (State)
                {
                    case SecurityHandle00Abstract.Ready ready:
                        return ready.KeyContext;
                    case SecurityHandle00Abstract.NotFound:
                        throw new AnchorSecurityUnavailableException("E2422-03: anchor " + DigestFormatter.To7String(Anchor) + " security cryptogram unavailable.");
                    default:
                        throw new InvalidOperationException("E2309-02: anchor " + DigestFormatter.To7String(Anchor) + " key-context unavailable in state [" + State + "].");
                }
            }
        }
        public override bool IsReady => State is SecurityHandle00Abstract.Ready;
        protected AnchorSecurityQuery Query => _query.Value;
        /// <summary>
        /// Tests the state first so that reading the ID before Ready yields null instead of the
        /// exception from KeyContext.
        /// </summary>
        public string SecretKeyID => (State is SecurityHandle00Abstract.Ready) ? this.KeyContext.SecretKeyID : null;

        /// <summary>
        /// Each read goes through QueryParticipants and so may post an event and wait for it.
        /// </summary>
        public IParticipantCollection Participants => QueryParticipants();
        public ICubeStorage Storage { get; private set; }
        protected Cube.Interface.IProvider Provider { get; private set; }
        public override string URI => GetURI();
        /// <summary>
        /// A null anchor is rejected at once. The lazy fields defer every storage access until the
        /// first read, and each event type processed below gets its handler registered here.
        /// </summary>
        public AnchorSecurityHandle(
            IExecutionTarget et, byte[] anchor)
            : base(et)
        {
            this.Anchor = anchor ?? throw new ArgumentNullException();
            _queue = new WaitableEventQueue<OpenAnchorEvent>();
            _attachmentdecodingerrors = new List<Exception>();
            _adata = new Lazy<DORLERIA.Interfaces.AnchorData>(this.TryLoadAnchorData);
            _attachments = new Lazy<ParticipantCollection>(() => new ParticipantCollection(this));
            _query = new Lazy<AnchorSecurityQuery>(ValidateQuery);
            
            AddHandler<OpenAnchorEvent>(this.ProcessOpenAnchor);
            AddHandler<StorageOpenedEvent>(this.ProcessStorageOpened);
            AddHandler<QueryResultEvent>(this.ProcessQueryResult);
            AddHandler<CreateKeyEvent>(this.ProcessCreateKey);
            AddHandler<CreateResultEvent>(this.ProcessCreateResult);
            AddHandler<AttachmentDecodingFailedEvent>(this.ProcessAttachmentFailed);
            AddHandler<QueryParticipantsEvent>(this.ProcessQueryParticipants);
            AddHandler<AccessControlEvent>(this.ProcessAccessControl);
            AddHandler<SynchronizeEvent>(this.ProcessSynchronize);
            AddHandler<ErrorEvent>(this.ProcessError);
            AddHandler<CloseEvent>(this.ProcessClose);
        }
        public override string ToString() { return "AnchorSecurity(" + ID + ", " + DigestFormatter.To7String(Anchor) + ")"; }
        /// <summary>
        /// Factory for _query; it runs once, on the first read of Query.
        /// </summary>
        private AnchorSecurityQuery ValidateQuery()
        {
            return new AnchorSecurityQuery(this, Collection, Provider);
        }
        /// <summary>
        /// Pattern matching also accepts derived types; every state that matches none of the three
        /// cases, Creating included, reports pending.
        /// </summary>
        public override ObjectState GetObjectState()
        {
            switch (State)
            {
                case SecurityHandle00Abstract.Ready:
                    return ObjectState.ready;
                case SecurityHandle00Abstract.Failed:
                    return ObjectState.failed;
                case SecurityHandle00Abstract.NotFound:
                    return ObjectState.notfound;
                default:
                    return ObjectState.pending;
            }
        }
        /// <summary>
        /// Posts CloseEvent before the base teardown runs, so ProcessClose can move the handle to
        /// Final and release waiters.
        /// </summary>
        protected override void Closing()
        {
            this.QueueEvent(new CloseEvent());
            base.Closing();
        }
        /// <summary>
        /// The wait ends either at once with InvalidOperationException when the state is not
        /// NotFound, or in ProcessCreateResult after the background key creation has finished.
        /// </summary>
        public override void Create()
        {
            this.QueueEvent(new CreateKeyEvent()).WaitAndValidate();
        }
        /// <summary>
        /// The ACL is converted to principal form inside a short-lived execution context before
        /// queueing, because ApplyAccessControl throws on any entry whose Identity is not an
        /// IPrincipalHandle.
        /// </summary>
        public override AccessControlChangeResult SetAccessControl(AccessControlSpecifier acl, AccessControlAction action)
        {
            using (var ee = Target.CreateContext())
            {
                acl = AccessControlConverter.MakePrincipalAccessControl(ee, acl);
            }
            var result = this.QueueEvent(new AccessControlEvent(acl, action)).WaitAndValidate().Result;
            return result;
        }
        /// <summary>
        /// Anchor data passed in is checked against the current key, but a mismatch or check error
        /// is only logged as a warning. Null parameters skip the check, and any other type is
        /// rejected. The final KeyContext read throws unless the state is Ready.
        /// </summary>
        public override ISecurityStreamProtection GetProtection(object parameters)
        {
            if (parameters is DORLERIA.Interfaces.AnchorData data)
            {
                try
                {
                    CheckAnchorData(data);
                }
                catch (Exception ex)
                {
                    Warning("W3592-03: anchor " + DigestFormatter.To7String(Anchor) + " security key-check error [" + ex.GetType().Name + "]:", ex);
                }
            }
            else if (parameters != null)
            {
                throw new ArgumentException("E2309-03: anchor security [" + this + "] parameter [" + parameters + "] unsupported.");
            }
            ISecurityStreamProtectionSetup result = ProtectionFactory.SelectStreamProtection(null);
            result.SetKey(this.KeyContext);
            return result;
        }
        public object GetActingSecurityPrincipal() => Owner;
        public object GetProtection() => null;
        /// <summary>
        /// Central reaction to transitions. Creating starts key generation on the thread pool, and
        /// each terminal state releases the queued open requests with that state's error. Final
        /// also empties the participant collection.
        /// </summary>
        protected override void OnStateChanged(SecurityHandle00Abstract.StateBase sold)
        {
            base.OnStateChanged(sold);
            switch (State)
            {
                case Creating creating:
                    Task.Run(() => CreateNewKey());
                    break;
                case SecurityHandle00Abstract.Ready ready:
                    Trace("M3594-03: key " + SecretKeyID + " is ready.");
                    this.CompleteWaiters(ready.Error);
                    break;
                case SecurityHandle00Abstract.NotFound notfound:
                    Trace("M3594-07: key was not found.");
                    this.CompleteWaiters(notfound.Error);
                    break;
                case SecurityHandle00Abstract.Failed failed:
                    Warning("W2842-13: anchor " + DigestFormatter.To7String(Anchor) + " security failed [" + failed.Error.GetType().Name + "]:", failed.Error);
                    this.CompleteWaiters(failed.Error);
                    break;
                // Waiters still queued at close receive an InvalidOperationException instead of a
                // result.
                case SecurityHandle00Abstract.Final _:
                    this.CompleteWaiters(new InvalidOperationException("E3594-16: anchor security handle was closed."));
                    Collection.Clear();
                    break;
            }
        }
        /// <summary>
        /// An Idle state answers at once with this handle and the state's error. A pending state,
        /// Creating included, queues the event for CompleteWaiters, and only an Initial state also
        /// starts the connection. The f flag marks the event as deferred so it is not completed
        /// here; for example, a second open arriving while Working is only queued. Any other state
        /// ends in InvalidOperationException.
        /// </summary>
        private void ProcessOpenAnchor(OpenAnchorEvent e)
        {
            Exception error = null;
            bool f = false;
            try
            {
                switch (State)
                {
                    case SecurityHandle00Abstract.Idle idle:
                        e.Result = this;
                        error = idle.Error;
                        break;
                    case SecurityHandle00Abstract.Pending pending:
                        _queue.Enqueue(e);
                        // Switching to Working before starting ConnectWork keeps later opens from
                        // starting a second connection.
                        if (State is SecurityHandle00Abstract.Initial)
                        {
                            _owner = e.Actor;
                            SetState(new SecurityHandle00Abstract.Working());
                            Task.Run(() => ConnectWork(e));
                        }
                        f = true;
                        break;
                    default:
                        throw new InvalidOperationException("E2239-12: [" + this + "] cannot process [" + e + "] in state [" + State + "].");
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            if (!f)
            {
                e.Complete(error);
            }
        }
        /// <summary>
        /// Accepted only in Working. Storage and Provider must be stored before QueryAttachments
        /// and AssessAttachments, because their first use builds Query and loads AnchorData through
        /// Provider.
        /// </summary>
        private void ProcessStorageOpened(StorageOpenedEvent e)
        {
            switch (State)
            {
                case SecurityHandle00Abstract.Working working:
                    Trace("M3594-04: using catalog " + e.Storage.URI.Quote() + " ...");
                    Storage = e.Storage;
                    Provider = e.Provider;
                    QueryAttachments();
                    AssessAttachments();
                    break;
                default:
                    ReportUnhandledEvent(e);
                    break;
            }
        }
        /// <summary>
        /// Example: no key context and no anchor data gives NotFound. No key context while anchor
        /// data exists gives Failed with SecurityHandleAccessException, since the anchor exists but
        /// no usable key was found. A result arriving in Ready is ignored.
        /// </summary>
        private void ProcessQueryResult(QueryResultEvent e)
        {
            switch(State)
            {
                case SecurityHandle00Abstract.Working working:
                    if (e.Error != null)
                    {
                        SetState(new SecurityHandle00Abstract.Failed(e.Error));
                    }
                    else if (e.KeyContext == null)
                    {
                        if (AnchorData == null)
                        {
                            SetState(new SecurityHandle00Abstract.NotFound());
                        }
                        else
                        {
                            SetState(new SecurityHandle00Abstract.Failed(new SecurityHandleAccessException("E2027-06: anchor " + DigestFormatter.To7String(Anchor) + " encryption context unavailable.")));
                        }
                    }
                    else
                    {
                        InstallKeyContext(e.KeyContext);
                    }
                    break;
                case SecurityHandle00Abstract.Ready ready:
                    break;
                default:
                    ReportUnhandledEvent(e);
                    break;
            }
        }
        /// <summary>
        /// Any exception from building the collection becomes the event's completion error instead
        /// of escaping the handler.
        /// </summary>
        private void ProcessQueryParticipants(QueryParticipantsEvent e)
        {
            Exception error = null;
            try
            {
                e.Result = QueryParticipants();
            }
            catch(Exception ex)
            {
                error = ex;
            }
            e.Complete(error);
        }
        /// <summary>
        /// Attachments are refreshed before applying so Collection reflects the stored state.
        /// Afterwards the collection is cleared and queried again so it reflects the rewritten
        /// attachments. Outside Ready the request fails with InvalidOperationException.
        /// </summary>
        private void ProcessAccessControl(AccessControlEvent e)
        {
            Exception error = null;
            try
            {
                if (State is SecurityHandle00Abstract.Ready)
                {
                    QueryAttachments();
                    e.Result = ApplyAccessControl(e.ACL, e.Action);
                    Collection.Clear();
                    QueryAttachments();
                }
                else
                {
                    throw new InvalidOperationException("E3594-20: anchor security is not ready.");
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            e.Complete(error);
        }
        private void InstallKeyContext(IEncryptionKeyContext argument)
        {
            SetState(new SecurityHandle00Abstract.Ready(argument));
        }
        /// <summary>
        /// The Creating state keeps this event, so completion is deferred until
        /// ProcessCreateResult. Any other state completes it at once with an error.
        /// </summary>
        private void ProcessCreateKey(CreateKeyEvent e)
        {
            if (State is SecurityHandle00Abstract.NotFound)
            {
                SetState(new Creating(e));
            }
            else
            {
                e.Complete(new InvalidOperationException("Cannot create security key in state " + State + "."));
            }
        }
        /// <summary>
        /// State is set before the original CreateKeyEvent is completed, so a caller released from
        /// Create already sees Ready or Failed. When both a key context and an error are present,
        /// the error wins.
        /// </summary>
        private void ProcessCreateResult(CreateResultEvent e)
        {
            switch (State)
            {
                case Creating creating:
                    if (e.Error == null)
                    {
                        InstallKeyContext(e.KeyContext);
                    }
                    else
                    {
                        SetState(new SecurityHandle00Abstract.Failed(e.Error));
                    }
                    creating.E.Complete(e.Error);
                    break;
                case SecurityHandle00Abstract.Ready ready:
                    break;
                default:
                    ReportUnhandledEvent(e);
                    break;
            }
        }
        /// <summary>
        /// Only logs and records the failure; the state is left alone, and the QueryResultEvent
        /// queued by AssessAttachments decides the outcome.
        /// </summary>
        private void ProcessAttachmentFailed(AttachmentDecodingFailedEvent e)
        {
            Log.CreateWarning()
            .WithHeader("W3187-04: security [" + this + "] attachment type (" + e.Record.ContentType + ") was not used [" + e.Error?.GetType()?.Name + "]:")
            .WithExceptionData(e.Error)
            .WithStackTrace()
            .Submit();
            _attachmentdecodingerrors.Add(e.Error);
        }
        /// <summary>
        /// Refreshes attachments in any state and always completes without error.
        /// </summary>
        private void ProcessSynchronize(SynchronizeEvent e)
        {
            QueryAttachments();
            e.Complete(null);
        }
        /// <summary>
        /// The first error moves the handle to Failed; later errors in Failed are reported as
        /// unhandled.
        /// </summary>
        private void ProcessError(ErrorEvent e)
        {
            if (!(State is SecurityHandle00Abstract.Failed))
            {
                SetState(new SecurityHandle00Abstract.Failed(e.Error));
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }
        /// <summary>
        /// Repeated close events leave an existing Final state untouched.
        /// </summary>
        private void ProcessClose(CloseEvent e)
        {
            if (!(State is SecurityHandle00Abstract.Final))
            {
                SetState(new SecurityHandle00Abstract.Final());
            }
        }
        /// <summary>
        /// Entry point for open requests; the outcome reaches the caller through the event's
        /// completion, set by ProcessOpenAnchor or CompleteWaiters.
        /// </summary>
        internal void QueueOpen(OpenAnchorEvent e)
        {
            this.QueueEvent(e);
        }
        /// <summary>
        /// Runs on the thread pool. It opens the cube as the requesting actor and posts
        /// StorageOpenedEvent on success, or ErrorEvent on failure, instead of changing state
        /// directly.
        /// </summary>
        private void ConnectWork(OpenAnchorEvent e)
        {
            try
            {
                var store = Target.OpenCube(e.Storage, e.Actor);
                var provider = store.GetService<Cube.Interface.IProvider>();
                this.QueueEvent(new StorageOpenedEvent(store, provider));
            }
            catch (Exception ex)
            {
                this.QueueEvent(new ErrorEvent(ex));
            }
        }
        /// <summary>
        /// Head decides whether the anchor holds data or bindings; only then is the stored anchor
        /// data read and deserialized. NoMatchException counts as absent, and any other exception
        /// is logged, so null means either absent or unreadable.
        /// </summary>
        private DORLERIA.Interfaces.AnchorData TryLoadAnchorData()
        {
            try
            {
                var hr = Provider.Head(Anchor);
                if (hr.HasDataOrBindings)
                {
                    using (var cs = CatalogGetCached(Anchor))
                    {
                        var ad = new DORLERIA.Serialization.AnchorDataSerializer().Load(cs);
                        Trace("M3595-07: anchor data was loaded.");
                        return ad;
                    }
                }
                else
                {
                    Trace("U3595-08: anchor data was unavailable.");
                    return null;
                }
            }
            catch(NoMatchException ex)
            {
                ReportLesserProblem(ex);
                return null;
            }
            catch(Exception ex)
            {
                Warning("E2144-16: anchor security failed to load anchor " + DigestFormatter.To7String(Anchor) + " data [" + ex.GetType().Name + "]:", ex);
                ReportLesserProblem(ex);
                return null;
            }
        }
        /// <summary>
        /// BeginAction and EndAction bracket the change, and EndAction runs even when an entry
        /// throws. Only principals for which Collection.Apply returns true get a GrantAction. The
        /// discard of all discardable records is inserted at index 0, so old records go before
        /// grants are written. Example: two principals, one accepted, give the order Discard,
        /// Grant.
        /// </summary>
        private AccessControlChangeResult ApplyAccessControl(AccessControlSpecifier acl, AccessControlAction caction)
        {
            var result = new AccessControlChangeResult();
            var adlist = new List<ActionDescriptor>();
            AnchorSecurityApplicator apply;
            try
            {
                Collection.BeginAction(caction);
                foreach (var ae in acl.Entries)
                {
                    if (ae.Identity is IPrincipalHandle ph)
                    {
                        if (Collection.Apply(ph))
                        {
                            adlist.Add(new GrantAction(ph));
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException("E3595-02: normalized ACL required.");
                    }
                }
                adlist.Insert(0, new DiscardAction(Collection.Entries.SelectMany(e => e.DiscardableRecords)));
                apply = new AnchorSecurityApplicator(Storage, Anchor, KeyContext);
                foreach (var ad in adlist)
                {
                    ad.Apply(apply);
                }
            }
            finally
            {
                Collection.EndAction();
            }
            return result;
        }
        private bool IsGrant(AccessControlAction action) { return (action == AccessControlAction.Grant || action == AccessControlAction.Replace); }
        private bool IsRevoke(AccessControlAction action) { return action == AccessControlAction.Revoke; }
        /// <summary>
        /// Delegates to Query.Update; the first call also builds the query.
        /// </summary>
        private void QueryAttachments()
        {
            Query.Update();
        }
        /// <summary>
        /// Only the latest attachment record under the owner's key ID is tried. A missing entry or
        /// a failed decode leaves result null, and the result event is always posted without error
        /// so ProcessQueryResult decides the state.
        /// </summary>
        private void AssessAttachments()
        {
            IEncryptionKeyContext result = null;
            // Example: the owner entry exists but decoding throws. AttachmentDecodingFailedEvent
            // is queued first and then a null QueryResultEvent, which gives Failed when anchor
            // data exists and NotFound otherwise.
            if(Collection.TryGetValue(Owner.KeyID, out var entry))
            {
                ValidateOwnerAttachment(entry.LastRecord, out result);
            }
            this.QueueEvent(new QueryResultEvent(result, null));
        }
        /// <summary>
        /// Inline content is trusted only if its SHA-256 equals ContentKey; otherwise the content
        /// is fetched by ContentKey through the cache. The payload must be a KeyExchangeContainer.
        /// The first EncryptionCryptogram that loads and passes the key check is returned, and
        /// other items only produce warnings. Any exception is posted as
        /// AttachmentDecodingFailedEvent and yields false.
        /// </summary>
        private bool ValidateOwnerAttachment(AttachmentRecord record, out IEncryptionKeyContext result)
        {
            result = null;
            try
            {
                object data;
                if (record.Content != null)
                {
                    var hash = record.Content.ToSHA256();
                    Trace("M3594-06: attachment " + DigestFormatter.To7String(record.ContentKey) + " content available ...");
                    // A missing ContentKey is treated the same as a hash mismatch.
                    if (record.ContentKey == null || ByteArrayComparer.CompareS(hash, record.ContentKey) != 0)
                    {
                        throw new ArgumentException("E3187-05: security [" + this + "] attachment content mismatch.");
                    }
                    data = CreateSerializer().DeserializeFromByteArray(record.Content);
                }
                else if(record.ContentKey != null)
                {
                    Trace("M3594-06: attachment " + DigestFormatter.To7String(record.ContentKey) + " get content ...");
                    using (var cs = CatalogGetCached(record.ContentKey))
                    {
                        data = CreateSerializer().DeserializeFromStream(cs);
                    }
                }
                else
                {
                    throw new ArgumentException("E2445-15: [" + this + "] missing content in attachment record.");
                }
                switch(data)
                {
                    case KeyExchangeContainer _:
                        break;
                    default:
                        throw new ArgumentException("E2445-14: cannot process [" + data + "] at this point.");
                }
                EncryptionKeyContext ekc = null;
                var co = data as KeyExchangeContainer;
                foreach (var ci in co.Items)
                {
                    switch (ci)
                    {
                        case EncryptionCryptogram ec:
                            ekc = new EncryptionKeyContext(Owner);
                            if (ekc.Load(ec))
                            {
                                if (IsValidEncryptionContext(ekc))
                                {
                                    result = ekc;
                                    return true;
                                }
                                else
                                {
                                    Warning("W2723-12: security [" + this + "] encryption context does not correspond to the anchor.");
                                }
                            }
                            ekc = null;
                            break;
                        default:
                            Warning("W2723-13: security [" + this + "] unprocessed container item [" + ci + "].");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                this.QueueEvent(new AttachmentDecodingFailedEvent(ex, record));
            }
            return result != null;
        }
        /// <summary>
        /// Writes a grant of the given key context to the recipient and logs the applicator's
        /// disposition.
        /// </summary>
        private void Duplicate(IEncryptionKeyContext ekc, IPrincipalHandle recipient)
        {
            var ares = new AnchorSecurityApplicator(Storage, Anchor, ekc).Grant(recipient);
            Trace("M3594-05: grant [" + ekc + "] to " + recipient.QualifiedName.Quote() + " disposition " + ares.Disposition.ToString().ToLower() + ".");
        }
        /// <summary>
        /// Identities are resolved with the owner as the acting principal.
        /// </summary>
        IPrincipalHandle IAnchorSecurityContext.ResolveIdentity(string index) { return Target.ResolveIdentity(index, null, Owner); }

        private AnchorSecurityParticipantCollection CreateParticipantCollection() { return new AnchorSecurityParticipantCollection(Collection.Participants); }
        /// <summary>
        /// While events are being processed, the collection is built directly. Otherwise the
        /// request is posted as QueryParticipantsEvent and the caller waits for the handler's
        /// result.
        /// </summary>
        private IParticipantCollection QueryParticipants()
        {
            IParticipantCollection result;
            if (IsEventProcessing)
            {
                result = CreateParticipantCollection();
            }
            else
            {
                result = this.QueueEvent(new QueryParticipantsEvent()).WaitAndValidate().Result;
            }
            return result;
        }
        /// <summary>
        /// Looks up the content key in the target's cache; on a miss, the stream is fetched with
        /// Provider.Get.
        /// </summary>
        private System.IO.Stream CatalogGetCached(byte[] contentkey)
        {
            return Target.LookupCacheStream(this, contentkey, _ => Provider.Get(contentkey), true, false);
        }
        /// <summary>
        /// Completes every queued open request with the given error and sets its Result to this
        /// handle.
        /// </summary>
        private void CompleteWaiters(Exception error)
        {
            _queue.Complete(error, e => e.Result = this);
        }
        /// <summary>
        /// Runs on the thread pool from OnStateChanged. The new key is granted to the owner before
        /// the result is posted, so a failing grant reports an error even though a context was
        /// created.
        /// </summary>
        private void CreateNewKey()
        {
            IEncryptionKeyContext ekc = null;
            Exception error = null;
            try
            {
                ekc = new EncryptionKeyContext(Owner);
                ekc.Create();
                Trace("encryption context [" + ekc + "] created.");
                Duplicate(ekc, Owner);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            this.QueueEvent(new CreateResultEvent(ekc, error));
        }
        /// <summary>
        /// Compares the stored key check with the candidate's. When no anchor data or no key check
        /// is available, the candidate is accepted with a warning; for example, an anchor without
        /// data accepts any cryptogram that loads.
        /// </summary>
        private bool IsValidEncryptionContext(EncryptionKeyContext cnew)
        {
            var ck = _adata.Value?.EncryptionKeyCheck;
            if (ck != null)
            {
                var cmp = new ByteArrayComparer();
                var result = cmp.Compare(ck, cnew.KeyCheck) == 0;
                if (!result)
                {
                    Warning("W2842-12: anchor " + DigestFormatter.To7String(Anchor) + " security context [" + cnew + "] encryption key check failed.");
                }
                return result;
            }
            else
            {
                Warning("W2842-11: anchor " + DigestFormatter.To7String(Anchor) + " security context was not validated, [AnchorData.EncryptionKeyCheck] unavailable.");
                return true;
            }
        }
        /// <summary>
        /// Throws AnchorDataValidationException on a mismatch. Reading KeyContext also throws
        /// unless the state is Ready.
        /// </summary>
        private void CheckAnchorData(DORLERIA.Interfaces.AnchorData data)
        {
            var cmp = new ByteArrayComparer();
            if (cmp.Compare(data.EncryptionKeyCheck, KeyContext.KeyCheck) != 0)
            {
                throw new AnchorDataValidationException("E2322-30: anchor security [" + this + "] encryption key-check failed.");
            }
        }
        /// <summary>
        /// The serializer is limited to the types from KeyExchangeTypeSet.
        /// </summary>
        private static QUASADEX.Serialization.CRSerializer CreateSerializer()
        {
            return new QUASADEX.Serialization.CRSerializer(new QUASADEX.Security.KeyExchangeTypeSet().GetTypes());
        }
        /// <summary>
        /// Built from four segments joined with ':', with the anchor formatted by To20String.
        /// </summary>
        private string GetURI()
        {
            return new string[] { "quasadex", "anchor", DigestFormatter.To20String(Anchor), "security" }.ToSeparatorList(":");
        }
        /// <summary>
        /// Each action applies itself to the shared applicator, so ApplyAccessControl can run
        /// discards and grants in list order.
        /// </summary>
        private abstract class ActionDescriptor
        {
            public abstract void Apply(AnchorSecurityApplicator applicator);
        }
        private class GrantAction: ActionDescriptor
        {
            public IPrincipalHandle Recipient { get; }
            public GrantAction(IPrincipalHandle recipient)
            {
                this.Recipient = recipient;
            }
            public override void Apply(AnchorSecurityApplicator applicator)
            {
                applicator.Grant(this.Recipient);
            }
        }
        /// <summary>
        /// ToArray takes the records at construction, so clearing Collection afterwards does not
        /// change what is discarded.
        /// </summary>
        private class DiscardAction: ActionDescriptor
        {
            public readonly AttachmentRecord[] Records;
            public DiscardAction(IEnumerable<AttachmentRecord> records) => this.Records = records.ToArray();
            public override void Apply(AnchorSecurityApplicator applicator)
            {
                applicator.Discard(this.Records);
            }
        }
        /// <summary>
        /// A Pending state that carries the CreateKeyEvent for ProcessCreateResult; because it is
        /// Pending, open requests arriving during creation are queued.
        /// </summary>
        protected class Creating: SecurityHandle00Abstract.Pending
        {
            public readonly CreateKeyEvent E;
            public Creating(CreateKeyEvent e)
            {
                E = e;
            }
        }
        /// <summary>
        /// Plain notifications with no completion, unlike the waitable events below, which callers
        /// can wait on.
        /// </summary>
        protected abstract class AnchorSecurityBaseEvent
        {
            public override string ToString() => GetType().Name;
        }
        protected abstract class AnchorSecurityWaitableEvent: WaitableEvent
        {
            public override string ToString() => GetType().Name;
        }
        /// <summary>
        /// A null recipient is rejected; the text form adds the recipient's qualified name.
        /// </summary>
        protected abstract class AnchorPermissionEvent: AnchorSecurityBaseEvent
        {
            public readonly IPrincipalHandle Recipient;
            public AnchorPermissionEvent(IPrincipalHandle recipient)
            {
                this.Recipient = recipient ?? throw new ArgumentNullException();
            }
            public override string ToString() => base.ToString() + "(" + Recipient.QualifiedName + ")";
        }
        protected class StorageOpenedEvent: AnchorSecurityBaseEvent
        {
            public readonly ICubeStorage Storage;
            public readonly Cube.Interface.IProvider Provider;
            public StorageOpenedEvent(ICubeStorage storage, Cube.Interface.IProvider provider)
            {
                Storage = storage;
                Provider = provider;
            }
        }
        /// <summary>
        /// A null KeyContext with a null Error means no usable owner key was found.
        /// </summary>
        protected class QueryResultEvent: AnchorSecurityBaseEvent
        {
            public readonly IEncryptionKeyContext KeyContext;
            public readonly Exception Error;
            public QueryResultEvent(IEncryptionKeyContext cnew, Exception error)
            {
                KeyContext = cnew;
                Error = error;
            }
        }
        /// <summary>
        /// Result is filled by ProcessQueryParticipants before completion.
        /// </summary>
        protected class QueryParticipantsEvent: AnchorSecurityWaitableEvent
        {
            public IParticipantCollection Result = null;
            public QueryParticipantsEvent() { }
        }
        protected class CreateResultEvent: AnchorSecurityBaseEvent
        {
            public readonly IEncryptionKeyContext KeyContext;
            public readonly Exception Error;
            public CreateResultEvent(IEncryptionKeyContext cnew, Exception error)
            {
                KeyContext = cnew;
                Error = error;
            }
        }
        protected class CreateKeyEvent: AnchorSecurityWaitableEvent
        {
            public CreateKeyEvent() { }
        }
        protected class UpdateCryptogramEvent: AnchorSecurityBaseEvent
        {
            public UpdateCryptogramEvent(IPrincipalHandle recipient, EncryptionCryptogram cryptogram)
            {
            }
        }
        protected class AttachmentDecodingFailedEvent: AnchorSecurityBaseEvent
        {
            public readonly Exception Error;
            public readonly AttachmentRecord Record;
            public AttachmentDecodingFailedEvent(Exception ex, AttachmentRecord record)
            {
                Error = ex;
                Record = record;
            }
        }
        protected class AttachmentSharingFailedEvent: AnchorSecurityBaseEvent
        {
            public readonly Exception Error;
            public AttachmentSharingFailedEvent(Exception error)
            {
                Error = error;
            }
        }
        /// <summary>
        /// Result is set by ProcessAccessControl from ApplyAccessControl.
        /// </summary>
        protected class AccessControlEvent: AnchorSecurityWaitableEvent
        {
            public readonly AccessControlSpecifier ACL;
            public readonly AccessControlAction Action;
            public AccessControlChangeResult Result;
            public AccessControlEvent(AccessControlSpecifier acl, AccessControlAction action)
            {
                ACL = acl;
                Action = action;
            }
        }
        protected class SynchronizeEvent: AnchorSecurityWaitableEvent
        {
            public SynchronizeEvent() { }
        }
        /// <summary>
        /// Posted by ConnectWork when opening storage fails; handled by moving to Failed.
        /// </summary>
        protected class ErrorEvent: AnchorSecurityBaseEvent
        {
            public readonly Exception Error;
            public ErrorEvent(Exception error)
            {
                Error = error;
            }
        }
        /// <summary>
        /// Posted by Closing; handled by moving to Final.
        /// </summary>
        protected class CloseEvent: AnchorSecurityBaseEvent
        {
            public CloseEvent() { }
        }
    }
}
