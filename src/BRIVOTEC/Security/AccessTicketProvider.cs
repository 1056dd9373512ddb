/*
 * Supplies an access ticket for an authentication exchange. AcquireTicket either decodes and
 * checks the bytes of an existing ticket or builds a new one through AccessTicketFactory.
 * Subclasses can adjust the parameters of a new ticket in OnTicketCreateBefore and see every
 * acquired ticket, with a flag for whether it was new, in OnTicketAcquired.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Common;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Security.Exceptions;

namespace BRIVOTEC.Security
{
    public class AccessTicketProvider : IContingentTicketProvider
    {
        public AccessTicketProvider ()
        {
        }

        public IContingentAccessTicket AcquireTicket (byte[] existing, IAuthenticationProtocolHost host,
            X509Certificate2 hostcert, X509Certificate2 client)
        {
            var created = false;
            IContingentAccessTicket ticket;

            // Any non-null array, even an empty one, takes the validation path; a new ticket is
            // made only when no bytes are given.
            if (existing != null) {
                ticket = ValidateExistingTicket(host, existing, client);
            }
            else {
                ticket = CreateNewTicket(hostcert, client);
                created = true;
            }

            OnTicketAcquired(ticket, created);
            return ticket;
        }

        protected virtual void OnTicketCreateBefore (AccessTicketParameters p)
        {
        }

        protected virtual void OnTicketAcquired (IContingentAccessTicket accessticket, bool created)
        {
        }

        private IContingentAccessTicket ValidateExistingTicket (IAuthenticationProtocolHost host,
            byte[] existing, X509Certificate2 clientcert)
        {
            IContingentAccessTicket ticket;

            try {
                // The host must implement ICertificateKeyMap; if it does not, the cast fails
                // inside the try and surfaces as an AccessTicketException like any decode failure.
                ticket = AccessTicketSerializer.DecodeTicket(existing, ((ICertificateKeyMap)host).Lookup, clientcert);
            }
            catch (Exception e) {
                throw new AccessTicketException("W4765-17: existing ticket validation failed.", e);
            }

            return ticket;
        }

        private IContingentAccessTicket CreateNewTicket (X509Certificate2 host, X509Certificate2 client)
        {
            var p = new AccessTicketParameters();
            p.Timestamp = UniqueTimeSource.GetUniqueTime();
            p.ClientCertificate = client;
            p.HostCertificate = host;

            // The hook runs after the timestamp and both certificates are set, so an override sees
            // them and can fill in the optional group names and quota that the factory reads.
            OnTicketCreateBefore(p);

            var ticket = AccessTicketFactory.CreateTicket(p);
            CUBESecurityMonitor.Report(SecurityEventCode.AccessTicketCreate, ticket);
            return ticket;
        }
    }
}
