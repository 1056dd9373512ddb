/*
 * Declares one marker class with no fields and a do-nothing constructor.
 */
namespace QUASADEX.Diagnostics
{
	public class CubeStorageKeyStateIOTraceFlag
	{
		public CubeStorageKeyStateIOTraceFlag()
		{
		}
	}
}
