using System;
using System.Collections.Generic;

using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Conditions;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Common;


namespace QUASADEX.Security.Principals
{
    /// <summary>
    /// Principal handle with basic implementation of IObjectWithDomainBinding.
    /// PrincipalHandle is handling domain state changes and resolving failures
    /// due to domain offline / or unacessible.  With domain the principal is 
    /// able to resolve locations for the following functions:
    ///   Domain Service, Trust Service, Request Service, Logging Service,
    ///   Announcement Service, ...
    /// </summary>
    public abstract class PrincipalHandle025Domain : PrincipalHandle023AccessControl
    {
        /// <summary>
        /// Assigned by BindDomain event, one for PrincipalHandle instance.
        /// </summary>
        private IDomainHandle   _domain;

        /// <summary>
        /// List of condition events that need to be waited for BoundDomain
        /// state.  Thread-safety is guaranteed by single-thread processing of 
        /// the PrincipalHandle real-time queries.
        /// </summary>
        private readonly List<DomainWaitEvent>   _domainwaiters;

        /// <summary>
        /// List of satisfied conditions to avoid dup-care.
        /// </summary>
        private readonly HashSet<Type>           _satisfiedconditions;

        
        public sealed override IDomainHandle Domain
        {
            get { return _domain; }
        }

        /// <summary>
        /// Null when no domain is bound yet, or when the bound domain does not implement
        /// IObjectWithStorageBinding, because the cast goes through the null-conditional access.
        /// </summary>
        public sealed override IStorageHandle UserStorage
        {
            get { return ((IObjectWithStorageBinding)this.Domain)?.GetStorage(); }
        }

        public override StorageLocator UserStorageLocator
        {
            get { return GetUserStorageLocator(); }
        }

        public PrincipalHandle025Domain(IExecutionTarget target)
            : base(target)
        {
            // Both collections are created before the handlers are registered, so an event
            // processed by a handler never meets a null list or set.
            _domainwaiters = new List<DomainWaitEvent>();
            _satisfiedconditions = new HashSet<Type>();

            this.AddHandler<DomainLookupEvent>(ProcessDomainLookup);
            this.AddHandler<DomainConditionSatisfiedEvent>(ProcessConditionSatisfied);
            this.AddHandler<DomainStateChangedEvent>(ProcessDomainStateChanged);
            this.AddHandler<DomainWaitEvent>(ProcessDomainWait);
        }

        protected override void OnStateChanged(PrincipalState sold, PrincipalState snew)
        {
            base.OnStateChanged(sold, snew);
        }

        protected override void OnDomainStateChanged(DomainState sold, DomainState snew)
        {
            base.OnDomainStateChanged(sold, snew);

            if (snew is DomainLookup lookup)
            {
                // The lookup is queued and not run inline, so it runs later on the event thread
                // and not inside this state-change callback.
                QueueEvent(new DomainLookupEvent(), false);
            }
            else if (snew is BoundDomain bound)
            {
                // Freshness takes precedence over name validation, so a single bind starts at most
                // one of the two requests.
                if (Freshness is RefreshLater)
                {
                    // this is a proper time to request freshness
                    SetFreshnessState(new RequestInProgress());
                }
                else if (SName is ValidatingName)
                {
                    // this is proper time to request name validation
                    StartNameValidation();
                }
            }
        }

        /// <summary>
        /// Principal handle gets the domain specification from the domain state,
        /// if its available.  Non existing state results no domain specification.
        /// </summary>
        public override DomainSpecifier GetHostingDomain()
        {
            // Null for any state that is not a QualifiedDomainState, for example before a domain
            // name is known.
            return (this.DState as QualifiedDomainState)?.Name;
        }

