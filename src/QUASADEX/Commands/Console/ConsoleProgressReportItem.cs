/*
 * Progress snapshot for one URI: percent done, active items and labels.
 */
namespace QUASADEX.Commands.Console
{
	public class ConsoleProgressReportItem
	{
		public string URI;

		public int PercentCompleted;

		public int ItemsActive;

		public string[] Labels;
	}
}
