using System.Linq;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Services.Resolver.Abstract;

namespace BRIVOTEC.Network.Services.Resolver.Contexts
{
	internal class PublishForwardContext : ForwardContext
	{
		/// <summary>
		/// The recipient network address of the forwarded message.
		/// </summary>
		public NetworkAddress Destination
		{
			get;
		}

		/// <summary>
		/// The service resolver element to be resolved from remote resolvers.
		/// </summary>
		public ServiceResolverElement RequestElement
		{
			get;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PublishForwardContext"/> class.
		/// </summary>
		public PublishForwardContext(ElementContext parent, ServiceAdapterEntry sae) : base(parent)
		{
			Destination		= sae.AdapterAddress;
			// The parent's request element is forwarded as is, without depth reduction or cloning.
			RequestElement	= parent.Request;

			// bind to parent immediately to avoid premature completion of parent
			parent.AddChildContext(this);
		}

		protected override NetworkStatusMessage CreateRequest()
		{
			NetworkStatusMessage request = base.CreateRequest();
				// Each publish context targets exactly one adapter of the service entry.
				request.Recipient =	Destination;
				request = request.WithContent(RequestElement);
		
			return request;
		}
	}
}
