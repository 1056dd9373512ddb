/*
 * Pairs a content type identifier with its handler object.
 */
namespace QUASADEX.Commands.Content
{
	public class ContentTypeHandlerMapping
	{
		public string ID;

		public object Handler;
	}
}
