using Common;
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Attributes;
namespace QUASADEX.Commands.Asset
{
    /// <summary>
    /// Represents an asset-load request.
    /// <remarks>
    /// The result is either the current value of the asset, or the requested asset, if a namespacepath specifying
    /// <c>asset</c> type was incldued.
    /// </remarks>
    /// </summary>
    [SyntaxSpecification(@"
        (
            NamespacePathSpecifier . Source = $ . 
        )
    ")]
    public class AssetLoadCommand : AssetCommand, ICommandWithResult
    {
        /// <summary>
        /// Specifies the source of the namespace path.
        /// </summary>
        public object Source;
    }
}
