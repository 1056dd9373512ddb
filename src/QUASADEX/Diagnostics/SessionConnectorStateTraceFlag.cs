/*
 * Declares one marker class with no fields and an empty constructor.
 */
namespace QUASADEX.Diagnostics
{
	public class SessionConnectorStateTraceFlag
	{
		public SessionConnectorStateTraceFlag()
		{
		}
	}
}
