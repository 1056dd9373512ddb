/*
 * Sends a control request naming Action to every contingent node, collects the replies, and
 * post-processes them into an output stream once every node has answered. The first Transact
 * checks Action and enters Working. Entering Working fills the pending set with all recipients and
 * then relays one request per node. Each response is decoded on a separate task, and captured
 * statistics summaries go into a locked list. Either a success or an error removes the sender from
 * the pending set. The reply that empties the set runs post-processing, which ends in Succeeded or
 * Failed.
 */
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Consensus.Serialization;
using BRIVOTEC.Consensus.Statistics;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Security;
using Common;
using Common.Statistics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BRIVOTEC.Consensus.Client.Operations.Abstract
	{
	public class ControlOperation: Operation
		{
		/// <summary>
		/// Resolved from the context's contingent nodes on first use, so Context must be set before
		/// Working is entered. Both the pending fill and the send loop use this same cached
		/// sequence object.
		/// </summary>
		private readonly Lazy<IEnumerable<NetworkAddress>>	_recipients;

		/// <summary>
		/// Merged once, on first access of ConsensusStatistics, so results captured after that
		/// access do not change it. PostProcessing reads it only after every recipient has replied.
		/// </summary>
		private readonly Lazy<ConsensusStatisticsDataSet>	_csstat;

		/// <summary>
		/// Addresses that still owe a reply. Responses are handled on pool tasks, so every access
		/// takes this set's own lock.
		/// </summary>
		private readonly HashSet<NetworkAddress>			_pending;

		/// <summary>
		/// Payloads decoded from replies, one entry per captured reply. Only StatisticsSummary
		/// entries feed the statistics merge.
		/// </summary>
		private readonly List<object>						_results;

		public string								Action						{get;set;}

		public ConsensusStatisticsDataSet			ConsensusStatistics			=> _csstat.Value;

		public string								Format						{get;set;}

		public override string						OperationName				=> "CONTROL";

		public string								OutputContentType			{get;private set;}

		public MemoryStream							Output						{get;set;}

		protected IEnumerable<NetworkAddress>		Recipients					=> _recipients.Value;

		public ControlOperation()
			{
			_recipients						= new Lazy<IEnumerable<NetworkAddress>>(ValidateRecipients);
			_pending						= new HashSet<NetworkAddress>();
			_results						= new List<object>();
			_csstat							= new Lazy<ConsensusStatisticsDataSet>(ValidateContingentStatisticsDataSet);
			}

		/// <summary>
		/// Verbose and state tracing are turned off for this operation whatever the trace flags
		/// say.
		/// </summary>
		protected override bool				ShowVerbose					=> false;

		protected override bool				ShowState					=> false;

		private IEnumerable<NetworkAddress>	ValidateRecipients()
			{
			return Context.ContingentNodes;
			}

		private ConsensusStatisticsDataSet	ValidateContingentStatisticsDataSet()
			{
			var	sds = _results.OfType<StatisticsSummary>();
			return StatisticsConverter.MergeConsensusStatistics(sds);
			}

		protected override void EnterState(StateBase sold,StateBase snew)
			{
			base.EnterState(sold,snew);

			if	(snew is Working)
				{
				OnEnterWorking();
				}
			}

		private void OnEnterWorking()
			{
			// Every address is added before any request goes out, so a fast reply always finds
			// its entry to remove and the count cannot reach zero early.
			lock (_pending)
				{
				_pending.UnionWith(Recipients);
				}

			foreach (NetworkAddress addr in Recipients)
				{
				// Each recipient gets its own relay message of control kind. Its body carries a
				// serialized header that holds Action.
				RelayMessage operation		= new RelayMessage(null);
				operation.Type				= new MessageType(BRIVOTEC.Network.MessageKind.Control);
				operation.Recipient			= addr;

				ControlRequestHeader header	= new ControlRequestHeader();
				header.Action				= Action;
				ControlFrameSerializer.Serialize(operation.Body,header);
				// The body is flushed after serialization so the header is complete before Send
				// hands the message to the context.
				operation.Body.Flush();

				Send(operation);
				}
			}

		protected override void OnTransactBefore()
			{
			base.OnTransactBefore();

			// Only the first Transact starts the work; later calls only handle messages. A blank
			// Action throws here, outside Transact's per-message catch, so the exception reaches
			// the caller.
			if (State is Initial)
				{
				if (string.IsNullOrWhiteSpace(Action))
					throw new ArgumentException("E4784-08: CUBE operation CONTROL requires [Action] parameter.");

				SetState(new Working());
				}
			}

		protected override void OnTransact(BRIVOTEC.Network.Message message)
			{
			// Responses are decoded on a pool task, so Transact, which holds the operation lock,
			// returns without waiting. Other messages go to the base handling of status and
			// failure messages.
			if (message is RelayMessage response && response.IsResponse)
				{
				var task = System.Threading.Tasks.Task.Factory.StartNew(() => ReceiveResponse(response));

				// A reply that fails to decode, or that carries an error header, is logged and
				// still counts as that sender's answer. One bad node therefore neither stalls nor
				// fails the operation.
				task.ContinueWith(_ =>
					{
					Exception ex = _.Exception;
					
					if (ex != null)
						{
						ex = ex.PruneToSignificant();
						Warning(true,"W4772-12: CCCI error response: " + ex.Message,ex);
						ReportResponse(response.Sender,ex);
						}
					});
				}
			else
				{
				base.OnTransact(message);
				}
			}

		private void ConvertConsensusStatistics()
			{
			// A null Format defaults to XML, and dot-prefixed names are accepted. Any other value
			// throws, and PostProcessing turns that into Failed. A caller-supplied Output stream
			// is reused; otherwise a new one is created. For example, ".svg" gives content type
			// image/svg+xml and writes a flower drawing.
			switch (Format)
				{
				case "svg":
				case ".svg":
					{
					OutputContentType		= "image/svg+xml";
					Output					= Output ?? new MemoryStream();
					StatisticsConverter.ConvertConsensusStatisticsToFlower(Output,ConsensusStatistics);
					break;
					}
				case null:
				case "xml":
				case ".xml":
					{
					OutputContentType		= "application/xml";
					Output					= Output ?? new MemoryStream();
					ConsensusStatistics.WriteXml(Output);
					break;
					}
				default:
					{
					throw new NotSupportedException("E4784-01: CCCI format " + Format.Quote() + " was not supported.");
					}
				}
			}

		private void ReceiveResponse(RelayMessage message)
			{
			object ro  = null;
			// The header is read from the body stream first, so the payload that follows is
			// deserialized from the position after it.
			var header = ControlFrameSerializer.Deserialize(message.Body) as ControlResponseHeader;

			if (header != null)
				{
				// The error text is thrown rather than handled here, and the continuation in
				// OnTransact logs it and reports the sender.
				if (header.ErrorMessage != null)
					throw new ApplicationException(header.ErrorMessage);

				switch (header.ContentType)
					{
					case "statistics-summary":
						{
						CaptureResult(StatisticsSummarySerializer.Deserialize(message.Body));
						break;
						}
					// An unknown content type is only warned about, and the reply still removes
					// its sender from the pending set.
					default:
						{
						Warning(true,"W4772-16: CCCI content-type " + header.ContentType.Quote() + " was not supported.");
						break;
						}
					}

				Trace(ShowVerbose,"W4772-11: CCCI got " + header.ContentType.Quote() + " response:",header.ToDebugString(),ro.ToDebugString());
				ReportResponse(message.Sender);
				}
			else
				{
				throw new ApplicationException("E4772-10: CCCI expected control-response.");
				}
			}

		private void ReportResponse(NetworkAddress sender,Exception error = null)
			{
			bool result = false;

			lock (_pending)
				{
				// Only the first reply from a pending address counts, so a duplicate reply or one
				// from an unknown sender cannot run post-processing twice. With three recipients,
				// the third distinct reply brings the count to zero. The decision is taken under
				// the lock, but post-processing runs after the lock is released.
				if (_pending.Remove(sender))
					{
					if (_pending.Count == 0)
						{
						result = true;
						}
					}
				}

			if (result == true)
				{
				PostProcessing();
				}
			}

		private void CaptureResult(object result)
			{
			// Locked because replies from different nodes may be captured at the same time on
			// separate tasks.
			lock (_results)
				{
				Trace(ShowVerbose,"M4784-09: CCCI capture [" + result?.ToString() + "] ...");
				_results.Add(result);
				}
			}

		private void PostProcessing()
			{
			try
				{
				// An Action other than consensus-statistics still ends in Succeeded after a
				// warning, and in that case Output is left as it was.
				switch (Action)
					{
					case "consensus-statistics":
						{
						ConvertConsensusStatistics();
						break;
						}
					default:
						{
						Warning(true,"W4773-03: CUBE operation CONTROL no post-processing for action " + Action.Quote() + ".");
						break;
						}
					}

				SetState(new Succeeded());
				}
			catch (Exception ex)
				{
				SetFailed(ex);
				}
			}

		private class Working : StateBase
			{
			public Working									()
				{
				}
			}
		}
	}
