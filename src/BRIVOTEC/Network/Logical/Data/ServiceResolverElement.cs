using System.Collections.Generic;
using System.Linq;

namespace BRIVOTEC.Network.Logical.Data
{
	/// <summary>
	/// Service resolver element of a network status message: a lookup, publication or revocation
	/// of a service name and, in the response, its status and endpoints.
	/// </summary>
	public class ServiceResolverElement
	{
		public ServiceResolverAction Action;
		public string ServiceName;
		/// <summary>
		/// How many resolvers further the element may be forwarded.
		/// </summary>
		public int MaximumDepth;
		public ServiceResolverStatusCode StatusCode;
		public string ErrorMessage;
		public List<ServiceEndpointDescriptor> Endpoints;

		public ServiceResolverElement() { }

		/// <summary>
		/// Adds the endpoint and returns this element.
		/// </summary>
		public ServiceResolverElement WithEndpoint(ServiceEndpointDescriptor endpoint)
		{
			Endpoints = Endpoints ?? new List<ServiceEndpointDescriptor>();
			Endpoints.Add(endpoint);
			return this;
		}

		/// <summary>
		/// A copy with its own endpoint list.
		/// </summary>
		public ServiceResolverElement Clone()
		{
			var clone = (ServiceResolverElement)MemberwiseClone();
			clone.Endpoints = Endpoints?.ToList();
			return clone;
		}

		public override string ToString() => "SRE(" + Action + "," + ServiceName + "," + StatusCode + ")";
	}
}
