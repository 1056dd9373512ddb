namespace Communication.Diagnostics
{
    /// <summary>
    /// Declares trace flag for FrontendProxy.
    /// </summary>
    public abstract class FrontendTraceFlag
    {
        /// <summary>
        /// Concrete flags derive from this base so trace checks can be keyed by flag type alone.
        /// </summary>
        protected FrontendTraceFlag()
        {
        }
    }

    /// <summary>
    /// Determine verbose level for FrontendProxy.
    /// </summary>
    public class FrontendVerboseTraceFlag : FrontendTraceFlag
    {
        /// <summary>
        /// Enables per-step Trace output in the proxy when this flag type is switched on.
        /// </summary>
        public FrontendVerboseTraceFlag()
        {
        }
    }

    /// <summary>
    /// Determine event level for FrontendProxy.
    /// </summary>
    public class FrontendEventsTraceFlag : FrontendTraceFlag
    {
        /// <summary>
        /// Enables logging of every processed event and state change in the proxy state machine.
        /// </summary>
        public FrontendEventsTraceFlag()
        {
        }
    }
}
