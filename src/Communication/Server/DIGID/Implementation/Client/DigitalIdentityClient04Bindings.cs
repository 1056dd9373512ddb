/*
 * Fourth layer, which binds a verified client to an account. The remote-principal and password
 * managers are looked up from the target on first use and then cached. Entering BindToAccount
 * starts a background task that asks the host for a hosted identity under the requested name and
 * queues the result or the failure as an event. Back on the event path, success moves the machine
 * to Accepted. Failure moves it to AccountNotAvailable and shows the error as a user indication.
 */
using QUASADEX;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using Common;
using System;
using System.Threading.Tasks;

namespace Communication.Server.DIGID.Implementation.Client
{
    internal abstract partial class DigitalIdentityClient04Bindings : DigitalIdentityClient03Password
    {
        // our members

        private readonly Lazy<IRemotePrincipalManager> _rpm;
        private readonly Lazy<IPasswordManager> _pwm;

        // properties - internal

        protected override IRemotePrincipalManager RPM => _rpm.Value;
        protected override IPasswordManager PasswordManager => _pwm.Value;

        // initialization
        
        protected DigitalIdentityClient04Bindings(IExecutionTarget target) : base(target)
        {
            // Lazy delays each asset lookup until RPM or PasswordManager is first read. A failed
            // lookup throws NotSupportedException at that point, and Lazy rethrows the same cached
            // exception on later reads.
            _rpm = new Lazy<IRemotePrincipalManager>(AcquireRemotePrincipalManager);
            _pwm = new Lazy<IPasswordManager>(AcquirePasswordManager);
            
            return;
        }

        // event processing

        protected override void ProcessHostedIdentity(DigitalIdentityClient00Abstract.HostedIdentityEvent e)
        {
            // A hosted identity arriving in any other state is only reported as unhandled, and its
            // principal is not applied.
            if (State is DigitalIdentityClient00Abstract.BindToAccount)
            {
                SetState(new DigitalIdentityClient00Abstract.Accepted(e.Principal));
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        protected override void ProcessError(DigitalIdentityClient00Abstract.ErrorEvent e)
        {
            if (State is DigitalIdentityClient00Abstract.BindToAccount a)
            {
                // Only binding failures are handled here; errors in any other state go to the base
                // handler.
                Warning("E2159-05: client account binding for name " + RequestedName.Quote() + " in state [" + State + "] failed [" + e.Error?.GetType().Name + "]:", e.Error);

                // The exception object itself becomes the user indication.
                AddUserIndication(e.Error);

                SetState(new DigitalIdentityClient00Abstract.AccountNotAvailable(e));
            }
            else
            {
                base.ProcessError(e);
            }
        }

        // event processing - via callback

        protected override void OnStateChanged(DigitalIdentityClient00Abstract.StateBase sold, DigitalIdentityClient00Abstract.StateBase snew)
        {
            // The base callback runs first; only then is the binding task started for the new
            // state.
            base.OnStateChanged(sold, snew);

            if (snew is DigitalIdentityClient00Abstract.BindToAccount)
            {
                // Runs on a separate task so the host call does not block the event-processing
                // thread; it reports back only through queued events.
                new Task(BindToAccountWork).Start();
            }
        }

        // helpers

        private void BindToAccountWork()
        {
            // Any exception, including a failed RPM lookup, becomes an ErrorEvent, so ProcessError
            // decides the next state.
            try
            {
                // The host acquires the requested name as a hosted identity for this client.
                QueueEvent(new DigitalIdentityClient00Abstract.HostedIdentityEvent(RPM.AcquireHostedIdentity(RequestedName, RPM.HostIdentity)));
            }
            catch (Exception x)
            {
                QueueEvent(new DigitalIdentityClient00Abstract.ErrorEvent(x));
            }
        }

        private IPasswordManager AcquirePasswordManager()
        {
            // resolve password manager

            if (!Target.TryQueryAsset(new PasswordServiceManagerStereoType(), out IPasswordManager manager))
            {
                // error where we cannot resolve manager

                throw new NotSupportedException("E2109-86: digital identity client password manager is unavailable.");
            }
            return manager;
        }

        private IRemotePrincipalManager AcquireRemotePrincipalManager()
        {
            // resolve remote principal manager

            IRemotePrincipalManager rpm;

            if (!Target.TryQueryAsset(new RemotePrincipalManagerStereoType(), out rpm))
            {
                // error where we cannot resolve manager

                throw new NotSupportedException("E2109-22: DIGID unable to access remote principal manager.");
            }
            return rpm;
        }
    }
}
