namespace Communication.Interfaces
{
    using System.Collections.Generic;
    using System.Security.Cryptography;

    /// <summary>
    /// Represents a **server set** for web/html content or applications running on the server.  (The primary intent is to support
    /// FOBX and FOSPX servers).
    /// </summary>
    public interface IWebServerManager : IWebSessionManager
    {
        /// <summary>
        /// enlists a properly identified and controled bastion type or backend type server for purposes of fostering access through the server set.
        /// </summary>
        /// <param name="manifest">the logical name, physical address, instance, session support and priority of the server</param>
        /// <param name="state">Available (or not).  unavailable means do not direct new session traffic to this server until status says available.  </param>
        /// returns a server unique identifier
        byte[] Enlist(ServerManifest manifest, WebServerState state);

        /// <summary>
        /// Ensures that a service is no longer enlisted as an available target of the service set.
        /// </summary>
        /// <param name="serveridentifier"></param>
        void UnEnlist (byte[] serveridentifier);

        /// <summary>
        /// constructs a serverset list for the specified logical name....
        /// </summary>
        /// <param name="logicalname">the application provided name of the server endpoints to retrieve</param>
        /// <returns>a table of endpoints that can be selected for on the fly directing to the target logical server</returns>
        IEnumerable<WebServerMapping> Select(string logicalname, byte[] serveridentifier=null);
    }
}
