/*
 * Keeps a local table of messages gathered from publication channels and serves reads, lookups,
 * fetches and clears through the queued event model inherited from DataSetMapper. Public calls
 * wrap their arguments in events, queue them and return the event's task, and the handlers
 * registered in the constructor do the work on the event loop. Channel entries live in a
 * dictionary keyed by user name and queue identifier, and each newly created entry queues a
 * ChannelRegisterEvent that records its binding and starts a read. Channel search results come
 * back through ApplySearchResult and are reduced to unseen content keys. They are then converted
 * to MessageResult objects concurrently and inserted into the data set by a CaptureEvent, which
 * also queues notifications and a DataSetModifiedEvent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.IO;
using System.Threading.Tasks;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Manifest;
using DORLERIA.Security;
using DORLERIA.Collections;
using DORLERIA.Collections.Data;
using DORLERIA.Serialization;
using DORLERIA.Interfaces;
using DORLERIA.Diagnostics;
using DORLERIA.Dashboard;
using DORLERIA.Notifications;
using Common;
using Common.Stateful;

namespace DORLERIA.Messages
{
    /// <summary>
    /// Serves callers through IMessageSpooler and serves its channel entries through
    /// IMessageSpoolerToEntry, which lets an entry hand search results back and queue events on
    /// this spooler's loop.
    /// </summary>
    class MessageSpooler :
        DataSetMapper<MessageDataSet>,
        IMessageSpooler,
        IMessageSpoolerToEntry
    {
        /// <summary>
        /// Channel entries keyed by GetChannelKey. For example, user "u1" with queue "q1" gives
        /// "u1|q1", and a null queue identifier gives just "u1". GetQueueEntry and
        /// GetChannelsToFetch lock on this dictionary while they use it.
        /// </summary>
        private readonly Dictionary<string,MessageChannelEntry> _channels;
        /// <summary>
        /// Lazy, so the resolver is built on first use, after the constructor has assigned
        /// Collections.
        /// </summary>
        private readonly Lazy<ICertificateResolver> _resolver;
        /// <summary>
        /// Lazy for the same reason: ValidateAccessor reads Collections, FileName and Domain.
        /// </summary>
        private readonly Lazy<IFileAccessor> _accessor;

        #region Properties

        public sealed override IFileAccessor Accessor => _accessor.Value;

        protected ICollectionManager Collections { get; }

        protected LockDomain Domain => LockDomain.Local;

        public string FileName => @"/@/messages/mds.xml";

        public Tables.MessageTable Messages => DS.Messages;

        protected ICertificateResolver Resolver => _resolver.Value;

        ICertificateResolver IMessageSpoolerToEntry.Resolver => Resolver;

        protected global::Security.Context.ISecurityContext Security => this.Collections.DefaultSecurity;

        #endregion
        #region Constructors

        public MessageSpooler(ICollectionManager collections)
        {
            // A null manager throws here, because nearly every other member goes through
            // Collections.
            this.Collections = collections ?? throw new ArgumentNullException(nameof(collections));
            _channels = new Dictionary<string, MessageChannelEntry>();

            _resolver =
                new Lazy<ICertificateResolver>(
                    this.ValidateCertificateResolver);

            _accessor =
                new Lazy<IFileAccessor>(
                    this.ValidateAccessor);

            // Behavior:
            this.AddHandler<ReadEvent>(
                e => this.ProcessUserRequest(e, this.ReadWork));

            // Read, GetMessage and Fetch pass through ProcessUserRequest with a work method that
            // returns true when the request is finished. The state kept on the event (WasFetched,
            // ChannelsToFetch) lets a later call for the same event resume where the previous one
            // stopped.
            this.AddHandler<GetMessageEvent>(
                e => this.ProcessUserRequest(e, this.GetMessageWork));

            this.AddHandler<FetchEvent>(
                e => this.ProcessUserRequest(e, this.FetchWork));
            
            // Internal events are handled directly, without the user-request wrapper.
            this.AddHandler<SearchResultEvent>(
                ProcessSearchResult);

            this.AddHandler<ChannelRegisterEvent>(
                ProcessChannelRegister);

            this.AddHandler<CaptureEvent>(
                ProcessCapture);

            this.AddHandler<NotifyEvent>(
                ProcessNotify);

            this.AddHandler<ClearEvent>(
                ProcessClear);
        }

        #endregion

        #region Protected Members

        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(MessageSpoolerVerboseTraceFlag));

        protected override bool ShowEvents =>
            base.ShowEvents || ClassTrace.IsTraceEnabled(typeof(MessageSpoolerEventsTraceFlag));

        protected override bool ShowState =>
            base.ShowState || ClassTrace.IsTraceEnabled(typeof(MessageSpoolerStateTraceFlag));

        /// <summary>
        /// Throws ApplicationException carrying the given message when the condition is false; it
        /// does nothing otherwise.
        /// </summary>
        protected void Check(
            bool condition,
            string message)
        {
            if (!condition)
            {
                throw new ApplicationException(message);
            }
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Factory for the lazy accessor: one synchronized accessor over FileName in the local lock
        /// domain.
        /// </summary>
        private IFileAccessor ValidateAccessor()
        {
            return
                new SynchronizedFileAccessor(
                    this.Collections,
                    this.FileName,
                    this.Domain);
        }

        private ICertificateResolver ValidateCertificateResolver()
            => new DORLERIACertificateResolver(this.Collections);

        #endregion
        #region DataSetMapper<MessageDataSet> Required Implementation
        protected override MessageDataSet CreateDataSet() => new MessageDataSet();

        /// <summary>
        /// Mutates and returns the same parameters. A missing repository list becomes a one-element
        /// list holding the default repository, and a missing security context throws E4530-11.
        /// </summary>
        private ChannelParameters ValidateChannelParameters(ChannelParameters result)
        {
            if (result.Repositories == null)
            {
                result.Repositories =
                    new List<IRepositoryLocator>()
                    {
                        this.Collections.DefaultRepository
                    };
            }
            Check(result.Repositories != null, "E4530-10: repository required.");

            Check(result.Security != null, "E4530-11: security required.");
            return result;
        }

        #endregion
        #region IMessageSpooler Implementation

        /// <summary>
        /// WasFetched makes FetchWork hand the read to a channel only on the first call for this
        /// event.
        /// </summary>
        private class FetchEvent : WaitableEventTaskBase<ChannelParameters, ChannelStatus>
        {
            public bool WasFetched;

            public FetchEvent(ChannelParameters parameters) : base(parameters) { }
        }

        /// <summary>
        /// The flag is set synchronously on the caller's thread, before the DisposeEvent reaches
        /// the event loop.
        /// </summary>
        Task IMessageSpooler.DisposeAsync()
        {
            this.WasDisposed = true;
            return this.QueueEvent(new DisposeEvent()).Task;
        }

        public Task<ChannelStatus> Fetch(ChannelParameters p = null)
        {
            return this.QueueEvent(new FetchEvent(p)).Task;
        }

        private class ReadEvent : WaitableEventTaskBase<MessageReadingParameters,MessageResultCollection>
        {
            public Queue<MessageChannelEntry> ChannelsToFetch { get; set; }

            public ReadEvent(MessageReadingParameters parameters) : base(parameters) { }
        }

        public Task<MessageResultCollection> Read(MessageReadingParameters p = null)
        {
            // Null parameters become defaults. ReadWork then pages with a size of 10, because it
            // treats a Fetch of zero or less as 10.
            p = p ?? new MessageReadingParameters();
            return this.QueueEvent(new ReadEvent(p)).Task;
        }

        private class GetMessageEvent : WaitableEventTaskBase<string, MessageResult>
        {
            public GetMessageEvent(string parameters) : base(parameters) { }
        }

        /// <summary>
        /// The pid is looked up through the publications table. If no content key is found, the
        /// event completes with its Result left unset.
        /// </summary>
        public Task<MessageResult> GetMessage(string pid)
        {
            return this.QueueEvent(new GetMessageEvent(pid)).Task;
        }

        private class ClearEvent : WaitableEventTaskBase<int>
        {
            public ClearEvent()
            {
            }
        }

        /// <summary>
        /// Completed by ProcessClear, with the caught exception if clearing failed.
        /// </summary>
        public Task Clear() => this.QueueEvent(new ClearEvent()).Task;

        public Task Save()
        {
            return this.QueueEvent(new SaveEvent()).Task;
        }

        /// <summary>
        /// Writes the data set as XML immediately on the caller's thread, not through the event
        /// queue.
        /// </summary>
        public void SaveTo(Stream destination)
        {
            this.DS.WriteXml(destination);
        }

        #endregion
        #region DataSetMapper<MessageDataSet> Overrides

        /// <summary>
        /// Recreates a channel entry for each persisted channel row and then one for the default
        /// security and repository. Because GetQueueEntry reuses entries by key, a persisted row
        /// with the same key as the default does not produce a second entry. Each entry that is
        /// newly created queues a ChannelRegisterEvent.
        /// </summary>
        protected override void OnDataSetLoaded()
        {
            base.OnDataSetLoaded();

            if (0 < DS.Channels.Rows.Count)
            {
                this.Trace(Verbose, "M4947-05: message spooler is installing " + DS.Channels.Rows.Count + " channel(s) ...");
                // The query is deferred; ToArray below runs it fully before any entries are
                // created.
                var parameters =
                    from row in DS.Channels.Rows.Cast<DataRow>()
                    let binding = DS.Channels.GetBinding(row)
                    select ChannelManager.GetChannelParameters(binding, this.Collections.Certificates);

                foreach (var param in parameters.ToArray())
                {
                    var entry = this.GetQueueEntry(param);
                }
            }
            else
            {
                this.Trace(Verbose, "M4947-05: message spooler found no channels to install.");
            }

            var param0 =
                ChannelManager.GetChannelParameters(
                    this.Security,
                    this.Collections.DefaultRepository);

            var entry0 = this.GetQueueEntry(param0);
        }

        #endregion

        #region DataSetMapper<MessageDataSet> implementation

        /// <summary>
        /// Moves the object from Initial to Loading; in any other state it has no effect.
        /// </summary>
        private void Initialize()
        {
            if (this.State is StatefulObject.Initial)
            {
                this.SetState(new Loading());
            }
        }

        protected override void OnEnterState(StatefulObject.StateBase snew)
        {
            base.OnEnterState(snew);
            // Disposal of the channel entries is tied to entering the Disposing state.
            if (snew is Disposing)
            {
                this.OnEnterDisposing();
            }
        }

        /// <summary>
        /// Disposes every channel entry concurrently over a list copied before the first await,
        /// then queues DisposeCompletedEvent. Because the method is async void, OnEnterState
        /// returns as soon as it reaches the await.
        /// </summary>
        protected virtual async void OnEnterDisposing()
        {
            var entries = this._channels.Values.ToList();
            var tasks = entries.Select(e => e.DisposeAsync());
            await Task.WhenAll(tasks);
            this.QueueEvent(new DisposeCompletedEvent());
        }

        private class DisposeCompletedEvent : EventBase
        {
            public DisposeCompletedEvent()
            {
            }
        }

        #endregion
        #region Event Processing

        /// <summary>
        /// Carries one channel's search result to the event loop. Its task completes once the new
        /// messages are populated, or at once when nothing new was found.
        /// </summary>
        private class SearchResultEvent : WaitableEventTaskBase<MessageResult[]>
        {
            public MessageChannelEntry Entry { get; }
            public PublicationSearchResult SearchResult { get; }

            public SearchResultEvent(MessageChannelEntry entry, PublicationSearchResult result)
            {
                this.Entry = entry;
                this.SearchResult = result;
            }
        }
 
        /// <summary>
        /// Keeps only the manifests whose content key is not already in Messages, so repeated
        /// searches do not convert the same message twice. For example, if 5 manifests come back
        /// and 3 are stored, only 2 are converted. With no new manifests the event completes here,
        /// and the channel binding is recorded either way.
        /// </summary>
        private void ProcessSearchResult(SearchResultEvent e)
        {
            bool complete = false;
            Exception error = null;
            try
            {
                var newer =
                    from h in e.SearchResult.Manifests
                    where !IsMessagePresent(h)
                    select h;

                // ToList evaluates IsMessagePresent now, on the event loop, before any
                // asynchronous work begins.
                var newest = newer.ToList();
                if (0 < newest.Count)
                {
                    PopulateMessages(newest, e.Entry)
                        .ContinueWith(t => e.Complete(t.Exception));
                    complete = true;
                }

                // AddChannel returns true when the binding was newly added; only then is the data
                // set marked modified.
                if (DS.Channels.AddChannel(e.Entry.GetBinding()))
                {
                    this.QueueEvent(new DataSetModifiedEvent());
                }
            }
            catch (Exception x)
            {
                error = x;
            }
            
            // Once population has started, completion belongs to the continuation, so the event is
            // not completed twice, even if AddChannel throws afterwards.
            if (!complete)
            {
                e.Complete(error);
            }
        }

        private class ChannelRegisterEvent : WaitableEventTaskBase<int>
        {
            public MessageChannelEntry Entry { get; } 

            public bool WasReadInitiated { get; set; }

            public ChannelRegisterEvent(MessageChannelEntry entry)
            {
                this.Entry = entry;
            }
        }

        /// <summary>
        /// Runs only once the data set exists. It records the entry's binding and then asks the
        /// entry to read, with this event as the waiter. WasReadInitiated stops a second read when
        /// the same event is handled again.
        /// </summary>
        private void ProcessChannelRegister(ChannelRegisterEvent e)
        {
            if (this.State is IStateWithDataSet)
            {
                if (DS.Channels.AddChannel(e.Entry.GetBinding()))
                {
                    this.QueueEvent(new DataSetModifiedEvent());
                }

                if (!e.WasReadInitiated)
                {
                    e.WasReadInitiated = true;
                    e.Entry.EnqueueRead(e);
                }
            }
            else
            {
                // A registration that arrives before the data set is loaded is reported rather
                // than handled.
                this.ReportUnhandledEvent(e);
            }
        }

        private class CaptureEvent : EventBase
        {
            public MessageResult[] Messages;

            public CaptureEvent(MessageResult[] messages)
            {
                this.Messages = messages;
            }
        }

        /// <summary>
        /// Inserts each message into the publications table and into Messages. Only messages that
        /// Messages reports as newly inserted are notified. For example, a batch of 4 with 1
        /// already stored queues a NotifyEvent for 3. An empty batch changes nothing and queues
        /// nothing.
        /// </summary>
        private void ProcessCapture(CaptureEvent e)
        {
            if (0 < e.Messages.Length)
            {
                this.Trace(true, $"M4606-38: capture {e.Messages.Length} message(s) in state [{this.State}] ...");

                var inserted = new List<MessageResult>();
                foreach (var m in e.Messages)
                {
                    this.DS.Publications.InsertMessage(m);
                    if (this.Messages.InsertMessage(m))
                    {
                        // Newly inserted messages are collected and notified once, after the loop.
                        inserted.Add(m);
                    }
                }
                if (0 < inserted.Count)
                {
                    var e2 = new NotifyEvent(inserted.ToArray());
                    this.QueueEvent(e2);
                }
                this.Trace(true, $"M4531-04: now {Messages.Rows.Count} message(s) in spooler.", ObjectDebugFormatter.ToDebugString(e.Messages));
                // Any non-empty batch marks the data set modified, even when every message was
                // already present.
                this.QueueEvent(new DataSetModifiedEvent());
            }
        }

        private class NotifyEvent : EventBase
        {
            public MessageResult[] Messages;

            public NotifyEvent(MessageResult[] messages)
            {
                this.Messages = messages;
            }
        }

        /// <summary>
        /// Raises the dispatcher notifications for every message. Dashboard reports are sent only
        /// when a dashboard service is registered with the collection manager.
        /// </summary>
        private void ProcessNotify(NotifyEvent e)
        {
            this.NotifyDispatcher(e.Messages);

            if (this.Collections.TryGetService<IDashboardManager>(out var dashboard))
            {
                this.NotifyDashboard(dashboard, e.Messages);
            }
        }

        /// <summary>
        /// Fire-and-forget: failures from ReportItemUsage are not observed by the event loop.
        /// </summary>
        private void NotifyDashboard(IDashboardManager dashboard, MessageResult[] messages)
        {
            _ = Task.WhenAll(from message in messages
                               let report = ConvertToDashboardReport(message)
                               select dashboard.ReportItemUsage(report));
        }

        /// <summary>
        /// Builds a receive report whose URI is "/~/" followed by the base32 form of the message's
        /// content key.
        /// </summary>
        private ItemUsageReport ConvertToDashboardReport(MessageResult source)
        {
            var patch = new ItemUsageReport();
            
            patch.URI = "/~/" + source.ContentKey.ToBase32();
            patch.Event = ItemUsageEvent.Receive;

            return patch;
        }

        /// <summary>
        /// Raises one notification per message, named by its content key. The await finishes inside
        /// this async void method, so the event loop does not wait for it.
        /// </summary>
        private async void NotifyDispatcher(MessageResult[] messages)
        {
            await Task.WhenAll(from message in messages
                               select NotificationDispatcher.Raise("chat:notification:message-received", message.ContentKey, null));
        }

        /// <summary>
        /// Empties the channel map and the Messages table. The publications table and the persisted
        /// channel rows are left as they are, and no DataSetModifiedEvent is queued.
        /// </summary>
        private void ProcessClear(ClearEvent e)
        {
            Exception error = null;
            try
            {
                this._channels.Clear();
                this.Messages.Clear();
                this.Trace(true, "M4534-18: message spooler cleared.");
            }
            catch(Exception x)
            {
                error = x;
            }
            e.Complete(error);
        }

        #endregion

        #region Processing Pipeline: Capture, Populate
        /// <summary>
        /// Looks the content key up through the Messages table's primary key;
        /// DataRowCollection.Find throws if the table has none.
        /// </summary>
        private bool IsMessagePresent(PublicationManifestHeader h)
        {
            return Messages.Rows.Find(h.ContentKey) != null;
        }

        /// <summary>
        /// Converts the headers off the event loop and then queues a CaptureEvent, so the inserts
        /// happen on the loop. On failure it logs a warning and rethrows, so the continuation in
        /// ProcessSearchResult passes the exception to the waiting event.
        /// </summary>
        private async Task<MessageResult[]> PopulateMessages(
            IEnumerable<PublicationManifestHeader> headers,
            MessageChannelEntry entry)
        {
            try
            {
                var messages = (await ConvertHeaders(entry, headers)).ToArray();
                this.QueueEvent(new CaptureEvent(messages));
                return messages;
            }
            catch(Exception x)
            {
                this.Warning(true, $"W4545-03: message processing error: {x.Message}", x);
                throw x.PreserveStackTrace();
            }
        }

        /// <summary>
        /// Converts all headers concurrently; Task.WhenAll returns the results in the same order as
        /// the headers.
        /// </summary>
        private async Task<MessageResult[]> ConvertHeaders(MessageChannelEntry entry, IEnumerable<PublicationManifestHeader> headers)
        {
            var tasks = headers.Select(h => this.ConvertHeader(entry, h));
            return await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Builds a message from the header and takes its signer from the first signature only. The
        /// message counts as Sent when the signer matches the current user, and as Received
        /// otherwise. With no signature, SignerUserName stays null, so it matches only when the
        /// security context or its user name is also null.
        /// </summary>
        private async Task<MessageResult> ConvertHeader(MessageChannelEntry entry, PublicationManifestHeader header)
        {
            var result = new MessageResult();

            result.Origin = MessageOrigin.Publication;
            result.ContentKey = header.ContentKey;

            result.PublicationKey = header.PublicationKey;
            result.PublicationTime = header.PublicationTime;
            result.LastModified = DateTime.UtcNow;
            result.Record = header.Record;

            var sig =
                (from s in header.Signatures
                 select s).FirstOrDefault();

            if (sig != null)
            {
                this.Trace(true, "R4531-01: signer " + sig.UserName.Quote() + " status " + sig.Disposition + ".");
                result.SignerUserName = sig.UserName;
                result.SignatureDisposition = sig.Disposition;
            }
            else
            {
                Log.Restraint("R4531-02: TODO: message signature not present.");
                result.SignatureDisposition = SignatureDisposition.NotPresent;
            }

            if (result.SignerUserName == this.Security?.UserName)
            {
                result.Disposition = MessageDisposition.Sent;
            }
            else
            {
                result.Disposition = MessageDisposition.Received;
            }

            // Fills display, conversation and recipient fields from the cached manifest. When no
            // manifest is available these stay unset and a warning is logged.
            var mentry = await this.Collections.ManifestCache.GetSearchEntry(result.ContentKey);
            var manifest = mentry?.Manifest;
            if (manifest != null)
            {
                result.DisplayName = manifest.DisplayName;
                result.Description = manifest.Description;
                result.CollectionURI = manifest.CollectionURI;
                result.MessageIntent = manifest.GetPropertyText("MessageIntent");
                result.CollectionTemplate = manifest.GetPropertyText("CollectionTemplate");
                result.PublicationIdentifier = manifest.PublicationIdentifier;

                result.ConversationRoot = DORLERIAMessageConverter.GetReference(manifest, "ConversationRoot");
                result.InResponseTo = DORLERIAMessageConverter.GetReference(manifest, "InResponseTo");
                result.ForwardedFrom = DORLERIAMessageConverter.GetReference(manifest, "ForwardedFrom");

                result.Recipient = this.GetRecipients(manifest, result.Disposition);
            }
            else
            {
                this.Warning(true, $"W4531-16: message {result.ContentKey.ToBase32()} manifest unavailable.");
            }

            return result;
        }

        /// <summary>
        /// Every disposition takes the default branch: the user names of participants in the
        /// Recipient role, joined with ";". For example, two recipients "a" and "b" give "a;b", and
        /// a null participant list gives null.
        /// </summary>
        private string GetRecipients(IPublicationManifest manifest, MessageDisposition disposition)
        {
            List<string> list = null;
            switch (disposition)
            {
                default:
                    list = manifest.Participants?.Where(p => p.Role == SharingRole.Recipient).Select(p => p.UserName).ToList();
                    break;
            }
            return list?.ToSeparatorList(";");
        }

        #endregion
        #region Channel Management
        /// <summary>
        /// Gets or creates the entry for these parameters and prefers the binding stored for its
        /// anchor key. It then offers the read to that entry. It returns false while the entry
        /// holds the read, and true when the entry did not take it.
        /// </summary>
        private bool FetchWork(FetchEvent e)
        {
            bool complete = false;

            if (e.WasFetched == false)
            {
                e.WasFetched = true;
                var entry = this.GetQueueEntry(e.Parameters);

                var binding = this.DS.Channels.GetBinding(entry.AnchorKey);
                if (binding != null)
                {
                    entry = entry.WithBinding(binding);
                }

                complete = entry.EnqueueRead(e);
            }

            return (complete == false);
        }

        /// <summary>
        /// On the first call, copies all channels into a queue on the event. Each dequeued channel
        /// is offered the read, and the first one that takes it makes the method return false and
        /// wait. A later call resumes with the channels still in the queue. Only when none is left
        /// does the method query the table and complete.
        /// </summary>
        private bool ReadWork(ReadEvent e)
        {
            bool complete = false;
            bool pending = false;
            if (e.ChannelsToFetch == null)
            {
                e.ChannelsToFetch =
                    new Queue<MessageChannelEntry>(
                        this.GetChannelsToFetch(e));
            }

            while (0 < e.ChannelsToFetch.Count)
            {
                var entry = e.ChannelsToFetch.Dequeue();
                if (entry.EnqueueRead(e))
                {
                    pending = true;
                    break;
                }
            }

            if (pending == false)
            {
                var offset = e.Parameters.Offset;
                // For example, a Fetch of 25 gives pages of 25, while 0 or a negative value gives
                // 10.
                var size = 0 < e.Parameters.Fetch ? e.Parameters.Fetch : 10;
                string sorting;

                // Only a null sorting key is accepted, and it sorts newest publication first; any
                // other key throws E4543-09.
                switch (e.Parameters.SortingKey)
                {
                    default:
                        throw new ArgumentException("E4543-09: message reading sorting-key " + e.Parameters.SortingKey + " was not supported.");

                    case null:
                        sorting = "PublicationTime DESC";
                        break;
                }

                List<string> filters = null;
                if (e.Parameters.Filters != null)
                {
                    foreach (var filter in e.Parameters.Filters)
                    {
                        switch(filter.Property)
                        {
                            case "SearchArgument":
                                filters = filters ?? new List<string>();
                                // Uses the DataTable expression LIKE against DisplayName with the
                                // quoted argument.
                                filters.Add("DisplayName like " + filter.Value.Quote());
                                break;
                            case nameof(MessageResult.ConversationRoot):
                                filters = filters ?? new List<string>();
                                // Matches both the replies in a conversation and the root message
                                // itself, whose PublicationIdentifier equals the argument.
                                filters.Add("(ConversationRoot = " + filter.Value.Quote() + " OR PublicationIdentifier = " + filter.Value.Quote() + ")");
                                break;
                            case "ParticipantNames":
                                filters = filters ?? new List<string>();
                                // Each name in the semicolon-separated value is matched against
                                // either Recipient or SignerUserName, and the names are ORed. For
                                // example, "a;b" yields four equality terms joined by OR. The
                                // clause is wrapped in parentheses, so it stays intact among the
                                // AND-joined filters.
                                filters.Add("(" +
                                    filter.Value.Split(';')
                                    .Select(s => "Recipient = " + s.Quote() + " OR SignerUserName = " + s.Quote())
                                    .ToSeparatorList(" OR ") + ")");
                                break;
                            default:
                                throw new ArgumentException("E4607-01: message reading filter property " + filter.Property.Quote() + " was not suported.");
                        }
                    }
                }

                e.Result = new MessageResultCollection();
                // TotalCount is the size of the whole table, not the number of rows that match the
                // filters.
                e.Result.TotalCount = this.Messages.Rows.Count;
                // DataTable.Select applies the AND-joined filters and the sort, and Skip and Take
                // then cut the page. For example, an offset of 20 with a size of 10 returns rows
                // 21 to 30 of the sorted result.
                e.Result.Messages =
                    this.Messages.Select(
                        filters.ToSeparatorList(" AND "), sorting)
                    .Skip(offset).Take(size).Cast<DataRow>()
                    .Select(this.Messages.RecordToMessage).ToList();
                complete = true;
            }
            return complete;
        }

        /// <summary>
        /// Copies the channel list under the lock, so entries registered later do not change a read
        /// that is already in progress.
        /// </summary>
        private IEnumerable<MessageChannelEntry> GetChannelsToFetch(ReadEvent e)
        {
            IEnumerable<MessageChannelEntry> result;
            lock(this._channels)
            {
                result = this._channels.Values.ToList();
            }
            return result;
        }

        /// <summary>
        /// Always finishes in one call. If the identifier has no content key, the Result stays
        /// unset.
        /// </summary>
        private bool GetMessageWork(GetMessageEvent e)
        {
            var cKey = this.DS.Publications.GetContentKey(e.Parameters);
            if (cKey != null)
            {
                e.Result = this.DS.Messages.GetMessage(cKey);
            }
            return true;
        }

        /// <summary>
        /// Joins the user name and queue identifier with "|", dropping either one if it is null.
        /// </summary>
        private string GetChannelKey(ChannelParameters p)
        {
            return new[]
            {
                p.Security.UserName,
                p.QueueIdentifier
            }.OfType<string>().ToSeparatorList("|");
        }

        /// <summary>
        /// Validates the parameters, then finds or creates the entry under the lock. A second call
        /// with the same key returns the existing entry, even if its other parameters differ. The
        /// ChannelRegisterEvent is queued outside the lock and only for a newly created entry.
        /// </summary>
        private MessageChannelEntry GetQueueEntry(ChannelParameters p)
        {
            bool created = false;

            p = this.ValidateChannelParameters(p);
            var key = this.GetChannelKey(p);
            MessageChannelEntry entry;

            lock (this._channels)
            {
                if (!this._channels.TryGetValue(key, out entry))
                {
                    this.Trace(this.Verbose, "M4620-06: queue entry " + key.Quote() + " creating ...");
                    entry = new MessageChannelEntry(this, p);
                    this._channels.Add(key, entry);
                    created = true;
                }
            }

            if (created)
            {
                var e = new ChannelRegisterEvent(entry);
                this.QueueEvent(e);
            }

            return entry;
        }
        #endregion
        #region IMessageSpoolerToEntry Management

        /// <summary>
        /// A channel hands its search results in as an event, so filtering and capture run on the
        /// spooler's event loop; the returned task follows that event.
        /// </summary>
        Task<MessageResult[]> IMessageSpoolerToEntry.ApplySearchResult(
            MessageChannelEntry entry, 
            PublicationSearchResult result)
        {
            var e = new SearchResultEvent(entry, result);
            return this.QueueEvent(e).Task;
        }

        void IMessageSpoolerToEntry.QueueEvent(WaitableEvent e) => base.QueueEvent(e);

        /// <summary>
        /// Each call queues a fresh ChannelRegisterEvent, which records the entry's binding again
        /// and starts another read for it.
        /// </summary>
        void IMessageSpoolerToEntry.SetModified(MessageChannelEntry entry)
        {
            this.QueueEvent(new ChannelRegisterEvent(entry));
        }

        #endregion
    }
}
