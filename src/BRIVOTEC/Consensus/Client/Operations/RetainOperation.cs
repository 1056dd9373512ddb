using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using BRIVOTEC.Consensus.Client.Operations.Abstract;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical;
using DRATAVEL.Data;
using DRATAVEL.Serialization;
using Serialization.S4450;

namespace BRIVOTEC.Consensus.Client.Operations
{
	/// <summary>
	/// RETAIN: one retention request to a contingent node, whose retention manager answers with
	/// the policies and results.
	/// </summary>
	public class RetainOperation : Operation
	{
		private RetentionResponse _response;

		public RetentionAction Action { get; set; }

		public StreamKeySet Affected { get; set; }

		public List<RetentionParameters> Parameters { get; set; }

		public override string OperationName => "RETAIN";

		public IEnumerable<RetentionPolicyStatus> Policies => _response?.Policies ?? Enumerable.Empty<RetentionPolicyStatus>();

		public IEnumerable<RetentionResult> Results => _response?.Results ?? Enumerable.Empty<RetentionResult>();

		protected override void OnTransactBefore()
		{
			if (State is Initial)
			{
				var request = new RelayMessage(body: null);
				request.Type = new MessageType(MessageKind.Retention);
				request.Recipient = Context.SelectNode();
				CUBE4450Serializer.Instance.SerializeToStream(request.Body, new RetentionRequest { Action = Action, Affected = Affected, Parameters = Parameters });
				request.Body.Flush();

				SetState(new Working());
				Send(request);
			}
		}

		protected override void OnTransact(Message message)
		{
			if (State is Working && message is RelayMessage response && response.IsResponse)
			{
				ReceiveResponse(response);
			}
			else
			{
				base.OnTransact(message);
			}
		}

		private async void ReceiveResponse(RelayMessage response)
		{
			try
			{
				using var buffer = new MemoryStream();
				await response.Body.CopyToAsync(buffer);
				buffer.Position = 0;

				_response = CUBE4450Serializer.Instance.DeserializeFromStream<RetentionResponse>(buffer);
				SetState(new Succeeded());
			}
			catch (Exception x)
			{
				SetFailed(x);
			}
		}

		private class Working : StateBase
		{
		}
	}
}
