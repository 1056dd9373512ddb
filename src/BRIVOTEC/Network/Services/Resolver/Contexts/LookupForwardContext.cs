using System;
using System.Collections.Generic;
using System.Linq;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Services.Resolver.Abstract;

namespace BRIVOTEC.Network.Services.Resolver.Contexts
{
	internal class LookupForwardContext : ForwardContext
	{
		/// <summary>
		/// The service resolver element to be resolved from remote resolvers.
		/// </summary>
		public ServiceResolverElement RequestElement
		{
			get;
		}

		/// <summary>
		/// The list of target resolvers as known at resolver construction time.
		/// </summary>
		public NetworkAddress[] ResolverAddressList
		{
			get;
		}

		public int Index
		{
			get; private set;
		}

		public LookupForwardContext(ElementContext parent, ServiceResolverElement element, IEnumerable<NetworkAddress> radlist) : base(parent)
		{
			// The list is copied once, so later changes to the source do not affect which
			// resolvers are tried.
			ResolverAddressList = radlist.ToArray();

			if (ResolverAddressList.Length == 0)
			{
				throw new ArgumentException("E4052-10: non-empty resolver list required.");
			}

			RequestElement = element.Clone();
			// Each forward lowers the depth by one and never below zero, e.g. 3 becomes 2 and 0
			// stays 0.
			RequestElement.MaximumDepth = Math.Max(0, RequestElement.MaximumDepth - 1);

			// bind to parent immediately to avoid premature completion of parent
			parent.AddChildContext(this);
		}

		/// <summary>
		/// Applies the service resolver response to the context and all related contexts.
		/// </summary>
		/// <param name="response"></param>
		public override void ApplyResponse(NetworkStatusMessage response)
		{
			// apply network messages to associated element context
			if (response.Contents != null && Parent is ElementContext parent)
			{
				// Endpoints from every resolver element in the reply are merged into the parent
				// before completion, so the parent sees them when it completes.
				foreach (ServiceResolverElement sre in response.Contents.OfType<ServiceResolverElement>())
				{
					parent.AddResponse(sre);
				}
			}

			// now continue normally
			base.ApplyResponse(response);
		}

		protected override NetworkStatusMessage CreateRequest()
		{
			NetworkStatusMessage request = base.CreateRequest();
				// Built once through the lazy request, so the recipient is the resolver at Index
				// when RequestMessage is first read.
				request.Recipient =	ResolverAddressList[Index];
				request = request.WithContent(RequestElement);
		
			return request;
		}
	}
}
