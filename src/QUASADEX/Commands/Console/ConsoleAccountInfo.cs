/*
 * One account entry for the console, flagged when it is the default.
 */
namespace QUASADEX.Commands.Console
{
	public class ConsoleAccountInfo
	{
		public string URI;

		public string Label;

		public QUASADEX.Commands.BinaryIdentifier AccountIdentifier;

		public bool IsDefault;
	}
}
