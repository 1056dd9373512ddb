using QUASADEX;
using QUASADEX.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Attributes;
namespace QUASADEX.Commands.Asset
{
    /// <summary>
    /// Represents an asset-revoke request.
    /// </summary>
    public class AssetRevokeCommand : AssetSharingCommand
    {
        /// <summary>
        /// Specifies the argument for this asset revoke request
        /// </summary>
        public object Argument;
    }
}
