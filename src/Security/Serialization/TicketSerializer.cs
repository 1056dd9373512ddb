/*
 * A BER serializer constructed with the types that TicketTypeSet yields.
 */
using Common;
using Security.Tickets;
using Serialization.BER;

namespace Security.Serialization
{
    public class TicketSerializer : BERSerializer
    {
        public TicketSerializer() : base(new TicketTypeSet().GetTypes())
        {
        }
    }

}
