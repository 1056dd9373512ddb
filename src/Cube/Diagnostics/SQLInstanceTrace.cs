/*
 * Declares two empty classes named as SQL verbose trace flags.
 */
namespace Cube.Diagnostics
{
	public class SQLNotificationReaderVerboseTraceFlags
	{
	}

	public class SQLInstanceVerboseTraceFlag
	{
	}
}
