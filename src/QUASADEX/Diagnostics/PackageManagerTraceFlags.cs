/*
 * Declares PackageManagerTraceFlag under PackageTraceFlag, plus two empty subclasses for events
 * and warnings.
 */
namespace QUASADEX.Diagnostics
{
	public class PackageManagerTraceFlag : PackageTraceFlag
	{
		public PackageManagerTraceFlag()
		{
		}
	}

	public class PackageManagerEventsTraceFlag : PackageManagerTraceFlag
	{
		public PackageManagerEventsTraceFlag()
		{
		}
	}

	public class PackageManagerWarningsTraceFlag : PackageManagerTraceFlag
	{
		public PackageManagerWarningsTraceFlag()
		{
		}
	}
}
