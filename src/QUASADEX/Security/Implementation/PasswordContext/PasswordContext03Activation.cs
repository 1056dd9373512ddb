/*
 * Runs the activation steps that follow a challenge. Decrypting uses the terminal's shared secret
 * and the manager key to recover the client's new password key from C1 and C2, stores it under a
 * temporary label for the user, asks the manager to send an activation code, and moves to
 * Activation. Verifying checks the client's proof against that key, the secret and the code; on
 * success the key becomes the user's password verification key and the state becomes
 * ActivationVerified. Both handlers accept only their expected state and report every failure,
 * after a warning, as the event's error.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Common;

using QUASADEX.Commands.Security;

using Security;
using Security.Interfaces.KeyStores;

namespace                   QUASADEX.Security.Implementation.PasswordContext
{
    [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Reviewed")]
    public abstract class       PasswordContext03Activation: PasswordContext02SharedSecret
    {
        protected override void ProcessDecryptActivation(DecryptActivationEvent e)
        {
            Exception           error = null;

            try
            {
                // Only ChallengeSent qualifies among the declared states, so a second decrypt
                // while in Activation is rejected.
                if(State is IAcceptActivationStart)
                {
                    DecryptActivationWork(e);
                }
                else
                {
                    throw new InvalidOperationException("E2158-10: PWD cannot start activation in state [" + State + "].");
                }
            }
            catch(Exception ex)
            {
                Warning("W4083-17: decrypt-activation failed: " + ex.Message, ex);
                error = ex;
            }

            e.Complete(error);
        }
        protected override void ProcessVerifyActivation(VerifyActivationEvent e)
        {
            Exception           error = null;

            try
            {
                if(State is Activation state)
                {
                    // A failed check returns false rather than an error, and the state stays
                    // Activation, so the client can try again with the same code.
                    e.Result = VerifyActivationWork(state, e);
                }
                else
                {
                    throw new InvalidOperationException("E2158-15: PWD cannot verify activation in state [" + State + "].");
                }
            }
            catch(Exception ex)
            {
                Warning("W4083-16: @ProcessVerifyActivation failed: " + ex.Message, ex);
                error = ex;
            }

            e.Complete(error);
        }
        private void DecryptActivationWork(DecryptActivationEvent e)
        {
            // The validated name, not the raw one, is used for the temporary label and kept as the
            // requested name in the new state.
            string  upn       = ValidateSubscriberName(e.UPN);
            var     secret    = (Key)Terminal.GetResult("Secret");
            Key     newpv     = PasswordStore.DecryptPasswordActivation(ManagerKey, secret, e.C1, e.C2);

            // The key is labelled before the code is sent; if sending throws, the state stays
            // ChallengeSent but the temporary label is already in place.
            UpdateToBePasswordKey(upn, newpv);
            
            Trace("M4086-10: activation code to " + upn.Quote() + " [" + Manager?.ToString() + "] ...");
            var                 ac  = Manager.SendActivationCode(upn);
            Trace("M4086-11: activation code " + ac + " generated for " + upn + " using key " + newpv.ID.To7String() + ".");
            // State is still ChallengeSent at this point, which satisfies the Activation
            // constructor's check on its starting state.
            SetState(new Activation(State, newpv, ac, upn));
        }

        private bool VerifyActivationWork(Activation state, VerifyActivationEvent e)
        {
            bool            result;

            Key         newpv  = state.NewPasswordKey;
            var         secret = (Key)Terminal.GetResult("Secret");
            bool        f      = PasswordStore.VerifyPasswordActivation(ManagerKey, newpv, secret, state.ActivationCode, e.PWDR1);

            if(f)
            {
                // Uses the name recorded at decrypt time, so the temporary label set then is the
                // same label the supervisor removes.
                SetPasswordVerificationKey(newpv, state.RequestedName);
                SetState(new ActivationVerified(state));
                result = true;
            }
            else
            {
                Warning("E2158-16: activation verification user " + e.UPN.Quote() + " was unsuccessful.");
                result = false;
            }

            return result;
        }
        private void    UpdateToBePasswordKey(string upn, Key newpv)
        {
            string          label;
            bool            problem = true;

            label = GetTemporaryLabel(upn);

            // Three cases: with no key under the label, the new key is saved; when a different key
            // holds it, the label is moved to the new key; when the same key already holds it,
            // nothing is written.
            Key             inuse = Load.OpenStatic(label);
            if(inuse != null)
            {
                if(ByteArrayComparer.CompareS(inuse.ID , newpv.ID) != 0)
                {
                    Trace("M4086-15: remove-label (" + inuse.ID.To7String() + ", " + label.Quote() + ") ...");
                    Load.RemoveLabel(inuse, label);
                }
                else
                {
                    problem = false;
                }
            }

            if(problem)
            {
                Trace("M4086-16: assign-label (" + newpv.ID.To7String() + ", " + label.Quote() + ") ...");
                Load.Save(newpv, label);
            }
        }

        protected static string GetTemporaryLabel(string upn)
        {
            // For example, the name user1 gives the label _user1_newpassword.
            return "_" + upn + "_newpassword";
        }

    }
}
