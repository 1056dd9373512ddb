/*
 * Gives replication code one consensus node's view. Adapter, address, replication service and
 * database are read through the node on every access. The master list and the LML, LMM and LMA
 * timestamps are read from the distributed state once, when the context is built.
 */
using System;
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Database.Abstract;
using BRIVOTEC.Consensus.Network;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Physical;

namespace BRIVOTEC.Consensus.Replication
{
	internal class ConsensusReplicationContext : IReplicationContext
	{
		public INetworkAdapter Adapter => Node.Adapter;

		public DateTime LML { get; }

		public DateTime LMM { get; }

		public DateTime LMA { get; }

		public NetworkAddress LocalAddress => Node.Address;

		public MasterList MasterList { get; }

		private NetworkConsensusNode Node { get; }

		public IReplicationService Replication => Node.Replication;
		public IBRIVOTECDA Database => Node.Database;

		public ConsensusReplicationContext(
			NetworkConsensusNode node, 
			IDistributedState ds)
		{
			// These values are read from ds only here, so if ds later returns different ones, this
			// context keeps the ones read at construction.
			Node = node;
			MasterList = ds.MasterList; 
			LMM = ds.LastModifiedMaster;
			LML = ds.LastModifiedLocal;
			LMA = ds.LastModifiedAttachment;
		}

		/// <summary>
		/// Hands the message to the node together with the replication service's ReceiveMessage, so
		/// the node gets that handler along with every message sent.
		/// </summary>
		public void Send(Message message) => Node.SendToNetwork(message, Replication.ReceiveMessage);
	}
}
