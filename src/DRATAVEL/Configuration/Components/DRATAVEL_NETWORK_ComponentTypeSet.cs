/*
 * Keeps a private static array of three network component types from the Network namespace; the
 * empty constructor sets nothing up.
 */
using System;
using DRATAVEL.Network;

namespace DRATAVEL.Configuration.Components
{
#region *     class DRATAVEL_NETWORK_ComponentTypeSet

	internal class DRATAVEL_NETWORK_ComponentTypeSet
	{

		public DRATAVEL_NETWORK_ComponentTypeSet()
		{

		}

		private static readonly Type[] _types = new Type[]
		{
			typeof(Network.CubeNetClient),
			typeof(Network.CUBE5122Server),
			typeof(Network.CUBE5122ServiceNode),
		};

	}

#endregion
}
