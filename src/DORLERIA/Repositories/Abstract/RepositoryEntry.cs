/*
 * Base class for repository entries owned by a RepositoryManager. From the host name it derives a
 * Location: "." stays ".", and any other host becomes "cube:" plus the host. The Location is
 * parsed into a URI lazily on first use. The class also keeps an ordered set of normalized given
 * locations and resolves typed properties through the manager's property entries. Subclasses
 * supply GetRepositoryService; the security-context overload wraps its argument in a
 * SimpleRepositoryAccessContext and forwards to it. The inline and fragment limits are fixed at
 * 512 and 4096.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Collections;
using Security.Context;
using DORLERIA.Manifest;
using DORLERIA.Repositories.Data;
using DORLERIA.Validation;

namespace DORLERIA.Repositories.Abstract
{
    /// <summary>
    /// Base class for repository entries held by a repository manager; exposes the
    /// repository location and its services.
    /// </summary>
    [ObjectDebugCompact]
    internal abstract class RepositoryEntry : MarshalByRefObject, IRepositoryLocator
    {
        private readonly Dictionary<string, Lazy<Task<object>>> _properties;
        private readonly Lazy<Uri> _uri;
        protected readonly OrderedSet<string> _givenuris = new OrderedSet<string>();

        public RepositoryEntry(RepositoryManager manager, string hostname)
        {
            Manager = manager;
            HostName = hostname;
            // For host "abc" the Location becomes "cube:abc"; only "." is left unprefixed.
            Location = (("." == hostname) ? "." : ("cube:" + hostname));
            _properties = new Dictionary<string, Lazy<Task<object>>>();
            // Parsing is deferred to the first URI access. A Lazy built this way caches a thrown
            // exception, so later accesses rethrow it.
            _uri = new Lazy<Uri>(this.ValidateURI);
        }

        private Uri ValidateURI()
        {
            // The "." location has no parseable form and maps to a fixed local-cache URI.
            if(Location == ".")
            {
                // Default local cache
                return new Uri("default:local-cache");
            }
            else
            {
                // Only an absolute URI is accepted; anything else throws when URI is first read.
                if (!Uri.TryCreate(Location, UriKind.Absolute, out var uri))
                {
                    throw new ArgumentException("E4806-02: repository URI invalid.");
                }
                return uri;
            }    
        }

        private string ValidateHostName()
        {
            // Reading the host forces the lazy URI parse and can throw its exception.
            return URI.Host;
        }

        #region Trace

        internal static bool Verbose => ClassTrace.IsTraceEnabled(typeof(RepositoryEntry));


        public override string ToString() => GetType().Name + "(" + Location + ")";

        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                // The entry's text is padded to 30 characters so that log headers line up.
                var enrty1 = Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message);
                enrty1.WithData(data);
                enrty1.Submit();
            }
        }
        #endregion

        #region IRepositoryLocator Members

        public abstract void GetRepositoryService<T>(out T result, IRepositoryAccessContext rac) where T : class;

        public virtual bool IsConnected => true;

        public string HostName { get; }

        public string Location { get; }

        /// <summary>
        /// Returns a copy, so callers do not see locations added later.
        /// </summary>
        public IEnumerable<string> GivenLocations => _givenuris.ToList();

        public int MaximumInlineContentLength => 512;

        public int MaximumFragmentLength => 4096;

        public RepositoryManager Manager { get; }

        public virtual string SelectedLocation => Location;

        protected Uri URI => _uri.Value;

        public void AddLocations(string[] epuris)
        {
            string s;

            foreach (var test in epuris)
            {
                // Null or empty inputs are skipped, as are inputs the validator normalizes to
                // null; only the normalized form is stored.
                if (!string.IsNullOrEmpty(test) && ((s = RepositoryUriValidator.NormalizeRepositoryURI(test)) != null))
                {
                    _givenuris.Add(s);
                }
            }
        }

        public void GetRepositoryService<T>(out T result, ISecurityContext security)
            where T : class
        {
            GetRepositoryService<T>(out result, new SimpleRepositoryAccessContext(security));
        }
        #endregion
        #region Indirect query methods

        /// <summary>
        /// Returns the session status of this user wrt the repository.
        /// </summary>
        /// <param name="security"></param>
        /// <returns></returns>
        public virtual Task<RepositorySessionStatus> GetStatus(ISecurityContext security, params string[] actions)
        {
            // The base status is a completed task carrying only Location and HostName; the actions
            // argument is not used here.
            var writeable = new RepositorySessionStatus() { Location = Location, HostName = HostName };
            return Task.FromResult(writeable);
        }

        public virtual Task<T> GetProperty<T>(ISecurityContext security, string propname)
        {
            // The property entry is looked up by the requested type and the property name.
            var entry = Manager.GetPropertyEntry(typeof(T), propname);
            // The cast runs when the source task completes. A faulted or cancelled source
            // passes its original exception on to the returned task.
            var result = entry.GetInstance(this, security)
                .ContinueWith(t => (T)t.GetAwaiter().GetResult());
            return result;
        }
        #endregion
        #region Abstract byproducts

        public virtual void Clear()
        {
        }
        #endregion
    }
}
