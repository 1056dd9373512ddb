/*
 * Holds one master-list journal per consensus key for a node and ties distributed states to the
 * node database and the function driver. Write appends a state's master list to its journal and
 * records new entries in the database, or drops the key when the state carries no master list;
 * Loose logs the drop and forgets the journal. Reads and attachment calls use the same per-key
 * journals, created on demand by GetEntry under a lock on the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DRATAVEL.Data;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Data.CongregationStates;
using BRIVOTEC.Consensus.Database.Abstract;
using BRIVOTEC.Consensus.Repository;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;



namespace BRIVOTEC.Consensus
{
	public class DistributedStateRepository
	{
		public IConsensusNode Node
		{ get; }

		public DistributedStateRepository(IConsensusNode node)
		{
			Node = node ?? throw new ArgumentNullException(nameof(node));
			_table = new Dictionary<ConsensusKey,MasterListJournal>();
		}

		protected IBRIVOTECDA Database
		{ get {return Node.Database; }}
		
		public override String ToString()
		{ return "DSR(" + Node + ")"; }

		private void Trace(Boolean condition, String message)
		{
			if ( condition ) Iota.Trace(Node, _logid, message);
		}
		
		public void Loose(ConsensusKey key)
		{
			// Looks up without creating, so a key that has no journal is neither logged nor
			// removed.
			var entry = GetEntry(key,false);

			if ( entry != null )
			{
				// Log it for audit purposes.
				Database.LooseMasterList(Node.Address,key);
				// Remove it from our inventory.
				lock ( _table ) _table.Remove(key);
			}
		}

		public IEnumerable<MasterList> ReadHistory(ConsensusKey key)
		{
			MasterListJournal journal = GetEntry(key,false);
			// Returns null, not an empty sequence, when the key has no journal.
			return journal != null ? journal.Read() : null;
		}

		public IEnumerable<AttachResult> ReadAttachments(IDistributedState ds, IFunctionCallContext fcc, QueryParameters query)
		{
			QueryRequest action = new QueryRequest();
			action.AnchorKey = ds.Key.Bytes;
			action.Parameters = query;
			// The query is anchored to the state's key bytes, and the attachments come straight
			// from the driver response.
			QueryResponse struk = CUBEFunctionDriver.Query(fcc,action);
			IEnumerable<AttachResult> results = struk.Attachments;
			return results;
		}
		
		public void Write(IDistributedState ds)
		{
			if ( ds.State is ConsensusStateWithMasterList state )
			{
				MasterListJournal journal = GetEntry(ds.Key,true);

				// Only when Insert reports a new entry is it captured in the database, together
				// with the routing vector's version and quotient at that moment.
				if ( journal.Insert(state.ML) )
				{
					RoutingVector rv = ds.Node.Routing;
					Database.CaptureMasterList(Node.Address,state.ML,rv.Version,rv.Quotient);
				}

				Trace(ShowIO,"DS-W " + ds.Key + ": " + state.ML + " " + state.IsSynchronized);
			}
			else
			{
				// Any state without a master list removes the key's journal and logs the removal.
				Loose(ds.Key);
			}
		}

		public IEnumerable<AttachResult> WriteAttachments(IDistributedState ds, IFunctionCallContext fcc, IEnumerable<AttachParameters> attachments)
		{
			MasterListJournal journal = GetEntry(ds.Key,true);
			IEnumerable<AttachResult> results;

			// Only a state in the Master state may write attachments; any other state throws
			// before the driver is called.
			if ( ds.State is Master state )
			{
				AttachRequest rattach = new AttachRequest();
				rattach.AnchorKey = ds.Key.Bytes;
				rattach.Parameters = attachments.ToList();
				AttachResponse sattach = CUBEFunctionDriver.Attach(fcc,rattach);
				results = sattach.Results;
			}
			else
			{
				throw new InvalidOperationException("E4081-11: DSR cannot write attachments in state [" + ds.State + "].");
			}

			return results;
		}

		// Internal Implementation

		public MasterListJournal GetEntry(ConsensusKey key, Boolean create)
		{
			MasterListJournal journal;

			lock ( _table )
			{
				// The single & evaluates both sides; when the key is missing and create is false,
				// TryGetValue leaves journal null and null is returned. For example, on an empty
				// table GetEntry(k,false) gives null, while GetEntry(k,true) adds and returns a
				// new journal.
				if ( !_table.TryGetValue(key,out journal) & create )
				{
					journal = new MasterListJournal(this,key);
					_table.Add(key,journal);
				}
			}
			
			return journal;
		}

		private void RemoveEntry(MasterListJournal entry)
		{
			if ( _table.Remove(entry.Key) )
			{
				Trace(ShowLifeCycle,"----- unload [" + Node.Address + "," + entry.Key + "]");
			}
		}
		
		protected Boolean ShowIO => false;

		protected Boolean ShowLifeCycle => false;

	#region Members

		private readonly Dictionary<ConsensusKey,MasterListJournal> _table;
		private const String _logid = "DSR5";
	#endregion
	}
}
