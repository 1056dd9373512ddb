/*
 * Carries out password handling for one host principal. The key loader, protocol factory and
 * password store are fetched from the host on every access. SetPassword queues an event and waits
 * for it, and VerifyLogin checks a login against a key stored under the user's UPN. No separate
 * password manager is available, and asking for one throws.
 */
using System;
using QUASADEX.Security.Implementation.PasswordContext;
using Common;
using Security;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Passwords;
using Security.Interfaces.Principals;
using Security.Methods.Asymmetric;
using Security.Interfaces;

namespace QUASADEX.Security
{
    /// <summary>
    /// Implements (in principal-specific manner) password management procedures.
    /// </summary>
    public class PasswordContext : PasswordContext0Z, IPasswordContext
    {
        private readonly ISecurityPrincipal _host;

        protected override ISecurityPrincipal Identity => _host;

        protected override IPasswordService Manager => throw new InvalidOperationException("E2158-14: password context [" + this + "] does not support password manager.");

        protected override Key ManagerKey => Identity.GetPublicKey();

        /// <summary>
        /// Exports the host's public key in uncompressed EC form through the host's IKeyStoreLoad
        /// service.
        /// </summary>
        protected override byte[] EncodedManagerKey => Load.Export(ManagerKey, new UncompressedECPublicKey());

        protected override IKeyStoreLoad Load => _host.GetService<IKeyStoreLoad>();

        protected override ISecurityProtocolServerFactory ProtocolFactory => _host.GetService<ISecurityProtocolServerFactory>();

        protected override IPasswordStore PasswordStore => _host.GetService<IPasswordStore>();

        public PasswordContext(ISecurityPrincipal host)
        {
            _host = host ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// Offers no services of its own, so every type yields null.
        /// </summary>
        public override object GetService(Type serviceType)
        {
            return null;
        }

        public void SetPassword(string upn, IPasswordKeyHandle password)
        {
            // Blocks on WaitAndValidate, and any result of the event is discarded.
            QueueEvent(new SetPasswordEvent()
            {
                UPN = upn,

                Password = password
            }).WaitAndValidate();
        }

        public override bool VerifyLogin(string upn, byte[] r, byte[] s)
        {
            // attempt to find out if the password is stored in the local repository (this should work
            // for admin log-ins, or user password-logins, e.g. after initial node certificate installation)

            var k = Load.OpenStatic(upn);

            // When no key is stored under the UPN, the login counts as failed with a warning
            // rather than raising an error.
            if (k == null)
            {
                Warning("E2111-03: user " + upn.Quote() + " password manager " + Identity.Name.Quote() + " verification key unavailable.");

                return false;
            }

            // The host's public key, the stored key and the r and s values go to the password
            // store, which decides the outcome.
            var answer = PasswordStore.VerifyPasswordLogin(Identity.GetPublicKey(), k, r, s);

            if (!answer)
            {
                Warning("E2111-14: user " + upn.Quote() + " password verification failed.");

                return false;
            }

            return answer;
        }

        private byte[] GetPasswordManagerPublicKey()
        {
            return Load.Export(Identity.GetPublicKey(), new UncompressedECPublicKey());
        }
    }
}
