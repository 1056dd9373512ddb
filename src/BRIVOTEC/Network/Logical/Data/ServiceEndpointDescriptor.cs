using System;
using System.Collections.Generic;

using BRIVOTEC.Network.Physical.Elements;

namespace BRIVOTEC.Network.Logical.Data
{
	/// <summary>
	/// Where a named service is reached: the service node's address and the adapters bound to it.
	/// </summary>
	public class ServiceEndpointDescriptor
	{
		public NetworkAddress ServiceAddress;
		public List<AdapterData> Bindings;
		public DateTime ExpirationTime;
		/// <summary>
		/// The resolver that reported this endpoint.
		/// </summary>
		public NetworkAddress Origin;

		public ServiceEndpointDescriptor() { }

		public override string ToString() => "SEP(" + ServiceAddress?.ToPrintableString() + ")";
	}
}
