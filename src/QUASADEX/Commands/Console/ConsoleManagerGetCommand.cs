/*
 * Console command with no parameters; its type alone identifies the request.
 */
namespace QUASADEX.Commands.Console
{
	public class ConsoleManagerGetCommand : QUASADEX.Commands.Console.ConsoleCommand
	{
	}
}
