/*
 * Declares StorageManagerTraceFlag, two direct subclasses, and two subclasses of the events flag.
 * All of them are empty.
 */
namespace QUASADEX.Diagnostics
{
	public class StorageManagerTraceFlag
	{
		public StorageManagerTraceFlag()
		{
		}
	}

	public class StorageManagerVerboseTraceFlag : StorageManagerTraceFlag
	{
		public StorageManagerVerboseTraceFlag()
			: base()
		{
		}
	}

	/// <summary>
	/// This is the parent of the entry-events and manager-events flags, so a type test for it
	/// matches three classes.
	/// </summary>
	public class StorageManagerEventsTraceFlag : StorageManagerTraceFlag
	{
		public StorageManagerEventsTraceFlag()
			: base()
		{
		}
	}

	public class StorageManagerEntryEventsTraceFlag : StorageManagerEventsTraceFlag
	{
		public StorageManagerEntryEventsTraceFlag()
			: base()
		{
		}
	}

	public class StorageManagerManagerEventsTraceFlag : StorageManagerEventsTraceFlag
	{
		public StorageManagerManagerEventsTraceFlag()
			: base()
		{
		}
	}
}
