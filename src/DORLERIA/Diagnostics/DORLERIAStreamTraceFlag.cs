/*
 * Declares empty marker types that serve only as type keys for ClassTrace.IsTraceEnabled and carry
 * no state. Most stream and repository flags derive from DORLERIAStreamTraceFlag, and a few derive
 * from a more specific flag. The namespace, local stream, task and download flags stand apart from
 * that base, and the local stream flags form their own group under DORLERIALocalStreamTraceFlag.
 */
using Common;
using DORLERIA.Notifications;

namespace DORLERIA.Diagnostics
{
    public class DORLERIAStreamTraceFlag
    {
    }

    public class DORLERIAStreamWarningsTraceFlag : DORLERIAStreamTraceFlag { }

    public class DORLERIAStreamIOTraceFlag : DORLERIAStreamTraceFlag { }

    public class DORLERIAStreamEventsTraceFlag : DORLERIAStreamTraceFlag { }

    public class DORLERIAStreamStateTraceFlag : DORLERIAStreamTraceFlag { }

    public class DORLERIAStreamLocatorTraceFlag : DORLERIAStreamTraceFlag { }

    public class DORLERIAStreamLocatorSerializationTraceFlag : DORLERIAStreamLocatorTraceFlag { }

    public class DORLERIARepositoryWriterTraceFlag : DORLERIAStreamTraceFlag { }

    public class DORLERIARepositoryIOTraceFlag : DORLERIAStreamTraceFlag { }

    /// <summary>
    /// RepositoryWriter checks this flag for ShowPlan, separately from
    /// DORLERIARepositoryWriterTraceFlag, which it checks for Verbose.
    /// </summary>
    public class DORLERIARepositoryWriterDataTraceFlag : DORLERIARepositoryWriterTraceFlag { }

    public class AONIOContextTraceFlag : DORLERIAStreamTraceFlag { }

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

    public class DORLERIADeveloper5015 { }
}
