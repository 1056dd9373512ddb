namespace Communication.Diagnostics
{
    using global::Common;

    /// <summary>
    /// This flag is not a WebSessionTraceFlag, so enabling session tracing does not turn it on.
    /// </summary>
    public class WebRequestFactoryDisableFlag
    {

        public WebRequestFactoryDisableFlag()
        {
        }
    }

    /// <summary>
    /// This is the base of the session trace flags; a derived flag narrows tracing to one area.
    /// </summary>
    public class WebSessionTraceFlag
    {
        public WebSessionTraceFlag()
        {
        }
    }

    /// <summary>
    /// Each subclass is a separate switch; the classes hold no state and differ only by type.
    /// </summary>
    public class WebSessionEventsTraceFlag : WebSessionTraceFlag
    {
        public WebSessionEventsTraceFlag()
        {

        }

    }

    public class WebSessionStateTraceFlag: WebSessionTraceFlag
    {
        public WebSessionStateTraceFlag()
        {
        }

    }

    public class WebSessionVerboseTraceFlag: WebSessionTraceFlag
    {
        public WebSessionVerboseTraceFlag() 
        { 
            
        }
    }

    public class WebSessionItemTraceFlag : WebSessionTraceFlag
    {
        public WebSessionItemTraceFlag()
        {
        }
    }

    public class WebSessionLifeCycleTraceFlag : WebSessionTraceFlag
    {
        public WebSessionLifeCycleTraceFlag()
        {
        }
    }

    /// <summary>
    /// Defines a traceflag that traces web site i/o, (sockets) - if both the WebSessionTrace
    /// and WebSessionIOTrace are set, this trace only fires for authentication traffic
    /// </summary>
    public class WebSessionIOTraceFlag : WebSessionTraceFlag
    {
        /// <summary>
        /// This is an empty marker; the flag's meaning comes from its type alone.
        /// </summary>
        public WebSessionIOTraceFlag()
        {
        }
    }
}
