/*
 * A process-wide singleton caches one engine adapter for each distinct set of connection
 * parameters. GetAdapter hashes the non-null parameter values into a key and registers a lazily
 * built entry under the map lock. It then forces creation outside the lock, and if creation throws
 * it drops that entry so a later call can retry. Creation resolves a protection credential when a
 * security method is given and then picks the engine implementation. ReleaseAdapter does nothing,
 * so adapters stay cached until Clear disposes every built one and marks it to unmount on close.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Common;

using Security.P4363;

using SQL2DB.BlockDevices;
using SQL2DB.Diagnostics;
using SQL2DB.Engine;

namespace SQL2DB.Client
{
	public class ConnectionPool
	{
		/// <summary>
		/// Defers building the adapter until first access, so disposing an entry never forces a
		/// build.
		/// </summary>
		private class AdapterEntry : IDisposable
		{
			private readonly Lazy<IDataEngineAdapter> _adapter;
			private bool _wasdisposed;

			public IDataEngineAdapter Adapter => _adapter.Value;

			public ConnectionParameters Parameters { get; }

			public AdapterEntry(ConnectionParameters p)
			{
				Parameters = p;
				// The default Lazy mode is thread-safe, so concurrent GetAdapter calls for one key
				// build a single adapter. It also caches a thrown exception, which is why
				// GetAdapter must evict failed entries.
				_adapter = new Lazy<IDataEngineAdapter>(()=> CreateAdapter(p));
			}

			public void Dispose()
			{
				if (!_wasdisposed)
				{
					_wasdisposed = true;
					if (_adapter.IsValueCreated)
					{
						// Set before Dispose so that clearing the pool unmounts the storage the
						// adapter had mounted.
						_adapter.Value.UnMountOnClose = true;
						_adapter.Value.Dispose();
					}
				}
			}
		}

		private static readonly Lazy<ConnectionPool> _instance = new Lazy<ConnectionPool>(() => new ConnectionPool());
		private readonly Dictionary<string, AdapterEntry> _adaptermap;

		public static ConnectionPool Instance => _instance.Value;
		private static ProtectionManager PM => ProtectionManager.Instance;

		private ConnectionPool()
		{
			_adaptermap = new Dictionary<string, AdapterEntry>();
		}

		~ConnectionPool()
		{
		}

		private static bool Verbose => ClassTrace.IsTraceEnabled(typeof(VdbClientPoolTraceFlag));

		private static void Trace(bool condition, string message, params object[] data)
		{
			if (condition)
			{
				Log.Create(LogSeverity.Verbose).WithHeader("[{0,-30}] {1}", nameof(ConnectionPool), message).WithData(data).Submit();
			}
		}

		public IDataEngineAdapter GetAdapter(ConnectionParameters parameters)
		{
			string key = MakeKey(parameters);

			AdapterEntry entry;

			lock (_adaptermap)
			{
				if (!_adaptermap.TryGetValue(key, out entry))
				{
					entry = new AdapterEntry(parameters);
					_adaptermap.Add(key, entry);
					Trace(Verbose, "M4280-01: ADB pool "+key+" added:", parameters.ToDebugString());
				}
			}

			// Creation runs outside the map lock, so a slow build for one key does not block
			// lookups for other keys.
			try
			{
				return entry.Adapter;
			}
			catch
			{
				lock (_adaptermap)
				{
					AdapterEntry current;
					// Remove only this failed entry, not a fresh one another thread may have added
					// after a Clear.
					if (_adaptermap.TryGetValue(key, out current) && ReferenceEquals(current, entry))
					{
						_adaptermap.Remove(key);
					}
				}
				throw;
			}
		}

		public void ReleaseAdapter(IDataEngineAdapter adapter)
		{
			return;
		}

		public void Clear()
		{
			using (var dc = new DisposalContext(true))
			{
				lock (_adaptermap)
				{
					if (0 < _adaptermap.Count)
					{
						// The entries go to the disposal context inside the lock, and that
						// context's scope ends after the lock is released.
						dc.AddDisposal(_adaptermap.Values);
						_adaptermap.Clear();
					}
				}
			}
		}

		private static IDataEngineAdapter CreateAdapter(ConnectionParameters p)
		{
			ProtectionParameters pp = PopulateProtectionParameters(p);

			var engine = CreateEngine(p.EngineSelection);
			engine.FilesDirectory = p.DirectoryPath;
			engine.BlockDeviceDriver = p.BlockDeviceDriver;
			engine.CatalogName = p.InitialCatalog;
			engine.SchemaDLL = p.SchemaDLL;
			engine.Protection = pp;

			Trace(Verbose, "M4273-17: ADB pool " + MakeKey(p) + " adapter [" + engine + "] created:", p.ToDebugString());

			return engine;
		}

		private static ProtectionParameters PopulateProtectionParameters(ConnectionParameters p)
		{
			ICredential credential;
			ProtectionParameters pp = null;
			string kid = p.SecurityKeyIdentifier;
			// A null method means no encryption, and the result is null. Any other value looks up
			// the KeyID credential from the service registered for that method and throws if none
			// is found.
			switch (p.SecurityMethod)
			{
				case null: // no encryption
					break;

				case string method:
					credential = PM.GetService(method).LookupCredential(kid);
					if (null == credential)
					{
						throw new ArgumentException("E4281-05: credential " + kid + " was unavailable.");
					}

					pp = new ProtectionParameters();
					pp.Method = method;
					pp.KeyIdentifier = kid;
					pp.Credential = credential;
					break;

			}

			return pp;
		}

		private static IInProcessDataEngineAdapter CreateEngine(string argument)
		{
			IInProcessDataEngineAdapter engine;

			// A null selection gives the built-in in-process adapter, and "ObjectFactory" resolves
			// one through the factory. Every other value throws.
			switch (argument)
			{
				case null:
					engine = new Engine.InProcessDataEngineAdapter();
					break;

				case "ObjectFactory":
					engine = ObjectFactory.CreateInstance<IInProcessDataEngineAdapter>();
					break;

				default:
					throw new ArgumentException("E4260-07: engine selection " + argument.Quote() + " was not supported.");
			}

			return engine;
		}

		/// <summary>
		/// Joins the non-null members as name=value pairs, for example
		/// "DirectoryPath=db1;SchemaDLL=default", then hashes the text with SHA-256. Parameter sets
		/// with equal non-null values therefore share one adapter.
		/// </summary>
		private static string MakeKey(ConnectionParameters p)
		{
			var sb = new StringBuilder();
			foreach (var fm in TypeExtensions.GetDataMembers(typeof(ConnectionParameters)))
			{
				object v = fm.GetValue(p);
				if (null != v)
				{
					if (0 < sb.Length) sb.Append(";");
					sb.Append(fm.Name + "=" + v);
				}
			}

			return DigestFormatter.To20String(sb.ToString().ToSHA256());
		}
	}
}
