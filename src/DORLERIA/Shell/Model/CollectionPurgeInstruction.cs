/*
 * Implements the shell command that reports how a collection's streams are used and can remove
 * them from the local stream cache or release their retention in the master repository. Parse
 * builds the options, then ExecuteAsync gathers a StreamInfos table, prints it, runs the requested
 * purges and prints a fresh table if anything ran. The table is filled from three sources: the
 * namespace, replication locators and the repository's retention listing. Each source sets its own
 * flag on a shared StreamInfo per stream key, and the local cache flag is added last.
 */
using DORLERIA.Collections;
using DORLERIA.Database;
using DORLERIA.FileSystems;
using DORLERIA.Streams;
using DORLERIA.Streams.Abstract;
using DORLERIA.Streams.Data;
using DORLERIA.Streams.IO.Contexts;
using DORLERIA.Shell.Attributes;
using DORLERIA.Shell.Abstract;
using DORLERIA.Changes;
using DORLERIA.Extensions;
using DORLERIA.Replication;
using DORLERIA.Replication.Data;
using Common;
using Common.Data;
using DORLERIA.Repositories;
using DORLERIA.Repositories.Data;

namespace DORLERIA.Shell.Model
{
	[CommandName("collection-purge", "purge")]
	public class CollectionPurgeInstruction : InstructionModelAsync
	{
		public PathSpecModel Path { get; set; }
		public bool ShouldPurgeLocalCache { get; set; }
		public bool ShouldUnretain { get; set; }

		public static CollectionPurgeInstruction Parse(IEnumerable<string> tokens)
		{
			// The state is set to 1 and never changes, so every token takes the first branch and
			// options may appear before or after the path.
			int state = 1;
			var i = new CollectionPurgeInstruction();

			foreach (var token in tokens)
			{
				if (1 == state)
				{
					if (token.StartsWith("-"))
					{
						switch (token)
						{
							// "-all" turns on both purges, the same as giving "--unretain" and
							// "--local-cache" together.
							case "-all":
								i.ShouldPurgeLocalCache = true;
								i.ShouldUnretain = true;
								break;
							case "-u":
							case "--unretain":
								i.ShouldUnretain = true;
								break;
							case "-local":
							case "--local-cache":
								i.ShouldPurgeLocalCache = true;
								break;
							default:
								throw new ArgumentException($"E5054-05: option {token.Quote()} unsupported.");
						}
					}
					else
					{
						// Only one path is accepted; a second plain token throws rather than
						// replacing the first.
						if (i.Path == null)
						{
							i.Path = new PathSpecModel(token, false);
						}
						else
						{
							throw new ArgumentException($"E4948-05: path was already specified.");
						}
					}
				}
			}

			return i;
		}

		enum StreamClass
		{
			Unused,
			ContentInUse,
			MetadataInUse,
			CachedLocally,
			Repository,
			Unretainable
		}

		/// <summary>
		/// Index 0 of the flag array marks a stream listed by the repository, index 1 one reached
		/// through a replication locator, and index 2 one referenced by the namespace.
		/// </summary>
		class StreamInfo
		{
			public long Length;

            public bool InRepository => this._flags[0];
			public bool InContent => this._flags[1];
			public bool InCache { get; set; }
			public bool InNamespace => this._flags[2];
			public bool IsMetadata { get; private set; }

            public StreamClass Class
            {
				get => this.GetClass();
            }

            public void SetFlag(int index)
			{
				this._flags[index] = true;
			}

			public void SetMetadata(bool metadata)
			{
				// OR-ing means a stream reported as metadata by any source stays metadata, even if
				// a later source reports false.
				this.IsMetadata |= metadata;
			}

			private bool[] _flags = new bool[3];

			/// <summary>
			/// The classes overlap, so one stream can match several rows of the printout. Unused is
			/// the only exclusive one: for example, a stream in the repository with no namespace or
			/// metadata flag matches Repository, Unused and Unretainable.
			/// </summary>
			public bool MatchClass(StreamClass sclass)
            {
				switch (sclass)
				{
					case StreamClass.Unused:
						return (this.GetClass() == sclass);
					case StreamClass.ContentInUse:
						return this.InNamespace;
					case StreamClass.MetadataInUse:
						return this.IsMetadata;
					case StreamClass.CachedLocally:
						return this.InCache;
					case StreamClass.Repository:
						return this.InRepository;
					case StreamClass.Unretainable:
						return this.InRepository && !(this.InNamespace || this.IsMetadata);
					default:
						return false;
				}
			}

