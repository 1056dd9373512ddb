/*
 * Empty abstract base for the console commands, adding nothing to ICommandBase.
 */
namespace QUASADEX.Commands.Console
{
	public abstract class ConsoleCommand : QUASADEX.Commands.ICommandBase
	{
	}
}
