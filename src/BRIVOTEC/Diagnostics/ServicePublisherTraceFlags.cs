namespace BRIVOTEC.Diagnostics
{
    /// <summary>
    /// Trace flags: marker types switched on by type with ClassTrace.SetTrace and read with
    /// ClassTrace.IsTraceEnabled.
    /// </summary>
    public class ServicePublisherEventsTraceFlag { }
    public class ServicePublisherVerboseTraceFlag { }
}
