/*
 * Declares one marker class with no state and a do-nothing constructor.
 */
namespace QUASADEX.Diagnostics
{
	public class SessionConnectorIOTraceFlag
	{
		public SessionConnectorIOTraceFlag()
		{
		}
	}
}
