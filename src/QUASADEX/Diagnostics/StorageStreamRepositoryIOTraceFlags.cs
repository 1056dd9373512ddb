/*
 * Declares a base marker class with empty write and read subclasses. A type test on the base
 * matches all three.
 */
namespace QUASADEX.Diagnostics
{
	public class StorageStreamRepositoryIOTraceFlag
	{
		public StorageStreamRepositoryIOTraceFlag()
		{
		}
	}

	public class StorageStreamRepositoryWriteTraceFlag : StorageStreamRepositoryIOTraceFlag
	{
		public StorageStreamRepositoryWriteTraceFlag()
			: base()
		{
		}
	}

	public class StorageStreamRepositoryReadTraceFlag : StorageStreamRepositoryIOTraceFlag
	{
		public StorageStreamRepositoryReadTraceFlag()
			: base()
		{
		}
	}
}
