/*
 * Handles the first step of the exchange. From a state that accepts a commitment, it loads the
 * client's commitment as a key, creates a server protocol terminal with that commitment injected,
 * and returns the terminal's R2 result as the challenge together with the encoded manager key. On
 * success the context moves to ChallengeSent holding the terminal; any failure completes the event
 * with the error and leaves the state unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Common;

using Security;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Methods.Asymmetric;

namespace                   QUASADEX.Security.Implementation.PasswordContext
{
    [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Reviewed")]
    public abstract class       PasswordContext02SharedSecret: PasswordContext01State
    {
        protected override void ProcessGenerateChallenge(GenerateChallengeEvent e)
        {
            Exception   error = null;

            try
            {
                // Only Initial qualifies among the declared states, so a second challenge request
                // after ChallengeSent is rejected.
                if(State is ICanAcceptCommitment)
                {
                    var em      = GenerateChallengeWork(e);

                    SetState(new ChallengeSent(em));
                }
                else
                {
                    throw new InvalidOperationException("E2158-09: commitment not accepted in state [" + State + "].");
                }
            }
            catch(Exception ex)
            {
                error = ex;
            }

            e.Complete(error);
        }

        private ISecurityProtocolTerminal
                    GenerateChallengeWork(GenerateChallengeEvent e)
        {
            byte[]      encodedcommitment = e.Commitment ?? throw new ArgumentException("E2109-39: missing client commitment.");
            Key         commitment = Load.LoadKey(encodedcommitment);
            ISecurityProtocolTerminal em;

            em        = ProtocolFactory.CreateServer();

            try
            {
                em.SetParameter("InjectedCommitment", commitment);
            }
            catch(Exception ex)
            {
                // Wrapped so that the message shows the commitment in hex alongside the original
                // cause.
                throw new ApplicationException("E2111-05: failed to apply commitment " + encodedcommitment.ToHex() + ".", ex);
            }

            var         challenge = (Key)em.GetResult("R2");

            // The challenge key is exported as an uncompressed EC public key before it is handed
            // back on the event.
            e.Challenge = Load.Export(challenge, new UncompressedECPublicKey());
            e.ManagerKey = EncodedManagerKey;

            return em;
        }
    }
}
