namespace QUASADEX.Language.Syntax
{
    using Common;

    /// <summary>
    /// This represents a point in time, either as a label or as a relative offset with an optional unit.
    /// </summary>
    [SyntaxSpecification(@"
        (
            LabelSyntax . Argument = $ .
        |
            '+' 
            ExpressionSyntax . Argument = $ .
            [
                LabelSyntax . Unit = $ .
            ]
        )
    ")]
    public class TimeSpecifierSyntax
    {
        /// <summary>
        /// Either a LabelSyntax result or the expression after '+'.
        /// </summary>
        public object Argument;
        /// <summary>
        /// Set only in the '+' form, and even then only when a unit label follows.
        /// </summary>
        public object Unit;
    }
}
