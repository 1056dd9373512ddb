/*
 * Ninth layer, which verifies a presented authentication token off the event thread. In
 * HostingPossible, the verify event starts a task that validates the data and checks that the
 * authenticated name equals the requested name. The task always queues a private completion event
 * carrying the original state, the event and any error. That event is accepted only if the machine
 * is still in the captured state. Then success moves to BindToAccount with the verify event still
 * open, and failure completes the verify event with the error.
 */
using QUASADEX;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using Common;
using Communication.Server.DIGID.Diagnostics;
using Communication.Server.DIGID.Exceptions;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Communication.Server.DIGID.Implementation.Client
{
    internal abstract class DigitalIdentityClient09Token : DigitalIdentityClient08Session
    {
        // initialization

        protected DigitalIdentityClient09Token(IExecutionTarget target) : base(target)
        {
            // The completion event is private to this layer, so its handler is registered here
            // rather than overridden.
            AddHandler<TokenValidateCompleteEvent>(ProcessTokenValidateComplete);

            return;
        }

        // event processing

        private void ProcessTokenValidateComplete(TokenValidateCompleteEvent e)
        {
            // Compares against the state captured when validation started, so a result arriving
            // after the state has changed is refused.
            if (State == e.State)
            {
                if (e.Error == null)
                {
                    SetState(new DigitalIdentityClient00Abstract.BindToAccount(e.E));
                }
                else
                {
                    e.E.Complete(e.Error);
                }
            }
            else
            {
                // The verify event is still completed, so a caller waiting in AssignParameter is
                // released with an error.
                e.E.Complete(new InvalidOperationException("E2163-26: cannot verify token in state [" + State + "]."));

                ReportUnhandledEvent(e);
            }
        }

        protected override void ProcessVerifyToken(DigitalIdentityClient00Abstract.VerifyTokenEvent e)
        {
            Exception error = null;

            bool ok = false;

            try
            {
                // perform actions based on state 

                if (State is DigitalIdentityClient00Abstract.HostingPossible state)
                {
                    // NOTICE-241 Presentation authentication data validation occurs in task to not interfere with machine thread.

                    new Task(() => ValidateTokenWork(state, e)).Start();

                    // Leaves the event open; the task's completion event decides how it finishes.
                    ok = true;
                }
                else
                {
                    throw new InvalidOperationException("E2163-26: cannot verify token in state [" + State + "].");
                }
            }
            catch(Exception x)
            {
                error = x;
            }
            finally
            {
                if (!ok)
                {
                    e.Complete(error);
                }
            }
        }

        /// <summary>
        /// Carries the captured state, the original verify event and any validation error back onto
        /// the event-processing path.
        /// </summary>
        private class TokenValidateCompleteEvent
        {
            public readonly DigitalIdentityClient00Abstract.HostingPossible State;
            public readonly DigitalIdentityClient00Abstract.VerifyTokenEvent E;
            public readonly Exception Error;

            public TokenValidateCompleteEvent(DigitalIdentityClient00Abstract.HostingPossible p, DigitalIdentityClient00Abstract.VerifyTokenEvent e, Exception error)
            {
                State = p;
                E = e;
                Error = error;
            }
        }

        private void ValidateTokenWork(DigitalIdentityClient00Abstract.HostingPossible state, DigitalIdentityClient00Abstract.VerifyTokenEvent e)
        {
            Exception error = null;

            try
            {
                object authenticationData = e.Authentication;

                // basic certificate validation

                Common.ObjectFactory.CreateInstance(out IAuthenticationDataValidator validator);

                // Accept throws on data the validator refuses, and that exception becomes the
                // error carried back.
                validator.Accept(authenticationData);

                // A valid token for a different name is refused; the string comparison is ordinal
                // and case-sensitive.
                if (validator.AuthenticatedName != RequestedName)
                {
                    throw new ArgumentException("E2163-29: session name invalid.");
                }
            }
            catch(Exception x)
            {
                error = x;
                return;
            }
            finally
            {
                // Runs after the return in the catch as well, so each validation task queues
                // exactly one completion event.
                QueueEvent(new TokenValidateCompleteEvent(state, e, error));
            }
        }
    }
}
