/*
 * Manages one symmetric protection key as an event-driven state machine. The key is either
 * generated locally, wrapped in a CMS envelope for the actor and its participants and pushed to
 * repositories, or pulled from a repository and unwrapped with the actor's certificates. Public
 * calls only queue events and return their tasks, while the handlers registered in the constructor
 * advance the state and OnEnterState starts the work each state needs. Callers wait in queues
 * while creation, pushing or searching runs, and are released when the state reaches Available or
 * Failed. Protect and unprotect requests succeed only once the key is Available.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using static Common.ByteArrayExtensions;
using static Common.ClassTrace;
using static Common.ExceptionExtensions;
using static Common.StringExtensions;
using static Common.Logging.LogExtensions;
using static Common.Diagnostics.TextWriterExtensions;
using DORLERIA.Diagnostics;
using static DORLERIA.Publications.PublicationOperations;
using static Security.Context.SecurityContextExtensions;
using static Security.Protection.Aes3424Protection;
using DORLERIA;
using DORLERIA.Repositories;
using DORLERIA.Security;
using DORLERIA.Publications;
using DORLERIA.Repositories.Data;
using Common;
using Common.Collections;
using Common.Logging;
using Common.Stateful;
using Serialization.BER;
using Security.P4536;
using Security.Protection;
using Security.Context;
using StatefulObject = Common.Stateful.StatefulObject;

namespace DORLERIA.Security.Publications
{
    /// <summary>
    /// A new key moves through Initial, Creating, Created, Pushing and Available; a pulled key
    /// moves through Initial, Searching, then Available or Failed. Pushing falls back to its
    /// previous state when no repository accepted the cryptogram.
    /// </summary>
    class PublicationProtection4999 : StatefulObject, IPublicationProtection
    {
        public ISecurityContext Actor { get; set; }
        byte[] Content => this._content.Value;
        /// <summary>
        /// SHA-256 of the CMS cryptogram: the value Push resolves to, and the content key written
        /// into the publication record.
        /// </summary>
        public byte[] CryptogramContentKey => this._contentkey.Value;
        public bool IsAvailable => base.State is Available;
        public string KeyIdentifier => GetKeyIdentifier();
        /// <summary>
        /// Repositories that acknowledged a push; ToArray hands callers a snapshot rather than the
        /// live set.
        /// </summary>
        public IEnumerable<string> Locations => this._available.Select((r) => r.Location).ToArray();

        readonly OrderedSet<ISecurityContext> _participants;
        readonly WaitableEventQueue<WaitableEvent> _creationwaiters;
        readonly WaitableEventQueue<WaitableEvent> _availablewaiters;
        /// <summary>
        /// Repositories whose upload has started or is about to start but whose PushCompletedEvent
        /// has not yet been handled; when it becomes empty while Pushing, the push round ends.
        /// </summary>
        readonly OrderedSet<IRepositoryLocator> _pushpending;
        /// <summary>
        /// Pull requests not yet tried; SearchContinue takes them one at a time, and the rest are
        /// completed together once one pull succeeds.
        /// </summary>
        readonly WaitableEventQueue<PullEvent> _pullpending;
        readonly OrderedSet<IRepositoryLocator> _available;
        /// <summary>
        /// Created only when the search is exhausted.
        /// </summary>
        List<Exception> _errors;

        readonly int _id;
        readonly Lazy<CmsRecipientCollection> _cmsrecipients;
        /// <summary>
        /// Each Lazy computes its value on first read and then keeps it, so the envelope's
        /// recipients are the participants present at that first read.
        /// </summary>
        readonly Lazy<byte[]> _content;
        readonly Lazy<byte[]> _contentkey;

        ISecurityContext[] Participants { get; set; }
        CmsRecipientCollection Recipients => this._cmsrecipients.Value;

        /// <summary>
        /// The KeyGeneratedEvent or PullCompletedEvent that supplied _keymat.
        /// </summary>
        object _keyorigin;
        byte[] _keymat;

        public PublicationProtection4999(ISecurityContext actor)
        {
            this.Actor = actor ?? throw new ArgumentNullException("actor");

            this._id = ObjectNumberFactory.GetNextID();
            this._creationwaiters = new WaitableEventQueue<WaitableEvent>();
            this._availablewaiters = new WaitableEventQueue<WaitableEvent>();
            this._pushpending = new OrderedSet<IRepositoryLocator>();
            this._pullpending = new WaitableEventQueue<PullEvent>();
            this._participants = new OrderedSet<ISecurityContext>();
            this._available = new OrderedSet<IRepositoryLocator>();
            this._content = new Lazy<Byte[]>(ValidateContent);
            this._contentkey = new Lazy<Byte[]>(ValidateContentKey);
            this._cmsrecipients = new Lazy<CmsRecipientCollection>(ValidateRecipients);

            // Handlers are registered by event type, and each queued event is routed to the
            // matching Process method.
            this.AddHandler((PushEvent e) => ProcessPush(e));
            this.AddHandler((PullEvent e) => ProcessPull(e));
            this.AddHandler((ProtectEvent e) => ProcessProtect(e));
            this.AddHandler((ParticipantsAddEvent e) => ProcessParticipantsAdd(e));
            this.AddHandler((KeyGeneratedEvent e) => ProcessKeyGenerated(e));
            this.AddHandler((PushCompletedEvent e) => ProcessPushCompleted(e));
            this.AddHandler((PullCompletedEvent e) => ProcessPullCompleted(e));
            this.AddHandler((SearchExhaustedEvent e) => ProcessSearchExhausted(e));

            this.Actor = actor;
        }

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIAPublicationProtectionVerboseTraceFlag));
        protected override bool ShowEvents => base.ShowEvents || ClassTrace.IsTraceEnabled(typeof(DORLERIAPublicationProtectionEventsTraceFlag));

        public override string ToString()
        {
            return "PublicationProtection(" + this._id + ")";
        }

        byte[] ValidateContent()
        {
            byte[] cryptogram;
            // Reading Content before a key exists, for example while Creating or Searching, fails
            // here.
            if (this._keymat == null) throw new InvalidOperationException("E4999-14: key-material unavailable.");
            var cms = new EnvelopedCms(new ContentInfo(this._keymat));
            // Wraps the key material once per recipient certificate, so each recipient can open
            // the envelope with its own private key.
            cms.Encrypt(this.Recipients);
            cryptogram = cms.Encode();
            this.Trace(Verbose, "M5000-08: CMS cryptogram generated " + cryptogram.Length + " bytes:", BERNode.Parse(cryptogram).ToPrettyString());
            return cryptogram;
        }

        byte[] ValidateContentKey()
        {
            return this.Content.ToSHA256();
        }

        CmsRecipientCollection ValidateRecipients()
        {
            var crc = new CmsRecipientCollection();
            // The actor is added ahead of the participants, so the creator can later pull and
            // decrypt its own key.
            crc.Add(new CmsRecipient(this.Actor.GetX509Certificate2(false)));
            foreach (var actor in this._participants) crc.Add(new CmsRecipient(actor.GetX509Certificate2(false)));
            return crc;
        }

        public Task AddParticipants(params ISecurityContext[] participants)
        {
            // Returns the event's task; the work is done when the queued event is handled, not
            // during this call.
            return this.QueueEvent(new ParticipantsAddEvent(participants)).Task;
        }

        public Task<byte[]> ProtectContent(byte[] plaintext)
        {
            // Resolves to the ciphertext, or faults with E5000-01 when the key is not yet
            // Available.
            return this.QueueEvent(new ProtectEvent(false, plaintext)).Task;
        }

        public Task<byte[]> UnProtectContent(byte[] ciphertext)
        {
            return this.QueueEvent(new ProtectEvent(true, ciphertext)).Task;
        }

        public Task<byte[]> Push(IRepositoryLocator repository)
        {
            // Resolves when the whole push round ends, to CryptogramContentKey if at least one
            // repository in the round accepted, even if this one failed.
            return this.QueueEvent(new PushEvent(repository)).Task;
        }

        public Task Pull(IRepositoryLocator repository, byte[] contentkey)
        {
            // The task completes without a result; it faults only if the search fails or the state
            // rejects pulls.
            return this.QueueEvent(new PullEvent(repository, contentkey)).Task;
        }

        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);
            // Entry actions: Creating starts key generation, Created replays parked pushes,
            // Pushing starts uploads, Searching tries the next pull, and Available or Failed
            // release the parked waiters.
            if (base.State is Creating)
                {
                GenerateKey();
                }
            else if (base.State is Created)
                {
                // Pushes parked during Creating are queued again, so ProcessPush handles them in
                // the Created state.
                this._creationwaiters.Requeue(e => this.QueueEvent(e));
                }
            else if (base.State is Pushing)
                {
                OnEnterPushing();
                }
            else if (base.State is Searching)
                {
                SearchContinue();
                }
            else if (base.State is Available)
                {
                // SetWaiterResult gives each parked PushEvent the content key; parked PullEvents
                // complete without a result.
                this._availablewaiters.Complete(null, SetWaiterResult);
                }
            else if (base.State is Failed failed)
                {
                this._availablewaiters.Complete(failed.Error);
                }
        }

        void SetWaiterResult(WaitableEvent e)
        {
            if (e is PushEvent pe) pe.Result = this.CryptogramContentKey;
        }

        void OnEnterPushing()
        {
            // Starts one upload per pending repository; each upload reports its outcome through
            // its own PushCompletedEvent, and that event is what the state machine follows.
            Task.WhenAll(this._pushpending.Select(PushToRepository));
        }

        void ProcessPush(PushEvent e)
        {
            // done becomes true when the event is parked in a queue for later completion;
            // otherwise it is completed at the end, carrying any caught error.
            var done = false;
            Exception error = null;

            try
                {
                // A first push starts key creation; the push then waits in _creationwaiters until
                // the key is generated.
                if (base.State is Initial) SetState(new Creating());

                if (base.State is Creating)
                    {
                    done = this._creationwaiters.Enqueue(e);
                    }
                else if (base.State is Created)
                    {
                    // Added before SetState, because entering Pushing starts uploads for
                    // everything in _pushpending.
                    this._pushpending.Add(e.Parameters);
                    SetState(new Pushing(base.State));
                    done = this._availablewaiters.Enqueue(e);
                    }
                else if (base.State is Pushing)
                    {
                    if (!this._available.Contains(e.Parameters))
                        {
                        // Add returns false for a repository already uploading, so a repeated push
                        // to it only waits; a new repository starts its upload at once.
                        if (this._pushpending.Add(e.Parameters)) PushToRepository(e.Parameters);
                        done = this._availablewaiters.Enqueue(e);
                        }
                    else
                        {
                        // The cryptogram is already stored there, so the push is answered at once
                        // without a new upload.
                        e.Result = this.CryptogramContentKey;
                        }
                    }
                else if (base.State is Available)
                    {
                    if (!this._available.Contains(e.Parameters))
                        {
                        this._pushpending.Add(e.Parameters);
                        // Pushing records Available as its previous state, so a round in which
                        // every upload fails comes back here.
                        SetState(new Pushing(base.State));
                        done = this._availablewaiters.Enqueue(e);
                        }
                    else
                        {
                        e.Result = this.CryptogramContentKey;
                        }
                    }
                else
                    {
                    // Reached while Searching or after Failed.
                    throw new InvalidOperationException("E4999-13: cannot push in state [" + base.State + "].");
                    }
                }
            catch (Exception x)
                {
                error = x;
                }

            if (!done)
                {
                e.Complete(error);
                }
        }

        void ProcessPull(PullEvent e)
        {
            var done = false;
            Exception error = null;

            try
                {
                if (base.State is Initial)
                    {
                    // Queued before entering Searching, because the entry action tries the first
                    // queued pull; in the other order SearchContinue would find the queue empty
                    // and report exhaustion.
                    done = this._pullpending.Enqueue(e);
                    SetState(new Searching());
                    }
                else if (base.State is Searching)
                    {
                    // Joins the running search and is tried only if earlier repositories fail.
                    done = this._pullpending.Enqueue(e);
                    }
                else if (base.State is Available)
                    {
                    }
                else
                    {
                    throw new InvalidOperationException("E4999-16: cannot pull in state [" + base.State + "].");
                    }
                }
            catch (Exception x)
                {
                error = x;
                }

            if (!done)
                {
                // Reached for a pull while the key is already Available, which completes without
                // error, or for a rejected pull, which carries its error.
                e.Complete(error);
                }
        }

        void ProcessProtect(ProtectEvent e)
        {
            var done = false;
            Exception error = null;

            try
                {
                if (base.State is Available)
                    {
                    // ProtectWork returns false, so the event is completed below with its Result
                    // already set.
                    done = ProtectWork(e);
                    }
                else
                    {
                    throw new InvalidOperationException("E5000-01: protect operation not possible in state [" + base.State + "].");
                    }
                }
            catch (Exception x)
                {
                error = x;
                }

            if (!done)
                {
                e.Complete(error);
                }
        }

        void ProcessParticipantsAdd(ParticipantsAddEvent e)
        {
            Exception error = null;

            try
                {
                if (base.State is Initial) SetState(new Creating());

                if (base.State is Creating)
                    {
                    // Accepted only before the key exists; the participants are read when the
                    // cryptogram is first built.
                    this._participants.AddRange(e.Parameters);
                    }
                else
                    {
                    throw new InvalidOperationException("E5000-07: cannot assign participants in state [" + base.State + "].");
                    }
                }
            catch (Exception x)
                {
                error = x;
                }

            // Always completed at once, with or without an error.
            e.Complete(error);
        }

        void ProcessKeyGenerated(KeyGeneratedEvent e)
        {
            if (base.State is Creating)
                {
                // Entering Created then replays the pushes parked during creation.
                this._keyorigin = e;
                this._keymat = e.KeyMaterial;
                SetState(new Created());
                }
            else
                {
                this.ReportUnhandledEvent(e);
                }
        }

        void ProcessPushCompleted(PushCompletedEvent e)
        {
            // Removed whatever the outcome; only repositories that succeeded join _available.
            this._pushpending.Remove(e.Repository);
            if (e.Error == null) this._available.Add(e.Repository);

            if (base.State is Pushing pushing)
                {
                // The round is decided only after the last outstanding upload reports. Example:
                // pushes to A and B, where A fails and B succeeds; once both completions arrive,
                // _available holds B, the state becomes Available, and both waiting tasks receive
                // the content key.
                if (this._pushpending.Count == 0)
                    {
                    if (this._available.Any())
                        {   // pushing is done, more than one repository available.
                        SetState(new Available());
                        }
                    else
                        {   // pushing is done, cryptogram information is not available
                        // Parked pushes fail with E4999-21, and the state returns to Created or
                        // Available, where a later push starts a new round.
                        this._availablewaiters.Complete(new ApplicationException("E4999-21: cryptogram information not found."));
                        SetState(pushing.Previous);
                        }
                    }
                }
        }

        void ProcessPullCompleted(PullCompletedEvent e)
        {
            if (base.State is Searching)
                {
                if (e.Error == null)
                    {
                    // The decrypted material becomes the protection key; the remaining queued
                    // pulls are completed here, and entering Available releases the pull that was
                    // tried.
                    this._keyorigin = e;
                    this._keymat = e.KeyMaterial;
                    this.Trace(Verbose, "M4999-20: protection-key " + this.KeyIdentifier + " available.");
                    this._pullpending.Complete(null);
                    SetState(new Available());
                    }
                else
                    {
                    // A failed repository moves the search on to the next queued pull; the failed
                    // pull stays in _availablewaiters and receives the final outcome.
                    SearchContinue();
                    }
                }
            else
                {
                this.ReportUnhandledEvent(e);
                }
        }

        void ProcessSearchExhausted(SearchExhaustedEvent e)
        {
            if (base.State is Searching)
                {
                if (this._errors == null) this._errors = new List<Exception>();
                this._errors.Add(new ApplicationException("E5139-10: DORLERIA cryptogram search failed."));
                // Entering Failed completes every parked pull with the combined error.
                SetState(new Failed(this._errors.CombineToOne()));
                }

            this.ReportUnhandledEvent(e);
            }

        void GenerateKey()
        {
            // 16 bytes from a cryptographic generator give a 128-bit key; it is delivered as a
            // queued event, so the move to Created happens inside the handler.
            byte[] keymat = new byte[16];
            RandomNumberGenerator.Create().GetBytes(keymat);
            this.QueueEvent(new KeyGeneratedEvent(keymat));
        }

        void SearchContinue()
        {
            if(0 < this._pullpending.Count)
                {
                // The pull being tried moves to the available waiters, so it completes with the
                // final outcome, success or failure.
                var pull = this._pullpending.Dequeue();
                this._availablewaiters.Enqueue(pull);
                PullFromRepository(pull);
                }
            else
                {
                // No pull is left to try, so the search ends through SearchExhaustedEvent.
                this.QueueEvent(new SearchExhaustedEvent());
                }
            }

        /// <summary>
        /// Runs outside the event handlers; every outcome, including exceptions, comes back as a
        /// PullCompletedEvent, so state changes stay in ProcessPullCompleted.
        /// </summary>
        async void PullFromRepository(PullEvent e)
        {
            Exception error = null;
            byte[] cryptogram = null;
            byte[] keymaterial = null;

            try
                {
                e.Repository.GetRepositoryService<IStreamRepositoryAsync>(out var streams, this.Actor);
                using (var ms = new MemoryStream())
                    {
                    using (var so = await streams.Get(e.ContentKey))
                        {
                        await so.CopyToAsync(ms);
                        cryptogram = ms.ToArray();
                        }
                    }

                var cms = new EnvelopedCms();
                cms.Decode(cryptogram);
                // Decrypt needs an actor certificate that matches a recipient in the envelope and
                // throws when none does, which counts as a failed pull.
                cms.Decrypt(this.Actor.GetX509CertificateCollection());
                keymaterial = cms.ContentInfo.Content;
                }
            catch (Exception x)
                {
                this.Warning(true, "W4999-19: DORLERIA failed to pull protection-key:", x);
                error = x;
                }

            this.QueueEvent(new PullCompletedEvent(e, error, cryptogram, keymaterial));
        }

        bool ProtectWork(ProtectEvent e)
        {
            var done = false;

            // Each request gets a new algorithm instance, keyed with the current key material.
            var alg = new Aes3424Protection();
            alg.SetKey(this._keymat);
            if (e.UnProtect)
                {
                e.Result = alg.UnProtect(e.Parameters);
                }
            else
                {
                e.Result = alg.Protect(e.Parameters);
                }

            return done;
        }

        string GetKeyIdentifier()
        {
            var mat = this._keymat;
            if (mat == null)
                {
                throw new InvalidOperationException("E5001-06: key-material unavailable.");
                }
            else
                {
                // Chains ToSHA256, ToSHA1 and ToBase32 over the key material, giving an identifier
                // that can be logged without revealing the key.
                return mat.ToSHA256().ToSHA1().ToBase32();
                }
        }

        /// <summary>
        /// Writes a publication record anchored on the actor's protection log, then uploads the
        /// cryptogram; any exception is caught and passed on in the PushCompletedEvent.
        /// </summary>
        async Task PushToRepository(IRepositoryLocator repository)
        {
            Exception error = null;
            try
                {
                repository.GetRepositoryService<IPublicationService>(out var publisher, this.Actor);
                repository.GetRepositoryService<IStreamRepositoryAsync>(out var streams, this.Actor);

                // Same digest as CryptogramContentKey.
                var contentkey = this.Content.ToSHA256();
                var loganchor = GetUserAnchorKey(this.Actor.UserName, "protection-log", null);
                var ws = new PublicationWriteParameters();
                ws.ContentType = "quasadex:security:P4999-15";
                ws.Anchors = new[] { loganchor }.ToList();
                ws.ContentKey = contentkey;
                ws.AttachmentIndex = ".";

                await publisher.Write(ws, this.Actor);

                using (var s = new MemoryStream(this.Content))
                    {
                    contentkey = await streams.Put(s);
                    }
                }
            catch (Exception x)
                {
                error = x;
                }

            // Queued on success and on failure, so _pushpending in ProcessPushCompleted always
            // drains.
            this.QueueEvent(new PushCompletedEvent(repository, error));
            }

        class Creating : StateBase
        {
            public Creating() : base()
            {
            }
        }

        class Created : StateBase
        {
            public Created() : base()
            {
            }
        }

        class Pushing : StateBase
        {
            /// <summary>
            /// The state to return to when a push round ends with no repository available.
            /// </summary>
            public StateBase Previous { get; }

            public Pushing(StateBase previous) : base()
            {
                this.Previous = previous;
            }
        }

        class Searching : StateBase
        {
            public Searching() : base()
            {
            }
        }

        class Available : StateBase
        {
            public Available() : base()
            {
            }
        }

        class Failed : StateBase
        {
            public Exception Error { get; }

            public Failed(Exception error) : base()
            {
                this.Error = error;
            }
        }

        class PushEvent : WaitableEventTaskBase<IRepositoryLocator, byte[]>
        {
            public PushEvent(IRepositoryLocator parameters) : base(parameters)
            {
            }
        }

        /// <summary>
        /// Carries its repository and content key in its own properties rather than in base
        /// parameters.
        /// </summary>
        class PullEvent : WaitableEventTaskBase<int>
        {
            public byte[] ContentKey { get; }
            public IRepositoryLocator Repository { get; }

            public PullEvent(IRepositoryLocator repository, byte[] contentkey)
            {
                this.Repository = repository;
                this.ContentKey = contentkey;
            }
        }

        /// <summary>
        /// One event type serves both directions, and UnProtect selects decryption.
        /// </summary>
        class ProtectEvent : WaitableEventTaskBase<byte[], byte[]>
        {
            public bool UnProtect { get; }

            public ProtectEvent(bool unprotect, byte[] parameters) : base(parameters)
            {
                this.UnProtect = unprotect;
            }

            public override string ToString()
            {
                return this.GetType().Name + "(" + this.UnProtect + ")";
            }
        }

        class ParticipantsAddEvent : WaitableEventTaskBase<ISecurityContext[], int>
        {
            public ParticipantsAddEvent(ISecurityContext[] parameters) : base(parameters)
            {
            }
        }

        class KeyGeneratedEvent : EventBase
        {
            public byte[] KeyMaterial;

            public KeyGeneratedEvent(byte[] keymat)
            {
                this.KeyMaterial = keymat;
            }
        }

        class PushCompletedEvent : EventBase
        {
            public Exception Error { get; }
            public IRepositoryLocator Repository { get; }

            public PushCompletedEvent(IRepositoryLocator repository, Exception error)
            {
                this.Error = error;
                this.Repository = repository;
            }
        }

        class SearchExhaustedEvent : EventBase
        {
            public SearchExhaustedEvent() : base()
            {
            }
        }

        class PullCompletedEvent : EventBase
        {
            public byte[] Cryptogram { get; }
            public byte[] KeyMaterial { get; }
            public Exception Error { get; }
            public PullEvent Trigger { get; }

            public PullCompletedEvent(PullEvent e, Exception error, byte[] content, byte[] keymaterial)
            {
                this.Trigger = e;
                this.Cryptogram = content;
                this.KeyMaterial = keymaterial;
                this.Error = error;
            }
        }
    }
}
