using System;
using System.Collections.Generic;
using System.Linq;
using DORLERIA.Repositories.Data;
using Common;
using Common.Collections;
using Security.Context;
using System.Threading.Tasks;
using DORLERIA.Validation;

namespace DORLERIA.Repositories.Abstract
{
	// 4778-37: RepositoryEntry provides common methods and mechanism for elemenet-repositories, property-repositories,
	// and root-locators...
	[ObjectDebugCompact]
	abstract class RepositoryEntry : MarshalByRefObject, IRepositoryLocator, IRepository
	{
		// 4951-06: Backing-store for repo-properties ...
		private readonly Dictionary<string, Lazy<Task<Object>>> _properties;

		// 4951-09: Lazy-calculated DTO for URI services ...
		private readonly Lazy<Uri> _uri;
		
		/// <summary>
		/// Keeps insertion order and holds each normalized location once, so adding the same
		/// address twice has no effect.
		/// </summary>
		protected readonly OrderedSet<string> _givenuris = new OrderedSet<string>();

		// 5102-22: Resolves a service content based on a request URL...
		public abstract void GetRepositoryService<T>(out T result, IRepositoryAccessContext rac) where T : class;

		public virtual bool IsConnected { get { return true; } }

		public string HostName { get; }
		
		public string Location { get; }

		public IEnumerable<string> GivenLocations { get { return _givenuris.ToList(); } }

		// 4817-51:
		public int MaximumInlineContentLength { get { return 512; } }
		
		// 4817-52:
		public int MaximumFragmentLength { get { return 4096; } }
		
		public RepositoryManager Manager { get; }

		public virtual string SelectedLocation { get { return Location; } }

		protected Uri URI { get { return _uri.Value; } }

		// 4779-40: Construct the entry for one or more addresses ...
		public RepositoryEntry(RepositoryManager manager, string hostname)
		{			
			Manager = manager;
			
			HostName = hostname;

			// "." stays the local default; every other host name is prefixed with the cube:
			// scheme.
			Location = (@"." == hostname) ? @"." : ("cube:"+hostname);

			_properties = new Dictionary<string, Lazy<Task<Object>>>();

			// 4951-08: This should always be a proper name, not a runtime instance mapping...
			_uri = new Lazy<Uri>(ValidateURI);
		}

		private Uri ValidateURI()
		{
			Uri u;

			if(Location == @".")
			{
				u = new Uri("default:local-cache");
			}
			else if (!Uri.TryCreate(Location, UriKind.Absolute, out u))
			{					
				throw new ArgumentException($"E4806-02: repository URI invalid.");
			}

			return u;
		}

		private string ValidateHostName()
		{
			return URI.Host; 
		}

		internal static bool Verbose { get { return ClassTrace.IsTraceEnabled(typeof(RepositoryEntry)); } }

		public override string ToString() => $"{this.GetType().Name}({Location})";

		protected void Trace(bool condition, LogSeverity severity, string message, params Object[] data)
		{
			if(condition)
			{
				Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
			}
		}

		public void AddLocations(string[] epuris)
		{
			string loc;

			// 4947-22: Verify that the address is a proper repository id before adding it to the services...
			foreach (var uri in epuris)
			{
				// Null, empty, or unnormalizable addresses are skipped quietly rather than
				// rejected.
				if (!String.IsNullOrEmpty(uri) && null != (loc = RepositoryUriValidator.NormalizeRepositoryURI(uri)))
				{
					_givenuris.Add(loc);
				}
			}
		}

		// 4950-36: Resolves a non-property, service content based on a request URL...
		public void GetRepositoryService<T>(out T result, ISecurityContext security) where T : class
		{
			// 5014-33: Maps any security context to the appropriate
			// 'contextual' request-object...
			this.GetRepositoryService(out result, new SimpleRepositoryAccessContext(security));
		}

		// 5015-02: Get the status of a session so far...
		public virtual Task<RepositorySessionStatus> GetStatus(ISecurityContext security, params string[] actions)
		{
			RepositorySessionStatus status = new RepositorySessionStatus();
			status.Location = Location;
			status.HostName = HostName;

			return Task.FromResult(status);
		}
		
		// 4949-22: Acquire a cached property singlton instance for the user...
		public virtual Task<T> GetProperty<T>(ISecurityContext security, string propname)
		{		    
			Task<T> _result;
			
			// 5094-09: resolve the property type (including extensions), do the query, and
			// produce the output...
			PropertyEntry entry = Manager.GetPropertyEntry(typeof(T), propname, false);
			
			// The cast runs after completion; a faulted property task passes its original
			// error on to the returned continuation.
			_result = entry.GetInstance(this, security).ContinueWith(t => (T) t.GetAwaiter().GetResult());

			return _result;
		}

		// 2044-37: flush all property-handles...
		public virtual void Clear()
		{
		}
	}
}
