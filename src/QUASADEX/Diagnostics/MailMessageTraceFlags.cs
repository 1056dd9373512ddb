/*
 * Declares MailMessageTraceFlag and eight direct subclasses, none of which holds state or does
 * anything when constructed. A type test on the base matches all nine classes. Each subclass
 * matches only itself, because none derives from another.
 */
namespace QUASADEX.Diagnostics
{
	public class MailMessageTraceFlag
	{
		public MailMessageTraceFlag()
		{
		}
	}

	public class MailMessageEncodingTraceFlag : MailMessageTraceFlag
	{
		public MailMessageEncodingTraceFlag()
		{
		}
	}

	public class MailMessageVerboseTraceFlag : MailMessageTraceFlag
	{
		public MailMessageVerboseTraceFlag()
		{
		}
	}

	public class MailMessageWarningTraceFlag : MailMessageTraceFlag
	{
		public MailMessageWarningTraceFlag()
		{
		}
	}

	public class MailMessageValidationTraceFlag : MailMessageTraceFlag
	{
		public MailMessageValidationTraceFlag()
		{
		}
	}

	public class MailMessageTemporaryStorageUseTraceFlag : MailMessageTraceFlag
	{
		public MailMessageTemporaryStorageUseTraceFlag()
		{
		}
	}

	public class MailMessageStateTraceFlag : MailMessageTraceFlag
	{
		public MailMessageStateTraceFlag()
		{
		}
	}

	public class MailMessageEventsTraceFlag : MailMessageTraceFlag
	{
		public MailMessageEventsTraceFlag()
		{
		}
	}

	public class MailMessageAttributesTraceFlag : MailMessageTraceFlag
	{
		public MailMessageAttributesTraceFlag()
		{
		}
	}
}
