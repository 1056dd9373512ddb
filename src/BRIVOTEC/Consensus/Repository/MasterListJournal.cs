/*
 * Keeps one key's master lists in memory, ordered by their Sequence. The node's database is read
 * lazily, on the first call that needs the data, and each stored list is added through Insert. The
 * latest list and the completeness flag are lazy values that are replaced after every successful
 * insert, so they are recomputed on next use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Common;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Network;
using BRIVOTEC.Consensus.Serialization;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Physical;
using DRATAVEL.Data;
using Serialization.S4450;
using Common.Logging;

namespace BRIVOTEC.Consensus.Repository
{
	public class MasterListJournal
	{
		/// <summary>
		/// Keyed by Sequence, so Values are in ascending sequence order.
		/// </summary>
		private readonly SortedList<long, MasterList> _lists;
		private Lazy<bool> _iscomplete;
		/// <summary>
		/// Once loading finishes, its value is always true. If the load throws, the Lazy caches the
		/// exception and every later access rethrows it.
		/// </summary>
		private readonly Lazy<bool> _wasloaded;
		private Lazy<MasterList> _lastml;
		/// <summary>
		/// Set during the database load so that Insert, called back from the load, skips
		/// EnsureLoaded. Without it, that call would re-enter the Lazy still being evaluated, and
		/// Lazy throws InvalidOperationException on recursive access.
		/// </summary>
		private bool _isloading;

		public IEnumerable<AttachParameters> Attachments => _lists.Values.SelectMany(l => l.Attachments);

		public int Count => _lists.Count;

		public DistributedStateRepository DSR { get; }

		public bool IsComplete => _iscomplete.Value;
		public ConsensusKey Key { get; }

		public MasterList LastML => _lastml.Value;

		public bool WasLoaded => _wasloaded.Value;

		public MasterListJournal(
			DistributedStateRepository dsr,
			ConsensusKey key)
		{
			DSR = dsr ?? throw new ArgumentNullException();
			Key = key ?? throw new ArgumentNullException();
			_lists = new SortedList<long, MasterList>();
			_wasloaded = new Lazy<bool>(()  => ValidateLoaded(dsr));
			_lastml = new Lazy<MasterList>(ValidateLastML);

			InvalidateIsComplete();
		}

		public override String ToString() => "MLJ(" + DSR.Node.Address.NetworkName + "," + Key.To7String() + ")";

		protected void Trace(bool condition, LogSeverity severity, String message, params Object[] data)
		{
			if(condition)
			{
				Log.Create(severity).
					WithHeader("[{0,-30}] {1}", this, message).
					WithData(data).
					Submit();
			}
		}

		private bool ValidateLoaded(DistributedStateRepository dsr)
		{
			var node = dsr.Node;

			try
			{
				_isloading = true;
				// Each list the database yields goes through Insert, so duplicate sequences from
				// storage are dropped.
				node.Database.LoadMasterList(node.Address, Key, ml => Insert(ml));
			}
			finally
			{
				_isloading = false;
			}
			return true;
		}

		private MasterList ValidateLastML()
		{
			EnsureLoaded();
			// Gives the list with the highest sequence, or null when the journal is empty.
			return _lists.Values.LastOrDefault();
		}

		public bool Insert(MasterList ml)
		{
			var result = false;

            if (!_isloading)
            {
                EnsureLoaded();
            }

            // On a duplicate sequence, the list already held is kept and Insert returns false.
            if (!_lists.ContainsKey(ml.Sequence))
			{
				_lists.Add(ml.Sequence, ml);
				InvalidateIsComplete();
				_lastml = new Lazy<MasterList>(ValidateLastML);
				result = true;
			}
			return result;
		}

		public IEnumerable<MasterList> Read()
		{
			EnsureLoaded();
			// SortedList.Values is a live view, so later inserts show up through the returned
			// sequence.
			return _lists.Values;
		}

		private void EnsureLoaded()
		{
			var ignore = WasLoaded;
		}

		private void InvalidateIsComplete()
		{
			_iscomplete = new Lazy<bool>(ValidateIsComplete);
		}

		private bool ValidateIsComplete()
		{
			bool result;

			if(0 < _lists.Count)
			{
				var fseq = _lists.First().Key;
				var lseq = _lists.Last().Key;
				// Keys are unique, so a matching count means no gaps. Sequences 1, 2, 3 give 3 - 1
				// + 1 = 3, which is complete. Sequences 1, 2, 4 give 4, not 3, so not complete.
				// Sequences 2, 3 fail because they do not start at 1.
				result = (1 == fseq) && ((lseq - fseq + 1) == _lists.Count);
			}
			else
			{
				// An empty journal counts as incomplete.
				result = false;
			}

			return result;
		}
	}
}
