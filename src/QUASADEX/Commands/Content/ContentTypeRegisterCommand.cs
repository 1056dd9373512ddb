/*
 * Registration request pairing a content type with a handler, both untyped.
 */
namespace QUASADEX.Commands.Content
{
	public class ContentTypeRegisterCommand : QUASADEX.Commands.Content.ContentTypeRegisterCommandBase
	{
		public object ContentType;

		public object Handler;
	}
}
