namespace BRIVOTEC.Diagnostics
{
    /// <summary>
    /// Trace flags: marker types switched on by type with ClassTrace.SetTrace and read with
    /// ClassTrace.IsTraceEnabled.
    /// </summary>
    public class ConnectionMonitorTraceFlag { }
    public class ConnectorChannelMapTraceFlag { }
    public class NetworkMessageTraceFlag { }
    public class NetworkRoutingTraceFlag { }
    public class P4759IOTraceFlag { }
    public class ProtectedSocketConnectorIOTraceFlag { }
    public class ProtectedSocketConnectorSecurityTraceFlag { }
    public class RelayStreamEventsTraceFlag { }
    public class RelayStreamIOTraceFlag { }
    public class RelayStreamNotifyTraceFlag { }
    public class RelayStreamStateTraceFlag { }
    public class ServiceCatalogTraceFlag { }
    public class ServiceResolverEventsTraceFlag { }
    public class ServiceResolverIOTraceFlag { }
}
