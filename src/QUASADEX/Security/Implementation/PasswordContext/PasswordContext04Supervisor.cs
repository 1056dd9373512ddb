/*
 * Sets a user's password verification key, either at the end of activation or directly from a
 * SetPasswordEvent. Setting deletes any different key already stored under the user's name, saves
 * the new one under that name unless it is already there, drops the temporary activation label
 * from it, and logs the outcome either way. On the SetPassword path the key is derived from the
 * user name, the password and the public key of the context's identity.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Common;

using QUASADEX.Diagnostics;
using QUASADEX.Commands.Security;

using Security;

namespace                   QUASADEX.Security.Implementation.PasswordContext
{
    [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Reviewed")]
    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Reviewed")]
    public abstract class       PasswordContext04Supervisor: PasswordContext03Activation
    {
        protected override void SetPasswordVerificationKey(Key kver, string name)
        {
            bool    done = false;
            Exception exception = null;

            try
            {
                Key     inuse = Load.OpenStatic(name);
                if(inuse != null)
                {
                    // A different key under the name is deleted from the store, not just
                    // unlabelled.
                    if(ByteArrayComparer.CompareS(kver.ID, inuse.ID) != 0)
                    {
                        Load.Delete(inuse);
                    }
                    else
                    {
                        done = true;
                    }
                }
                if(!done)
                {
                    Load.Save(kver, name);
                }

                // Runs whether or not the key was saved just now, removing the temporary label
                // built from the same name.
                Load.RemoveLabel(kver, GetTemporaryLabel(name));
            }
            catch(Exception ex)
            {
                exception = ex;
                // Rethrown after being recorded, so the finally block logs it as an error with its
                // data.
                throw ex.PreserveStackTrace();
            }
            finally
            {
                Log.Create(exception == null ? LogSeverity.Information : LogSeverity.Error).
                    WithHeader("M2629-12: password manager " + Identity.Name.Quote() + " username " + name.Quote() + " password-verification-key " + kver.ID.To7String() + (exception == null ? " was set." : " was NOT set:")).
                    WithExceptionData(exception).
                    Submit();
            }
        }
        private void ProcessSetPassword(SetPasswordEvent e)
        {
            Exception   error = null;

            try
            {
                Log.Restraint("R2629-14: password supervisor access permitted?");

                // The handler does not check the context's state; the user name is encoded as
                // UTF-8 before it is hashed with the password.
                var ph1   = PasswordHashComputer.ComputePH1(e.UPN.ToUTF8(), e.Password.GetPassword());
                var pub   = Identity.GetPublicKey();
                Key kver  = PasswordStore.ComputePasswordVerificationKey(pub, ph1);

                Log.Restraint("R3790-14: kver: " + kver.ID.ToBase32());
                SetPasswordVerificationKey(kver, e.UPN);
                
            }
            catch(Exception ex)
            {
                Log.CreateWarning().
                    WithHeader("W2754-21: password context [" + this + "] set password failed:\n" + ex.ToSummaryString()).
                    WithExceptionData(ex).Submit();
                error = ex;
            }

            e.Complete(error);
        }

        public PasswordContext04Supervisor()
        {
            // Registered here because this layer defines the handler; the other handlers are
            // registered in the state layer.
            AddHandler<SetPasswordEvent>(ProcessSetPassword);
        }
    }
}
