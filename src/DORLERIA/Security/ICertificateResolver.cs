/*
 * Asynchronously resolves a user name to a certificate lookup result; the lookup parameters may be
 * omitted and default to null.
 */
using DORLERIA.Security.Data;
using Security.Context;
using System.Threading.Tasks;

namespace DORLERIA.Security
{
    public interface ICertificateResolver
    {
        Task<CertificateLookupResult> Lookup(string username, CertificateLookupParameters clp = null);
    }
}
