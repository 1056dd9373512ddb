/*
 * Encodes the subject key identifier extension, whose value is a bare OCTET STRING holding KeyId.
 */
using Security.X500;
using Common;
using Serialization.BER;
using System;

namespace Security.X509.Extensions
{
    public class SubjectKeyIdentifierExtension : EncodedExtension
    {

        public override ObjectIdentifier ID
        {
            get { return ObjectIdentifiers.SubjectKeyIdentifierExtension; }
        }

        public byte[] KeyId { get; set; }

        protected override void ReadNode()
        {
            // Any other outer tag, such as a SEQUENCE, is rejected with ArgumentException before
            // KeyId changes.
            if ((GenericTag)Node.Tag != UniversalTags.OCTET_STRING)
            {
                throw new ArgumentException("expected OCTET STRING for subject key identifier.");
            }
            KeyId = Node.Value;
        }

        protected override void WriteNode()
        {
            Node = BERNode.CreateOctetString(KeyId, null);
        }
    }
}
