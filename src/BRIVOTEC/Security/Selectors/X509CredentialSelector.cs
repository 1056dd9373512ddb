/*
 * Matches parameters whose key identifier equals the Base32 form of the key identifier taken from
 * the given certificate, compared ordinally.
 */
using System;
using System.Security.Cryptography.X509Certificates;

using Common;

using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security.Selectors
{
    internal class X509CredentialSelector : ICredentialSelector
    {
        public X509Certificate2 KeyCertificate { get; }
        public string KeyIdentifier => _keyid.Value;

        public X509CredentialSelector(X509Certificate2 cert)
        {
            KeyCertificate = cert;

            // Computed on the first comparison and reused for every later one.
            _keyid = new Lazy<string>(() => CubeNetSecurityConverter.GetKeyIdentifier(KeyCertificate).ToBase32());
        }

        public bool IsMember(CredentialSelectionParameters argument)
        {
            return KeyIdentifier == argument.KeyIdentifier;
        }

        private readonly Lazy<string> _keyid;
    }
}
