/*
 * Fills the key identifier, issuer name and serial number from the BER node that the RawData
 * setter of EncodedExtension parses before it calls ReadNode. Children not tagged context-specific
 * are skipped, and a tag that never appears leaves its property null.
 */
using Security.X500;
using Common;
using Serialization.BER;

namespace Security.X509.Extensions
{
    public partial class AuthorityKeyIdentifierExtension : EncodedExtension
    {
        public byte[] KeyId { get; set; }
        public override ObjectIdentifier ID => ObjectIdentifiers.AuthorityKeyIdentifierExtension;
        public GeneralName AuthorityCertificateIssuer { get; set; }
        public byte[] AuthorityCertificateSerialNumber { get; set; }

        protected override void ReadNode()
        {
            foreach (var node in Node.Nodes)
            {
                if (node.Tag.Class != TagClass.ContextSpecific)
                {
                    continue;
                }
                switch (node.Tag.Number)
                {
                    case 0:
                        KeyId = node.Value;
                        break;
                    case 1:
                        // Tag [1] wraps the issuer names, so only its first child is read into
                        // GeneralName.
                        AuthorityCertificateIssuer = new GeneralName(node.Nodes[0]);
                        break;
                    case 2:
                        AuthorityCertificateSerialNumber = node.Value;
                        break;
                }
            }
        }
    }
}
