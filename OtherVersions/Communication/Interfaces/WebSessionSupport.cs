namespace Communication.Interfaces
{
    /// <summary>
    /// The values go 0, 1, 2, 4 like bit flags, but the declared members are used as distinct
    /// options.
    /// </summary>
    public enum WebSessionSupport : int
    {
        /// <summary>
        /// applications will not maintain any html states
        /// protocols routed to this host do not require external web server session
        /// </summary>

        none = 0,

        /// <summary>
        /// applications will require html state if external and will use a session object for maintiansesion
        /// </summary>
        required = 1,

        /// <summary>
        /// applications may opttionally use session object if available (recommended for apd)
        /// </summary>
        fallback = 2,

        /// <summary>
        /// sessions are not available within the external web session (anon web server or performance defects?).   fosp gateways may route around
        /// </summary>
        disabled = 4,
    };
}
