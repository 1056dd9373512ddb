/*
 * Derives one identifier for a set of network addresses. The addresses are sorted by their bytes,
 * so input order does not matter, and are then concatenated and passed to ToSHA256.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Common;

using BRIVOTEC.Network;

namespace BRIVOTEC.Contingent
{
	public static class ContingentComputations
	{
		public static byte[] ComputeNodeSetIdentifier(IEnumerable<NetworkAddress> addresses)
		{
			addresses = addresses.OrderBy(a => a.BAddress, ByteArrayComparer.Instance);
			
			using (MemoryStream stream = new MemoryStream())
			{
				foreach (NetworkAddress address in addresses)
				{
					stream.Write(address.BAddress);
				}

				return stream.ToArray().ToSHA256();
			}
		}
	}
}
