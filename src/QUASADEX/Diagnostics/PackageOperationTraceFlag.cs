/*
 * Declares one empty marker class that does not derive from PackageTraceFlag.
 */
namespace QUASADEX.Diagnostics
{
	public class PackageOperationTraceFlag
	{
		public PackageOperationTraceFlag()
		{
		}
	}
}
