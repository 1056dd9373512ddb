/*
 * Declares PasswordContextTraceFlag and four empty subclasses for verbose, warning, state and
 * events. A type test on the base matches all five classes.
 */
namespace QUASADEX.Diagnostics
{
	public class PasswordContextTraceFlag
	{
		public PasswordContextTraceFlag()
		{
		}
	}

	public class PasswordContextVerboseTraceFlag : PasswordContextTraceFlag
	{
		public PasswordContextVerboseTraceFlag()
		{
		}
	}

	public class PasswordContextWarningTraceFlag : PasswordContextTraceFlag
	{
		public PasswordContextWarningTraceFlag()
		{
		}
	}

	public class PasswordContextStateTraceFlag : PasswordContextTraceFlag
	{
		public PasswordContextStateTraceFlag()
		{
		}
	}

	public class PasswordContextEventsTraceFlag : PasswordContextTraceFlag
	{
		public PasswordContextEventsTraceFlag()
		{
		}
	}
}
