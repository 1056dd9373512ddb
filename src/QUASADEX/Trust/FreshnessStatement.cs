using System.Collections.Generic;
using System.Linq;
using Security;
using QUASADEX.StereoTypes;
using QUASADEX.Attributes;

namespace QUASADEX.Trust
{
    /// <summary>
    /// Defines a trust freshness statement which is used to determine if an IDR can trust the revocation
    /// state of the certificate.
    /// </summary>
    [HtmlConverter("TrustStatementToHtmlConverter")]
    public abstract class FreshnessStatement : TrustStatement
    {
        /// <summary>
        /// Provides indirect evidence of freshness because CAC does not publish the private key
        /// of the authors to satisfy the trust condition.
        /// </summary>
        public CertificateStatus Status { get; private set; }

        /// <summary>
        /// All freshness statements pass null evidence, so a warning is logged unless a subclass
        /// turns the requirement off.
        /// </summary>
        public FreshnessStatement(CertificateStatus status)
            : base(null)
        {
            this.Status = status;
        }
    }

    /// <summary>
    /// Freshness for a self-signed principal; no evidence is given.
    /// </summary>
    public class SelfSignedFreshnessStatement : FreshnessStatement
    {
        /// <summary>
        /// A self-signed certificate for this principal
        /// </summary>
        public ISecurityPrincipal Subject { get; private set; }

        public SelfSignedFreshnessStatement(ISecurityPrincipal subject, CertificateStatus status)
            : base(status)
        {
            this.Subject = subject;
        }
    }

    /// <summary>
    /// Freshness of a subject as stated by a signer; either principal may be null.
    /// </summary>
    public class PrincipalFreshnessStatement : FreshnessStatement
    {
        /// <summary>
        /// The principal that is being revoked.
        /// </summary>
        public ISecurityPrincipal Subject { get; private set; }

        /// <summary>
        /// The revoking signer
        /// </summary>
        public ISecurityPrincipal Signer { get; private set; }

        public PrincipalFreshnessStatement(ISecurityPrincipal subject, ISecurityPrincipal signer, CertificateStatus status)
            : base(status)
        {
            this.Signer = signer;
            this.Subject = subject;
        }
    }

    public class SummaryFreshnessStatement : FreshnessStatement
    {
        public IEnumerable<TrustStatement> Items { get; private set; }

        public SummaryFreshnessStatement(CertificateStatus status, IEnumerable<TrustStatement> items = null) 
            : base(status)
        {
            // A null list becomes an empty list; the items are copied so later changes to the
            // source do not show.
            items = items ?? new TrustStatement[0];
            this.Items = items.ToList();
        }
    }

    public class StorageUnavailableFreshnessStatement : FreshnessStatement
    {
        public override bool IsEvidenceRequired => false;

        /// <summary>
        /// The only freshness kind that does not require evidence, so it logs no warning.
        /// </summary>
        public StorageUnavailableFreshnessStatement()
            : base(new CertificateStorageUnavailableStatus())
        {
        }
    }
}
