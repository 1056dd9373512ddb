using System.Linq;

namespace DORLERIA.Diagnostics
{
    /// <summary>root type for namespace diagnostic trace flags.</summary>
    public class NamespaceTraceFlag { }


    /// <summary>instance of types derived from NamespaceTraceFlag allow or deny specific
    /// types of namespace diagnostic outputs based on the type of a specific trace flag.</summary>
    public class NamespaceStateTraceFlag : NamespaceTraceFlag { }

    /// <summary>
    /// Each flag type enables or disables one category of namespace diagnostics.
    /// </summary>
    public class NamespaceEventsTraceFlag : NamespaceTraceFlag { }

    public class NamespaceContentIOTraceFlag : NamespaceTraceFlag { }

    public class NamespaceStreamTransferTraceFlag : NamespaceTraceFlag { }

    public class NamespaceChangeSetTraceFlag : NamespaceTraceFlag { }

    public class NamespaceRetentionPolicyTraceFlag : NamespaceTraceFlag { }

    public class NamespaceNotificationsTraceFlag : NamespaceTraceFlag { }

    public class NamespaceWarningsTraceFlag : NamespaceTraceFlag { }

    /// <summary>
    /// Not derived from NamespaceTraceFlag; when this trace is enabled, the bare WriteContent
    /// warning is suppressed.
    /// </summary>
    public class DisableNamespaceSecurityWarningsTraceFlag { }
}
