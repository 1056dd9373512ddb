using Common;

namespace QUASADEX.Commands.Asset
{
    /// <summary>
    /// Represents an asset-publish request.
    /// <remarks>
    /// The result is a list of asset identifiers. There is one element for each publisher service which was contacted,
    /// and the resulting identifier can then be used to inquire about the status of the publication request. Note that
    /// if an asset has been shared, then its identifier type is simply asset, and the associated locations of those
    /// shares can be determined by an asset query or subscribing reporting query.
    /// </remarks>
    /// </summary>
    [SyntaxSpecification(@"
        (
            identifier-with-suffix . Argument = Translate($) .
        |
            number . Argument = MakeLong($) .
        |
            FROM ICommandWithResult . Argument = $ .
        )
    ")]
    public class AssetPublishCommand : AssetSharingCommand
    {
        /// <summary>
        /// Specifies the argument to be passed with the asset publish request.
        /// </summary>
        public object Argument;
    }
}
