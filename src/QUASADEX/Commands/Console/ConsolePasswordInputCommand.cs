/*
 * Parameterless console command with an empty syntax specification attached.
 */
namespace QUASADEX.Commands.Console
{
	[Common.SyntaxSpecificationAttribute]
	public class ConsolePasswordInputCommand : QUASADEX.Commands.Console.ConsoleCommand
	{
	}
}
