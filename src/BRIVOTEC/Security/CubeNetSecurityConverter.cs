namespace BRIVOTEC.Security
{
    using Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using BRIVOTEC.Diagnostics;
    using Serialization.BER;
    using BRIVOTEC.Security.Exceptions;
    using Common.X509;

    /// <summary>
    /// tools converting between CUBE general security data-types and implementation-specific objects.
    /// </summary>
    public static class CubeNetSecurityConverter
    {
        /// <summary>
        /// extracts subject-public-key-info from X.509 encoding.
        /// </summary>
        /// <param name="x509encoded">encoded X.509 certificate.</param>
        /// <returns></returns>
        public static byte[] GetSubjectPublicKeyInfo(byte[] x509encoded)
        {
            // Element 6 of the TBSCertificate is the subject public key info only when the
            // explicit version field is present, as in v3 certificates.
            return BERNode.Parse(x509encoded).Nodes[0].Nodes[6].GetOuterBytes();
        }

        /// <summary>
        /// obtains the key-identifier.
        /// </summary>
        /// <param name="cert">certificate to get key-identifier from.</param>
        /// <returns></returns>
        public static byte[] GetKeyIdentifier(this X509Certificate2 cert)
        {
            return cert.GetOuterKeyIdentifier();
        }

        /// <summary>
        /// obtains the key-identifier.
        /// </summary>
        /// <param name="spki">DER encoded subject-public-key-info (as read from certificate).</param>
        /// <returns></returns>
        public static byte[] GetKeyIdentifier(byte[] spki)
        {
            BERNode node = BERNode.Parse(spki);
            // Three top-level elements mean a whole certificate (tbs, algorithm, signature), which
            // is reduced to its public key info. Otherwise the input is taken as public key info
            // already.
            if(3 == node.Nodes.Count)
            {
                node = node.Nodes[0].Nodes[6];
                spki = node.GetOuterBytes();
            }
            DebugVerifier.Assert(2 == node.Nodes.Count);
            DebugVerifier.Assert(node.Nodes[0].Nodes[0].Tag == UniversalTags.OBJECT_IDENTIFIER);
            // The hash covers the whole public key info encoding, the algorithm identifier
            // included.
            return spki.ToSHA1();
        }

        /// <summary>
        /// retrieves the contingent name.
        /// </summary>
        /// <param name="cert">certificate to inspect.</param>
        /// <param name="nothrow">true to not throw an exception if name is undefined.</param>
        /// <returns>contingent name (or null).</returns>
        public static string GetContingentName(this X509Certificate2 cert, bool nothrow = false)
        {
            string name;
            // The contingent name comes from the subject's O attribute.
            name = cert.GetRelativeDistinguishedName("O", false);
            // With nothrow a missing name returns null.
            if (name == null && !nothrow)
            {
                throw new ApplicationException("E4762-05: contingent name not present in certificate.");
            }
            return name;
        }

        /// <summary>
        /// derives fully-qualified user-name from certificate subject.
        /// </summary>
        /// <param name="c">certificate.</param>
        /// <returns></returns>
        public static string GetQualifiedUserName(this X509Certificate2 c)
        {
            string name;
            List<string> names = CubeNetSecurityConverter.GetSubjectAlternateNames(c).ToList();
            // Subject alternate names win over the subject DN, and only the first name is used.
            if (names.Count == 0)
            {
                names.Add(CubeNetSecurityConverter.ExtractCommonName(Serialization.BER.BERNode.Parse(c.SubjectName.RawData)));
            }
            if (names.Count == 0)
            {
                throw new ArgumentException("R5087-17: unable to extract username from X.509 certificate.");
            }
            name = names.First();
            // Self-signed certificates get their key identifier appended, e.g. "name/KEYID", so
            // equal names from different keys stay distinct.
            if (c.IsSelfSigned())
            {
                name = $"{name}/{c.GetOuterKeyIdentifier().ToBase32()}";
            }
            return name;
        }

        /// <summary>
        /// enumerate subject-alternate-names based on extensions.
        /// </summary>
        /// <param name="c">certificate.</param>
        /// <returns></returns>
        public static IEnumerable<string> GetSubjectAlternateNames(X509Certificate2 c)
        {
            foreach (X509Extension extension in c.Extensions.Cast<X509Extension>().Where(e => e.Oid.Value == "2.5.29.17"))
            {
                BERNode root = BERNode.Parse(extension.RawData);
                foreach (BERNode node in root.Nodes)
                {
                    if (node.Tag == UniversalTags.CS1P)
                    {
                        yield return node.GetUTF8String();
                    }
                    else if (node.Tag == UniversalTags.CS2P)
                    {
                        yield return node.GetUTF8String();
                    }
                }
            }
        }

        /// <summary>
        /// extracts a common-name from a DER encoded distinguished name.
        /// </summary>
        /// <param name="dn">distinguished name.</param>
        /// <returns></returns>
        private static string ExtractCommonName(BERNode dn)
        {
            string text = null;
            ObjectIdentifier oid;
            // RDN sets are flattened to their attribute sequences. The first common name or
            // emailAddress in DN order wins.
            foreach (BERNode rdn in dn.Nodes.SelectMany<BERNode, BERNode>(s => s.Nodes).Where(s => s.Tag == UniversalTags.SEQUENCE && 2 <= s.Nodes.Count))
            {
                oid = rdn.Nodes[0].GetObjectIdentifier();
                if (oid.CompareTo("2.5.4.3") == 0)
                {
                    text = CubeNetSecurityConverter.ExtractDNValue(rdn.Nodes[1]);
                    break;
                }
                else if (oid.CompareTo("1.2.840.113549.1.9.1") == 0)
                {
                    text = CubeNetSecurityConverter.ExtractDNValue(rdn.Nodes[1]);
                    break;
                }
            }
            if (text == null)
            {
                throw new ArgumentException("E5142-06: unable to extract common-name from distinguished-name.");
            }
            return text;
        }

        /// <summary>
        /// extract value from distinguished-name context-specific parameter.
        /// </summary>
        /// <param name="node">parameter.</param>
        /// <returns></returns>
        private static string ExtractDNValue(BERNode node)
        {
            string text;
            // BMPString is UTF-16 big-endian; every other string type is read as UTF-8.
            if (node.Tag == UniversalTags.BMPString)
            {
                text = Encoding.BigEndianUnicode.GetString(node.Value);
            }
            else
            {
                text = node.GetUTF8String();
            }
            return text;
        }
    }
}
