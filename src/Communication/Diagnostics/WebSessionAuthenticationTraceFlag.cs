namespace Communication.Diagnostics
{
    using global::Common;

    /// <summary>
    /// Traces WebSessionAuthenticationSite Authentication  operations, such as challenge/response activities that may be carried
    /// by the class
    /// </summary>
    public class WebSessionAuthenticationTraceFlag
    {
        /// <summary>
        /// The trace flag type itself is the switch; the class carries no state.
        /// </summary>
        public WebSessionAuthenticationTraceFlag()
        {
        }
    }
}
