using System.Threading.Tasks;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Sockets;

namespace BRIVOTEC
{
    public class NetworkManager : Common.Stateful.StatefulObject
    {
        public NetworkManager ()
        {
        }

        /// <summary>
        /// The returned task completes only when the adapter raises its first routing change; a
        /// later change leaves the already completed task as it is.
        /// </summary>
        public Task<INetworkAdapter> GetAdapter (string location)
        {
            var signal = new TaskCompletionSource<INetworkAdapter>();
            // Always binds to the loopback address on the default port, whatever location is
            // passed.
            var hostep = new System.Net.IPEndPoint(System.Net.IPAddress.Parse("127.0.0.1"),
                NetworkDefaults.DefaultPortNumber);

            var sdif = new LocalNetworkAdapter();
            sdif.Bind(hostep, BindAction.Connect);
            sdif.RoutingChange += (sender, args) => {
                Trace(true, Common.LogSeverity.Highlight, "M4867-08: routing change !!");
                signal.TrySetResult(sdif);
            };
            sdif.Start();
            return signal.Task;
        }

        public static readonly NetworkManager Instance = new NetworkManager();
    }
}
