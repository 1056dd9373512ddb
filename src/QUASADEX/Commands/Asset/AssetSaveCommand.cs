using Common;

namespace QUASADEX.Commands.Asset
{
    /// <summary>
    /// Represents an asset-save request.
    /// </summary>
    [SyntaxSpecification(@"
        (
            asset . Location = $ .
        |
            variable . Location = $ .
        |
            FILE NamespacePathSpecifier . Location = $ .
        )
    ")]
    public class AssetSaveCommand : AssetCommand, ICommandWithResult
    {
        /// <summary>
        /// Specifies the location
        /// </summary>
        public object Location;
    }
}
