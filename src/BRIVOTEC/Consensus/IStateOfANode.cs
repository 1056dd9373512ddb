using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus
{
	/// <summary>
	/// What a distributed state knows of one candidate node: its token and score while available,
	/// or that it failed.
	/// </summary>
	interface IStateOfANode
	{
		NetworkAddress Address { get; }
		CycleIdentifier AcceptedCycle { get; }
		long RoutingVersion { get; }
		double Score { get; }
		CongregationToken Token { get; }
	}
}
