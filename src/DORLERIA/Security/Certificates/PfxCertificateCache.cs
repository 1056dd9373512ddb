using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using DORLERIA.Security.Abstract;

namespace DORLERIA.Security.Certificates
{
    /// <summary>
    /// Keeps certificates by subject distinguished name, each once by its hash; a lookup that
    /// finds nothing here asks the next cache, when one is given.
    /// </summary>
    public class PfxCertificateCache : ICertificateCache
    {
        private readonly Dictionary<X500DistinguishedName, Dictionary<string, X509Certificate2>> _map;

        public ICertificateCache Next { get; }

        public PfxCertificateCache(ICertificateCache next = null)
        {
            Next = next;
            _map = new Dictionary<X500DistinguishedName, Dictionary<string, X509Certificate2>>(new DistinguishedNameComparer());
        }

        public IEnumerable<X509Certificate2> LookupBySubjectName(X500DistinguishedName dn)
        {
            X509Certificate2[] result;
            lock (_map)
            {
                result = _map.TryGetValue(dn, out var entry) ? entry.Values.ToArray() : new X509Certificate2[0];
            }

            if (result.Length == 0 && Next != null)
                return Next.LookupBySubjectName(dn);

            return result;
        }

        public void AddToCache(IEnumerable<X509Certificate2> certs)
        {
            lock (_map)
            {
                foreach (var cert in certs)
                {
                    if (!_map.TryGetValue(cert.SubjectName, out var entry))
                        _map.Add(cert.SubjectName, entry = new Dictionary<string, X509Certificate2>());

                    entry[cert.GetCertHashString()] = cert;
                }
            }
        }
    }
}
