/*
 * Groups the authentication factory and the ticket interface, ticket class, serializer and signer
 * types in one private static type array.
 */
using Security.Interfaces;
using Security.Serialization;
using Security.Tickets;
using System;

namespace Security.Configuration.Components
{
    class SECURITY_AUTHENTICATION_ComponentTypeSet
    {
        private static readonly Type[] _types = new Type[]
        {
            typeof(AuthenticationFactory),
            typeof(ITicket),
            typeof(ServiceTicket),
            typeof(TicketSerializer),
            typeof(TicketSigner),
        };
    }
}
