/*
 * Builds outgoing message objects and service resolver elements. Reply messages (transmission,
 * service and network status) swap the original sender and recipient and copy the original
 * Timestamp into RequestTimestamp, so the reply can be matched to its request. CreateRelayMessage
 * hands the message to MessageSerialization for its type and body stream. The two service resolver
 * builders fill a ServiceResolverElement and attach an endpoint that carries the sender node
 * address and the adapter bindings.
 */
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Logical.Serialization;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Elements;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRIVOTEC.Network.Logical
{
	/// <summary>
	/// M3924-01: message factory class.
	/// </summary>
	public static class NetworkMessageFactory
	{
		/// <summary>
		/// M3992-06: create transmission status message.
		/// </summary>
		public static TransmissionStatusMessage CreateTransmissionStatusMessage(INetworkAdapter adapter, Message originalmessage, TransmissionStatusCode statuscode, string reasontext = null, long session = 0)
		{
			TransmissionStatusMessage message = new TransmissionStatusMessage();

			// The reply goes back the way it came: from the original recipient to the original
			// sender.
			message.Sender = originalmessage.Recipient;
			message.Recipient = originalmessage.Sender;
			// The reply gets a fresh timestamp, and the request's own timestamp goes into
			// RequestTimestamp for correlation.
			message.Timestamp = TimestampFactory.GetNextTimestamp();
			message.RequestTimestamp = originalmessage.Timestamp;
			message.ReasonText = reasontext;
			message.StatusCode = statuscode;
			message.Session = session;

			// The adapter list holds exactly one entry: the local address of the adapter that
			// produced the status.
			message.AdapterList = new List<NetworkAddress>(new NetworkAddress[] { adapter.LocalAddress });
			return message;
		}

		/// <summary>
		/// M3992-06: create service status message.
		/// </summary>
		public static Message CreateServiceStatusMessage(INetworkAdapter adapter, Message originalmessage, ServiceStatusCode statuscode, string errormessage = null)
		{
			ServiceStatusMessage message = new ServiceStatusMessage();

			// This uses the same swap and correlation as the transmission status, without a
			// session or an adapter list.
			message.Sender = originalmessage.Recipient;
			message.Recipient = originalmessage.Sender;
			message.Timestamp = TimestampFactory.GetNextTimestamp();
			message.RequestTimestamp = originalmessage.Timestamp;
			message.ErrorMessage = errormessage;
			message.StatusCode = statuscode;
			return message;
		}

		/// <summary>
		/// M3992-06: create network status message request.
		/// </summary>
		public static NetworkStatusMessage CreateNetworkStatusRequest(INetworkNode sender, NetworkAddress recipient)
		{
			NetworkStatusMessage message = new NetworkStatusMessage();

			// The request sets only its addresses; no timestamp is assigned here.
			message.Sender = sender.Address;
			message.Recipient = recipient;
			return message;
		}

		/// <summary>
		/// M4055-01: create network status message response.
		/// </summary>
		public static NetworkStatusMessage CreateNetworkStatusResponse(INetworkNode sender, NetworkStatusMessage request)
		{
			NetworkStatusMessage response = new NetworkStatusMessage();

			response.Sender = sender.Address;
			// The response is addressed back to the request's sender, and RequestTimestamp carries
			// the request's Timestamp so the two can be paired.
			response.Recipient = request.Sender;
			response.RequestTimestamp = request.Timestamp;
			return response;
		}

		/// <summary>
		/// M4049-02: create CubeNet relay message.
		/// </summary>
		public static RelayMessage CreateRelayMessage(Message message)
		{
			RelayMessage relay;
			// The type is resolved before serializing. SerializeToStream looks up the serializer
			// for the same type and throws NotSupportedException when none is registered. The
			// relay keeps the original message, its serialized stream and its type together.
			MessageType type = MessageClass.GetMessageType(message);
			RelayStream stream = MessageSerialization.SerializeToStream(message);
			relay = new RelayMessage(message, stream, type);
			return relay;
		}


		/// <summary>
		/// M4131-03: create lookup name resolution packet.
		/// </summary>
		public static ServiceResolverElement CreateServiceLookup(string servicename, int depth = 1)
		{
			ServiceResolverElement lookup = new ServiceResolverElement();
			lookup.Action = ServiceResolverAction.Lookup;
			lookup.ServiceName = servicename;
			lookup.MaximumDepth = depth;
			return lookup;
		}

		/// <summary>
		/// M4131-03: create name resolution publication packet.
		/// </summary>
		public static ServiceResolverElement CreateServicePublication(INetworkAdapter adapter, INetworkNode sender, string servicename, bool revoke = false, BindScope scope = BindScope.Default)
		{
			// ToList takes a snapshot, so the Count test and the later assignment see the same
			// bindings.
			List<AdapterData> adapters = adapter.GetAdapterBindings(scope).ToList();

			if (adapters.Count == 0)
			{
				// When the requested scope yields no bindings, Local bindings are used instead.
				// These may also be empty, which leaves the endpoint with an empty list.
				adapters = adapter.GetAdapterBindings(BindScope.Local).ToList();
			}

			// pub<netname,<local-address,4>>
			ServiceResolverElement publish = new ServiceResolverElement();
			publish.ServiceName = servicename;
			publish.Action = revoke ? ServiceResolverAction.Revoke : ServiceResolverAction.Publication;
			// Local scope gives a depth of 0, and every other scope gives 1. For example,
			// BindScope.Default gives 1.
			publish.MaximumDepth = (scope == BindScope.Local) ? 0 : 1;
			ServiceEndpointDescriptor endpoint = new ServiceEndpointDescriptor();
			endpoint.ServiceAddress = sender.Address;
			endpoint.Bindings = adapters;
			// WithEndpoint returns the element to use, so its result is reassigned.
			publish = publish.WithEndpoint(endpoint);
			return publish;
		}

		/// <summary>
		/// M4212-04: create name resolution request message.
		/// </summary>
		public static NetworkStatusMessage CreateServiceResolverRequest(INetworkAdapter adapter, INetworkNode sender, string servicename, ServiceResolverAction action = ServiceResolverAction.Lookup)
		{
			ServiceResolverElement element = new ServiceResolverElement();
			element.Action = action;
			element.ServiceName = servicename;

			// Only Publication attaches an endpoint, using Default-scope bindings without the
			// Local fallback that CreateServicePublication applies. Lookup and the other actions
			// carry only the name and the action.
			switch (action)
			{
				case ServiceResolverAction.Publication:
					{
						ServiceEndpointDescriptor endpoint = new ServiceEndpointDescriptor();
						endpoint.ServiceAddress = sender.Address;
						endpoint.Bindings = adapter.GetAdapterBindings(BindScope.Default).ToList();
						element = element.WithEndpoint(endpoint);
					}
					break;
			}

			NetworkStatusMessage message = new NetworkStatusMessage();
			message.Sender = sender.Address;
			// The request is addressed to the adapter's own local address, with the node's address
			// as sender.
			message.Recipient = adapter.LocalAddress;
			// WithContent's result replaces message, so the element travels as its content.
			message = message.WithContent(element);
			return message;
		}
	}
}
