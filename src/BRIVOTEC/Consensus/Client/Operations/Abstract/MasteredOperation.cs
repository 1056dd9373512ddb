/*
 * Drives a key-bound operation through a master lookup and then a query. The first Transact moves
 * from Initial to WaitForMaster, and entering that state sends an insert request for Key. The
 * first MasterMessage received in that state is stored, and the operation moves to Mastered, which
 * sends a query to the first member of the master list. A QueryMessage received in Mastered is
 * stored as QueryResponse and passed to OnQueryComplete, which by default ends in QueryCompleted,
 * a success state. Subclasses change the flow by overriding the create and completion hooks.
 */
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Consensus.Messages.Abstract;
using BRIVOTEC.Consensus.Serialization;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Security;
using DRATAVEL.Data;
using Common;
using System.Collections.Generic;
using System.Linq;

namespace BRIVOTEC.Consensus.Client.Operations.Abstract
	{
	public abstract class MasteredOperation: ConsensusKeyOperation
		{
	// Properties ..............................................................

		protected MasterMessage					Master				{get;private set;}

		/// <summary>
		/// Null until a master message has been accepted.
		/// </summary>
		protected MasterList					MasterList			=> Master?.List;

		public QueryMessage						QueryResponse		{get;private set;}

	// Construction ............................................................

		public MasteredOperation(ConsensusKey key):
				base(key)
			{
			}

	// Implementation overrides ................................................

		protected override void EnterState(StateBase sold,StateBase snew)
			{
			base.EnterState(sold,snew);

			// The base SetState assigns the new state before calling EnterState, so State here is
			// already the state being entered.
			if (State is WaitForMaster)
				{
				Send(CreateInsert());
				}
			else
			if (State is Mastered)
				{
				OnEnterMastered();
				}
			}


		protected virtual void OnEnterMastered()
			{
			Send(CreateQuery());
			}

		protected virtual InsertRequest CreateInsert()
			{
			InsertRequest result = new InsertRequest();

			result.Key			= Key;

			return result;
			}

		protected virtual QueryMessage CreateQuery()
			{
			QueryMessage result = new QueryMessage();
			
			// The member list must not be empty, because First throws otherwise. Inside Transact
			// that exception turns the operation into Failed. The key is taken from the master
			// list rather than from Key.
			result.Recipient	= MasterList.Members.First();
			result.Timestamp	= TimestampFactory.GetNextTimestamp();
			result.Key			= MasterList.ConsensusKey;
			
			return result;
			}

		protected override void OnTransactBefore()
			{
			if (State is Initial)
				{
				SetState(new WaitForMaster());
				}
			}


		protected override void OnTransact(Message message)
			{
			if (message is MasterMessage master)
				{
				if (State is WaitForMaster)
					{
					Master = master;
					SetState(new Mastered());
					}
				else
				if (!(State is Mastered))
					{
					Warning(ShowWarnings,"W5237-10: CUBE master message [" + message + "] not expected in state [" + State + "].");
					}
				}
			else
			if (State is Mastered mastered && message is QueryMessage query)
				{
				QueryResponse = query;

				Trace(ShowVerbose,"M5205-20: CUBE operation " + OperationName + " response to QUERY for " + Key.To20String() + ":",QueryResponse.ToDebugString());

				OnQueryComplete(mastered,query);
				}
			else
				{
				base.OnTransact(message);
				}
			}

		protected override void Dispose(bool disposing)
			{
			base.Dispose(disposing);
			}

		protected virtual void OnQueryComplete(Mastered mastered,QueryMessage queryresponse)
			{
			SetState(new QueryCompleted());
			}

		/// <summary>
		/// A single static list that every instance and subclass shares.
		/// </summary>
		protected static readonly List<AttachResult> NoAttachments = new List<AttachResult>();

		protected class WaitForMaster: StateBase
			{
			public													WaitForMaster ()
				{
				}
			}


		protected class Mastered: StateBase
			{
			public													Mastered ()
				{
				}
			}


		/// <summary>
		/// Derives from Succeeded, so entering it counts as complete and raises Completed.
		/// </summary>
		protected class QueryCompleted: Succeeded
			{
			public													QueryCompleted ()
				{
				}
			}


		}
	}
