/*
 * Result-producing console command holding an adapter and a format, both untyped.
 */
namespace QUASADEX.Commands.Console
{
	public class ConsoleEmulationCreateCommand : QUASADEX.Commands.Console.ConsoleCommand, QUASADEX.Commands.ICommandWithResult, QUASADEX.Commands.ICommandBase
	{
		public object Adapter;

		public object Format;
	}
}
