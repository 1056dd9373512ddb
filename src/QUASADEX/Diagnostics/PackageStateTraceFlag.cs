/*
 * Declares one empty marker class that derives directly from PackageTraceFlag.
 */
namespace QUASADEX.Diagnostics
{
	public class PackageStateTraceFlag : PackageTraceFlag
	{
		public PackageStateTraceFlag()
		{
		}
	}
}
