/*
 * Defines the abstract base for principal handles: nested state and event classes, plus the shared
 * members that every concrete handle builds on. A principal's condition is tracked in four
 * separate state hierarchies: overall principal state, certificate freshness, name trust and
 * domain binding. Each state value compares equal to another by runtime type alone. Work is
 * expressed as event objects passed to the abstract QueueEvent, and some waitable events carry
 * writable result fields (Result, Resolution) for the handler to fill. Derived classes supply the
 * state storage, the event processing and most public operations. This base adds derived flags
 * such as IsReady and IsFresh, trace switches, logging helpers and the non-group behaviour of the
 * membership calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Common;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Identity;
using QUASADEX.Identity.Abstract;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Trust;
using Security;
using QUASADEX.Diagnostics;

namespace QUASADEX.Security.Principals
{
    /// <summary>
    /// All principal handles have this abstract base class.
    /// </summary>
    [Common.IncludeType(typeof(Extensions.ITrustCollectionExtensions))]
    public abstract partial class PrincipalHandle000Abstract: QUASADEX.Handles.Handle, IPrincipalHandle
    {
        /// <summary>
        /// Root of every state hierarchy below. Equality is by runtime type alone, so states behave
        /// like enum values: two Accepted instances holding different AcceptStatement objects
        /// compare equal, and so do two Failed instances with different errors. Code that needs the
        /// payload must cast and read it, not compare.
        /// </summary>
        protected abstract class StateBase
        {
            /// <summary>
            /// Prints just the class name, e.g. "DomainBind", so traces show which state is current
            /// without its payload.
            /// </summary>
            public override string ToString()
            {
                return this.GetType().Name;
            }

            public override bool Equals(object obj)
            {
                // Requires an exact type match, not assignability, so an Accepted never equals an
                // Untrusted even though both are ready states. A null argument gives false.
                if (obj != null) return this.GetType() == obj.GetType();
                else return false;
            }

            public override int GetHashCode()
            {
                // Hashes the Type so the hash agrees with Equals; every instance of one state
                // class shares one hash.
                return this.GetType().GetHashCode();
            }

            public static bool operator ==(StateBase a, StateBase b)
            {
                // Checks null by reference first, because calling a.Equals on a null a would
                // throw. null == null is true, and null == any state is false.
                if (ReferenceEquals(a, null)) return ReferenceEquals(b, null);
                return a.Equals(b);
            }

            public static bool operator !=(StateBase a, StateBase b)
            {
                // Written in terms of == so that both operators keep the same null handling.
                return !(a == b);
            }
        }

        /// <summary>
        /// Base of the main lifecycle states; the handle's State property returns one of these.
        /// </summary>
        protected abstract class PrincipalState: StateBase
        {
        }

        /// <summary>
        /// Groups the states in which validation work is under way (Preparing, DomainBind,
        /// Revalidating), so one type check covers all three.
        /// </summary>
        protected abstract class ValidatingPrincipalState: PrincipalState
        {
        }

        /// <summary>
        /// Groups the settled states (Accepted, Untrusted, Failed). Error is null here by default;
        /// among these, only Failed overrides it, and the outer Error property reads it through
        /// this type.
        /// </summary>
        protected abstract class ReadyPrincipalState: PrincipalState
        {
            public virtual Exception Error
            {
                get { return null; }
            }
        }

        protected class Initial: PrincipalState
        {
        }

        protected class Connecting: PrincipalState
        {
        }

        protected class UnknownPrincipal: PrincipalState
        {
        }

        protected class Preparing: ValidatingPrincipalState
        {
        }

        protected class DomainBind: ValidatingPrincipalState
        {
            /// <summary>
            /// The accept statement carried while the domain binding step runs.
            /// </summary>
            public readonly AcceptStatement Accept;

            public DomainBind(AcceptStatement accept)
            {
                this.Accept = accept;
            }
        }

        protected class Accepted: ReadyPrincipalState
        {
            /// <summary>
            /// Accept statement kept once the principal is accepted; IsReady is true only in this
            /// state.
            /// </summary>
            public readonly AcceptStatement S;

            public Accepted(AcceptStatement accept)
            {
                this.S = accept;
            }
        }

        protected class Untrusted: ReadyPrincipalState
        {
        }

        protected class Revalidating: ValidatingPrincipalState
        {
        }

        /// <summary>
        /// The only ready state that carries an error; IsFailed tests for exactly this class.
        /// </summary>
        protected class Failed: ReadyPrincipalState
        {
            /// <summary>
            /// Replaces the base null with the exception given at construction, which is itself
            /// null if null was passed in.
            /// </summary>
            public override System.Exception Error
            {
                get;
            }

            public Failed(System.Exception error)
            {
                this.Error = error;
            }
        }

        /// <summary>
        /// Root of the freshness hierarchy, read through the abstract Freshness property.
        /// </summary>
        protected abstract class FreshnessState : StateBase
        {
        }

        /// <summary>
        /// Freshness not yet known: either never asked for (NotRequested) or asked for and still
        /// awaiting an outcome (RequestInProgress).
        /// </summary>
        protected abstract class UnknownFreshness : FreshnessState
        {
        }

        /// <summary>
        /// Freshness with an outcome. Status holds the result object: a CertificateFresh stereotype
        /// for Fresh, the passed value for Revoked, and null for RefreshLater, NoFreshness and
        /// UnavailableFreshness.
        /// </summary>
        protected abstract class DecidedFreshness : FreshnessState
        {
            public readonly object Status;

            public DecidedFreshness(object status)
            {
                this.Status = status;
            }
        }

        /// <summary>
        /// Decided outcomes that are not fresh. RefreshLater is decided but sits outside this
        /// group, so a test for UnFresh does not match it.
        /// </summary>
        protected abstract class UnFresh: DecidedFreshness
        {
            public UnFresh(object status): base(status)
            {
            }
        }

        protected class NotRequested : UnknownFreshness
        {
        }

        /// <summary>
        /// Also implements IFreshnessInProgress, so code holding only that interface can recognise
        /// a pending request.
        /// </summary>
        protected class RequestInProgress : UnknownFreshness, IFreshnessInProgress
        {
        }

        protected class Fresh : DecidedFreshness
        {
            /// <summary>
            /// IsFresh is true only for this class, never for another decided state.
            /// </summary>
            public Fresh(): base(new StereoTypes.CertificateFresh())
            {
            }
        }

        protected class RefreshLater : DecidedFreshness
        {
            /// <summary>
            /// Decided without a status; it counts neither as fresh nor as UnFresh.
            /// </summary>
            public RefreshLater(): base(null)
            {
            }
        }

        protected class NoFreshness : UnFresh
        {
            public NoFreshness(): base(null)
            {
            }
        }

        protected class UnavailableFreshness : UnFresh
        {
            /// <summary>
            /// The exception that made freshness unavailable, kept apart from Status, which stays
            /// null.
            /// </summary>
            public System.Exception Error
            {
                get;
            }

            public UnavailableFreshness(Exception ex): base(null)
            {
                this.Error = ex;
            }
        }

        protected class Revoked : UnFresh
        {
            /// <summary>
            /// Status keeps the revocation result object that was passed in.
            /// </summary>
            public Revoked(object status): base(status)
            {
            }
        }

        /// <summary>
        /// Root of the name trust hierarchy, read through SName.
        /// </summary>
        protected abstract class NameState: StateBase
        {
        }

        /// <summary>
        /// Name validation has finished, with TrustedName or UnTrustedName as the outcome.
        /// </summary>
        protected abstract class CompletedNameState: NameState
        {
        }

        protected class UnvalidatedName: NameState
        {
        }

        protected class ValidatingName: NameState
        {
        }

        protected class TrustedName: CompletedNameState
        {
        }

        protected class UnTrustedName: CompletedNameState
        {
        }

        /// <summary>
        /// Root of the domain hierarchy, read through DState.
        /// </summary>
        protected abstract class DomainState: StateBase
        {
        }

        /// <summary>
        /// Domain states that know the domain's specifier but may not yet hold a handle for it.
        /// </summary>
        protected abstract class QualifiedDomainState : DomainState
        {
            public DomainSpecifier Name
            {
                get;
            }

            protected QualifiedDomainState(DomainSpecifier name)
            {
                this.Name = name;
            }
        }

        /// <summary>
        /// Domain states that hold a domain handle. The specifier is taken from handle.Specifier,
        /// so the handle must be non-null at construction.
        /// </summary>
        protected abstract class HandleDomainState : QualifiedDomainState
        {
            public IDomainHandle Domain
            {
                get;
            }

            protected HandleDomainState(IDomainHandle handle): base(handle.Specifier)
            {
                this.Domain = handle;
            }
        }

        /// <summary>
        /// Domain not yet examined; carries no specifier.
        /// </summary>
        protected class UnvalidatedDomain : DomainState
        {
        }

        /// <summary>
        /// Settled state for a principal without a domain; carries no specifier.
        /// </summary>
        protected class NoDomain : DomainState
        {
        }

        /// <summary>
        /// DomainPending, DomainLookup and DomainValidate implement IPendingDomainState, marking
        /// the stages in which the domain is still being worked out.
        /// </summary>
        protected class DomainPending : QualifiedDomainState, IPendingDomainState
        {
            public DomainPending(DomainSpecifier name) : base(name)
            {
            }
        }

        protected class DomainLookup : QualifiedDomainState, IPendingDomainState
        {
            public DomainLookup(DomainSpecifier name) : base(name)
            {
            }
        }

        protected class DomainValidate : HandleDomainState, IPendingDomainState
        {
            public DomainValidate(IDomainHandle handle) : base(handle)
            {
            }
        }

        protected class DomainUnavailable : HandleDomainState
        {
            /// <summary>
            /// Built from the DomainValidate step before it, reusing that step's handle and
            /// specifier rather than taking a new handle.
            /// </summary>
            public DomainUnavailable(DomainValidate previous) : base(previous.Domain)
            {
            }
        }

        protected class BoundDomain : HandleDomainState
        {
            /// <summary>
            /// Settled state holding the bound domain handle.
            /// </summary>
            public BoundDomain(IDomainHandle handle) : base(handle)
            {
            }
        }
    }

    public abstract partial class PrincipalHandle000Abstract: QUASADEX.Handles.Handle, IPrincipalHandle
    {
        /// <summary>
        /// Base of events with no waiting mechanism; ToString gives the class name for traces.
        /// </summary>
        protected abstract class PrincipalEvent
        {
            public override string ToString() => GetType().Name;
        }

        /// <summary>
        /// Base of events built on WaitableEvent, used where a caller may wait for the event's
        /// completion.
        /// </summary>
        protected abstract class PrincipalWaitableEvent: WaitableEvent
        {
            public override string ToString() => GetType().Name;
        }

        protected class InitializeEvent: PrincipalEvent
        {
        }

        protected class ShutdownEvent: PrincipalEvent
        {
        }

        protected class RefreshEvent : PrincipalWaitableEvent
        {
            /// <summary>
            /// Refresh options for this request; ToString appends them in parentheses after the
            /// class name.
            /// </summary>
            public readonly QUASADEX.Interfaces.PrincipalRefreshOption Options;

            public RefreshEvent(PrincipalRefreshOption options)
            {
                this.Options = options;
            }

            public override string ToString()
            {
                return base.ToString() + "(" + this.Options.ToString() + ")";
            }
        }

        protected class RequestFreshnessEvent: PrincipalEvent
        {
            /// <summary>
            /// Passed on to freshness request processing; what forcing does is decided by the
            /// derived handler.
            /// </summary>
            public readonly bool Force;

            public RequestFreshnessEvent(bool force)
            {
                this.Force = force;
            }
        }

        protected class FreshnessResolutionEvent: PrincipalEvent
        {
            public ResolutionStatement Resolution
            {
                get;
            }

            public FreshnessResolutionEvent(ResolutionStatement resolution)
            {
                // Rejects null up front, because ToString and the handlers read the resolution's
                // members.
                if (resolution == null) throw new ArgumentNullException();

                this.Resolution = resolution;
            }

            public override string ToString() => base.ToString() + "(" + this.Resolution.GetType().Name + ")";
        }

        protected class FreshnessUnavailableEvent: PrincipalEvent
        {
            public readonly Exception Error;

            public FreshnessUnavailableEvent(Exception error)
            {
                this.Error = error;
            }
        }

        protected class GetInformationEvent: PrincipalWaitableEvent
        {
            public readonly object Format;
            public readonly object Identifier;
            public readonly string Instance;

            /// <summary>
            /// Not set by the constructor; it stays null until the handler fills it.
            /// </summary>
            public object[] Result;

            public GetInformationEvent(object identifier, string instance, object format)
            {
                this.Format = format;
                this.Identifier = identifier;
                this.Instance = instance;
            }
        }

        protected class QueryInformationEvent: PrincipalEvent
        {
            public readonly IInformationEntry Entry;

            public QueryInformationEvent(IInformationEntry entry)
            {
                this.Entry = entry;
            }

           /// <summary>
           /// Formats as the entry's key class name, so Entry and its Key must be non-null whenever
           /// the event is traced.
           /// </summary>
           public override string ToString() => base.ToString() + "(" + this.Entry.Key.Class.Name + ")";
        }

        protected class PopulateRequestEvent: PrincipalWaitableEvent
        {
            public readonly object Kind;

            public PopulateRequestEvent(object kind)
            {
                this.Kind = kind;
            }
        }

        /// <summary>
        /// Carries no payload; completing the event is the only signal it gives.
        /// </summary>
        protected class WaitReadyEvent: PrincipalWaitableEvent
        {
            public WaitReadyEvent()
            {
            }
        }

        protected class SetTrustEvent: PrincipalWaitableEvent
        {
            public readonly object Argument;
            
            /// <summary>
            /// Outcome of setting trust, written by the handler; false until then.
            /// </summary>
            public bool Result;

            public SetTrustEvent(object argument)
            {
                this.Argument = argument;
            }
        }

        protected class InvalidateTrustEvent: PrincipalEvent
        {
            public InvalidateTrustEvent()
            {
            }
        }

        protected class QualifyTrustEvent: PrincipalWaitableEvent
        {
            public readonly object Intent;

            /// <summary>
            /// Not set by the constructor, so it starts false.
            /// </summary>
            public bool NoDomainWait;

            public ResolutionStatement Resolution;

            public QualifyTrustEvent(object intent)
            {
                this.Intent  =intent;
            }

            public override string ToString() => base.ToString() + "(" + Intent?.ToString() + ")";

            /// <summary>
            /// Stores the resolution before completing the base with null, so a caller released by
            /// that completion already finds Resolution set.
            /// </summary>
            public void Complete(ResolutionStatement resolution)
            {
                this.Resolution = resolution;
                base.Complete(null);
            }
        }

        protected class ValidateTrustEvent: PrincipalEvent
        {
            public ValidateTrustEvent()
            {
            }
        }

        protected class VerifyTrustPerformedEvent: PrincipalEvent
        {
            public VerifyTrustPerformedEvent()
            {
            }
        }

        protected class ReportNameTrustEvent: PrincipalEvent
        {
            public readonly ResolutionStatement Resolution;

            /// <summary>
            /// Computed on every read from Resolution.IsAccepted(), so Resolution must be non-null
            /// here, although ToString tolerates a null one.
            /// </summary>
            public bool IsTrustedName => Resolution.IsAccepted();

            public ReportNameTrustEvent(ResolutionStatement resolution)
            {
                this.Resolution = resolution;
            }

            public override string ToString() => base.ToString() + "(" + this.Resolution?.ToString() + ")";
        }

        protected class DomainLookupEvent: PrincipalEvent
        {
            public DomainLookupEvent()
            {
            }
        }

        protected class DomainConditionSatisfiedEvent: PrincipalEvent
        {
            /// <summary>
            /// Type of the satisfied domain condition, and the error that came with it, if any.
            /// </summary>
            public readonly Type Condition;
            public readonly Exception Error;

            public DomainConditionSatisfiedEvent(Type condition, Exception error)
            {
                this.Condition = condition;
                this.Error = error;
            }
        }

        protected class DomainWaitEvent: PrincipalEvent
        {
            /// <summary>
            /// The pending object and the domain condition that the wait is for.
            /// </summary>
            public readonly object Pending;
            public readonly DomainCondition Condition;

            public DomainWaitEvent(object pending, DomainCondition condition)
            {
                this.Pending = pending;
                this.Condition = condition;
            }
        }

        protected class BindDomainEvent: PrincipalEvent
        {
            public readonly IDomainHandle Domain;
            public readonly Exception Error;

            public BindDomainEvent(IDomainHandle domain, Exception error)
            {
                this.Domain = domain;
                this.Error = error;
            }

            public override string ToString()
            {
                var s = base.ToString();
                // Shows the error when one is present and otherwise the domain; when both are set,
                // the error wins.
                var o = Error ?? (object)Domain;
                return s + "(" + o + ")";
            }
        }

        protected class DomainStateChangedEvent: PrincipalEvent
        {
            public DomainStateChangedEvent()
            {
            }
        }

        protected class EvidenceInquiryEvent: PrincipalWaitableEvent
        {
            /// <summary>
            /// Trust collection event arguments passed through to evidence handling.
            /// </summary>
            public readonly TrustCollectionEventArgs Argument;

            public EvidenceInquiryEvent(TrustCollectionEventArgs e)
            {
                this.Argument = e;
            }
        }

        protected class ConclusionEvent: PrincipalEvent
        {
            public readonly ResolutionStatement Resolution;

            public ConclusionEvent(ResolutionStatement resolution)
            {
                this.Resolution = resolution;
            }
        }

        protected class SetDisplayNameEvent: PrincipalEvent
        {
            /// <summary>
            /// Whether the title came from an announcement or an assignment; see DisplayNameOrigin.
            /// </summary>
            public DisplayNameOrigin Which;
            public TitleElement Title;

            public SetDisplayNameEvent(TitleElement title, DisplayNameOrigin origin)
            {
                this.Title = title;
                this.Which = origin;
            }

            public override string ToString()
            {
                return base.ToString() + "(" + this.Which.ToString() + ", " + this.Title?.ToString() + ")";
            }
        }

        protected class DisplayNameChangedEvent: PrincipalEvent
        {
            public DisplayNameChangedEvent()
            {
            }
        }

        protected class InvalidateInformationEvent: PrincipalEvent
        {
            /// <summary>
            /// Type of the information to invalidate.
            /// </summary>
            public readonly Type Class;

            public InvalidateInformationEvent(Type type)
            {
                this.Class = type;
            }
        }

        /// <summary>
        /// A waitable event with no payload; completion alone reports the outcome to a waiting
        /// caller.
        /// </summary>
        protected class OpenRemoteEvent: PrincipalWaitableEvent
        {
            public OpenRemoteEvent()
            {
            }
        }

        protected class OpenErrorEvent: PrincipalEvent
        {
            public readonly Exception Error;

            public OpenErrorEvent(Exception error)
            {
                this.Error = error;
            }
        }

        protected class NotifyTriggerEvent: PrincipalEvent
        {
            public NotifyTriggerEvent()
            {
            }
        }

        protected class InvalidateFreshnessEvent : PrincipalEvent
        {
            public InvalidateFreshnessEvent()
            {
            }
        }
    }

    public abstract partial class PrincipalHandle000Abstract: QUASADEX.Handles.Handle, QUASADEX.Interfaces.IPrincipalHandle
    {
        /// <summary>
        /// Source of a display name, carried by SetDisplayNameEvent and shown in its ToString.
        /// </summary>
        protected enum DisplayNameOrigin
        {
            Announcement,
            Assignment
        }

        public abstract string AssignedName
        {
            get;
            set;
        }

        public abstract ICertificate Certificate
        {
            get;
        }

        public abstract string DisplayName
        {
            get;
        }

        /// <summary>
        /// Current freshness state; IsFresh reads it.
        /// </summary>
        protected abstract FreshnessState Freshness
        {
            get;
        }

        public abstract IDomainHandle Domain
        {
            get;
        }

        /// <summary>
        /// Current domain state, one of the DomainState classes above.
        /// </summary>
        protected abstract DomainState DState
        {
            get;
        }

        public abstract bool HasPrivateKey
        {
            get;
        }

        public abstract bool IsSelfSigned
        {
            get;
        }

        public abstract bool IsTrustedName
        {
            get;
        }

        public abstract IKeyStoreHandle KeyStore
        {
            get;
        }

        public abstract DateTime LastValidated
        {
            get;
        }

        public abstract string Name
        {
            get;
        }

        public abstract string PrimaryName
        {
            get;
        }

        public abstract string QualifiedName
        {
            get;
        }

        protected abstract Common.TimerScheduler Scheduler
        {
            get;
        }

        /// <summary>
        /// Current name trust state.
        /// </summary>
        protected abstract NameState SName
        {
            get;
        }

        /// <summary>
        /// Current lifecycle state; IsReady, IsFailed and Error all read it.
        /// </summary>
        protected abstract PrincipalState State
        {
            get;
        }

        public abstract object Status
        {
            get;
        }

        public abstract ITrustCollection Trust
        {
            get;
        }

        public abstract string URI
        {
            get;
        }

        public abstract QUASADEX.Commands.StorageLocator UserStorageLocator
        {
            get;
        }

        public abstract IStorageHandle UserStorage
        {
            get;
        }

        public abstract string KeyID
        {
            get;
        }

        public abstract string DebugLineName
        {
            get;
        }

        public abstract string DebugState
        {
            get;
        }

        protected QUASADEX.Interfaces.Converter.IQualifierConverter QualifierConverter
        {
            // Returns the shared converter held by CommonConverters.
            get { return QUASADEX.Converter.CommonConverters.QualifierConverter; }
        }

        protected System.Exception Error
        {
            get
            {
                // Null unless the state is a ReadyPrincipalState; among the states shown, only
                // Failed supplies a non-null value.
                return (this.State as ReadyPrincipalState)?.Error;
            }
            
        }

        protected QUASADEX.Interfaces.Converter.IExpressionConverter ExpressionConverter
        {
            get
            {
                // Asks ObjectFactory on every access; the result is not cached here.
                return Common.ObjectFactory.CreateInstance<IExpressionConverter>();
            }
        }

        public string GroupName
        {
            get
            {
                // A single principal acts as its own group, so the group name is simply Name.
                return this.Name;
            }
        }

        public bool IsFresh
        {
            get
            {
                return Freshness is Fresh;
            }
        }

        public bool IsReady
        {
            get
            {
                // Only Accepted counts: Untrusted and Failed are settled but not ready.
                return State is Accepted;
            }
        }

        public bool IsFailed
        {
            get
            {
                return State is Failed;
            }
        }

        public IEnumerable<IPrincipalHandle> Members
        {
            get
            {
                // Builds a new one-element array on each read, holding only this handle.
                return new IPrincipalHandle[]{this};
            }
        }

        protected QUASADEX.Interfaces.Converter.IPublicationConverter PublicationConverter
        {
            // Like ExpressionConverter, it is obtained through ObjectFactory on each read and not
            // cached.
            get { return ObjectFactory.CreateInstance<IPublicationConverter>(); }
        }

        public virtual HandleShutdownPriority ShutdownPriority
        {
            get { return QUASADEX.Interfaces.HandleShutdownPriority.Default; }
        }
    }

    public abstract partial class PrincipalHandle000Abstract: QUASADEX.Handles.Handle, IPrincipalHandle
    {
        /// <summary>
        /// Hands the execution target to Handle; no state is set here, and the state properties are
        /// abstract.
        /// </summary>
        public PrincipalHandle000Abstract(IExecutionTarget target): base(target)
        {
        }
        
        protected virtual bool ShowVerbose
        {
            get
            {
                // This switch and those below are queried from ClassTrace on every read; none is
                // cached.
                return ClassTrace.IsTraceEnabled(typeof(PrincipalVerboseTraceFlag));
            }
        }

        protected bool ShowWarnings
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(PrincipalWarningsTraceFlag));
            }
        }

        protected bool ShowFreshness
        {
            get
            {
                // True if either the trust freshness flag or the Freshness stereotype flag is on.
                return ClassTrace.IsTraceEnabled(typeof(TrustFreshnessTraceFlag)) ||
                    ClassTrace.IsTraceEnabled(typeof(StereoTypes.Trust.Freshness));
            }
        }

        protected override bool ShowReferences
        {
            get
            {
                // Widens the base reference tracing with a principal-specific flag.
                return 
                    base.ShowReferences ||
                    ClassTrace.IsTraceEnabled(typeof(PrincipalHandleReferencesTraceFlag));
            }
        }

        protected virtual bool ShowState
        {
            get
            {
                // Turning on event tracing also turns on state tracing.
                return
                    ShowEvents ||
                    ClassTrace.IsTraceEnabled(typeof(PrincipalHandleStateTraceFlag));
            }
        }

        protected virtual bool ShowEvents
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(PrincipalHandleEventsTraceFlag));
            }
        }

        protected bool ShowFreshnessState
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(PrincipalHandleFreshnessStateTraceFlag));
            }
        }

        protected bool ShowIdentifiers
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(IdentityIdentifierTraceFlag));
            }
        }

        protected bool ShowInquiry
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(PrincipalInformationTraceFlag));
            }
        }

        protected bool ShowEvidence
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(TrustEvidenceTraceFlag));
            }
        }

        protected bool ShowDomain
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(PrincipalDomainTraceFlag));
            }
        }

        protected bool ShowValidation
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(PrincipalValidationTraceFlag));
            }
        }

        protected bool ShowDisplayName
        {
            get
            {
                return ClassTrace.IsTraceEnabled(typeof(PrincipalDisplayNameTraceFlag));
            }
        }

        protected bool DisableFreshness
        {
            get
            {
                // Reads the freshness check disable flag through ClassTrace, in the same way as
                // the trace switches above.
                return ClassTrace.IsTraceEnabled(typeof(PrincipalFreshnessCheckDisableFlag));
            }
        }
        
        public sealed override string ToString()
        {
            // Remote principals print as "rP" and all others as "P".
            string result = (this is IRemotePrincipalHandle) ? "rP" : "P";

            result += "(" + this.ID.ToString();
            result += ", " + this.PrimaryName;
            // T for a trusted name and A otherwise; a local handle with ID 7 and an untrusted name
            // prints as "P(7, name, A)".
            result += ", " + (this.IsTrustedName ? "T": "A");
            result += ")";

            return result;
        }
        
        /// <summary>
        /// Calls are removed unless DEBUG is defined, including the evaluation of their arguments,
        /// so other builds pay nothing for the message.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                // The header left-aligns the handle's ToString in 30 columns before the message.
                Common.Log.CreateDebug().
                    WithHeader("[{0,-30}] {1}", this, message).
                    WithData(data).
                    Submit();
            }
        }

        /// <summary>
        /// Compiled in only when VERBOSE is defined; the format and its arguments go to Log.Debug.
        /// </summary>
        [System.Diagnostics.Conditional("VERBOSE")]
        protected void Trace(string format, params object[] args)
        {
            Common.Log.Debug("[" + this?.ToString() + "] " + format, args);
        }

        /// <summary>
        /// Not conditional on a compile symbol: the ShowInquiry switch decides at run time, and the
        /// handle is padded to 50 columns.
        /// </summary>
        protected void TraceInquiry(string message)
        {
            if (this.ShowInquiry)
            {
                Common.Log.Debug("[{0,-50}] {1}", this, message);
            }
        }

        [System.Diagnostics.Conditional("VERBOSE")]
        protected void TraceTrust(string message) => Common.Log.Debug("[{0,-30}] {1}", this, message);

        /// <summary>
        /// Gated at run time by ShowValidation rather than by a compile symbol.
        /// </summary>
        protected void TraceValidation(string message)
        {
            if (this.ShowValidation)
            {
                Common.Log.Debug("[{0,-30}] {1}", this, message);
            }
        }

        /// <summary>
        /// Short form that gates on ShowWarnings.
        /// </summary>
        protected void Warning(string message, params object[] data) => Warning(ShowWarnings, message, data);

        /// <summary>
        /// Unlike Trace, this is never compiled out; the caller's condition alone decides.
        /// </summary>
        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Common.Log.CreateWarning().
                    WithHeader(message).
                    WithData(data).
                    Submit();
            }
        }
        
        public virtual object GetService(Type stype)
        {
            // Returns this for any type that the runtime class derives from or implements, and
            // null otherwise; the base offers no other service.
            if (stype.IsAssignableFrom(this.GetType()))
            {
                return this;
            }
            else return null;
        }

        public bool Shutdown()
        {
            // Only queues the event and returns false in every case; the shutdown itself is
            // carried out when the event is processed.
            this.QueueEvent(new ShutdownEvent());

            return false;
        }

        ///<inheritdoc/>
        public virtual IEnumerable<object> GetObjectCertificates()
        {
            // Iterator: Certificate is read when the sequence is enumerated, not when the method
            // is called, and exactly one value is yielded, which may be null.
            yield return Certificate;
        }
    }

    public abstract partial class PrincipalHandle000Abstract: QUASADEX.Handles.Handle, IPrincipalHandle
    {
        /// <summary>
        /// These hooks do nothing by default; derived classes override the ones they need.
        /// </summary>
        protected virtual void ProcessDisplayNameChanged(DisplayNameChangedEvent e)
        {
        }

        protected virtual void OnBeforeFreshnessRequest()
        {
        }

        protected virtual void OnFreshnessChanged(FreshnessState sold, FreshnessState snew)
        {
        }

        protected virtual void OnQueryInformation(QueryInformationEvent e)
        {
        }

        protected virtual void OnApplyInformationChanges(IInformationEntry entry)
        {
        }

        protected virtual void OnEvidenceRequired(EvidenceInquiryEvent e)
        {
        }
        
        protected virtual void OnDomainHandleStateChanged()
        {
        }

        protected virtual bool OnShutdownRequested()
        {
            // By default, shutdown is allowed to go ahead.
            return true;
        }

        public void AddMember(IPrincipalHandle member, params string[] rolenames)
        {
            // A single principal is not a group, so membership changes throw every time; Members
            // reports only the handle itself.
            throw new System.InvalidOperationException("E2181-15: principal is not a group.");
        }

        public void RemoveMember(IPrincipalHandle member, params string[] rolenames)
        {
            throw new System.InvalidOperationException("E2181-15: principal is not a group.");
        }

        public bool IsMember(object argument, params string[] rolenames)
        {
            // Also throws rather than returning false, so callers cannot use it as a plain
            // membership test.
            throw new System.InvalidOperationException("E3184-23: principal is not a group.");
        }
    }

    public abstract partial class PrincipalHandle000Abstract: QUASADEX.Handles.Handle, IPrincipalHandle, IHandleWithDisplayName
    {
        /// <summary>
        /// Explicit implementation that forwards to Handle.GetDisplayName, not to the DisplayName
        /// property.
        /// </summary>
        string IHandleWithDisplayName.GetDisplayName(IExecutionContext ec) => base.GetDisplayName(ec);
    }

    public abstract partial class PrincipalHandle000Abstract: QUASADEX.Handles.Handle, IPrincipalHandle
    {
        /// <summary>
        /// State setters and event processors that every derived class must supply.
        /// </summary>
        protected abstract void SetFreshnessState(FreshnessState snew);

        protected abstract void SetNameState(NameState snew);

        protected abstract void ProcessRefresh(RefreshEvent e);

        protected abstract void ProcessRequestFreshness(RequestFreshnessEvent e);

        protected abstract void ProcessFreshnessResolution(FreshnessResolutionEvent e);

        protected abstract void ProcessPopulateRequest(PopulateRequestEvent e);
        
        protected abstract void ProcessSetDisplayName(SetDisplayNameEvent e);

        protected abstract void ProcessBindDomain(BindDomainEvent e);
    }
    
    public abstract partial class PrincipalHandle000Abstract: QUASADEX.Handles.Handle, IPrincipalHandle
    {
        public abstract bool CheckCondition(IdentityCondition condition);

        public abstract IWebCookieCollection GetCookieContainer();

        public abstract DomainSpecifier GetHostingDomain();

        /// <summary>
        /// The reference kind defaults to the default value of PrincipalReferenceKind when it is
        /// omitted.
        /// </summary>
        public abstract IIdentityReference GetIdentityReference(PrincipalReferenceKind kind = default(PrincipalReferenceKind));

        public abstract IEnumerable<object> GetInformation(object identifier, string instance, object format);

        public abstract QUASADEX.Commands.ServiceLocator GetServiceLocator(QUASADEX.Commands.ServiceSpecifier service, object protocol);

        public abstract void InvalidateFreshness();

        public abstract void InvalidateInformation(params object[] arguments);

        public abstract void InvalidateTrust();

        public abstract IPrincipalHandle LoadCertificate(IExecutionContext ec, ICertificate argument);

        public abstract void Refresh(PrincipalRefreshOption options);

        public abstract bool SetTrust(object trust);

        public abstract void Synchronize(object context, Action action);

        public abstract void UpdateCertificate(IKeyStoreHandle ks, ICertificate certificate);

        public abstract void WaitReady();

        public abstract ISecurityPrincipal QueryPrincipal(object argument);

        /// <summary>
        /// Enqueues an event and returns it with its own type, so a caller can keep a waitable
        /// event to wait on; defer is passed to the implementation.
        /// </summary>
        protected abstract E QueueEvent<E>(E e, bool defer= false);

        protected abstract void Success(string format, params object[] args);

        protected abstract void SetDomainSpecifier(DomainSpecifier specifier);

        protected abstract bool SetDomainHandle(IDomainHandle argument);

        protected abstract bool RequireFreshness();
        
        protected abstract void RegisterSelf();
    }

    public abstract partial class PrincipalHandle000Abstract: QUASADEX.Handles.Handle, IPrincipalHandle
    {
        protected abstract void UpdateCatalogIdentifiers();

        /// <summary>
        /// The ref parameter lets the implementation replace the actor it is given.
        /// </summary>
        protected abstract bool ShouldResolve(ref ISecurityPrincipal actor);
        
        protected abstract DigestCollection GetDigestOfIdentifier(string signerqnameorkeyid);

        protected abstract void EvidenceRequired(object sender, TrustCollectionEventArgs e);

        protected abstract void AddEvidence(TrustCollectionEventArgs e, TrustStatement s);

        protected abstract bool IsDomainConditionSatisfied(DomainCondition condition);

        protected abstract bool ShouldWaitForDomainCondition(DomainCondition condition);
    }

#region Shutdown
    public abstract partial class PrincipalHandle000Abstract: QUASADEX.Handles.Handle, QUASADEX.Interfaces.IPrincipalHandle
    {
        protected abstract void ShutdownComplete();
    }
#endregion
#region Trust Event Handlers
    public abstract partial class PrincipalHandle000Abstract: QUASADEX.Handles.Handle, IPrincipalHandle
    {
        /// <summary>
        /// Handler for trust collection qualification, supplied by derived classes.
        /// </summary>
        protected abstract void OnQualifyIntercept(object sender, TrustCollectionEventArgs e);
    }
#endregion
}
