/*
 * Base for services that receive requests through a UserNetworkNode and answer relay requests.
 * Incoming requests run through the base transaction pipeline. RelayMessage requests are offered
 * first to OnRelayRequestReceived and fall back to the base handler only when that returns false,
 * while responses go to OnResponseReceived. DeriveSessionIdentifier keys per-peer sessions from
 * the remote address and the message's session value.
 */
using System.Collections.Generic;

using Common;
using Common.Stateful;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Messages;

using BRIVOTEC.Components.Security;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network.Physical;

namespace BRIVOTEC.Components
{
    public abstract class AuthenticatedService : UserNetworkNode
    {
        public AuthenticatedService(INetworkAdapter adapter, NetworkAddress address = null) : base(adapter, address)
        {
            this.Tag = ObjectNumberFactory.GetNextID().ToString();
            Trace(ShowVerbose, "M4075-03: using address " + this.Address + ".");
        }

        virtual protected bool ShowVerbose => false;

        /// <summary>
        /// The service's authentication sessions, one for each remote node.
        /// </summary>
        protected ServiceAuthentication SAM { get; } = new ServiceAuthentication();

        override protected IEnumerable<Message> OnTransact(Message message)
        {
            // Being an iterator, this runs only when the caller enumerates it; a response yields
            // no outgoing messages.
            if (message.IsRequest)
            {
                foreach (Message outgoing in base.OnTransact(message))
                {
                    yield return outgoing;
                }
            }
            else
            {
                OnResponseReceived(message);
            }
        }

        override protected bool OnRequestReceived(Message message)
        {
            bool handled = false;

            if (!(message is RelayMessage rm)) { }
            else handled = OnRelayRequestReceived(rm);

            if (!handled)
            {
                handled = base.OnRequestReceived(message);
            }

            return handled;
        }

        protected string DeriveSessionIdentifier(RelayMessage message, bool isresponse)
        {
            string s;
            // A request's sender and a response's recipient are both the remote node, so both
            // directions map to one identifier of the form base32-address, colon, session.
            NetworkAddress x = isresponse ? message.Recipient : message.Sender;
            s = x.BAddress.ToBase32() + ":" + message.Session.ToString();
            return s;
        }

        protected virtual bool OnRelayRequestReceived(RelayMessage request)
        {
            DebugVerifier.Assert(request.IsRequest);
            Trace(true, LogSeverity.Warning, "W5060-04: TODO: override [OnRelayRequestReceived].");
            RelayMessage resp = RelayMessage.CreateResponse(request);
            resp.Timestamp = UniqueTimeSource.GetUniqueTime();
            Send(resp);
            resp.Body.Write("W5060-04: not implemented.".ToUTF8());
            resp.Body.Flush();
            // Returning true keeps the relay request from reaching the base handler.
            return true;
        }
    }

}
