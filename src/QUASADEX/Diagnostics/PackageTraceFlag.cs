/*
 * Declares the root marker class for the package entry, events, finder, manager, state and verbose
 * flags.
 */
namespace QUASADEX.Diagnostics
{
	public class PackageTraceFlag
	{
		public PackageTraceFlag()
		{
		}
	}
}
