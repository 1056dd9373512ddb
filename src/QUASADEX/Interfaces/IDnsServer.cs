using System.Net;


namespace QUASADEX.Interfaces
{
    /// <summary>
    /// This is a minimal specific server that process
    /// Domain Name System queries
    ///
    /// Implementations
    /// </summary>
    public interface IDnsServer
    {
        #region Members

        /// <summary>
        /// Local end point the server listens on.
        /// </summary>
        IPEndPoint LocalEndPoint { get; }

        bool Muted { get;set;}

        void
        WriteConfiguration(object argument);

        /// <summary>
        /// Sets which requesters may use recursive queries.
        /// </summary>
        void SetRecurseAllow(string argument);

        void Start();

        void Stop();

        #endregion
    }
}
