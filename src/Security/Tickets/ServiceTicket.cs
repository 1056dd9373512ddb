/*
 * Defines the BER-serialized ticket data. A ServiceTicket carries fields tagged 1 to 5, and each
 * certificate records its content type, its disposition (none, issuer or client) and raw content.
 * Signatures are computed only over the unique bytes, realm and authenticated names, so
 * certificates and signatures can be added without changing the signed data.
 */
using Security.Serialization;
using Security.Tickets;
using Serialization;

namespace Security.Tickets
{
    public enum TicketCertificateDisposition
    {
        none,
        issuer,
        client,
    }
}

namespace Security.Tickets
{
    /// <summary>
    /// The protocol identifier and field tags are what the BER serializer uses to encode this type.
    /// </summary>
    [BERProtocolSerialization(SecuritySerializationIdentifier.Ticket)]
    public class ServiceTicket : Interfaces.ITicket
    {
        [BERSerialization(1)]
        public byte[] Unique { get; set; }

        [BERSerialization(2)]
        public string Realm { get; set; }

        [BERSerialization(3)]
        public AuthenticatedName[] AuthenticatedNames { get; set; }

        [BERSerialization(4)]
        public TicketCertificate[] Certificates { get; set; }

        [BERSerialization(5)]
        public TicketSignature[] Signatures { get; set; }

        #region methods

        public override string ToString()
        {
            // Shows the short digest form of Unique.
            return GetType().Name + "(" + Common.DigestFormatter.To7String(Unique) + ")";
        }

        #endregion

    }
}


namespace Security.Tickets
{
    [BERProtocolSerialization(SecuritySerializationIdentifier.TicketCertificate)]
    public class TicketCertificate
    {
        [BERSerialization(1)]
        public string ContentType;

        [BERSerialization(2)]
        public TicketCertificateDisposition Disposition;

        [BERSerialization(3)]
        public byte[] Content;

    }
}
