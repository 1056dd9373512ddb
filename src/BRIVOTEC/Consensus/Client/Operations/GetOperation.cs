/*
 * Fetches the content stored under a consensus key: it first queries for locator records, then
 * asks storage hosts for the bytes. The query answer is flattened into a queue of storage
 * locators. Entering LocatorSelect takes the next one, switches to ContentRetrieval and sends a
 * storage relay request to that locator's host. The reply is copied into Content, which the caller
 * must set beforehand, and the operation succeeds. A host error or bad reply returns to
 * LocatorSelect to try the next locator, and an empty queue fails with FileNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Client.Operations.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Storage;
using BRIVOTEC.Storage.Abstract;
using BRIVOTEC.Storage.Data;
using BRIVOTEC.Storage.Serialization;
using DRATAVEL.Data;
using Common;

namespace BRIVOTEC.Consensus.Client.Operations
{
	public class GetOperation : MasteredOperation
	{
		/// <summary>
		/// Holds the locators not yet tried, in the order the query returned them.
		/// </summary>
		readonly Queue<StorageContentLocator> _locators;

		public System.IO.Stream Content { get; set; }

		public override string OperationName
		{
			get { return "GET"; }
		}

		public GetOperation( ConsensusKey key )
			: base(key)
		{
			_locators = new Queue<StorageContentLocator>();
		}

		protected override bool ShowVerbose
		{
			get { return base.ShowVerbose || ClassTrace.IsTraceEnabled(typeof(ContingentGETOperationTraceFlag)); }
		}

		protected override void EnterState( StateBase sold, StateBase snew )
		{
			base.EnterState(sold, snew);

			if (snew is LocatorSelect)
			{
				// The state becomes ContentRetrieval before the request goes out, so a reply is
				// routed to GetReceive.
				if (0 < _locators.Count)
				{
					var locator = _locators.Dequeue();
					SetState(new ContentRetrieval());
					GetInitiate(locator);
				}
				else SetFailed(new System.IO.FileNotFoundException("E4753-13: content retrieval unsuccessful."));
			}
		}

		protected override QueryMessage CreateQuery()
		{
			var query = base.CreateQuery();
			query.Parameters = new QueryParameters();
			// Restricts the query to locator records, newest first.
			query.Parameters.ContentType = LocatorContentType;
			query.Parameters.Direction = QueryDirection.NewestToOldest;
			return query;
		}

		protected override void OnQueryComplete( Mastered mastered, QueryMessage queryresponse )
		{
			var locators = ExtractContentLocators(queryresponse)
							.ToList();

			if (0 < locators.Count)
			{
				Trace(ShowVerbose,
					  "M4769-06: CUBE operation GET found " + locators.Count + " locator(s):", 
					  locators.ToDebugString());

				// A locator may be a single storage locator or a nested collection;
				// EnqueueLocators flattens both into the queue.
				foreach (var locator in locators)
					EnqueueLocators(locator);

				SetState(new LocatorSelect());
			}
			else
			{
				SetFailed(new System.IO.FileNotFoundException("E4753-12: CUBE operation GET content locator not found."));
			}
		}

		protected override void OnTransact( Message message )
		{
			RelayMessage relay;

			// While retrieving, any relay message is treated as the content reply.
			if (State is ContentRetrieval && (relay = message as RelayMessage) != null)
				GetReceive(relay);

			else base.OnTransact(message);
		}

		void GetInitiate( StorageContentLocator locator )
		{
			var request = new RelayMessage();
			request.Type = new MessageType(BRIVOTEC.Network.MessageKind.Storage);
			request.Timestamp = BRIVOTEC.Security.TimestampFactory.GetNextTimestamp();
			request.Recipient = locator.Location;

			var action = new GetRelayParameters();
			// The host is asked for the content by the raw bytes of this operation's key.
			action.ContentKey = Key.Bytes;

			new StorageCommandSerializer().SerializeCommand(request.Body, action);

			Trace(ShowVerbose, "M4769-07: CUBE operation GET retrieve content from " + locator.Location + " ...");

			// The body is flushed after the command is serialized and before Send.
			request.Body.Flush();

			Send(request);
		}

		async void GetReceive( RelayMessage response )
		{
			try
			{
				var result = new StorageCommandSerializer().DeserializeResult(response.Body);

				GetRelayResult grr;
				if ((grr = result as GetRelayResult) != null)
				{
					if (grr.ErrorMessage != null)
						throw new ApplicationException("E4769-09: CUBE operation GET host error: " + grr.ErrorMessage);
				}
				else
					throw new ApplicationException("E4769-07: CUBE operation GET expected relay-result.");

				// The rest of the body after the result header is the content; Content is rewound
				// so the caller reads it from the start, which needs a seekable stream.
				await response.Body.CopyToAsync(Content);
				Content.Position = 0;

				Trace(ShowVerbose, "M4769-12: CUBE operation GET received " + Content.Length + " bytes from " + response.Sender.ToPrintableString() + ".");

				SetState(new Succeeded());
			}
			catch (Exception e)
			{
				// Any failure, including a host-reported error, moves on to the next locator
				// instead of failing the operation.
				Warning(true, "W4753-16: CUBE operation GET content retrieval failed: " + e.Message, e);
				SetState(new LocatorSelect());
			}
		}

		void EnqueueLocators( IContentLocator argument )
		{
			StorageContentLocator locator;

			// Collections are walked recursively, so nested collections are flattened depth-first;
			// any other locator type throws.
			if ((locator = argument as StorageContentLocator) != null)
				_locators.Enqueue(locator);

			else
			{
				ContentLocatorCollection collection;
				if ((collection = argument as ContentLocatorCollection) != null)
				{
					foreach (var element in collection.Elements)
						EnqueueLocators(element);
				}
				else throw new NotSupportedException("E4753-14: locator [" + argument + "] was not supported.");
			}
		}

		class LocatorSelect : StateBase
		{
		}

		class ContentRetrieval : StateBase
		{
		}
	}
}
