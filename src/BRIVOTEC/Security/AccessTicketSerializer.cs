/*
 * Converts contingent access tickets to and from one flat BER sequence, and creates and checks
 * their RSA or ECDSA signatures over SHA-256. The encoded ticket holds a version integer,
 * contingent name, user name, user public key and creation time, then optional group-name and
 * quota sets, then a SET OF signatures. GetTicketTbs yields the fields before the signature set,
 * and the same list feeds encoding, signing and verification. Each signature covers the ticket
 * fields followed by the signature's own key identifier, type and time. DecodeTicket rebuilds a
 * ContingentAccessTicket, passes embedded signer certificates to an optional insert delegate and,
 * unless a client certificate is given, validates the signatures through a lookup delegate.
 */
namespace BRIVOTEC.Security
{
    using Common;
    using Data;
    using Serialization.BER;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Facilitates the encoding/decoding and signing/verification of access-tickets
    /// </summary>
    public static class AccessTicketSerializer
    {
        /// <summary>
        /// rsaEncryption OID 1 2 840 113549 1 1 1
        /// </summary>
        public static readonly ObjectIdentifier RSA = ObjectIdentifier.Parse("1 2 840 113549 1 1 1");

        /// <summary>
        /// ECPublicKey OID 1.2.840.10045.2.1
        /// </summary>
        public static readonly ObjectIdentifier EC = ObjectIdentifier.Parse("1.2.840.10045.2.1");

        /// <summary>
        /// encode the ticket to a byte array
        /// </summary>
        /// <param name="ticket"></param>
        /// <returns></returns>
        public static byte[] EncodeTicket(IContingentAccessTicket ticket)
        {
            // The signed fields and the signature set sit side by side in one sequence, not
            // nested, and DecodeTicket reads them by position.
            BERNode tosign = BERNode.CreateSequence();
            tosign.Nodes.AddRange(AccessTicketSerializer.GetTicketTbs(ticket));
            // All signatures, each with its embedded certificate when present, go into one SET OF
            // node that is always last; an empty Signatures array still emits an empty set.
            tosign.Nodes.Add(BERNode.CreateSetOf(ticket.Signatures.Select(s => AccessTicketSerializer.EncodeSignature(s)).ToArray()));
            return tosign.GetOuterBytes();
            }

        /// <summary>
        /// regenerates an access-ticket from it's encoding.
        /// </summary>
        /// <param name="content">access-ticket content to decode.</param>
        /// <param name="certlookup">certificate-lookup delegate</param>
        /// <param name="clientcert">direct client certificate configuration (optional).</param>
        /// <param name="certinsert">certificate-insert delegate (optional).</param>
        /// <returns></returns>
        public static IContingentAccessTicket DecodeTicket(byte[] content, Func<string, X509Certificate2> certlookup = null, X509Certificate2 clientcert = null, Func<X509Certificate2, bool> certinsert = null)
        {
            // The first child is the version integer from GetTicketTbs; the loop below starts at 1
            // and never reads or checks it.
            BERNode root = BERNode.Parse(content);
            BERNode node;
            BERNodeCollection nodes;
            ContingentAccessTicket at = new ContingentAccessTicket();
            // ID comes from a shared number source, so decoding the same bytes twice gives two
            // tickets with different IDs but the same TicketKey.
            at.ID = Common.ObjectNumberFactory.GetNextID();
            nodes = root.Nodes;
            int total, index;
            // total walks the child nodes starting after the version, while index is the decoder
            // state naming the field expected next.
            total = index = 1;
            for (; total < nodes.Count; total++)
            {
                node = nodes[total];
                switch (index)
                {
                    case 1: at.ContingentName = node.GetUTF8String(); index = 2; break;
                    case 2: at.UserName = node.GetUTF8String(); index = 3; break;
                    // Keeps the whole outer encoding of the key node, the same form GetTicketTbs
                    // re-parses from UserKey.Encoded.
                    case 3: at.UserKey = new RawPublicKeyInfo(node.GetOuterBytes(), CubeNetKeyFormat.SubjectPublicKey); index = 4; break;
                    case 4: at.CreatedTime = node.GetGeneralizedTime(); index = 5; break;
                    // State 5 stays active while context-tagged sets arrive, so group names and
                    // quota are told apart by tag and may come in either order; the first node
                    // with any other tag is taken as the signature set and moves to state 6.
                    case 5:
                        if (node.Tag == UniversalTags.CS0C)
                        {
                            at.GroupNames = DecodeSefOf<string>(node, n => n.GetUTF8String());
                        }
                        else if (node.Tag == UniversalTags.CS1C)
                        {
                            at.Quota = DecodeQuota(node);
                        }
                        else
                        {
                            at.Signatures = DecodeSefOf<AccessTicketSignature>(node, AccessTicketSerializer.DecodeSignature);
                            index = 6;
                        }
                        break;
                    // Any node after the signature set is rejected; e.g. version, four fields,
                    // groups, quota, signatures and one extra node make 9 children, and the ninth
                    // throws here.
                    case 6: throw new InvalidOperationException("E5242-08: unexpected node.");
                    default: break;
                }
            }
            // The key is computed from the exact input bytes, not from a re-encoding, so it tells
            // apart tickets that differ only in their signatures.
            at.TicketKey = content.ToSHA256();
            // Embedded signer certificates are handed to certinsert before the signatures are
            // validated below; the delegate's bool result is ignored.
            if (certinsert != null)
            {
                foreach(AccessTicketSignature s in at.Signatures)
                {
                    byte[] d = s.SignerCertificate;
                    if(d != null)
                    {
                        certinsert(new X509Certificate2(d));
                    }
                }
            }
            // A supplied client certificate skips signature checks entirely and leaves
            // WasValidated false; only with a lookup delegate are signatures checked and the
            // client certificate found by the user key's identifier.
            if(clientcert != null)
            {
                at.ClientCertificate = clientcert;
            }
            else if (certlookup != null)
            {
                // The result is not checked here; callers read it from IsValid and Error on the
                // returned ticket.
                at.ValidateSignatures(certlookup);
                at.ClientCertificate = certlookup(at.UserKey.KeyIdentifier);
            }
            return at;
        }

