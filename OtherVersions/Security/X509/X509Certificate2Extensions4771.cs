using Common;
using Security.Converters;
using Security.X500;
using Serialization.BER;
using System.Security.Cryptography.X509Certificates;

namespace Security.X509
{
    /// <summary>
    /// Reads fields from a certificate's DER by fixed position within TBSCertificate, assuming the
    /// explicit [0] version field is present.
    /// </summary>
    public static class X509Certificate2Extensions4771
    {
        /// <summary>
        /// Returns the canoncical RFC 4771 compliant KeyID: <see href="https://tools.ietf.org/html/rfc7093"/>
        /// </summary>
        /// <param name="cert">Certificate for which we want a KeyID.</param>
        /// <returns>Canonical KeyID.</returns>
        public static byte[] GetKeyIdentifier(this X509Certificate2 cert)
        {
            //
            // Parse the certificate into a BER structure.
            //
            var root = BERNode.Parse(cert.RawData);
            // Nodes[0] of the outer Certificate sequence is the TBSCertificate body.
            var certificate = root.Nodes[0]; // TBSCertificate
            // Index 6 is subjectPublicKeyInfo, counting from zero and including the version field
            // at 0.
            var tobesigned = certificate.Nodes[6]; // PublicKeyInformation
            //
            // Hash the outer content of the public key from the certificate.
            //
            return tobesigned.GetOuterBytes().ToSHA1();
        }

        /// <summary>
        /// Returns the upn for a Contingent Credential, that is, a URI that identifies a principal and is
        /// represented as an organization (O) in a <see cref="X509Certificate2"/>. This may
        /// be null if the certificate is not a Certificate Scheme PKI certificate.
        /// </summary>
        /// <param name="cert">Certificate containing the Contingent Name.</param>
        /// <param name="nothrow">False, if must fail if the certificate has no contingent name; default is False.</param>
        /// <returns>Returns the contingent name, throws on error with a <see cref="System.ApplicationException"/>.</returns>
        public static string GetContingentName(this X509Certificate2 cert, bool nothrow = false)
        {
            var name = new DistinguishedName(cert.SubjectName.RawData);
            // Only the first O attribute is used; any further O attributes are ignored.
            var cuni = name.GetFirstOccurenceOf("O"); // OrganizationAttribute within subject name is a contingent credential name.
            // An empty O value counts as absent, and with nothrow it comes back as null rather
            // than an empty string.
            if (string.IsNullOrEmpty(cuni))
            {
                if (!nothrow)
                {
                    throw new System.ApplicationException("E4762-05: contingent name not present in certificate.");
                }
                cuni = null;
            }
            return cuni;
        }

        public static string GetPrincipalName(this X509Certificate2 cert)
        {
            var name = new DistinguishedName(cert.SubjectName.RawData);
            return DistinguishedNameConverter.ConvertToPrincipalName(name);
        }

        /// <summary>
        /// Returns the X.509 certificate claim name, that is an uri
        /// readable format without scheme or separators. Example:
        /// contosorootomega/8kycveyt2bjvawup71g6eyvq01 for an RFC 4771
        /// compliant self signed certificate uses KeyID on the self signed part,
        /// or authority name for the other use case.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static string GetQualifiedUserName(this X509Certificate2 cert)
        {
            // Self-signed is judged by string equality of subject and issuer names, not by
            // checking the signature.
            var selfsigned = cert.Subject == cert.Issuer;
            // The KeyID suffix keeps self-signed certificates that share a principal name apart;
            // issued certificates use the principal name alone.
            var r = selfsigned ? cert.GetPrincipalName() + "/" + cert.GetKeyIdentifier().ToBase32() : cert.GetPrincipalName();
            return r;
        }

        /// <summary>
        /// Returns the X.509 subject public key.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static byte[] GetSubjectPublicKey(this X509Certificate2 cert)
        {
            var root = BERNode.Parse(cert.RawData);
            var tobesigned = root.Nodes[0].Nodes[6];
            var key = tobesigned.GetOuterBytes();
            return key;
        }

        /// <summary>
        /// Returns the public key identifier from a certificate.
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static byte[] GetSubjectKeyIdentifier(this X509Certificate2 cert)
        {
            var root = BERNode.Parse(cert.RawData);
            var tobesigned = root.Nodes[0].Nodes[6];
            // Nodes[1] is the subjectPublicKey BIT STRING; hashing only its contents gives a
            // different result from GetKeyIdentifier.
            var key = tobesigned.Nodes[1].GetBitString().ToSHA1();
            return key;
        }

        /// <summary>
        /// Returns the issuer or subject name of a X.509 certificate.
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="issuer"></param>
        /// <returns></returns>
        public static BERNode GetCertificateName(this X509Certificate2 cert, bool issuer)
        {
            var root = BERNode.Parse(cert.RawData);
            // Index 3 is issuer and 5 is subject within TBSCertificate.
            var name = root.Nodes[0].Nodes[issuer ? 3 : 5];
            return name;
        }
    }
}
