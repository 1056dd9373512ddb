/*
 * Tracks remote callers by key and validates each new caller on a background task. Validation is
 * serialized so that at most one task runs at a time. GetCallerStatus creates a CallerStatus on
 * first sight and queues a CallerValidateEvent. The handler queues that request while the caller
 * is still loading, and FlushCallerValidation starts it. Each task's continuation posts a
 * completion event, which frees the slot for the next request. OnCheckAccess decides access for
 * principal handles by trust intent, and for delegation it falls back to a named service
 * permission check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;

using Common;

using Security;
using Security.Interfaces;

using QUASADEX.Extensions;
using QUASADEX.Interfaces;

using QUASADEX.Trust;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Trust;

using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Results;

namespace QUASADEX.Security.Implementation.RPM
{
    internal abstract class RemotePrincipalManager02Callers : RemotePrincipalManager01State
    {
        /// <summary>
        /// Caller status keyed by the caller's KeyID, compared case-sensitively, with one entry per
        /// key created on first lookup.
        /// </summary>
        private readonly Dictionary<string, CallerStatus> _callers;
        /// <summary>
        /// Validation requests waiting in arrival order for the single running slot.
        /// </summary>
        private readonly Queue<CallerValidateEvent> _callervalidation;
        /// <summary>
        /// Tasks that have started but not yet been reported complete; a new validation starts only
        /// while this set is empty.
        /// </summary>
        private readonly HashSet<Task> _activevalidations;

        protected RemotePrincipalManager02Callers(IHandle other) : base(other)
        {
            _callers = new Dictionary<String, CallerStatus>();
            _activevalidations = new HashSet<Task>();
            _callervalidation = new Queue<CallerValidateEvent>();

            AddHandler<CallerValidateEvent>(ProcessCallerValidate);
            AddHandler<CallerStatusEvent>(ProcessCallerStatus);
            AddHandler<CallerValidationTaskCompletedEvent>(ProcessCallerValidationTaskCompleted);
        }

        private void ProcessCallerStatus(CallerStatusEvent e)
        {

        }

        private void ProcessCallerValidate(CallerValidateEvent e)
        {
            // Only callers still in the loading state are queued; an event for a caller in any
            // other state is dropped.
            if (e.Caller.State == ObjectState.loading)
            {
                _callervalidation.Enqueue(e);
                FlushCallerValidation();
            }
        }

        private void ProcessCallerValidationTaskCompleted(CallerValidationTaskCompletedEvent e)
        {
            // Remove returns false for a task this set does not hold, so only a tracked task frees
            // the slot and triggers the next flush.
            if (_activevalidations.Remove(e.T))
                FlushCallerValidation();
        }

        // --waiting

        protected CallerStatus GetCallerStatus(ISecurityPrincipal caller)
        {
            ValidateEventProcessing(true);

            // On a miss, the new status goes to OnFirstTimeCaller before it is stored, and
            // validation is queued only when Start returns true; a later call with the same KeyID
            // returns the stored object without either step.
            if (!_callers.TryGetValue(caller.KeyID, out CallerStatus callerstatus))
            {
                callerstatus = new CallerStatus(this, caller);
                OnFirstTimeCaller(callerstatus);
                _callers.Add(caller.KeyID, callerstatus);

                if (callerstatus.Start())
                    QueueEvent(new CallerValidateEvent(callerstatus));
            }

            return callerstatus;
        }

        private void ValidateWork(CallerStatus caller)
        {
            // Runs on a pool thread; a failure in SetAccepted is captured into the status instead
            // of faulting the task, and the outcome is reported back through the event queue.
            ValidateEventProcessing(false);

            try { caller.SetAccepted(); }
            catch (Exception x) { caller.SetFailed(x); }

            QueueEvent(new CallerStatusEvent(caller));
        }

        private class CallerValidationTaskCompletedEvent : RPMEvent
        {
            public readonly Task T;

            public CallerValidationTaskCompletedEvent(Task t)
            {
                this.T = t;
            }
        }

        // --trust

        private Boolean CheckTrust(IPrincipalHandle principal, Intent intentrequired)
        {
            // The target grades the principal against the intent, and only an accepted status
            // allows access; a refusal is logged with the certificate's debug text when warnings
            // are shown.
            var status = Target.QualifyTrust(principal, intentrequired);
            var accepted = status.IsAccepted();

            if (!accepted && ShowWarnings)
                Log.CreateWarning().WithHeader("W2112-05: RPM principal [{0}] intent [{1}] not accepted [{2}].", principal, intentrequired, status)
                    .WithData(principal.Certificate.ToDebugString())
                    .Submit();

            return (accepted);
        }

        private bool LookupServiceAccessPermission(IPrincipalHandle principal, string namerequested)
        {
            var result = Target.ExecuteExtract<QUASADEX.Commands.Security.Results.ServicePermissionResult>(new ServicePermissionCheckCommand() { Caller = principal, NameRequested = namerequested });
            return (result.IsGranted);
        }

        protected override Boolean OnCheckAccess(ISecurityPrincipal argument, Boolean fordelegation, string namerequested)
        {
            this.ValidateEventProcessing(false);

            Boolean allow;

            if (argument is IPrincipalHandle port)
            {
                // Forcing a refresh first means the trust checks below see current principal state
                // rather than cached state.
                port.Refresh(PrincipalRefreshOption.Force);

                // Delegation needs impersonation trust and falls back to a service permission
                // check when that trust is refused, while plain access needs only device
                // acceptance. For example, a handle accepted as a device but not for impersonation
                // is allowed when fordelegation is false; when it is true, the handle is allowed
                // only if the permission check grants it.
                if (fordelegation)
                {
                    allow = CheckTrust(port, new GeneralImpersonation());

                    if (!allow)
                    {
                        allow = Target.CheckServicePermission(this, port, new ServicePermissionSpecifier(namerequested, "ks4664", new[] { "full-access" }));
                    }
                }
                else
                {
                    allow = CheckTrust(port, new AcceptDevice());
                }
            }
            else
                allow = base.OnCheckAccess(argument, fordelegation, namerequested);

            return (allow);
        }

        private void FlushCallerValidation()
        {
            // The Count < 1 test caps running validations at one. With callers A and B queued, A
            // starts and B stays queued until A's completion event removes A's task and calls this
            // method again.
            while (0 < _callervalidation.Count && _activevalidations.Count < 1)
            {
                var e = _callervalidation.Dequeue();
                StartValidationTask(e);
            }
        }

        private void StartValidationTask(CallerValidateEvent e)
        {
            var caller = e.Caller;
            // The task is created unstarted and added to the active set before Start, so the set
            // already holds it when its completion event arrives.
            Task t = (new Task(() => ValidateWork(caller)));
            t.ContinueWith((Task t) => QueueEvent(new CallerValidationTaskCompletedEvent(t)));

            _activevalidations.Add(t);
            t.Start();
        }
    }
}
