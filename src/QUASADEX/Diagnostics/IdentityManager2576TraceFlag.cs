/*
 * Declares one marker class with no state and an empty constructor.
 */
namespace QUASADEX.Diagnostics
{
	public class IdentityManager2576TraceFlag
	{
		public IdentityManager2576TraceFlag()
		{
		}
	}
}
