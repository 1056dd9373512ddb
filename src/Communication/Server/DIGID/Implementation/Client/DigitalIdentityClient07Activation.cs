/*
 * Seventh layer, which handles the activation-code path that branches off the password challenge.
 * Activate-begin is accepted only in ChallengeRequested; it decrypts the client's cryptogram with
 * the password context and moves to ActivationRequested, which keeps the previous state.
 * Activate-confirm is accepted only in ActivationRequested and verifies a code point against that
 * earlier context. Success moves to BindToAccount with the event still open. A mismatch queues a
 * not-accepted indication and completes the event without error.
 */
using QUASADEX;
using QUASADEX.Commands.Security.Credentials;
using Common;
using System;
using System.Linq;

namespace Communication.Server.DIGID.Implementation.Client
{
    internal abstract class DigitalIdentityClient07Activation : DigitalIdentityClient06Parameters
    {
        // initialization

        protected DigitalIdentityClient07Activation(IExecutionTarget target) : base(target)
        {
            return;
        }

        // event processing
        
        protected override void ProcessActivateBegin(DigitalIdentityClient00Abstract.ActivateBeginEvent e)
        {
            Exception error = null;

            try
            {
                // perform actions based on state

                if (State is DigitalIdentityClient00Abstract.ChallengeRequested p)
                {
                    // If decoding or decryption throws, the state stays ChallengeRequested and the
                    // event completes with that error.
                    ValidateActivateBegin(p, e.Parameter);

                    // The new state wraps p so that the confirm step can still reach the password
                    // context.
                    SetState(new DigitalIdentityClient00Abstract.ActivationRequested(p));
                }
                else
                {
                    throw new InvalidOperationException("E2112-10: cannot activate in state [" + State + ".]");
                }
            }
            catch(Exception x)
            {
                error = x;
            }
            // Completed on every path, with null after a successful begin.
            e.Complete(error);
        }

        protected override void ProcessActivateConfirm(DigitalIdentityClient00Abstract.ActivateConfirmEvent e)
        {
            Exception error = null;

            bool ok = false;

            try
            {
                // perform actions based on state

                if (State is DigitalIdentityClient00Abstract.ActivationRequested p)
                {
                    // Same pattern as password verification: on a mismatch, error stays null, so
                    // the event completes as a success and the state remains ActivationRequested
                    // for another try.
                    if (ValidateActivateConfirm(p, e))
                    {
                        SetState(new DigitalIdentityClient00Abstract.BindToAccount(e));
                        ok = true;
                    }
                    else
                    {
                        // NOTICE Specific to services is that they should continue.
                    }
                }
                else
                {
                    throw new InvalidOperationException("E2114-01: cannot confirm activation in state [" + State + "].");
                }
            }
            catch(Exception x)
            {
                error = x;
            }
            finally
            {
                // A successful confirm leaves completion to the BindToAccount path.
                if (!ok)
                {
                    e.Complete(error);
                }
            }
        }
        
        // helpers

        private void ValidateActivateBegin(DigitalIdentityClient00Abstract.ChallengeRequested state, CredentialActivateBeginRequest parameter)
        {
            byte[] r = null;
            byte[] s = null;

            TraceSecurity("ValidateActivateBegin", true, (object)parameter.Cryptogram);

            // The cryptogram uses the verifier layout: three header parts, a point URI in parts 3
            // to 6 whose coordinates are read from parts 5 and 6, and a scalar in part 7.
            DecodeURI(parameter.Cryptogram, parts =>
            {
                r = DecodePointFromParts(parts.Skip(3));
                s = DecodeFieldElement(parts.Skip(7).First());

            });

            // activate account

            state.Context.DecryptActivation(RequestedName, r, s);

            TraceSecurity("ValidateActivateBegin", false, (object)"activation begin accepted.");

            // Queued, so the submitted indication is stored when that event is processed.
            QueueEvent(new DigitalIdentityClient00Abstract.UserIndicationEvent(new CredentialActivationCodeSubmittedIndication()));
        }

        private bool ValidateActivateConfirm(DigitalIdentityClient00Abstract.ActivationRequested state, DigitalIdentityClient00Abstract.ActivateConfirmEvent e)
        {
            bool ok = false;

            byte[] a = null;

            // decode uri and verify activation state

            object uri = e.Parameter.Cryptogram;

            TraceSecurity("ValidateActivateConfirm", true, uri);

            // Only the point in parts 3 to 6 is read; anything from part 7 on is ignored.
            DecodeURI(uri, parts =>
            {
                a = DecodePointFromParts(parts.Skip(3));
            });

            var context = state.Previous.Context; // important: context for original password was in previous state

            // Errors from DecodeURI or VerifyActivation propagate to ProcessActivateConfirm, which
            // completes the event with them.
            if (context.VerifyActivation(RequestedName, a))
            {
                ok = true;
            }
            else
            {
                Warning($"W2112-04: activation verification [{this}] failed.");

                QueueEvent(new DigitalIdentityClient00Abstract.UserIndicationEvent(new CredentialActivationCodeNotAcceptedIndication()));
            }
            return ok;
        }
    }
}
