/*
 * Collects each validated path with its status flags and picks one of them as the result; Status
 * holds result-wide flags such as PartialChain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security.Chain
{
    public class ChainResult
    {
        public List<(List<X509Certificate2> Chain, List<X509ChainStatusFlags> Status)> Candidates { get; }

        public List<X509Certificate2> BestChain { get; private set; }
        public List<X509ChainStatusFlags> BestStatus { get; private set; }

        /// <summary>
        /// True only after a best chain was chosen with no flags; before SelectBestChain runs,
        /// BestStatus is null and the comparison yields false.
        /// </summary>
        public bool IsValid => BestStatus?.Count == 0;

        public List<X509ChainStatusFlags> Status { get; }

        public ChainResult()
        {
            Status = new List<X509ChainStatusFlags>();
            Candidates = new List<(List<X509Certificate2> Chain, List<X509ChainStatusFlags> Status)>();
        }

        public void SelectBestChain()
        {
            // Preference:
            // 1. Chains ending at trusted root
            // 2. Shorter chains
            // 3. Fewer errors

            var ranked = Candidates
                .OrderBy(c => c.Status.Any(s => s == X509ChainStatusFlags.UntrustedRoot)) // trusted first
                .ThenBy(c => c.Chain.Count)
                .ThenBy(c => c.Status.Count);

            // OrderBy sorts false before true, so chains without UntrustedRoot come first; a
            // trusted three-certificate chain beats an untrusted two-certificate one. First throws
            // on an empty list, and ChainBuilder calls this only after adding candidates.
            var best = ranked.First();

            BestChain = best.Chain;
            BestStatus = best.Status;
        }

    }
}
