/*
 * Describes one named contingent. It exposes its network adapter, manifest and viewer, plus
 * asynchronous ways to load the manifest, get a simulator, get a client node and get a client
 * bound to an X.509 credential.
 */
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;

using BRIVOTEC.Security;
using BRIVOTEC.Network;
using BRIVOTEC.Consensus;
using BRIVOTEC.Consensus.Client;
using BRIVOTEC.Consensus.Factory;
using BRIVOTEC.Contingent;

using Common;
using CUBE4744.Monitoring;

namespace CUBE4744
{
	public interface IContingentEntry
	{
        INetworkAdapter	Adapter { get; }
        string ContingentName { get; }
        IContingentManifest Manifest { get; }
        IContingentViewer Viewer { get; }

        Task<IContingentManifest> GetManifestAsync();
        Task<IContingentSimulator> GetSimulatorAsync();
        Task<IContingentClientNode> GetNode();
        Task<DRATAVEL.ICUBE4365Client> GetClient(X509Certificate2 credential);
	}
}
