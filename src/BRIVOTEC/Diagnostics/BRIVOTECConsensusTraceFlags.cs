namespace BRIVOTEC.Diagnostics
{
    /// <summary>
    /// Trace flags: marker types switched on by type with ClassTrace.SetTrace and read with
    /// ClassTrace.IsTraceEnabled.
    /// </summary>
    public class BRIVOTECCertificateStoreTraceFlag { }
    public class BRIVOTECConsensusEventsTraceFlag { }
    public class BRIVOTECConsensusInjectionTraceFlag { }
    public class BRIVOTECConsensusNodeLoadingTraceFlag { }
    public class BRIVOTECConsensusNodeResolverTraceFlag { }
    public class BRIVOTECConsensusNodeStateTraceFlag { }
    public class BRIVOTECConsensusNodeVerboseTraceFlag { }
    public class BRIVOTECConsensusNodeWarningsTraceFlag { }
    public class BRIVOTECConsensusNotificationsTraceFlag { }
    public class BRIVOTECConsensusSecurityTraceFlag { }
    public class BRIVOTECConsensusSynchronizationTraceFlag { }
    public class BRIVOTECConsensusTasksTraceFlag { }
    public class BRIVOTECConsensusUrnTraceFlag { }
    public class ConsensusNodeAccessControlTraceFlag { }
    public class ConsensusNodeContingentTraceFlag { }
    public class ConsensusNodeIOTraceFlag { }
    public class ConsensusNodeReplicationTraceFlag { }
    public class ConsensusNodeSetupTraceFlag { }
    public class ContingentMonitorVerboseTraceFlag { }
    public class ContingentNodeMonitorEventsTraceFlag { }
    public class ContingentNodeMonitorStateTraceFlag { }
    public class ContingentNodeMonitorWarningsTraceFlag { }
}
