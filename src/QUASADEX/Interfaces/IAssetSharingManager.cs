/*
 * Queries objects by locator for a requestor and returns an array.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Interfaces
{

public interface IAssetSharingManager
{
    object[] QueryObject(object locator, object requestor);
}
}
