using System;
using System.Threading.Tasks;

using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Database.Abstract;
using BRIVOTEC.Consensus.Network;
using BRIVOTEC.Network;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Consensus
{
	/// <summary>
	/// A consensus node of a contingent as its distributed states, stores, replication and
	/// management see it.
	/// </summary>
	public interface IConsensusNode : INetworkNode
	{
		INetworkAdapter Adapter { get; }
		ICertificateStore CS { get; }
		IContingentMonitor Contingent { get; }
		string ContingentName { get; }
		IBRIVOTECDA Database { get; }
		IDistributedStateCache DSM { get; }
		int ID { get; }
		CubeNetCertificate InstanceCertificate { get; }
		bool IsReady { get; }
		ISecurityProvider NetworkSecurity { get; }
		IRefreshMonitor RefreshMonitor { get; }
		RoutingVector Routing { get; }
		IContingentRoutingTable RT { get; }
		DateTime StartTime { get; }

		void CaptureMasterList(IDistributedState ds);
		Task<ConsensusReplicationResult> PullReplication(IDistributedState ds);
		void RegisterTicket(IContingentAccessTicket ticket);
		void SendToNetwork(Message message, ResponseHandler responsehandler = null);
		void SynchronizeBegin(IDistributedState ds);
		bool UpdateRemoteRoute(NetworkAddress address, RoutingVector routing);
	}
}
