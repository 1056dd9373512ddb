/*
 * Tracks whether a principal's trust information is fresh, as an event-driven state machine
 * layered on the principal handle. Refresh events are answered at once or parked in a waiter
 * queue. A request moves freshness to RequestInProgress, which starts a background task; the task
 * qualifies the principal's trust for freshness and queues a resolution or unavailable event back.
 * Parked waiters are released only when freshness is decided, the name is complete and the
 * principal is ready. The class also supplies freshness and package-publishing evidence during
 * trust collection and records when requests were made and answered.
 */
using Common.Logging;
using QUASADEX.Catalog.Operations;
using QUASADEX.Commands.Presentation;
using QUASADEX.Language.Syntax;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using Common;
using System;
using System.Linq;
using System.Threading.Tasks;
using Security.Interfaces;
using QUASADEX.Commands;
using static QUASADEX.Security.Principals.PrincipalHandle000Abstract;

namespace QUASADEX.Security.Principals
{
    public abstract class PrincipalHandle090Freshness : PrincipalHandle080Credentials, IPrincipalValidationStatus
    {
        /// <summary>
        /// Holds the refresh events whose callers are waiting. CheckIfWaitersAreComplete completes
        /// them all together, with no error, once every condition is settled.
        /// </summary>
        private readonly WaitableEventQueue<RefreshEvent> _freshnesswaiters;
        /// <summary>
        /// Both timestamps are in UTC and stay at DateTime.MinValue until the first request and the
        /// first resolution.
        /// </summary>
        private DateTime _lastrequested = new DateTime();
        private DateTime _lastresult = new DateTime();

        public PrincipalHandle090Freshness(IExecutionTarget target) : base(target)
        {
            _freshnesswaiters = new WaitableEventQueue<RefreshEvent>();
            // Unavailable and invalidate events go to the private handlers registered here; the
            // other freshness events reach this class through the sealed overrides below.
            AddHandler<FreshnessUnavailableEvent>(ProcessFreshnessUnavailable);
            AddHandler<InvalidateFreshnessEvent>(ProcessInvalidateFreshness);
            return;
        }

        void IPrincipalValidationStatus.ValidateStatus()
        {
            // With the Update option, Refresh waits until the queued refresh event completes.
            Refresh(PrincipalRefreshOption.Update);
        }

        public override void InvalidateFreshness()
        {
            // The change is queued as an event rather than applied directly, so the transition
            // happens in ProcessInvalidateFreshness on the event path.
            QueueEvent(new InvalidateFreshnessEvent());
        }

        protected sealed override void ProcessRefresh(RefreshEvent e)
        {
            bool wait = false;
            Exception error = null;
            // The update flag decides whether the caller is parked. The refresh flag decides
            // whether an already decided RefreshLater or NoFreshness state is requested again.
            bool update = (e.Options & PrincipalRefreshOption.Update) != 0;
            bool refresh = (e.Options & PrincipalRefreshOption.Refresh) != 0;
            try
            {
                // A freshness that was never requested starts a request here; OnFreshnessChanged
                // reacts to RequestInProgress by calling StartFreshnessRequest.
                if (Freshness is NotRequested)
                {
                    SetFreshnessState(new RequestInProgress());
                    wait = true;
                }
                else if (Freshness is RequestInProgress)
                {
                    wait = true;
                }
                else if (Freshness is DecidedFreshness)
                {
                    // A decided result still waits while the name is being validated, because
                    // waiters are released only after the name completes.
                    if (SName is ValidatingName)
                    {
                        wait = true;
                    }
                    else if ((Freshness is RefreshLater || Freshness is NoFreshness) & refresh)
                    {
                        SetFreshnessState(new RequestInProgress());
                        wait = true;
                    }
                }
                else
                {
                    // The exception is caught below and handed to the caller through Complete
                    // instead of propagating.
                    throw new InvalidOperationException("E2160-05: principal [" + this + "] unable to refresh in state [" + Freshness + "].");
                }
                // Without Update nobody is parked, so the event completes now even if this call
                // started a request.
                wait &= update;
                if (wait)
                {
                    _freshnesswaiters.Enqueue(e);
                }
            }
            catch (Exception ex)
            {
                Warning("W2576-05: principal [" + this + "] refresh error [" + ex.GetType().Name + "]:", ex);
                error = ex;
            }
            // Every event that was not parked completes here, carrying the caught exception or
            // null.
            if (!wait)
            {
                e.Complete(error);
            }
            return;
        }

        protected sealed override void ProcessRequestFreshness(RequestFreshnessEvent e)
        {
            // Only the first request starts work. A request that is already running or decided is
            // ignored, and any other state is reported as unhandled.
            if (Freshness is NotRequested)
            {
                SetFreshnessState(new RequestInProgress());
            }
            else if (Freshness is RequestInProgress || Freshness is DecidedFreshness)
            {
            }
            else
            {
                ReportUnhandledEvent(e);
            }
            return;
        }

        protected sealed override void ProcessFreshnessResolution(FreshnessResolutionEvent e)
        {
            // The base class applies the resolution first; the result time and a trust validation
            // event follow it.
            base.ProcessFreshnessResolution(e);
            _lastresult = DateTime.UtcNow;
            QueueEvent(new ValidateTrustEvent());
            return;
        }

        private void ProcessFreshnessUnavailable(FreshnessUnavailableEvent e)
        {
            if (Freshness is RequestInProgress)
            {
                // Only an in-progress request can become unavailable, and the error from
                // FreshnessWork is kept in the new state.
                SetFreshnessState(new UnavailableFreshness(e.Error));
            }
            else
            {
                ReportUnhandledEvent(e);
            }
            return;
        }

