namespace QUASADEX.Language.Syntax
{
    using Common;

    /// <summary>
    /// This represents an expression argument to a system command, or a string for a 
    /// protected value.
    /// </summary>
    [SyntaxSpecification(@"
        (
            identifier . Argument = MakeString($) .
        |
            ExpressionSyntax . Argument = $ .
        )
    ")]
    public class LabelSyntax
    {
        /// <summary>
        /// Holds a string when the input was a bare identifier, otherwise the parsed expression
        /// node.
        /// </summary>
        public object Argument;
    }
}
