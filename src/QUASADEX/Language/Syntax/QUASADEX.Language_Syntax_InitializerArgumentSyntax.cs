/*
 * The grammar fills Name from a label and, after '=', Value from an expression.
 */
using Common;

using QUASADEX.Attributes;

namespace QUASADEX.Language.Syntax
{
    [SyntaxSpecification(
@"
        LabelSyntax . Name = $ .
        '='
        ExpressionSyntax . Value = $ .
    "
    )]
    public class InitializerArgumentSyntax
    {
        public object Name;

        public object Value;
    }
}
