/*
 * Empty abstract base for content type commands under ContentCommand.
 */
namespace QUASADEX.Commands.Content
{
	public abstract class ContentTypeCommand : QUASADEX.Commands.Content.ContentCommand
	{
	}
}
