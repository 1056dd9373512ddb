/*
 * Finds, creates and republishes the protection key of one collection as an event-driven state
 * machine. Acquire and update requests are queued as events, and their handlers start repository
 * searches and publications; the asynchronous continuations report back only by queuing further
 * events. A search decrypts each published record anchored at the SHA-256 of the collection URI
 * with this actor's certificate, registers every key found and activates the newest. Creating or
 * updating publishes one CMS-encrypted copy of the key per participant and then searches again, so
 * Ready is only entered from a search result. Callers waiting in Searching, Creating or Updating
 * are completed together when Ready, NotFound or Failed is entered.
 */
using DORLERIA.Changes;
using DORLERIA.Content;
using DORLERIA.Diagnostics;
using DORLERIA.Extensions;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Replication;
using DORLERIA.Security.Data;
using DORLERIA.Streams;
using DORLERIA.Streams.IO.Contexts;
using DORLERIA.Validation;
using Common;
using Common.Stateful;
using Security.Context;
using Serialization.BER;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using DORLERIA.Security;

namespace DORLERIA.Security.Collections
{
    #region class CollectionSecurity

    internal class CollectionSecurity : StatefulObject, ICollectionSecurity
    {

        #region Private

        /// <summary>
        /// Built on first use from the resolver in the parameters, so constructing this object does
        /// not resolve participants.
        /// </summary>
        private readonly Lazy<ParticipantCollection> _pcol;
        private readonly WaitableEventQueue<AcquireEvent> _acquirewaiters;
        /// <summary>
        /// Every key found by searches, keyed by KeyIdentifier. It is locked because
        /// GetProtectionKeys reads it on the caller's thread while CpkRegister writes it from event
        /// handlers.
        /// </summary>
        private readonly Dictionary<string, CollectionProtectionKey> _cpkmap;
        private readonly WaitableEventQueue<UpdateEvent> _updatewaiters;
        /// <summary>
        /// Search result that backs the active key. ProcessSearchComplete enters Ready only when
        /// this is set, otherwise it chooses Creating, Failed or NotFound.
        /// </summary>
        private CollectionSecurityResult _activateresult;
        /// <summary>
        /// Active key: either the newest one registered by a search, or the one created locally
        /// before it is published.
        /// </summary>
        private CollectionProtectionKey _cpk;

        #endregion

        #region Internal
         
        /// <summary>
        /// SHA-256 of the collection URI. Searches and publications both use it as anchor, which is
        /// how a search finds the records a publication wrote.
        /// </summary>
        protected byte[] AnchorKey { get; }
        protected bool AllowCreate { get; private set; }
        public ICollectionProtectionKey CPK => _cpk;
        public string CollectionURI => Parameters.CollectionURI;
        public int ID { get; }
        protected X509Certificate2 Certificate => Security?.GetX509Certificate2(false);
        protected CollectionSecurityParameters Parameters { get; }
        public ParticipantCollection Participants => _pcol.Value;
        /// <summary>
        /// Null in every state except Ready.
        /// </summary>
        public DateTime? PublicationTime => (State as Ready)?.Status?.Publication?.PublicationTime;
        public IRepositoryLocator Repository => Parameters.Repository;
        public ISecurityContext Security => Parameters.Actor;
        protected SecurityDataSerializer Serializer => new SecurityDataSerializer();
        /// <summary>
        /// Set when Creating is entered and never cleared, so one object attempts key creation at
        /// most once. A search after a failed creation ends in NotFound or Failed instead of
        /// looping.
        /// </summary>
        protected bool WasCreateAttempted { get; private set; }
        public bool WasKeyCreated { get; private set; }

        #endregion

        #region Lifecycle

