using Common;
using Security.X500;
using System;
using System.Security.Cryptography;
using Serialization.BER;
using System.Diagnostics.Contracts;

namespace Security.X509.Extensions
{
    /// <summary>
    /// The key id extension allows certificate users to more uniquely identify an issuing authority.
    /// </summary>
    public class AuthorityKeyIdentifierExtension : EncodedExtension
    {
        // Terminology:
        // https://www.ietf.org/rfc/rfc3280.txt: "[R2736-01] The value of the keyIdentifier field SHOULD be derived from the public key used to verify the certificate's signature or a method that generates unique values.

        public override ObjectIdentifier ID => ObjectIdentifiers.AuthorityKeyIdentifierExtension;

        public byte[] KeyId { get; set; }

        public GeneralName AuthorityCertificateIssuer { get; set; }

        public byte[] AuthorityCertificateSerialNumber { get; set; }
        
        /// <summary>
        /// Keeps only context-specific children: [0] key id, [1] issuer names, [2] serial. Others
        /// are skipped.
        /// </summary>
        protected override void ReadNode()
        {
            foreach (var node in Node.Nodes)
            {
                if (node.Tag.Class != TagClass.ContextSpecific) continue;

                switch (node.Tag.Number)
                {
                    case 0: KeyId = node.Value; break;
                    // Only the first GeneralName inside [1] is kept.
                    case 1: AuthorityCertificateIssuer = new GeneralName(node.Nodes[0]); break;
                    case 2: AuthorityCertificateSerialNumber = node.Value; break;
                }
            }
        }

        protected override void WriteNode()
        {
            throw new NotImplementedException();
        }
    }
}