        /// <summary>
        /// W2579-05: Sync-transaction domain lookup on the current thread.
        /// </summary>
        private void ProcessDomainLookup(DomainLookupEvent e)
        {
            IDomainHandle domain = null;
            DomainSpecifier specifier;
            Exception ex = null;

            // The context lives only for the lookup and is disposed before BindDomainEvent is
            // queued.
            using (var tmpctx = Target.CreateContext())
            {
                try 
                {
                    specifier = GetHostingDomain();
                    domain = Target.GetDomainManager().Lookup(tmpctx, specifier, true);

                    //POST:  domain reference is built

                    TraceValidation("domain " + specifier.Name.Quote() + " lookup ...");
                    SetDomainState(new DomainValidate(domain));
                    SetDomainHandle(domain);
                }
                catch (Exception exi)
                {
                    ex = exi;
                    Warning("W2579-05: principal [" + this + "] domain lookup error:\n" 
                                    + exi.ToSummaryString());
                }
            }

            // Queued on both success and failure, so the bind step always runs; in the failure
            // case domain is null and ex carries the cause.
            QueueEvent(new BindDomainEvent(domain, ex));
        }

        /// <summary>
        /// DomainWaitEvent is used to block pending event effect until 
        /// condition of domain state is met.
        /// </summary>
        private void ProcessDomainWait(DomainWaitEvent e)
        {
            bool queueunblock = true;

            // A pending domain is moved to DomainLookup first, so the check that follows still
            // sees a pending state and the waiter is held until the lookup finishes.
            if (DState is DomainPending pending)
            {
                // POST:  pending domain
                SetDomainState(new DomainLookup(pending.Name));
            }
            if (DState is IPendingDomainState)
            {
                // check if condition satisfied
                if (!_satisfiedconditions.Contains(e.Condition.GetType()))
                {
                    _domainwaiters.Add(e);
                    queueunblock = false;
                }
            }

            // When the domain is not pending, or the condition is already met, the wrapped event
            // is released without waiting.
            if (queueunblock == true)
            {
                QueueEvent(e.Pending);
            }
        }

        /// <summary>
        /// W2561-25: resurrect the given IDomainHandle to get the IBackendStorage
        /// for accessing user binary data.
        /// </summary>
        protected sealed override void ProcessBindDomain(BindDomainEvent e)
        {
            try
            {
                // if there is a valid domain
                if (e.Domain != null)
                {
                    TraceValidation("domain " + 
                                    e.Domain.Name.Quote() + 
                                    " bind " + e.Domain.ID + 
                                    " [" + e.Domain.DebugState +
                                    "] ...");

                    // Can be called twice for the same handle, once by the lookup and once here;
                    // SetDomainHandle returns false on the repeat and does not throw.
                    SetDomainHandle(e.Domain);
                }
                else
                {
                    // no domain could be looked up: leave the pending lookup state, so released
                    // waiters do not wait again, and release the queued waiters
                    if (DState is DomainLookup)
                    {
                        SetDomainState(new NoDomain());
                    }
                    SatisfyWaiters(all: true);
                }
            }
            catch (Exception exi)
            {
                Warning("W2561-25: principal [" + this + "] domain bind error [" + exi.GetType().Name + "]:", exi);
            }
        }

        /// <summary>
        /// W2579-06: Whenever the states of IDomainHandle has changed, react
        /// based on its NEW state.  The initial state of the IDomainHandle
        /// instance is actually UNKNOWN and will trigger new state events.
        /// 2018.09.23: domain handle failure should not active failure
        /// conditions for any principal handle instance.
        /// </summary>
        private void ProcessDomainStateChanged(DomainStateChangedEvent e)
        {
            OnDomainHandleStateChanged();

            // A failed domain releases every waiter, whatever its condition, so pending events are
            // not blocked forever.
            if (Domain.IsFailed)
            {
                Warning("W2579-13: principal [" + this + "] domain failed, satisfy all waiters.");
                SatisfyWaiters(all: true);
            }
        }

        protected override void ProcessValidateTrust(ValidateTrustEvent e)
        {
            base.ProcessValidateTrust(e);
            if (State is DomainBind)
            {
                TriggerConcludeAccept();
            }
        }

        /// <summary>
        /// Enqueue in the order of event process.
        /// </summary>
        private void ProcessConditionSatisfied(DomainConditionSatisfiedEvent e)
        {
            // Add returns false on a duplicate, so waiters are rescanned and a state-change event
            // is raised only once per condition type.
            if (_satisfiedconditions.Add(e.Condition))
            {
                SatisfyWaiters();
                QueueEvent(new DomainStateChangedEvent());
            }
        }
        