        /// <summary>
        /// The handlers registered below are the only paths between states. Each asynchronous step
        /// re-enters the machine through QueueEvent.
        /// </summary>
        public CollectionSecurity(CollectionSecurityParameters p)
        {

            // @Preconditions 
            Require(p.CollectionURI != null, "E4528-01: collection-uri required.");
            Require(p.Repository != null, "E4942-10: repository required.");

            Parameters = p ?? throw new ArgumentNullException(nameof(p));

            // Numbers the instance for ToString, so trace lines of different collections can be
            // told apart.
            ID = ObjectIDFactory.Allocate();

            AnchorKey = CollectionURI.ToSHA256();

            _cpkmap = new Dictionary<string, CollectionProtectionKey>();
            _pcol = new Lazy<ParticipantCollection>(() => new ParticipantCollection(Parameters.Resolver));
            _acquirewaiters = new WaitableEventQueue<AcquireEvent>();
            _updatewaiters = new WaitableEventQueue<UpdateEvent>();

            AddHandler<AcquireEvent>(ProcessAcquire);
            AddHandler<AllocateKeyEvent>(ProcessAllocateKey);
            AddHandler<SearchStartEvent>(ProcessSearchStart);
            AddHandler<SearchResultEvent>(ProcessSearchResult);
            AddHandler<SearchCompleteEvent>(ProcessSearchComplete);
            AddHandler<PublishStartEvent>(ProcessPublishStart);
            AddHandler<PublishCompleteEvent>(ProcessPublishComplete);
            AddHandler<UpdateEvent>(ProcessUpdate);
            AddHandler<ErrorEvent>(ProcessError);
        }

        public override string ToString() => GetType().Name + "(" + ID.ToString() + ")";

        #endregion

        #region Tracing

        protected override bool ShowEvents => base.ShowEvents || ClassTrace.IsTraceEnabled(typeof(DORLERIACollectionSecurityEventsTraceFlag));

        protected override bool ShowState => false;

