/*
 * Declares one marker class with no fields and an empty constructor.
 */
namespace QUASADEX.Diagnostics
{
	public class CubeProviderServerInstanceTraceFlag
	{
		public CubeProviderServerInstanceTraceFlag()
		{
		}
	}
}
