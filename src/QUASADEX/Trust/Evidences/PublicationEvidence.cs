using QUASADEX.Interfaces;
using QUASADEX.Trust.Abstract;

namespace QUASADEX.Trust.Evidences
{
    /// <summary>
    /// Presents a way to use a publication record as evidence agains trust checks for that record
    /// </summary>
    public sealed class PublicationEvidence : EvidenceReferrer
    {
        /// <summary>
        /// The record argument is accepted but not stored; only the scope reaches the base class.
        /// </summary>
        public PublicationEvidence ( IReadOnlyPublicationRecord pr, ITrustScope scope ) : base ( scope ) { }
    }
}
