/*
 * Checks that every certificate above the leaf may act as a CA and that its path-length limit
 * holds, adding InvalidBasicConstraints at most once.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security.Chain.Validators
{
    internal static class BasicConstraintsValidator
    {
        public static void Validate(List<X509Certificate2> chain, List<X509ChainStatusFlags> status)
        {
            for (int i = 1; i < chain.Count; i++)
            {
                var cert = chain[i];
                var ext = cert.Extensions["2.5.29.19"];

                // Only the final entry may lack the extension; an intermediate without it is
                // flagged.
                if (ext is null)
                {
                    // a trust anchor (e.g. a version-1 root) may carry no basic-constraints extension
                    if (i < chain.Count - 1)
                        AddStatus(status, X509ChainStatusFlags.InvalidBasicConstraints);
                    continue;
                }

                var constraints = new X509BasicConstraintsExtension(ext, ext.Critical);

                if (!constraints.CertificateAuthority)
                {
                    AddStatus(status, X509ChainStatusFlags.InvalidBasicConstraints);
                    continue;
                }

                if (constraints.HasPathLengthConstraint)
                {
                    int intermediates = 0;
                    // Counts non-self-issued certificates between the leaf and this CA. For a
                    // chain of leaf, A, B and root where the root allows a path length of 1: at i
                    // = 3, A and B count 2, which exceeds 1 and is flagged.
                    for (int j = 1; j < i; j++)
                    {
                        if (chain[j].Subject != chain[j].Issuer) intermediates++;
                    }

                    if (intermediates > constraints.PathLengthConstraint)
                        AddStatus(status, X509ChainStatusFlags.InvalidBasicConstraints);
                }
            }
        }

        private static void AddStatus(List<X509ChainStatusFlags> status, X509ChainStatusFlags flag)
        {
            if (!status.Contains(flag)) status.Add(flag);
        }

    }
}
