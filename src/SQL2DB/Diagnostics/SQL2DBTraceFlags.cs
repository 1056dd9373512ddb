namespace SQL2DB.Diagnostics
{
    /// <summary>
    /// Trace flags: marker types switched on by type with ClassTrace.SetTrace and read with
    /// ClassTrace.IsTraceEnabled.
    /// </summary>
    public class BlockDeviceCallbackTraceFlag { }
    public class BlockDeviceConsolidateTraceFlag { }
    public class BlockDeviceEventsTraceFlag { }
    public class BlockDeviceIOTraceFlag { }
    public class BlockDeviceLoadingTraceFlag { }
    public class BlockDevicePhysicalFileTraceFlag { }
    public class BlockDeviceSetupTraceFlag { }
    public class BlockDeviceStateTraceFlag { }
    public class BlockDeviceVerboseTraceFlag { }
    public class BlockDeviceWritingTraceFlag { }
    public class QueryPivotsTraceFlag { }
    public class VdbClientCommandTraceFlag { }
    public class VdbClientPoolTraceFlag { }
    public class VdbClientVerboseTraceFlag { }
    public class VdbSchemaHostTraceFlag { }
}