        /// <summary>
        /// Change a unvalidated domain reference state to DomainPending after a change is detected.
        /// </summary>
        protected override void SetDomainSpecifier(DomainSpecifier specifier)
        {
            if (DState is UnvalidatedDomain)
            {
                SetDomainState(new DomainPending(specifier));
            }
        }

        /// <summary>
        /// W2579-09: This is to react to the changes of the associated IDomainHandle.
        /// </summary>
        protected override void OnDomainHandleStateChanged()
        {
            base.OnDomainHandleStateChanged();

            if (DState is DomainValidate validate)
            {
                if (Domain.IsReady)
                {
                    // Only leaves DomainValidate once the handle reports ready or failed; any
                    // other handle state leaves the domain state unchanged.
                    SetDomainState(new BoundDomain(validate.Domain));
                }
                else if (Domain.IsFailed)
                {
                    SetDomainState(new DomainUnavailable(validate));
                }
            }
        }

        protected override sealed bool SetDomainHandle(IDomainHandle argument)
        {
            bool success = false;

            // The first non-null handle is kept; passing null before any handle is assigned is a
            // no-op that returns false.
            if (_domain == null)
            {
                if (argument != null)
                {
                    AssignDomainHandle(argument);
                    success = true;
                }
            }
            else if (_domain != argument)
            {
                throw new InvalidOperationException("E2561-27: principal [" + this + "] another domain was already assigned.");
            }

            return success;
        }

        /// <summary>
        /// W-005: Check the user settable initial state to set the domain state while assigning
        /// the domain object can trigger the local pending process.
        /// 2020.12.26: copy domain handle's trust reference.
        /// </summary>
        private void AssignDomainHandle(IDomainHandle argument)
        {
            _domain = argument;
            SetTrust(_domain.Trust);

            // POST: able to debug the assignment of IDomainHandle instance
            if (ShowValidation || ShowDomain)
            {
                Common.Log.Debug("M2561-26: principal [" + this + "] domain [" + _domain + "] assigned [{0}].", this.DebugState);
            }

            // Handle state changes are turned into queued events, so the reaction runs on the
            // principal's event thread.
            argument.StateChanged += (sender, e) => QueueEvent(new DomainStateChangedEvent());

            // Each of the three conditions later queues its own DomainConditionSatisfiedEvent,
            // keyed by the condition type.
            WaitDomainCondition(new DomainTrustAvailableCondition());
            WaitDomainCondition(new DomainManifestAvailableCondition());
            WaitDomainCondition(new DomainReadyCondition());
        }

        protected override sealed bool IsDomainConditionSatisfied(DomainCondition condition)
        {
            return _satisfiedconditions.Contains(condition.GetType());
        }

        protected override sealed bool ShouldWaitForDomainCondition(DomainCondition condition) 
        {
            return (DState is IPendingDomainState) && IsDomainConditionSatisfied(condition) == false;
        }

        /// <summary>
        /// W-005: This function starts the condtion wait process.  After the condition is met,
        /// queue a DomainConditionSatisfiedEvent to trigger pending condtion satifacation check.
        /// </summary>
        private void WaitDomainCondition(DomainCondition condition)
        {
            // The callback fires even when ex is non-null, so a condition that fails still counts
            // as satisfied.
            Domain.WaitCondition(condition, ex => QueueEvent(new DomainConditionSatisfiedEvent(condition.GetType(), ex)));
        }

        private void SatisfyWaiters(bool all = false)
        {
            // Must run on the real-time event thread, because _domainwaiters is not locked.
            ValidateEventProcessing(true);
            // Removing items while iterating forward needs the i-- so that the element shifted
            // into slot i is not skipped.
            for (int i = 0; i < _domainwaiters.Count; i++)
            {
                var waiter = _domainwaiters[i];
                if (all || IsDomainConditionSatisfied(waiter.Condition))
                {
                    _domainwaiters.RemoveAt(i);
                    i--; // maintain i index
                    QueueEvent(waiter.Pending);
                }
            }
        }

        private StorageLocator GetUserStorageLocator()
        {
            StorageLocator locator = null;

            if (Domain != null)
            {
                locator = StorageConverter.ConvertToAdapterStorageLocator(null, Domain);
            }

            return locator;
        }
    }
}
