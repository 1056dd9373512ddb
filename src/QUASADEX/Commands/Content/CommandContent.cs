/*
 * Empty abstract base for content carried along with a command.
 */
namespace QUASADEX.Commands.Content
{
	public abstract class CommandContent
	{
	}
}
