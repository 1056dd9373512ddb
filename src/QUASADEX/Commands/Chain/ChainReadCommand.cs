/*
 * Read request for a chain. The syntax sets only Chain, so Position, NumberOfBlocks and Filter
 * keep their defaults.
 */
namespace QUASADEX.Commands.Chain
{
	[Common.SyntaxSpecificationAttribute("\r\n        identifier-with-suffix . Chain = Translate($) .\r\n    ")]
	public class ChainReadCommand : QUASADEX.Commands.Chain.ChainCommand
	{
		public object Chain;

		public long Position;

		public long NumberOfBlocks;

		public object Filter;
	}
}
