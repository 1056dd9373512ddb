/*
 * Stores a content stream under a consensus key as a chain of states driven by the
 * mastered-operation base. A committed query for locator attachments decides the path: if a
 * locator already exists the state becomes RetentionUpdate, otherwise QuotaInquiry. Valid quota
 * promises become PutDestination entries keyed by provider address, and SendContent relays the
 * stream to up to ContentRedundancy candidates, recording each request in _cispend by timestamp so
 * responses can be matched. When every pending transfer has completed without error, the
 * destinations' locators are attached to the first master in LocatorPush, and the attach response
 * ends the operation as Succeeded or Failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Client.Operations.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Exceptions;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Exceptions;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Security;
using BRIVOTEC.Storage.Data;
using BRIVOTEC.Storage.Exceptions;
using BRIVOTEC.Storage.Serialization;
using DRATAVEL.Converters;
using DRATAVEL.Data;
using DRATAVEL.Security;
using Common;
using Security.Context;
using AttachErrorCode = DRATAVEL.Data.ErrorStatusCode;



namespace BRIVOTEC.Consensus.Client.Operations
{
public class
PutOperation : MasteredOperation
	{
	/// <summary>
	/// Filled only by CheckExisting with the locator found in an existing attachment.
	/// </summary>
	private readonly List<IContentLocator> _locators = new List<IContentLocator>();
	/// <summary>
	/// One entry per provider address, so a later promise from the same provider does not add a
	/// second destination.
	/// </summary>
	private readonly Dictionary<NetworkAddress,PutDestination> _destinations = new Dictionary<NetworkAddress,PutDestination>();
	/// <summary>
	/// Maps each relay request's timestamp to its destination; PutResponseReceiveBody looks up
	/// response.RequestTimestamp here.
	/// </summary>
	private readonly Dictionary<DateTime,PutDestination> _cispend = new Dictionary<DateTime,PutDestination>();
	
	/// <summary>
	/// A destination stays a candidate until PutRequestInitiate assigns it a request.
	/// </summary>
	protected IEnumerable<PutDestination> Candidates => _destinations.Values.Where((PutDestination e)=>e.IsCandidate);

	/// <summary>Content to be stored through this operation.</summary>
	/// <remarks>Set this property before calling <c>SetInitial()</c> or pass the content as a constructor parameter.</remarks>
	public Stream
	ContentSource { get; set; }
	
	/// <summary>
	/// Zero when no source is set, so the quota inquiry then asks for zero bytes.
	/// </summary>
	public long
	ContentLength => ContentSource?.Length ?? 0;
	
	/// <summary>
	/// Fixed at 1: PutRequestInitiate sends to at most one destination, and QuotaPromiseAccept is
	/// satisfied by one registered destination.
	/// </summary>
	public int
	ContentRedundancy => 1;

	public override string OperationName { get => "PUT"; }

	/// <summary>Node content retention and other operational policies.</summary>
	public PutParameters
	Parameters { get; set; }
	
	private IEnumerable<PutDestination>
	Destinations => _destinations.Values;

	public
	PutOperation(ConsensusKey key, Stream content = null) : base(key)
		{
		ContentSource = content;
		}
		
	/// <summary>
	/// Entering a state starts that state's outgoing work, after the base has handled the
	/// transition; entering Failed only logs the error.
	/// </summary>
	protected override void
	EnterState(StateBase sold, StateBase snew)
		{
		base.EnterState(sold,snew);
		
		switch(snew)
			{
			case QuotaInquiry quote:
				SendQuotaInquiry();
				break;
			case SendContent send:
				PutRequestInitiate();
				break;
			case RetentionUpdate retupdate:
				RetentionUpdateBegin();
				break;
			case LocatorPush locpush:
				LocatorPushBegin();
				break;
			case Failed failed:
				Warning(true,"W4077-12: operation failed: " + failed.Error.Message,failed.Error);
				break;
			}
		}
	
	/// <summary>
	/// A message is handled here only when it is the response the current state waits for; any
	/// other message, or a matching message arriving in another state, goes to the base.
	/// </summary>
	protected override void
	OnTransact(BRIVOTEC.Network.Message input)
		{
		switch(State)
			{
			case QuotaInquiry quoteinq when input is QuotaControlMessage {IsResponse:true} quoteresp:
				QuotaResponseReceive(quoteresp);
				break;
			case SendContent sendcont when input is RelayMessage {IsResponse:true} aresponse:
				PutResponseReceive(aresponse);
				break;
			case LocatorPush locpush when input is AttachMessage attach && attach.IsResponse:
				LocatorPushComplete(attach);
				break;
			default:
				base.OnTransact(input);
				break;
			}
		}

	/// <summary>
	/// Asks for committed attachments of the locator content type, at most 10 of them.
	/// </summary>
	protected override QueryMessage
	CreateQuery()
		{
		var qp = new QueryParameters();
		qp.ContentType = LocatorContentType;
		qp.Direction = QueryDirection.Committed;
		qp.Fetch = 10;
		
		var query = base.CreateQuery();
		query.Parameters = qp;
		
		return query;
		}
	
	protected override void
	OnQueryComplete(Mastered mastered, QueryMessage queryresponse)
		{
		// True as soon as one locator attachment is extracted.
		bool exists = CheckExisting(queryresponse);
		
		if(!exists) // locators not found
			{
			Trace(ShowVerbose,"M4753-09: CUBE operation PUT content NOT found ... ");
			SetState(new QuotaInquiry());
			}
		else 		// locators found, update retentions
			{
			Trace(ShowVerbose,"M4753-10: CUBE operation PUT updating retentions ... ");
			SetState(new RetentionUpdate());
			}
		}

	private void
	RegisterPromise(QuotaPromise promise)
		{
		// Promises without a provider service address are dropped.
		if(!IsValidQuotaPromise(promise)) { return; }
			
		var na = promise.Provider.ServiceAddress;
			
		// The lock makes the lookup and add atomic; an existing entry keeps its first promise.
		lock(_destinations)
			{
			if(!_destinations.TryGetValue(na, out PutDestination pd))
				{
				pd = new PutDestination(na,promise);
				_destinations.Add(na,pd);
				}
			}
		}
		
	private void
	SendQuotaInquiry()
		{
		var quote = new QuotaControlMessage
			{
			Action = QuotaInquiryAction.ObtainStoragePromise,
			BytesAffected = ContentLength,
			};
		Send(quote);
		}

	private void
	QuotaResponseReceive(QuotaControlMessage quotaresponse)
		{
		// A null promise list becomes empty, so nothing registers.
		var promises = CheckPromises(quotaresponse.Promises);
		// When too few destinations exist the state stays QuotaInquiry, and a later quota response
		// can add more promises.
		if(QuotaPromiseAccept(promises))
			{
			SetState(new SendContent());
			}
		}

	/// <param name="promises">Response promises can be empty since provider may wish to dissent (e.g. insufficient quota or system permit exceeded); if so, the dissents are indicated as failures.</param>
	private bool
	QuotaPromiseAccept(IEnumerable<QuotaPromise> promises)
		{
		// Every valid promise is registered with the quota manager, even one whose provider
		// already has a destination; two promises from one address give one destination, and 1 <=
		// 1 still accepts.
		foreach(var qp in promises.Where(IsValidQuotaPromise))
			{
			Context.QuotaManager.Register(qp);
			RegisterPromise(qp);
			}
			
		return ContentRedundancy <= _destinations.Count;
		}

	private bool
	IsValidQuotaPromise(QuotaPromise promise)
		{
		return (promise?.Provider?.ServiceAddress != null);
		}

		
	private void
	PutRequestInitiate()
		{
		int sent = 0;
		int copies = ContentRedundancy;
		
		// The stream is copied into every request below.
		DebugVerifier.Assert(ContentSource != null,"E4077-13: content source required.");

		// Only destinations not yet sent to, capped at the copy count; with three candidates and
		// copies 1, the array holds the first one.
		var destinations = Destinations.Where((PutDestination e)=>e.IsCandidate).Take(copies).ToArray();

		if(!destinations.Any())
			{
			SetFailed(new ApplicationException("E5247-05: missing PUT destination."));
			}
		else
			{
			Trace(ShowVerbose,"M5247-03: CUBE operation PUT using " + destinations.Length + " for " + this.Key.To20String() + ":",ObjectDebugFormatter.ToDebugString(destinations));
			
			foreach(var pd in destinations)
				{
				var put = new RelayMessage(body:null);
				put.Type = new MessageType(BRIVOTEC.Network.MessageKind.Storage);
				put.Timestamp = TimestampFactory.GetNextTimestamp();
				put.Recipient = pd.Address;
				var storepar = new PutRelayParameters();
				storepar.Retention = Parameters?.Retention;
				storepar.ContentLength = this.ContentLength;
				storepar.ContentKey = this.Key.Bytes;
				pd.Request = put;
				// Dictionary.Add throws if this timestamp is already a key.
				_cispend.Add(put.Timestamp, pd); // for response matching
				
				var storecomser = new StorageCommandSerializer();
				// The storage command is written into the body ahead of the content bytes.
				storecomser.SerializeCommand(put.Body,storepar);

				Trace(ShowVerbose,"M4079-12: CUBE operation PUT " +this.Key.To20String() + " send " + this.ContentSource.Length + " bytes to " + pd.Address.ToPrintableString() +":",ObjectDebugFormatter.ToDebugString(storepar));

				// Each copy reads ContentSource, which is expected to sit at its start here.
				DebugVerifier.Assert(this.ContentSource.Position == 0);
				
				// The copy runs asynchronously; its callback logs the outcome and flushes the body
				// whether or not the copy failed.
				var copystream = new CopyStreamAsync(this.ContentSource,put.Body);
				copystream.WhenCompleted((Exception error)=>
					{
					if(error == null)
						{
						Trace(false,"===== M4079-04: CIS-PUT completed.");
						}
					else
						{
						Warning(true,"===== W4079-03: CIS-PUT failed ["+error.GetType().Name+"]: " + error.Message,error);
						}
					put.Body.Flush();
					});
				copystream.Start();

				Send(put);
				sent++;
				}
			
			// Reached only when fewer candidates existed than copies; with copies 1 and one
			// candidate, sent is 1.
			if(sent < copies)
				{
				SetState(new Failed("E4077-10: insufficient storage promises."));
				}
			}
			
		}

	private void
	PutResponseReceive(RelayMessage response)
		{
		// Response processing runs on a separate task so this handler returns at once.
		Task.Factory.StartNew(()=> PutResponseReceiveBody(response));
		}
		
	private void
	PutResponseReceiveBody(RelayMessage response)
		{
		var ctx = CallEnter(false,"PutResponseReceiveBody");
		PutDestination pd = null;
		Exception exerr = null;
		
		try
			{
			// An unmatched response leaves pd null, so no destination is marked, yet the
			// completion check below still runs.
			if(!_cispend.TryGetValue(response.RequestTimestamp, out pd))
				{
				Warning(true,"W4080-01: CIS-PUT response [" + response + "] was not matched with a request.");
				}
			else
				{
				var reser = new StorageCommandSerializer();
				var result = reser.DeserializeResult(response.Body);

				Trace(false,"M4751-08: CUBE operation PUT storage result:",ObjectDebugFormatter.ToDebugString(result));

				// A result of any other type leaves pd.Result null and throws.
				if((pd.Result = result as PutRelayResult) == null)
					{
					throw new UnexpectedResultException("E4081-05: unexpected result [" + result + "] in PUT response.");
					}
					
				// A non-successful status becomes an exception, with the provider's error message
				// as its inner exception when one is given.
				if(pd.Result.Status != StorageDisposition.Successful)
					{
					Exception inx = null;
					if(pd.Result.ErrorMessage != null)
						{
						inx = new ApplicationException(pd.Result.ErrorMessage);
						}
					throw new UnsuccessfulResultException("E4081-06: PUT operation transfer to " + pd.Address + " failed:",inx);
					}
				}
			}
		catch(Exception inx)
			{
			// The pruned exception is stored on the destination in the finally block, where it
			// makes the whole operation fail.
			exerr = inx.PruneToSignificant();
			Warning(true,"W4078-07: PUT response processing error: " + inx.Message,inx);
			}
		finally
			{
			// The finally block marks the destination complete and checks for overall completion
			// whether processing succeeded or threw.
			if(pd != null)
				{
				pd.SetComplete(exerr);
				}
			
			PutCompleteCheck();
			CallExit(ctx);
			}
		}

	private void
	PutCompleteCheck()
		{
		bool checks = false;
		
		// Runs only while still in SendContent and once every pending transfer is complete, so the
		// state changes once even if several response tasks call this.
		lock(_cispend)
		if(State is SendContent && _cispend.All((KeyValuePair<DateTime,PutDestination> e)=>(e.Value.IsTransferCompleted)))
			{
			checks = true;
			
			// Errors from all destinations are collected; one failed copy fails the operation with
			// an AggregateException.
			var errors = _cispend.Select((KeyValuePair<DateTime,PutDestination> e)=>e.Value.Error).OfType<Exception>().ToList();
			if(errors.Any())
				{
				SetState(new Failed(new AggregateException(errors)));
				}
			else
				{
				SetState(new LocatorPush());
				}
			}
		}

		
	private void
	RetentionUpdateBegin()
		{
		Log.Restraint("R4753-10: TODO: @RetentionUpdateBegin: send request");
		
		SetState(new Succeeded());
		}


	private ContentLocatorCollection
	CreateLocatorCollection()
		{
		var lc = new ContentLocatorCollection();
		// Destinations without a result or without locators are skipped by OfType.
		lc.Elements = _destinations.Values.Select((PutDestination e)=> e.Locator).OfType<IContentLocator>().ToList();
		return lc;
		}
	
	private void
	LocatorPushBegin()
		{
		try
			{
			var locs = CreateLocatorCollection();
			var locser = new ContentLocatorSerializer();
			var content = locser.Serialize(locs);
			
			var ap = new AttachParameters();
			ap.ActionCode = AttachAction.Default;
			ap.ContentType = LocatorContentType;
			// The attachment key is the SHA-256 of the serialized locator bytes, and the access
			// list grants anonymous read.
			ap.ContentKey = content.ToSHA256();
			ap.Content = content;
			ap.Index = "$";
			ap.AccessControl = AttachmentAccessConverter.WithEntry(new AttachmentAccessControl(),"anonymous",AccessPrivilege.Read);
			
			// The signature covers the key bytes and the attach parameters, so every parameter
			// must be set before this point; without a signer the attachment is sent unsigned.
			if(this.Security?.AttachmentSigner is var signer && signer != null)
				{
				var currentsigner = new SignerReference();
				currentsigner.KeyIdentifier = this.Security.KeyIdentifier;
				currentsigner.UserName = this.Security.UserName;
				var attformatter = new AttachmentSignatureFormatter(signer);
				var attach = new AttachmentToBeSigned(this.Key.Bytes,ap);
				ap.Signature = attformatter.ComputeSignature(currentsigner,attach,UniqueTimeSource.GetUniqueTime());
				}
			else
				{
				Warning(true,"R5247-12: attachment signer unavailable.");
				}
			

			var lpush = new AttachMessage();
			// First throws on an empty master list, which the catch below turns into Failed.
			lpush.Recipient = this.MasterList.Members.First();
			lpush.Radicals = new List<AttachParameters>{ap};
			lpush.Sender = this.Context.Address;
			lpush.Key = this.Key;
			
			Send(lpush);
			}
		catch(Exception x)
			{
			// Any failure while building or sending the attach request fails the operation.
			SetState(new Failed(x));
			}
		}
		
	private void
	LocatorPushComplete(AttachMessage attach)
		{
		try
			{
			// One attachment was sent, so exactly one result is expected.
			var result = attach.Results.TheOneAndOnly();
			
			// Either an exceptional disposition or any error code fails; the returned error
			// message is parsed into the thrown exception.
			if(result.Disposition == AttachDisposition.Exceptional || result.ErrorCode != AttachErrorCode.NoError)
				{
				Exception exr = new ContingentException("E4753-04: CUBE operation PUT locator ATTACH failed (" + result.ErrorCode + ").");
				exr = exr.ParseSummaryErrorMessage(result.ErrorMessage);
				
				throw exr;
				}

			Trace(ShowVerbose,"M5248-07: CUBE operation PUT " + this.Key.To20String() + " locator attached:",ObjectDebugFormatter.ToDebugString(result));
			
			SetState(new Succeeded());
			}
		catch(Exception x)
			{
			Warning(true,"W5248-03: CUBE operation PUT failed to ATTACH content-locators.",x);
			SetFailed(x);
			}
		}


	private bool
	CheckExisting(QueryMessage response)
		{
		bool located = false;
		
		// A null response is treated as having no attachments.
		var attachments = response?.Attachments ?? NoAttachments;
		
		foreach(var attach in attachments)
			{
			switch(attach.ContentType)
				{
				case LocatorContentType:
					if(ExtractContentLocator(attach) is var locator && locator != null)
						{
						_locators.Add(locator);
						located = true;
						}
					else
						{
						Warning(true,"W4753-06: CUBE operation PUT locator attachment was not extracted.");
						}
					break;
				default:
					Warning(true,"W4077-06: CUBE operation PUT locator attachment type " + attach.ContentType.Quote() + " was not supported.");
					break;
				}
				
			// Stops after the first extracted locator; with attachments [other type, locator], one
			// warning is logged and true is returned.
			if(located) { break; }
			}
		
		return located;
		}

	private IEnumerable<QuotaPromise>
	CheckPromises(IEnumerable<QuotaPromise> promises)
		{
		promises = promises ?? new QuotaPromise[0];
		return promises;
		}


		
	private class
	QuotaInquiry : StateBase
		{}

	private class
	SendContent : StateBase
		{}

	private class
	RetentionUpdate : StateBase
		{}

	private class
	LocatorPush : StateBase
		{}


	/// <summary>
	/// Per-provider record of the promise, the relay request sent, and the transfer's result or
	/// error.
	/// </summary>
	protected class
	PutDestination
		{
		public Message
		Request;
		public EventHandler
		DataHandler;
		public Message
		Response;
		public PutRelayResult
		Result;

		/// <summary>
		/// Only the first locator from the storage result is attached later.
		/// </summary>
		public IContentLocator
		Locator => Result?.Locators?.FirstOrDefault();
		
		public NetworkAddress
		Address { get; }
		public QuotaPromise
		Promise { get; }
		public bool
		IsTransferCompleted { get; private set; }
		/// <summary>
		/// Also true before completion, since Error is only set by SetComplete.
		/// </summary>
		public bool
		Successful => Error == null;
		
		public Exception
		Error { get; private set; }

		public bool
		IsCandidate => Request == null;
		
		public
		PutDestination(NetworkAddress address, QuotaPromise promise)
			{
			Address = address;
			// RegisterPromise has already rejected promises without a provider service address.
			Promise = promise ?? throw new ArgumentNullException(nameof(promise));
			}
			
		/// <summary>
		/// A null error means the transfer succeeded; PutCompleteCheck reads both Error and
		/// IsTransferCompleted.
		/// </summary>
		public void
		SetComplete(Exception error)
			{
			Error = error;
			IsTransferCompleted = true;
			}
		}
	}
}
