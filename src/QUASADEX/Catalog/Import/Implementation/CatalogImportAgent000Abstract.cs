/*
 * Declares the shared base for catalog import agents: trace switches read from class trace flags,
 * logging helpers, the marker states, the event classes passed between handlers, and the abstract
 * members each concrete agent supplies. Events carry their predecessor, so an import forms a
 * chain: a node event leads to a file event, then to a content event with a chosen handler, then
 * to a publication event. Writes and attachment updates report back through completion or error
 * events that point at their triggering event.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using DORLERIA.Repositories;
using DORLERIA.Namespaces;

using QUASADEX.Interfaces;
using QUASADEX.Diagnostics;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Content;
using QUASADEX.Catalog.Import.Data;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Security;

using Common;


namespace QUASADEX.Catalog.Import.Implementation
{
    /// <summary>
    /// Implements ICatalogImportContext only through abstract members, leaving state handling and
    /// concrete behaviour to derived classes.
    /// </summary>
    internal abstract class CatalogImportAgent000Abstract :
        ICatalogImportContext
    {
        public abstract Commands.Catalog.CatalogImportResult Result {get;}
        public bool   Force   { get; set; }

        // Most implementing classes operate with a shared ability to watch
        // info on these operational traces:
        protected bool Verbose
        {
            get
            {
                // Each switch is queried from ClassTrace on every access rather than cached.
                return ClassTrace.IsTraceEnabled(typeof(CatalogImportVerboseTraceFlag));
            }
        }

        protected bool ShowPublication
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(CatalogImportPublicationTraceFlag));
            }
        }

        protected bool ShowState
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(CatalogImportStateTraceFlag));
            }
        }

        protected bool ShowEvents
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(CatalogImportEventsTraceFlag));
            }
        }

        protected bool ShowPublicationHTML
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(CatalogImportPublicationHtmlTraceFlag));
            }
        }

        protected bool ShowContentImport
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(CatalogImportContentReadTraceFlag));
            }
        }

        protected bool ShowContentWriting
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(CatalogImportContentWriteTraceFlag));
            }
        }

        protected bool ShowAttachmentUpdating
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(CatalogImportAttachTraceFlag));
            }
        }

        protected bool ShowUnresolvedLinks
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(CatalogImportUnresolvedTraceFlag));
            }
        }
        /// <summary>
        /// Uses the same trace-flag mechanism as the display switches, so it is toggled the same
        /// way even though it is named as an omission switch.
        /// </summary>
        protected bool OmitMicroDataPublication
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(CatalogImportOmitMicroDataTraceFlag));
            }
        }

        protected bool ShowMicroDataKeywords
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(CatalogImportKeywordsTraceFlag));
            }
        }

        protected bool ShowReferences
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(CatalogImportReferencesTraceFlag));
            }
        }

        protected void Warning(string message, params object[] data)
        {
            // Logs whatever the trace switches say, unlike the trace helpers below.
            Log.CreateWarning().WithHeader(message).WithData(data).Submit();
        }
        protected void TraceConditional(bool condition, LogSeverity severity, string message, params object[] data)
        {
            // The header pads the agent's ToString to 30 characters so lines from different agents
            // align, and message is passed as an argument, so braces inside it are not read as
            // placeholders.
            if (condition)
                Log.CreateDebug()
                    .WithSeverity(severity)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data).Submit();
        }
        protected void Trace(string message)
        {

            // Uses the same 30-character padding as TraceConditional, but builds the prefix by
            // concatenation and logs only when the verbose switch is on.
            if (Verbose)
                Log.Debug("[" + ToString().PadRight(30) + "] {0}", message);
        }
        protected void TraceUpload(string message)
        {
            // Content-write traces are raised at Notice severity rather than plain debug.
            TraceConditional(ShowContentWriting, LogSeverity.Notice, message);
        }
        protected void TraceReferences(string message)
        {
            if (ShowReferences)
                Log.Debug("[{0,-30}] {1}", this, message);
        }
        protected void TraceUnresolvedLinks(string message, params object[] data)
        {
            // Logged at Warning severity, but only when the unresolved-links trace is on, and
            // without the agent prefix that the other helpers add.
            if (ShowUnresolvedLinks)
                Log.CreateDebug()
                    .WithSeverity(LogSeverity.Warning)
                    .WithHeader(message)
                    .WithData(data).Submit();
        }
        /// <summary>
        /// Hook with an empty default that derived agents may override to react to ignored input.
        /// </summary>
        protected virtual void ProcessImportIgnored(InputIgnoredEvent e)
        {
        }
        /// <summary>
        /// Resolves the converter through ObjectFactory at each call rather than holding one.
        /// </summary>
        protected IPublicationHtmlConverter CreatePublicationHtmlConverter() 
            => ObjectFactory.GetService<IPublicationHtmlConverter>();
        /// <summary>
        /// Empty hook; derived agents override only the hooks they need.
        /// </summary>
        protected virtual void OnPopulatePublication(ICatalogImportPublication argument, Commands.Publication.PublicationDescriptor pd)
        {
        }
        /// <summary>
        /// Invoked by the state machine in CatalogImportAgent010State when its event processing
        /// finishes.
        /// </summary>
        protected virtual void OnProcessingCompleted()
        {
        }
        protected virtual void ResolveReferences()
        {
        }
        protected CatalogImportAgent000Abstract()
        {
        }
        // STATES the Points At Which the Import Agent may 
        // receive and process other events.
        protected abstract class StateBase
        {
            /// <summary>
            /// A state is identified by its type, and ToString gives the bare class name that the
            /// state-change trace prints.
            /// </summary>
            public override string ToString()
            {
                return this.GetType().Name;
            }
        }
        /// <summary>
        /// The starting state: CatalogImportAgent010State constructs its machine with a new
        /// Initial.
        /// </summary>
        protected class Initial : StateBase
        {
            public Initial() : base() { }
        }
        /// <summary>
        /// This and the following states carry no data; only their type tells them apart.
        /// </summary>
        protected class Scanning : StateBase
        {
            public Scanning() : base() { }
        }
        protected class Processing : StateBase
        {
            public Processing() : base() { }
        }
        protected class Encoding : StateBase
        {
            public Encoding() : base() { }
        }
        protected class Writing : StateBase
        {
            public Writing() : base() { }
        }
        protected class Indexing : StateBase
        {
            public Indexing() : base() { }
        }
        protected class Attaching : StateBase
        {
            public Attaching() : base() { }
        }
        protected class Completed : StateBase
        {
            public Completed() : base() { }
        }
        // EVENTS that the Import Agent may receive at any state:
        protected abstract class ImportEvent
        {
            /// <summary>
            /// Gives every plain event its class name, and subclasses append their payload.
            /// </summary>
            public override string ToString() => this.GetType().Name;
        }

        /// <summary>
        /// Names events the same way as ImportEvent, but is based on WaitableEvent, which
        /// ImportEvent is not.
        /// </summary>
        protected abstract class ImportWaitableEvent : WaitableEvent
        {
            public override string ToString() => this.GetType().Name;
        }

        /// <summary>
        /// Carries the chosen import action and its parameter, and is dispatched to
        /// ProcessSelectAction.
        /// </summary>
        protected class SelectActionEvent : ImportWaitableEvent
        {
            public readonly CatalogImportAction Action;
            public readonly object              Parameter;

            public SelectActionEvent(CatalogImportAction action, object parameter)
            {
                Action = action;
                Parameter = parameter;
            }
        }
        // Only immediate descendants of the Top Node are broadcast.  Nodes
        // further down are not considered unless one of the immediate nodes
        // is recognized by a handler.    Here we treat all immediate descendants
        // as file nodes.  We will test the content to learn more about the 
        // nodes' contents.
        protected class InputNodeEvent : InputEvent
        {
            /// <summary>
            /// Depth is how many trailing path segments Path shows for this node.
            /// </summary>
            public InputNodeEvent(INamespaceNode node, int depth) : base(node, depth) { }
        }
        // When the platform emits a node the import agent forwards a message
        // in the form of an InputFileEvent.  The purpose of this intermediary 
        // event is to allow file handlers to "grab" content and tag it as
        // something special or appropriate for their services.
        protected class InputFileEvent : InputEvent
        {
            /// <summary>
            /// Keeps the originating node event so later handlers can walk back along the chain.
            /// </summary>
            public readonly InputNodeEvent Previous;

            public InputFileEvent(InputNodeEvent previous) : base(previous)
            {
                Previous = previous;
            }
        }

        protected class InputIgnoredEvent : InputEvent
        {
            /// <summary>
            /// Copies node and depth from whichever input event was ignored; ProcessImportIgnored
            /// takes this type.
            /// </summary>
            public InputIgnoredEvent(InputEvent previous) : base(previous)
            {
            }
        }

        // After the emission queues an InputNodeEvent, it looks for handlers
        // that match on the content type in order to extract the value of
        // the underlying information archive.
        protected class ImportContentEvent : InputEvent
        {
            public readonly InputFileEvent Previous;
            public readonly ContentType ContentType;
            /// <summary>
            /// The file handler chosen for this content type, which ToString also shows.
            /// </summary>
            public readonly ICatalogImportFileHandler Handler;

            public ImportContentEvent(InputFileEvent previous, ContentType contenttype, ICatalogImportFileHandler handler) : base(previous)
            {
                Previous = previous;
                ContentType = contenttype;
                Handler = handler;
            }

            public override string ToString()
            {
                // Example: with path a/b and handler H this prints ImportContentEvent(a/b, [H]).
                return GetType().Name + "(" + Path + ", [" + Handler + "])";
            }
        }
        protected class ImportPublicationEvent : InputEvent
        {
            public readonly InputEvent Previous;
            /// <summary>
            /// The publication produced from the input; ToString shows it instead of the path.
            /// </summary>
            public readonly ICatalogImportPublication Result;

            public ImportPublicationEvent(InputEvent previous, ICatalogImportPublication result) : base(previous)
            {
                Previous = previous;
                Result = result;
            }

            public override string ToString()
            {
                return GetType().Name + "(" + Result + ")";
            }
        }

        protected class ImportErrorEvent : InputEvent
        {
            public readonly InputEvent Previous;
            public readonly Exception  Error;

            public ImportErrorEvent(InputEvent previous, Exception error) : base(previous)
            {
                Previous = previous;
                Error = error;
            }
        }

        protected class EncodingCompletedEvent : ImportEvent
        {
            public readonly ICatalogImportPublication Argument;
            public readonly ICatalogImportPublication Result;
            public readonly Exception Error;

            /// <summary>
            /// Stores the input publication, its encoded result and any exception, exactly as the
            /// sender gives them.
            /// </summary>
            public EncodingCompletedEvent(ICatalogImportPublication p, ICatalogImportPublication r, Exception error)
            {
                Argument = p;
                Result = r;
                Error = error;
                                     
            }
            /// <summary>
            /// base.ToString supplies the class name, so this prints
            /// EncodingCompletedEvent(argument).
            /// </summary>
            public override string ToString() => base.ToString() + "(" + Argument + ")";
        }
        protected class WritePublicationEvent : WriteEvent
        {
            /// <summary>
            /// A public mutable field that the constructor leaves unset.
            /// </summary>
            public byte[] ContentKey;

            public Stream Content
            {
                get
                {
                    // Reads through to the publication on each access, so it returns whatever
                    // stream P exposes at that moment.
                    return P.Content;
                }
            }

            public WritePublicationEvent(ICatalogImportPublication cip)
            {
                // Null is rejected because Content dereferences P.
                P = cip ?? throw new ArgumentNullException();
            }

            public override string ToString()
            {
                return base.ToString() + "(" + P + ")";
            }
        }

        protected class WriteQueueNotEmptyEvent : ImportEvent
        {
            /// <summary>
            /// Carries no data; its type alone is the signal.
            /// </summary>
            public WriteQueueNotEmptyEvent()
            {
            }
        }

        protected class WriteCompleteEvent : ImportEvent
        {
            /// <summary>
            /// The write request that finished.
            /// </summary>
            public readonly WritePublicationEvent E;

            public WriteCompleteEvent(WritePublicationEvent e)
            {
                E = e;
            }
        }

        protected class PublicationWriteErrorEvent : ImportEvent
        {
            public Exception Error { get; }
            public ICatalogImportPublication P { get; }

            public PublicationWriteErrorEvent(ICatalogImportPublication p, Exception ex)
            {
                Error = ex;
                P = p;
            }
        }

        protected class WriteStreamEvent : ImportEvent
        {
            public readonly WritePublicationEvent Previous;

            public WriteStreamEvent(WritePublicationEvent previous)
            {
                Previous = previous;
            }
        }

        /// <summary>
        /// WriteErrorEvent points back to a WriteStreamEvent, which points back to its
        /// WritePublicationEvent, so the failing publication can be reached from the error.
        /// </summary>
        protected class WriteErrorEvent : ImportEvent
        {
            public readonly WriteStreamEvent Previous;
            public readonly Exception Error;

            public WriteErrorEvent(WriteStreamEvent previous, Exception error)
            {
                Previous = previous;
                Error = error;
            }
        }

        protected class ErrorEvent : ImportEvent
        {
            public readonly Exception Error;

            public ErrorEvent(Exception error)
            {
                Error = error;
            }
        }

        /// <summary>
        /// Derives from WaitableEvent directly rather than from ImportWaitableEvent, so it defines
        /// its own ToString.
        /// </summary>
        protected class ConcludeEvent : WaitableEvent
        {
            public override string ToString()
            {
                return this.GetType().Name;
            }
            public ConcludeEvent() : base()
            {
            }
        }

        protected class ContinueEvent : ImportEvent
        {
            public ContinueEvent()
            {
            }
        }
    
        /// <summary>
        /// Values start at 1, so the enum default of 0 names no counter; ReportCounterIncrement
        /// takes these values.
        /// </summary>
        protected enum ImportCounter
        {
            AttachmentWrite             = 1,
            AttachmentAlready           = 2,
            PublicationPrimary          = 3,
            PublicationMicroData        = 4,
            CatalogInsert               = 5,
            CatalogAlready              = 6,
            StreamWriteScheduled        = 7,
            PublicationWriteScheduled   = 8,
            PublicationWriteCompleted   = 9,
            AttachmentError             = 10,
            AttachmentDetached          = 11,
            ResourceContent             = 12,
            UnresolvedLink              = 13,
            DocumentWithUnresolvedLinks = 14,
            ImportQueue                 = 15,
            PostProcessingQueue         = 16,
        }

        /// <summary>
        /// Implements the attachment-update parameter interface, so the event itself can be passed
        /// wherever those parameters are expected.
        /// </summary>
        protected class AttachmentUpdateTriggerEvent : WriteEvent, Abstract.IAttachmentUpdateParameters
        {
            public Byte[] Anchor { get; }
            public byte[] ContentKey { get; }
            public Int64 Score { get; }
            public IQualifier Qualifier { get; }

            /// <summary>
            /// The score is 0 when the caller omits it.
            /// </summary>
            public AttachmentUpdateTriggerEvent(ICatalogImportPublication p, byte[] anchor, byte[] contentkey, IQualifier qualifier, long score = 0)
            {
                P = p;
                Score = score;
                Anchor = anchor;
                ContentKey = contentkey;
                Qualifier = qualifier;
            }

            public override String ToString()
            {
                // Prints the anchor in DigestFormatter's short form rather than the publication.
                return base.ToString() + "(" + DigestFormatter.To7String(Anchor) + ")";
            }
        }

        protected class AttachmentTaskCompleteEvent : ImportEvent
        {
            public readonly AttachmentUpdateTriggerEvent E;
            public readonly Exception Error;
            public readonly Boolean Updated;

            /// <summary>
            /// Updated records whether the attachment task changed anything, next to any error it
            /// raised.
            /// </summary>
            public AttachmentTaskCompleteEvent(AttachmentUpdateTriggerEvent e, Exception error, bool updated)
            {
                E = e;
                Error = error;
                Updated = updated;
            }
        }

        protected class AttachmentErrorEvent : ImportEvent
        {
            public readonly AttachmentUpdateTriggerEvent Previous;
            public readonly Exception Error;

            public AttachmentErrorEvent(AttachmentUpdateTriggerEvent previous, Exception error)
            {
                Previous = previous;
                Error = error;
            }
        }

        protected class AttachmentUpdateReportEvent : ImportEvent
        {
            public readonly AttachmentUpdateTriggerEvent Trigger;

            /// <summary>
            /// These views read through to the trigger, so each returns the trigger's current
            /// value.
            /// </summary>
            public ICatalogImportPublication P
            {
                get
                {
                    return Trigger.P;
                }
            }

            public Byte[] A
            {
                get
                {
                    return Trigger.Anchor;
                }
            }
            public Byte[] ContentKey
            {
                get
                {
                    return Trigger.ContentKey;
                }
            }

            public AttachmentUpdateReportEvent(AttachmentUpdateTriggerEvent trigger)
            {
                Trigger = trigger;
            }
        }

        protected abstract class WriteEvent : ImportEvent
        {
            /// <summary>
            /// Only derived event constructors can set P, because the setter is protected.
            /// </summary>
            public ICatalogImportPublication P { get; protected set; }
            public System.Exception Error;
        }

        protected abstract class InputEvent : ImportEvent
        {
            public readonly int Depth;
            public readonly INamespaceNode Node;

            public string Path
            {
                // Keeps the last Depth segments of the node path: with path a/b/c/d and Depth 2
                // the result is c/d, and Depth 0 selects no segments.
                get { return Node.Path.Reverse().Take(Depth).Reverse().ToPath(); }
            }

            protected InputEvent(INamespaceNode node, int depth)
            {
                Depth = depth;
                Node = node;
            }

            /// <summary>
            /// Copies node and depth from the predecessor; a null predecessor gives a null node and
            /// depth 0 instead of throwing here.
            /// </summary>
            protected InputEvent(InputEvent previous) :
                this(previous?.Node, previous?.Depth ?? 0)
            {
            }

            public override String ToString()
            {
                return GetType().Name + "(" + Path + ")";
            }
        }

        /// <summary>
        /// All four parallelism limits are 1.
        /// </summary>
        public const int MaximumImportParallelism = 1;
        public const int MaximumAttachmentWriteParallelism = 1;
        public const int MaximumContentWriteParallelism = 1;
        public const int MaximumEncodingParallelism = 1;

        public const int KeywordCountLimit = 512;

        /// <summary>
        /// The abstract members below are what each concrete agent supplies: configuration,
        /// collaborators, event handlers and scheduling steps.
        /// </summary>
        public abstract int AttachmentUpdateCount { get; }
        public abstract CatalogImportAction ImportAction { get; }
        public abstract ICubeStorage Destination { get; }
        public abstract Cube.Interface.IProvider Provider { get; }
        public abstract Cube.Interface.Security.IAttachmentSigner Signer { get; }
        public abstract string PublicationIndex { get; }
        public abstract AccessControlSpecifier DefaultAccessControl { get; }
        public abstract string LogoResource {get;set;}
        public abstract IExecutionTarget Target { get; }
        protected abstract ImportWorker Worker { get; }
        protected abstract IExecutionContext EC { get; }
        protected abstract ICatalogImportContext ImportContext { get; }
        protected abstract IProgressReporter ProgressReporter { get; }
        protected abstract Regex Filter { get; }
        /// <summary>
        /// These handlers match the event classes above, and CatalogImportAgent010State registers
        /// several of them with its state machine.
        /// </summary>
        protected abstract void ProcessSelectAction(SelectActionEvent e);
        protected abstract void ProcessImportNode(InputNodeEvent e);
        protected abstract void ProcessInputFile(InputFileEvent e);
        protected abstract void ProcessImportContent(ImportContentEvent e);
        protected abstract void ProcessImportPublication(ImportPublicationEvent e);
        protected abstract void ProcessAttachmentTaskComplete(AttachmentTaskCompleteEvent e);
        protected abstract void ProcessConclude(ConcludeEvent e);
        protected abstract void ProcessContinue(ContinueEvent e);
        protected abstract void CollectKeywords(CatalogMicroDataPublication microdata);
        protected abstract bool AddReferenceTarget(ICatalogImportPublication e);
        protected abstract ICatalogImportPublication EncodePublication(ICatalogImportPublication argument);
        protected abstract ICatalogImportPublication EncodeHtmlPublication(ICatalogImportPublication argument);
        protected abstract IEnumerable<ICatalogImportPublication> LookupPublications(string path);
        protected abstract void StartEncoding();
        protected abstract void ScheduleEncode(ICatalogImportPublication p);
        protected abstract void ScheduleWrite(ICatalogImportPublication cip);
        protected abstract void ReportCounterIncrement(ImportCounter counter);
        public abstract IEnumerable<Object> QueryContentTypeHandlers(Object argument);
        public abstract bool QueueLinkReference(Object sender, string uri);
        public abstract bool IsLinkReferencePresent(Object sender, string uri);
        public abstract void QueuePostProcessing(Object handler, CatalogImportPostProcessing pp);
        public abstract IEnumerable<ICatalogImportPublication> QueryDocumentContentElements(string docid);
        public abstract bool TryGetImportHandler(IEnumerable<Object> handlerlist, out ICatalogImportFileHandler handler);
        public abstract void ReportActionResult(Object action, Object result);
        public abstract object GetService(Type serviceType);
        public abstract void ReportMissingLinks(string docid, IEnumerable<string> uris = null);
    }
}
