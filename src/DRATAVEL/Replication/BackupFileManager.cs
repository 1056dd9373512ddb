using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DORLERIA;
using DORLERIA.Streams;

using Common;

namespace DRATAVEL.Replication
{
	using Log = global::Common.Log;

	/// <summary>
	/// CUBE backup file manager maintains a cache of open backup files
	/// </summary>
	public static class BackupFileManager
	{
		/// <summary>
		/// File names compare case-insensitively, so paths that differ only in case share one
		/// cached instance.
		/// </summary>
		private static Dictionary<string, CUBE4711BackupFile> _sfiles
			= new Dictionary<string, CUBE4711BackupFile>(StringComparer.InvariantCultureIgnoreCase);

		private static bool Verbose => ClassTrace.IsTraceEnabled(typeof(BackupFileManager));

		private static void Trace(bool condition, LogSeverity severity, string message, params object[] data)
		{
			if (condition)
				Log.Create(severity)
					.WithHeader("[{0,-30}] {1}", nameof(BackupFileManager), message)
					.WithData(data)
					.Submit();
		}

		/// <summary>
		/// opens CUBE backup file, caching for use
		/// </summary>
		public static async Task<CUBE4711BackupFile> OpenFile(string filename, IStreamRepository lsr = null)
		{
			CUBE4711BackupFile rv;

			lock (_sfiles)
			{
				if (!_sfiles.TryGetValue(filename, out rv))
				{
					// The instance is added before it is opened, so concurrent callers receive the
					// same instance, and each of them calls Open.
					_sfiles.Add(filename, rv = new CUBE4711BackupFile());

					if (lsr != null)
					{
						rv.ContentSource = ck => Task.FromResult(lsr.Get(ck, null));
						rv.ContentSink = (ck, s) => BackupOperations.ImportContent(lsr, ck, s);
						rv.ContentBindings = () => new[] { new Data.ContentBindingRecord { MachineName = Environment.MachineName, URI = lsr.Location } };
					}

					Trace(Verbose, LogSeverity.Debug, "M4715-05: CUBE backup file " + filename.Quote() + " cached.");
				}
			}

			await rv.Open(filename);

			return rv;
		}

		/// <summary>
		/// closes a CUBE backup file, manager relievs it of cached state, when held.
		/// </summary>
		public static void CloseFile(CUBE4711BackupFile bup)
		{
			lock (_sfiles)
			{
				CUBE4711BackupFile dummy;

				// An entry is removed only if it is this very instance, so closing a stale
				// instance leaves a newer cached one in place.
				if (_sfiles.TryGetValue(bup.FileName, out dummy))
				{
					if (object.ReferenceEquals(bup, dummy))
						_sfiles.Remove(bup.FileName);
				}
			}

			// outside of the _sfiles lock, any disposal effects action, without deadlock
			// ... since the lock has been released.
			bup.Dispose();
		}

		public static void Unload()
		{
			IEnumerable<CUBE4711BackupFile> unload;

			// collect the table contents, and empty it, so that standard
			// file close requests will not find anything in the table.
			//
			lock (_sfiles)
			{
				// The values are copied before the table is cleared, because disposal happens
				// after the lock is released.
				unload = _sfiles.Values.ToList();
				_sfiles.Clear();
			}

			// with the lock released, dispose of all the file instances.
			//
			foreach (var bup in unload)
				bup.Dispose();
		}
	}
}
