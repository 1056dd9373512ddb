/*
 * Declares an empty base class and thirteen empty subclasses, each deriving directly from
 * CubeClusterNodeTraceFlag. None adds members or overrides anything.
 */
namespace QUASADEX.Diagnostics
{
    /// <summary>
    /// Root of the hierarchy; a type check for it matches all thirteen subclasses below.
    /// </summary>
    public class CubeClusterNodeTraceFlag
    { }

    public class CubeClusterNodeVerboseTraceFlag : CubeClusterNodeTraceFlag
    { }

    public class CubeClusterNodeEventsTraceFlag : CubeClusterNodeTraceFlag
    { }

    public class CubeClusterNodeStateTraceFlag : CubeClusterNodeTraceFlag
    { }

    public class CubeClusterNodeStatusTraceFlag : CubeClusterNodeTraceFlag
    { }

    public class CubeClusterNodeReportTraceFlag : CubeClusterNodeTraceFlag
    { }

    /// <summary>
    /// Derives from CubeClusterNodeTraceFlag, not from CubeClusterNodeReportTraceFlag, so a check
    /// for the report type does not match it.
    /// </summary>
    public class CubeClusterNodeReportStateTraceFlag : CubeClusterNodeTraceFlag
    { }

    public class CubeClusterNodeImportTraceFlag : CubeClusterNodeTraceFlag
    { }

    public class CubeClusterNodeSURTraceFlag : CubeClusterNodeTraceFlag
    { }

    public class CubeClusterNodeRoutesTraceFlag : CubeClusterNodeTraceFlag
    { }

    public class CubeClusterNodeCertificateTraceFlag : CubeClusterNodeTraceFlag
    { }

    public class CubeClusterNodeEndpointsTraceFlag : CubeClusterNodeTraceFlag
    { }

    public class CubeClusterNodeJoinTraceFlag : CubeClusterNodeTraceFlag
    { }

    public class CubeClusterNodeAvailableTraceFlag : CubeClusterNodeTraceFlag
    { }
}
