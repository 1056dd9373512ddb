using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DORLERIA.Repositories
{
	using Common;
	using Common.Stateful;
	
	using DORLERIA.Diagnostics;
	using DORLERIA.Extensions;
	using DORLERIA.Streams;
	using DORLERIA.Manifest;
	using DORLERIA.Repositories.Data;

	using RepositoryKey = System.String;
    using global::Security.Context;

    /// <summary>
    /// Scans and monitors repositories for updates, connections and manifests.
    /// </summary>
    public class RepositoryMonitor : StatefulObject, IRepositoryMonitor
    {
		/// <summary> Collection manager to be served by this monitor. </summary>
		public ICollectionManager Collections { get; }
        /// <summary>
        /// All instances share the RepositoryManager singleton.
        /// </summary>
        protected RepositoryManager Manager => RepositoryManager.Instance; 
		public IRepositoryPreferences Preferences => Collections.TryGetService<IRepositoryPreferences>();
		public ISecurityContext Security => this.Collections.DefaultSecurity; 

		/// <summary>
        /// Initializes an instance of this monitor for a given workspace.
        /// </summary>
		/// <param name="workspace"> The workspace to be monitored. </param>
		/// <exception cref="ArgumentNullException"> If <paramref name="workspace"/> is null. </exception>
        public RepositoryMonitor(ICollectionManager workspace)
        {
            // Monitors are keyed by "username@location", one per user and repository.
            this.Collections = workspace ?? throw new ArgumentNullException(nameof(workspace));
            _monitors = new Dictionary<RepositoryKey, RepositorySessionMonitor>();
        }

        protected bool Verbose { get => ClassTrace.IsTraceEnabled(typeof(RepositoryMonitorVerboseTraceFlag)); }

		#region Methods

		/// <summary>
		/// Enlists a repository accessible for a default user (Security).
		/// <para/> If the corresponding monitor is already in the collection the method simply returns.
		/// </summary>
		/// <param name="repository"> A repository locator to be enlisted for actual session. </param>
		/// <exception cref="ArgumentNullException"> If <paramref name="repository"/> is null. </exception>
		public void Enlist(IRepositoryLocator repository)
        {
            GetEntry(repository, Security);
        }

		/// <summary> 
		/// Enlists each of the repository by a given collection. 
		/// </summary>
		/// <param name="locators"> A collection of repository locators to be enlisted. </param>
		public void Enlist(IEnumerable<IRepositoryLocator> locators)
        {
            foreach (var locator in locators)
            {
                Enlist(locator);
            }
        }

		/// <summary> Gets the status of monitor by repository for given user. </summary> 
		/// <param name="repository"> A repository locator to be inspected for session status. </param>
		/// <param name="security"> A security context to be used as reference for repository access. </param>
		/// <param name="nocache"> Indicates the cache should not be searched for status. Default is false. </param>
		public Task<RepositoryMonitorStatus> GetMonitorStatus(IRepositoryLocator repository, ISecurityContext security = null, bool nocache = false) { 
			return GetEntry(repository, security).GetStatus(nocache); }
		
		public Task<IManifestEntry> GetManifest(IRepositoryLocator repository) {
			return GetEntry(repository).GetManifest(); }

		/// <summary> Gets the status of all monitors in internal collection. </summary>
        public async Task<RepositoryMonitorStatus[]> ReadMonitors(RepositoryMonitorQueryParameters p = null)
        {
			// Every repository known to the manager gets a monitor for the default security before
			// filtering. Filtering runs under the lock, but statuses are awaited outside it.
			PopulateMonitors(); RepositorySessionMonitor[] monitors; IEnumerable<RepositorySessionMonitor> query;

			lock (_monitors)
			{
				query = _monitors.Values;
				
				var foruser = p?.ForUserName;
				if (foruser is not null) query = query.Where(r => r.UserName == foruser);

				if (p?.LocationFilter is not null) query = query.Where(r => p.LocationFilter(r.Repository));
				// Disabled monitors are left out unless IncludeDisabled is set.
				if (!(p?.IncludeDisabled ?? false)) query = query.Where(r => r.IsEnabled);

				monitors = query.ToArray();
            }
			RepositoryMonitorStatus[] result = await Task.WhenAll(monitors.Select(m => m.GetStatus(false)));
            return result;
        }

		/// <summary>
		/// Expires monitoring status for the given repository and user.
		/// <para/> This re-queues control task in the monitor immediately and forces connection establishment. 
		/// </summary>
		/// <param name="repository"> The repository of monitoring task. </param>
		/// <param name="security"> A security context for which the monitoring task is functioning. </param>
		/// <exception cref="ArgumentNullException"> If <paramref name="repository"/> is null. </exception>
		public void Expire(IRepositoryLocator repository, ISecurityContext security = null)
        {
            // Expire does not create a monitor. For an unknown user and repository pair it does
            // nothing.
            security = security ?? Security; var monitor = GetEntry(repository, security, false);
			if (monitor is not null) monitor.Expire();
        }

		/// <summary>
		/// Enables a monitor to connect the repository.
		/// </summary>
		/// <param name="repository"> The repository of monitor task. </param>
		/// <param name="security"> A security context for which the monitoring task is functioning. </param>
		/// <exception cref="ArgumentNullException"> If <paramref name="repository"/> is null. </exception>
		public void Connect(IRepositoryLocator repository, ISecurityContext security = null)
        {
			// Connect creates the monitor if it is missing. Disconnect, just below, never creates
			// one.
			security = security ?? Security; GetEntry(repository, security).SetShouldConnect(true);
        }


		/// <summary>
		/// Disables a monitor session to connect the repository.
		/// </summary>
		/// <param name="repository"> The repository of monitor course. </param>
		/// <param name="security"> A security context for which the session is functioning. </param>
		/// <exception cref="ArgumentNullException"> If <paramref name="repository"/> is null. </exception>
		public void Disconnect(IRepositoryLocator repository, ISecurityContext security = null)
        {
			security = security ?? Security; GetEntry(repository, security, false)?.SetShouldConnect(false);
        }

		#endregion

		#region Internal members

		private readonly Dictionary<RepositoryKey, RepositorySessionMonitor> _monitors;
		private void PopulateMonitors()
		{
			foreach (var repository in Manager.GetRepositories()) { GetEntry(repository); }
		}
		private RepositorySessionMonitor GetEntry(IRepositoryLocator repository, ISecurityContext security = null, bool createif = true)
		{
			repository = repository ?? throw new ArgumentNullException(nameof(repository));
			// A null security falls back to the default. If that is null too, the key uses
			// "anonymous".
			security = security ?? Security;

			RepositorySessionMonitor result;
			string key = BuildKey(repository, security);
			lock (_monitors)
			{
				// Non-short-circuit & means the lookup always runs. A monitor is created only when
				// it is missing and createif is true; otherwise result stays null when absent.
				if (!_monitors.TryGetValue(key, out result) & createif)
				{
					result = new RepositorySessionMonitor(this, repository, security);
					_monitors.Add(key, result); Trace(Verbose, $"M4639-03: repository {repository.Location.Quote()} monitor {key.Quote()} added.");
				}
			}
			return result;
		}

		private String BuildKey(IRepositoryLocator repository, ISecurityContext security)
		{
			security = security ?? Security;
			string username = security?.UserName ?? "anonymous";
			// For example, user "ann" and location "repo1" give the key "ann@repo1".
			var result = username + '@' + repository.Location;
			return result;
		} 
		#endregion
	}
}
