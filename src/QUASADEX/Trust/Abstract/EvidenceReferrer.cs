/*
 * Base type for evidence that keeps the trust scope it was given; the scope may be null.
 */
using QUASADEX.Interfaces;

namespace QUASADEX.Trust.Abstract
{
    public abstract class EvidenceReferrer : IEvidenceReferrer
    {
        public ITrustScope Scope { get; }

        public EvidenceReferrer ( ITrustScope scope )
        {
            Scope = scope;
        }
    }
}
