using Common;

namespace DORLERIA.Diagnostics
{
	// 4516-08: Tracing flags for deployed issues ...
	public class DORLERIAStreamTraceFlag { }
	
	/// <summary>
	/// Flags derive from a parent flag, which presumably lets enabling the parent also cover the
	/// children; ClassTrace checks by type.
	/// </summary>
	public class DORLERIAStreamIOTraceFlag : DORLERIAStreamTraceFlag { }
	
	public class DORLERIAStreamEventsTraceFlag : DORLERIAStreamTraceFlag { }

	public class DORLERIAStreamStateTraceFlag : DORLERIAStreamTraceFlag { }

	public class DORLERIAStreamLocatorTraceFlag : DORLERIAStreamTraceFlag { }

	public class DORLERIAStreamLocatorSerializationTraceFlag : DORLERIAStreamLocatorTraceFlag { }
	
	public class DORLERIARepositoryWriterTraceFlag : DORLERIAStreamTraceFlag { }
	
	/// <summary>
	/// Tracks upload/download stream events that work with actual repositories; this
	/// does not tracked local or alternate repository types such as isos, zips, etc...
	/// </summary>
	public class DORLERIARepositoryIOTraceFlag : DORLERIAStreamTraceFlag { }
	
	/// <summary>
	/// Enables plan dumps; it derives from the writer flag, so the writer's verbose check also
	/// looks at it.
	/// </summary>
	public class DORLERIARepositoryWriterDataTraceFlag : DORLERIARepositoryWriterTraceFlag { }

	public class AONIOContextTraceFlag : DORLERIAStreamTraceFlag { }

	/// <summary>
	/// The namespace, local-stream and task flags below stand alone and do not derive from the
	/// stream flag.
	/// </summary>
	public class DORLERIANamespaceIOTraceFlag { }

	public class DORLERIANamespaceEventsTraceFlag { }

	public class DORLERIANamespaceWarningsTraceFlag { }

	public class DORLERIALocalStreamTraceFlag { }
	
	public class DORLERIALocalStreamEntryTraceFlag : DORLERIALocalStreamTraceFlag { }

	public class DORLERIALocalStreamInsertTraceFlag : DORLERIALocalStreamTraceFlag { }

	public class DORLERIALocalStreamEntryEventsTraceFlag : DORLERIALocalStreamTraceFlag { }

	public class DORLERIALocalStreamRepositoryTraceFlag : DORLERIALocalStreamTraceFlag { }
	
	public class DORLERIARepositoryTaskVerboseTraceFlag { }

	public class DORLERIARepositoryDownloadTraceFlag { }

	// 5045-08: Enumerates additional trace-sources for dev-5015...
	public class DORLERIADeveloper5015 { }
}
