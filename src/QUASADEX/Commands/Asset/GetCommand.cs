using Common;
using QUASADEX.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Asset
{
    /// <summary>
    /// Command for getting an asset namespacepath.
    /// </summary>
    [SyntaxSpecification(@"
        identifier-with-suffix . ID = Translate($) .
    ")]
    [PermissionRequirement( typeof( ReadAccess ) )]
    public class GetCommand : AssetCommand, ICommandWithNoCapture
    {
        /// <summary>
        /// The parameterless constructor leaves ID null and WantCollection false, the same defaults
        /// as the optional-argument constructor.
        /// </summary>
        public GetCommand( ) { }

        /// <summary>
        /// ID and wantcollection are both optional, so new GetCommand(id) asks for a single item
        /// rather than a collection.
        /// </summary>
        public GetCommand(IAssetOrVariableIdentifier id = null, bool wantcollection = false)
        {
            ID = id;
            WantCollection = wantcollection;
        }

        /// <summary>
        /// Specifies the asset identifier.
        /// </summary>
        public IAssetOrVariableIdentifier ID { get; set; }

        /// <summary>
        /// Specifies that the caller wants a collection.
        /// </summary>
        public bool WantCollection;
    }
}
