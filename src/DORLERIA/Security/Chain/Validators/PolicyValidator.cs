/*
 * Receives the chain, the policy and the shared status list from ChainBuilder; this body adds no
 * flags.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Security.Chain.Validators
{
    internal class PolicyValidator
    {

        internal static void Validate(List<X509Certificate2> chain, ChainPolicy policy, List<X509ChainStatusFlags> status)
        {
        }
    }
}
