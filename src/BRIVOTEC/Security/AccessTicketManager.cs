/*
 * Encodes, decodes, signs and verifies access tickets as BER structures. A ticket is the six
 * to-be-signed nodes from GetTicketTbs followed by a SET OF signatures. Each signature covers
 * those six nodes plus its own key identifier, type and time, so signing, verifying and encoding
 * all depend on the same node order. DecodeTicket reads fields back by position and hashes the raw
 * bytes into the ticket key. Given a certificate lookup, it also verifies signatures and resolves
 * the client certificate.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Serialization.BER;
using Common;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security
{
    public class AccessTicketManager
    {
        /// <summary>
        /// Compared against the certificate's key algorithm OID to choose between RSA and ECDSA
        /// signing and verification.
        /// </summary>
        public static readonly ObjectIdentifier RSA = ObjectIdentifier.Parse("1.2.840.113549.1.1.1");
        public static readonly ObjectIdentifier EC = ObjectIdentifier.Parse("1.2.840.10045.2.1");

        /// <summary>
        /// Emits the six ticket nodes, then one SET OF holding every signature from
        /// EncodeSignature; DecodeTicket reads the signatures back from index 6.
        /// </summary>
        public static byte[] EncodeTicket(IContingentAccessTicket ticket)
        {
            // E4761-01

            BERNode node;
            var seq = BERNode.CreateSequence();
            seq.Nodes.AddRange(GetTicketTbs(ticket));
            seq.Nodes.Add(BERNode.CreateSetOf(ticket.Signatures
                .Select(EncodeSignature).ToArray()));
            node = seq;
            return node.GetOuterBytes();
        }

        /// <summary>
        /// Fields are read by position: index 0 holds the version integer and is not read, 1–5 are
        /// names, key, time and groups, 6 the signatures. Short or malformed input fails in the
        /// parser or at an index.
        /// </summary>
        public static IContingentAccessTicket DecodeTicket(byte[] content,
            Func<string, X509Certificate2> certlookup = null,
            X509Certificate2 clientcert = null)
        {
            // E4761-02
            IContingentAccessTicket result;

            var node = BERNode.Parse(content);

            var ticket = new ContingentAccessTicket();
            ticket.ContingentName = node.Nodes[1]
                .GetUTF8String();
            ticket.UserName = node.Nodes[2].GetUTF8String();
            ticket.UserKey = new RawPublicKeyInfo(node.Nodes[3]
                .GetOuterBytes());
            ticket.CreatedTime = node.Nodes[4].GetGeneralizedTime();
            ticket.GroupNames = DecodeSefOf(node.Nodes[5], n => 
                n.GetUTF8String());
            ticket.Signatures = DecodeSefOf(node.Nodes[6], n => 
                DecodeSignature(n));
            // The SHA-256 covers the whole encoded ticket, signatures included, so adding a
            // signature changes the ticket key.
            ticket.TicketKey = content.ToSHA256();
            if (certlookup != null)
            {
                ticket.ValidateSignatures(certlookup);
            }
            // An explicit client certificate wins; otherwise the lookup is asked for the user
            // key's identifier, and with neither the property stays unset.
            if (clientcert != null)
            {
                ticket.ClientCertificate = clientcert;
            }
            else if (certlookup != null)
            {
                ticket.ClientCertificate = certlookup(ticket.UserKey.KeyIdentifier);
            }
            result = ticket;
            return result;
        }

        /// <summary>
        /// Needs an RSA or EC private key on the certificate; RSA signs SHA-256 with PKCS#1
        /// padding, EC with ECDSA over SHA-256, anything else throws NotSupportedException.
        /// </summary>
        public static byte[] ComputeSignature(byte[] tbs, X509Certificate2 cert)
        {
            // E4761-30
            byte[] result;
            var asymtype = ObjectIdentifier.Parse(cert.GetKeyAlgorithm());
            // *RSA sign
            if (asymtype == RSA)
            {
                using (var rsa = cert.GetRSAPrivateKey())
                {
                    result = rsa.SignData(
                        tbs, 
                        System.Security.Cryptography.HashAlgorithmName.SHA256, 
                        System.Security.Cryptography.RSASignaturePadding.Pkcs1);
                }
            }

            // *EC sign
            else if (asymtype == EC)
            {
                using (var ec = cert.GetECDsaPrivateKey())
                {
                    result = ec.SignData(
                        tbs,
                        System.Security.Cryptography.HashAlgorithmName.SHA256);
                }
            }
            else
            {
                throw new NotSupportedException(
                    $"E4761-11: asymmetric key algorithm {asymtype} was not supported.");
            }

            return result;
        }

        /// <summary>
        /// The key identifier is the SHA-1 of the signer's SubjectPublicKeyInfo. Only the first six
        /// ticket nodes are taken, so a trailing signature set is ignored. The signed bytes are the
        /// Value of a sequence holding those nodes plus identifier, type and time; VerifyData is
        /// not part of it.
        /// </summary>
        public static AccessTicketSignature SignTicket(
            IEnumerable<BERNode> tbsticket, 
            X509Certificate2 cert, DateTime ts)
        {
            AccessTicketSignature result = new AccessTicketSignature();
            result.KeyIdentifier = BRIVOTEC.Security.Converters
                .CubeNetSecurityConverter.GetKeyIdentifier(cert);
            result.SignatureType = 1;
            result.SignatureTime = ts;

            // TRAP! header :: signatureType :: signatureTime
            var tbssignature = BERNode.CreateSequence(tbsticket.Take(6)
                .Concat(GetSignatureTbs(result)).ToArray());

            result.VerifyData = ComputeSignature(tbssignature.Value, cert);

            return result;
        }

        /// <summary>
        /// Rebuilds the signed sequence from every node in tbsticket plus the three signature
        /// fields, so the caller must pass exactly the six nodes that were signed. No lookup throws
        /// ArgumentException, an unknown signer AccessTicketException, an unsupported key
        /// NotSupportedException; a bad signature returns false.
        /// </summary>
        public static bool ValidateSignature(
            IEnumerable<BERNode> tbsticket, 
            AccessTicketSignature s, 
            Func<string, X509Certificate2> certlookup)
        {
            // E4761-10
            if (certlookup == null) throw new ArgumentException(
                $"E4761-16: certificate lookup unavailable.");
            bool result;
            var tbssignature = BERNode.CreateSequence();
            tbssignature.Nodes.AddRange(tbsticket);
            tbssignature.Nodes.AddRange(GetSignatureTbs(s));
            var tbs = tbssignature.Value;
            // The signer is looked up by the base-32 text of the key identifier.
            var keyname = s.KeyIdentifier.ToBase32();

            // #find signer
            X509Certificate2 signer = certlookup(keyname);
            if (signer != null)
            {
                var asymtype = ObjectIdentifier.Parse(signer.GetKeyAlgorithm());
                // *RSA verify
                if (asymtype == RSA)
                {
                    using (var rsa = signer.GetRSAPublicKey())
                    {
                        result = rsa.VerifyData(tbs, s.VerifyData, 
                            System.Security.Cryptography.HashAlgorithmName.SHA256, 
                            System.Security.Cryptography.RSASignaturePadding.Pkcs1);
                    }
                }

                // *EC-sign
                else if (asymtype == EC)
                {
                    using (var ec = signer.GetECDsaPublicKey())
                    {
                        result = ec.VerifyData(tbs, s.VerifyData,
                            System.Security.Cryptography.HashAlgorithmName.SHA256);
                    }
                }
                else
                {
                    throw new NotSupportedException(
                        $"E4761-14: asymmetric key algorithm {asymtype} was not supported.");
                }
            }
            else // ~found
            {
                throw new Exceptions.AccessTicketException(
                    $"E4761-13: CUBE access-ticket signer {keyname} unavailable.", null);
            }

            return result;
        }

        /// <summary>
        /// Order is fixed: version 1, contingent name, user name, user key, creation time, group
        /// set. Decoding reads these positions and signing takes the first six, so inserting a
        /// field shifts every index.
        /// </summary>
        public static IEnumerable<BERNode> GetTicketTbs(IContingentAccessTicket ticket)
        {
            var result = new List<BERNode>();
            // E4761-17
            result.Add(BERNode.CreateSignedInteger(1));
            result.Add(BERNode.CreateUTF8String(ticket.ContingentName));
            result.Add(BERNode.CreateUTF8String(ticket.UserName));
            // The encoded user key is parsed back into a node so it nests as structured BER, not
            // as an octet string.
            result.Add(BERNode.Parse(ticket.UserKey.Encoded));
            result.Add(BERNode.CreateGeneralizedTime(ticket.CreatedTime));
            result.Add(BERNode.CreateSetOf(ticket.GroupNames.Select(g =>
                BERNode.CreateUTF8String(g)).ToArray()));
            return result;
        }

        /// <summary>
        /// Yielded lazily, in the order both signing and EncodeSignature rely on.
        /// </summary>
        public static IEnumerable<BERNode> GetSignatureTbs(AccessTicketSignature signature)
        {
            yield return BERNode.CreateOctetString(signature.KeyIdentifier);
            yield return BERNode.CreateSignedInteger(signature.SignatureType);
            yield return BERNode.CreateGeneralizedTime(signature.SignatureTime);
        }

        /// <summary>
        /// Appends the verify data as a fourth octet string after the three signed fields, the
        /// layout DecodeSignature reads by index.
        /// </summary>
        public static BERNode EncodeSignature(AccessTicketSignature signature)
        {
            // E4761-21
            BERNode result; 
            var seq = BERNode.CreateSequence(GetSignatureTbs(signature).ToArray());
            seq.Nodes.Add(BERNode.CreateOctetString(signature.VerifyData));
            result = seq;
            return result;
        }

        static AccessTicketSignature DecodeSignature(BERNode node)
        {
            var seq = node.Nodes;
            AccessTicketSignature result; 
            result = new AccessTicketSignature();
            // Positions 0–3 mirror EncodeSignature; the identifier and verify data come back as
            // the nodes' raw values.
            result.KeyIdentifier = seq[0].Value;
            result.SignatureType = seq[1].GetInt32();
            result.SignatureTime = seq[2].GetGeneralizedTime();
            result.VerifyData = seq[3].Value;
            return result;
        }

        /// <summary>
        /// Maps each child of a SET OF node through conv, keeping the encoded order.
        /// </summary>
        static E[] DecodeSefOf<E>(BERNode cont, Func<BERNode, E> conv)
        {
            return cont.Nodes.Select(conv).ToArray();
        }
    }
}
