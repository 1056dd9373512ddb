namespace Communication.Interfaces
{
    /// <summary>
    /// The current state of a web server
    /// </summary>
    public enum WebServerState : int
    {
        /// <summary>
        /// the server is not available at the specified address (pre startup, shutdown or failed) - the other server specific data remains valid.  When a server is enlisted in the
        /// active manager it will be in the unavailable state until it is updated to the available state.
        /// </summary>
        Unavailable = 0,

        /// <summary>
        /// the server is active and rotued requests can be issued to the entry endpoint....
        /// </summary>
        Active = 1,
    };
}
