/*
 * Declares one marker class with no state and a do-nothing constructor.
 */
namespace QUASADEX.Diagnostics
{
	public class CubeProviderMarkTraceFlag
	{
		public CubeProviderMarkTraceFlag()
		{
		}
	}
}
