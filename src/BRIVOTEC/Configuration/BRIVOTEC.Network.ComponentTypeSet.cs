/*
 * Collects a fixed set of type references into one static array: network adapters, the service
 * resolver and dispatcher, the component registry, network exceptions, the address converter,
 * defaults, the authentication client and server, and access control list helpers. The array
 * belongs to the class rather than to instances, so an instance made with the empty constructor
 * adds nothing to it.
 */
using System;

namespace BRIVOTEC.Configuration
{
	/// <summary>
	/// BRIVOTEC .NET+ type registrations.
	/// </summary>
	internal class BRIVOTEC_Network_ComponentTypeSet
    {
		public BRIVOTEC_Network_ComponentTypeSet() { }

		/// <summary>
		/// Each typeof entry is bound at compile time, so renaming or removing a listed type breaks
		/// the build here.
		/// </summary>
		private static readonly Type[] _types = {
			typeof(BRIVOTEC.Network.Logical.NetworkAdapter),
			typeof(BRIVOTEC.Network.Sockets.LocalNetworkAdapter),
			typeof(BRIVOTEC.Network.Sockets.InternetNetworkAdapter),
			typeof(BRIVOTEC.Network.Services.ServiceResolver),
			typeof(BRIVOTEC.Network.Services.ServiceDispatcher),
			typeof(BRIVOTEC.Infrastructure.ComponentRegistry),
			typeof(BRIVOTEC.Network.Exceptions.ServiceNameException),
			typeof(BRIVOTEC.Network.Exceptions.TransmissionErrorException),
			typeof(BRIVOTEC.Network.Exceptions.ServiceStatusException),
			typeof(BRIVOTEC.Network.Exceptions.AuthenticationException),
			typeof(BRIVOTEC.Network.Exceptions.NetworkBroadcastNotAllowedException),
			typeof(BRIVOTEC.Converters.NetworkAddressConverter),
			typeof(BRIVOTEC.Network.Exceptions.PublicBindingsUnavailableException),
			typeof(BRIVOTEC.Network.NetworkDefaults),
			typeof(NetworkManager),
			typeof(BRIVOTEC.Network.INetworkAdapterExtensions),
			typeof(BRIVOTEC.Security.P4759.P4759AuthClient),
			typeof(BRIVOTEC.Security.P4759.P4759AuthServer),
			typeof(BRIVOTEC.Network.INetworkManagementNode),
			typeof(BRIVOTEC.Network.NetworkAddressFormat),
			typeof(BRIVOTEC.Security.CubeNetACLParser),
			typeof(BRIVOTEC.Security.CubeNetACLExtensions)
        };
    }
}
