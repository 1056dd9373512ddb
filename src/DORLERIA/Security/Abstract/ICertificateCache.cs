/*
 * Caches X.509 certificates, which are added as a batch and looked up by subject distinguished
 * name, where one name may match several certificates.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security.Abstract
{
    public interface ICertificateCache
    {
        IEnumerable<X509Certificate2> LookupBySubjectName(X500DistinguishedName dn);

        void AddToCache(IEnumerable<X509Certificate2> certs);
    }
}
