/*
 * Declares the shared base for a domain handle: the members a concrete handle must supply, logging
 * helpers gated by trace flags, and the nested state and event types the handle works with.
 * Subclasses implement the abstract properties and methods, and the virtual hooks default to doing
 * nothing. Domain and manifest states are mostly empty classes whose meaning comes from their
 * inheritance and the marker interfaces they implement. Events carry the data for each step. The
 * manifest events link backwards: an accept event holds its validate event, which holds the
 * receive event that supplied the record.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Internal;
using QUASADEX.Commands;
using QUASADEX.Commands.Storage;
using QUASADEX.Commands.Platform;
using QUASADEX.Handles;

using QUASADEX.Trust;
using QUASADEX.Identity.Domain.Events;
using QUASADEX.Interfaces.Identity;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Diagnostics;

using Common;
using System.Diagnostics.Contracts;

namespace QUASADEX.Identity.Domain.Implementation.HandleObject
{
    internal abstract partial class DomainHandle000Abstract : Handle
    {
        /// <summary>
        /// Public constants for the web search, default wait and manifest timeouts, declared as
        /// plain doubles; WaitReadyEvent carries a double of the same kind in its Timeout field.
        /// </summary>
        public const double WebSearchTimeout = 8.0;
        public const double DefaultWaitTimeout = 15.0;
        public const double ManifestTimeout = 10.0;

        #region PROTECTED: abstract-properties

        /// <summary>
        /// Each abstract property below must be supplied by the concrete handle; of these, this
        /// class itself reads only Name, which ToString uses.
        /// </summary>
        protected abstract IStorageConverter StorageConverter { get; }

        protected abstract IServiceLocatorConverter ServiceLocatorConverter { get; }

        public abstract string DebugState { get; }

        protected abstract IReadOnlyPublicationRecord CurrentManifest { get; }

        public abstract IEnumerable<Exception> Errors { get; }

        protected abstract bool IsCatalogIdle { get; }

        public abstract bool IsFailed { get; }

        protected abstract bool IsHomeDomain { get; }

        public abstract bool IsReady { get; }

        public abstract bool IsSuperior { get; }

        public abstract IReadOnlyPublicationRecord Manifest { get; }

        /// <summary>
        /// Current manifest state, held as one of the ManifestState classes nested below, such as
        /// Pending, Validating or ManifestAccepted.
        /// </summary>
        protected abstract ManifestState MState { get; }

        public abstract string Name { get; }

        protected abstract TimerScheduler Scheduler { get; }

        public abstract Commands.Identity.DomainSpecifier Specifier { get; }

        protected abstract ICubeStorage Storage { get; }

        protected abstract bool StorageFromParent { get; }

        protected abstract IDomainHandle ThisHandle { get; }

        public abstract ITrustCollection Trust { get; }

        public abstract IReadOnlyPublicationRecord TrustList { get; }
        #endregion

        #region PROTECTED: abstract-methods

        /// <summary>
        /// The abstract methods fall into public operations, Process handlers that each take one
        /// nested event type, and steps such as storage lookup and manifest validation. The Try and
        /// Select members return success as a bool and hand their value back through the out
        /// parameter.
        /// </summary>
        public abstract ServiceLocator GetServiceLocator(ServiceSpecifier service, object protocol, bool canwait);

        public abstract void SetManifest(ManifestKind kind, IReadOnlyPublicationRecord pr);

        public abstract void WaitCondition(object condition, Action<Exception> completion);

        protected abstract void SearchContinueNext(ManifestSearchEvent e, Exception error);

        protected abstract void OnInitialize();

        protected abstract IExecutionContext CreateDomainHandleContext();

        protected abstract IEnumerable<Uri> GetTrustListURLs(ManifestKind kind);

        protected abstract void InitiateSearch();

        protected abstract void ReportError(Exception error);

        protected abstract void StorageSearchStart();

        protected abstract void SetStorage(ICubeStorage storage);

        protected abstract bool TryGetParentDomainHandle(out IDomainHandle existing);

        protected abstract bool TryGetStorageFromManager(out StorageLocator locator);

        protected abstract bool TryGetStorageLocatorFromConfiguration(out StorageLocator storagelocator);

        protected abstract ResolutionStatement ValidateDomainManifest(IReadOnlyPublicationRecord manifest, bool resolve);

        protected abstract void UseManifest(ManifestAcceptEvent e);

        protected abstract bool SelectNextLocator(out AdapterStorageLocator locator);

        protected abstract bool TryConnectStorageDefault(out ICubeStorage storage);

        protected abstract bool TryOpenStorage(StorageLocator locator, out ICubeStorage storage);

        protected abstract CatalogSearchIdentifier GetCatalogSearchIdentifier(ManifestSearchEvent e);

        protected abstract void NotifyDomainReady();

        protected abstract void SatisfyCondition(Type condition);

        protected abstract void TriggerStateChanged();

        protected abstract void ProcessInitializeTrigger(InitializeTriggerEvent e);

        protected abstract void ProcessInitializeError(InitializeErrorEvent e);

        protected abstract void ProcessManifestReceive(ManifestReceiveEvent e);

        protected abstract void ProcessManifestValidate(ManifestValidateEvent e);

        protected abstract void ProcessSearchFailed(ManifestSearchFailedEvent e);

        protected abstract void ProcessManifestWait(ManifestWaitEvent e);

        protected abstract void ProcessWaitReady(WaitReadyEvent e);

        protected abstract void ProcessWaitTimeout(WaitTimeoutEvent e);

        protected abstract void ProcessError(ErrorEvent e);
        #endregion

        /// <summary>
        /// The execution target goes to the Handle base, whose Target property ToString reads.
        /// </summary>
        protected DomainHandle000Abstract(IExecutionTarget et) : base(et)
        {
        }

        #region PROTECTED: tracing

        /// <summary>
        /// Each flag is an expression-bodied property, so ClassTrace is queried on every access and
        /// a flag switched at runtime counts from the next check. ShowWarnings is also true
        /// whenever Verbose is, and ShowState whenever ShowEvents is.
        /// </summary>
        protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DomainHandleVerboseTraceFlag));

        protected bool ShowWarnings => Verbose || ClassTrace.IsTraceEnabled(typeof(DomainHandleWarningTraceFlag));

        protected bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(DomainHandleEventsTraceFlag));

        protected bool ShowState => ShowEvents || ClassTrace.IsTraceEnabled(typeof(DomainHandleStateTraceFlag));

        protected bool ShowConditions => false;

        /// <summary>
        /// Yields the class name followed by Name and the target identifier in parentheses; Trace
        /// and TraceManifest log it left-aligned and padded to at least 30 characters as their
        /// message prefix.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name + "(" + Name + ", " + Target.TargetIdentifier.To7String() + ")";
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to Trace are dropped entirely unless VERBOSE
        /// is defined where they are compiled, and even then nothing is logged unless the verbose
        /// flag is on. TraceManifest has the same body without the attribute, so its calls stay in
        /// every build.
        /// </summary>
        [Conditional("VERBOSE")]
        protected void Trace(string message)
        {
            if (Verbose)
                Log.Debug("[{0,-30}] {1}", new object[] { this, message });
        }

        /// <summary>
        /// Logs only when the warning or verbose flag is enabled; WarningAlways skips that check.
        /// </summary>
        protected void Warning(string message, params object[] data)
        {
            if (ShowWarnings || Verbose)
                WarningAlways(message, data);
        }

        /// <summary>
        /// Builds a warning entry with the message as its header, the extra arguments as data and
        /// the current stack trace, then submits it.
        /// </summary>
        protected void WarningAlways(string message, params object[] data)
        {
            Log.CreateWarning()
                .WithHeader(message)
                .WithData(data)
                .WithStackTrace()
                .Submit();
        }

        /// <summary>
        /// Unlike Trace, Status logs the bare message without the handle prefix and is not removed
        /// when VERBOSE is undefined.
        /// </summary>
        protected void Status(string message)
        {
            if (Verbose)
                Log.Debug("{0}", new object[] { message });
        }

        protected void TraceManifest(string message)
        {
            if (Verbose)
                Log.Debug("[{0,-30}] {1}", new object[] { this, message });
        }
        #endregion

        #region PROTECTED: overridables

        /// <summary>
        /// Hooks a subclass may override; each base body is empty, so not overriding changes
        /// nothing here. ProcessManifestSearch is one of these, unlike the other Process handlers,
        /// which are abstract.
        /// </summary>
        protected virtual void OnEnterReady()
        {
        }

        protected virtual void ProcessManifestSearch(ManifestSearchEvent e)
        {
        }

        protected virtual void OnManifestStateChanged(ManifestState sold, ManifestState snew)
        {
        }

        protected virtual void OnTrustListAccepted(ManifestReceiveEvent e)
        {
        }

        protected virtual void OnManifestAccepted(ManifestAcceptEvent e)
        {
        }
        #endregion

        #region PROTECTED: state-related

        /// <summary>
        /// Most states hold no data, so ToString returns only the class name.
        /// </summary>
        protected abstract class StateBase
        {
            public override string ToString()
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// Because StorageState and ClosingState derive from IdleState, a type test for IdleState
        /// matches Failed, Final and every Storage state as well as Ready.
        /// </summary>
        protected abstract class DomainState : StateBase
        {
        }

        protected abstract class IdleState : DomainState
        {
        }

        protected abstract class StorageState : IdleState
        {
        }

        protected abstract class ClosingState : IdleState
        {
        }

        /// <summary>
        /// Capabilities come from marker interfaces: Initial may both accept storage and initiate a
        /// search, while Requery, StorageProbe, StorageConnecting, DomainExtract and DomainStorage
        /// accept storage but do not implement ICanInitiateSearch.
        /// </summary>
        protected class Initial : DomainState, ICanAcceptStorage, ICanInitiateSearch
        {
        }

        /* Handle is ready to provide access to catalog (storage;internet) */
        protected class Ready : IdleState, IReadyState
        {
        }

        /// <summary>
        /// Closing state that stores an exception and a DomainEvent given as the reason; the
        /// constructor accepts null for either.
        /// </summary>
        protected class Failed : ClosingState
        {
            public readonly DomainEvent Reason;

            public Exception Error { get; }

            public Failed(Exception error, DomainEvent reason)
            {
                Error = error;
                Reason = reason;
            }

            /// <summary>
            /// Null-conditional access keeps ToString working when Reason or Error is null, leaving
            /// that part of the text empty.
            /// </summary>
            public override string ToString() => base.ToString() + "(" + Reason?.ToString() + ", " + Error?.GetType().Name + ")";
        }

        protected class Final : ClosingState
        {
        }

        protected class Requery : DomainState, ICanAcceptStorage
        { }

        /// <summary>
        /// Both search states implement IAcceptManifest and report the manifest kind they look for.
        /// Only SearchManifest also implements IValidateManifest, and only SearchTrust is marked
        /// ISilentWarningDomainState.
        /// </summary>
        protected abstract class Search : DomainState, IAcceptManifest
        {
            public abstract ManifestKind Kind { get; }
        }

        protected sealed class SearchTrust : Search, ISilentWarningDomainState
        {
            public override ManifestKind Kind => ManifestKind.TrustList;
        }

        protected sealed class SearchManifest : Search, IValidateManifest
        {
            public override ManifestKind Kind => ManifestKind.DomainManifest;

            /// <summary>
            /// Both values are stored as passed and are readonly afterwards; Locator is an untyped
            /// object, so readers must cast it.
            /// </summary>
            public readonly ManifestOrigin Origin;
            public readonly object Locator;

            public SearchManifest(ManifestOrigin origin, object locator)
            {
                Origin = origin;
                Locator = locator;
            }
        }

        protected class SearchCompleted : DomainState
        {
        }

        /// <summary>
        /// StorageClosed is the only storage state that implements IReadyState and
        /// ICanInitiateSearch; it shares IReadyState with Ready.
        /// </summary>
        protected class StorageClosed : StorageState, IReadyState, ICanInitiateSearch
        {
        }

        protected class StorageProbe : StorageState, ICanAcceptStorage
        { }

        protected class StorageConnecting : StorageState, ICanAcceptStorage
        {
        }

        protected class StorageManifest : StorageState
        {
            /// <summary>
            /// A public mutable field, unlike the readonly data of the other states, so it can be
            /// changed after the state object is created.
            /// </summary>
            public bool MayOmitManifest;
        }

        protected class StorageValidate : StorageState, IValidateManifest, IAcceptManifest
        { }

        protected class StorageReady : StorageState, IValidating
        { }

        protected class StorageUnavailable : StorageState, IValidating
        { }

        /// <summary>
        /// DomainExtract carries more marker interfaces than any other state: it validates and
        /// accepts manifests, accepts storage and is marked IQueueStorage.
        /// </summary>
        protected class DomainExtract : DomainState, IValidateManifest, IQueueStorage, IAcceptManifest, ICanAcceptStorage
        {
        }

        protected class DomainStorage : DomainState, ICanAcceptStorage
        { }
        #endregion

        #region PROTECTED: state-related-manifest
        /// <summary>
        /// Manifest states form a hierarchy separate from the domain states. ManifestAccepted and
        /// ManifestUnavailable count as idle, while Pending and Validating do not.
        /// </summary>
        protected abstract class ManifestState : StateBase
        {
        }

        protected abstract class ManifestIdleState : ManifestState
        {
        }

        protected class Pending : ManifestState
        {
        }

        protected class Validating : ManifestState
        {
        }

        protected class ManifestAccepted : ManifestIdleState
        {
        }

        /// <summary>
        /// ManifestOmitted derives from ManifestAccepted, so a type test for ManifestAccepted also
        /// succeeds when the manifest was omitted.
        /// </summary>
        protected class ManifestOmitted : ManifestAccepted
        {
        }

        protected class ManifestUnavailable : ManifestIdleState
        {
        }
        #endregion

        #region PROTECTED: event-base

        /// <summary>
        /// ToString returns the class name; subclasses such as GetServiceLocatorEvent append
        /// details in parentheses.
        /// </summary>
        protected abstract class DomainWaitableEvent : WaitableEvent
        {
            public override string ToString()
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// Base for events that carry an exception. Error may be null, which the optional-argument
        /// constructors of StorageNotAvailableEvent and ManifestSearchFailedEvent allow.
        /// </summary>
        protected abstract class ErrorEvent : DomainEvent
        {
            public readonly Exception Error;

            public ErrorEvent(Exception error)
            {
                Error = error;
            }
        }
        #endregion

        #region PROTECTED: event-initialization

        protected class InitializeTriggerEvent : DomainEvent
        {
        }
        #endregion

        #region PROTECTED: event-waitready
        protected class WaitReadyEvent : DomainWaitableEvent
        {
            /// <summary>
            /// Stored as given. A WaitTimeoutEvent keeps the WaitReadyEvent it was built from in
            /// Previous.
            /// </summary>
            public readonly double Timeout;

            public WaitReadyEvent(double timeout)
            {
                Timeout = timeout;
            }
        }

        protected class WaitTimeoutEvent : DomainEvent
        {
            public readonly WaitReadyEvent Previous;

            public WaitTimeoutEvent(WaitReadyEvent e) => Previous = e;
        }

        #endregion

        #region PROTECTED: event-getservicelocator

        protected class GetServiceLocatorEvent : DomainWaitableEvent
        {
            public readonly ServiceSpecifier Specifier;
            public readonly object Protocol;
            /// <summary>
            /// Result is the only writable field, so it can be filled after the event is created.
            /// Specifier is required: a null value throws ArgumentNullException in the constructor,
            /// which lets ToString read its type without a null check.
            /// </summary>
            public ServiceLocator Result;
            public readonly bool CanWait;

            public GetServiceLocatorEvent(ServiceSpecifier specifier, object protocol, bool canwait)
            {
                Specifier = specifier ?? throw new ArgumentNullException();
                Protocol = protocol;
                CanWait = canwait;
            }

            public override string ToString()
            {
                return base.ToString() + "(" + Specifier.GetType().Name + ")";
            }
        }
        #endregion

        #region PROTECTED: event-cleanup
        protected class CleanupEvent : DomainWaitableEvent
        {
        }
        #endregion

        #region PROTECTED: event-triggers

        protected class TriggerStateChangedEvent : DomainEvent
        {
        }

        #endregion

        #region PROTECTED: event-error

        protected class InitializeErrorEvent : ErrorEvent
        {
            public InitializeErrorEvent(Exception error) : base(error)
            { }
        }

        protected class StorageLocatorUndefinedEvent : ErrorEvent
        {
            public StorageLocatorUndefinedEvent(Exception error) : base(error)
            { }
        }

        protected class StorageNotAvailableEvent : ErrorEvent
        {
            public StorageNotAvailableEvent(Exception error = null) : base(error)
            { }
        }

        protected class SequenceErrorEvent : ErrorEvent
        {
            public SequenceErrorEvent(Exception error) : base(error)
            { }
        }
        #endregion

        #region PROTECTED: events-manifest

        /// <summary>
        /// Superior shares value 2 with SuperiorDomainManifest, so the two names compare equal and
        /// cannot be separate cases in one switch. ToString of that value may yield either name.
        /// </summary>
        protected enum CatalogSearchIdentifier
        {
            DomainManifest = 0,
            TrustList = 1,
            Superior = 2,
            SuperiorDomainManifest = 2,
            SuperiorTrustList = 3
        }

        protected enum CatalogSearchStatus
        {
            NotRequested = 0,
            Searching = 1,
            Found = 2,
            Failed = 3
        }

        /// <summary>
        /// Each subclass below fixes Source in its constructor: storage search uses DomainCatalog,
        /// web search Web, superior search SuperiorCatalog and cache lookup ManifestCache. Only the
        /// kind is chosen by the caller.
        /// </summary>
        protected abstract class ManifestSearchEvent : DomainEvent
        {
            public readonly ManifestKind Kind;
            public readonly ManifestSource Source;

            public ManifestSearchEvent(ManifestSource source, ManifestKind kind)
            {
                Source = source;
                Kind = kind;
            }

            public override string ToString()
            {
                return base.ToString() + "(" + Source.ToString() + ", " + Kind.ToString() + ")";
            }
        }

        protected class ManifestRequestedEvent : DomainEvent
        {
        }

        protected class ManifestTimeoutEvent : DomainEvent
        {
        }

        protected class ManifestWaitEvent : DomainWaitableEvent
        {
        }

        protected class ManifestSearchFailedEvent : ErrorEvent
        {
            public readonly ManifestOrigin Origin;
            public readonly ManifestSearchEvent Search;

            /// <summary>
            /// This constructor leaves Search null and defaults Origin to Unknown. The second
            /// records the failed search event. The third copies Origin from a receive event and
            /// also leaves Search null.
            /// </summary>
            public ManifestSearchFailedEvent(Exception error = null, ManifestOrigin origin = ManifestOrigin.Unknown) : base(error)
            {
                Origin = origin;
            }

            public ManifestSearchFailedEvent(ManifestSearchEvent previous, Exception error, ManifestOrigin origin) : base(error)
            {
                Origin = origin;
                Search = previous;
            }

            public ManifestSearchFailedEvent(ManifestReceiveEvent previous, Exception error) : base(error)
            {
                Origin = previous.Origin;
            }

            public override string ToString()
            {
                // With a null Error, the text after the comma stays empty instead of throwing.
                return base.ToString() + "(" + Origin.ToString() + ", " + Error?.GetType()?.Name + ")";
            }
        }

        protected class ManifestStorageSearchEvent : ManifestSearchEvent
        {
            public ManifestStorageSearchEvent(ManifestKind kind) : base(ManifestSource.DomainCatalog, kind)
            {
            }
        }

        protected class ManifestWebSearchEvent : ManifestSearchEvent
        {
            public ManifestWebSearchEvent(ManifestKind kind) : base(ManifestSource.Web, kind)
            {
            }
        }

        protected class ManifestSuperiorSearchEvent : ManifestSearchEvent
        {
            public ManifestSuperiorSearchEvent(ManifestKind kind) : base(ManifestSource.SuperiorCatalog, kind)
            {
            }
        }

        protected class ManifestCacheLookupEvent : ManifestSearchEvent
        {
            public ManifestCacheLookupEvent(ManifestKind kind) : base(ManifestSource.ManifestCache, kind)
            {
            }
        }

        protected class ManifestReceiveEvent : DomainEvent
        {
            public readonly ManifestOrigin Origin;
            public readonly IReadOnlyPublicationRecord Manifest;
            public readonly string SourceURI;
            public readonly object Locator;

            /// <summary>
            /// Bundles a received record with its origin, source URI and locator;
            /// ManifestValidateEvent later copies Manifest from it.
            /// </summary>
            public ManifestReceiveEvent(ManifestOrigin origin, IReadOnlyPublicationRecord pr, string source, object locator)
            {
                Origin = origin;
                Manifest = pr;
                SourceURI = source;
                Locator = locator;
            }

            public override string ToString()
            {
                return GetType().Name + "(" + Origin.ToString() + ")";
            }
        }

        protected class ManifestSetEvent : DomainEvent
        {
            public readonly ManifestKind Kind;
            public readonly IReadOnlyPublicationRecord PR;

            public ManifestSetEvent(ManifestKind kind, IReadOnlyPublicationRecord pr) : base()
            {
                Kind = kind;
                PR = pr;
            }
        }

        protected class ManifestValidateEvent : DomainEvent
        {
            public readonly ManifestReceiveEvent Previous;
            public readonly IReadOnlyPublicationRecord Manifest;

            /// <summary>
            /// Reads r.Manifest directly, so passing null throws NullReferenceException; the
            /// receive event remains reachable through Previous.
            /// </summary>
            public ManifestValidateEvent(ManifestReceiveEvent r)
            {
                Previous = r;
                Manifest = r.Manifest;
            }
        }

        protected class ManifestAcceptEvent : DomainEvent
        {
            public readonly ManifestValidateEvent Previous;
            public readonly AcceptStatement Resolution;
            public readonly IReadOnlyPublicationRecord Manifest;

            /// <summary>
            /// Manifest comes from the validate event, which took it from the receive event, so all
            /// three events in the chain reference the same record.
            /// </summary>
            public ManifestAcceptEvent(ManifestValidateEvent r, AcceptStatement s)
            {
                Previous = r;
                Manifest = r.Manifest;
                Resolution = s;
            }
        }
        #endregion

        #region PROTECTED: event-trigger-storage

        protected class StorageAcquireEvent : DomainWaitableEvent
        {
            /// <summary>
            /// Result is this event's only field and is writable, so it can be filled after the
            /// event is created.
            /// </summary>
            public ICubeStorage Result;
        }

        /// <summary>
        /// Opens a storage by implicitly using the configured/managed storage locator.
        /// </summary>
        protected class StorageOpenEvent : DomainEvent
        {
        }

        /// <summary>
        /// Holds a StorageLocatorEvent, giving access to its Locator and OmitManifest values
        /// through one reference.
        /// </summary>
        protected class StorageConnectLocatorEvent : DomainEvent
        {
            /// <summary>
            /// Event to be connected.
            /// </summary>
            public readonly StorageLocatorEvent E;

            public StorageConnectLocatorEvent(StorageLocatorEvent e) => E = e;
        }

        /// <summary>
        /// Opens a storage by using the given storage locator.
        /// </summary>
        protected class StorageLocatorEvent : DomainEvent
        {
            public readonly StorageLocator Locator;
            public readonly bool OmitManifest;

            /// <summary>
            /// Tuple assignment sets both fields at once; OmitManifest is false unless the caller
            /// passes true.
            /// </summary>
            public StorageLocatorEvent(StorageLocator locator, bool omitmanifest = false) => (Locator, OmitManifest) = (locator, omitmanifest);

            public override string ToString() => base.ToString() + "(" + Locator + ")";
        }

        protected class StorageFailedEvent : ErrorEvent
        {
            /// <summary>
            /// Accepts only an InvalidOperationException, which is narrower than the Exception type
            /// that ErrorEvent otherwise takes.
            /// </summary>
            public StorageFailedEvent(InvalidOperationException error) : base(error)
            { }
        }
        #endregion
    }
}
