/*
 * Content command with no parameters; the type alone identifies the request.
 */
namespace QUASADEX.Commands.Content
{
	public class ContentTypeMapGetCommand : QUASADEX.Commands.Content.ContentCommand
	{
	}
}
