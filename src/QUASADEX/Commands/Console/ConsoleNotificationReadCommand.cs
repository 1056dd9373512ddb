/*
 * Request to read notifications from a sequence, with a timeout and a requestor tag. It is marked
 * as possibly slow.
 */
namespace QUASADEX.Commands.Console
{
	[Common.SyntaxSpecificationAttribute]
	public class ConsoleNotificationReadCommand : QUASADEX.Commands.Console.ConsoleCommand, QUASADEX.Interfaces.ICommandMayBeSlow
	{
		public long Sequence;

		public object Timeout;

		public object RequestorTag;
	}
}
