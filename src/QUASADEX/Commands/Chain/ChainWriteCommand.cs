/*
 * Write request for a chain. The syntax sets the target after TO and the content. Credentials has
 * no clause and is set only from code.
 */
namespace QUASADEX.Commands.Chain
{
    [Common.SyntaxSpecificationAttribute(@"
        {
            TO identifier-with-suffix . Chain = Translate($) .
        |
            ContentSpecifier . Content = $ .
        }
    ")]
	public class ChainWriteCommand : QUASADEX.Commands.Chain.ChainCommand
	{
		public object Chain;

		public object Content;

		public object[] Credentials;
	}
}
