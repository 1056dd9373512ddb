/*
 * Declares a base marker class and three empty subclasses, so a type test on
 * KeyStoreContainerTraceFlag matches all four classes.
 */
namespace QUASADEX.Diagnostics
{
	public class KeyStoreContainerTraceFlag
	{
		public KeyStoreContainerTraceFlag()
		{
		}
	}

	public class KeyStoreContainerEventsTraceFlag : KeyStoreContainerTraceFlag
	{
		public KeyStoreContainerEventsTraceFlag()
		{
		}
	}

	public class KeyStoreContainerStateTraceFlag : KeyStoreContainerTraceFlag
	{
		public KeyStoreContainerStateTraceFlag()
		{
		}
	}

	public class KeyStoreContainerVerboseTraceFlag : KeyStoreContainerTraceFlag
	{
		public KeyStoreContainerVerboseTraceFlag()
		{
		}
	}
}
