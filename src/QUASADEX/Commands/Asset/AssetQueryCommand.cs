using QUASADEX;
using QUASADEX.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Asset
{
    /// <summary>
    /// Represents an asset-query request.
    /// <remarks>
    /// The result is a report on the status of an asset-share or asset-query command which was previously processed,
    /// as well as any Asset Query shares of the Asset collections.
    /// </remarks>
    /// </summary>
    public class AssetQueryCommand : AssetSharingCommand
    {
        /// <summary>
        /// Specifies the argument for the query
        /// </summary>
        public object Argument;
    }

}
