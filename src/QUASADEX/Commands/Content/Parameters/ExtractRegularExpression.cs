/*
 * Extraction rule holding one expression, which the syntax fills from ExpressionSyntax.
 */
namespace QUASADEX.Commands.Content.Parameters
{
	[Common.SyntaxSpecificationAttribute("\r\n        ExpressionSyntax . Expression = $ .\r\n    ")]
	public class ExtractRegularExpression : QUASADEX.Commands.Content.Parameters.ExtractParameter
	{
		public object Expression;
	}
}
