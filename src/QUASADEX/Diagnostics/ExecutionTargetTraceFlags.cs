/*
 * Declares a tree of 22 empty marker classes rooted at ExecutionTargetTraceFlag, none with fields
 * or logic. Most derive from the root directly, but there are two deeper branches: three flags
 * under ExecutionTargetCommandTraceFlag and one under ExecutionTargetAllEventsTraceFlag. A type
 * test against any class here matches that class and all its descendants, so a test against the
 * root matches all 22.
 */
namespace QUASADEX.Diagnostics
{
	public class ExecutionTargetTraceFlag
	{
		public ExecutionTargetTraceFlag()
		{
		}
	}

	public class ExecutionTargetFactoryTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetFactoryTraceFlag()
		{
		}
	}

	public class ExecutionTargetPrivilegeTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetPrivilegeTraceFlag()
		{
		}
	}

	public class ExecutionTargetCaptureTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetCaptureTraceFlag()
		{
		}
	}

	public class ExecutionTargetObjectReferenceTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetObjectReferenceTraceFlag()
		{
		}
	}

	public class ExecutionTargetLifeCycleTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetLifeCycleTraceFlag()
		{
		}
	}

	/// <summary>
	/// This is the parent of the Error, Slow and All command flags below, so a type test for it
	/// matches all four command classes.
	/// </summary>
	public class ExecutionTargetCommandTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetCommandTraceFlag()
		{
		}
	}

	public class ExecutionTargetCommandErrorTraceFlag : ExecutionTargetCommandTraceFlag
	{
		public ExecutionTargetCommandErrorTraceFlag()
		{
		}
	}

	public class ExecutionTargetCommandSlowTraceFlag : ExecutionTargetCommandTraceFlag
	{
		public ExecutionTargetCommandSlowTraceFlag()
		{
		}
	}

	/// <summary>
	/// Despite its name, this class is a sibling of the Error and Slow flags and not their parent.
	/// A type test for it matches only itself.
	/// </summary>
	public class ExecutionTargetCommandAllTraceFlag : ExecutionTargetCommandTraceFlag
	{
		public ExecutionTargetCommandAllTraceFlag()
		{
		}
	}

	public class ExecutionTargetSessionTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetSessionTraceFlag()
		{
		}
	}

	/// <summary>
	/// This is the parent of ExecutionTargetEventsTraceFlag, so a test for this type also matches
	/// the events flag. The reverse does not hold.
	/// </summary>
	public class ExecutionTargetAllEventsTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetAllEventsTraceFlag()
		{
		}
	}

	/// <summary>
	/// This class derives from the all-events flag rather than from the root directly. Its chain is
	/// this class, then ExecutionTargetAllEventsTraceFlag, then ExecutionTargetTraceFlag.
	/// </summary>
	public class ExecutionTargetEventsTraceFlag : ExecutionTargetAllEventsTraceFlag
	{
		public ExecutionTargetEventsTraceFlag()
		{
		}
	}

	public class ExecutionTargetStateTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetStateTraceFlag()
		{
		}
	}

	public class ExecutionTargetVerboseTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetVerboseTraceFlag()
		{
		}
	}

	public class ExecutionTargetAccessTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetAccessTraceFlag()
		{
		}
	}

	public class ExecutionTargetShutdownTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetShutdownTraceFlag()
		{
		}
	}

	public class ExecutionTargetGeneralErrorsTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetGeneralErrorsTraceFlag()
		{
		}
	}

	public class ExecutionTargetHandlesTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetHandlesTraceFlag()
		{
		}
	}

	public class ExecutionTargetOutstandingHandlesTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetOutstandingHandlesTraceFlag()
		{
		}
	}

	public class ExecutionTargetHandleExportTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetHandleExportTraceFlag()
		{
		}
	}

	public class ExecutionTargetContainerTraceFlag : ExecutionTargetTraceFlag
	{
		public ExecutionTargetContainerTraceFlag()
		{
		}
	}
}
