/*
 * Empty abstract base shared by the content type registration commands.
 */
namespace QUASADEX.Commands.Content
{
	public abstract class ContentTypeRegisterCommandBase : QUASADEX.Commands.Content.ContentTypeCommand
	{
	}
}
