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
	/// STATUS through the host session of the destination node, or of every contingent node when
	/// no destination is set; completes once each has answered.
	/// </summary>
	public class StatusOperation : Operation
	{
		private readonly HashSet<NetworkAddress> _pending = new HashSet<NetworkAddress>();

		private readonly List<StatusResponse> _responses = new List<StatusResponse>();

		public NetworkAddress Destination { get; set; }

		public override string OperationName => "STATUS";

		public IEnumerable<StatusResponse> Responses
		{
			get { lock (_responses) return _responses.ToList(); }
		}

		protected override void OnTransactBefore()
		{
			if (State is Initial)
			{
				var recipients = Destination != null ? new[] { Destination } : Context.ContingentNodes;

				SetState(new Working());

				foreach (var address in recipients)
				{
					var request = new RelayMessage(body: null);
					request.Type = new MessageType(MessageKind.Session);
					request.Recipient = address;
					CUBE4450Serializer.Instance.SerializeToStream(request.Body, new StatusRequest());
					request.Body.Flush();

					lock (_pending)
						_pending.Add(address);

					Send(request);
				}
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

				switch (CUBE4450Serializer.Instance.DeserializeFromStream<object>(buffer))
				{
					case StatusResponse status:
						lock (_responses)
							_responses.Add(status);
						break;
					case ErrorIndication error:
						throw new ApplicationException(error.ErrorMessage);
				}

				bool done;
				lock (_pending)
					done = _pending.Remove(response.Sender) && _pending.Count == 0;

				if (done)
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
