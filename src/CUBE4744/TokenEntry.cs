/*
 * Fetches an access token for one ticket at one node address, at most once, through the parent
 * entry's client node. The existing ticket and its client certificate are reused for the request.
 * CurrentToken gives the token without waiting, and null until a successful fetch has finished.
 */
using Common;
using BRIVOTEC.Consensus.Client;
using BRIVOTEC.Consensus.Client.Operations;
using BRIVOTEC.Network;
using BRIVOTEC.Security;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace CUBE4744
{
    internal class TokenEntry
    {
        readonly Lazy<Task<byte[]>> _token;

        public NetworkAddress Address { get; }

        protected X509Certificate2 ClientCertificate => Ticket.ClientCertificate;

        protected CUBE4744ContingentEntry Parent { get; }

        public IContingentAccessTicket Ticket { get; }

        public Task<byte[]> Token => _token.Value;

        /// <summary>
        /// IsValueCreated is checked first, so reading this never starts the fetch; a faulted or
        /// unfinished task yields null.
        /// </summary>
        public byte[] CurrentToken => _token.IsValueCreated && _token.Value.IsCompleted && !_token.Value.IsFaulted ? _token.Value.Result : null;

        public TokenEntry(CUBE4744ContingentEntry parent, IContingentAccessTicket ticket, NetworkAddress address)
        {
            Ticket = ticket;
            Address = address;
            Parent = parent;
            _token = new Lazy<Task<byte[]>>(ValidateToken);
        }

        /// <summary>
        /// Authenticates with the existing ticket, not a fresh one, and directs the request to this
        /// entry's node address.
        /// </summary>
        async Task<byte[]> ValidateToken()
        {
            IClientSecurityContext security = new ClientSecurityContext(ClientCertificate);
            var authenticate = new AuthOperation(security);
            authenticate.TicketExisting = Ticket;
            authenticate.Destination = Address;
            var node = await Parent.ClientNode;
            await node.Execute(authenticate);
            return authenticate.TokenReceived.AccessToken;
        }
    }
}
