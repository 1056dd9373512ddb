/*
 * Console command that switches notifications on or off through Enable.
 */
namespace QUASADEX.Commands.Console
{
	public class ConsoleNotificationControlCommand : QUASADEX.Commands.Console.ConsoleCommand
	{
		public bool Enable;
	}
}