        /// <summary>
        /// generates a digital signature over some data code.
        /// </summary>
        /// <param name="tbs">data-code to sign.</param>
        /// <param name="cert">signers certificate.</param>
        /// <returns>digital signature.</returns>
        public static byte[] ComputeSignature(byte[] tbs, X509Certificate2 cert)
        {
            // The certificate's key-algorithm OID picks the signer: only rsaEncryption and EC
            // public keys are handled, and any other OID throws NotSupportedException.
            ObjectIdentifier type = ObjectIdentifier.Parse(cert.GetKeyAlgorithm());
            if (type == AccessTicketSerializer.RSA)
            {
                using (RSA algo = cert.GetRSAPrivateKey())
                {
                    // RSA signs SHA-256 with PKCS#1 v1.5 padding, the same pair ValidateSignature
                    // verifies with.
                    return algo.SignData(tbs, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            else if (type == AccessTicketSerializer.EC)
            {
                using (ECDsa algo = cert.GetECDsaPrivateKey())
                {
                    // ECDSA uses the platform's default signature format on both this call and
                    // VerifyData in ValidateSignature, so both must keep the same overload.
                    return algo.SignData(tbs, HashAlgorithmName.SHA256);
                }
            }
            else
            {
                string m = $"E4761-11: asymmetric key algorithm {type} was not supported.";
                throw new NotSupportedException(m);
            }
        }

        /// <summary>
        /// computes a signature over the to-be-signed ticket content.
        /// </summary>
        /// <param name="tbsticket">to-be-signed ticket content to generate signature over.</param>
        /// <param name="cert">signing certificate.</param>
        /// <param name="ts">time-stamp.</param>
        /// <returns>access-ticket signature.</returns>
        public static AccessTicketSignature SignTicket(IEnumerable<BERNode> tbsticket, X509Certificate2 cert, DateTime ts)
        {
            AccessTicketSignature signature = new AccessTicketSignature();
            // ValidateSignature later Base32-encodes this identifier to find the verifying
            // certificate, and the raw certificate travels along so decoders can pass it to
            // certinsert.
            signature.KeyIdentifier = cert.GetKeyIdentifier();
            signature.SignerCertificate = cert.RawData;
            signature.SignatureTime = ts;
            // Type 1 is written and read back, but nothing here branches on it.
            signature.SignatureType = 1;
            // Only nodes before the first universal SET OF are signed, so a full ticket node list
            // ending in its signature set signs just the fields; a list with no such node is taken
            // whole.
            int tticount = GetNumberOfElementsTbs(tbsticket);
            BERNode tbs = BERNode.CreateSequence(tbsticket.Take(tticount).Concat(AccessTicketSerializer.GetSignatureTbs(signature)).ToArray());
            // Signs tbs.Value, the sequence content without its own tag and length, e.g. fields F
            // and signature parts K, T, S give the encodings of F, K, T, S back to back.
            signature.VerifyData = AccessTicketSerializer.ComputeSignature(tbs.Value, cert);
            return signature;
        }

        /// <summary>
        /// verifies the signature over the to-be-signed ticket content.
        /// </summary>
        /// <param name="tbsticket">ticket content to verify.</param>
        /// <param name="s">signature to be verified.</param>
        /// <param name="certlookup">certificate-lookup delegate.</param>
        /// <returns></returns>
        public static bool ValidateSignature(IEnumerable<BERNode> tbsticket, AccessTicketSignature s, Func<string, X509Certificate2> certlookup)
        {
            // A lookup delegate is required; DecodeTicket reaches this point through
            // ValidateSignatures only when one was given.
            if(certlookup == null)
            {
                throw new ArgumentException("E4761-16: certificate lookup unavailable.");
            }
            // Rebuilds SignTicket's byte layout, ticket fields then key identifier, type and time,
            // but without the SET OF cut, so the caller must pass only the signed fields.
            BERNode tbs = BERNode.CreateSequence();
            tbs.Nodes.AddRange(tbsticket);
            tbs.Nodes.AddRange(AccessTicketSerializer.GetSignatureTbs(s));
            // A missing signer certificate throws AccessTicketException instead of returning
            // false, so it is reported apart from a signature mismatch.
            string kid = s.KeyIdentifier.ToBase32();
            X509Certificate2 cert = certlookup(kid);
            if(cert != null)
            {
                ObjectIdentifier type = ObjectIdentifier.Parse(cert.GetKeyAlgorithm());
                if (type == AccessTicketSerializer.RSA)
                {
                    using (RSA key = cert.GetRSAPublicKey())
                    {
                        // A signature that does not match returns false rather than throwing.
                        return key.VerifyData(tbs.Value, s.VerifyData, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    }
                }
                else if (type == AccessTicketSerializer.EC)
                {
                    using (ECDsa key = cert.GetECDsaPublicKey())
                    {
                        return key.VerifyData(tbs.Value, s.VerifyData, HashAlgorithmName.SHA256);
                    }
                }
                else
                {
                    string m = $"E4761-14: asymmetric key algorithm {type} was not supported.";
                    throw new NotSupportedException(m);
                }
            }
            else
            {
                throw new Exceptions.AccessTicketException($"E4761-13: CUBE access-ticket signer {kid} unavailable.");
            }
        }

        /// <summary>
        /// obtains to-be-signed collection from ticket.
        /// </summary>
        /// <param name="ticket">CUBE access ticket.</param>
        /// <returns></returns>
        public static IEnumerable<BERNode> GetTicketTbs(IContingentAccessTicket ticket)
        {
            List<BERNode> tbs = new List<BERNode>();
            // Version 1 always leads, which is why DecodeTicket starts its loop at index 1.
            tbs.Add(BERNode.CreateSignedInteger(1));
            tbs.Add(BERNode.CreateUTF8String(ticket.ContingentName));
            tbs.Add(BERNode.CreateUTF8String(ticket.UserName));
            // The user key is embedded as a parsed node, so UserKey.Encoded must hold one complete
            // BER element.
            tbs.Add(BERNode.Parse(ticket.UserKey.Encoded));
            tbs.Add(BERNode.CreateGeneralizedTime(ticket.CreatedTime));
            string[] groups = ticket.GroupNames;
            // Null or empty group lists and a null quota are left out rather than encoded empty,
            // so a decoded ticket keeps GroupNames and Quota null in those cases.
            if(groups != null && groups.Any())
            {
                tbs.Add(AccessTicketSerializer.EncodeGroupNames(groups));
            }
            QuotaAssertion quota = ticket.Quota;
            if(quota != null)
            {
                tbs.Add(AccessTicketSerializer.EncodeQuota(quota));
            }
            return tbs;
        }

        /// <summary>
        /// encode quota to BERNode.
        /// </summary>
        /// <param name="quota">quota to encode.</param>
        /// <returns></returns>
        public static BERNode EncodeQuota(QuotaAssertion quota)
        {
            // Quota then Capacity, by position under the CS1C tag that DecodeTicket matches;
            // DecodeQuota reads them back as 64-bit integers in this order.
            return BERNode.CreateSetOf(UniversalTags.CS1C, new BERNode[] { BERNode.CreateSignedInteger(quota.Quota), BERNode.CreateSignedInteger(quota.Capacity)  });
        }

        /// <summary>
        /// encode group access control list to BERNode.
        /// </summary>
        /// <param name="names">access-control names.</param>
        /// <returns></returns>
        public static BERNode EncodeGroupNames(IEnumerable<string> names)
        {
            // The CS0C tag is what DecodeTicket uses to recognise the group-name set.
            return BERNode.CreateSetOf(UniversalTags.CS0C, names.Select(g => BERNode.CreateUTF8String(g)).ToArray());
        }

        /// <summary>
        /// obtains to-be-signed collection from signature.
        /// </summary>
        /// <param name="signature">access ticket signature.</param>
        /// <returns></returns>
        public static IEnumerable<BERNode> GetSignatureTbs(AccessTicketSignature signature)
        {
            // Yields lazily, so each enumeration builds new nodes; the key identifier, type, time
            // order is shared by signing, verifying and encoding.
            yield return BERNode.CreateOctetString(signature.KeyIdentifier);
            yield return BERNode.CreateSignedInteger(signature.SignatureType);
            yield return BERNode.CreateGeneralizedTime(signature.SignatureTime);
        }

        /// <summary>
        /// encodes access ticket signature.
        /// </summary>
        /// <param name="signature">access-ticket signature.</param>
        /// <returns></returns>
        public static BERNode EncodeSignature(AccessTicketSignature signature)
        {
            // Key identifier, type, time, signature bytes and an optional certificate, the
            // positions DecodeSignature reads.
            BERNode sig = BERNode.CreateSequence(AccessTicketSerializer.GetSignatureTbs(signature).ToArray());
            sig.Nodes.Add(BERNode.CreateOctetString(signature.VerifyData));
            byte[] certdata = signature.SignerCertificate;
            if (certdata != null)
            {
                sig.Nodes.Add(BERNode.CreateOctetString(certdata));
            }
            return sig;
        }

        /// <summary>
        /// retrieves an access-ticket signature.
        /// </summary>
        /// <param name="node">encoded signature.</param>
        /// <returns>access-ticket signature.</returns>
        private static AccessTicketSignature DecodeSignature(BERNode node)
        {
            AccessTicketSignature signature;
            BERNodeCollection nodes = node.Nodes;
            signature = new AccessTicketSignature();
            // Reads by position with no tag checks, assuming at least four children; a fifth child
            // is taken as the signer certificate.
            signature.KeyIdentifier = nodes[0].Value;
            signature.SignatureType = nodes[1].GetInt32();
            signature.SignatureTime = nodes[2].GetGeneralizedTime();
            signature.VerifyData = nodes[3].Value;
            if (4 < nodes.Count) signature.SignerCertificate = nodes[4].Value;
            return signature;
        }

        /// <summary>
        /// Decode a SEQUENCE-OF combining encoding as an Array.
        /// </summary>
        /// <typeparam name="E">element-type.</typeparam>
        /// <param name="cont">containing BERNode.</param>
        /// <param name="conv">conversion operator.</param>
        /// <returns>array of <typeparamref name="E"/>.</returns>
        private static E[] DecodeSefOf<E>(BERNode cont, Func<BERNode, E> conv)
        {
            // Maps each child through conv in order; used for both group names and signatures.
            return cont.Nodes.Select(conv).ToArray();
        }

        /// <summary>
        /// counts the to-be-signed elements preceding the first SET-OF node.
        /// </summary>
        /// <param name="tbsticket"></param>
        /// <returns></returns>
        private static int GetNumberOfElementsTbs(IEnumerable<BERNode> tbsticket)
        {
            // Counts nodes until the first SET OF, e.g. version, name, user, key, time, SET OF
            // gives 5, and a list with no SET OF gives its full length.
            int count = 0;
            foreach(BERNode node in tbsticket)
            {
                if(node.Tag == UniversalTags.SET_OF)
                {
                    break;
                }
                ++count;
            }
            return count;
        }

        /// <summary>
        /// retrieves an access-ticket quota assertion.
        /// </summary>
        /// <param name="node">encoded quota.</param>
        /// <returns>quota assertion.</returns>
        private static QuotaAssertion DecodeQuota(BERNode node)
        {
            QuotaAssertion quota = new QuotaAssertion();
            // Expects two children in EncodeQuota's order.
            quota.Quota = node.Nodes[0].GetInt64();
            quota.Capacity = node.Nodes[1].GetInt64();
            return quota;
        }
    }
}
