/*
 * Declares RemoteKeyStoreTraceFlag and two empty subclasses for IO and summary. Their explicit
 * base() calls change nothing.
 */
namespace QUASADEX.Diagnostics
{
	public class RemoteKeyStoreTraceFlag
	{
		public RemoteKeyStoreTraceFlag()
		{
		}
	}

	public class RemoteKeyStoreIOTraceFlag : RemoteKeyStoreTraceFlag
	{
		public RemoteKeyStoreIOTraceFlag()
			: base()
		{
		}
	}

	public class RemoteKeyStoreSummaryTraceFlag : RemoteKeyStoreTraceFlag
	{
		public RemoteKeyStoreSummaryTraceFlag()
			: base()
		{
		}
	}
}
