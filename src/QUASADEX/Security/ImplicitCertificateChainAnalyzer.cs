using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Interfaces;
using QUASADEX.Extensions;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using QUASADEX.Trust.Scopes;
using QUASADEX.Trust.Statements;
using Common;
using Common.Logging;
using Security;
using Security.Interfaces.Certificates;

namespace QUASADEX.Security
{
    /// <summary>
    /// This type will analyze the chain of certificates in an ECI-certificate and create
    /// implicit trust statements that allow the holder of the certificate chain to be
    /// trusted. The problem, without this feature is that it's not possible for the
    /// code-signing certificate chain holder authority information can be derived.
    /// </summary>
    /// <remarks>
    /// This treats the issuer chain keys as the 'subject', which leads to some trouble if
    /// the innermost key is not actually the child of the issuer chain keys. eg. if the
    /// issuer chain is 'acme.com > marketing > laura' then because laura is the certificate
    /// and acme.com is the issuer, it's possible to reverse the chain of trust and say that
    /// the suject acme.com, is a child of marketing, and they may be incorrect as those
    /// intervening chain links are supposed to be individual certificates that we can examine.
    /// </remarks>
    internal class ImplicitCertificateChainAnalyzer
    {
        private IExecutionTarget Target { get; }
              

        public ImplicitCertificateChainAnalyzer(IExecutionTarget target)
        {
            Target = target ?? throw new System.ArgumentNullException();            
        }


        public void AnalyzeTrust(ICertificate certificate, System.Action<TrustStatement> add)
        {
            // Only ECI certificates carry a key chain to analyze.
            if (!certificate.TryGetService(out IECICertificate cert))
                throw new System.ArgumentException("E2438-21: implict certificate chain analyzer expected [IECICertificate].");

            // The certificate holder is taken to be the user authority (leftmost part of the certificate).
            if (!DomainConverter.TryGetDomainName(certificate.UPN, out string domain))
            {
                // A missing domain is reported only for chains longer than one. Statements are
                // still created below even when no domain was found.
                if (1 < cert.ChainLength)
                {
                    Log.Restraint("R2580-01: certificate name " + certificate.UPN.Quote() + " does not include a domain.");
                }
            }

            // unpack the chain and create identity resoltion statements.
            Key[] chainkeys = cert.GetChainKeys();
            // The last chain key is excluded, so a chain of length 3 yields statements for keys 0
            // and 1. Each key is resolved by its base-32 ID and recorded as implicitly stating
            // that the certificate's key is a child of the domain.
            for (int i = 0; i < cert.ChainLength - 1; ++i)
            {
                IdentityResolveCommand icmd = new IdentityResolveCommand();
                icmd.Name = chainkeys[i].ID.ToBase32();
                Target.ExecuteExtract(icmd, out ISecurityPrincipal parent);

                // A new referrer per iteration, each pointing at the same certificate in global
                // scope.
                IEvidenceReferrer referrer = EvidenceFactory.Create(certificate, new GlobalTrustScope());

                SignedIntentStatement sis = new SignedIntentStatement(new ImplicitSignerStatement(parent, referrer), new IsImplicitChildOf(domain), new KeyIdentifier(certificate.KeyID), null, referrer);

                add(sis);
            }
        }
    }
}
