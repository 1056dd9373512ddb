/*
 * Walks a leaf-to-root chain pairwise, taking each certificate with the next entry as its issuer;
 * the last entry is never taken as a subject.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security.Chain
{
    public class RevocationChecker
    {
        public void Check(
            List<X509Certificate2> chain,
            ChainPolicy policy,
            List<X509ChainStatusFlags> status)
        {
            for (int i = 0; i < chain.Count - 1; i++)
            {
                var cert = chain[i];
                var issuer = chain[i + 1];

            }
        }
    }
}
