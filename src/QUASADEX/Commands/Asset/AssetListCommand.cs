using Common;
using System.Collections.Generic;
using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Commands.Security;
namespace QUASADEX.Commands.Asset
{
    /// <summary>
    /// Command for getting the asset list.
    /// </summary>
    [SyntaxSpecification(@"
        [ 
            asset . Source = Translate($) . 
        ]
        {
            general-string . AddModifier(MakeString($)) .
        }
    ")]
    [PermissionRequirement(typeof(ReadAccess))]
    [SerializationSyntax(SyntaxIdentifier.AssetListCommand)]
    public class AssetListCommand : AssetCommand, ICommandWithNoCapture
    {
        /// <summary>
        /// Hook for syntax construction.
        /// </summary>
        /// <param name="argument">Specifies the modifier to apply.</param>
        void AddModifier(object argument) => Modifiers.Add(argument);
        
        /// <summary>
        /// Specifies the source of the asset for which to obtain the list.
        /// </summary>
        [SerializationSyntax(1)]
        public IAssetIdentifier Source;

        /// <summary>
        /// Specifies zero or more modifiers, which can restrict the scope or individual items of the resulting
        /// collection.
        /// </summary>
        [SerializationSyntax(2)]
        public List<object> Modifiers = new List<object>();
    }
}
