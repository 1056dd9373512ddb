/*
 * Empty marker classes for file-store tracing. Each trace category derives from
 * FileStoreTraceFlag, so an `is` check against the base type matches every category.
 */
using DORLERIA.Interfaces;

namespace DORLERIA.Diagnostics
{
	public class FileStoreTraceFlag { }
	public class FileStoreVerboseTraceFlag : FileStoreTraceFlag { }
	public class FileStoreStateTraceFlag : FileStoreTraceFlag { }
	public class FileStoreEventsTraceFlag : FileStoreTraceFlag { }
	public class FileStoreWriteTraceFlag : FileStoreTraceFlag { }
	public class FileStoreReadTraceFlag : FileStoreTraceFlag { }
	public class FileStoreIOTraceFlag : FileStoreTraceFlag { }
}
// DORLERIA.Diagnostics
