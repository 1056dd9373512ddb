/*
 * Issues certificates for a network address, signed with a consensus node's instance key pair and
 * tagged with the node's contingent name. The extension form also registers the result in the
 * node's certificate store, while the static form only creates it.
 */
using BRIVOTEC.Consensus;

using BRIVOTEC.Network;

using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Contingent
{
	public static class ContingentCertificateFactory
	{
		public static CubeNetCertificate Issue(this IConsensusNode node, NetworkAddress subject, CertificateDisposition disposition = CertificateDisposition.NONE)
		{
			CubeNetCertificate rslt;

			// The cast requires the concrete ConsensusNode; any other IConsensusNode
			// implementation throws InvalidCastException here.
			CubeNetPublicKeyInfo signer = ((ConsensusNode)node).InstanceKeyPair;

			rslt = ContingentCertificateFactory.Issue(node.NetworkSecurity, signer, subject, node.ContingentName, disposition);

			node.CS.RegisterCertificate(rslt);

			return rslt;
		}

		public static CubeNetCertificate Issue(ISecurityProvider netsec, CubeNetPublicKeyInfo signer, NetworkAddress subject, string contingent, CertificateDisposition disposition = CertificateDisposition.NONE)
		{
			CubeNetCertificate rslt = netsec.CreateCertificate(signer, subject, disposition, contingent);

			return rslt;
		}
	}
}