			/// <summary>
			/// Namespace use takes precedence over metadata, so a stream that has both flags is
			/// classed as ContentInUse.
			/// </summary>
			StreamClass GetClass()
            {
				if (this.InNamespace)
					return StreamClass.ContentInUse;

				if (this.IsMetadata)
					return StreamClass.MetadataInUse;

				return StreamClass.Unused;
			}
        }

		/// <summary>
		/// A byte[] compares by reference by default, so the comparer is what lets the same stream
		/// key from different sources land on one entry.
		/// </summary>
		class StreamInfos : Dictionary<byte[], StreamInfo>
		{
			public ICollectionManagerEntry Entry { get; }

            /// <summary>
            /// This is the same hash that InquireRepositoryInfos uses as the group name, so listing
            /// and unretaining address the same group.
            /// </summary>
            public string StorageGroup => this.Entry.CollectionURI.ToSHA256().ToBase32();

            public StreamInfos(ICollectionManagerEntry entry) : base(new ByteArrayComparer())
            {
                this.Entry = entry;
            }
        }

		public override async Task ExecuteAsync(IInstructionContext ic)
		{
            var modified = false;

            // With no path given, the command acts on "@".
            this.Path = this.Path ?? new PathSpecModel("@", false);

            var entry = ic.Collections.OpenCollection(this.Path.Segments, true);

			if (entry == null)
				throw new ArgumentException("E5055-01: collection not found.");

			var sinfos = this.CollectStreamInfos(entry);

			this.PrintStreamInfos(ic, sinfos);

			if (this.ShouldPurgeLocalCache)
			{
				this.PurgeLocalCache(ic, sinfos);
				modified = true;
			}

			// Unretain uses the table collected before the cache purge; this does not matter
			// because the Unretainable test does not read the cache flag.
			if (this.ShouldUnretain)
			{
				await this.UnRetain(ic, sinfos);
				modified = true;
			}

			if (modified)
            {
				// The second table is collected again from all sources, so it shows the state
				// after both purges.
				this.PrintStreamInfos(ic, this.CollectStreamInfos(entry));
            }
		}

		private void PrintStreamInfos(IInstructionContext ic, StreamInfos sinfos)
		{
			foreach (StreamClass sclass in Enum.GetValues(typeof(StreamClass)))
			{
				var selected = sinfos.Values.Where(s => s.MatchClass(sclass));

				// Each row prints the class, the number of matching streams and the sum of their
				// lengths; because classes overlap, the rows do not add up to a total.
				ic.Print($"D5054-14: {$"{sclass,-16} {selected.Count(),10} {selected.Sum(e => e.Length), 10}"}");
			}
		}

		private StreamInfos CollectStreamInfos(ICollectionManagerEntry entry)
		{
			var result = new StreamInfos(entry);

			// Only the namespace and replication reads run inside the repository read context; the
			// repository inquiry and the cache check run after it is disposed.
			using (new RepositoryReadContext().WithRepository(entry.MasterRepository))
			{
				this.AccumulateNamespaceInfos(result, entry.FS.IO.Read());

			    this.AccumulateReplicationInfos(result, entry);
			}

			this.InquireRepositoryInfos(result);

			// The cache flag is set only for keys that some source already listed, so cached
			// streams unknown to all three sources are never counted or purged.
			foreach (var info in result)
				info.Value.InCache = RM.LocalStreamCache.Head(info.Key);

			return result;
		}

		private void PurgeLocalCache(IInstructionContext ic, StreamInfos sinfos)
		{
			var repo = RM.LocalStreamCache;
			// Every stream currently in the cache is deleted, whatever its other flags are.
			var keyset = this.GetStreamKeySet(sinfos, (i) => i.InCache);

			foreach (var key in keyset.StreamKeys)
				repo.Delete(key);

			this.Trace(true, $"M5054-01: deleted {keyset.StreamKeys.Count} stream(s) from LSR.");
		}

		private async Task UnRetain(IInstructionContext ic, StreamInfos sinfos)
		{
			var repository = sinfos.Entry.MasterRepository;
			var topurge = this.GetStreamKeySet(sinfos, (i) => i.MatchClass(StreamClass.Unretainable));

			// When no stream qualifies, the retention service is not requested at all.
			if (topurge.StreamKeys.Any())
			{
				repository.GetRepositoryService<IRetentionControl>(out var rc, sinfos.Entry.Security);
     
				await rc.Unretain(sinfos.StorageGroup, topurge.StreamKeys);

				this.Trace(true, $"M5055-02: unretained {topurge.StreamKeys.Count} stream(s) from {repository.Location.Quote()}.");
			}
		}

