/*
 * Builds the canonical byte sequence that signing covers for any ITicket.
 */
using Common;
using Security.Serialization;
using Security.Tickets;
using System;
using System.IO;
using System.Linq;


namespace Security.Tickets
{

    public abstract class TicketOperation
    {
        /// <summary>
        /// Writes Unique, then Realm, then each authenticated name BER-serialized in array order. A
        /// missing Unique or Realm throws ArgumentException, and a null AuthenticatedNames array
        /// throws on enumeration.
        /// </summary>
        protected byte[] GetToBeSigned(Interfaces.ITicket ticket)
        {
            var u = ticket.Unique ?? throw new ArgumentException("Error E2043-09: ticket is missing unique element.");
            var r = ticket.Realm ?? throw new ArgumentException("Error E2043-10: ticket is missing realm element.");
            var s = new MemoryStream();
            var serializer = new TicketSerializer();
            s.Write(ticket.Unique);
            s.WriteString(ticket.Realm);
            foreach (var n in ticket.AuthenticatedNames)
            {
                s.Write(serializer.Serialize(n));
            }
            return s.ToArray();
        }
    }
}
