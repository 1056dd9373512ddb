/*
 * Content given as an expression, parsed from ExpressionSyntax and serialized as member 0x10.
 */
namespace QUASADEX.Commands.Content.Specifiers
{
	[Common.SyntaxSpecificationAttribute("\r\n        ExpressionSyntax . Expression = $ .\r\n    ")]
	public class StringContentSpecifier : QUASADEX.Commands.ContentSpecifier
	{
		[QUASADEX.Attributes.SerializationSyntaxAttribute(0x10L)]
		public object Expression;
	}
}
