/*
 * Holds a signer's key ID and its DSA signature. TicketSigner gets the principal's
 * IPrincipalSigner once at construction and signs the to-be-signed bytes from TicketOperation.
 */
using Security.Interfaces.Principals;
using Security.Serialization;
using Security.Tickets;
using Serialization;
using Common;

namespace Security.Tickets
{
    [BERProtocolSerialization(SecuritySerializationIdentifier.TicketSignature)]
    public class TicketSignature
    {
        [BERSerialization(1)]
        public string Signer;

        [BERSerialization(2)]
        public byte[] VerifyData;
    }
}

namespace Security.Tickets
{
    
    public class TicketSigner : TicketOperation
    {
        protected IPrincipalSigner Signer { get; }

        public TicketSigner(ISecurityPrincipal signer)
        {
            Signer = signer.GetService<IPrincipalSigner>();
        }

        /// <summary>
        /// Returns the signature without adding it to the ticket, so callers append it to
        /// Signatures themselves.
        /// </summary>
        public TicketSignature Sign(Interfaces.ITicket ticket)
        {
            return new TicketSignature()
            {
                Signer = Signer.KeyID,
                VerifyData = Signer.CalculateDSASignature(GetToBeSigned(ticket)),
            };
        }
    }
}
