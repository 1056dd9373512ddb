using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces;
using QUASADEX.Trust.Abstract;

namespace QUASADEX.Trust.Evidences
{ 
    /// <summary>
    /// Defines catalog search based searching evidence.
    /// </summary>
    internal class CatalogEvidence : EvidenceReferrer
    {
        /// <summary>
        /// The item is not stored; only the scope reaches the base.
        /// </summary>
        public CatalogEvidence(CatalogResultItemHeader item, ITrustScope scope)
            : base(scope)
        {
        }
    }
}
