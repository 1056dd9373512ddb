/*
 * One notification: its URI, its kind and optional progress details.
 */
namespace QUASADEX.Commands.Console
{
	public class ConsoleNotificationResult
	{
		public string URI;

		public object NotificationKind;

		public QUASADEX.Commands.Console.ConsoleProgressReportItem Progress;
	}
}
