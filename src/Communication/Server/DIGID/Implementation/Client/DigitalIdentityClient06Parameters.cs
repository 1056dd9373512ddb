/*
 * Sixth layer, which turns a caller's credential request object into the matching state-machine
 * event. AssignParameter queues one event per request type. For all but the activation-options
 * request, it blocks until the event completes and then checks the outcome, so the caller sees the
 * handler's exception. Token-verification requests are first converted into an authentication-data
 * object.
 */
using QUASADEX;
using QUASADEX.Commands.Security.Credentials;
using QUASADEX.Extensions;
using QUASADEX.Interfaces.Converter;
using System;
using Communication.Server.DIGID.Exceptions;
using Common;

namespace Communication.Server.DIGID.Implementation.Client
{
    internal abstract class DigitalIdentityClient06Parameters : DigitalIdentityClient05UserIndication
    {
        // initialization

        protected DigitalIdentityClient06Parameters(IExecutionTarget target) : base(target)
        {
            return;
        }

        // helpers

        protected void AssignParameter(object parameter)
        {
            // Passed false, the opposite of AddUserIndication, because this method queues events
            // and then waits for them.
            ValidateEventProcessing(false);


            // A null parameter is ignored rather than rejected.
            if (parameter == null)
            {
                return;
            }

            if (parameter is CredentialPasswordChallengeRequest cc)
            {
                // assign commitment
                try
                {
                    // Checked here so that a missing commitment fails before any event is queued;
                    // it is still wrapped below like any handler failure.
                    if (cc.Commitment == null)
                    {
                        throw new ArgumentException("E2625-19: digital-identity commitment parameter required.");
                    }

                    QueueEvent(new DigitalIdentityClient00Abstract.CreateChallengeEvent(cc.Commitment)).WaitAndValidate();

                    return;
                }
                catch (Exception x)
                {
                    // Every failure in this branch, whether from the null check or from the
                    // challenge handler, reaches the caller as DigitalIdentityClientException with
                    // the cause as its inner exception.
                    throw new DigitalIdentityClientException("E2111-11: digital-identity commitment was not accepted.", x);
                }
            }

            if (parameter is CredentialPasswordVerifyRequest pc)
            {
                // assign verifier

                QueueEvent(new DigitalIdentityClient00Abstract.PasswordVerifyEvent(pc.Verifier)).Wait().ValidateSuccess();

                return;
            }

            // Only the activation-options request is queued without waiting, so its indication may
            // not be stored yet when AssignParameter returns.
            if (parameter is CredentialActivateOptionsRequest ao)
            {
                // show activation options            

                QueueEvent(new DigitalIdentityClient00Abstract.UserIndicationEvent(new CredentialActivationCodeSupportedIndication()));

                return;
            }

            if (parameter is CredentialActivateBeginRequest bc)
            {
                // assign activate begin

                QueueEvent(new DigitalIdentityClient00Abstract.ActivateBeginEvent(bc)).WaitAndValidate();
               
                return;
            }

            if (parameter is CredentialActivateConfirmRequest cc1)
            {
                // assign activate confirm

                QueueEvent(new DigitalIdentityClient00Abstract.ActivateConfirmEvent(cc1)).WaitAndValidate();

                return;
            }

            if (parameter is CredentialSessionCommitmentRequest sc)
            {
                QueueEvent(new DigitalIdentityClient00Abstract.SessionCommitmentEvent(sc)).WaitAndValidate();

                return;
            }

            if (parameter is CredentialTokenVerifyRequest tc)
            {
                AssignTokenVerifyParameter(tc);

                return;
            }

            // Any other request type is refused.
            throw new ArgumentException("E2109-29: unable to process parameter [" + parameter + "].");
        }

        private void AssignTokenVerifyParameter(CredentialTokenVerifyRequest parameter)
        {
            // convert command to authentication data object

            object input = parameter.Authentication;

            // The context exists only for the conversion and is disposed before the event is
            // queued.
            using (var context = Target.CreateContext())
            {
                // process input to authentication data object - relate eventual timestamp to local UTC-based timestamp object

                input = ObjectFactory.GetService<ICredentialConverter>().ConvertToAuthenticationData(context, input);
            }

            // process authentication data object

            QueueEvent(new DigitalIdentityClient00Abstract.VerifyTokenEvent(input)).Wait().ValidateSuccess();
        }
    }
}
