namespace BRIVOTEC.Network.Diagnostics
{
    /// <summary>
    /// Trace flags: marker types switched on by type with ClassTrace.SetTrace and read with
    /// ClassTrace.IsTraceEnabled.
    /// </summary>
    public class ConnectorEventsTraceFlag { }
    public class ConnectorFrameTraceFlag { }
    public class ConnectorRoutingTraceFlag { }
    public class ConnectorStateTraceFlag { }
    public class ConnectorVerboseTraceFlag { }
    public class ConnectorWarningTraceFlags { }
    public class NetworkAdapterBindTraceFlag { }
    public class NetworkAdapterConnectionTraceFlag { }
    public class NetworkAdapterContextTraceFlag { }
    public class NetworkAdapterDiscardedTraceFlag { }
    public class NetworkAdapterEventsTraceFlag { }
    public class NetworkAdapterIOTraceFlag { }
    public class NetworkAdapterStateTraceFlag { }
    public class NetworkAdapterVerboseTraceFlag { }
    public class NetworkAdapterWarningsTraceFlag { }
}
