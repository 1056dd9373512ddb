/*
 * Obtains and keeps the access token for one ticket at one network address, and requests it only
 * when Token is first read; the Lazy then shares it with every caller. ValidateToken waits for the
 * parent's client node and runs an authentication operation that carries the existing ticket and
 * the destination address under the ticket's certificate. It logs before and after the request and
 * returns the access token from the response.
 */
using BRIVOTEC.Network;
using BRIVOTEC.Security;
using DRATAVEL.Data;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace BRIVOTEC.Consensus.Client
{
    using Common;
    using Operations;

    internal class ContingentTokenEntry
    {
        private readonly Lazy<Task<byte[]>>
        _token;

        public NetworkAddress Address
        {
            get;
        }

        protected X509Certificate2 ClientCertificate => Ticket.ClientCertificate;

        protected CubeContingentEntry Parent
        {
            get;
        }

        public IContingentAccessTicket Ticket
        {
            get;
        }

        public Task<byte[]> Token => _token.Value;

        /// <summary>
        /// Checks IsValueCreated first so that reading this never starts a request, and reads
        /// Result only from a completed, unfaulted task, so it returns null instead of blocking
        /// while the request runs.
        /// </summary>
        public byte[] CurrentToken => (_token.IsValueCreated && _token.Value.IsCompleted && !_token.Value.IsFaulted) ? _token.Value.Result : null;

        public ContingentTokenEntry(CubeContingentEntry parent, IContingentAccessTicket ticket, NetworkAddress address)
        {
            Ticket = ticket;
            Address = address;

            Parent = parent;
            _token = new Lazy<Task<byte[]>>(ValidateToken);
        }

        private async Task<byte[]> ValidateToken()
        {
            var node = await Parent.ClientNode;

            using var authenticate = new AuthOperation(new ClientSecurityContext(ClientCertificate))
            {
                TicketExisting = Ticket,
                Destination = Address,
            };

            Log.Create(LogSeverity.Debug)
                .WithHeader("R5235-16: request access-token from " + Address.ToPrintableString() + " ...")
                .Submit();

            await node.Execute(authenticate);

            Log.Create(LogSeverity.Debug)
                .WithHeader("R5235-16: received access token from " + Address.ToPrintableString() + ".")
                .Submit();

            var result = authenticate.TokenReceived.AccessToken;

            return result;
        }
    }
}
