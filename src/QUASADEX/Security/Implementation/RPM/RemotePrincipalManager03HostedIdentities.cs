/*
 * Turns a validated caller's request for a named hosted identity into an opened principal handle,
 * one opening at a time. ProcessAcquireHostedIdentity first consults the caller's status, then a
 * HostedStatus for that caller and name. While either status asks the request to wait it is left
 * incomplete; otherwise it is completed with the principal or an exception. HostedStartEvent
 * requests are queued and run on background tasks, and each task's continuation posts a completion
 * event that frees the slot. CreateHostedIdentity opens the identity in the manager's collection
 * for the host and caller, then checks its private key and freshness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Common;

using Security;
using Security.Exceptions;
using Security.Interfaces;

using QUASADEX.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Extensions;

using QUASADEX.Trust;
using QUASADEX.StereoTypes;

using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Commands.Identity.Locators;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Results;

namespace QUASADEX.Security.Implementation.RPM
{
    internal abstract class RemotePrincipalManager03HostedIdentities : RemotePrincipalManager02Callers
    {
        /// <summary>
        /// Hosted status per key from BuildHostedKey; the comparer treats keys that differ only in
        /// letter case as the same entry.
        /// </summary>
        private readonly Dictionary<string, HostedStatus> _hostedidentities;
        private readonly Queue<HostedStartEvent> _pending;
        /// <summary>
        /// Opening tasks not yet reported complete; a new one is started only while this set is
        /// empty.
        /// </summary>
        private readonly HashSet<Task> _acquisitionactive;

        protected RemotePrincipalManager03HostedIdentities(IHandle other) : base(other)
        {
            _hostedidentities = new Dictionary<String, HostedStatus>(StringComparer.InvariantCultureIgnoreCase);
            _pending = new Queue<HostedStartEvent>();
            _acquisitionactive = new HashSet<Task>();

            AddHandler<AcquireHostedIdentityEvent>(ProcessAcquireHostedIdentity);
            AddHandler<HostedStartEvent>(ProcessHostedStart);
            AddHandler<HostedTaskCompletedEvent>(ProcessHostedTaskCompleted);
        }

        private void ProcessAcquireHostedIdentity(AcquireHostedIdentityEvent e)
        {
            Boolean waiting = false;
            Exception exception = null;

            try
            {
                var caller = GetCallerStatus(e.Caller);

                // Waiting is checked in order, caller first and then hosted identity, so a hosted
                // status is only looked up or created once the caller no longer holds the request.
                if (caller.ShouldWaitFor(e))
                {
                    waiting = true;
                }
                else
                {
                    var hosted = GetHostedStatus(caller, e.NameRequested);

                    if (hosted.ShouldWaitFor(e))
                    {
                        waiting = true;
                    }
                    else
                    {
                        // Access granted with state available yields the principal. Granted but
                        // not available, or not granted, completes the request with a
                        // RemotePrincipalException that carries hosted.Error.
                        if (hosted.IsAccessGranted)
                        {
                            if (hosted.State == ObjectState.available)
                                e.Result = hosted.Principal;
                            else
                                throw new RemotePrincipalException("E2577-11: hosted identity unavailable.", hosted.Error);
                        }
                        else throw new RemotePrincipalException("E2627-05: remote principal access denied.", hosted.Error);
                    }
                }
            }
            catch (Exception x)
            {
                // Any failure, including the exceptions thrown above, is handed to the request
                // instead of escaping the handler.
                exception = x;
            }

            if (!waiting)
                e.Complete(exception);  // the other choice, SetException, triggers continuations to be executed on the caller's thread.  that choice could be problematic, if, for example, the continuation throws, because it would appear that the throw happened inside QueueEvent.
        }

        private void ProcessHostedStart(HostedStartEvent e)
        {
            // Starts go through the queue, so concurrent requests open one after another in
            // arrival order.
            _pending.Enqueue(e);
            FlushHosted();
        }

        private void ProcessHostedTaskCompleted(HostedTaskCompletedEvent e)
        {
            if (_acquisitionactive.Remove(e.T))
                FlushHosted();
        }

        private void FlushHosted()
        {
            // Each call starts at most one queued task, and only when none is running; the next
            // start comes from the call in the completion handler.
            if (0 < _pending.Count && _acquisitionactive.Count < 1)
            {
                var e = _pending.Dequeue();
                StartHostedTask(e);
            }
        }

        private void StartHostedTask(HostedStartEvent e)
        {
            // Created unstarted and added to the active set before Start; the continuation reports
            // completion through the event queue however the work ended.
            Task t = (new Task(() => HostedWork(e.Hosted)));
            t.ContinueWith((Task t) => QueueEvent(new HostedTaskCompletedEvent(t)));

            _acquisitionactive.Add(t);
            t.Start();
        }

        private void HostedWork(HostedStatus hosted)
        {
            ValidateEventProcessing(false);

            try
            {
                // The grant is checked again on the worker. A status without access fails with an
                // error naming the caller instead of opening anything, and any failure from
                // opening lands in SetFailed.
                if (hosted.IsAccessGranted)
                {
                    IPrincipalHandle port = CreateHostedIdentity(hosted.Name, hosted.Caller.Principal);
                    hosted.SetAvailable(port);
                }
                else throw new RemotePrincipalException("E2112-05: RPM hosted identity caller " + hosted.Caller.Principal.Name.Quote() + " was not accepted.");
            }
            catch (Exception x) { hosted.SetFailed(x); }
        }

        private class HostedTaskCompletedEvent : RPMEvent
        {
            public readonly Task T;

            public HostedTaskCompletedEvent(Task t)
            {
                this.T = t;
            }
        }

        // --hosted identities

        private HostedStatus GetHostedStatus(CallerStatus caller, string name)
        {
            // The key is built from the caller and the name as given, but a new status stores the
            // name lower-cased, so a request for "Mail" is kept as "mail".
            var key = BuildHostedKey(caller, name);

            if (!_hostedidentities.TryGetValue(key, out HostedStatus hosted))
            {
                name = name.ToLower();
                hosted = new HostedStatus(this, caller, name);
                _hostedidentities.Add(key, hosted);
            }

            return (hosted);
        }

        private IPrincipalHandle CreateHostedIdentity(string name, ISecurityPrincipal caller)
        {
            // The identity is located by name within this manager's collection and opened with
            // both the host identity and the caller identity.
            var loc = new CollectionIdentityLocator()
            {
                Name = name,
                Collection = Collection
            };

            var openr = new IdentityOpenCommand()
            {
                Locator = loc,
                HostIdentity = HostIdentity,
                CallerIdentity = caller
            };

            var port = Target.ExecuteExtract<PrincipalHandle>(openr);

            port.Refresh(PrincipalRefreshOption.Force); // PrimaryName

            // A handle without a private key is rejected before any freshness check.
            if (!port.HasPrivateKey) throw new RemotePrincipalException("E2577-12: hosted identity [" + port + "] private key unavailable.");

            // Freshness is enforced only when the primary name is qualified; an identity without
            // one passes with a warning whatever its state.
            if (port.PrimaryName.IsQualifiedName())
            {
                if (!port.IsFresh) throw new RemotePrincipalException("E2159-26: hosted identity [" + port + "] is not fresh [" + port.DebugState + "] in [" + Target + "].");
            }
            else
            {
                Log.Warning("W2754-13: hosted identity [" + port + "] is an anonymous identity, status ignored.");
            }

            // In verbose mode the caller, hosted and host lines are logged at debug severity once
            // opening succeeds.
            if (Verbose)
            {
                var data =
                    $"\n- caller {caller.GetDebugLineName()}" +
                    $"\n- hosted {port.GetDebugLineName()}" +
                    $"\n- host   {HostIdentity.GetDebugLineName()}";

                Log.CreateStatus().WithSeverity(LogSeverity.Debug).WithEventCode(this, nameof(CreateHostedIdentity)).WithHeader("M2159-19: {0}", "remote principal " + port.Name.Quote() + " access granted.")
                    .WithData(data)
                    .Submit();
            }

            return (port);
        }
    }
}
