namespace QUASADEX.Commands.Chain
{
	/// <summary>
	/// One block, linked to the previous one by PreviousBlockKey.
	/// </summary>
	public class ChainBlockInfo
	{
		public object Locator;

		public QUASADEX.ContentType ContentType;

		public QUASADEX.BinaryIdentifier ContentKey;

		public long Sequence;

		public QUASADEX.Commands.Content.Specifiers.ContentSpecifier Content;

		public System.DateTime InsertTime;

		public QUASADEX.BinaryIdentifier PreviousBlockKey;

		public QUASADEX.BinaryIdentifier BlockKey;
	}
}
