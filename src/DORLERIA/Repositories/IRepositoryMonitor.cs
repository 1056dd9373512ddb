/*
 * Tracks repositories: locators are enlisted singly or in batches, and their monitor status is
 * read one at a time or by an optional query. A repository's status can be expired, and
 * repositories can be connected or disconnected.
 */
namespace DORLERIA.Repositories {
    using DORLERIA;
    using DORLERIA.Repositories.Data;
    using DORLERIA.Streams.Data;
    using global::Security.Context;
    using System.Collections.Generic;
    using System.Security.Policy;
    using System.Threading.Tasks;

    public interface IRepositoryMonitor {
        IRepositoryPreferences Preferences { get; }
        void Enlist(IRepositoryLocator repository);
        void Enlist(IEnumerable<IRepositoryLocator> arguments);

        Task<RepositoryMonitorStatus> GetMonitorStatus(IRepositoryLocator repository, ISecurityContext security = null, bool nocache = false);

        Task<RepositoryMonitorStatus[]> ReadMonitors(RepositoryMonitorQueryParameters p = null);

        void Expire(IRepositoryLocator repository, ISecurityContext security = null);

        /// <summary>
        /// Unlike Expire and GetMonitorStatus, Connect and Disconnect take a security context with
        /// no default.
        /// </summary>
        void Connect(IRepositoryLocator repository, ISecurityContext security);

        void Disconnect(IRepositoryLocator repository, ISecurityContext security);
    }
}
