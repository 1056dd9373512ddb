namespace Communication.Diagnostics
{
    using global::Common;

    /// <summary>
    /// Defines a traceflag that traces web site i/o, (sockets) - if both the WebSessionTrace
    /// and WebSessionIOTrace are set, this trace only fires for various repository activities
    /// such as load and save.
    /// </summary>
    public class WebSessionDatabaseTraceFlag : WebSessionTraceFlag
    {
        /// <summary>
        /// This derives from WebSessionTraceFlag, so enabling the base flag can include it.
        /// </summary>
        public WebSessionDatabaseTraceFlag()
        {
        }
    }
}
