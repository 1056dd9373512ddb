/*
 * Defines a base marker class and seven subclasses, none of which holds state or logic. Every
 * constructor is empty, so creating any of these objects has no side effects. The only link
 * between them is inheritance, so a runtime type test against CubeClusterClientTraceFlag matches
 * all eight classes, while a test against a subclass matches only that subclass.
 */
namespace QUASADEX.Diagnostics
{
	public class CubeClusterClientTraceFlag
	{
		public CubeClusterClientTraceFlag()
		{
		}
	}

	public class CubeClusterClientEventsTraceFlag : CubeClusterClientTraceFlag
	{
		public CubeClusterClientEventsTraceFlag()
		{
		}
	}

	public class CubeClusterClientStateTraceFlag : CubeClusterClientTraceFlag
	{
		public CubeClusterClientStateTraceFlag()
		{
		}
	}

	public class CubeClusterClientOperationTraceFlag : CubeClusterClientTraceFlag
	{
		public CubeClusterClientOperationTraceFlag()
		{
		}
	}

	public class CubeClusterClientDisableTraceFlag : CubeClusterClientTraceFlag
	{
		public CubeClusterClientDisableTraceFlag()
		{
		}
	}

	public class CubeClusterClientIOTraceFlag : CubeClusterClientTraceFlag
	{
		public CubeClusterClientIOTraceFlag()
		{
		}
	}

	public class CubeClusterClientConnectTraceFlag : CubeClusterClientTraceFlag
	{
		public CubeClusterClientConnectTraceFlag()
		{
		}
	}

	public class CubeClusterClientVerboseTraceFlag : CubeClusterClientTraceFlag
	{
		public CubeClusterClientVerboseTraceFlag()
		{
		}
	}
}
