/*
 * A read-only view of a ticket: its unique bytes, realm, authenticated names, certificates and
 * signatures.
 */
using Security.Tickets;

namespace Security.Interfaces
{
    public interface ITicket
    {
        byte[] Unique { get; }
        string Realm { get; }
        AuthenticatedName[] AuthenticatedNames { get; }
        TicketCertificate[] Certificates { get; }
        TicketSignature[] Signatures { get; }
    }
}