        protected virtual bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIACollectionSecurityTraceFlag));
        #endregion

        #region Validation

        /// <summary>
        /// Internal consistency check that throws ApplicationException, unlike Require, which
        /// rejects arguments with ArgumentException.
        /// </summary>
        protected void Check(bool condition, string message = null)
        {
            if (!condition)
            {
                throw new ApplicationException(message ?? "M4394-07: collection security check.");
            }
        }

        protected void Require(bool condition, string message)
        {
            if (!condition)
            {
                throw new ArgumentException(message);
            }
        }

        #endregion

        #region Collection Security State Machine

        #region States ...

        class Searching : StateBase { }

        class Creating : StateBase { }

        /// <summary>
        /// Terminal success state. Its status is handed to every waiter and kept so a later update
        /// can supersede the search result it came from.
        /// </summary>
        class Ready : StateBase
        {
            public CollectionSecurityResult Status { get; }

            public Ready(CollectionSecurityResult result)
            {
                Status = result;
            }
        }

        /// <summary>
        /// Keeps the Ready state it left, whose search result tells PublishWork which earlier
        /// publications to detach.
        /// </summary>
        class Updating : StateBase
        {
            public Ready Previous { get; }

            public Updating(Ready previous)
            {
                Previous = previous;
            }
        }

        class NotFound : StateBase { }

        /// <summary>
        /// Holds the error that every waiting caller receives. Another ErrorEvent in this state is
        /// only reported as unhandled.
        /// </summary>
        class Failed : StateBase
        {
            public Exception Error { get; }
            public Failed(Exception error)
            {
                Error = error;
            }
        }

        /// <summary>
        /// Entering a state is what starts its work: Searching and Updating queue the first event
        /// of their step, and Ready, NotFound and Failed release the waiters. SetState therefore
        /// drives the whole sequence.
        /// </summary>
        override protected void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            switch (State)
            {
                case Searching _:
                    QueueEvent(new SearchStartEvent());
                    break;
                case Creating _:
                    // Atomicity-Check ...
                    Check(_cpk == null);
                    // Marked before the key is allocated, so even a failed allocation or
                    // publication prevents a second creation attempt.
                    WasCreateAttempted = true;
                    QueueEvent(new AllocateKeyEvent());
                    break;
                // Completes acquire and update waiters with the same status.
                case Ready v:
                    Trace(Verbose, "M4501-04: collection " + CollectionURI.Quote() + " CPK " + _cpk.KeyIdentifier + " found.");
                    CompleteWaiters(status: v.Status);
                    break;
                case Updating _:
                    Check(CPK != null, "E4396-07: collection protection key required.");
                    QueueEvent(new PublishStartEvent());
                    break;
                // Waiters receive FileNotFoundException when a search finished without error,
                // found no key and creation was not allowed or had already been tried.
                case NotFound _:
                    var xnf = new FileNotFoundException("E4395-12: collection protection key was not found.");
                    CompleteWaiters(error: xnf);
                    break;
                case Failed v:
                    CompleteWaiters(error: v.Error);
                    break;
            }
        }

        #endregion 

        #region Events ...

        /// <summary>
        /// Awaited by AcquireProtectionKey callers. AllowCreate only takes effect when this event
        /// is the one that starts a search.
        /// </summary>
        class AcquireEvent : WaitableEventTask<CollectionSecurityStatus>
        {
            public bool AllowCreate { get; }

            public AcquireEvent(bool allowcreate)
            {
                AllowCreate = allowcreate;
            }

            public override string ToString() => GetType().Name;
        }

        class UpdateEvent : WaitableEventTask<CollectionSecurityStatus>
        {
            public override string ToString() => GetType().Name;
        }

        class SearchStartEvent : EventBase { }

        class SearchResultEvent : EventBase
        {
            public CollectionSecurityResult Result { get; }

            public SearchResultEvent(CollectionSecurityResult result)
            {
                Result = result;
            }
        }

        /// <summary>
        /// Queued after all SearchResultEvents of the search it closes. Error is set only when
        /// processing the results failed, not when the search task itself failed.
        /// </summary>
        class SearchCompleteEvent : EventBase
        {
            public Exception Error { get; }
            public SearchStartEvent Trigger { get; }

            public SearchCompleteEvent(SearchStartEvent trigger, Exception error)
            {
                Error = error;
                Trigger = trigger;
            }
        }

        class AllocateKeyEvent : EventBase { }

        class PublishStartEvent : EventBase { }

        class PublishCompleteEvent : EventBase
        {
            public PublicationResult Result { get; }

            public PublishCompleteEvent(PublicationResult result)
            {
                Result = result;
            }
        }

        class ErrorEvent : EventBase
        {
            public Exception Error { get; }
            public ErrorEvent(Exception error)
            {
                Error = error;
            }
        }

        /// <summary>
        /// Status plus the change set the key was read from and the participant cryptograms found
        /// in it, which CpkRegister hands to the participant collection.
        /// </summary>
        class CollectionSecurityResult : CollectionSecurityStatus
        {
            public ChangeSet ChangeSet;
            public List<ParticipantCryptogramInfo> PCInfos;
        }

        #endregion

        #region Behavior ...

        /// <summary>
        /// An acquire in Initial, NotFound or Failed restarts a search; in NotFound or Failed this
        /// is a retry. An event accepted by the waiter queue is completed later by CompleteWaiters;
        /// otherwise it completes here, with the exception if one was thrown.
        /// </summary>
        void ProcessAcquire(AcquireEvent e)
        {
            var completenow = true;
            Exception error = null;
            try
            {
                // AllowCreate is only taken from the request that starts a search. Requests
                // arriving while a search runs cannot switch creation on or off.
                if (State is Initial || State is NotFound || State is Failed)
                {
                    AllowCreate = e.AllowCreate;
                    SetState(new Searching());
                }

                switch (State)
                {
                    case Searching _:
                    case Creating _:
                    case Updating _:
                        // Enqueue returning false means nobody will complete the event later, so
                        // it is completed immediately.
                        completenow = !_acquirewaiters.Enqueue(e);
                        break;

                    // A key is already active, so the cached status is returned without any
                    // repository access.
                    case Ready v:
                        e.Result = v.Status;
                        break;

                    default:
                        throw new InvalidOperationException("E4394-02: cannot acquire in state [" + State + "].");
                }
            }
            catch (Exception xe)
            {
                error = xe;
            }

            if (completenow)
            {
                e.Complete(error);
            }
        }

        /// <summary>
        /// The new key exists only locally until the publication that follows succeeds and a later
        /// search finds it.
        /// </summary>
        void ProcessAllocateKey(AllocateKeyEvent e)
        {
            switch (State)
            {
                case Creating _:
                    _cpk = CollectionProtectionKey.CreateNew();
                    Trace(Verbose, "M4441-13: collection protection-key " + _cpk.KeyIdentifier.To20String() + " created.");
                    WasKeyCreated = true;
                    QueueEvent(new PublishStartEvent());
                    break;
                default:
                    ReportUnhandledEvent(e);
                    break;
            }
        }

        /// <summary>
        /// Only allowed in Ready. With no pending participant change the event completes at once
        /// without a status, and the state stays Ready.
        /// </summary>
        void ProcessUpdate(UpdateEvent e)
        {
            var completenow = true;            // Check for immediate completion.
            Exception error = null;

            try
            {
                switch (State)
                {
                    case Ready v:
                        // Check for alternatives.
                        if (Participants.IsUpdatePending)
                        {
                            // The Ready state is kept inside Updating so the old publication can
                            // be superseded.
                            SetState(new Updating(v));
                            completenow = !_updatewaiters.Enqueue(e);
                        }
                        else
                        {
                            Trace(Verbose, "M4527-17: collection security is up-to-date.");
                        }
                        break;
                    default:
                        throw new InvalidOperationException("E4396-06: cannot update in state [" + State + "].");
                }
            }
            catch (Exception xe)
            {
                error = xe;
            }

            // Allow immediate completion outside of event thread.
            if (completenow)
            {
                e.Complete(error);
            }
        }

        /// <summary>
        /// The search runs outside the event thread. Its continuation feeds SearchCompleted, which
        /// reports back through events, and a failure to start it sends the machine to Failed.
        /// </summary>
        void ProcessSearchStart(SearchStartEvent e)
            {
            try
                {
                // Content type and anchor must equal those PublishWork uses, otherwise published
                // keys would not be found.
                new SearchTask(Repository, Security)
                    .WithContentType("x-application/colsec-4394-10-01")
                    .WithAnchor(AnchorKey)
                    .Start()
                    .ContinueWith(t => SearchCompleted(t, e));
                }
            catch (Exception xe)
                {
                QueueEvent(new ErrorEvent(xe));
                }
            }

        /// <summary>
        /// Results arriving after the search state was left are only reported and are not
        /// registered.
        /// </summary>
        void ProcessSearchResult(SearchResultEvent e)
        {
            switch (State)
            {
                case Searching _:
                    CpkRegister(e.Result);
                    break;
                default:
                    ReportUnhandledEvent(e);
                    break;
            }
        }

        /// <summary>
        /// The order of checks matters. An activated key wins over everything; creation is tried
        /// once when allowed, even if result processing failed; only then do an error and an empty
        /// result become Failed and NotFound.
        /// </summary>
        void ProcessSearchComplete(SearchCompleteEvent e)
        {
            switch (State)
            {
                case Searching _:
                    // Set by CpkRegister when at least one key was decrypted for this actor.
                    if (_activateresult != null)
                    {
                        SetState(new Ready(_activateresult));
                    }
                    else if ((AllowCreate) && (!WasCreateAttempted))
                    {
                        SetState(new Creating());
                    }
                    else if (e.Error != null)
                    {
                        SetState(new Failed(e.Error));
                    }
                    else
                    {
                        SetState(new NotFound());
                    }
                    break;
                default:
                    ReportUnhandledEvent(e);
                    break;
            }
        }

        /// <summary>
        /// Shared by Creating and Updating. The actor itself is added as a participant so that it
        /// receives a cryptogram and can decrypt the published key in the follow-up search.
        /// </summary>
        void ProcessPublishStart(PublishStartEvent e)
        {
            try
            {
                // Allocate Self.
                Participants.Add(Security);

                // Start Publication.
                var psr = (State as Updating)?.Previous?.Status.SearchResult;
                // In Creating the previous search result is null, because there is nothing older
                // to supersede.
                PublishWork(psr).ContinueWith(t => PublishCompleted(t));
            }
            catch (Exception xe)
            {
                QueueEvent(new ErrorEvent(xe));
            }
        }

        /// <summary>
        /// After publishing, the machine searches again instead of going straight to Ready, so the
        /// status it reports is the one read back from the repository.
        /// </summary>
        void ProcessPublishComplete(PublishCompleteEvent e)
        {
            switch (State)
            {
                case Updating _:
                case Creating _:
                    SetState(new Searching());
                    break;
                default:
                    ReportUnhandledEvent(e);
                    break;
            }
        }

        /// <summary>
        /// Any state can fail, including Ready.
        /// </summary>
        void ProcessError(ErrorEvent e)
        {
            switch (State)
            {
                case Failed _:
                    ReportUnhandledEvent(e);
                    break;
                default:
                    SetState(new Failed(e.Error.PruneToSignificant()));
                    break;
            }
        }

        #endregion

        #endregion

        #region Internal interface

        /// <summary>
        /// The returned task completes with a status when a key is found, with
        /// FileNotFoundException for NotFound, or with the failure error.
        /// </summary>
        public Task<CollectionSecurityStatus> AcquireProtectionKey(bool allowcreate)
        {
            return QueueEvent(new AcquireEvent(allowcreate)).Task;
        }

        /// <summary>
        /// Failures are ignored, so callers get whatever keys the searches registered, possibly
        /// none.
        /// </summary>
        public async Task<CollectionProtectionKeySet> GetProtectionKeys()
        {
            try
            {
                await AcquireProtectionKey(allowcreate: false);
            }
            catch (Exception)
            {
                // Keys registered so far are returned below.
            }

            var result = new CollectionProtectionKeySet();
            // The copy is taken under the same lock CpkRegister writes under.
            lock (_cpkmap)
            {
                result.CPKs = _cpkmap.Values.OfType<ICollectionProtectionKey>().ToList();
            }

            return result;
        }

        public Task<CollectionSecurityStatus> Update()
        {
            return QueueEvent(new UpdateEvent()).Task;
        }

        #endregion

        #region Content Utilities

        /// <summary>
        /// Decrypts with this actor's own certificate, so only the cryptogram addressed to this
        /// actor can be opened.
        /// </summary>
        private CollectionProtectionKey DecodeProtectedCryptogram(Change item)
        {
            var content = ReadFileContent(item);

            return CPK_4536.Decode(content, Certificate);
        }

        /// <summary>
        /// Creates the file change for one participant, named by the participant's user name and
        /// holding the CMS envelope for that participant's certificate. Participants without an
        /// X.509 certificate raise NotSupportedException, which stops the whole change set.
        /// </summary>
        Change GenerateParticipantCryptogram(ISecurityContext participant)
        {
            Change result;
            var cryptogram = new CryptogramContent()
            {
                Algorithm = CollectionProtectionKey.DefaultProtectionAlgorithm,
                KeyMaterial = _cpk.GetKeyMaterial()
            };

            MemoryStream ms;
            byte[] encoded;

            if (participant.GetX509Certificate2(false) is X509Certificate2 xcert)
            {
                encoded = CPK_4536.Encode(_cpk, xcert);

                Trace(Verbose, "M4394-09: collection security CMS:", BERNode.Parse(encoded).ToPrettyString());

                // Using AdHocStreamContent prevents ChangeSetFactory from correctly inferring
                // the CMS Content-Type. However, this cannot be detected from outside because
                // the attribute is still present on the Change recordf.
                ms = new MemoryStream(encoded);
                result = DORLERIA.ChangeSetFactory.File(
                    participant.UserName,
                    content: new AdHocStreamContent(ms, owner: false));
            }
            else
            {
                throw new NotSupportedException("E4394-08: security argument [" + participant + "] was not supported.");
            }


            return result;
        }

        #endregion

        #region CPK Search


        /// <summary>
        /// Continuation of the search task. A faulted search becomes an ErrorEvent, not a
        /// SearchCompleteEvent, so it leads to Failed even when creation is allowed.
        /// </summary>
        private void SearchCompleted(Task<PublicationSearchResult> task, SearchStartEvent trigger)
        {

            try   // for continuation.
            {
                // Exception is an AggregateException here; PruneToSignificant below reduces it
                // before it is logged and reported.
                if (task.Exception is Exception xe)
                {
                    throw xe.PreserveStackTrace();
                }

                SearchResultExtract(trigger, task.Result);      // EXTRACT.
            }
            catch (Exception xe)
            {
                xe = xe.PruneToSignificant();

                Warning(Verbose, "W4942-09: collection security search failed: " + xe.Message, xe);
                QueueEvent(new ErrorEvent(xe));
            }
        }

        /// <summary>
        /// Each manifest that yields a key queues its own SearchResultEvent, and a
        /// SearchCompleteEvent is always queued afterwards. An exception while processing becomes
        /// that event's Error, and results already queued still count.
        /// </summary>
        void SearchResultExtract(SearchStartEvent trigger, PublicationSearchResult argument)
        {
            var count = 0;
            Exception error = null;

            try
            {
                Trace(Verbose, "M4394-03: collection " + AnchorKey.To7String() + " CPK search returned " +
                    argument.Manifests.Count().ToString() + " attachment(s):",
                    argument.Publications.ToDebugString(),
                    argument.Manifests.ToDebugString());

                foreach (var mpub in argument.Manifests)
                {
                    // Each possibly manifest.
                    var ccs = new CollectionSecurityResult() { SearchResult = argument };
                    // Failures inside TryLoadProtectionKey only return null, so a manifest this
                    // actor cannot decrypt is skipped rather than ending the search.
                    var cpk = TryLoadProtectionKey(mpub, out var cset);

                    if (cpk != null)
                    {
                        Trace(Verbose, "M4395-10: collection protection-key " + cpk.KeyIdentifier.To20String() + " was found.",
                            cset.ToDebugString(), 
                            new { UserName = this.Security?.UserName, Location = Repository?.Location, CollectionURI, cpk.KeyIdentifier }.ToDebugString());

                        ccs.ChangeSet = cset;
                        ccs.IsAvailable = true;
                        ccs.Publication = mpub;
                        ccs.CPK = cpk;
                        ccs.PCInfos = ExtractPCInfos(cset).ToList();

                        QueueEvent(new SearchResultEvent(ccs));
                        count++;
                    }
                }

                if (count == 0)
                {
                    Warning(Verbose, "M4395-11: collection protection-key was NOT found in " +
                        argument.Manifests.Count().ToString() + " manifest(s):",
                        new { UserName = this.Security?.UserName, Location = Repository?.Location, CollectionURI }.ToDebugString());
                }
            }
            catch (Exception xe)
            {
                Warning(true, "E4396-05: collection protection search result processing error:", xe);
                error = xe;
            }

            QueueEvent(new SearchCompleteEvent(trigger, error));
        }

        /// <summary>
        /// Collects participant cryptograms from a two-level change set. Each directory with a
        /// valid common name may hold files whose names Base32-decode to exactly 20 bytes, which
        /// means 32 Base32 characters, as 160 bits / 5 bits per character = 32. Each such file
        /// yields UserName "directory/file" and its key identifier re-encoded in Base32. Other
        /// entries are ignored.
        /// </summary>
        private IEnumerable<ParticipantCryptogramInfo> ExtractPCInfos(ChangeSet cset)
        {
            var result = new List<ParticipantCryptogramInfo>();

            foreach (var ditem in cset.Elements)
            {
                if ((UserNameValidator.IsValidCommonName(ditem.Name)))
                {
                    foreach (var citem in ditem.Elements)
                    {
                        if ((citem.Kind == Template.FILE) && (Base32Encoding.TryGetBytes(citem.Name, out var kid) && (20 == kid.Length)))
                        {
                            var username = ditem.Name + "/" + citem.Name;
                            var keyid = kid.ToBase32();

                            var pci = new ParticipantCryptogramInfo()
                            {
                                UserName = username,
                                KeyIdentifier = keyid,
                                Container = ditem,
                                Cryptogram = citem
                            };

                            result.Add(pci);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when the publication cannot be loaded, holds no entry for this actor's user
        /// name, or cannot be decrypted. The errors are only logged, and cset may still be assigned
        /// while the result is null.
        /// </summary>
        private CollectionProtectionKey TryLoadProtectionKey(PublicationManifestHeader mpub, out ChangeSet cset)
        {
            CollectionProtectionKey result = null;
            RepositoryReadContext rctx = null;
            cset = null;
            try
            {
                rctx = new RepositoryReadContext().WithRepository(Repository);

                // Stage-1 - use the publication to load the participant's CSET.
                cset = PublicationLoader.LoadPublicationChangeSet(mpub, Repository);
                var user = Security.UserName;
                Trace(Verbose, "M4395-13: collection security search key " + user.Quote() + " from " + mpub.PublicationTime.ToString("O") + ":", cset.ToDebugString());

                // Stage-2 - load the CPK file behind it and decrypt with the security context key.
                if (cset.ExtractChange(Security.UserName) is Change citem)
                {
                    result = DecodeProtectedCryptogram(citem);
                }
                else
                {
                    // Invalid ... expired or left.
                }
            }
            catch (Exception xe)
            {
                Warning(true, "W4395-08: collection security publication retrieval error.", xe);
            }
            finally
            {
                rctx?.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Participants.GetCryptogramFiles calls GenerateParticipantCryptogram for the
        /// participants, which require _cpk to be set, so this runs only after a key was created or
        /// activated.
        /// </summary>
        private async Task<ChangeSet> GenerateChangeSet()
        {
            // Define the CSET.
            var result = DORLERIA.ChangeSetFactory.CreateChangeSet();
            var cryptograms = await Participants.GetCryptogramFiles(GenerateParticipantCryptogram);

            result = result.WithElements(cryptograms);

            Trace(Verbose, "M4394-06: @GenerateChangeSet:", result.ToDebugString());

            return result;
        }

        /// <summary>
        /// Publishes the new change set under the collection anchor with the participants' access
        /// control. Once that succeeds, it detaches the publications that the result supersedes in
        /// the previous search, if any.
        /// </summary>
        private async Task<PublicationResult> PublishWork(PublicationSearchResult psr)
        {
            var cset = await GenerateChangeSet();
            var result = await new PublishTask(cset, Repository, Security, "x-application/colsec-4394-10-01")
                .WithAccessControl(Participants.GetAccessControl())
                .WithAnchor(AnchorKey)
                .Start();

            // Supersede - detach previous CPK.
            var todetach = PublicationOperations.GetSuperseeded(psr, result);

            // Nothing is detached when the key was just created, which the trace reports as
            // "created".
            if (todetach.Any())
            {
                await new DetachTask(Security).WithPublications(todetach).Start();
            }

            Trace(Verbose, "M4525-27: collection security " + (todetach.Any() ? "updated " + todetach.Count().ToString() + " record(s)" : "created") + ".", cset.ToDebugString());
            return result;
        }

        /// <summary>
        /// Continuation of PublishWork. It only turns the outcome into an event, so state changes
        /// stay on the event thread.
        /// </summary>
        private void PublishCompleted(Task<PublicationResult> task)
        {
            if (task.Exception == null)
            {
                QueueEvent(new PublishCompleteEvent(task.Result));
            }
            else
            {
                QueueEvent(new ErrorEvent(task.Exception));
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Registers one key found by a search, once per KeyIdentifier. A new key becomes active if
        /// none is active or its PublicationTime is later. For example, keys found with times 10
        /// then 5 leave the first active, while the second only fills _activateresult if that was
        /// still empty. Duplicates are not re-registered, but their participant cryptograms are
        /// still applied.
        /// </summary>
        private void CpkRegister(CollectionSecurityResult result)
        {
            lock (_cpkmap)
            {
                var pcpk = result.CPK;
                var kid = pcpk.KeyIdentifier;

                if (!_cpkmap.TryGetValue(kid, out var cpkx))
                {
                    _cpkmap.Add(kid, pcpk);

                    // Make active for get requests ...
                    if (null == _cpk || _cpk.PublicationTime < pcpk.PublicationTime)
                    {
                        _cpk = pcpk;
                        _activateresult = result;
                        Trace(Verbose, "M4707-17: CPK (" + kid.To20String() + ") activated.");
                    }
                    else
                    {
                        // A registered but older key still gives Ready a result when the active
                        // key was created locally rather than found.
                        _activateresult = _activateresult ?? result;
                        Trace(Verbose, "M4707-16: CPK (" + kid.To20String() + ") registered.");
                    }
                }
            }

            // Regardless, update participant cryptograms ...
            Participants.ApplySearchResult(result.PCInfos);
        }

        /// <summary>
        /// Releases acquire and update waiters together, with either the error or the status.
        /// </summary>
        private void CompleteWaiters(Exception error = null, CollectionSecurityStatus status = null)
        {
            _acquirewaiters.Complete(error, e => e.Result = status);
            _updatewaiters.Complete(error, e => e.Result = status);
        }

        /// <summary>
        /// Reads the whole change file into memory, since CMS decoding needs the complete byte
        /// array.
        /// </summary>
        private byte[] ReadFileContent(Change item)
        {
            byte[] result;
            using (var stream = DORLERIAStreamFactory.OpenFile(item))
            {
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    result = ms.ToArray();
                }
            }

            return result;
        }

        #endregion
    }


    #endregion
}
