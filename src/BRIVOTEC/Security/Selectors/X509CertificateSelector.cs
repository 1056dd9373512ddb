/*
 * Matches when the parameters' certificate hash equals the given hash string, ignoring case; a
 * null hash string is refused at construction, and a null certificate hash never matches.
 */
using System;

using Common;

using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security.Selectors
{
    internal class X509CertificateSelector : ICredentialSelector
    {
        public string CertHashString { get; }

        public X509CertificateSelector(String certhashstring)
        {
            CertHashString = certhashstring ?? throw new ArgumentNullException();
        }

        public bool IsMember(CredentialSelectionParameters argument)
        {
            return CertHashString.Equals(argument.CertificateHash, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
