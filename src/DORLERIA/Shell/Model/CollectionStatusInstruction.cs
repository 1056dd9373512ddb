/*
 * Implements the collection-status command, which opens the collection at a path, prints its mount
 * status and then prints each replication publication if the collection has replication. Each
 * mount status is also stored in Results.
 */
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using Common;

namespace DORLERIA.Shell.Model
{
	[CommandName("collection-status", "colstat", "cs")]
	class CollectionStatusInstruction : InstructionModelAsync
	{
		private readonly List<object> _results;

		public PathSpecModel Path { get; set; }

		public IEnumerable<object> Results => this._results;

		/// <summary>
		/// Any token is taken as the path; a second token throws, and options are not recognised.
		/// </summary>
		public static CollectionStatusInstruction Parse(IEnumerable<string> tokens)
		{
			var i = new CollectionStatusInstruction();

			foreach (var token in tokens)
			{
				switch (token)
				{
					default:
						if (i.Path == null)
						{
							i.Path = new PathSpecModel(token, false);
						}
						else
						{
							throw new ArgumentException($"E4948-05: path was already specified.");
						}
						break;
				}
			}

			return i;
		}

		public CollectionStatusInstruction()
		{
			this._results = new List<object>();
		}

		public override Task ExecuteAsync(IInstructionContext ic)
        {
			this.Path = this.Path ?? new PathSpecModel("@", false);

			var cms = ic.Collections;
			var entry = cms.OpenCollection(Path.Segments, true);

			if (entry != null)
			{
				var cmstatus = entry.Status;

				this._results.Add(cmstatus);

				ic.Print($"D4948-07: collection {cmstatus.CollectionURI.Quote()} mount status:\n{cmstatus.ToDebugString()}");

				// Collections without replication print only the mount status.
				var fs = entry.Replication;

				if (fs != null)
                {
					var repstatus = fs.GetReplicationStatus();

					// A null replication status is skipped silently, in the same way as missing
					// replication.
					if (repstatus != null)
                    {
						foreach (var pub in repstatus.Publications)
                        {
							ic.Print($"D5054-04: collection {pub.CollectionURI.Quote()} replication to {pub.RepositoryURI.Quote()}:\n{pub.ToDebugString()}");
						}
					}
				}
			}
			else
			{
				// An unknown path throws instead of printing nothing, which differs from the
				// ArgumentException thrown by the purge command.
				throw new FileNotFoundException($"E4948-06: collection not found.");
			}

			return Task.FromResult(0);
		}
	}
}
