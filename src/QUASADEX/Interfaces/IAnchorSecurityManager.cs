/*
 * Opens a security handle from a byte anchor, an acting principal and cube storage, with a create
 * flag.
 */
using Security;
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Interfaces;

namespace QUASADEX.Interfaces
{
public interface IAnchorSecurityManager
{
    ISecurityHandle OpenSecurityAnchor(byte[] anchor, IPrincipalHandle actor, ICubeStorage storage, bool create);
}
}
