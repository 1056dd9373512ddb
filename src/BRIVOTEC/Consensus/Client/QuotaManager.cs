/*
 * Offers a parameterless constructor and a Register method taking a QuotaPromise; neither method
 * body contains any statements.
 */
using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Contingent;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;
using DRATAVEL.Data;
using DRATAVEL.Network;
using Common;

namespace BRIVOTEC.Consensus.Client
{
	public class QuotaManager
	{
		public QuotaManager()
		{
		}

		public void Register( QuotaPromise promise )
		{
		}
	}
}
