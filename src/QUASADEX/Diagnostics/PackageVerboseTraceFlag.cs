/*
 * Declares one empty marker class that derives directly from PackageTraceFlag.
 */
namespace QUASADEX.Diagnostics
{
	public class PackageVerboseTraceFlag : PackageTraceFlag
	{
		public PackageVerboseTraceFlag()
		{
		}
	}
}
