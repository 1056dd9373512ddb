/*
 * Exposes an adapter's access control list through a get-only property.
 */
using BRIVOTEC.Security;

namespace BRIVOTEC.Network
{
	public interface INetworkAdapterAccessControl
    {
        CubeNetACL ACL { get; }
    }
}
