/*
 * One file store item: its kind, content length and content key.
 */
namespace QUASADEX.Commands.Content.Results
{
	public class FileStoreItemDescriptor
	{
		public QUASADEX.Attributes.SyntaxIdentifier Kind;

		public long ContentLength;

		public QUASADEX.Commands.BinaryIdentifier ContentKey;
	}
}
