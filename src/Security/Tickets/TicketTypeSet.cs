/*
 * Lists the seven ticket-related types that a ticket serializer is built with.
 */
using Common;
using System;
using System.Collections.Generic;

namespace Security.Tickets
{
    
    public class TicketTypeSet : ITypeSet
    {
        /// <summary>
        /// A lazy iterator; every enumeration yields the same types in the same order.
        /// </summary>
        public IEnumerable<Type> GetTypes()
        {
            yield return typeof(AuthenticatedName);
            yield return typeof(AuthenticatedAnonymousName);
            yield return typeof(AuthenticatedTrustedName);
            yield return typeof(GroupMembership);
            yield return typeof(TicketSignature);
            yield return typeof(TicketCertificate);
            yield return typeof(ServiceTicket);
        }
    }

}
