/*
 * Builds three X.509 extensions (Authority Information Access, Authority Key Identifier and CRL
 * Distribution Points) as BERNode trees. Each method nests sequences, takes the outer bytes as the
 * extension value and wraps them in an X509Extension under the standard OID. The endpoints
 * delegate maps a service key, "ocsp" or "certs", to a base URI. The domain name picks the
 * per-domain .cer or .crl file under the certs base.
 */
namespace Communication.Server.DIGID.CA
{
    using System;

    using Communication.Server.DIGID.Conversion;

    using Common;

    using Security.X509;
    using Security.X500;
    using Serialization.BER;

    using System.Security.Cryptography.X509Certificates;

    internal class CertificateExtensionFactory
    {
        public static X509Extension CreateAuthorityInfoAccess(String domainname, Func<string, Uri> endpoints)
        {
            var urioscp = endpoints("ocsp");
            BERNode node;
            BERNode ocspnode;
            BERNode issuingnode;
            GeneralName ocspuri = new GeneralName(urioscp);
            // The first access description pairs the id-ad-ocsp method OID with the OCSP URI, and
            // the second pairs id-ad-caIssuers with the issuer certificate URI.
            ocspnode = BERNode.CreateSequence(BERNode.CreateObjectIdentifier("1.3.6.1.5.5.7.48.1"), ocspuri.ToNode());
            X509Extension node2;
            var urisigningcerts = endpoints("certs");
            Uri uri3 = new Uri(urisigningcerts, domainname + ".cer");
            issuingnode = BERNode.CreateSequence(BERNode.CreateObjectIdentifier("1.3.6.1.5.5.7.48.2"), new GeneralName(uri3).ToNode());

            node = BERNode.CreateSequence(ocspnode, issuingnode);

            node2 = new X509Extension("1.3.6.1.5.5.7.1.1", node.GetOuterBytes(), false);
            return node2;
        }

        public static X509Extension CreateAuthorityKeyIdentifier(X509Certificate2 issuer, bool critical = false)
        {
            var idval = issuer.GetSubjectKeyIdentifier();
            // The issuer's subject key identifier goes into one CS0P-tagged node inside a
            // sequence; critical defaults to false.
            var idnode = BERNode.CreateSequence(new BERNode(UniversalTags.CS0P, idval));
            X509Extension extension = new X509Extension("2.5.29.35", idnode.GetOuterBytes(), critical);
            return extension;
        }

        public static X509Extension CreateCRLDistributionPoints(String domainname, Func<String, Uri> endpoints)
        {
            BERNode node;
            X509Extension extension;
            GeneralName name;
            Uri uriCRL = new Uri((Uri)endpoints("certs"), domainname + ".crl");

            name = new GeneralName(uriCRL);

            // The URI name sits inside two nested CS0C nodes and then two sequences, so the list
            // holds one distribution point with one full name.
            BERNode fullnamenode = new BERNode(UniversalTags.CS0C);
            fullnamenode.Nodes.Add(name.ToNode());
            BERNode node4 = new BERNode(UniversalTags.CS0C);
            node4.Nodes.Add(fullnamenode);
            BERNode node2 = BERNode.CreateSequence(new BERNode[] { node4 });

            node = BERNode.CreateSequence(
                node2
                );

            extension = new X509Extension("2.5.29.31", node.GetOuterBytes(), false);
            return extension;
        }
    }
}
