using BRIVOTEC.Consensus.Data.Persistent;

namespace BRIVOTEC.Contingent
{
	/// <summary>
	/// The monitor of the local node, which the assessment moves through the phases of joining
	/// its contingent.
	/// </summary>
	public interface ILocalContingentNode
	{
		ContingentNodeState NodeState { get; }

		bool StartInjection();
		void StartMeshing();
		void StartRecovery();
		void StartJoin();
		void SetOperational();
	}
}