		private void InquireRepositoryInfos(StreamInfos sinfos)
		{
			var entry = sinfos.Entry;
			var repository = entry.MasterRepository;

			// Without a master repository, no stream gets the repository flag, so Repository and
			// Unretainable stay at zero.
			if (repository != null)
			{
				repository.GetRepositoryService<IRetentionControl>(out var rc, entry.Security);

				// The result is awaited by blocking, because the collection step is synchronous.
				var rqs = rc.GetStreamInfos(entry.CollectionURI.ToSHA256().ToBase32()).Result;

				this.AccumulateStreamInfo(sinfos, 0, rqs.StreamInfos.Select(s => (s.StreamKey, s.FileSize, s.IsMetadata)));
			}
		}

		private void UnRetainRetentions(IRepositoryLocator repository, ICollectionManagerEntry entry, StreamKeyCollection keyset)
		{

		}

		private List<StreamReplicationStatus> ReadReplicationStreamInfos(ICollectionManagerEntry entry)
		{
			var result = new List<StreamReplicationStatus>();

			if (entry.FS.IO is INamespaceWithDatabase imd)
            {
				using var dcc = new DbCommandContext(imd.GetConnection(), true);
				var reppos = DateTime.Parse("2000-01-01");

				// Pull returns pages of up to 20 rows. The last timestamp of each page is passed
				// into the next call, and the loop ends when a page is empty, because
				// LastOrDefault then returns the default DateTime.
				while (default != reppos)
                {
					var replicas = DORLERIAReplicationDA.Pull(dcc, entry.CollectionURI, null, entry.UseAggregation, 20, reppos).ToList();
					reppos = replicas.Select(r => r.ReplicationTimestamp).LastOrDefault();

					foreach (var replica in replicas)
                    {
						replica.Locator = LocatorFormatter.FromSourceString(replica.Source);
                    }

					result.AddRange(replicas);
				}
			}

			return result;
		}

		private void AccumulateStreamInfo(StreamInfos sinfos, int index, IEnumerable<(byte[], long, bool)> streamkeys)
		{
			foreach (var ri in streamkeys)
			{
				var source = ri.Item1;
				var length = ri.Item2;
				var ismetadata = ri.Item3;

				// The length is taken from the first source that reports a key; later sources only
				// add their flag and metadata marker.
				if (!sinfos.TryGetValue(source, out var sinfo))
				{
					sinfo = new StreamInfo();
					sinfo.Length = length;
					sinfos.Add(source, sinfo);
				}

				sinfo.SetFlag(index);
				sinfo.SetMetadata(ismetadata);
			}
		}

		private void AccumulateReplicationInfos(StreamInfos sinfos, ICollectionManagerEntry entry)
		{
			List<RepositoryStreamInfo> rsis = null;

			var replicas = this.ReadReplicationStreamInfos(entry);

			foreach (var srs in replicas)
            {
                // If one locator cannot be read, a warning is logged and that replica is skipped,
                // so the remaining replicas are still counted.
                try
                {
					rsis = new LocatorEnumerator().WithLocator(srs.Locator).GetRepositoryStreams().ToList();

					// Streams are marked as metadata exactly when the replica's ContentClass
					// equals 1.
					this.AccumulateStreamInfo(sinfos, 1, rsis.Select(s => (s.StreamKey, s.Length, 1 == srs.ContentClass)));
				}
				catch (Exception exception)
                {
					Trace(true, LogSeverity.Warning, $"W5055-07: content {DigestFormatter.To20String(srs.ContentKey)} locator unavailable:", exception);
                }
            }
		}

		private void AccumulateNamespaceInfos(StreamInfos sinfos, ChangeSet cset)
		{
			List<RepositoryStreamInfo> rsis = null;

			// Only contents of type DORLERIA4260Content contribute locators, and their streams are
			// never marked as metadata.
			rsis = new LocatorEnumerator().WithLocators(cset.ExtractStreamContents().OfType<DORLERIA4260Content>().Select(c => c.Locator)).GetRepositoryStreams().ToList();

			this.AccumulateStreamInfo(sinfos, 2, rsis.Select(s => (s.StreamKey, s.Length, false)));
		}

		private StreamKeyCollection GetStreamKeySet(StreamInfos sinfos, Func<StreamInfo, bool> condition)
		{
			var result = new StreamKeyCollection();

			// The matching keys are copied into a list, so the caller works on a fixed snapshot of
			// the table.
			result.StreamKeys = sinfos.Where(p => condition(p.Value)).Select(p => p.Key).ToList();

			return result;
		}

	}
}
