/*
 * Empty abstract base for content commands, adding nothing to ICommandBase.
 */
namespace QUASADEX.Commands.Content
{
	public abstract class ContentCommand : ICommandBase
	{
	}
}
