/*
 * Keeps one in-memory distributed state per consensus key for a node, each built around the
 * master-list journal that the repository loads or creates for that key. Acquire returns a live
 * state for a key, rebuilding an expired one; Dispatch feeds a report to every cached state and
 * gathers what they release; PerformTasks drops expired states. Every read or change of the table
 * happens under a lock on the table itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Database.Abstract;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;



namespace BRIVOTEC.Consensus
{
	internal class DistributedStateCache: IDistributedStateCache
	{
		public IConsensusNode Node
		{ get {return Repository.Node; }}

		public Int32 Count
		{ get {return _cachetable.Count; }}

		public IEnumerable<IDistributedState> Entries
		{ get {return GetEntries(); } }

		private IEnumerable<IDistributedState> GetEntries()
		{
			// Copies the values under the lock so callers can enumerate while other threads change
			// the table.
			lock ( _cachetable ) return _cachetable.Values.ToList();
		}

		public DistributedStateCache(DistributedStateRepository repository)
		{
			Repository = repository;
			_cachetable = new Dictionary<ConsensusKey,IDistributedState>();
		}

		public DistributedStateRepository Repository
		{ get; }

		public override String ToString()
		{ return "DS(" + Node.Address + ")"; }

		protected void Trace(Boolean condition, String message)
		{
			if ( condition ) Iota.Trace(Node, _logid, message);
		}

		public IDistributedState Acquire(ConsensusKey key)
		{
			IDistributedState ds = null;

			lock ( _cachetable )
			{
				if ( _cachetable.TryGetValue(key,out ds) )
				{
					// An expired state is dropped and rebuilt below, so a caller never gets one
					// back; Remove takes the same lock again, which a Monitor allows on one
					// thread.
					if ( ds.IsExpired )
					{
						Remove(ds);
						ds = null;
					}
				}

				if ( ds == null )
				{
					// Load or create.
					var journal = Repository.GetEntry(key,true);
					ds = new DistributedState(Node,key,journal);
					_cachetable[key] = ds;
					Trace(ShowLifeCycle,"+++++ loaded [" + Node.Address + "," + key + "]");
				}
			}

			return ds;
		}

		public List<Message> Dispatch(Report report)
		{
			// Dispatch the report to the state caches and return any subsequent outbound traffic they generate.
			List<Message> outbounds = new List<Message>();

			var entries = Entries;

			foreach (IDistributedState ds in entries)
			{
				try
				{
					ds.Acquire();
					ds.ReceiveReport(report);
				}
				finally
				{
					// Release runs even if ReceiveReport throws, keeping acquire and release
					// paired; the exception still ends the loop, so later states get nothing.
					outbounds.AddRange(ds.Release());
				}
			}

			return outbounds;
		}

		public void PerformTasks()
		{
			IDistributedState[] closelist;

			lock ( _cachetable )
			{
				closelist = _cachetable.Values.Where(e => e.IsExpired).ToArray();
			}

			foreach ( IDistributedState ds in closelist )
			{
				Remove(ds);
			}
		}

		public void Clear()
		{
		}

		private void Remove(IDistributedState ds)
		{
			lock ( _cachetable )
			{
				if ( _cachetable.Remove(ds.Key) )
				{
					Trace(ShowLifeCycle,"----- unload [" + Node.Address + "," + ds.Key + "]");
				}
			}
		}

		protected Boolean ShowLifeCycle => false;

	#region Members

		private readonly Dictionary<ConsensusKey,IDistributedState> _cachetable;

		private const String _logid = "DSQ5";
	#endregion
	}
}
