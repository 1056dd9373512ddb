/*
 * Wraps a certificate as evidence for a trust scope; only the scope is passed on, and the
 * certificate itself is not kept.
 */
using Security;
using QUASADEX.Trust.Abstract;
using QUASADEX.Interfaces;

namespace QUASADEX.Trust.Evidences
{
    /// <summary>
    /// Defines certificate evidence content.
    /// </summary>
    public class CertificateEvidence : EvidenceReferrer
    {
        public CertificateEvidence(ICertificate e, ITrustScope scope)
            : base(scope)
        {
        }
    }
}
