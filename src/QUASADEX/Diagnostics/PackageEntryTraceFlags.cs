/*
 * Declares PackageEntryTraceFlag under PackageTraceFlag with two empty subclasses, so each
 * subclass sits in a three-level chain.
 */
namespace QUASADEX.Diagnostics
{
	public class PackageEntryTraceFlag : PackageTraceFlag
	{
		public PackageEntryTraceFlag()
		{
		}
	}

	public class PackageEntryStateTraceFlag : PackageEntryTraceFlag
	{
		public PackageEntryStateTraceFlag()
		{
		}
	}

	public class PackageEntryEventsTraceFlag : PackageEntryTraceFlag
	{
		public PackageEntryEventsTraceFlag()
		{
		}
	}
}
