using System.Collections.Generic;

using BRIVOTEC.Security;

namespace BRIVOTEC.Contingent
{
	/// <summary>
	/// The published description of a contingent: its name, endpoints, redundancy and the
	/// signers whose nodes it accepts.
	/// </summary>
	public interface IContingentManifest
	{
		string ContingentName { get; }
		string DisplayName { get; }
		IEnumerable<string> EndPoints { get; }
		int MinimumRedundancy { get; }
		int MinimumNumberOfNodes { get; }
		ContingentSimulatorConfiguration SimulatorConfiguration { get; }
		string ToDebugString();
		bool IsAcceptableNodeSigner(CubeNetPublicKeyInfo publickey);
	}
}
