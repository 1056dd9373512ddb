/*
 * A plain record that describes the log collector: its implementation type name and the number of
 * messages it holds.
 */
using Common;

namespace MIF.Logging.Data
{
	public class LogCollectorMI
	{
		public string Implementation;

		public int NumberOfMessages;
	}
}
