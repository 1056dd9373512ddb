/*
 * Exposes the password context as blocking calls. Each public method packs its arguments into the
 * matching event, queues it to the state machine and waits through WaitAndValidate. It then reads
 * any outputs from the same event object once the handler has filled them.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Common;

namespace                   QUASADEX.Security.Implementation.PasswordContext
{
    [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Reviewed")]
    public abstract class       PasswordContext0Z   : PasswordContext04Supervisor
    {
        public override void    GenerateChallenge(byte[]        commitment,
                                                  out byte[]    challenge,
                                                  out byte[]    managerkey)
        {
            var e = new GenerateChallengeEvent { Commitment = commitment };
            QueueEvent(e).WaitAndValidate();

            // Read only after the wait returns, since the handler writes these fields on the
            // event.
            challenge  = e.Challenge;
            managerkey = e.ManagerKey;
        }
        public override void    DecryptActivation(string   upn,
                                                  Byte[] c1,
                                                  Byte[] c2)
        {
            QueueEvent(new DecryptActivationEvent{UPN = upn, C1 = c1, C2 = c2}).WaitAndValidate();
        }
        public override bool    VerifyActivation(string upn, Byte[] pwdr1)
        {
            var e = new VerifyActivationEvent { UPN = upn, PWDR1 = pwdr1 };

            QueueEvent(e).WaitAndValidate();

            // Reflects the handler's verdict; a rejected proof comes back as false rather than as
            // an exception from the handler.
            return e.Result;
        }
    }
}
