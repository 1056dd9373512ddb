/*
 * Declares MailTransmissionTraceFlag and five direct subclasses, none of which has fields or
 * logic. A type test on the base matches all six. The subclasses are siblings, so a test for one
 * never matches another.
 */
namespace QUASADEX.Diagnostics
{
	public class MailTransmissionTraceFlag
	{
		public MailTransmissionTraceFlag()
		{
		}
	}

	public class MailTransmissionVerboseTraceFlag : MailTransmissionTraceFlag
	{
		public MailTransmissionVerboseTraceFlag()
		{
		}
	}

	public class MailTransmissionStateTraceFlag : MailTransmissionTraceFlag
	{
		public MailTransmissionStateTraceFlag()
		{
		}
	}

	public class MailTransmissionEventsTraceFlag : MailTransmissionTraceFlag
	{
		public MailTransmissionEventsTraceFlag()
		{
		}
	}

	public class MailTransmissionPlanTraceFlag : MailTransmissionTraceFlag
	{
		public MailTransmissionPlanTraceFlag()
		{
		}
	}

	public class MailTransmissionSummaryTraceFlag : MailTransmissionTraceFlag
	{
		public MailTransmissionSummaryTraceFlag()
		{
		}
	}
}
