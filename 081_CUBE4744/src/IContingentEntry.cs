using System.Threading.Tasks;

using BRIVOTEC.Consensus.Client;
using BRIVOTEC.Contingent;
using BRIVOTEC.Network;

namespace CUBE4744
{
	/// <summary>
	/// One opened group: its adapter, its manifest, its client node and its simulator.
	/// </summary>
	public interface IContingentEntry
	{
		string ContingentName { get; }

		INetworkAdapter Adapter { get; }

		IContingentManifest Manifest { get; }

		Task<IContingentManifest> GetManifestAsync();

		Task<IContingentSimulator> GetSimulatorAsync();

		Task<IContingentClientNode> GetNode();

		IContingentViewer Viewer { get; }
	}
}
