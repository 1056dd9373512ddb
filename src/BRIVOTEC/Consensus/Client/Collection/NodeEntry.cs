/*
 * Pairs a network address, fixed at construction, with a service endpoint descriptor that is set
 * later by a call that returns the same entry so calls can be chained.
 */
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using Common;

namespace BRIVOTEC.Consensus.Client.Collection
	{
	internal class NodeEntry
		{
		public NodeEntry				(NetworkAddress address)
			{
			Address						= address;
			}

		public NetworkAddress			Address		{get;}

		public ServiceEndpointDescriptor SEP		{get;private set;}

		public NodeEntry				WithEndpoint(ServiceEndpointDescriptor sep)
			{
			SEP							= sep;

			return this;
			}
		}
	}
