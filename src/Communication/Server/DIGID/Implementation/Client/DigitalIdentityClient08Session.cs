/*
 * Eighth layer: once the client is Accepted, it turns a session-commitment request into an
 * identity pairing command. The command pairs the host identity with the hosted identity and
 * carries the service name and device id stored with the requested name. It uses the caller's
 * service identifier as the inviter, and its result becomes a user indication. The handler is
 * sealed, so no later layer can change this step.
 */
using QUASADEX;
using QUASADEX.Commands.Identity;
using QUASADEX.Extensions;
using Common;
using System;

namespace Communication.Server.DIGID.Implementation.Client
{
    internal abstract class DigitalIdentityClient08Session : DigitalIdentityClient07Activation
    {
        // initialization

        protected DigitalIdentityClient08Session(IExecutionTarget target) : base(target)
        {
            return;
        }

        // event processing
        // NOTICE Never override.

        protected sealed override void ProcessSessionCommitment(DigitalIdentityClient00Abstract.SessionCommitmentEvent e)
        {
            Exception error = null;

            try
            {
                // perform actions based on state

                if (State is DigitalIdentityClient00Abstract.Accepted)
                {
                    // create session commit into pairing

                    CreateSessionCommitment(e.Parameter.ServiceIdentifier);
                }
                else
                {
                    // Any other state fails the request, and the event is completed with the error
                    // below.
                    throw new InvalidOperationException("E2160-33: cannot create session commitment in state [" + State + "].");
                }
            }
            catch(Exception x)
            {
                error = x;
            }
            e.Complete(error);
        }

        // helpers

        private void CreateSessionCommitment(string sid)
        {
            var pairing = new IdentityPairingCommand()
            {
                Actor = RPM.HostIdentity,
                Action = QUASADEX.Commands.Identity.Parameters.IdentityPairingActionCode.sessioncommitment,
                Acceptor = HostedIdentity,
                ServiceName = ServiceName,
                DeviceCID = DeviceCID,
                Inviter = sid,
            };
            Trace(ShowVerbose, "M4665-11: @CreateSessionCommitment:", ObjectDebugFormatter.ToDebugString(pairing));

            // Runs synchronously on the event path; an exception here skips the indication and
            // completes the event with that error.
            Target.ExecuteExtract(out QUASADEX.Commands.Identity.Results.IdentityPairingSessionResult result, pairing);

            AddUserIndication(result);
        }
    }
}
