/*
 * Obtains and keeps one contingent access ticket for one user certificate, and requests it only
 * when Ticket is first read. The stored Lazy starts ValidateTicket once, so every caller awaits
 * the same task, and a faulted task stays stored and rethrows on each await. ValidateTicket waits
 * for the parent's client node and runs an authentication operation under a security context built
 * from the certificate. It then reports what it received to the security monitor and returns it.
 */
using BRIVOTEC.Security;
using DRATAVEL.Data;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace BRIVOTEC.Consensus.Client
{
    using Common;
    using Operations;

    internal class ContingentTicketEntry
    {
        private readonly System.Lazy<Task<IContingentAccessTicket>>
        _ticket;

        public X509Certificate2 ClientCertificate
        {
            get;
        }

        public CubeContingentEntry
        Parent
        {
            get;
        }

        public Task<IContingentAccessTicket> Ticket => _ticket.Value;

        public string UserName
        {
            get;
        }

        public ContingentTicketEntry(CubeContingentEntry parent, X509Certificate2 cert, string username)
        {
            Parent = parent;
            ClientCertificate = cert;
            UserName = username;

            _ticket = new Lazy<Task<IContingentAccessTicket>>(ValidateTicket);
        }

        public override string ToString() => "CTE(" + UserName + ")";

        /// <summary>
        /// Writes a log entry only when condition holds; the header pads this entry's ToString,
        /// such as CTE(u1), to 30 characters before the message.
        /// </summary>
        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                Log.Create(severity)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        private async Task<IContingentAccessTicket> ValidateTicket()
        {
            IClientSecurityContext security = new ClientSecurityContext(ClientCertificate);
            var node = await Parent.ClientNode;

            using var authenticate = new AuthOperation(security);

            await node.Execute(authenticate);

            var result = authenticate.TicketReceived;

            Security.CUBESecurityMonitor.Report(Security.Data.SecurityEventCode.AccessTicketReceive, result, this);
            return result;
        }
    }
}
