using System;
using System.Collections.Generic;
using System.Linq;

using BRIVOTEC.Consensus.Client.Operations.Abstract;
using BRIVOTEC.Consensus.Factory;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Network;
using BRIVOTEC.Security;
using DRATAVEL.Data;

namespace BRIVOTEC.Consensus.Client.Operations
{
	/// <summary>
	/// SUBSCRIBE: one subscribe message a key, enabling notification for the keys to add and
	/// disabling it for the keys to remove; completes once every key is confirmed.
	/// </summary>
	public class SubscribeOperation : Operation
	{
		private readonly HashSet<DateTime> _pending = new HashSet<DateTime>();

		public StreamKeySet KeysToAdd { get; set; }

		public StreamKeySet KeysToRemove { get; set; }

		public override string OperationName => "SUBSCRIBE";

		protected override void OnTransactBefore()
		{
			if (State is Initial)
			{
				var messages = CreateMessages(KeysToAdd, true).Concat(CreateMessages(KeysToRemove, false)).ToList();

				SetState(0 == messages.Count ? new Succeeded() : new Working());

				foreach (var message in messages)
				{
					_pending.Add(message.Timestamp);
					Send(message);
				}
			}
		}

		private IEnumerable<SubscribeMessage> CreateMessages(StreamKeySet keys, bool enable)
		{
			foreach (var key in keys?.StreamKeys ?? Enumerable.Empty<byte[]>())
			{
				yield return new SubscribeMessage
				{
					Key = ConsensusKeyFactory.FromBytes(key),
					Enable = enable,
					Recipient = Context.SelectNode(),
					Timestamp = TimestampFactory.GetNextTimestamp()
				};
			}
		}

		protected override void OnTransact(Message message)
		{
			if (message is SubscribeMessage reply && _pending.Remove(reply.RequestTimestamp))
			{
				if (0 == _pending.Count)
					SetState(new Succeeded());
			}
			else
			{
				base.OnTransact(message);
			}
		}

		private class Working : StateBase
		{
		}
	}
}
