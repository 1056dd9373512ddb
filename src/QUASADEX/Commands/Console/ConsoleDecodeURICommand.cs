/*
 * Console command carrying a single URI string to be decoded.
 */
namespace QUASADEX.Commands.Console
{
	public class ConsoleDecodeURICommand : QUASADEX.Commands.Console.ConsoleCommand
	{
		public string URI;
	}
}
