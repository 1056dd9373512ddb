/*
 * Checks a set of stream keys by running one SingleHeadOperation per key under the multi-mastered
 * base class, and collects in Output each key whose single check returned false. On the first
 * transaction from Initial, the sub-operations are created, queued and flushed; each completion
 * handler then adds to Output under the shared lock.
 */
using System.Linq;
using BRIVOTEC.Consensus.Client.Operations.Abstract;
using BRIVOTEC.Consensus.Client.Operations.Single;
using BRIVOTEC.Consensus.Factory;
using BRIVOTEC.Diagnostics;
using DRATAVEL.Data;
using Common;

namespace BRIVOTEC.Consensus.Client.Operations
{
	public class HeadOperation : MultiMasteredOperation<SingleHeadOperation>
	{
		public StreamKeySet Input { get; }

		public override string OperationName
		{
			get { return "HEAD"; }
		}

		public StreamKeySet Output { get; }

		public HeadOperation( StreamKeySet argument )
		{
			Input = argument;
			Output = new StreamKeySet();
		}

		protected override bool ShowVerbose
		{
			get { return base.ShowVerbose || ClassTrace.IsTraceEnabled(typeof(ContingentHEADOperationTraceFlag)); }
		}

		protected override void OnTransactBefore()
		{
			if (State is Initial)
			{
				var singles = Input.StreamKeys.Select(CreateOperation)
									.ToList();

				AddPending(singles);

				FlushPending();
			}
		}

		protected override void OnCompleted()
		{
			base.OnCompleted();

			Trace(ShowVerbose,
				 "M5246-05: CUBE operation HEAD results:",
				 Input.ToDebugString(),
				 Output.ToDebugString()
				);
		}

		SingleHeadOperation CreateOperation( byte[] streamkey )
		{
			var result = new SingleHeadOperation(ConsensusKeyFactory.FromBytes(streamkey));

			// Each sub-operation reuses this operation's security context.
			result.Security = Security;

			result.Completed += (s, e) => OnSingleCompleted(result);

			return result;
		}

		void OnSingleCompleted( SingleHeadOperation result )
		{
			if (!result.Result)
			{
				// Locked on the base class's _syncroot, so completion handlers do not change
				// Output at the same time.
				lock (_syncroot)
					Output.WithStreamKey(result.Key.Bytes);
			}
		}
	}
}
