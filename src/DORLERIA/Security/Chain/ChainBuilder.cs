/*
 * Builds and judges certificate chains. PathBuilder enumerates every path from the leaf to a
 * self-signed certificate using the store. Each path goes through the validators plus a trust-root
 * check and an optional revocation check, and gets its own status list. ChainResult then picks the
 * best candidate.
 */
using DORLERIA.Security.Abstract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security.Chain
{
    public class ChainBuilder
    {
        private readonly ICertificateStore _store;
        private readonly PathBuilder _pathBuilder;
        private readonly RevocationChecker _revocationChecker;

        public ChainBuilder(ICertificateStore store)
        {
            _store = store;
            _pathBuilder = new PathBuilder(store);
            _revocationChecker = new RevocationChecker();
        }

        public ChainResult Build(X509Certificate2 leaf, ChainPolicy policy)
        {
            var result = new ChainResult();

            var possiblePaths = _pathBuilder.BuildPaths(leaf, policy);

            // When no path reaches a self-signed certificate, only PartialChain is recorded on the
            // result; BestChain and BestStatus stay null, so IsValid is false.
            if (0 < possiblePaths.Count)
            {
                foreach (var path in possiblePaths)
                {
                    var candidateStatus = ValidateChain(path, policy);
                    result.Candidates.Add((path, candidateStatus));
                }

                result.SelectBestChain();
            }
            else
            {
                result.Status.Add(X509ChainStatusFlags.PartialChain);
            }

            return result;
        }

        private List<X509ChainStatusFlags> ValidateChain(
            List<X509Certificate2> chain,
            ChainPolicy policy)
        {
            // The validators all append to this one list, so a flag can appear more than once, for
            // example NotSignatureValid for each bad link.
            var status = new List<X509ChainStatusFlags>();

            // Run all validators
            DORLERIA.Security.Chain.Validators.BasicConstraintsValidator.Validate(chain, status);
            DORLERIA.Security.Chain.Validators.KeyUsageValidator.Validate(chain, status);
            DORLERIA.Security.Chain.Validators.NameConstraintsValidator.Validate(chain, status);
            DORLERIA.Security.Chain.Validators.PolicyValidator.Validate(chain, policy, status);
            Chain.SignatureValidator.Validate(chain, status);

            // The last entry is the self-signed end of the path, since PathBuilder returns only
            // such paths; it must also be a trusted root in the store.
            if (!_store.IsTrustedRoot(chain.Last()))
                status.Add(X509ChainStatusFlags.UntrustedRoot);

            // revocation handled separately
            if (policy.RevocationMode != RevocationMode.NoCheck)
            {
                _revocationChecker.Check(chain, policy, status);
            }

            return status;
        }

    }
}
