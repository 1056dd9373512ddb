using Common;
using QUASADEX.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Asset
{
    /// <summary>
    /// Represents a command to set the value of an asset or variable.
    /// </summary>
    [SyntaxSpecification(@"
        identifier-with-suffix . ID = Translate($) .
        '=' 
        AssetValueSyntax . Value = $ .
    ")]
    [SerializationSyntax(SyntaxIdentifier.SetCommand)]

   
    public class SetCommand: AssetCommand 
    {
        /// <summary>
        /// Specifies the asset identifier.
        /// </summary>
        [SerializationSyntax(1)]
        public IAssetOrVariableIdentifier ID;

        /// <summary>
        /// Gets/sets the value for this set command.
        /// </summary>
        [SerializationSyntax(2)]
        public object Value;
    }
}
