/*
 * Declares a base marker class and three empty subclasses for events, state and listeners. A type
 * test on the base matches all four.
 */
namespace QUASADEX.Diagnostics
{
	public class NotificationManagerTraceFlag
	{
		public NotificationManagerTraceFlag()
		{
		}
	}

	public class NotificationManagerEventsTraceFlag : NotificationManagerTraceFlag
	{
		public NotificationManagerEventsTraceFlag()
		{
		}
	}

	public class NotificationManagerStateTraceFlag : NotificationManagerTraceFlag
	{
		public NotificationManagerStateTraceFlag()
		{
		}
	}

	public class NotificationManagerListenersTraceFlag : NotificationManagerTraceFlag
	{
		public NotificationManagerListenersTraceFlag()
		{
		}
	}
}
