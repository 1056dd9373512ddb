/*
 * Plain holder for one guard's flags and states, read by ContingentAssessor; it contains no logic.
 */
using BRIVOTEC.Consensus.Data.Persistent;

namespace BRIVOTEC.Contingent
{
	public class ContingentGuardState
	{
		public bool IsLocal;
		public bool IsConnected;
		public bool IsUnreachable;
		public bool IsTimedOut;

		public bool ServiceStatusReceived;
		public bool ServiceStatusRequested;

		public bool CertificateReceived;
		public bool CertificateIssued;

		public bool MeshingRequestReceived;
		public bool MeshingResponseReceived;

		public bool IsMember;

		/// <summary>
		/// ContingentAssessor's stage checks compare this value by enum order.
		/// </summary>
		public ContingentNodeState LS;
		public ContingentNodeState LS0;

		public ContingentNodeState RS;
	}
}
