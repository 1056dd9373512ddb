/*
 * Chooses the authentication protocol for a connection and wraps it in a session. CreateSession
 * picks the protocol by id, defaulting to P5191, and gives the session a factory delegate rather
 * than a protocol object, so the session builds the protocol later with its host.
 * CreateConnectorSession returns a P5191 protocol directly.
 */
using System;
using Common;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.P4759;

namespace BRIVOTEC.Security
{
    public static class CubeNetAuthenticationFactory
    {
        public static IAuthenticationSession CreateSession (IAuthenticationManager authmgr,
                                                            NetworkAddress address,
                                                            bool isresponder,
                                                            string protocolid,
                                                            NetworkAddress destination)
        {
            protocolid = protocolid ?? "P5191"; // assume current protocol
            // The local side owns the session: that is the destination when responding and the
            // origin address otherwise.
            var owneraddress = isresponder ? destination : address;

            Func<IAuthenticationProtocolHost, IAuthenticationProtocol> protocolfactory;

            switch (protocolid) {
                case "P4759":
                    if (isresponder) {
                        protocolfactory = s => new P4759AuthServer(s, null);
                    }
                    else {
                        protocolfactory = s => new P4759AuthClient(s, null, null);
                    }
                    break;

                case "P5191":
                    // Only P5191 creates a certificate for the owner address, and it does so now
                    // rather than when the factory runs; its factory ignores the host argument.
                    NetworkAddressManager.CreateCertificate(owneraddress, false);
                    protocolfactory = s => new P5191CubeNetWrapper(authmgr, isresponder, owneraddress, "S5191-02");
                    break;
                default:
                    throw new NotSupportedException("E5190-15: CUBE.NET authentication " +
                        "protocol " + protocolid.Quote() + " was not supported.");
            }

            var session = new CubeNetAuthenticationSession(authmgr, isresponder, protocolfactory, address, destination);
            return session;
        }

        /// <summary>
        /// Builds no session object: protocolid is not read, and a P5191 wrapper for the origin is
        /// returned with a tag that differs from the one CreateSession uses.
        /// </summary>
        public static IAuthenticationProtocol CreateConnectorSession (IAuthenticationManager authmgr,
                                                                      NetworkAddress origin,
                                                                      bool isresponder,
                                                                      string protocolid)
        {
            return new P5191CubeNetWrapper(authmgr, isresponder, origin, "S5191-01");
        }
    }
}
