/*
 * Builds a signed access ticket as a BER sequence from the host and client certificates and
 * returns it decoded as an IContingentAccessTicket. CreateTicket appends fields in a fixed order:
 * version 1, contingent name, client name, client public key and timestamp, then the optional
 * group names and quota, and last the signature set. AccessTicketSerializer supplies the optional
 * encodings, the signature and the final decode. Tracing for this class decides whether the new
 * ticket is logged.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Security.Data;
using Serialization.BER;
using Common;

namespace BRIVOTEC.Security
{
    public static class AccessTicketFactory
    {
        private static bool Verbose => Common
            .ClassTrace.IsTraceEnabled(typeof(AccessTicketFactory));

        public static IContingentAccessTicket CreateTicket(AccessTicketParameters p)
        {
            X509Certificate2 hostcert, clientcert;
            BERNode root;

            clientcert = p.ClientCertificate;
            hostcert = p.HostCertificate;

            var contingent = CubeNetSecurityConverter.GetContingentName(hostcert, true);
            // When the host certificate yields no contingent name, its qualified user name is used
            // instead, so the second field always comes from the host certificate.
            contingent = contingent ?? CubeNetSecurityConverter.GetQualifiedUserName(hostcert);
            var fromname = CubeNetSecurityConverter.GetQualifiedUserName(clientcert);
            root = BERNode.CreateSequence();
            root.Nodes.Add(BERNode.CreateSignedInteger(1));
            root.Nodes.Add(BERNode.CreateUTF8String(contingent));
            root.Nodes.Add(BERNode.CreateUTF8String(fromname));
            root.Nodes.Add(EncodePublicKey(p.ClientCertificate));
            root.Nodes.Add(BERNode.CreateGeneralizedTime(p.Timestamp));

            // OPTIONAL group names sequence

            if (p.GroupNames is string[] names && names.Any()) {
                root.Nodes.Add(AccessTicketSerializer.EncodeGroupNames(names));
            }

            // OPTIONAL quota and approvals.

            if (p.Quota is QuotaAssertion q) {
                root.Nodes.Add(AccessTicketSerializer.EncodeQuota(q));
            }

            // SIGNATURES

            var signature = AccessTicketSerializer.SignTicket(root.Nodes, hostcert, p.Timestamp);

            // SignTicket receives the nodes appended so far, so the signature set has to be added
            // after every other field and stays the final element of the sequence.
            root.Nodes.Add(BERNode.CreateSetOf(AccessTicketSerializer.EncodeSignature(signature)));

            var body = root.GetOuterBytes();
            // The finished bytes go through the same decoder the provider uses for existing
            // tickets, here with no key lookup passed.
            var ticket = AccessTicketSerializer.DecodeTicket(body, null, clientcert);

            if (Verbose) {
                Common.Log.Create(Common.LogSeverity.Information)
                    .WithHeader("M4765-14: CUBE contingent TICKET created signer " +
                    Common.DigestFormatter.To20String(signature.KeyIdentifier) + ":")
                    .WithFormattedData(ticket)
                    .Submit();
            }

            return ticket;
        }

        private static BERNode EncodePublicKey(X509Certificate2 cert)
        {
            var root = BERNode.Parse(cert.RawData).Nodes[0];
            // In an X.509 TBSCertificate that begins with the explicit version field, child 6 is
            // subjectPublicKeyInfo, and that node is copied into the ticket as the client key.
            return root.Nodes[6];
        }
    }
}