        private void ProcessInvalidateFreshness(InvalidateFreshnessEvent e)
        {
            // Invalidation restarts a query only from a decided state. While a request is already
            // running, the invalidation is reported as unhandled rather than queued again.
            if (Freshness is DecidedFreshness)
            {
                SetFreshnessState(new RequestInProgress());
            }
            else
            {
                ReportUnhandledEvent(e);
            }
            return;
        }

        protected override void OnEvidenceRequired(EvidenceInquiryEvent ie)
        {
            TrustCollectionEventArgs ea = ie.Argument;
            Subject subject = ea.Subject;
            ValidateEventProcessing(false);
            base.OnEvidenceRequired(ie);
            var intent = ea.Intent;
            // Freshness intents receive a catalog search result for the subject. Package
            // publishing intents receive the signed intent statements for PackagePublishing
            // already in the trust summary. Other intents receive nothing and log a warning when
            // ShowEvidence is set.
            if (intent is Freshness)
            {
                AddEvidence(ea, GetFreshnessEvidence(ea.Subject));
            }
            else if (intent is PackagePublishing)
            {
                AddEvidence(ea, new TrustCollectionStatement(Trust.Summary.GetElements().OfType<SignedIntentStatement>().Where(s => s.Intent is PackagePublishing)));
            }
            else
            {
                if (ShowEvidence) Warning("W2393-07: principal [" + this + "] did not provide evidence for [" + intent + "].");
            }
            return;
        }

        protected override void OnBeforeFreshnessRequest()
        {
            base.OnBeforeFreshnessRequest();
            _lastrequested = DateTime.UtcNow;
            return;
        }

        private TrustStatement GetFreshnessEvidence(Subject subject)
        {
            TraceValidation("catalog freshness search ...");
            TrustStatement result;
            // The search runs in its own execution context, created from the target and disposed
            // as soon as the search returns.
            using (var ec = Target.CreateContext())
            {
                result = new CertificateFreshnessSearchOperation(ec, null).WithSubject(subject).Execute();
            }
            return result;
        }

        protected override void OnStateChanged(PrincipalState sold, PrincipalState snew)
        {
            base.OnStateChanged(sold, snew);
            // Reaching the ready state may be the last condition the parked waiters need.
            if (snew is ReadyPrincipalState)
            {
                CheckIfWaitersAreComplete();
            }
            return;
        }

        protected override void OnFreshnessChanged(FreshnessState sold, FreshnessState snew)
        {
            base.OnFreshnessChanged(sold, snew);
            // Leaving RefreshLater cancels the freshness-retry timeout on the scheduler.
            if (snew is RefreshLater)
            {
                ScheduleFreshnessRefresh();
            }
            if (sold is RefreshLater)
            {
                CancelFreshnessRefresh();
            }
            // RequestInProgress, whether reached from a refresh, a request or an invalidation,
            // starts the query; reaching a decided state may release the waiters.
            if (snew is RequestInProgress)
            {
                StartFreshnessRequest();
            }
            else if (snew is DecidedFreshness)
            {
                CheckIfWaitersAreComplete();
            }
            return;
        }

        protected override void OnNameStateChanged(NameState sold, NameState snew)
        {
            base.OnNameStateChanged(sold, snew);
            if (snew is CompletedNameState)
            {
                CheckIfWaitersAreComplete();
            }
            return;
        }

        private void StartFreshnessRequest()
        {
            // A ready principal moves to Revalidating while the query runs.
            if (State is ReadyPrincipalState)
            {
                SetState(new Revalidating());
            }
            // The request time is recorded before the query, on both the enabled path and the
            // disabled path.
            OnBeforeFreshnessRequest();
            if (!DisableFreshness)
            {
                TraceValidation("freshness query starts in state [" + DebugState + "] ...");
                // The query runs on a separate task, and its outcome comes back only as a queued
                // event.
                new Task(FreshnessWork).Start();
            }
            else
            {
                TraceValidation("freshness query disabled.");
                // With freshness disabled, an IndifferentStatement is queued as the resolution, so
                // the state machine still receives a result without running a query.
                QueueEvent(new FreshnessResolutionEvent(new IndifferentStatement()));
            }
            return;
        }

        private void FreshnessWork()
        {
            ValidateEventProcessing(false);
            PrincipalEvent e;
            using (new WaitableContext(true, this))
            {
                try
                {
                    // Results are not captured, and the context is created with NoDomainWait set.
                    var options = new ExecutionOptions() { CaptureResults = false, NoDomainWait = true };
                    using (var ec = Target.CreateContext(options))
                    {
                        // Freshness is qualified for the hosting domain's name, or for null when
                        // there is no hosting domain.
                        ResolutionStatement result = Trust.Qualify(this, new Freshness(GetHostingDomain()?.Name));
                        TraceValidation("result freshness status [" + result + "].");
                        e = new FreshnessResolutionEvent(result);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception becomes a FreshnessUnavailableEvent instead of escaping the
                    // task.
                    e = new FreshnessUnavailableEvent(ex);
                }
            }
            QueueEvent(e);
            return;
        }

        private void ScheduleFreshnessRefresh()
        {
            return;
        }

        private void CancelFreshnessRefresh()
        {
            Scheduler.CancelTimeout("freshness-retry");
            return;
        }

        private void CheckIfWaitersAreComplete()
        {
            // All three conditions must hold at once. Each handler that changes one of them calls
            // this method, so whichever change comes last releases the waiters.
            if (Freshness is DecidedFreshness && SName is CompletedNameState && State is ReadyPrincipalState)
            {
                _freshnesswaiters.Complete(null);
            }
            return;
        }
    }
}
