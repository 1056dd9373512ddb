/*
 * Declares MailRouterTraceFlag under MailBoxTraceFlag, with three empty subclasses beneath it, so
 * each subclass sits in a three-level chain.
 */
namespace QUASADEX.Diagnostics
{
	public class MailRouterTraceFlag : MailBoxTraceFlag
	{
		/// <summary>
		/// The explicit base() call matches the call C# adds implicitly.
		/// </summary>
		public MailRouterTraceFlag() : base()
		{
		}
	}

	public class MailRouterVerboseTraceFlag : MailRouterTraceFlag
	{
		public MailRouterVerboseTraceFlag()
		{
		}
	}

	public class MailRouterStateTraceFlag : MailRouterTraceFlag
	{
		public MailRouterStateTraceFlag()
		{
		}
	}

	public class MailRouterEventsTraceFlag : MailRouterTraceFlag
	{
		public MailRouterEventsTraceFlag()
		{
		}
	}
}
