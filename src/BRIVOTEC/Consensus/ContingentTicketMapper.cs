/*
 * Turns a contingent access ticket into database state through three data access calls, made in
 * order. A ticket with a quota becomes an access record with Create privilege and that initial
 * quota. It is preceded by a quota create request carrying the ticket's capacity and quota. A
 * ticket without a quota becomes a Write-privilege record with no quota. The records are then
 * manifested, and the client certificate is authorized under the Base32 form of the ticket key.
 */
using BRIVOTEC.Consensus.Database.Abstract;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;
using DRATAVEL.Converters;
using System.Collections.Generic;
using DRATAVEL.Data;
using Common;

namespace BRIVOTEC.Consensus
{
    class ContingentTicketMapper
    {
        public static void ApplyContingentAccessTicket(IBRIVOTECDA da, IContingentAccessTicket ticket)
        {
            AccessControlRecord acr;

            List<AccessControlRecord> acrs = new List<AccessControlRecord>();
            List<object> processed = new List<object>();

            {
                QuotaAssertion q = ticket.Quota;

                if (q != null)
                {
                    acr = new AccessControlRecord();
                    acr.UserName = ticket.UserName;
                    acr.InitialQuota = q.Quota;
                    acr.Privilege = AccessPrivilege.Create;

                    acrs.Add(acr);

                    QuotaRequest qr = new QuotaRequest();
                    qr.Action = QuotaAction.Create;
                    qr.AffectedUserName = ticket.UserName;
                    qr.CapacityRequested = q.Capacity;
                    qr.QuotaRequested = q.Quota;

                    // The quota request is issued before the access records are manifested.
                    QuotaResponse qr1 = da.Quota(qr);

                    processed.Add(qr1);
                }
                else
                {
                    acr = new AccessControlRecord();
                    acr.UserName = ticket.UserName;
                    acr.Privilege = AccessPrivilege.Write;

                    acrs.Add(acr);
                }
            }

            AccessControlResult[] acs = da.Manifest(acrs.ToArray());

            processed.AddRange(acs);

            var authParameters = new AuthRequestParameters();

            // authParameters is filled from the ticket's certificate before being passed with the
            // key.
            CertificateConverter.PopulateCertificateParameters(ticket.ClientCertificate, authParameters);

            da.AuthClientCertificate(ticket.TicketKey.ToBase32(), authParameters);
        }
    }
}
