using System;
using System.Linq;
using System.Threading.Tasks;

using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical;

namespace BRIVOTEC.Network
{
    /// <summary>
    /// Provides an extension for <see cref="INetworkAdapter"/>.
    /// </summary>
    public static class INetworkAdapterExtensions
    {
        /// <summary>
        /// Waits corresponding some condition for the specified adapter asynchronously with the specified timeout.
        /// </summary>
        /// <param name="adapter">The instance of the <see cref="INetworkAdapter"/> interface.</param>
        /// <param name="timeout">The timeout in seconds.</param>
        /// <param name="condition">A condition to wait for returning true.</param>
        /// <returns>A <see cref="Task"/> instance for asynchronous operation.</returns>
        /// <exception cref="NetworkConnectionException">The network connection did not become available.</exception>
        public static async Task WaitForConnections(this INetworkAdapter adapter, double timeout = 10.0, Func<NetworkConnectionStatus, bool> condition = null)
        {
            // Set only when the condition held before the deadline; an expired wait with no
            // success throws below.
            bool wasok = false;

            // The default succeeds when there is nothing outgoing to wait for, or when at least
            // one outgoing connection is up.
            condition = condition ?? ((s) => s.OutgoingConnections == 0 || 0 < s.ActiveConnections);

            // The deadline runs independently of polling, so a timeout of 0 or less completes at
            // once and the condition may never be checked before throwing.
            Task wait = Task.Delay((int)(timeout * 1000));

            while (!wait.IsCompleted)
            {
                NetworkConnectionStatus constat = adapter.GetConnectionStatus();

                if (condition(constat))
                {
                    wasok = true;
                    break;
                }

                // Polls about three times a second, so success can be seen up to 333 ms late and
                // one last poll may run after the deadline.
                await Task.Delay(333);
            }

            if (!wasok)
            {
                throw new NetworkConnectionException("E5080-10: CUBE network connection unavailable.");
            }
        }

        /// <summary>
        /// Gets the connection status of the specified adapter.
        /// </summary>
        /// <param name="adapter">The network adapter.</param>
        /// <returns>An instance of the <see cref="NetworkConnectionStatus"/> class representing the connection status.</returns>
        public static NetworkConnectionStatus GetConnectionStatus(this INetworkAdapter adapter)
        {
            NetworkConnectionStatus rets = new NetworkConnectionStatus();

            // Inbound connections are ignored; ordering by endpoint text keeps ActiveEndpoints in
            // a stable order between calls.
            var outconn = adapter.Connections.Where((c) => !c.IsInbound).OrderBy(c => c.RemoteEP.ToString()).ToList();

            rets.OutgoingConnections = outconn.Count();
            rets.ActiveConnections = outconn.Count(c => c.IsConnected);
            rets.ActiveEndpoints = outconn.Where((c) => c.IsConnected).Select((c) => c.RemoteEP.ToString()).ToArray();

            return rets;
        }
    }
}
