/*
 * Declares MailBoxTraceFlag and eleven direct subclasses. None of them has fields, and every
 * constructor is empty, so creating any of them does nothing beyond allocating the object.
 */
namespace QUASADEX.Diagnostics
{
	/// <summary>
	/// MailRouterTraceFlag and its three subclasses also derive from this class. A type test on it
	/// therefore matches sixteen classes: itself, the eleven subclasses here and the four router
	/// flags.
	/// </summary>
	public class MailBoxTraceFlag
	{
		public MailBoxTraceFlag()
		{
		}
	}

	public class MailBoxChannelIOTraceFlag : MailBoxTraceFlag
	{
		public MailBoxChannelIOTraceFlag()
		{
		}
	}

	public class MailBoxVerboseTraceFlag : MailBoxTraceFlag
	{
		public MailBoxVerboseTraceFlag()
		{
		}
	}

	public class MailBoxEventsTraceFlag : MailBoxTraceFlag
	{
		public MailBoxEventsTraceFlag()
		{
		}
	}

	public class MailBoxForceCaptureTraceFlag : MailBoxTraceFlag
	{
		public MailBoxForceCaptureTraceFlag()
		{
		}
	}

	public class MailBoxLoadTraceFlag : MailBoxTraceFlag
	{
		public MailBoxLoadTraceFlag()
		{
		}
	}

	public class MailBoxReceiveTraceFlag : MailBoxTraceFlag
	{
		public MailBoxReceiveTraceFlag()
		{
		}
	}

	public class MailBoxStateTraceFlag : MailBoxTraceFlag
	{
		public MailBoxStateTraceFlag()
		{
		}
	}

	public class MailBoxWriteTraceFlag : MailBoxTraceFlag
	{
		public MailBoxWriteTraceFlag()
		{
		}
	}

	public class MailBoxNamespaceIOTraceFlag : MailBoxTraceFlag
	{
		public MailBoxNamespaceIOTraceFlag()
		{
		}
	}

	public class MailBoxNotificationsTraceFlag : MailBoxTraceFlag
	{
		public MailBoxNotificationsTraceFlag()
		{
		}
	}

	public class MailBoxCatalogTraceFlag : MailBoxTraceFlag
	{
		public MailBoxCatalogTraceFlag()
		{
		}
	}
}
