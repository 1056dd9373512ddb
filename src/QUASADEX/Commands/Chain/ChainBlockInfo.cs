/*
 * Plain record for one block of a chain: its Sequence, content and type, insert time, and its own
 * key and the previous block's key.
 */
namespace QUASADEX.Commands.Chain
{
	public class ChainBlockInfo
	{
		public object Locator;

		public QUASADEX.ContentType ContentType;

		public QUASADEX.Commands.BinaryIdentifier ContentKey;

		public long Sequence;

		public QUASADEX.Commands.ContentSpecifier Content;

		public System.DateTime InsertTime;

		public QUASADEX.Commands.BinaryIdentifier PreviousBlockKey;

		public QUASADEX.Commands.BinaryIdentifier BlockKey;
	}
}
