using System;
using System.Collections.Generic;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Physical.Connections;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security
{
	/// <summary>
	/// Defines the interface required to consolidate and manage security related services.
	/// </summary>
	public interface IAuthenticationManager : IDisposable
    {
        /// <summary>
        /// Optional attached network adapter instance.
        /// </summary>
        BRIVOTEC.Network.INetworkAdapter? Adapter {
            // Null when the manager runs without an adapter.
            get;
        }
        ISecurityProvider? Security {
            // Null when no security provider is configured.
            get;
        }
		/// <summary>
		/// Enumerates all active sessions.
		/// </summary>
		IEnumerable<IAuthenticationSession> Sessions { 
            get; 
        }
        /// <summary>
        /// Returns the accepted certificate, or null when it is rejected.
        /// </summary>
        CubeNetCertificate? AcceptCertificate(CubeNetCertificate c);
		/// <summary>
		/// Uses the supplied address selectors to locate or create an appropriate session instance.
		/// </summary>
		IAuthenticationSession? AcquireSession(NetworkAddress origin, NetworkAddress destination, bool createif, bool responder = false);
        /// <summary>
        /// Removes a disconnected session from the table and frees its resources.
        /// </summary>
        bool DiscardSession(IAuthenticationSession session);
        /// <summary>
        /// Adds a session created elsewhere so it appears in Sessions.
        /// </summary>
        void RegisterSession(IAuthenticationSession session);
    }
}
