namespace QUASADEX.Language.Syntax
{
    using QUASADEX.Interfaces;

    using Common;

    /// <summary>
    /// This represents a single parameter declaration.
    /// </summary>
    [SyntaxSpecification(@"
        variable . ID = Translate($) .
    ")]
    public class ParameterSyntax
    {
        /// <summary>
        /// Set from the variable token through Translate during parsing.
        /// </summary>
        public IVariableIdentifier ID;
    }
}
