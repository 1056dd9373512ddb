/*
 * Attaches one set of AttachParameters to the item under a consensus key, using the
 * mastered-operation flow. The base query is narrowed to the single newest record. When it
 * completes, an Incremental attachment moves to the Attaching state, and entering that state sends
 * an AttachMessage to the first master. An AttachMessage response received while Attaching is
 * stored, and the operation succeeds; other messages and states fall through to the base class.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Consensus.Client.Operations.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Network;
using DRATAVEL.Data;

namespace BRIVOTEC.Consensus.Client.Operations
{
	public class AttachOperation : MasteredOperation
	{
		AttachParameters _givenparameters;

		/// <summary>
		/// Resolved lazily from the parameters that both public constructors set before anything
		/// can read them.
		/// </summary>
		readonly Lazy<AttachParameters> _tobeattached;

		public AttachAction Action { get; private set; }

		public AttachMessage AttachResponse { get; private set; }

		public AttachmentKind Kind { get; }

		public override string OperationName
		{
			get { return "ATTACH"; }
		}

		protected AttachParameters ToBeAttached
		{
			get { return _tobeattached.Value; }
		}

		AttachOperation( ConsensusKey key )
			: base(key)
		{
			_tobeattached = new Lazy<AttachParameters>(ValidateToBeAttached);
			Kind          = AttachmentKind.Incremental;
		}

		public AttachOperation( ConsensusKey key, AttachParameters parameters )
			: this(key)
		{
			_givenparameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
		}

		public AttachOperation( ConsensusKey key, string contenttype, string index, byte[] content )
			: this(key)
		{
			// Shortcut form that always requests AttachAction.Create with the given content type,
			// index and bytes.
			_givenparameters = new AttachParameters
					  {
							ActionCode = AttachAction.Create,
							ContentType = contenttype,
							Index = index,
							Content = content
					  };
		}

		protected override bool ShowIO
		{
			get { return base.ShowIO; }
		}

		public AttachOperation WithAction( AttachAction action )
		{
			Action = action;
			return this;
		}

		AttachParameters ValidateToBeAttached()
		{
			return _givenparameters;
		}

		protected override void EnterState( StateBase sold, StateBase snew )
		{
			base.EnterState(sold, snew);

			if (snew is Attaching)
				SendAttachRequest();
		}

		protected override InsertRequest CreateInsert()
		{
			var insert = base.CreateInsert();
			if (Kind == AttachmentKind.InsertWith)
				insert.Attachments = new[] { ToBeAttached };

			return insert;
		}

		protected override QueryMessage CreateQuery()
		{
			var qpms = new QueryParameters();
			// Newest-to-oldest with a fetch of one limits the query answer to the latest record.
			qpms.Direction = QueryDirection.NewestToOldest;
			qpms.Fetch = 1;
			var message = base.CreateQuery();
			message.Parameters = qpms;
			return message;
		}

		protected override void OnQueryComplete( Mastered mastered, QueryMessage queryresponse )
		{
			// Any kind other than Incremental throws; Kind is set only to Incremental, in the
			// private constructor that every public constructor chains to.
			if (Kind == AttachmentKind.Incremental)
				SetState(new Attaching());

			else throw new NotSupportedException("E4769-15: CUBE operation ATTACH kind not supported.");
		}

		protected override void OnTransact( Message message )
		{
			AttachMessage result;

			// A reply is accepted only in the Attaching state and only when it is flagged as a
			// response, so a request or an early reply goes to the base handling.
			if (State is Attaching && (result = message as AttachMessage) != null && result.IsResponse)
			{
				AttachResponse = result;
				SetState(new Succeeded());
				return;
			}

			base.OnTransact(message);
		}

		void SendAttachRequest()
		{
			var message = new AttachMessage();
			// Sent to the first member of the master list only; an empty list makes First throw.
			message.Recipient = MasterList.Members.First();
			message.Radicals = new[] { ToBeAttached }.ToList();
			message.Key = Key;

			Send(message);
		}

		class Attaching : StateBase
		{
		}
	}
}
