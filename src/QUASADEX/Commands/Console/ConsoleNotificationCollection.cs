/*
 * Batch of console notifications with the last sequence reached and a termination flag. Items
 * starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Console
{
	public class ConsoleNotificationCollection
	{
		public long LastSequence;

		public bool Terminated;

		public System.Collections.Generic.List<QUASADEX.Commands.Console.ConsoleNotificationResult> Items = new System.Collections.Generic.List<QUASADEX.Commands.Console.ConsoleNotificationResult>();
	}
}
