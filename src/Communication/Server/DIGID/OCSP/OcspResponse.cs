/*
 * Builds and signs the OCSP response to one request. AddResponse and AddExtension collect entries
 * and extensions, while the encoded tree, the signed body, the responder chain and the responder
 * certificate are computed lazily and recomputed after any addition. Reading Node runs Encode,
 * which reads TbsResponse, which reads ResponderChain from the authority using the first entry's
 * issuer hashes. Responder is the first certificate of that chain and signs the body with RSA
 * PKCS#1 and SHA-256, and the result wraps the basic response inside the outer response with
 * status 0.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Security.X509;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DORLERIA.Security;
using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.CA;
using Communication.Server.DIGID.Commands;
using Serialization.BER;
using Common;

namespace Communication.Server.DIGID.OCSP
{
    internal class OcspResponse
    {
        public IP4671CertificateAuthority Authority { get { return Context.Authority; } }
        public OcspServerContext Context { get; private set; }
        /// <summary>
        /// The full encoded response, built on first read and rebuilt after entries or extensions
        /// change.
        /// </summary>
        public BERNode Node { get { return _node.Value; } }
        public BERNode TbsResponse { get { return _tbsresponse.Value; } }
        /// <summary>
        /// Set once, in UTC, at construction; adding entries later does not change it.
        /// </summary>
        public DateTime ProducedAt { get; private set; }
        public OcspRequest Request { get; private set; }

        /// <summary>
        /// The hash used for signing, matching the signature algorithm identifier written into the
        /// response.
        /// </summary>
        private static readonly HashAlgorithmName HashAlgorithm = HashAlgorithmName.SHA256;
        private const string SignatureAlgorithm = "1.2.840.113549.1.1.11"; // sha256WithRSAEncryption

        private readonly List<SingleResponse> _responses;
        private readonly List<Extension> _extensions;

        /// <summary>
        /// InvalidateNode replaces each Lazy once its value exists, so the next read recomputes
        /// from the current lists.
        /// </summary>
        private Lazy<BERNode> _node;
        private Lazy<BERNode> _tbsresponse;
        private Lazy<X509Certificate2Collection> _responderchain;
        private Lazy<X509Certificate2> _responder;

        private X509Certificate2 Responder { get { return _responder.Value; } }
        public X509Certificate2Collection ResponderChain { get { return _responderchain.Value; } }

        public OcspResponse(OcspServerContext context, OcspRequest request)
        {
            Context = context;
            Request = request;
            _responses = new List<SingleResponse>();
            _extensions = new List<Extension>();
            ProducedAt = DateTime.UtcNow;
            InvalidateNode();
        }

        private bool ShowTransactions { get { return false; } }

        /// <summary>
        /// A Lazy that is still unevaluated is kept, because it will read the lists when first
        /// used; only evaluated ones are replaced. For example, after Node is read and a response
        /// is added, the next read of Node signs again.
        /// </summary>
        private void InvalidateNode()
        {
            if (_node == null || _node.IsValueCreated)
                _node = new Lazy<BERNode>(ValidateNode);
            if (_tbsresponse == null || _tbsresponse.IsValueCreated)
                _tbsresponse = new Lazy<BERNode>(ValidateTbsResponse);
            if (_responderchain == null || _responderchain.IsValueCreated)
                _responderchain = new Lazy<X509Certificate2Collection>(ValidateResponderChain);
            if (_responder == null || _responder.IsValueCreated)
                _responder = new Lazy<X509Certificate2>(ValidateResponder);
        }

        X509Certificate2Collection ValidateResponderChain()
        {
            // The responder is chosen by the first entry's issuer name and key hashes; with no
            // entries, First throws InvalidOperationException, so Node, TbsResponse and Responder
            // all need at least one AddResponse first.
            var request = _responses.First().Request;
            var result = Authority.CertificateSelect(
                "ocsp", new CertificateStatusParameters
                {
                    IssuerKeyHashSHA1 = request.IssuerKeyHash,
                    IssuerNameHashSHA1 = request.IssuerNameHash,
                });
            Context.Trace(
                "M5042-08: OCSP using responder certificate [" + result.ToShortDebugString() + "]:", result.ToDebugString());
            return result;
        }

        X509Certificate2 ValidateResponder()
        {
            // The signer is the first certificate of the selected chain.
            var certificate = ResponderChain[0];
            Context.Trace(
                "M5043-04: OCSP using responder certificate " + certificate.Subject.Quote() + ":");
            return certificate;
        }

        BERNode ValidateTbsResponse()
        {
            var request = _responses.First().Request;
            var certificate = ResponderChain[0];
            // Version 0 is wrapped in CS0C, and the responder id is the certificate's subject key
            // identifier as an octet string in CS2C.
            var version = new BERNode(UniversalTags.CS0C)
                    .WithNode(BERNode.CreateSignedInteger(0));
            var key = new BERNode(UniversalTags.CS2C)
                    .WithNode(BERNode.CreateOctetString(certificate.GetSubjectKeyIdentifier()));
            var responses = BERNode.CreateSequence(_responses.Select(ConvertToNode).ToArray());
            // The body order is version, responder id, producedAt, responses; extensions in CS1C
            // are appended only when present, so a request without a nonce gives a body of four
            // elements.
            var contents = BERNode.CreateSequence(version, key, BERNode.CreateGeneralizedTime(ProducedAt), responses);
            if (_extensions.Any())
                contents.Nodes.Add(new BERNode(UniversalTags.CS1C).WithNode(BERNode.CreateSequence(
                    _extensions.Select(e => e.Node).ToArray())));
            return contents;
        }

        private BERNode ValidateNode()
        {
            return Encode();
        }

        public void AddResponse(SingleResponse r)
        {
            _responses.Add(r);
            InvalidateNode();
        }

        public void AddExtension(Extension extension)
        {
            _extensions.Add(extension);
            InvalidateNode();
        }

        private BERNode Encode()
        {
            var algid = BERNode.CreateSequence(
                BERNode.CreateObjectIdentifier(SignatureAlgorithm),
                new BERNode(UniversalTags.NULL));

            var tbs = TbsResponse;
            // The signature covers the outer bytes of the body, tag and length included.
            var signature = Responder.SignPkcs1(tbs.GetOuterBytes(), HashAlgorithm); // Signature :: BIT STRING
            // Only the responder certificate itself goes in the certificate field, not the rest of
            // ResponderChain.
            var signerresponderchain = BERNode.CreateSequence(BERNode.Parse(Responder.RawData)); // CertificateChain ::= SEQUENCE OF Certificate
            var responseresult = BERNode.CreateSequence(tbs, algid, BERNode.CreateBitString(signature), new BERNode(UniversalTags.CS0C)
                .WithNode(signerresponderchain)); // BasicOCSPResponse
            // Wraps the encoded basic response in an octet string under the basic OCSP response
            // type identifier, then places it in CS0C beside the status.
            var responsebytes = BERNode.CreateSequence(BERNode.CreateObjectIdentifier("1.3.6.1.5.5.7.48.1.1"), BERNode.CreateOctetString(responseresult.GetOuterBytes()));
            var choice = new BERNode(UniversalTags.CS0C);
            choice.Nodes.Add(responsebytes);
            // The response status is always 0, the successful value; this class has no path that
            // encodes any other status.
            var enumerated = new BERNode(UniversalTags.ENUMERATED, new byte[] { 0 });
            var response = BERNode.CreateSequence(enumerated, choice);
            return response;
        }

        private BERNode ConvertToNode(SingleResponse response)
        {
            // Each entry reuses the request's CertID node as received, so the client gets its own
            // CertID back unchanged.
            var r = BERNode.CreateSequence
                (response.Request.CertIDNode,
                ConvertToStatusNode(response.Status),
                BERNode.CreateGeneralizedTime(response.ThisUpdate),
                new BERNode(UniversalTags.CS0C)
                .WithNode(BERNode.CreateGeneralizedTime(response.ThisUpdate.Add(Context.StatusTTL))));
            return r;
        }

        // CertStatus ::= CHOICE { good [0] IMPLICIT NULL, revoked [1] IMPLICIT RevokedInfo, unknown [2] IMPLICIT NULL }
        // RevokedInfo ::= SEQUENCE { revocationTime GeneralizedTime, revocationReason [0] EXPLICIT CRLReason OPTIONAL }
        private static BERNode ConvertToStatusNode(CertificateStatusInfo status)
        {
            // Revoked builds CS1C with the revocation time and the reason as ENUMERATED inside
            // CS0C; unknown is an empty CS2P; every other code, good included, falls to the
            // default empty CS0P.
            switch (status.Code)
            {
                case CertificateStatusCode.revoked:
                    return new BERNode(UniversalTags.CS1C)
                        .WithNode(BERNode.CreateGeneralizedTime(status.RevocationTime))
                        .WithNode(new BERNode(UniversalTags.CS0C)
                            .WithNode(BERNode.CreateSignedInteger(status.RevocationReason, UniversalTags.ENUMERATED)));
                case CertificateStatusCode.unknown:
                    return new BERNode(UniversalTags.CS2P);
                default:
                    return new BERNode(UniversalTags.CS0P);
            }
        }
    }
}
