/*
 * Declares an abstract base marker class and four empty subclasses of it.
 */
namespace QUASADEX.Diagnostics
{
	/// <summary>
	/// The class is abstract and its constructor is protected, so it cannot be created directly.
	/// Only the four subclasses here can be instantiated, and each one calls this empty
	/// constructor.
	/// </summary>
	public abstract class MailRecipientTraceFlag
	{
		protected MailRecipientTraceFlag()
		{
		}
	}

	public class MailRecipientStateTraceFlag : MailRecipientTraceFlag
	{
		public MailRecipientStateTraceFlag()
		{
		}
	}

	public class MailRecipientEventsTraceFlag : MailRecipientTraceFlag
	{
		public MailRecipientEventsTraceFlag()
		{
		}
	}

	public class MailRecipientVerboseTraceFlag : MailRecipientTraceFlag
	{
		public MailRecipientVerboseTraceFlag()
		{
		}
	}

	public class MailRecipientWarningsTraceFlag : MailRecipientTraceFlag
	{
		public MailRecipientWarningsTraceFlag()
		{
		}
	}
}
