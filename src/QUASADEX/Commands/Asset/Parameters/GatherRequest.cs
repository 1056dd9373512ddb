/*
 * Holds one parsed gather element: an identifier key, then '=' and an expression as argument.
 */
using Common;
namespace QUASADEX.Commands.Asset.Parameters
{
    [SyntaxSpecification(@"
        identifier . Key = MakeString($) .
        '='
        ExpressionSyntax . Argument = $ .
    ")]
    public class GatherRequest
    {
        public object Key;
        public object Argument;
    }
}
