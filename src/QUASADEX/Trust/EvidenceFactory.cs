/*
 * Maps a raw evidence argument to an evidence referrer bound to a trust scope, choosing the
 * wrapper by the argument's runtime type. Catalog headers, publication records and certificates
 * each get their own wrapper, and anything else is refused.
 */
namespace QUASADEX.Trust
{
    using System;

    using Commands;
    using Interfaces;
    using Trust.Evidences;

    public static class EvidenceFactory
    {
        public static IEvidenceReferrer Create(object argument, ITrustScope scope)
        {
            switch (argument)
            {
                case Commands.Catalog.CatalogResultItemHeader header:
                    return new CatalogEvidence(header, scope);
                case IReadOnlyPublicationRecord record:
                    return new PublicationEvidence(record, scope);
                case global::Security.ICertificate cert:
                    return new CertificateEvidence(cert, scope);
                default:
                    {
                        // A null argument matches none of the type patterns and also ends here.
                        throw new ArgumentException($"E2438-07: TRUST evidence argument [{argument}] was not accepted.");
                    }
            }
        }
    }
}
