/*
 * Declares an empty marker class that derives from StorageManagerTraceFlag, so type tests on that
 * base match it too.
 */
namespace QUASADEX.Diagnostics
{
	public class StorageStreamOperationTraceFlag : StorageManagerTraceFlag
	{
		public StorageStreamOperationTraceFlag()
		{
		}
	}
}
